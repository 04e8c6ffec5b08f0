using System.ComponentModel;
using System.Xml.Serialization;

namespace zenneNia.CodeGen.Models
{
	public class Parameter
	{
		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute("Parameter")]
		public string ParameterName { get; set; }

		[XmlAttribute]
		public string Type { get; set; }

		[XmlAttribute]
		public string DbType { get; set; }

		/// <summary>
		/// Empty for an input parameter, which the file then leaves out.
		/// </summary>
		[XmlAttribute, DefaultValue("")]
		public string Direction { get; set; }
	}
}
