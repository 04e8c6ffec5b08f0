/*
 * Drives the add-in against a VisualStudioHost built over a throwaway solution folder. xUnit makes
 * a new instance for each test, so each test gets its own random temp folder. The constructor
 * fills it before the host is constructed over it: a blank solution file, a web project with a
 * web.config, and a data project with a blank DBML at its top and a one-table DBML in Models. The
 * tests call Connect, MenuManager, AddInUtil and SolutionUtil through the host's DTE. They then
 * check both the files on disk and the projects, items, menus and references the host reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EnvDTE;
using Extensibility;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.Win32;
using VisualStudio;
using Xunit;
using zenneNia.CodeGen.Models;
using zenneNia.CodeGen.Models.zenneNia;
using zenneNia.Util;

namespace zenneNia.Tests
{
	public class AddInTests
	{
		/// <summary>
		/// Turns the forward slashes in Write's relative paths into the platform separator.
		/// CreateDbml also appends it, so that a folder path ends like a folder.
		/// </summary>
		private static readonly char Separator = Path.DirectorySeparatorChar;
		/// <summary>
		/// A random name under the temp path, so no two test instances share a folder.
		/// </summary>
		private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		private readonly VisualStudioHost _host;

		/// <summary>
		/// A solution folder with a web project and a data project holding two DBMLs, one at its
		/// top and one in Models.
		/// </summary>
		public AddInTests()
		{
			Write("Shop.sln", "");
			Write("ShopWeb/ShopWeb.csproj", "<Project />");
			Write("ShopWeb/web.config", "<configuration />");
			Write("ShopData/ShopData.csproj", "<Project />");
			// A single space rather than a DBML document; the search test still expects it listed
			// as "Top", since a blank DBML loads as an empty model.
			Write("ShopData/Top.dbml", " ");
			// The only DBML with content: data context class ShopDataContext and the single table
			// dbo.product. The search test reads these back, and the custom tool test finds the
			// file by its path.
			Write("ShopData/Models/Shop.dbml", "<Database Name=\"Shop\" Class=\"ShopDataContext\" xmlns=\"http://schemas.microsoft.com/linqtosql/dbml/2007\"><Table Name=\"dbo.product\" Member=\"Products\"><Type Name=\"Product\" /></Table></Database>");
			// Constructed only after every file above exists; Project, Popup and the tests reach
			// the solution through its DTE.
			_host = new VisualStudioHost(_folder);
		}

		private string Write(string relativePath, string text)
		{
			// Relative paths are written with '/': "ShopData/Models/Shop.dbml" becomes _folder,
			// ShopData, Models and Shop.dbml joined by the platform separator.
			string path = Path.Combine(_folder, relativePath.Replace('/', Separator));
			// Creates every missing parent folder first, so nested paths such as ShopData/Models
			// need no separate step; an existing file is overwritten.
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}

		private Project Project(string name)
		{
			return SolutionUtil.GetProjectByName(_host.DTE.Solution.Projects, name);
		}

		private static CommandBarPopup Popup(VisualStudioHost host, string commandBarName)
		{
			// Single throws unless the bar holds exactly one control, so every caller also checks
			// that the add-in added one popup and not a duplicate. The cast fails if that control
			// is not a popup.
			return (CommandBarPopup)((CommandBars)host.DTE.CommandBars)[commandBarName].Controls.Cast<CommandBarControl>().Single();
		}

		[Fact]
		public void OpeningASolutionAddsTheZenneNiaMenus()
		{
			Array custom = new object[0];
			// The add-in is connected in startup mode before the solution is opened. The empty
			// array fills the by-ref custom parameter that OnConnection requires.
			new Connect().OnConnection(_host.DTE, ext_ConnectMode.ext_cm_Startup, _host.AddIn, ref custom);
			_host.DTE.Solution.Open(_host.DTE.Solution.FullName);

			// The same popup caption is expected on the solution, project and folder context bars.
			foreach (string commandBarName in new[] { "Solution", "Project", "Folder" })
			{
				Assert.Equal("zenneNia", Popup(_host, commandBarName).Caption);
			}
			// The solution popup holds a single button for the manager window, while the project
			// and folder popups each hold a single DBML creation button.
			CommandBarControl openManager = Popup(_host, "Solution").Controls.Cast<CommandBarControl>().Single();
			Assert.Equal(new[] { "Open Manager", "Open Manager Window" }, new[] { openManager.Caption, openManager.TooltipText });
			foreach (string commandBarName in new[] { "Project", "Folder" })
			{
				CommandBarControl createDbml = Popup(_host, commandBarName).Controls.Cast<CommandBarControl>().Single();
				Assert.Equal(new[] { "Create .dbml for the database", "Create .dbml for the database" }, new[] { createDbml.Caption, createDbml.TooltipText });
			}
		}

		private class RecordingCommand : CommandBase
		{
			/// <summary>
			/// The caption argument is a key rather than the shown text: the click test expects the
			/// button to read "Test Command". The first two base arguments are left null.
			/// </summary>
			public RecordingCommand() : base(null, null, "TestCommandMenuCaption", "TestCommandMenuTooltipText") { }
			/// <summary>
			/// Counts Perform calls so the click test can check that the command ran exactly once.
			/// </summary>
			public int Performed { get; private set; }
			public override void Perform() { Performed++; }
		}

		[Fact]
		public void ClickingAMenuButtonPerformsItsCommand()
		{
			MenuManager menuManager = new MenuManager(_host.DTE);
			RecordingCommand command = new RecordingCommand();
			// Creates a popup on the Project bar and puts the recording command in it at position
			// 1.
			menuManager.AddCommandMenu(menuManager.CreatePopupMenu("Project", "zenneNia"), command, 1);

			CommandBarButton button = (CommandBarButton)Popup(_host, "Project").Controls.Cast<CommandBarControl>().Single();
			Assert.Equal("Test Command", button.Caption);
			button.Execute();
			Assert.Equal(1, command.Performed);
		}

		/// <summary>
		/// What the Create DBML window does for the folder the user picked.
		/// </summary>
		private void CreateDbml(Project project, string folderPath, string dbmlName)
		{
			// The trailing separator makes folderPath itself the folder, the way a file path's own
			// folder is used in the namespace test. That gives Models for the Models folder and an
			// empty relative path at the project root.
			string relativeFolderPath = AddInUtil.GetRelativeFolderPath(project, folderPath + Separator);
			foreach (string fileName in new[] { dbmlName + ".dbml", dbmlName + ".dbml.layout", dbmlName + ".designer.cs" })
			{
				// Each of the three files is created holding one space, all with the same relative
				// folder.
				AddInUtil.AddFileFromString(fileName, " ", folderPath, project, relativeFolderPath);
			}
		}

		[Fact]
		public void CreateDbmlAddsItsThreeFilesInAFolderAndAtTheProjectRoot()
		{
			Project data = Project("ShopData");
			string root = Path.Combine(_folder, "ShopData");
			// One DBML goes into the Models folder and one at the project root, so both a folder
			// item and the empty relative path are covered.
			CreateDbml(data, Path.Combine(root, "Models"), "Orders");
			CreateDbml(data, root, "Stock");

			ProjectItem models = data.ProjectItems.Item("Models");
			foreach (string name in new[] { "Orders.dbml", "Orders.dbml.layout", "Orders.designer.cs" })
			{
				Assert.True(File.Exists(Path.Combine(root, "Models", name)));
				// The item's first file name must equal the file on disk, found under the Models
				// folder item rather than at the root.
				Assert.Equal(Path.Combine(root, "Models", name), models.ProjectItems.Item(name).get_FileNames(0));
			}
			foreach (string name in new[] { "Stock.dbml", "Stock.dbml.layout", "Stock.designer.cs" })
			{
				Assert.True(File.Exists(Path.Combine(root, name)));
				Assert.Equal(Path.Combine(root, name), data.ProjectItems.Item(name).get_FileNames(0));
			}
		}

		[Fact]
		public void DbmlsAreFoundAtAProjectsTopAndOneFolderDown()
		{
			List<DbmlData> dbmls = AddInUtil.GetAllDBMLsInSolution(_host.DTE);

			// Sorted before comparing, so the search may return the DBMLs in any order.
			Assert.Equal(new[] { "Shop", "Top" }, dbmls.Select(d => d.Name).OrderBy(n => n));
			DbmlData shop = dbmls.Single(d => d.Name == "Shop");
			Assert.Equal("ShopData", shop.ProjectName);
			Assert.Equal("ShopDataContext", shop.DB.Class);
			Assert.Equal("dbo.product", shop.DB.Tables.Single().Name);
		}

		[Fact]
		public void CustomToolRunsOnTheDbmlFoundByItsPath()
		{
			string path = Path.Combine(_folder, "ShopData", "Models", "Shop.dbml");
			ProjectItem item = AddInUtil.GetProjectItemByFilePath(_host.DTE, path);
			AddInUtil.SetCustomToolOnProjectItem(item);
			// The custom tool is set first and then run; the host records each run by file path.
			AddInUtil.RunCustomToolOnProjectItem(item);

			Assert.Equal("zenneNiaLinqToSqlGenerator", item.Properties.Item("CustomTool").Value);
			// Exactly one run is expected, on the DBML's full path.
			Assert.Equal(new[] { path }, _host.CustomToolRuns);
		}

		[Fact]
		public void ClassFromASimpleTemplateIsWrittenOnceWithItsNamespace()
		{
			Project data = Project("ShopData");
			string folder = Path.Combine(_folder, "ShopData", "zenneNiaCommon");
			Directory.CreateDirectory(folder);
			Dictionary<string, string> substitutions = new Dictionary<string, string> { { "$Namespace$", "ShopData.zenneNiaCommon" } };

			// Renders the IPagedList.cst template held in the Connect assembly, replacing
			// $Namespace$. It writes IPagedList.cs into the folder and adds it to the project in
			// that folder.
			AddInUtil.AddClassFromSimpleTemplate("IPagedList", "IPagedList.cst", substitutions, data, "zenneNiaCommon", folder, typeof(Connect).Assembly);
			string path = Path.Combine(folder, "IPagedList.cs");
			Assert.Contains("namespace ShopData.zenneNiaCommon", File.ReadAllText(path));
			Assert.Contains("public interface IPagedList<T>", File.ReadAllText(path));
			Assert.True(ProjectUtil.FileExistsInProject(data, "zenneNiaCommon", "IPagedList.cs"));

			File.WriteAllText(path, "// edited by hand");
			// A second call with the same arguments must leave the existing file alone, so the
			// hand edit survives.
			AddInUtil.AddClassFromSimpleTemplate("IPagedList", "IPagedList.cst", substitutions, data, "zenneNiaCommon", folder, typeof(Connect).Assembly);
			Assert.Equal("// edited by hand", File.ReadAllText(path));
		}

		[Fact]
		public void NamespaceAndRelativeFolderFollowTheFileFolders()
		{
			Project data = Project("ShopData");
			Project web = Project("ShopWeb");
			string inModels = Path.Combine(_folder, "ShopData", "Models", "Shop.dbml");
			string atRoot = Path.Combine(_folder, "ShopData", "Top.dbml");

			// A namespace is the project name plus the relative folders, joined by dots. ShopData
			// with Models gives ShopData.Models, and a root file gives just ShopData with an empty
			// relative folder.
			Assert.Equal("ShopData.Models", AddInUtil.GetNamespaceFromFilePath(data, inModels));
			Assert.Equal("Models", AddInUtil.GetRelativeFolderPath(data, inModels));
			Assert.Equal("ShopData", AddInUtil.GetNamespaceFromFilePath(data, atRoot));
			Assert.Equal("", AddInUtil.GetRelativeFolderPath(data, atRoot));
			// ShopWeb is the only project given a web.config.
			Assert.True(AddInUtil.IsWebProject(web));
			// The Controllers folder does not exist, so the namespace here comes from the path
			// alone.
			Assert.Equal("ShopWeb.Controllers", AddInUtil.GetNamespaceFromFilePath(web, Path.Combine(_folder, "ShopWeb", "Controllers", "HomeController.cs")));
		}

		[Fact]
		public void ReferencesAreAddedOnce()
		{
			string assemblies = Path.Combine(_folder, "aspnet");
			Directory.CreateDirectory(assemblies);
			File.WriteAllText(Path.Combine(assemblies, "System.Web.Mvc.dll"), "");
			// Points the registry ASP.NET Path value at a temp folder holding an empty
			// System.Web.Mvc.dll. The reference is then expected to resolve to that file.
			Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\ASP.NET\2.0.50727.0", "Path", assemblies);
			Project web = Project("ShopWeb");
			Project data = Project("ShopData");

			// Each add is made twice, and the data project is also asked to reference itself, so
			// duplicates and self-references can be checked.
			AddInUtil.AddAssemblyReferences(web, new List<string> { "System.Web.Mvc" });
			AddInUtil.AddAssemblyReferences(web, new List<string> { "System.Web.Mvc" });
			AddInUtil.AddProjectReference(web, data);
			AddInUtil.AddProjectReference(web, data);
			AddInUtil.AddProjectReference(data, data);

			VSLangProj.References references = ((VSLangProj.VSProject)web.Object).References;
			// Exactly two references are expected, in the order they were first added.
			Assert.Equal(new[] { "System.Web.Mvc", "ShopData" }, references.Cast<VSLangProj.Reference>().Select(r => r.Name));
			// Item(1) is the first reference, and its path must be the DLL written above.
			Assert.Equal(Path.Combine(assemblies, "System.Web.Mvc.dll"), references.Item(1).Path);
			Assert.Equal(0, ((VSLangProj.VSProject)data.Object).References.Count);
		}

		[Fact]
		public void TemplatedFileIsAddedUnderItsFolderInTheNamedProject()
		{
			string viewFolder = "Views\\Product";
			// Generates Index.aspx into the Views/Product folder on disk; the relative folder and
			// the project name tell AddTemplatedFile where it belongs.
			TemplatedFile file = new TemplatedFile(FileTypeEnum.View, Path.Combine(_folder, "ShopWeb", "Views", "Product"), viewFolder, "ShopWeb") { FileName = "Index.aspx" };
			file.GenerateFile();

			SolutionUtil.AddTemplatedFile(_host.DTE, file);

			// The item must sit under Views and then Product in ShopWeb, so the folder items along
			// the way must exist after the call.
			ProjectItem index = Project("ShopWeb").ProjectItems.Item("Views").ProjectItems.Item("Product").ProjectItems.Item("Index.aspx");
			Assert.Equal(file.FullDestinationFilePath, index.get_FileNames(0));
		}
	}
}
