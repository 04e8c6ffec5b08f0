using CodeSmith.Engine;

namespace zenneNia.CodeGen.Models
{
	/// <summary>
	/// One piece of a TemplatedFile, rendered from a .cst template whose class the block fills
	/// in through PopulateTemplate.
	/// </summary>
	public class CodeBlock
	{
		private static string _templatePath = string.Empty;
		/// <summary>
		/// The folder of the .cst templates: the registry value that the T4 templates read, with the
		/// same error when it is missing.
		/// </summary>
		public static string TemplatePath
		{
			get
			{
				if (string.IsNullOrEmpty(_templatePath))
				{
					_templatePath = new T4.T4Template(null).TemplatePath;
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
