/*
 * Maps one Association element of a .dbml type onto attributes that XmlSerializer reads and
 * writes.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace zenneNia.CodeGen.Models
{
	public class Association
	{
		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public string Member { get; set; }

		[XmlAttribute]
		public string ThisKey { get; set; }

		[XmlAttribute]
		public string OtherKey { get; set; }

		[XmlAttribute]
		public string Type { get; set; }

		/// <summary>
		/// When false, IsForeignKey is left out of the written file.
		/// </summary>
		[XmlAttribute, DefaultValue(false)]
		public bool IsForeignKey { get; set; }
	}
}
