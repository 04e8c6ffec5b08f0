/*
 * Builds text from a template embedded in an assembly by plain string replacement of its keys.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace zenneNia.Util
{
	public class TemplateUtil
	{
		/// <summary>
		/// Reads the embedded resource "resourceNamespace.templateFile" and replaces each
		/// substitution key, e.g. $Namespace$, with its value.
		/// </summary>
		public static string TransformSimpleTemplateToString(string resourceNamespace, string templateFile, Dictionary<string, string> substitutions, Assembly assembly)
		{
			string resourceName = resourceNamespace + "." + templateFile;
			using (Stream stream = assembly.GetManifestResourceStream(resourceName))
			{
				// GetManifestResourceStream returns null when no resource has this exact name.
				if (stream == null)
				{
					throw new FileNotFoundException("Template resource not found: " + resourceName);
				}
				string text = new StreamReader(stream).ReadToEnd();
				foreach (KeyValuePair<string, string> substitution in substitutions)
				{
					// Each pass works on the text left by the one before, so a value holding a
					// later key is replaced too; matching is case-sensitive.
					text = text.Replace(substitution.Key, substitution.Value);
				}
				return text;
			}
		}
	}
}
