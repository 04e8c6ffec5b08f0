/*
 * Reads a live SQL Server database through SMO and turns its tables and stored procedures into the
 * code generator's model objects. GetAllTablesNotInDbml and GetAllStoredProceduresNotInDbml
 * connect with the model's connection string and return database objects that the model does not
 * yet contain. GetDbmlTableFromSmoTable builds a fresh model table from the schema.
 * SyncDbmlTableWithDatabase uses that fresh table as its base and carries the model's own names
 * and settings over to it. For procedures, GetDbmlFunctionFromSmoStoredProcedure works out the
 * result shape with GetStoredProcedureResultData, which asks the server only for the columns of a
 * result set.
 */
using zenneNia.CodeGen.Models;
using zenneNia.CodeGen.Util;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Column = zenneNia.CodeGen.Models.Column;
using Database = Microsoft.SqlServer.Management.Smo.Database;
using Parameter = zenneNia.CodeGen.Models.Parameter;
using Table = zenneNia.CodeGen.Models.Table;

namespace zenneNia.Util
{
    /// <summary>
    /// Holds only static methods and keeps no state, so callers pass in every server, database and
    /// connection that a method needs.
    /// </summary>
    public class SmoUtil
    {
        /// <summary>
        /// Scans the server's databases using a case-sensitive, exact name match and returns null
        /// when nothing matches; if several matched, the last one found would win.
        /// </summary>
        public static Database GetSmoDatabase(Server server, string dbName)
        {
            Database smoDb = null;
            foreach (Database database in server.Databases)
            {
                if (database.Name == dbName)
                {
                    smoDb = database;
                }
            }

            return smoDb;
        }

        /// <summary>
        /// Both schema and table name must match exactly (case-sensitive), so "dbo.Orders" and
        /// "sales.Orders" stay distinct; returns null when no table matches.
        /// </summary>
        public static Microsoft.SqlServer.Management.Smo.Table GetSmoTable(Database smoDb, string schemaName, string tableName)
        {
            Microsoft.SqlServer.Management.Smo.Table smoTable = null;
            foreach (Microsoft.SqlServer.Management.Smo.Table databaseTable in smoDb.Tables)
            {
                if (databaseTable.Name == tableName && databaseTable.Schema == schemaName)
                {
                    smoTable = databaseTable;
                }
            }

            return smoTable;
        }

        /// <summary>
        /// Returns the non-system tables of the model's database that have no schema/name pair in
        /// the model, showing the error in a message box before rethrowing it.
        /// </summary>
        public static List<Microsoft.SqlServer.Management.Smo.Table> GetAllTablesNotInDbml(DbmlData dbml)
        {
            List<Microsoft.SqlServer.Management.Smo.Table> tables = new List<Microsoft.SqlServer.Management.Smo.Table>();

            try
            {
                // The one-element array lets the compiler infer a list of this anonymous type, and
                // RemoveAt then leaves it empty before the real entries are added.
                var t = new { SchemaName = "", TableName = "" };
                var dbmlTables = (new[] { t }).ToList();
                dbmlTables.RemoveAt(0);
                string schemaName, tableName;
                //build list of schema and name pairs to make comparison easier
                if (dbml.DB.Tables != null)
                {
                    foreach (var dbmlTable in dbml.DB.Tables)
                    {

                        // Model tables store a combined full name, so it is split here to compare
                        // with SMO's separate Schema and Name.
                        DbmlUtil.GetSchemaAndNameFromFullName(dbmlTable.Name, out schemaName, out tableName);
                        dbmlTables.Add(new { SchemaName = schemaName, TableName = tableName });
                    }
                }

                if (dbml.DB != null &&
                    dbml.DB.Connection != null &&
                    !String.IsNullOrEmpty(dbml.DB.Connection.ConnectionString))
                {
                    SqlConnection conn = new SqlConnection(dbml.DB.Connection.ConnectionString);
                    // The SMO server wraps a connection built from the model's own connection
                    // string.
                    Server server = new Server(new ServerConnection(conn));
                    server.SetDefaultInitFields(typeof(StoredProcedure), "IsSystemObject");
                    foreach (Database smoDb in server.Databases)
                    {
                        // Only the database whose name equals the model's database name is
                        // examined; other databases on the server are ignored.
                        if (smoDb.Name == dbml.DB.Name)
                        {
                            foreach (Microsoft.SqlServer.Management.Smo.Table smoTable in smoDb.Tables)
                            {
                                //exclude system tables
                                if (!smoTable.IsSystemObject)
                                {
                                    //find matching table in DBML - find returns null if no match found
                                    var dbmlTable = dbmlTables.Find(p => p.TableName == smoTable.Name && p.SchemaName == smoTable.Schema);
                                    // Anonymous types are reference types, so Find yields null
                                    // when no entry has the same table name and schema.
                                    if (dbmlTable == null) //no match - it's a new table
                                    {
                                        tables.Add(smoTable);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    throw new Exception("Connection string not found for " + dbml.Name);
                }
            }
            catch (Exception ex)
            {
                // The caller gets both a message box and the rethrown exception, including the one
                // raised when no connection string is present.
                MessageBox.Show(ex.Message);

                throw ex;
            }


            return tables;
        }

        /// <summary>
        /// Works like GetAllTablesNotInDbml but compares the database's non-system procedures
        /// against the model's functions, and reports errors only by throwing.
        /// </summary>
        public static List<StoredProcedure> GetAllStoredProceduresNotInDbml(DbmlData dbml)
        {
            List<StoredProcedure> storedProcedures = new List<StoredProcedure>();
            var t = new { SchemaName = "", ProcName = "" };
            var dbmlProcs = (new[] { t }).ToList();
            dbmlProcs.RemoveAt(0);
            string schemaName, procName;
            // Each model function name is split into schema and procedure name, giving the keys
            // that SMO procedures are matched against below.
            foreach (Function dbmlFunction in dbml.DB.Functions)
            {
                DbmlUtil.GetSchemaAndNameFromFullName(dbmlFunction.Name, out schemaName, out procName);
                dbmlProcs.Add(new { SchemaName = schemaName, ProcName = procName });
            }
            if (dbml.DB != null &&
                dbml.DB.Connection != null &&
                !String.IsNullOrEmpty(dbml.DB.Connection.ConnectionString))
            {
                SqlConnection conn = new SqlConnection(dbml.DB.Connection.ConnectionString);
                Server server = new Server(new ServerConnection(conn));
                // Asks SMO to load IsSystemObject up front whenever it fetches stored procedures,
                // because the loop below reads it on every procedure.
                server.SetDefaultInitFields(typeof(StoredProcedure), "IsSystemObject");
                foreach (Database smoDb in server.Databases)
                {
                    if (smoDb.Name == dbml.DB.Name)
                    {
                        foreach (StoredProcedure smoProc in smoDb.StoredProcedures)
                        {
                            //exclude system procedures
                            if (!smoProc.IsSystemObject)
                            {
                                //find matching proc in DBML - find returns null if no match found
                                var dbmlProc = dbmlProcs.Find(p => p.ProcName == smoProc.Name && p.SchemaName == smoProc.Schema);
                                // A procedure counts as new only when no model function has both
                                // the same schema and the same name.
                                if (dbmlProc == null) //no match - it's a new function
                                {
                                    storedProcedures.Add(smoProc);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                throw new Exception("Connection string not found for " + dbml.Name);
            }


            return storedProcedures;
        }

        /// <summary>
        /// Rebuilds a model table from the current database schema and keeps the model's own names
        /// and settings where they still match, so columns and relationships gone from the database
        /// drop out and new ones appear with default values.
        /// </summary>
        public static Table SyncDbmlTableWithDatabase(Database smoDb, Table dbmlTable)
        {
            string schemaName, tableName;
            DbmlUtil.GetSchemaAndNameFromFullName(dbmlTable.Name, out schemaName, out tableName);
            Microsoft.SqlServer.Management.Smo.Table smoTable = GetSmoTable(smoDb, schemaName, tableName);
            // A table that no longer exists in the database has nothing to sync with, so the model's
            // table is returned as it is.
            if (smoTable == null)
            {
                return dbmlTable;
            }

            //extract info from smotable and update it in dbmltable - i.e. pass update existing columns
            Table newDbmlTable = GetDbmlTableFromSmoTable(smoTable);

            // Ensures the Find calls below have a list to search even when the model table came
            // without relationships.
            if (dbmlTable.TableRelationships == null)
            {
                dbmlTable.TableRelationships = new List<TableRelationship>();
            }
            //handle relationships and columns
            foreach (var relationship in newDbmlTable.TableRelationships)
            {
                // Relationships are paired by foreign key name; a relationship that exists only in
                // the model is dropped, because the newly built table is what gets returned.
                TableRelationship dbmlRelationship = dbmlTable.TableRelationships.Find(r => r.ForeignKeyName == relationship.ForeignKeyName);

                if (dbmlRelationship != null) //found exact match
                {
                    // Paired always comes from the model, while each endpoint field keeps the
                    // database value unless that value is blank. For example, an incoming
                    // relationship built from the schema has no ReferencedColumn, so it takes the
                    // model's value.
                    relationship.Paired = dbmlRelationship.Paired;
                    relationship.ReferencedTable = String.IsNullOrEmpty(relationship.ReferencedTable) ? dbmlRelationship.ReferencedTable : relationship.ReferencedTable;
                    relationship.ReferencedTableSchema = String.IsNullOrEmpty(relationship.ReferencedTableSchema) ? dbmlRelationship.ReferencedTableSchema : relationship.ReferencedTableSchema;
                    relationship.ReferencedColumn = String.IsNullOrEmpty(relationship.ReferencedColumn) ? dbmlRelationship.ReferencedColumn : relationship.ReferencedColumn;
                    relationship.ReferencingTable = String.IsNullOrEmpty(relationship.ReferencingTable) ? dbmlRelationship.ReferencingTable : relationship.ReferencingTable;
                    relationship.ReferencingTableSchema = String.IsNullOrEmpty(relationship.ReferencingTableSchema) ? dbmlRelationship.ReferencingTableSchema : relationship.ReferencingTableSchema;
                    relationship.ReferencingColumn = String.IsNullOrEmpty(relationship.ReferencingColumn) ? dbmlRelationship.ReferencingColumn : relationship.ReferencingColumn;
                }
            }

            //since this is a Table type and one matching Name is passed, we don't really need to update, just pass the new Table variable to DBML
            //simplest thing is to update everything that might be out of date
            newDbmlTable.Member = dbmlTable.Member;
            // Along with Member above, the model's chosen type name replaces the generated
            // Pascal-case name, so customised names survive the sync.
            newDbmlTable.Type.Name = dbmlTable.Type.Name;

            //update properties for columns
            foreach (var column in newDbmlTable.Type.Columns)
            {
                // Columns are matched by exact name; a renamed column is treated as a new column
                // and loses its model settings.
                Column dbmlColumn = dbmlTable.Type.Columns.Find(c => c.Name == column.Name);

                if (dbmlColumn != null) //try and update existing column
                {
                    // An empty Member is stored as null, while UpdateCheck is copied from the
                    // model as it is.
                    column.Member = String.IsNullOrEmpty(dbmlColumn.Member) ? null : dbmlColumn.Member;
                    column.UpdateCheck = dbmlColumn.UpdateCheck;
                }
            }

            return newDbmlTable;
        }


        /// <summary>
        /// Builds a model table with default names from the schema, e.g. table "order_item" becomes
        /// type "OrderItem" and member "OrderItems".
        /// </summary>
        public static Table GetDbmlTableFromSmoTable(Microsoft.SqlServer.Management.Smo.Table smoTable)
        {
            Table dbmlTable = new Table();
            // The model name combines schema and table name through BuildDbmlTableName, the form
            // that GetSchemaAndNameFromFullName splits apart again.
            dbmlTable.Name = DbmlUtil.BuildDbmlTableName(smoTable.Schema, smoTable.Name);

            dbmlTable.Type = new zenneNia.CodeGen.Models.Type();
            dbmlTable.Type.Name = StringUtil.GetPascalCaseName(smoTable.Name);
            dbmlTable.Member = StringUtil.Pluralize(dbmlTable.Type.Name);

            dbmlTable.Type.Columns = new List<Column>();
            dbmlTable.Type.Associations = new List<Association>();
            dbmlTable.TableRelationships = new List<TableRelationship>();

            //add referencing tables - i.e. tables that this table has foreign keys to.
            foreach (ForeignKey fk in smoTable.ForeignKeys)
            {
                string referencedTable = fk.ReferencedTable;
                string referencedTableSchema = fk.ReferencedTableSchema;
                // One relationship is added per key column, so a foreign key over two columns
                // yields two entries that share the same ForeignKeyName.
                foreach (ForeignKeyColumn column in fk.Columns)
                {
                    TableRelationship relationship = new TableRelationship()
                    {
                        IsReferencingTable = true, //messed up naming convention, but this corresponds to what controls ultimately use
                        ReferencedTable = referencedTable,
                        ReferencedTableSchema = referencedTableSchema,
                        ReferencingTable = smoTable.Name,
                        ForeignKeyName = column.Parent.Name,
                        TableName = smoTable.Name,
                        Paired = false,
                        ReferencedColumn = column.ReferencedColumn,
                        ReferencingColumn = column.Name
                    };

                    dbmlTable.TableRelationships.Add(relationship);
                }
            }

            //add referenced tables - tables that reference this table
            DataTable fkTable = smoTable.EnumForeignKeys();
            // Each row of EnumForeignKeys is read by position, with items 0, 1 and 2 taken as the
            // referencing schema, the referencing table and the key name; column names are not
            // filled in for these incoming relationships.
            foreach (DataRow fkRow in fkTable.Rows)
            {
                TableRelationship relationship = new TableRelationship()
                {
                    IsReferencingTable = false, //messed up naming convention, but this corresponds to what controls ultimately use
                    ReferencedTable = smoTable.Name,
                    ReferencingTableSchema = fkRow.ItemArray[0].ToString(),
                    ReferencingTable = fkRow.ItemArray[1].ToString(),
                    ForeignKeyName = fkRow.ItemArray[2].ToString(),
                    TableName = smoTable.Name,
                    Paired = false,
                };
                dbmlTable.TableRelationships.Add(relationship);
            }

            //add columns to table
            foreach (Microsoft.SqlServer.Management.Smo.Column smoColumn in smoTable.Columns)
            {
                Column dbmlColumn = new Column();
                dbmlColumn.Name = smoColumn.Name;

                // The model type is derived from the SQL type name together with its maximum
                // length, and the DbType text also takes nullability and identity into account.
                dbmlColumn.Type = DbmlUtil.GetDbmlTypeFromDbType(smoColumn.DataType.SqlDataType.ToString(), smoColumn.DataType.MaximumLength.ToString());
                dbmlColumn.DbType = DbmlUtil.GetDbmlDbType(smoColumn.DataType, smoColumn.Nullable, smoColumn.Identity);
                dbmlColumn.IsPrimaryKey = smoColumn.InPrimaryKey;
                dbmlColumn.IsDbGenerated = smoColumn.Identity;
                dbmlColumn.CanBeNull = smoColumn.Nullable;

                dbmlTable.Type.Columns.Add(dbmlColumn);
            }

            return dbmlTable;
        }

        /// <summary>
        /// Builds a model function for a procedure. If the procedure name is a key in
        /// mappedTableIDs, the function is tied to that table id and no query is run; otherwise the
        /// return type is worked out from the shape of the procedure's result set, which needs an
        /// open connection.
        /// </summary>
        public static Function GetDbmlFunctionFromSmoStoredProcedure(StoredProcedure smoProc, SqlConnection conn, Dictionary<string, string> mappedTableIDs)
        {
            Function dbmlFunction = new Function();
            dbmlFunction.Name = DbmlUtil.BuildDbmlTableName(smoProc.Schema, smoProc.Name);
            dbmlFunction.Method = smoProc.Name;

            //fill in parameters
            foreach (StoredProcedureParameter smoParameter in smoProc.Parameters)
            {
                // Parameter names drop every "@", so "@OrderId" gives Name "OrderId" and a
                // ParameterName passed through GetCamelCaseName. Every parameter is given a
                // nullable, non-identity DbType.
                dbmlFunction.Parameters.Add(new Parameter()
                {
                    Name = smoParameter.Name.Replace("@", ""),
                    ParameterName = StringUtil.GetCamelCaseName(smoParameter.Name.Replace("@", "")),
                    Type = DbmlUtil.GetDbmlTypeFromDbType(smoParameter.DataType.SqlDataType.ToString(), smoParameter.DataType.MaximumLength.ToString()),
                    DbType = DbmlUtil.GetDbmlDbType(smoParameter.DataType, true, false),
                    Direction = DbmlUtil.GetParameterDirection(smoParameter.IsOutputParameter)
                });
            }

            // The lookup uses the procedure name, which also equals dbmlFunction.Method, so the
            // indexer on the next lines finds the same key.
            bool isFake = mappedTableIDs.ContainsKey(smoProc.Name);
            if (isFake)
            {
                dbmlFunction.ElementType = new ElementType()
                {
                    IdRef = mappedTableIDs[dbmlFunction.Method]
                };
            }
            else
            {
                // Only the column metadata of the first result set comes back, one row per column.
                List<DataRow> returnRows = GetStoredProcedureResultData(conn, dbmlFunction);

                //check for no return then check for a scalar, everything else is a list
                if (returnRows.Count == 0)
                {
                    dbmlFunction.Return = new Return()
                    {
                        Type = "System.Int32"
                    };
                }
                else
                {
                    // A single column named exactly "ScalarValue" is treated as a scalar, e.g. an
                    // int column gives "ISingleResult<ScalarResult<...>>" with the C# type filled
                    // in; any other shape becomes a typed result element.
                    if (returnRows.Count == 1 && returnRows[0]["ColumnName"].ToString() == "ScalarValue")
                    {
                        dbmlFunction.Return = new Return()
                        {
                            Type = String.Format("ISingleResult<ScalarResult<{0}>>", DbmlUtil.GetCSharpVariableType(returnRows[0]["DataType"].ToString(), false))
                        };
                    }
                    else
                    {
                        dbmlFunction.ElementType = new ElementType()
                        {
                            Name = String.Format("{0}Result", dbmlFunction.Method)
                        };

                        // The counter advances only for unnamed columns, so columns "Id", "", ""
                        // become Id, Column1 and Column2.
                        int columnCount = 1;
                        foreach (DataRow row in returnRows)
                        {
                            Column dbmlColumn = new Column();
                            dbmlColumn.Name = row["ColumnName"].ToString();
                            if (String.IsNullOrEmpty(dbmlColumn.Name))
                                dbmlColumn.Name = String.Format("Column{0}", columnCount++);

                            dbmlColumn.Type = row["DataType"].ToString();
                            dbmlColumn.DbType = DbmlUtil.GetDbmlDbType(row);
                            dbmlColumn.IsPrimaryKey = false;
                            dbmlColumn.IsDbGenerated = Convert.ToBoolean(row["IsAutoIncrement"]);
                            dbmlColumn.CanBeNull = Convert.ToBoolean(row["AllowDBNull"]);

                            dbmlFunction.ElementType.Columns.Add(dbmlColumn);
                        }
                    }
                }
            }

            return dbmlFunction;
        }

        /// <summary>
        /// Builds an exec statement with a placeholder value for each parameter and reads back only
        /// the schema of its first result set.
        /// </summary>
        private static List<DataRow> GetStoredProcedureResultData(SqlConnection conn, Function dbmlFunction)
        {
            List<DataRow> dataRows = new List<DataRow>();
            StringBuilder sb = new StringBuilder();
            sb.Append("exec ").Append(dbmlFunction.Name);

            bool firstParam = true;
            foreach (Parameter p in dbmlFunction.Parameters)
            {
                // Values are comma-separated after a space, e.g. two parameters give "exec <name>
                // v1, v2", where each value comes from GetValidTypeValueForDB for that parameter's
                // type.
                sb.Append(firstParam ? " " : ", ");
                sb.Append(DbmlUtil.GetValidTypeValueForDB(p.Type));

                firstParam = false;
            }

            DataTable schemaTable = null;
            using (SqlCommand cmd = new SqlCommand(sb.ToString(), conn))
            {
                // SchemaOnly asks the server for column information only, and ExecuteReader needs
                // the passed connection to be open already.
                SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SchemaOnly);
                schemaTable = rdr.GetSchemaTable();
                rdr.Close();
            }

            // A null schema table yields an empty list, which the caller treats as a procedure
            // returning System.Int32.
            if (schemaTable != null)
            {
                foreach (DataRow r in schemaTable.Rows)
                {
                    dataRows.Add(r);
                }
            }

            return dataRows;
        }
    }
}
