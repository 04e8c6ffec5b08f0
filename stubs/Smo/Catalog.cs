// Stand-in for SQL Server Management Objects (SMO): runs the catalog queries against PostgreSQL.
using System.Collections.Generic;
using Npgsql;

namespace Microsoft.SqlServer.Management.Smo
{
	internal static class Catalog
	{
		/// <summary>
		/// Runs a query whose values are parameters ("@schema" and the like) and returns its rows.
		/// </summary>
		public static List<object[]> Query(string connectionString, string sql, params object[] namesAndValues)
		{
			List<object[]> rows = new List<object[]>();
			using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
			using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
			{
				for (int i = 0; i < namesAndValues.Length; i += 2)
				{
					command.Parameters.AddWithValue((string)namesAndValues[i], namesAndValues[i + 1]);
				}
				connection.Open();
				using (NpgsqlDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						object[] row = new object[reader.FieldCount];
						reader.GetValues(row);
						rows.Add(row);
					}
				}
			}
			return rows;
		}

		public static bool IsSystemSchema(string schema)
		{
			return schema == "information_schema" || schema.StartsWith("pg_");
		}

		public static int ToInt(object value, int valueWhenNull)
		{
			return value == null || value is System.DBNull ? valueWhenNull : System.Convert.ToInt32(value);
		}
	}
}
