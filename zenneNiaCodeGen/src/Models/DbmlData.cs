using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace zenneNia.CodeGen.Models
{
	/// <summary>
	/// One .dbml file of the solution: where it lives, which project holds it, and its database
	/// model, read from and written to the LINQ to SQL format through XmlSerializer.
	/// </summary>
	public class DbmlData
	{
		public const string DbmlNamespace = "http://schemas.microsoft.com/linqtosql/dbml/2007";

		private static XmlSerializer _serializer = CreateSerializer();

		public string Name { get; set; }
		public DataBase DB { get; set; }
		public string FilePath { get; set; }
		public string ProjectName { get; set; }

		public DbmlData()
		{
		}

		/// <summary>
		/// A file holding only white space, as Create DBML writes it, gives an empty database.
		/// </summary>
		public DbmlData(string filePath, string projectName)
		{
			FilePath = filePath;
			ProjectName = projectName;
			Name = Path.GetFileNameWithoutExtension(filePath);

			string content = File.ReadAllText(filePath);
			if (string.IsNullOrWhiteSpace(content))
			{
				DB = new DataBase();
			}
			else
			{
				using (StringReader reader = new StringReader(content))
				{
					DB = (DataBase)_serializer.Deserialize(reader);
				}
			}
		}

		public XElement SerializeToXml()
		{
			XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
			namespaces.Add(string.Empty, DbmlNamespace);

			XDocument document = new XDocument();
			using (XmlWriter writer = document.CreateWriter())
			{
				_serializer.Serialize(writer, DB, namespaces);
			}
			return document.Root;
		}

		/// <summary>
		/// An ElementType's IdRef names a table's Type, so that Type carries the matching Id.
		/// </summary>
		public void InitializeDerivedProperties()
		{
			foreach (Function function in DB.Functions)
			{
				if (function.ElementType != null && !string.IsNullOrEmpty(function.ElementType.IdRef))
				{
					Table table = DB.Tables.Find(t => t.Type != null && t.Type.Name == function.ElementType.IdRef);
					if (table != null)
					{
						table.Type.Id = function.ElementType.IdRef;
					}
				}
			}
		}

		/// <summary>
		/// Connection carries no serialization attributes of its own, so its properties are mapped
		/// to the format's attributes here.
		/// </summary>
		private static XmlSerializer CreateSerializer()
		{
			XmlAttributeOverrides overrides = new XmlAttributeOverrides();
			foreach (string property in new[] { "Mode", "ConnectionString", "SettingsObjectName", "SettingsPropertyName", "Provider" })
			{
				overrides.Add(typeof(Connection), property, new XmlAttributes { XmlAttribute = new XmlAttributeAttribute(property) });
			}
			return new XmlSerializer(typeof(DataBase), overrides, new System.Type[0], new XmlRootAttribute("Database") { Namespace = DbmlNamespace }, DbmlNamespace);
		}
	}
}
