using System;
using System.IO;
using EnvDTE;

namespace zenneNia.Util
{
	/// <summary>
	/// Finds and adds project items by their folder relative to the project, e.g. "Views\Product";
	/// folders are separated by backslashes or by this system's separator.
	/// </summary>
	public class ProjectUtil
	{
		public static bool FileExistsInProject(Project project, string relativeFolder, string fileName)
		{
			ProjectItems items = GetFolderItems(project, relativeFolder, false);
			return items != null && FindItem(items, fileName) != null;
		}

		/// <summary>
		/// Adds the file to its folder in the project, adding the folders that are not there yet.
		/// </summary>
		public static void AddFromFile(Project project, string relativeFolder, string fullFilePath)
		{
			GetFolderItems(project, relativeFolder, true).AddFromFile(fullFilePath);
		}

		/// <summary>
		/// Null when a folder is missing and create is false.
		/// </summary>
		private static ProjectItems GetFolderItems(Project project, string relativeFolder, bool create)
		{
			ProjectItems items = project.ProjectItems;
			foreach (string folder in (relativeFolder ?? string.Empty).Split(new[] { '\\', Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries))
			{
				ProjectItem item = FindItem(items, folder);
				if (item == null)
				{
					if (!create)
					{
						return null;
					}
					item = items.AddFolder(folder, Constants.vsProjectItemKindPhysicalFolder);
				}
				items = item.ProjectItems;
			}
			return items;
		}

		private static ProjectItem FindItem(ProjectItems items, string name)
		{
			foreach (ProjectItem item in items)
			{
				if (string.Compare(item.Name, name, true) == 0)
				{
					return item;
				}
			}
			return null;
		}
	}
}
