// Stand-in for SQL Server Management Objects (SMO), which only talk to a SQL Server: these
// classes read the catalog of the PostgreSQL server that a SQL Server connection string names.
using System.Data.SqlClient;
using Npgsql;

namespace Microsoft.SqlServer.Management.Common
{
	/// <summary>
	/// Turns the SQL Server connection string into a PostgreSQL one: Data Source (host, or
	/// host,port) gives the host, Initial Catalog the database, User ID and Password the login.
	/// </summary>
	public class ServerConnection
	{
		public ServerConnection(SqlConnection connection)
		{
			SqlConnectionStringBuilder sql = new SqlConnectionStringBuilder(connection.ConnectionString);
			string[] dataSource = sql.DataSource.Split(',');
			NpgsqlConnectionStringBuilder postgres = new NpgsqlConnectionStringBuilder
			{
				Host = dataSource[0],
				Database = string.IsNullOrEmpty(sql.InitialCatalog) ? "postgres" : sql.InitialCatalog,
				Username = sql.UserID,
				Password = sql.Password
			};
			if (dataSource.Length > 1)
			{
				postgres.Port = int.Parse(dataSource[1]);
			}
			ConnectionString = postgres.ConnectionString;
		}

		/// <summary>
		/// The PostgreSQL connection string.
		/// </summary>
		public string ConnectionString { get; private set; }
	}
}
