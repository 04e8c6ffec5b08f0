// Stand-in for CodeSmith's template engine, which no package registry serves: turns a .cst file
// (CodeTemplate, Assembly and Import directives, text, <% code %> and <%= expression %>) into a
// class deriving from the Inherits class, compiled in memory with CodeDom's C# compiler.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.CSharp;

namespace CodeSmith.Engine
{
	public class TemplateCompiler
	{
		private static readonly Regex BlockPattern = new Regex(@"<%(?<kind>[@=]?)(?<body>.*?)%>", RegexOptions.Singleline);
		private static readonly Regex AttributePattern = new Regex(@"(?<name>\w+)\s*=\s*""(?<value>[^""]*)""");

		/// <summary>
		/// Compiled template classes by template text, so that one template rendered for many
		/// tables is compiled once.
		/// </summary>
		private static readonly Dictionary<string, System.Type> Compiled = new Dictionary<string, System.Type>();

		/// <summary>
		/// Returns a new instance of the template file's class, compiling it when its text is new; a
		/// template that does not compile throws with the compiler's errors.
		/// </summary>
		public static CodeTemplate CreateInstance(string templateFile)
		{
			string content = File.ReadAllText(templateFile);
			System.Type templateType;
			if (!Compiled.TryGetValue(content, out templateType))
			{
				templateType = Compile(templateFile, content);
				Compiled[content] = templateType;
			}
			return (CodeTemplate)Activator.CreateInstance(templateType);
		}

		private static System.Type Compile(string templateFile, string content)
		{
			string inherits = typeof(CodeTemplate).FullName;
			List<string> imports = new List<string> { "System" };
			HashSet<string> references = new HashSet<string> { "System.dll", "System.Core.dll", typeof(CodeTemplate).Assembly.Location };
			StringBuilder body = new StringBuilder();

			int position = 0;
			foreach (Match block in BlockPattern.Matches(content))
			{
				AppendText(body, content.Substring(position, block.Index - position));
				position = block.Index + block.Length;
				string code = block.Groups["body"].Value;
				switch (block.Groups["kind"].Value)
				{
					case "@":
						Dictionary<string, string> attributes = AttributePattern.Matches(code).Cast<Match>()
							.ToDictionary(a => a.Groups["name"].Value, a => a.Groups["value"].Value, StringComparer.OrdinalIgnoreCase);
						string directive = code.Trim().Split(' ', '\t', '\r', '\n')[0];
						if (directive == "CodeTemplate" && attributes.ContainsKey("Inherits"))
						{
							inherits = attributes["Inherits"];
						}
						else if (directive == "Assembly" && attributes.ContainsKey("Name"))
						{
							references.Add(ResolveReference(attributes["Name"]));
						}
						else if (directive == "Import" && attributes.ContainsKey("Namespace"))
						{
							imports.Add(attributes["Namespace"]);
						}
						break;
					case "=":
						body.Append("Response.Write(").Append(code).AppendLine(");");
						break;
					default:
						body.AppendLine(code);
						break;
				}
			}
			AppendText(body, content.Substring(position));

			System.Type baseType = FindType(inherits);
			if (baseType == null)
			{
				throw new Exception(string.Format("Template {0} inherits {1}, which is not loaded", templateFile, inherits));
			}
			AddReferences(references, baseType.Assembly);

			StringBuilder source = new StringBuilder();
			foreach (string import in imports)
			{
				source.Append("using ").Append(import).AppendLine(";");
			}
			source.Append("public class GeneratedTemplate : ").Append(baseType.FullName.Replace('+', '.')).AppendLine(" {");
			source.AppendLine("protected override void Render() {").Append(body).AppendLine("}}");

			CompilerParameters parameters = new CompilerParameters(references.ToArray()) { GenerateInMemory = true };
			CompilerResults results;
			using (CSharpCodeProvider provider = new CSharpCodeProvider())
			{
				results = provider.CompileAssemblyFromSource(parameters, source.ToString());
			}
			if (results.Errors.HasErrors)
			{
				StringBuilder message = new StringBuilder("Template " + templateFile + " does not compile:");
				foreach (CompilerError error in results.Errors)
				{
					message.AppendLine().Append(error.ToString());
				}
				throw new Exception(message.ToString());
			}
			return results.CompiledAssembly.GetType("GeneratedTemplate");
		}

		private static void AppendText(StringBuilder body, string text)
		{
			if (text.Length > 0)
			{
				body.Append("Response.Write(@\"").Append(text.Replace("\"", "\"\"")).AppendLine("\");");
			}
		}

		/// <summary>
		/// Finds a type by its full name, or by its plain name when that is all the template gives.
		/// </summary>
		private static System.Type FindType(string name)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly.IsDynamic)
				{
					continue;
				}
				System.Type type = assembly.GetType(name);
				if (type == null)
				{
					try
					{
						type = assembly.GetTypes().FirstOrDefault(t => t.Name == name);
					}
					catch (ReflectionTypeLoadException)
					{
					}
				}
				if (type != null)
				{
					return type;
				}
			}
			return null;
		}

		private static string ResolveReference(string name)
		{
			Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && a.GetName().Name == name);
			return loaded != null ? loaded.Location : name + ".dll";
		}

		/// <summary>
		/// The base class's assembly and the assemblies it refers to, where they can be loaded.
		/// </summary>
		private static void AddReferences(HashSet<string> references, Assembly assembly)
		{
			references.Add(assembly.Location);
			foreach (AssemblyName name in assembly.GetReferencedAssemblies())
			{
				try
				{
					references.Add(Assembly.Load(name).Location);
				}
				catch (IOException)
				{
				}
			}
		}
	}
}
