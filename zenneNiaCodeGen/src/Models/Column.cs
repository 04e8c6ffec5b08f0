using System.ComponentModel;
using System.Xml.Serialization;

namespace zenneNia.CodeGen.Models
{
	/// <summary>
	/// A Column element. CanBeNull is true when the file leaves it out, as in LINQ to SQL.
	/// </summary>
	public class Column
	{
		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public string Member { get; set; }

		[XmlAttribute]
		public string Type { get; set; }

		[XmlAttribute]
		public string DbType { get; set; }

		[XmlAttribute, DefaultValue(false)]
		public bool IsPrimaryKey { get; set; }

		[XmlAttribute, DefaultValue(false)]
		public bool IsDbGenerated { get; set; }

		[XmlAttribute, DefaultValue(true)]
		public bool CanBeNull { get; set; } = true;

		[XmlAttribute]
		public string UpdateCheck { get; set; }
	}
}
