// Stand-in for CodeSmith's template engine, which no package registry serves: the base class
// that a compiled .cst template derives from. Only what CodeBlock and BaseCodeTemplate call.
using System.IO;

namespace CodeSmith.Engine
{
	public class CodeTemplate
	{
		/// <summary>
		/// Where the template's text and expressions are written while it renders.
		/// </summary>
		protected TextWriter Response { get; private set; }

		public string RenderToString()
		{
			using (StringWriter writer = new StringWriter())
			{
				Response = writer;
				Render();
				return writer.ToString();
			}
		}

		/// <summary>
		/// TemplateCompiler overrides this with the .cst's text and code blocks; a class with no
		/// template behind it has nothing to write.
		/// </summary>
		protected virtual void Render()
		{
		}
	}
}
