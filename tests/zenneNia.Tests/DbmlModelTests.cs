/*
 * Checks how DbmlData reads and writes models, and the DbmlUtil steps that build associations,
 * merge models and map database types. Load writes text to a random .dbml file and reads it back
 * through the file path constructor, so every round trip goes through disk. The relationship tests
 * build tables by hand with the two foreign key ends that SmoUtil produces. They then pair those
 * ends before populating associations.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using zenneNia.CodeGen.Models;
using zenneNia.CodeGen.Util;

namespace zenneNia.Tests
{
	public class DbmlModelTests
	{
		/// <summary>
		/// Covers what the round trip must keep: an identity key, and a column with no Member. It
		/// also has a column with no CanBeNull, expected to load as nullable, an UpdateCheck, one
		/// association seen from both ends, and a function with an InOut parameter and an element
		/// type.
		/// </summary>
		private const string Dbml = @"<?xml version=""1.0"" encoding=""utf-8""?>
<Database Name=""Shop"" Class=""ShopDataContext"" xmlns=""http://schemas.microsoft.com/linqtosql/dbml/2007"">
  <Connection Mode=""WebSettings"" ConnectionString=""Data Source=localhost;Initial Catalog=Shop"" SettingsObjectName=""System.Configuration.ConfigurationManager.ConnectionStrings"" SettingsPropertyName=""ShopConnectionString"" Provider=""System.Data.SqlClient"" />
  <Table Name=""dbo.category"" Member=""Categories"">
    <Type Name=""Category"">
      <Column Name=""category_id"" Member=""CategoryId"" Type=""System.Int32"" DbType=""Int NOT NULL IDENTITY"" IsPrimaryKey=""true"" IsDbGenerated=""true"" CanBeNull=""false"" />
      <Association Name=""category_product"" Member=""Products"" ThisKey=""CategoryId"" OtherKey=""CategoryId"" Type=""Product"" />
    </Type>
  </Table>
  <Table Name=""dbo.product"" Member=""Products"">
    <Type Name=""Product"">
      <Column Name=""product_id"" Type=""System.Int32"" DbType=""Int NOT NULL"" IsPrimaryKey=""true"" CanBeNull=""false"" />
      <Column Name=""category_id"" Member=""CategoryId"" Type=""System.Int32"" DbType=""Int"" UpdateCheck=""Never"" />
      <Association Name=""category_product"" Member=""Category"" ThisKey=""CategoryId"" OtherKey=""CategoryId"" Type=""Category"" IsForeignKey=""true"" />
    </Type>
  </Table>
  <Function Name=""dbo.products_of"" Method=""products_of"">
    <Parameter Name=""category"" Parameter=""category"" Type=""System.Int32"" DbType=""Int"" Direction=""InOut"" />
    <ElementType IdRef=""Product"" />
  </Function>
</Database>";

		private static DbmlData Load(string text)
		{
			string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dbml");
			File.WriteAllText(path, text);
			// The project name is passed through as given; the DBML name comes from the file name.
			return new DbmlData(path, "ShopData");
		}

		[Fact]
		public void DbmlLoadsAndSavesBackTheSameModel()
		{
			DbmlData dbml = Load(Dbml);
			Assert.Equal("ShopData", dbml.ProjectName);
			Assert.Equal(Path.GetFileNameWithoutExtension(dbml.FilePath), dbml.Name);

			// Saves the loaded model to XML, writes it to a new file and loads that, so every
			// later assertion checks the saved form.
			DbmlData saved = Load(dbml.SerializeToXml().ToString());
			Assert.Equal("ShopDataContext", saved.DB.Class);
			Assert.Equal("ShopConnectionString", saved.DB.Connection.SettingsPropertyName);
			Assert.Equal(new[] { "dbo.category", "dbo.product" }, saved.DB.Tables.Select(t => t.Name));
			Column categoryId = saved.DB.Tables[0].Type.Columns[0];
			Assert.True(categoryId.IsPrimaryKey && categoryId.IsDbGenerated && !categoryId.CanBeNull);
			Assert.Equal("Int NOT NULL IDENTITY", categoryId.DbType);
			// The source column has no CanBeNull attribute, yet it loads as nullable.
			Assert.True(saved.DB.Tables[1].Type.Columns[1].CanBeNull);
			Assert.Equal("Never", saved.DB.Tables[1].Type.Columns[1].UpdateCheck);
			Association association = saved.DB.Tables[1].Type.Associations.Single();
			Assert.True(association.IsForeignKey);
			Assert.Equal(new[] { "category_product", "Category", "CategoryId", "CategoryId", "Category" },
				new[] { association.Name, association.Member, association.ThisKey, association.OtherKey, association.Type });
			// The same association seen from the category side is not the foreign key side.
			Assert.False(saved.DB.Tables[0].Type.Associations.Single().IsForeignKey);
			Function function = saved.DB.Functions.Single();
			Assert.Equal("products_of", function.Method);
			Assert.Equal("InOut", function.Parameters.Single().Direction);
			// ParameterName holds the Parameter attribute, separate from Name.
			Assert.Equal("category", function.Parameters.Single().ParameterName);
			Assert.Equal("Product", function.ElementType.IdRef);
			// The DBML namespace is written again on save.
			Assert.Contains("xmlns=\"http://schemas.microsoft.com/linqtosql/dbml/2007\"", dbml.SerializeToXml().ToString());
		}

		[Fact]
		public void BlankDbmlLoadsAsAnEmptyModel()
		{
			// A file holding one space loads with empty collections rather than nulls, and with no
			// connection.
			DbmlData dbml = Load(" ");
			Assert.Empty(dbml.DB.Tables);
			Assert.Empty(dbml.DB.Functions);
			Assert.Empty(dbml.DB.Views);
			Assert.Null(dbml.DB.Connection);
		}

		/// <summary>
		/// Columns get only a Name, so members and keys must be derived from the column names.
		/// </summary>
		private static Table NewTable(string name, string typeName, params string[] columns)
		{
			Table table = new Table { Name = name, Type = new Type { Name = typeName } };
			foreach (string column in columns)
			{
				table.Type.Columns.Add(new Column { Name = column });
			}
			return table;
		}

		/// <summary>
		/// dbo.product.category_id references dbo.category.category_id, as SmoUtil reads both ends.
		/// </summary>
		private static List<Table> JoinedByForeignKey(params string[] keyNames)
		{
			Table category = NewTable("dbo.category", "Category", "category_id");
			Table product = NewTable("dbo.product", "Product", "product_id", "category_id", "old_category_id");
			// Each key name adds a referencing end on product: on category_id for the first key,
			// and on old_category_id for any later one. It also adds a referenced end on category,
			// so two names give two ends per table.
			for (int i = 0; i < keyNames.Length; i++)
			{
				product.TableRelationships.Add(new TableRelationship { IsReferencingTable = true, ReferencedTable = "category", ReferencedTableSchema = "dbo", ReferencingTable = "product", ForeignKeyName = keyNames[i], ReferencedColumn = "category_id", ReferencingColumn = i == 0 ? "category_id" : "old_category_id" });
				// The referenced end lists no columns; pairing fills them in from the matching
				// referencing end, as the SMO test shows.
				category.TableRelationships.Add(new TableRelationship { IsReferencingTable = false, ReferencedTable = "category", ReferencingTable = "product", ReferencingTableSchema = "dbo", ForeignKeyName = keyNames[i] });
			}
			return new List<Table> { category, product };
		}

		[Fact]
		public void PairedForeignKeyGivesAnAssociationOnEachSide()
		{
			List<Table> tables = JoinedByForeignKey("fk_product_category");
			// Pairing comes before populating, as in every relationship test here.
			DbmlUtil.PairTableRelationships(tables);
			DbmlUtil.PopulateAssociations(tables);

			Association toCategory = tables[1].Type.Associations.Single();
			// The name is the referenced table followed by the referencing table:
			// category_product.
			Assert.Equal("category_product", toCategory.Name);
			Assert.True(toCategory.IsForeignKey);
			Assert.Equal("Category", toCategory.Member);
			Assert.Equal("Category", toCategory.Type);
			// Keys are derived from column names: category_id becomes CategoryId.
			Assert.Equal("CategoryId", toCategory.ThisKey);
			Assert.Equal("CategoryId", toCategory.OtherKey);

			Association toProducts = tables[0].Type.Associations.Single();
			Assert.Equal("category_product", toProducts.Name);
			Assert.False(toProducts.IsForeignKey);
			Assert.Equal("Product", toProducts.Type);
			Assert.Equal("CategoryId", toProducts.ThisKey);
			Assert.Equal("CategoryId", toProducts.OtherKey);
		}

		[Fact]
		public void SecondForeignKeyBetweenTheSameTablesGetsANumberedName()
		{
			List<Table> tables = JoinedByForeignKey("fk_product_category", "fk_product_old_category");
			DbmlUtil.PairTableRelationships(tables);
			DbmlUtil.PopulateAssociations(tables);

			List<Association> product = tables[1].Type.Associations;
			// The second key between the same two tables gets a counter suffix, so the names stay
			// unique on both sides.
			Assert.Equal(new[] { "category_product", "category_product1" }, product.Select(a => a.Name));
			// The member joins the key member and the referenced type: old_category_id gives
			// OldCategoryId, and adding Category gives OldCategoryIdCategory.
			Assert.Equal("OldCategoryIdCategory", product[1].Member);
			Assert.Equal("OldCategoryId", product[1].ThisKey);
			Assert.Equal(new[] { "category_product", "category_product1" }, tables[0].Type.Associations.Select(a => a.Name));
		}

		[Fact]
		public void MergeReplacesTablesAndFunctionsOfTheSameNameAndKeepsTheOthers()
		{
			DbmlData oldDbml = Load(Dbml);
			Table newProduct = NewTable("dbo.product", "Product", "product_id", "name");
			DbmlData newDbml = new DbmlData { DB = new DataBase() };
			newDbml.DB.Tables.Add(newProduct);
			newDbml.DB.Tables.Add(NewTable("dbo.supplier", "Supplier", "supplier_id"));
			newDbml.DB.Functions.Add(new Function { Name = "dbo.products_of", Method = "products_of", ElementType = new ElementType { IdRef = "Supplier" } });

			DbmlUtil.MergeNewDbmlWithOld(newDbml, oldDbml);

			// Tables with the same name keep their place and new ones are appended: category
			// stays, product is replaced, and supplier is added last.
			Assert.Equal(new[] { "dbo.category", "dbo.product", "dbo.supplier" }, oldDbml.DB.Tables.Select(t => t.Name));
			// The new table object itself is put in, not a copy of it.
			Assert.Same(newProduct, oldDbml.DB.Tables[1]);
			// The function with the same name is replaced, so its element type now points at
			// Supplier.
			Assert.Equal("Supplier", oldDbml.DB.Functions.Single().ElementType.IdRef);
			// NewTable never sets Type.Id, yet after the merge the supplier type carries Id
			// Supplier, matching the function's IdRef. It is also saved as an Id attribute.
			Assert.Equal("Supplier", oldDbml.DB.Tables[2].Type.Id);
			Assert.Contains("Id=\"Supplier\"", oldDbml.SerializeToXml().ToString());
		}

		[Fact]
		public void DbTypesMapToDbmlTypes()
		{
			// Length decides NChar: 1 maps to System.Char and the other tested length, 10, to
			// System.String. An unknown type gives UNDEFINED, and a Max type with length -1 still
			// maps.
			Assert.Equal("System.String", DbmlUtil.GetDbmlTypeFromDbType("NVarChar", "50"));
			Assert.Equal("System.Char", DbmlUtil.GetDbmlTypeFromDbType("NChar", "1"));
			Assert.Equal("System.String", DbmlUtil.GetDbmlTypeFromDbType("NChar", "10"));
			Assert.Equal("System.Decimal", DbmlUtil.GetDbmlTypeFromDbType("Money", "8"));
			Assert.Equal("UNDEFINED", DbmlUtil.GetDbmlTypeFromDbType("geography", "0"));
			Assert.Equal("System.String", DbmlUtil.GetDbmlTypeFromDbType("NVarCharMax", "-1"));
			// A Guid value comes back quoted, as a 36-character string.
			Assert.Matches("^'[0-9A-Fa-f-]{36}'$", DbmlUtil.GetValidTypeValueForDB("System.Guid"));

			// The arguments are type, length, nullable, identity, precision and scale. Not null
			// adds NOT NULL and identity adds IDENTITY with no length. Decimal uses precision and
			// scale, (10,2), instead of the length, and a Max type gives (MAX).
			Assert.Equal("NVarChar(50) NOT NULL", DbmlUtil.GetDbmlDbType("NVarChar", "50", false, false, 0, 0));
			Assert.Equal("Decimal(10,2)", DbmlUtil.GetDbmlDbType("Decimal", "0", true, false, 10, 2));
			Assert.Equal("Int NOT NULL IDENTITY", DbmlUtil.GetDbmlDbType("Int", "4", false, true, 0, 0));
			Assert.Equal("VarBinary(MAX)", DbmlUtil.GetDbmlDbType("VarBinaryMax", "-1", true, false, 0, 0));
		}

		[Fact]
		public void TableNameIsThePartAfterTheSchema()
		{
			// The schema prefix and its dot are dropped.
			Assert.Equal("product", DbmlUtil.GetTableNameFromDbmlTableName("dbo", "dbo.product"));
		}
	}
}
