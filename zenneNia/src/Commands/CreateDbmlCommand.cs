/*
 * Opens the modal dialog for creating a new DBML file, seeded with the folder and project of the
 * item selected in Solution Explorer. Perform reads the selection, derives the target folder
 * through GetFolderPath and the owning project through AddInUtil, and passes both, together with
 * any selection error, to a ToolWindow that it centres over the IDE main window. The menu manager
 * and popup menu are only carried through to that window.
 */
using zenneNia.UI;
using zenneNia.Util;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using System.ComponentModel.Design;
using System.Diagnostics;

namespace zenneNia.Commands
{
    public class CreateDbmlCommand : CommandBase
    {
        private MenuManager _menuManager;
        private CommandBarPopup _popupMenu;

        public MenuManager MenuManager
        {
            get { return _menuManager; }
            set { _menuManager = value; }
        }

        public CommandBarPopup PopupMenu
        {
            get { return _popupMenu; }
            set { _popupMenu = value; }
        }

        public CreateDbmlCommand(DTE2 application, AddIn addInInstance, MenuManager menuManager, CommandBarPopup popupMenu)
            :
            base(application, addInInstance, "CreateDbmlMenuCaption", "CreateDbmlMenuTooltipText")
        {
            MenuManager = menuManager;
            PopupMenu = popupMenu;
        }

        /// <summary>
        /// With more than one item selected, the folder and project stay empty and only the error
        /// text is passed on, so the window reports it instead of offering creation; with nothing
        /// selected all three stay empty.
        /// </summary>
        public override void Perform()
        {
            // get the hierarchy of the Solution Explorer
            UIHierarchy solutionExplorer = Application.ToolWindows.SolutionExplorer;
            string folderPath = string.Empty;
            Project containingProject = null;
            string errorMessage = string.Empty;

            // need to handle the case where lots of items are selected - then an error message is shown when the form is displayed
            if (((object[])solutionExplorer.SelectedItems).Length > 1)
            {
                errorMessage = "Please select a single folder or project.";
            }
            else
            {
                // take the folder and project of the first selected item
                foreach (UIHierarchyItem item in (object[])solutionExplorer.SelectedItems)
                {
                    folderPath = GetFolderPath(item);
                    containingProject = AddInUtil.GetContiningProject(item.Object);
                    break;
                }
            }

            try
            {
                UI.ToolWindow createDbmlWindow = new UI.ToolWindow(Application, AddInInstance, MenuManager, PopupMenu, folderPath, containingProject, errorMessage);

                // Automagically show this popup in the center of the main window
                double newLeftPoint = Application.MainWindow.Left;
                double newTopPoint = Application.MainWindow.Top;
                int windowWidth = Application.MainWindow.Width;
                int windowHeight = Application.MainWindow.Height;

                // Centres horizontally: the main window's half width uses integer division, the
                // dialog's half width does not; e.g. Left 100, width 1200 and a 400-wide dialog
                // give 100 + (600 - 200) = 500.
                createDbmlWindow.Left = newLeftPoint + ((windowWidth / 2) - (createDbmlWindow.Width / 2));
                createDbmlWindow.Top = newTopPoint + ((windowHeight / 2) - (createDbmlWindow.Height / 2));

                // Modal, so Perform returns only after the dialog closes; failures while building
                // or showing it go to debug output only, with no message to the user.
                createDbmlWindow.ShowDialog();
            }
            catch (System.Exception ex)
            {
                Debug.WriteLine(ex.Message);
                Debug.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns the directory that contains the path AddInUtil.GetFilePath reports for the item,
        /// e.g. the project folder when that path is the project file.
        /// </summary>
        private string GetFolderPath(UIHierarchyItem item)
        {
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(AddInUtil.GetFilePath(item.Object));
            return fileInfo.Directory.FullName;
        }
    }
}
