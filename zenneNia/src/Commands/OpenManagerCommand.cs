/*
 * Opens the modeless manager window from the solution context menu, centred over the IDE main
 * window the same way the DBML creation command centres its dialog. Unlike that command it takes
 * no selection data, and any failure is shown to the user in a message box as well as written to
 * debug output.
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
    public class OpenManagerCommand : CommandBase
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

        /// <summary>
        /// The two string keys are passed to CommandBase for the menu caption and tooltip; the menu
        /// manager and popup are handed on to each MainWindow this command opens.
        /// </summary>
        public OpenManagerCommand(DTE2 application, AddIn addInInstance, MenuManager menuManager, CommandBarPopup popupMenu)
            :
            base(application, addInInstance, "OpenManagerMenuCaption", "OpenManagerMenuTooltipText")
        {
            MenuManager = menuManager;
            PopupMenu = popupMenu;
        }

        public override void Perform()
        {
            // get the hierarchy of the Solution Explorer
            UIHierarchy solutionExplorer = Application.ToolWindows.SolutionExplorer;

            try
            {
                MainWindow mainWindow = new MainWindow(Application, AddInInstance, MenuManager, PopupMenu);

                // Automagically show this popup in the center of the main window
                double newLeftPoint = Application.MainWindow.Left;
                double newTopPoint = Application.MainWindow.Top;
                int windowWidth = Application.MainWindow.Width;
                int windowHeight = Application.MainWindow.Height;

                mainWindow.Left = newLeftPoint + ((windowWidth / 2) - (mainWindow.Width / 2));
                mainWindow.Top = newTopPoint + ((windowHeight / 2) - (mainWindow.Height / 2));
                // Show is modeless, so Perform returns at once and the window stays open alongside
                // the IDE.
                mainWindow.Show();
            }
            catch (System.Exception ex)
            {
                Debug.WriteLine(ex.Message);
                Debug.WriteLine(ex.StackTrace);
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }

}
