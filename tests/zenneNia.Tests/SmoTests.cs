/*
 * A ShopDatabase fixture creates a uniquely named PostgreSQL database with a dbo schema, category
 * and product tables joined by one foreign key, and a procedure. xUnit builds it once for all
 * SmoTests and disposes it afterwards, which drops the database. The tests read it through
 * SmoUtil, turn its tables and procedures into DBML models, and check types, keys, both foreign
 * key ends, syncing and the no-connection error. Because the fixture is shared, the column that
 * one test adds stays for the others. Those tests index category's first three columns, which that
 * column, added last, does not move.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using Npgsql;
using Xunit;
using zenneNia.CodeGen.Models;
using zenneNia.CodeGen.Util;
using zenneNia.Util;
using Column = zenneNia.CodeGen.Models.Column;
using Table = zenneNia.CodeGen.Models.Table;

namespace zenneNia.Tests
{
	/// <summary>
	/// A database of the tests' own on the local PostgreSQL, dropped afterwards.
	/// </summary>
	public class ShopDatabase : IDisposable
	{
		/// <summary>
		/// The admin connection to the default database. Replace("postgres", Name) swaps in the
		/// test database, so that word must appear in this string only as the database value.
		/// </summary>
		private const string Server = "Host=localhost;Username=zennenia;Password=zennenia;Database=postgres";

		public ShopDatabase()
		{
			// A fixed prefix plus the first 8 hex digits of a GUID; the N format has no hyphens,
			// so the name needs no quoting.
			Name = "zennenia_" + Guid.NewGuid().ToString("N").Substring(0, 8);
			// The database is created over the admin connection; the schema, tables and procedure
			// then go into the new database.
			Execute(Server, "CREATE DATABASE " + Name);
			// These columns set the expectations below: serial becomes an identity key, char(1)
			// becomes System.Char, numeric(10,2) becomes Decimal(10,2) and bytea becomes Binary.
			// product_id, a plain integer, is not generated.
			Execute(Server.Replace("postgres", Name), @"
				CREATE SCHEMA dbo;
				CREATE TABLE dbo.category (category_id serial PRIMARY KEY, name varchar(50) NOT NULL, code char(1));
				CREATE TABLE dbo.product (product_id integer PRIMARY KEY, category_id integer CONSTRAINT fk_product_category REFERENCES dbo.category,
					price numeric(10,2), added timestamp, picture bytea);
				CREATE PROCEDURE dbo.count_products(IN category integer, OUT total integer) LANGUAGE plpgsql
					AS $$ BEGIN SELECT count(*) INTO total FROM dbo.product WHERE category_id = category; END $$;");
			// Used for SMO through SqlConnection, and copied into each DBML's connection by Dbml.
			ConnectionString = "Data Source=localhost;Initial Catalog=" + Name + ";User ID=zennenia;Password=zennenia";
		}

		public string Name { get; private set; }
		public string ConnectionString { get; private set; }

		public void Execute(string sql)
		{
			Execute(Server.Replace("postgres", Name), sql);
		}

		public Database SmoDatabase()
		{
			// Builds a new SMO server and connection on each call.
			return SmoUtil.GetSmoDatabase(new Server(new ServerConnection(new SqlConnection(ConnectionString))), Name);
		}

		/// <summary>
		/// A DBML for this database, as the manager reads it, holding the given tables.
		/// </summary>
		public DbmlData Dbml(params Table[] tables)
		{
			string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dbml");
			// Written blank so that DbmlData loads an empty model, which is then filled in.
			File.WriteAllText(path, " ");
			DbmlData dbml = new DbmlData(path, "ShopData");
			dbml.DB.Name = Name;
			dbml.DB.Connection = new Connection { ConnectionString = ConnectionString };
			dbml.DB.Tables.AddRange(tables);
			return dbml;
		}

		public void Dispose()
		{
			// Pooled connections left by Execute can still be open on the test database; clearing
			// the pools closes them before the drop.
			NpgsqlConnection.ClearAllPools();
			// FORCE ends any other session still connected, so the drop is not blocked.
			Execute(Server, "DROP DATABASE " + Name + " WITH (FORCE)");
		}

		private static void Execute(string connectionString, string sql)
		{
			// A new connection for each statement, disposed when the statement is done.
			using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
			using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
			{
				connection.Open();
				command.ExecuteNonQuery();
			}
		}
	}

	public class SmoTests : IClassFixture<ShopDatabase>
	{
		private readonly ShopDatabase _database;

		public SmoTests(ShopDatabase database)
		{
			_database = database;
		}

		private Microsoft.SqlServer.Management.Smo.Table SmoTable(string name)
		{
			return SmoUtil.GetSmoTable(_database.SmoDatabase(), "dbo", name);
		}

		[Fact]
		public void TablesNotInTheDbmlAreListed()
		{
			// The DBML holds only category, so product alone is expected in the list.
			DbmlData dbml = _database.Dbml(new Table { Name = "dbo.category", Type = new CodeGen.Models.Type { Name = "Category" } });
			Assert.Equal(new[] { "product" }, SmoUtil.GetAllTablesNotInDbml(dbml).Select(t => t.Name));
		}

		[Fact]
		public void TableFromTheDatabaseHasItsTypesKeysAndBothEndsOfTheForeignKey()
		{
			Table category = SmoUtil.GetDbmlTableFromSmoTable(SmoTable("category"));
			Table product = SmoUtil.GetDbmlTableFromSmoTable(SmoTable("product"));

			Assert.Equal("dbo.category", category.Name);
			Assert.Equal("Category", category.Type.Name);
			Assert.Equal("Categories", category.Member);
			// Columns are read in table order.
			Column id = category.Type.Columns[0];
			Assert.Equal("System.Int32", id.Type);
			Assert.Equal("Int NOT NULL IDENTITY", id.DbType);
			Assert.True(id.IsPrimaryKey && id.IsDbGenerated && !id.CanBeNull);
			// varchar(50) NOT NULL is expected as NVarChar(50) NOT NULL.
			Assert.Equal(new[] { "System.String", "NVarChar(50) NOT NULL" }, new[] { category.Type.Columns[1].Type, category.Type.Columns[1].DbType });
			Assert.Equal(new[] { "System.Char", "NChar(1)" }, new[] { category.Type.Columns[2].Type, category.Type.Columns[2].DbType });
			// product's five columns, in table order.
			Assert.Equal(new[] { "System.Int32", "System.Int32", "System.Decimal", "System.DateTime", "System.Data.Linq.Binary" }, product.Type.Columns.Select(c => c.Type));
			Assert.Equal("Decimal(10,2)", product.Type.Columns[2].DbType);
			Assert.False(product.Type.Columns[0].IsDbGenerated);

			// Each table carries one end of the foreign key. product has the referencing end, with
			// both column names; category has the referenced end, with the referencing table and
			// its schema.
			TableRelationship referencing = product.TableRelationships.Single();
			Assert.True(referencing.IsReferencingTable);
			Assert.Equal(new[] { "fk_product_category", "category", "dbo", "category_id", "category_id" },
				new[] { referencing.ForeignKeyName, referencing.ReferencedTable, referencing.ReferencedTableSchema, referencing.ReferencedColumn, referencing.ReferencingColumn });
			TableRelationship referenced = category.TableRelationships.Single();
			Assert.False(referenced.IsReferencingTable);
			Assert.Equal(new[] { "fk_product_category", "product", "dbo" }, new[] { referenced.ForeignKeyName, referenced.ReferencingTable, referenced.ReferencingTableSchema });

			DbmlUtil.PairTableRelationships(new List<Table> { category, product });
			Assert.True(referencing.Paired && referenced.Paired);
			// Pairing copies the referencing column onto the referenced end.
			Assert.Equal("category_id", referenced.ReferencingColumn);
		}

		[Fact]
		public void SyncKeepsTheDbmlNamesAndPicksUpANewColumn()
		{
			Table category = SmoUtil.GetDbmlTableFromSmoTable(SmoTable("category"));
			// Renames parts of the model and then adds a column to the live table, so the sync
			// meets both kinds of change.
			category.Type.Name = "Group";
			category.Member = "Groups";
			category.Type.Columns[0].Member = "Id";
			category.Type.Columns[0].UpdateCheck = "Never";
			_database.Execute("ALTER TABLE dbo.category ADD COLUMN note text");

			Table synced = SmoUtil.SyncDbmlTableWithDatabase(_database.SmoDatabase(), category);

			// The sync keeps the names and settings made in the model and appends the new column,
			// typing text as System.String.
			Assert.Equal("Group", synced.Type.Name);
			Assert.Equal("Groups", synced.Member);
			Assert.Equal("Id", synced.Type.Columns[0].Member);
			Assert.Equal("Never", synced.Type.Columns[0].UpdateCheck);
			Assert.Equal("note", synced.Type.Columns.Last().Name);
			Assert.Equal("System.String", synced.Type.Columns.Last().Type);

			Table dropped = new Table { Name = "dbo.discount", Type = new CodeGen.Models.Type { Name = "Discount" } };
			// A table that is not in the database comes back as the same object.
			Assert.Same(dropped, SmoUtil.SyncDbmlTableWithDatabase(_database.SmoDatabase(), dropped));
		}

		[Fact]
		public void ProcedureMappedToAResultClassBecomesAFunction()
		{
			// An empty DBML holds no functions, so the one procedure is listed.
			StoredProcedure proc = SmoUtil.GetAllStoredProceduresNotInDbml(_database.Dbml()).Single();
			Assert.Equal("count_products", proc.Name);

			// Maps the procedure name to the class its result becomes.
			Dictionary<string, string> mapped = new Dictionary<string, string> { { "count_products", "Category" } };
			Function function = SmoUtil.GetDbmlFunctionFromSmoStoredProcedure(proc, new SqlConnection(_database.ConnectionString), mapped);

			Assert.Equal("dbo.count_products", function.Name);
			Assert.Equal("count_products", function.Method);
			Assert.Equal(new[] { "category", "total" }, function.Parameters.Select(p => p.Name));
			Assert.Equal(new[] { "System.Int32", "System.Int32" }, function.Parameters.Select(p => p.Type));
			// IN gives an empty direction and OUT gives InOut.
			Assert.Equal(new[] { "", "InOut" }, function.Parameters.Select(p => p.Direction));
			Assert.Equal("Category", function.ElementType.IdRef);
		}

		[Fact]
		public void NoConnectionStringMeansNoListing()
		{
			DbmlData dbml = _database.Dbml();
			dbml.DB.Connection = null;
			// With no connection, the listing throws instead of connecting.
			Exception error = Assert.Throws<Exception>(() => SmoUtil.GetAllStoredProceduresNotInDbml(dbml));
			Assert.StartsWith("Connection string not found", error.Message);
		}
	}
}
