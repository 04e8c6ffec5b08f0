using System;
using CodeSmith.Engine;
using Microsoft.Win32;

namespace zenneNia.CodeGen.Models
{
	/// <summary>
	/// One piece of a TemplatedFile, rendered from a .cst template whose class the block fills
	/// in through PopulateTemplate.
	/// </summary>
	public class CodeBlock
	{
		private static string _templatePath = string.Empty;
		public static string TemplatePath
		{
			get
			{
				if (string.IsNullOrEmpty(_templatePath))
				{
					_templatePath = (Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\zenneNia", "TemplatePath", "") ?? "").ToString();
					if (string.IsNullOrEmpty(_templatePath)) { throw new Exception(@"TemplatePath not found or is null in registry: HKEY_LOCAL_MACHINE\Software\zenneNia\TemplatePath"); };
				}
				return _templatePath;
			}
			set
			{
				_templatePath = value;
			}
		}

		public string TemplateFileName { get; set; }

		/// <summary>
		/// Derived blocks set their template's properties here.
		/// </summary>
		public virtual void PopulateTemplate(BaseCodeTemplate template)
		{
		}

		public string Render()
		{
			CodeTemplate template = TemplateCompiler.CreateInstance(TemplateFileName);
			PopulateTemplate(template as BaseCodeTemplate);
			return template.RenderToString();
		}
	}
}
