using System.Collections.Generic;
using System.Xml.Serialization;

namespace zenneNia.CodeGen.Models
{
	/// <summary>
	/// The Database element of a .dbml file; Views are not part of the file.
	/// </summary>
	public class DataBase
	{
		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public string Class { get; set; }

		[XmlIgnore]
		public string XmlNamespace { get; set; } = DbmlData.DbmlNamespace;

		public Connection Connection { get; set; }

		[XmlElement("Table")]
		public List<Table> Tables { get; set; } = new List<Table>();

		[XmlIgnore]
		public List<Table> Views { get; set; } = new List<Table>();

		[XmlElement("Function")]
		public List<Function> Functions { get; set; } = new List<Function>();
	}
}
