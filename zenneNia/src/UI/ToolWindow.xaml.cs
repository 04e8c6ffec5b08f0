/*
 * Dialog window that names and creates an empty DBML, its layout file and its designer source in a
 * chosen folder of a project, and also acts as the IUserControlParent host for child controls. The
 * constructor either shows a selection error and closes, or stores the host objects and loads the
 * solution's configuration. The title bar and close button come from the window's template and are
 * wired in OnApplyTemplate for dragging and closing. Creation, cancel and every close path go
 * through Window.Close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using zenneNia.CodeGen.Models;
using zenneNia.CodeGen.Util;
using zenneNia.Util;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;

namespace zenneNia.UI
{
    using LogUtil = zenneNia.CodeGen.Util.LogUtil;

    public partial class ToolWindow : System.Windows.Window, IUserControlParent
    {
        protected ConfigData _configData;

        protected string FolderPath { get; set; }
        protected Project ContainingProject { get; set; }

        #region IUserControlParent Members

        public DTE2 DTE { get; set; }
        public AddIn AddInInstance { get; set; }
        public MenuManager MenuManager { get; set; }
        public CommandBarPopup PopupMenu { get; set; }

        #endregion IUserControlParent Members

        public ToolWindow(DTE2 dte, AddIn addInInstance, MenuManager menuManager, CommandBarPopup popupMenu, string folderPath, Project containingProject, string errorMessage)
        {
            InitializeComponent();

            // On an error only the message is shown; none of the properties are set, so they stay
            // null.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                // the selection was not usable, so show the error and close
                MessageBox.Show(errorMessage);
                CloseWindow();
            }
            else
            {
                DTE = dte;
                AddInInstance = addInInstance;
                MenuManager = menuManager;
                PopupMenu = popupMenu;

                // Must follow the DTE assignment, because LoadConfigData reads the solution file
                // name from it.
                _configData = LoadConfigData();

                this.FolderPath = folderPath;
                this.ContainingProject = containingProject;

                txtDbmlName.Focus();
            }
        }

        protected void PageFrame_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #region Configuration
        protected ConfigData LoadConfigData()
        {
            ConfigData configData;

            // figure out the config file full path
            string configFilePath = ConfigData.GetConfigFilePath(DTE.Solution.FileName);
            configData = new ConfigData(configFilePath);

            return configData;
        }
        #endregion Configuration

        #region Draggable Window controls

        /// <summary>
        /// Hooks up the title bar dragging and the close button
        /// after the template has been applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Throws if either named element is absent from the window.
            this.GetTemplatedChild<FrameworkElement>("WindowTitleBar").MouseLeftButtonDown += new MouseButtonEventHandler(DoDragMove);
            this.GetTemplatedChild<Button>("WindowCloseButton").Click += new RoutedEventHandler(Close);
        }

        /// <summary>
        /// Typed wrapper around FindName. 
        /// </summary>       
        private TElement GetTemplatedChild<TElement>(string elementName) where TElement : DependencyObject
        {
            object child = this.FindName(elementName);

            if (child == null)
            {
                // Reports a missing name only; an element of the wrong type fails in the cast
                // below with InvalidCastException instead.
                throw new ArgumentException("Element name not found or the provided type is invalid.", elementName);
            }

            return (TElement)child;
        }

        /// <summary>
        /// Close the window
        /// </summary>        
        private void Close(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Drag the window from the title bar.
        /// </summary>
        private void DoDragMove(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held, which the MouseLeftButtonDown hookup
            // guarantees.
            this.DragMove();
        }
        #endregion Draggable Window controls

        #region IUserControlParent Members

        public void LoadUserControl(UserControl userControl)
        {
            // Only calls Display on the control; a control not implementing IChildUserControl is
            // rejected with an exception.
            IChildUserControl childUserControl = userControl as IChildUserControl;

            if (childUserControl != null)
            {
                childUserControl.Display();
            }
            else
            {
                throw new System.Exception("UserControls must implement IChildUserControl interface");
            }
        }

        public void RunCustomToolOnFile(string filePath)
        {
            // The custom tool is set on the item before it is run.
            ProjectItem item = AddInUtil.GetProjectItemByFilePath(this.DTE, filePath);
            AddInUtil.SetCustomToolOnProjectItem(item);
            AddInUtil.RunCustomToolOnProjectItem(item);
        }

        void IUserControlParent.Close()
        {
            this.Close();
        }

        #endregion IUserControlParent Members

        public void CloseWindow()
        {
            this.Close();
        }

        public void SetConfigData(ConfigData configData)
        {
            this._configData = configData;
        }

        public void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A separator is appended so the folder is passed as a directory path.
                string relativeFolderPath = AddInUtil.GetRelativeFolderPath(ContainingProject, FolderPath + System.IO.Path.DirectorySeparatorChar);

                // Only append .dbml if it's not already there.
                string dbmlName = txtDbmlName.Text;
                // Case-sensitive: "Sales.dbml" becomes Sales, giving Sales.dbml, Sales.dbml.layout
                // and Sales.designer.cs, while "Sales.DBML" is kept whole and becomes
                // Sales.DBML.dbml.
                if (dbmlName.EndsWith(".dbml"))
                {
                    dbmlName = dbmlName.Substring(0, dbmlName.Length - ".dbml".Length );
                }

                // Each file is created with a single space as its content.
                AddInUtil.AddFileFromString(dbmlName + ".dbml", " ", FolderPath, ContainingProject, relativeFolderPath);
                AddInUtil.AddFileFromString(dbmlName + ".dbml.layout", " ", FolderPath, ContainingProject, relativeFolderPath);
                AddInUtil.AddFileFromString(dbmlName + ".designer.cs", " ", FolderPath, ContainingProject, relativeFolderPath);

                CloseWindow();
            }
            catch (Exception exp)
            {
                // On failure the window stays open and the exception goes to the event log; files
                // added by earlier calls stay in the project.
                LogUtil.EventLogMessage(exp.Message, exp.InnerException, exp.StackTrace);
            }
        }

        public void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }
    }
}
