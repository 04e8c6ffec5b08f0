/*
 * Holds a function's Return element, whose Type attribute names the returned type.
 */
using System.Xml.Serialization;

namespace zenneNia.CodeGen.Models
{
	public class Return
	{
		[XmlAttribute]
		public string Type { get; set; }
	}
}
