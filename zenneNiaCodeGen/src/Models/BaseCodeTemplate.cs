using CodeSmith.Engine;

namespace zenneNia.CodeGen.Models
{
	/// <summary>
	/// The class a .cst template inherits: the entity the code is generated for.
	/// </summary>
	public abstract class BaseCodeTemplate : CodeTemplate
	{
		public string EntityBaseClass { get; set; }
		public string Namespace { get; set; }
		public string EntityClass { get; set; }
		public Table Table { get; set; }
		public string DataContextClass { get; set; }
	}
}
