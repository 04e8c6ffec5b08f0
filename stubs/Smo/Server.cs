// Stand-in for SQL Server Management Objects (SMO): a PostgreSQL server and its databases.
using System.Collections.Generic;
using Microsoft.SqlServer.Management.Common;
using Npgsql;

namespace Microsoft.SqlServer.Management.Smo
{
	public class Server
	{
		private readonly ServerConnection _connection;
		private List<Database> _databases;

		public Server(ServerConnection connection)
		{
			_connection = connection;
		}

		/// <summary>
		/// Databases is a plain List here, indexed only by position and sorted by name, unlike
		/// SMO's DatabaseCollection, which also takes a database name as its index.
		/// </summary>
		public List<Database> Databases
		{
			get
			{
				if (_databases == null)
				{
					_databases = new List<Database>();
					foreach (object[] row in Catalog.Query(_connection.ConnectionString, "SELECT datname FROM pg_database WHERE NOT datistemplate ORDER BY datname"))
					{
						NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(_connection.ConnectionString) { Database = (string)row[0] };
						_databases.Add(new Database((string)row[0], builder.ConnectionString));
					}
				}
				return _databases;
			}
		}

		/// <summary>
		/// SMO's hint to fetch these properties up front; the stand-in reads every property of an
		/// object in one query, so there is nothing more to fetch.
		/// </summary>
		public void SetDefaultInitFields(System.Type typeObject, params string[] fields)
		{
		}
	}

	public class Database
	{
		private readonly string _connectionString;
		private List<Table> _tables;
		private List<StoredProcedure> _storedProcedures;

		public Database(string name, string connectionString)
		{
			Name = name;
			_connectionString = connectionString;
		}

		public string Name { get; private set; }

		public List<Table> Tables
		{
			get
			{
				if (_tables == null)
				{
					_tables = new List<Table>();
					foreach (object[] row in Catalog.Query(_connectionString, "SELECT table_schema, table_name FROM information_schema.tables WHERE table_type = 'BASE TABLE' ORDER BY table_schema, table_name"))
					{
						_tables.Add(new Table(_connectionString, (string)row[0], (string)row[1]));
					}
				}
				return _tables;
			}
		}

		public List<StoredProcedure> StoredProcedures
		{
			get
			{
				if (_storedProcedures == null)
				{
					_storedProcedures = new List<StoredProcedure>();
					foreach (object[] row in Catalog.Query(_connectionString, "SELECT routine_schema, routine_name, specific_name FROM information_schema.routines WHERE routine_type = 'PROCEDURE' ORDER BY routine_schema, routine_name"))
					{
						_storedProcedures.Add(new StoredProcedure(_connectionString, (string)row[0], (string)row[1], (string)row[2]));
					}
				}
				return _storedProcedures;
			}
		}
	}
}
