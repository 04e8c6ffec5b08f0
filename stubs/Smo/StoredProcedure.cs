// Stand-in for SQL Server Management Objects (SMO): a PostgreSQL procedure and its parameters.
using System.Collections.Generic;

namespace Microsoft.SqlServer.Management.Smo
{
	public class StoredProcedure
	{
		private readonly string _connectionString;
		private readonly string _specificName;
		private List<StoredProcedureParameter> _parameters;

		public StoredProcedure(string connectionString, string schema, string name, string specificName)
		{
			_connectionString = connectionString;
			_specificName = specificName;
			Schema = schema;
			Name = name;
		}

		public string Name { get; private set; }
		public string Schema { get; private set; }
		/// <summary>
		/// IsSystemObject here only checks the schema name, so any procedure in information_schema
		/// or a pg_ schema counts as system, unlike SMO, which reads the server's own flag for each
		/// object.
		/// </summary>
		public bool IsSystemObject { get { return Catalog.IsSystemSchema(Schema); } }

		/// <summary>
		/// Named as SQL Server names them, with a leading '@'; OUT and INOUT ones are output
		/// parameters.
		/// </summary>
		public List<StoredProcedureParameter> Parameters
		{
			get
			{
				if (_parameters == null)
				{
					_parameters = new List<StoredProcedureParameter>();
					foreach (object[] row in Catalog.Query(_connectionString,
						@"SELECT parameter_name, data_type, character_maximum_length, numeric_precision, numeric_scale, parameter_mode
						FROM information_schema.parameters WHERE specific_schema = @schema AND specific_name = @name ORDER BY ordinal_position",
						"schema", Schema, "name", _specificName))
					{
						_parameters.Add(new StoredProcedureParameter
						{
							Name = "@" + row[0],
							DataType = DataType.FromPostgres((string)row[1], row[2], row[3], row[4]),
							IsOutputParameter = (string)row[5] != "IN"
						});
					}
				}
				return _parameters;
			}
		}
	}

	public class StoredProcedureParameter
	{
		public string Name { get; set; }
		public DataType DataType { get; set; }
		public bool IsOutputParameter { get; set; }
	}
}
