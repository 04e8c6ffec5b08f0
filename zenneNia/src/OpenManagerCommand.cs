using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using Solution = EnvDTE.Solution;
using zenneNia.UI;

namespace zenneNia
{
    /// <summary>
    /// Menu command that opens the main management window, passing on the session objects it was
    /// built with so the window can work with the same menu and add-in.
    /// </summary>
    public class OpenManagerCommand : CommandBase
    {
        private MenuManager _menuManager;
        private CommandBarPopup _popupMenu;

        /// <summary>
        /// Gets or sets the menu manager.
        /// </summary>
        /// <value>
        /// The menu manager.
        /// </value>
        public MenuManager MenuManager
        {
            get
            {
                return _menuManager;
            }
            set
            {
                _menuManager = value;
            }
        }
        public CommandBarPopup PopupMenu
        {
            get { return _popupMenu; }
            set { _popupMenu = value; }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="OpenManagerCommand"/> class.
        /// </summary>
        /// <param name="application">The application.</param>
        /// <param name="addInInstance">The add in instance.</param>
        /// <param name="menuManager">The menu manager.</param>
        /// <param name="popupMenu">The popup menu.</param>
        public OpenManagerCommand(DTE2 application, AddIn addInInstance, MenuManager menuManager, CommandBarPopup popupMenu)
            : base(application, addInInstance, "OpenManagerMenuCaption", "OpenManagerMenuTooltipText")
        {
            // Stored as given; null is not checked here.
            MenuManager = menuManager;
            PopupMenu = popupMenu;
        }

        /// <summary>
        /// Performs the actions for this command.
        /// </summary>
        public override void Perform()
        {
            UIHierarchy uiHierarchy = Application.ToolWindows.SolutionExplorer;

            // Any exception while building or showing the window is caught and only written to
            // debug output, so a failure never reaches the host or the user.
            try
            {
                // A new window is created on every invocation; nothing keeps a reference to an
                // earlier one.
                zenneNia.UI.MainWindow window = new zenneNia.UI.MainWindow(Application, AddInInstance, this.MenuManager, PopupMenu);
                window.Show();
                
            }
            catch(Exception e)
            {
                Debug.WriteLine(e.Message);
                Debug.WriteLine(e.StackTrace);                
            }
        }
    }
}
