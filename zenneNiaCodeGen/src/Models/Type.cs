using System.Collections.Generic;
using System.Xml.Serialization;

namespace zenneNia.CodeGen.Models
{
	/// <summary>
	/// The entity class of a table: its columns and associations.
	/// </summary>
	public class Type
	{
		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public string Id { get; set; }

		[XmlElement("Column")]
		public List<Column> Columns { get; set; } = new List<Column>();

		[XmlElement("Association")]
		public List<Association> Associations { get; set; } = new List<Association>();
	}
}
