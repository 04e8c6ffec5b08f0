using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.VisualStudio.TextTemplating;
using zenneNia.CodeGen.Models;

namespace zenneNia.CodeGen.T4
{
	/// <summary>
	/// The T4 engine's host. A template runs in this AppDomain, where the host is the "host" data
	/// through which the template reads its table (see T4Template.AddCoreTemplateProperties).
	/// </summary>
	public class TextTemplateHost : ITextTemplatingEngineHost, ITemplateContext
	{
		public Table Table { get; set; }
		public string ProjectNamespace { get; set; }

		/// <summary>
		/// The folder of the codegen assembly, which the templates refer to.
		/// </summary>
		public string AssemblyPath { get; set; }

		public string TemplateFile { get; set; }

		public CompilerErrorCollection Errors { get; private set; } = new CompilerErrorCollection();

		public IList<string> StandardAssemblyReferences
		{
			get
			{
				return new List<string>
				{
					typeof(Uri).Assembly.Location,
					typeof(System.Linq.Enumerable).Assembly.Location,
					typeof(ITextTemplatingEngineHost).Assembly.Location,
					Path.Combine(AssemblyPath, "zenneNiaCodeGen.dll")
				};
			}
		}

		public IList<string> StandardImports
		{
			get { return new List<string> { "System", "System.Linq", "zenneNia.CodeGen.Models" }; }
		}

		public object GetHostOption(string optionName)
		{
			return null;
		}

		public bool LoadIncludeText(string requestFileName, out string content, out string location)
		{
			location = ResolvePath(requestFileName);
			bool found = File.Exists(location);
			content = found ? File.ReadAllText(location) : string.Empty;
			return found;
		}

		public void LogErrors(CompilerErrorCollection errors)
		{
			Errors.AddRange(errors);
		}

		/// <summary>
		/// Null runs the template in this AppDomain, where the host is published for it.
		/// </summary>
		public AppDomain ProvideTemplatingAppDomain(string content)
		{
			AppDomain.CurrentDomain.SetData("host", this);
			return null;
		}

		public string ResolveAssemblyReference(string assemblyReference)
		{
			string path = Path.Combine(AssemblyPath, assemblyReference);
			return File.Exists(path) ? path : assemblyReference;
		}

		public System.Type ResolveDirectiveProcessor(string processorName)
		{
			throw new Exception("Directive processor not found: " + processorName);
		}

		public string ResolveParameterValue(string directiveId, string processorName, string parameterName)
		{
			return string.Empty;
		}

		/// <summary>
		/// Relative paths are taken from the template's folder.
		/// </summary>
		public string ResolvePath(string path)
		{
			return Path.Combine(Path.GetDirectoryName(TemplateFile), path);
		}

		// T4TemplatedFile names the output file and writes it, so the template's output
		// directive has nothing to change here.
		public void SetFileExtension(string extension)
		{
		}

		public void SetOutputEncoding(Encoding encoding, bool fromOutputDirective)
		{
		}
	}
}
