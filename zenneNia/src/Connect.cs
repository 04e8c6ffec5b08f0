/*
 * Entry point of the add-in: on connection it keeps the host and add-in objects, creates the menu
 * manager and subscribes to the solution Opened event. Each time a solution opens, a captioned
 * popup is added to the Solution, Project and Folder context menus, with the manager command on
 * the first and a DBML creation command on the other two. Captions come from the embedded string
 * resources.
 */
#region Using Directives

using System;
using System.Reflection;
using System.Resources;
using zenneNia.Commands;
using zenneNia.CodeGen.Util;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using Extensibility;

#endregion

namespace zenneNia
{
    /// <summary>The object for implementing an Add-in.</summary>
    /// <seealso class='IDTExtensibility2' />
    public partial class Connect : IDTExtensibility2, IDTCommandTarget
    {
        /// <summary>
        /// Shared by all instances; looks up strings in the embedded resource named
        /// zenneNia.zenneNiaStrings of this assembly.
        /// </summary>
        protected static ResourceManager _rm = new ResourceManager("zenneNia.zenneNiaStrings", Assembly.GetExecutingAssembly());

        private DTE2 _application;
        /// <summary>
        /// Kept in a field so the host's event object stays referenced; held only in a local it
        /// could be collected and Opened would stop firing.
        /// </summary>
        private SolutionEvents _appEvents;
        private AddIn _addInInstance;


        private MenuManager _menuManager = null;


        /// <summary>Implements the constructor for the Add-in object.</summary>
        public Connect()
        {
        }

        public void SolutionEvents_Opened()
        {
            // add zenneNia popup menu to all the places it needs to exist
            // solution popup
            CommandBarPopup popupMenu = _menuManager.CreatePopupMenu("Solution", _rm.GetString("zenneNiaMenuCaption"));
            Commands.OpenManagerCommand openManagerCommand = new Commands.OpenManagerCommand(_application, _addInInstance, _menuManager, popupMenu);
            _menuManager.AddCommandMenu(popupMenu, openManagerCommand, 1);

            // project popup
            popupMenu = _menuManager.CreatePopupMenu("Project", _rm.GetString("zenneNiaMenuCaption"));
            // Project and folder popups each get their own CreateDbmlCommand bound to that popup;
            // the 1 passed to AddCommandMenu is the same position used for all three menus.
            _menuManager.AddCommandMenu(popupMenu, new CreateDbmlCommand(_application, _addInInstance, _menuManager, popupMenu), 1);

            // folder popup
            popupMenu = _menuManager.CreatePopupMenu("Folder", _rm.GetString("zenneNiaMenuCaption"));
            _menuManager.AddCommandMenu(popupMenu, new CreateDbmlCommand(_application, _addInInstance, _menuManager, popupMenu), 1);
        }

        /// <summary>
        /// Keeps the host and the add-in, and builds the menus each time a solution opens.
        /// </summary>
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            _application = (DTE2)application;
            _addInInstance = (AddIn)addInInst;
            _menuManager = new MenuManager(_application);
            _appEvents = _application.Events.SolutionEvents;
            // Attached last, after every field the handler reads has been set.
            _appEvents.Opened += new _dispSolutionEvents_OpenedEventHandler(SolutionEvents_Opened);
        }

        public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref Array custom)
        {
        }

        public void OnAddInsUpdate(ref Array custom)
        {
        }

        public void OnStartupComplete(ref Array custom)
        {
        }

        public void OnBeginShutdown(ref Array custom)
        {
        }

        public void Exec(string CmdName, vsCommandExecOption ExecuteOption, ref object VariantIn, ref object VariantOut, ref bool Handled)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void QueryStatus(string CmdName, vsCommandStatusTextWanted NeededText, ref vsCommandStatus StatusOption, ref object CommandText)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
