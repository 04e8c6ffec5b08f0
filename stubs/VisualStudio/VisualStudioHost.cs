// Stand-in for Visual Studio, the host that loads the add-in: a DTE2 whose solution is a folder
// on disk. Each subfolder holding a .csproj is a project, whose items are its files and folders;
// a project with a web.config is a web project. Only the members the add-in calls are answered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using VSLangProj;

namespace VisualStudio
{
	public class VisualStudioHost
	{
		public VisualStudioHost(string solutionFolder)
		{
			solutionFolder = Path.GetFullPath(solutionFolder);
			string solutionFile = Directory.GetFiles(solutionFolder, "*.sln").FirstOrDefault()
				?? Path.Combine(solutionFolder, Path.GetFileName(solutionFolder) + ".sln");

			List<Project> projects = new List<Project>();
			// Projects are the .csproj files in each immediate subfolder, in folder-name order.
			// Unlike Visual Studio, the .sln file's contents are never read.
			foreach (string projectFile in Directory.GetDirectories(solutionFolder).OrderBy(d => d).SelectMany(d => Directory.GetFiles(d, "*.csproj")))
			{
				projects.Add(CreateProject(projectFile));
			}

			Solution solution = Automation.Create<Solution>();
			SolutionEvents solutionEvents = Automation.Create<SolutionEvents>();
			// Open only raises SolutionEvents.Opened. Unlike Visual Studio, it loads nothing,
			// because the projects were already read from disk above.
			Automation.Of(solution).Set("FullName", solutionFile).Set("FileName", solutionFile)
				.Set("Projects", Automation.Collection<Projects>(projects))
				.On("Open", args => { Automation.Of(solutionEvents).Raise("Opened"); return null; });

			List<CommandBar> commandBars = new List<CommandBar>();
			foreach (string name in new[] { "Solution", "Project", "Folder" })
			{
				CommandBar commandBar = Automation.Create<CommandBar>();
				Automation.Of(commandBar).Set("Name", name).Set("Controls", CreateControls());
				commandBars.Add(commandBar);
			}

			UIHierarchy solutionExplorer = Automation.Create<UIHierarchy>();
			// The Solution Explorer selection is always empty here, whereas Visual Studio reports
			// what the user has selected.
			Automation.Of(solutionExplorer).Set("SelectedItems", new object[0]);
			ToolWindows toolWindows = Automation.Create<ToolWindows>();
			Automation.Of(toolWindows).Set("SolutionExplorer", solutionExplorer);
			Window mainWindow = Automation.Create<Window>();
			Automation.Of(mainWindow).Set("Left", 0).Set("Top", 0).Set("Width", 1280).Set("Height", 1024);
			Events events = Automation.Create<Events>();
			Automation.Of(events).Set("SolutionEvents", solutionEvents);
			SourceControl sourceControl = Automation.Create<SourceControl>();
			// Every item counts as outside source control and not checked out, whatever provider
			// the solution uses.
			Automation.Of(sourceControl).On("IsItemUnderSCC", args => false).On("IsItemCheckedOut", args => false);

			DTE = Automation.Create<DTE2>();
			Automation.Of(DTE).Set("Solution", solution).Set("Events", events).Set("ToolWindows", toolWindows)
				.Set("MainWindow", mainWindow).Set("SourceControl", sourceControl)
				.Set("CommandBars", Automation.Collection<CommandBars>(commandBars));
			AddIn = Automation.Create<AddIn>();
		}

		public DTE2 DTE { get; private set; }
		public AddIn AddIn { get; private set; }

		/// <summary>
		/// The files whose custom tool was run, in order.
		/// </summary>
		public List<string> CustomToolRuns { get; } = new List<string>();

		private Project CreateProject(string projectFile)
		{
			string folder = Path.GetDirectoryName(projectFile);
			Project project = Automation.Create<Project>();
			List<Property> properties = new List<Property> { CreateProperty("FullPath", folder) };
			if (File.Exists(Path.Combine(folder, "web.config")))
			{
				properties.Add(CreateProperty("WebApplication.OpenedURL", "http://localhost/" + Path.GetFileName(folder)));
				properties.Add(CreateProperty("WebApplication.UseIIS", false));
			}

			List<Reference> references = new List<Reference>();
			References referenceCollection = Automation.Collection<References>(references);
			Automation.Of(referenceCollection)
				.On("Add", args => AddReference(references, Path.GetFileNameWithoutExtension((string)args[0]), args[0]))
				.On("AddProject", args => AddReference(references, ((Project)args[0]).Name, null));
			VSProject vsProject = Automation.Create<VSProject>();
			Automation.Of(vsProject).Set("References", referenceCollection);

			Automation.Of(project).Set("Name", Path.GetFileNameWithoutExtension(projectFile))
				.Set("FullName", projectFile).Set("FileName", projectFile).Set("Object", vsProject)
				.Set("Properties", Automation.Collection<Properties>(properties))
				.Set("ProjectItems", CreateItems(project, folder));
			return project;
		}

		/// <summary>
		/// The files and folders in the folder, apart from a project file and build output.
		/// </summary>
		private ProjectItems CreateItems(Project project, string folder)
		{
			List<ProjectItem> items = new List<ProjectItem>();
			foreach (string path in Directory.GetFileSystemEntries(folder).OrderBy(p => p))
			{
				string name = Path.GetFileName(path);
				if (!name.EndsWith(".csproj") && name != "bin" && name != "obj")
				{
					items.Add(CreateItem(project, path));
				}
			}

			ProjectItems collection = Automation.Collection<ProjectItems>(items);
			Automation.Of(collection)
				.On("AddFromFile", args => items.FirstOrDefault(i => i.get_FileNames(0) == (string)args[0]) ?? AddItem(items, project, (string)args[0]))
				.On("AddFolder", args =>
				{
					string path = Path.Combine(folder, (string)args[0]);
					Directory.CreateDirectory(path);
					return AddItem(items, project, path);
				});
			return collection;
		}

		private ProjectItem AddItem(List<ProjectItem> items, Project project, string path)
		{
			if (!File.Exists(path) && !Directory.Exists(path))
			{
				throw new FileNotFoundException("Not on disk: " + path);
			}
			ProjectItem item = CreateItem(project, path);
			items.Add(item);
			return item;
		}

		private ProjectItem CreateItem(Project project, string path)
		{
			bool isFolder = Directory.Exists(path);
			ProjectItem item = Automation.Create<ProjectItem>();
			VSProjectItem vsItem = Automation.Create<VSProjectItem>();
			// RunCustomTool only records the path in CustomToolRuns. Unlike Visual Studio, no
			// generator runs and no output file appears.
			Automation.Of(vsItem).On("RunCustomTool", args => { CustomToolRuns.Add(path); return null; });

			Automation.Of(item).Set("Name", Path.GetFileName(path)).Set("SubProject", null).Set("ContainingProject", project)
				.Set("Object", vsItem)
				.Set("Properties", Automation.Collection<Properties>(new List<Property> { CreateProperty("CustomTool", string.Empty) }))
				.Set("ProjectItems", isFolder ? CreateItems(project, path) : Automation.Collection<ProjectItems>(new List<ProjectItem>()))
				.On("get_FileNames", args => isFolder ? path + Path.DirectorySeparatorChar : path);
			return item;
		}

		private static Property CreateProperty(string name, object value)
		{
			Property property = Automation.Create<Property>();
			Automation.Of(property).Set("Name", name).Set("Value", value);
			return property;
		}

		private static Reference AddReference(List<Reference> references, string name, object path)
		{
			Reference reference = Automation.Create<Reference>();
			Automation.Of(reference).Set("Name", name).Set("Path", path);
			references.Add(reference);
			return reference;
		}

		/// <summary>
		/// A command bar's or popup's controls: Add puts a popup or a button before the given
		/// position, or last; a button's Execute raises its Click.
		/// </summary>
		private static CommandBarControls CreateControls()
		{
			List<CommandBarControl> controls = new List<CommandBarControl>();
			CommandBarControls collection = Automation.Collection<CommandBarControls>(controls);
			Automation.Of(collection).On("Add", args =>
			{
				CommandBarControl control;
				if ((MsoControlType)args[0] == MsoControlType.msoControlPopup)
				{
					control = Automation.Create<CommandBarPopup>();
					Automation.Of(control).Set("Controls", CreateControls());
				}
				else
				{
					control = Automation.Create<CommandBarButton>();
					Automation.Of(control).On("Execute", executeArgs =>
					{
						Automation.Of(control).Raise("Click", control, false);
						return null;
					});
				}
				Automation.Of(control).Set("Caption", string.Empty).Set("TooltipText", string.Empty);
				// args[3] is Add's Before argument, a 1-based position: Before 1 inserts at index
				// 0, and a value past the end appends. The Id, Parameter and Temporary arguments
				// are ignored.
				int before = args[3] is int ? Math.Min((int)args[3] - 1, controls.Count) : controls.Count;
				controls.Insert(before, control);
				return control;
			});
			return collection;
		}
	}
}
