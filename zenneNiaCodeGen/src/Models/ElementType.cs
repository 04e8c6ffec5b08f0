using System.Collections.Generic;
using System.Xml.Serialization;

namespace zenneNia.CodeGen.Models
{
	/// <summary>
	/// A function's result: its own columns, or IdRef naming the Type of a table.
	/// </summary>
	public class ElementType
	{
		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public string IdRef { get; set; }

		[XmlElement("Column")]
		public List<Column> Columns { get; set; } = new List<Column>();
	}
}
