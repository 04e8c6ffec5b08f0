using System.Collections.Generic;
using System.Xml.Serialization;

namespace zenneNia.CodeGen.Models
{
	/// <summary>
	/// A stored procedure: its parameters and either a result ElementType or a Return type.
	/// </summary>
	public class Function
	{
		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public string Method { get; set; }

		[XmlElement("Parameter")]
		public List<Parameter> Parameters { get; set; } = new List<Parameter>();

		public ElementType ElementType { get; set; }

		public Return Return { get; set; }
	}
}
