/*
 * Static helpers that build and reconcile DBML model data from database schema information. Column
 * types are turned into DBML Type strings, DbType attribute text and C# type names. Relationships
 * are handled in two passes over a list of tables. PairTableRelationships joins each referencing
 * end with the referenced end of the same foreign key and marks both Paired. PopulateAssociations
 * then turns every paired end into an Association on its table's type, so it must run after
 * pairing. Table lookups compare Table.Name with the schema.name form built by BuildDbmlTableName,
 * which brackets reserved words.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using zenneNia.CodeGen.Models;
using Association = zenneNia.CodeGen.Models.Association;

namespace zenneNia.CodeGen.Util
{
	public class DbmlUtil
	{
		/// <summary>
		/// WrapSqlReservedWords compares these entries with lower-cased input, so they must be
		/// lower case. Only words in this list get brackets.
		/// </summary>
		private static List<string> SQL_RESERVED_WORDS = new List<string>() { 
			"add", "all", "allocate", "alter", "and", "any", "are", "array", "as", "asensitive", "asymmetric", "at", "atomic", "authorization", "begin", "group"
		};

		/// <summary>
		/// Splits at the first dot and strips every square bracket from both halves.
		/// "[dbo].[group]" gives schema "dbo" and name "group", and "a.b.c" gives "a" and "b.c".
		/// </summary>
		public static void GetSchemaAndNameFromFullName( string fullName,
														 out string schema,
														 out string name )
		{
			schema = fullName.Substring( 0, fullName.IndexOf( "." ) );
			schema = schema.Replace( "[", "" );
			schema = schema.Replace( "]", "" );

			name = fullName.Substring( fullName.IndexOf( "." ) + 1 );
			name = name.Replace( "[", "" );
			name = name.Replace( "]", "" );
		}

		public static string GetTableNameFromDbmlTableName( string schemaName, string dbmlTableName )
		{
			// The name part of GetSchemaAndNameFromFullName, so "dbo.[group]" gives "group";
			// schemaName is not used, and a name with no dot throws.
			string schema, tableName;
			GetSchemaAndNameFromFullName( dbmlTableName, out schema, out tableName );
			return tableName;
		}

		/// <summary>
		/// Puts the referenced table first, then the referencing one, joined by an underscore:
		/// Customer referenced by Order gives "Customer_Order". There is no uniqueness check,
		/// unlike CreateAssociationName.
		/// </summary>
		public static string GetAssociationName( TableRelationship relationship )
		{
			return relationship.ReferencedTable + "_" + relationship.ReferencingTable;
		}

		/// <summary>
		/// isDupe is only ever set to true along this path, never reset. It comes back true when
		/// the plain name was already taken in existingAssociations.
		/// </summary>
		public static string CreateAssociationName( TableRelationship relationship, List<Association> existingAssociations, ref bool isDupe )
		{
			string associationName = relationship.ReferencedTable + "_" + relationship.ReferencingTable;
			associationName = CheckForExistingAssociationName( associationName, existingAssociations, ref isDupe );
			return associationName;
		}

		/// <summary>
		/// Recursive. When name is taken, a trailing digit is incremented, otherwise "1" is
		/// appended, and the new name is checked again. With "Customer_Order" and "Customer_Order1"
		/// both taken, "Customer_Order" becomes "Customer_Order1" and then "Customer_Order2".
		/// </summary>
		private static string CheckForExistingAssociationName( string name, List<Association> existingAssociations, ref bool isDupe )
		{
			string newName = name;
			Association association = existingAssociations.FirstOrDefault( a => a.Name == name );
			if ( association != null )
			{
				isDupe = true;

				// Only the last character is looked at, so "X_Y9" becomes "X_Y10", and a taken
				// "X_Y10" becomes "X_Y11".
				System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match( name.Substring( name.Length - 1 ), @"\d" );

				if ( !string.IsNullOrEmpty( match.Value ) )
				{
					newName = name.Substring( 0, name.Length - 1 ) + ( Convert.ToInt32( match.Value ) + 1 ).ToString();

					//We need to keep incrementing the result until we find a name that doesn't exist.
					newName = CheckForExistingAssociationName( newName, existingAssociations, ref isDupe );
				}
				else
				{
					newName = CheckForExistingAssociationName( name + "1", existingAssociations, ref isDupe );
				}
			}

			return newName;
		}

		/// <summary>
		/// Builds the schema.name form that PopulateAssociations compares with Table.Name, e.g.
		/// ("dbo", "Group") gives "dbo.[Group]".
		/// </summary>
		public static string BuildDbmlTableName( string schema, string tableName )
		{
			return WrapSqlReservedWords( schema ) + "." + WrapSqlReservedWords( tableName );
		}

		/// <summary>
		/// Maps a DBML Type string to the C# type name written into generated code. Value types
		/// become System.Nullable&lt;T&gt; when canBeNull is true. The string, object, byte-array,
		/// Binary and XElement types ignore canBeNull, and any unlisted input gives "UNKNOWN".
		/// </summary>
		public static string GetCSharpVariableType( string dbmlType, bool canBeNull )
		{
			string dbmlVariableType = "UNKNOWN";
			switch ( dbmlType )
			{
				case "System.String":
					dbmlVariableType = "string";
					break;
				case "object":
					dbmlVariableType = "object";
					break;
				case "System.Byte[]":
					dbmlVariableType = "System.Byte[]";
					break;
				case "System.Data.Linq.Binary":
					dbmlVariableType = "System.Data.Linq.Binary";
					break;
				case "System.Xml.Linq.XElement":
					dbmlVariableType = "System.Xml.Linq.XElement";
					break;
				case "System.Char":
					dbmlVariableType = !canBeNull ? "char" : "System.Nullable<char>";
					break;
				case "System.Int16":
					dbmlVariableType = !canBeNull ? "short" : "System.Nullable<short>";
					break;
				case "System.Int32":
					dbmlVariableType = !canBeNull ? "int" : "System.Nullable<int>";
					break;
				case "System.Int64":
					dbmlVariableType = !canBeNull ? "long" : "System.Nullable<long>";
					break;
				case "System.DateTime":
					dbmlVariableType = !canBeNull ? "DateTime" : "System.Nullable<DateTime>";
					break;
				case "System.Boolean":
					dbmlVariableType = !canBeNull ? "bool" : "System.Nullable<bool>";
					break;
				case "System.Byte":
					dbmlVariableType = !canBeNull ? "byte" : "System.Nullable<byte>";
					break;
				case "System.Guid":
					dbmlVariableType = !canBeNull ? "Guid" : "System.Nullable<Guid>";
					break;
				case "System.Double":
					dbmlVariableType = !canBeNull ? "double" : "System.Nullable<double>"; ;
					break;
				case "System.Decimal":
					dbmlVariableType = !canBeNull ? "decimal" : "System.Nullable<decimal>"; ;
					break;
			}

			return dbmlVariableType;
		}

		/// <summary>
		/// Uses Member when it is non-empty, otherwise the column's Name.
		/// </summary>
		public static string GetCSharpVariableName( Column column )
		{
			string variableName;
			if ( !string.IsNullOrEmpty( column.Member ) )
			{
				variableName = column.Member;
			}
			else
			{
				variableName = column.Name;
			}
			return variableName;
		}

		/// <summary>
		/// Maps a SQL type name, in any letter case, to its DBML Type string. Names not listed give
		/// "UNDEFINED", e.g. "datetime2".
		/// </summary>
		public static string GetDbmlTypeFromDbType( string dbType, string maxLength )
		{
			string dbmlType = "UNDEFINED";
			dbType = dbType.ToLower();
			switch( dbType )
			{
				case "nvarchar":
				case "varchar":
				// "varcharmax" and "nvarcharmax" are the lower-cased SMO SqlDataType names for
				// VarChar(MAX) and NVarChar(MAX).
				case "varcharmax":
				case "nvarcharmax":
					dbmlType = "System.String";
					break;
				case "bigint":
					dbmlType = "System.Int64";
					break;
				case "binary":
				case "varbinary":
				case "varbinarymax":
					dbmlType = "System.Data.Linq.Binary";
					break;
				case "bit":
					dbmlType = "System.Boolean";
					break;
				case "datetime":
					dbmlType = "System.DateTime";
					break;
				case "smallint":
					dbmlType = "System.Int16";
					break;
				case "int":
					dbmlType = "System.Int32";
					break;
				case "tinyint":
					dbmlType = "System.Byte";
					break;
				case "uniqueidentifier":
					dbmlType = "System.Guid";
					break;
				case "decimal":
					dbmlType = "System.Decimal";
					break;
				case "money":
					dbmlType = "System.Decimal";
					break;
				case "numeric":
					dbmlType = "System.Decimal";
					break;
				case "float":
					dbmlType = "System.Double";
					break;
				case "timestamp":
					dbmlType = "System.Data.Linq.Binary";
					break;
				case "text":
					dbmlType = "System.String";
					break;
				case "image":
					dbmlType = "System.Data.Linq.Binary";
					break;
				case "xml":
					dbmlType = "System.Xml.Linq.XElement";
					break;
				default:
					// char and nchar reach here because they have no case of their own, and
					// maxLength decides the result. "char" with "10" gives System.String, and with
					// "1" gives System.Char. In this branch maxLength must parse as an integer, or
					// Int32.Parse throws.
					if ( dbType.StartsWith( "char" ) || dbType.StartsWith( "nchar" ) )
					{
						int length = Int32.Parse(maxLength);
						if(length > 1 )
							dbmlType = "System.String";
						else
							dbmlType = "System.Char";
					}
					break;
			}
			return dbmlType;
		}

		/**
		 * Takes the DataRow of the SchemaView.GetColumns method and  creates the dbml db Attribute.
		 */
		public static string GetDbmlDbType( DataRow column )
		{
			// The schema-table row carries no identity flag, so identity is passed as false and
			// this result never ends in IDENTITY.
			return GetDbmlDbType( column[ "DataTypeName" ].ToString(),
								  column[ "ColumnSize" ].ToString(),
								  Convert.ToBoolean( column[ "AllowDBNull" ] ),
								  false,
								  Convert.ToInt32( column[ "NumericPrecision" ] ),
								  Convert.ToInt32( column[ "NumericScale" ] ) );
		}

		/// <summary>
		/// Passes the SMO SqlDataType enum name, e.g. NVarChar, which the overload below matches
		/// case-insensitively, and MaximumLength as the length text.
		/// </summary>
		public static string GetDbmlDbType( Microsoft.SqlServer.Management.Smo.DataType dataType, bool nullable, bool identity)
		{
			return GetDbmlDbType( dataType.SqlDataType.ToString(),
								  dataType.MaximumLength.ToString(),
								  nullable,
								  identity,
								  dataType.NumericPrecision,
								  dataType.NumericScale );
		}

		/// <summary>
		/// Starts from sqlDataType as given, then appends a length or replaces the whole text for
		/// the types below; other types keep their input casing. ("NVarChar", "50", false, false)
		/// gives "NVarChar(50) NOT NULL". ("Decimal", any, true, false, 18, 2) gives
		/// "Decimal(18,2)". ("Int", any, false, true) gives "Int NOT NULL IDENTITY".
		/// </summary>
		public static string GetDbmlDbType( string sqlDataType,
											string maxLength,
											bool nullable,
											bool identity,
											int numericPrecision,
											int numericScale )
		{
			StringBuilder dbmlDbType = new StringBuilder();
			dbmlDbType.Append( sqlDataType );

			switch( dbmlDbType.ToString().ToLower() )
			{
				case "nvarchar":
				case "varchar":
				case "char":
				case "nchar":
					dbmlDbType.Append( "(" ).Append( maxLength ).Append( ")" );
					break;
				case "varcharmax":
					// Setting Length to 0 clears the type name appended above, so only the
					// replacement text remains.
					dbmlDbType.Length = 0;
					dbmlDbType.Append( "VarChar(MAX)" );
					break;
				case "nvarcharmax":
					dbmlDbType.Length = 0;
					dbmlDbType.Append( "NVarChar(MAX)" );
					break;
				case "binary":
				case "varbinary":
					dbmlDbType.Append( "(" ).Append( maxLength ).Append( ")" );
					break;
				case "varbinarymax":
					dbmlDbType.Length = 0;
					dbmlDbType.Append( "VarBinary(MAX)" );
					break;
				case "float":
					dbmlDbType.Length = 0;
					dbmlDbType.Append( "Float" );
					break;
				case "numeric":
				case "decimal":
					dbmlDbType.Length = 0;
					dbmlDbType.Append( string.Format( "Decimal({0},{1})", numericPrecision.ToString(), numericScale.ToString() ) );
					break;
				case "timestamp":
					dbmlDbType.Length = 0;
					dbmlDbType.Append( "rowversion" );
					break;
			}

			// The flags are appended in a fixed order, NOT NULL before IDENTITY.
			if ( !nullable )
			{
				dbmlDbType.Append( " NOT NULL" );
			}

			if ( identity )
			{
				dbmlDbType.Append( " IDENTITY" );
			}

			return dbmlDbType.ToString();
		}


		/// <summary>
		/// The match ignores case, but the word keeps its own casing inside the brackets. A null
		/// word throws on ToLower.
		/// </summary>
		public static string WrapSqlReservedWords( string word )
		{
			if( SQL_RESERVED_WORDS.Contains( word.ToLower() ) )
			{
				word = "[" + word + "]";
			}
			return word;
		}

		/// <summary>
		/// Fills newRelationship as the referenced end of the same foreign key, copying both table
		/// names, both column names, the referenced schema and the key name. Paired is set to
		/// false, so PairTableRelationships will consider it.
		/// </summary>
		public static void SetReferencedRelationshipFromReferencingRelationship( TableRelationship newRelationship, TableRelationship relationship, string tableName )
		{
			newRelationship.IsReferencingTable = false;
			newRelationship.ReferencedTable = relationship.ReferencedTable;
			newRelationship.ReferencedTableSchema = relationship.ReferencedTableSchema;
			newRelationship.ReferencedColumn = relationship.ReferencedColumn;
			newRelationship.ReferencingTable = relationship.ReferencingTable;
			newRelationship.ReferencingColumn = relationship.ReferencingColumn;
			newRelationship.ForeignKeyName = relationship.ForeignKeyName;
			newRelationship.Paired = false;
		}

		/// <summary>
		/// Fills newRelationship as the referencing end, copying the two table names, the
		/// referencing schema and the key name, and leaving Paired false. No column names are
		/// copied here.
		/// </summary>
		public static void SetReferencingRelationshipFromReferencedRelationship( TableRelationship newRelationship, TableRelationship relationship, string tableName )
		{
			newRelationship.IsReferencingTable = true;
			newRelationship.ReferencedTable = relationship.ReferencedTable;
			newRelationship.ReferencingTable = relationship.ReferencingTable;
			newRelationship.ReferencingTableSchema = relationship.ReferencingTableSchema;
			newRelationship.ForeignKeyName = relationship.ForeignKeyName;
			newRelationship.Paired = false;
		}

		/// <summary>
		/// Must run before PopulateAssociations, which skips unpaired ends. Ends that are already
		/// Paired are left out of both candidate lists, so calling this again only works on
		/// leftovers.
		/// </summary>
		public static void PairTableRelationships( List<Table> dbmlTables )
		{
			List<TableRelationship> referencingRelationships = new List<TableRelationship>();
			List<TableRelationship> referencedRelationships = new List<TableRelationship>();

			foreach( Table table in dbmlTables )
			{
				foreach( TableRelationship relationship in table.TableRelationships )
				{
					if( !relationship.Paired )
					{
						if( relationship.IsReferencingTable )
						{
							referencingRelationships.Add( relationship );
						}
						else
						{
							referencedRelationships.Add( relationship );
						}
					}
				}			
			}

			TableRelationship referencedRelationship = null;

			//Now find a referenced relationship for each referencing relationship and tye them together.
			foreach( TableRelationship referencingRelationship in referencingRelationships )
			{
				// Ends are matched by ForeignKeyName alone, and the first unpaired match wins. If
				// two keys share a name, they are paired in list order. A referencing end with no
				// match stays unpaired.
				referencedRelationship = referencedRelationships.Find
				(
					delegate(TableRelationship r)
					{
						if (!r.Paired && r.ForeignKeyName == referencingRelationship.ForeignKeyName)
							return true; //Both their names are the same, so we have to make sure the one we are looking for is not already paired
						else
							return false;
					}
				);
				
				if ( referencedRelationship != null )
				{
					// After pairing, the referenced end carries the referencing end's column
					// names. The referencing end takes the referencing-table schema held by the
					// referenced end.
					referencedRelationship.Paired = referencingRelationship.Paired = true;
					referencedRelationship.ReferencedColumn = referencingRelationship.ReferencedColumn;
					referencedRelationship.ReferencingColumn = referencingRelationship.ReferencingColumn;
					referencingRelationship.ReferencingTableSchema = referencedRelationship.ReferencingTableSchema;
				}
			}
		}

		/// <summary>
		/// Adds one Association to dbmlTable.Type.Associations for every paired relationship end,
		/// in table order and then relationship order. Unpaired ends are skipped. HasMemberProperty
		/// may write a Member value onto the columns and tables it inspects.
		/// </summary>
		public static void PopulateAssociations( List<Table> dbmlTables )
		{
			bool isDupe;
			string associationName;
			string thisMemberName = string.Empty;
			string otherMemberName = string.Empty;
			string thisKey = string.Empty;
			string otherKey = string.Empty;
			Column column;
			Table table = null;
			Column otherColumn;

			foreach( Table dbmlTable in dbmlTables )
			{
				foreach( TableRelationship relationship in dbmlTable.TableRelationships )
				{
					if( relationship.Paired )
					{
						// Reset for each relationship because CreateAssociationName only ever sets
						// isDupe to true.
						isDupe = false;
						// Duplicates are checked only against this table's own associations. A
						// second key between the same two tables therefore gets "Customer_Order1"
						// and isDupe true.
						associationName = CreateAssociationName( relationship, dbmlTable.Type.Associations, ref isDupe );

						thisMemberName	= String.Empty;
						otherMemberName = String.Empty;
						thisKey			= String.Empty;
						otherKey		= String.Empty;
							
						if ( relationship.IsReferencingTable )
						{
							// This is the foreign-key end, so the other table is the referenced
							// one, found by its bracketed schema.name form.
							string otherTableName = BuildDbmlTableName( relationship.ReferencedTableSchema, relationship.ReferencedTable );
							column = dbmlTable.Type.Columns.Find( delegate( Column c ) { return c.Name == relationship.ReferencingColumn; } );
							
							if (column != null)
							{
								thisKey = HasMemberProperty(column) ? column.Member : column.Name;
							}

							// If no table has that name, both member names and otherKey stay
							// empty, and the association is still added.
							table = dbmlTables.Find(delegate(Table t) { return t.Name == otherTableName; });
							
							if (table != null)
							{
								// A second link to the same table is told apart by prefixing the
								// local key: key ShipToId and type Customer give ShipToIdCustomer.
								if (isDupe)
								{
									thisMemberName = thisKey + table.Type.Name;
								}
								else
								{
									thisMemberName = table.Type.Name;
								}

								otherMemberName = table.Type.Name;

								otherColumn = table.Type.Columns.Find(delegate(Column c) { return c.Name == relationship.ReferencedColumn; });
								
								if ( otherColumn != null )
								{
									otherKey = HasMemberProperty(otherColumn) ? otherColumn.Member : otherColumn.Name;
								}
							}
						}
						else //It's the referenced end in the relationship
						{  
							// This is the primary-key end, so the other table is the referencing
							// one. The member name comes from that table's Member or Name, not
							// from its type name.
							string otherTableName = BuildDbmlTableName( relationship.ReferencingTableSchema, relationship.ReferencingTable );
							table = dbmlTables.Find( delegate( Table t ) { return t.Name == otherTableName; } );
							
							if ( table != null )
							{
								otherMemberName = table.Type.Name;
								bool otherTableHasMember = HasMemberProperty(table);

								otherColumn = table.Type.Columns.Find( delegate( Column c ) { return c.Name == relationship.ReferencingColumn; } );
								
								if ( otherColumn != null )
								{
									otherKey = HasMemberProperty(otherColumn) ? otherColumn.Member : otherColumn.Name;
								}

								// Uses the same prefixing as on the foreign-key end, but with the
								// other table's key: otherKey ShipToId and table Orders give
								// ShipToIdOrders.
								if (isDupe)
								{
									thisMemberName = otherKey;
									if (otherTableHasMember)
									{
										thisMemberName += table.Member;
									}
									else
									{
										thisMemberName += table.Name;
									}
								}
								else
								{
									if ( otherTableHasMember )
									{
										thisMemberName = table.Member;
									}
									else
									{
										thisMemberName = table.Name;
									}
								}
							}
							// Looked up even when the other table was not found, so thisKey can be
							// set while the member names stay empty.
							column = dbmlTable.Type.Columns.Find( delegate( Column c ) { return c.Name == relationship.ReferencedColumn; } );
							
							if( column != null )
							{
								thisKey = HasMemberProperty(column) ? column.Member : column.Name;
							}
						}

						// Type is always the other table's type name, and IsForeignKey is true
						// only on the referencing end.
						Association association = new Association()
						{
							Name 		  = associationName,
							IsForeignKey  = relationship.IsReferencingTable,
							Member 		  = thisMemberName,
							ThisKey		  = thisKey,
							OtherKey 	  = otherKey,
							Type 		  = otherMemberName,
						};

						dbmlTable.Type.Associations.Add( association );
					} // relationship paired
				} // foreach relationship
			} // foreach table
		}

		/// <summary>
		/// When Member is empty, it is filled with the Pascal-case form of Name if that form
		/// differs from Name, and the method returns true. A Member that is already set also
		/// returns true. Callers use Member when this returns true, otherwise Name.
		/// </summary>
		public static bool HasMemberProperty(Column column)
		{
			bool hasMemberProperty = false;
			if (string.IsNullOrEmpty(column.Member))
			{
				string pascalCase = StringUtil.GetPascalCaseName(column.Name);
				if (pascalCase != column.Name)
				{
					column.Member = pascalCase;
					hasMemberProperty = true;
				}
			}
			else
			{
				hasMemberProperty = true;
			}

			return hasMemberProperty;
		}

		/// <summary>
		/// Applies the same rule as the column overload to table.Name and table.Member.
		/// </summary>
		public static bool HasMemberProperty(Table table)
		{
			bool hasMemberProperty = false;
			if (string.IsNullOrEmpty(table.Member))
			{
				string pascalCase = StringUtil.GetPascalCaseName(table.Name);
				if (pascalCase != table.Name)
				{
					table.Member = pascalCase;
					hasMemberProperty = true;
				}
			}
			else
			{
				hasMemberProperty = true;
			}

			return hasMemberProperty;
		}

		/// <summary>
		/// Merges into oldDbml in place. Every old table or function whose Name matches a new one
		/// is removed, then all new items are appended, so replaced items move to the end of the
		/// list.
		/// </summary>
		public static void MergeNewDbmlWithOld( DbmlData newDbml, DbmlData oldDbml )
		{
			Table existingTable;
			foreach (Table newDbmlTable in newDbml.DB.Tables)
			{
				existingTable = oldDbml.DB.Tables.Find(delegate(Table t) { return t.Name == newDbmlTable.Name; } );
				if (existingTable != null)
				{
					//This table is in both, so we remove the old one and use the new one.
					oldDbml.DB.Tables.Remove(existingTable);
				}
			}
			oldDbml.DB.Tables.AddRange(newDbml.DB.Tables);

            //And do the same for Functions
            Function existingFunction;
			foreach (Function newDbmlFunction in newDbml.DB.Functions)
			{
                existingFunction = oldDbml.DB.Functions.Find(delegate(Function f) { return f.Name == newDbmlFunction.Name; } );
				if (existingFunction != null)
				{
					//This function is in both, so we remove the old one and use the new one.
					oldDbml.DB.Functions.Remove(existingFunction);
				}
			}
            
            oldDbml.DB.Functions.AddRange(newDbml.DB.Functions);

			// Called last, once both lists hold the merged items.
			oldDbml.InitializeDerivedProperties();
		}

		/// <summary>
		/// Returns a SQL literal for the given DBML type, matched case-insensitively: "'t'" for
		/// System.String and "'a'" for System.Char. Binary gives "null", and any unlisted type,
		/// such as System.Decimal, gives "1".
		/// </summary>
		public static string GetValidTypeValueForDB( string systemType )
		{
			string val = string.Empty;
			switch ( systemType.ToLower() )
			{
				case "system.int64":
					val = "1";
					break;
				case "system.data.linq.binary":
					val = "null";
					break;
				case "system.boolean":
					val = "1";
					break;
				case "system.char":
					val = "'a'";
					break;
				case "system.datetime":
					val = "'1/1/1980'";
					break;
				case "system.int16":
					val = "1";
					break;
				case "system.int32":
					val = "1";
					break;
				case "system.byte":
					val = "1";
					break;
				case "system.string":
					val = "'t'";
					break;
				case "system.guid":
					val = "'38CD15C0-66F1-4aa7-92A5-837093516A44'";
					break;
				default:
					val = "1";
					break;
			}

			return val;
		}
		
		/// <summary>
		/// Output parameters give "InOut", and all other parameters give an empty string.
		/// </summary>
		public static string GetParameterDirection( bool isOutputParameter )
		{
			string dir = string.Empty;

			if ( isOutputParameter )
			{
				dir = "InOut";
			}

			return dir;
		}

	}
}
