/*
 * Renders code from the templates in the test run's Templates folder, which the constructor names
 * in the registry TemplatePath before each test. Most tests wrap a three-column Product table in a
 * Controller, TableClass or View. They either render it to a string or write it through
 * TemplatedFile or T4TemplatedFile into a fresh temp folder. Others swap in a wrong or broken
 * template and expect an exception naming the problem, with nothing written.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;
using zenneNia.CodeGen.Models;
using zenneNia.CodeGen.Models.zenneNia;
using zenneNia.CodeGen.Models.zenneNiaLinqToSqlGenerator;
using zenneNia.CodeGen.T4;

namespace zenneNia.Tests
{
	public class CodeGenTests
	{
		private static readonly string TemplateFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates");

		/// <summary>
		/// xUnit runs this before each test; Registry.SetValue creates the key if it does not
		/// exist.
		/// </summary>
		public CodeGenTests()
		{
			// Where the installer would point it: the templates that ship with the codegen library.
			Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\zenneNia", "TemplatePath", TemplateFolder);
		}

		/// <summary>
		/// product_id is a non-null identity key and category_id a nullable int. Name has no
		/// Member, and the tests expect it rendered under its column name.
		/// </summary>
		private static Table Product()
		{
			Table table = new Table { Name = "dbo.product", Member = "Products", Type = new CodeGen.Models.Type { Name = "Product" } };
			table.Type.Columns.Add(new Column { Name = "product_id", Member = "ProductId", Type = "System.Int32", IsPrimaryKey = true, IsDbGenerated = true, CanBeNull = false });
			table.Type.Columns.Add(new Column { Name = "category_id", Member = "CategoryId", Type = "System.Int32", CanBeNull = true });
			table.Type.Columns.Add(new Column { Name = "Name", Type = "System.String", CanBeNull = false });
			return table;
		}

		/// <summary>
		/// Returns a path only; the folder is not created here, so GenerateFile must make it.
		/// </summary>
		private static string NewFolder()
		{
			return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		}

		[Fact]
		public void ControllerFileNamesItsClassNamespaceAndDataContextAndIsNotOverwritten()
		{
			string folder = NewFolder();
			TemplatedFile file = new TemplatedFile(FileTypeEnum.Controller, folder, "Controllers", "ShopWeb") { FileName = "ProductController.cs" };
			// The arguments, as the assertions read them: table, data context class, controller
			// namespace, then the two namespaces brought in by using directives.
			file.CodeBlocks.Add(new Controller(Product(), "ShopDataContext", "ShopWeb.Controllers", "ShopData.Models", "ShopData.zenneNiaCommon"));
			file.GenerateFile();

			string text = File.ReadAllText(file.FullDestinationFilePath);
			Assert.Contains("namespace ShopWeb.Controllers", text);
			Assert.Contains("public class ProductController : Controller", text);
			Assert.Contains("ShopDataContext db = new ShopDataContext();", text);
			Assert.Contains("using ShopData.Models;", text);
			Assert.Contains("using ShopData.zenneNiaCommon;", text);
			// Lookups go by the primary key's member, ProductId.
			Assert.Contains("e.ProductId == id", text);

			File.WriteAllText(file.FullDestinationFilePath, "// edited by hand");
			// Generating again over an existing file must keep the hand edit.
			file.GenerateFile();
			Assert.Equal("// edited by hand", File.ReadAllText(file.FullDestinationFilePath));
		}

		[Fact]
		public void ControllerRefusesATemplateThatIsNotAControllerTemplate()
		{
			Controller controller = new Controller(Product(), "ShopDataContext", "ShopWeb.Controllers", "ShopData.Models", "ShopData.zenneNiaCommon");
			// Table.cst is a table class template, so Render must refuse it for a controller.
			controller.TemplateFileName = Path.Combine(TemplateFolder, "Table.cst");
			Exception error = Assert.Throws<Exception>(() => controller.Render());
			Assert.Contains("inherits from ControllerTemplate", error.Message);
		}

		[Fact]
		public void TemplateThatDoesNotCompileThrowsWithTheCompilerErrors()
		{
			string template = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".cst");
			// The template inherits a real template base but uses an undefined member. Compiling
			// fails, and the compiler error naming NoSuchMember must reach the exception message.
			File.WriteAllText(template, "<%@ CodeTemplate Inherits=\"zenneNia.CodeGen.Models.TableTemplate\" %>\n<%= NoSuchMember %>");
			TableClass tableClass = new TableClass(Product(), "ShopDataContext", null) { TemplateFileName = template };
			Exception error = Assert.Throws<Exception>(() => tableClass.Render());
			Assert.Contains("NoSuchMember", error.Message);
		}

		[Fact]
		public void TableClassRendersAPropertyForEachColumn()
		{
			// No TemplateFileName is set, so the default template is used. Non-null columns render
			// as int and nullable ones as System.Nullable<int>.
			string text = new TableClass(Product(), "ShopDataContext", null).Render();
			Assert.Contains("public partial class Product : LinqEntityBase", text);
			Assert.Contains("public int ProductId { get; set; }", text);
			Assert.Contains("public System.Nullable<int> CategoryId { get; set; }", text);
			Assert.Contains("public string Name { get; set; }", text);
		}

		[Fact]
		public void IndexViewIsAPagedPageOverTheTableColumns()
		{
			string folder = NewFolder();
			T4TemplatedFile file = new T4TemplatedFile(FileTypeEnum.View, folder, "Views\\Product", "ShopWeb") { FileName = "Index.aspx" };
			file.CodeBlocks.Add(new View("Index", "Index", "Product List", Product(), "ShopDataContext", "ShopWeb.Views.Product", "ShopData.Models", "ShopData.zenneNiaCommon"));
			file.GenerateFile();

			string text = File.ReadAllText(file.FullDestinationFilePath);
			// The page model is a paged list of the entity, qualified by the models namespace.
			Assert.Contains("Inherits=\"System.Web.Mvc.ViewPage<IPagedList<ShopData.Models.Product>>\"", text);
			Assert.Contains("<h2>Product List</h2>", text);
			// Headers use the database column names, while row cells and the link id use the
			// members.
			Assert.Contains("<th>product_id</th>", text);
			Assert.Contains("<th>category_id</th>", text);
			Assert.Contains("item.CategoryId", text);
			Assert.Contains("id = item.ProductId", text);
		}

		[Fact]
		public void ViewTemplateWithAnErrorThrowsAndWritesNothing()
		{
			string template = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".tt");
			// A T4 template whose expression names nothing defined.
			File.WriteAllText(template, "<#@ template language=\"C#\" #>\n<#= NoSuchMember #>\n");
			string folder = NewFolder();
			T4TemplatedFile file = new T4TemplatedFile(FileTypeEnum.View, folder, "Views\\Product", "ShopWeb") { FileName = "Show.aspx" };
			View view = new View("Show", "Show", "Product Detail", Product(), "ShopDataContext", "ShopWeb.Views.Product", "ShopData.Models", "ShopData.zenneNiaCommon");
			view.TemplateFileName = template;
			file.CodeBlocks.Add(view);

			Exception error = Assert.Throws<Exception>(() => file.GenerateFile());
			// The error names the output file, and the file must not exist afterwards, so output
			// is written only once the template succeeds.
			Assert.Contains("Show.aspx", error.Message);
			Assert.False(File.Exists(file.FullDestinationFilePath));
		}
	}
}
