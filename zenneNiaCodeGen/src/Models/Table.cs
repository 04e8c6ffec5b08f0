using System.Collections.Generic;
using System.Xml.Serialization;

namespace zenneNia.CodeGen.Models
{
	/// <summary>
	/// A Table element; Name is the schema-qualified table name, e.g. "dbo.Orders". The foreign
	/// key ends in TableRelationships are worked out from the database and are not saved.
	/// </summary>
	public class Table
	{
		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public string Member { get; set; }

		public Type Type { get; set; }

		[XmlIgnore]
		public List<TableRelationship> TableRelationships { get; set; } = new List<TableRelationship>();
	}
}
