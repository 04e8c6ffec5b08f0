// Stand-in for SQL Server Management Objects (SMO): a PostgreSQL table, its columns and its
// foreign keys, read from the catalog when first asked for.
using System.Collections.Generic;
using System.Data;

namespace Microsoft.SqlServer.Management.Smo
{
	public class Table
	{
		private readonly string _connectionString;
		private List<Column> _columns;
		private List<ForeignKey> _foreignKeys;

		public Table(string connectionString, string schema, string name)
		{
			_connectionString = connectionString;
			Schema = schema;
			Name = name;
		}

		public string Name { get; private set; }
		public string Schema { get; private set; }
		public bool IsSystemObject { get { return Catalog.IsSystemSchema(Schema); } }

		/// <summary>
		/// Columns and ForeignKeys are plain Lists indexed only by position, unlike SMO's
		/// ColumnCollection and ForeignKeyCollection, which also take a name as their index.
		/// </summary>
		public List<Column> Columns
		{
			get
			{
				if (_columns == null)
				{
					_columns = new List<Column>();
					// Identity is also true for a column whose default calls nextval, as a serial
					// column's does, whereas SMO marks only SQL Server IDENTITY columns.
					foreach (object[] row in Catalog.Query(_connectionString,
						@"SELECT c.column_name, c.data_type, c.character_maximum_length, c.numeric_precision, c.numeric_scale,
							c.is_nullable = 'YES', c.is_identity = 'YES' OR coalesce(c.column_default, '') LIKE 'nextval(%',
							EXISTS (SELECT 1 FROM information_schema.table_constraints tc
								JOIN information_schema.key_column_usage k ON k.constraint_schema = tc.constraint_schema AND k.constraint_name = tc.constraint_name
								WHERE tc.constraint_type = 'PRIMARY KEY' AND tc.table_schema = c.table_schema AND tc.table_name = c.table_name AND k.column_name = c.column_name)
						FROM information_schema.columns c WHERE c.table_schema = @schema AND c.table_name = @name ORDER BY c.ordinal_position",
						"schema", Schema, "name", Name))
					{
						_columns.Add(new Column
						{
							Name = (string)row[0],
							DataType = DataType.FromPostgres((string)row[1], row[2], row[3], row[4]),
							Nullable = (bool)row[5],
							Identity = (bool)row[6],
							InPrimaryKey = (bool)row[7]
						});
					}
				}
				return _columns;
			}
		}

		/// <summary>
		/// The keys this table holds, each with its columns in key order.
		/// </summary>
		public List<ForeignKey> ForeignKeys
		{
			get
			{
				if (_foreignKeys == null)
				{
					_foreignKeys = new List<ForeignKey>();
					foreach (object[] row in Catalog.Query(_connectionString,
						@"SELECT con.conname, fns.nspname, ft.relname, a.attname, fa.attname
						FROM pg_constraint con
							JOIN pg_class t ON t.oid = con.conrelid JOIN pg_namespace ns ON ns.oid = t.relnamespace
							JOIN pg_class ft ON ft.oid = con.confrelid JOIN pg_namespace fns ON fns.oid = ft.relnamespace
							CROSS JOIN LATERAL unnest(con.conkey, con.confkey) WITH ORDINALITY AS k(attnum, fattnum, ord)
							JOIN pg_attribute a ON a.attrelid = con.conrelid AND a.attnum = k.attnum
							JOIN pg_attribute fa ON fa.attrelid = con.confrelid AND fa.attnum = k.fattnum
						WHERE con.contype = 'f' AND ns.nspname = @schema AND t.relname = @name ORDER BY con.conname, k.ord",
						"schema", Schema, "name", Name))
					{
						ForeignKey key = _foreignKeys.Find(k => k.Name == (string)row[0]);
						if (key == null)
						{
							key = new ForeignKey { Name = (string)row[0], ReferencedTableSchema = (string)row[1], ReferencedTable = (string)row[2] };
							_foreignKeys.Add(key);
						}
						key.Columns.Add(new ForeignKeyColumn { Name = (string)row[3], ReferencedColumn = (string)row[4], Parent = key });
					}
				}
				return _foreignKeys;
			}
		}

		/// <summary>
		/// The keys of other tables that reference this one: the referencing table's schema, its
		/// name and the key's name, in that column order.
		/// </summary>
		public DataTable EnumForeignKeys()
		{
			DataTable keys = new DataTable();
			keys.Columns.Add("Table_Schema");
			keys.Columns.Add("Table_Name");
			keys.Columns.Add("Name");
			foreach (object[] row in Catalog.Query(_connectionString,
				@"SELECT ns.nspname, t.relname, con.conname
				FROM pg_constraint con
					JOIN pg_class t ON t.oid = con.conrelid JOIN pg_namespace ns ON ns.oid = t.relnamespace
					JOIN pg_class ft ON ft.oid = con.confrelid JOIN pg_namespace fns ON fns.oid = ft.relnamespace
				WHERE con.contype = 'f' AND fns.nspname = @schema AND ft.relname = @name ORDER BY con.conname",
				"schema", Schema, "name", Name))
			{
				keys.Rows.Add(row);
			}
			return keys;
		}
	}

	public class Column
	{
		public string Name { get; set; }
		public DataType DataType { get; set; }
		public bool Nullable { get; set; }
		public bool Identity { get; set; }
		public bool InPrimaryKey { get; set; }
	}

	public class ForeignKey
	{
		public string Name { get; set; }
		public string ReferencedTable { get; set; }
		public string ReferencedTableSchema { get; set; }
		public List<ForeignKeyColumn> Columns { get; } = new List<ForeignKeyColumn>();
	}

	public class ForeignKeyColumn
	{
		public string Name { get; set; }
		public string ReferencedColumn { get; set; }
		public ForeignKey Parent { get; set; }
	}
}
