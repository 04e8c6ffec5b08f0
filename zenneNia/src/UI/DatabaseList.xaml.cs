/*
 * A user control that lists dbml entries and, from per-row buttons that carry a dbml name in
 * CommandParameter, opens the matching sync, manage or remove screen through the parent host. Sync
 * and Add first look for the entry's connection string in the web project's web.config, in this
 * order: connectionStrings, then appSettings (an external file named by its file attribute, then
 * inline entries), then machine.config appSettings. When nothing is found they show the connection
 * string dialog instead. Its saved event stores the returned database on the selected entry and
 * adds a connectionStrings entry to web.config if none has that name. _selectedDbml is set by each
 * button handler and read by GetConnectionString and the saved handler, so those only work after a
 * button click has set it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using zenneNia.CodeGen.Models;
using zenneNia.CodeGen.Util;
using EnvDTE;
using Microsoft.Win32;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Runtime.InteropServices;
using zenneNia.Util;

namespace zenneNia.UI
{
    using FileUtil = zenneNia.CodeGen.Util.FileUtil;
    using LogUtil = zenneNia.CodeGen.Util.LogUtil;

    public partial class DatabaseList : UserControl, IChildUserControl
    {
        /// <summary>
        /// The caller's list itself, not a copy, bound by Display so the rows and
        /// FindDbmlDataByName see the same items.
        /// </summary>
        List<DbmlData> _dbmls;
        /// <summary>
        /// Host that supplies DTE for finding the web project and swaps in the next user control.
        /// </summary>
        IUserControlParent _parent;
        /// <summary>
        /// Row last acted on; null when the clicked name matched no item.
        /// </summary>
        DbmlData _selectedDbml;
        
        public DatabaseList(IUserControlParent parent, List<DbmlData> dbmls)
        {
            //This call is required by the designer.
            InitializeComponent();

            //Add any initialization after the InitializeComponent() call
            _dbmls = dbmls;
            _parent = parent;
        }

        /// <summary>
        /// this method is responsible for displaying in teh ui the list of dbmls, 
        /// and associated data thats useful for teh end user to see
        /// </summary>
        public void Display()
        {
            // After this, Databases.Items holds these entries, which is what FindDbmlDataByName
            // searches, so Display must run before any button can find its row.
            Databases.ItemsSource = _dbmls;
        }

        /// <summary>
        /// Linear search with exact, case-sensitive comparison; the first match wins, so with
        /// duplicate names later rows are never selected, and null is returned when nothing
        /// matches.
        /// </summary>
        private DbmlData FindDbmlDataByName(string name)
        {
            DbmlData toRet = null;
            foreach (DbmlData item in Databases.Items)
            {
                if (item.Name == name)
                {
                    toRet = item;
                    break;
                }
            }

            return toRet;
        }

        private void Sync(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                // A sender that is not a Button or has no parameter throws here, and the exception
                // is logged by the catch below.
                string dbmlName = btn.CommandParameter.ToString();

                _selectedDbml = FindDbmlDataByName(dbmlName);

                bool load = false;

                if ((_selectedDbml != null) && (_selectedDbml.DB != null))
                {
                    if (_selectedDbml.DB.Connection != null)
                    {
                        // The string is resolved again on every click and overwrites the stored
                        // one, so a value removed from the config comes back null or empty and
                        // sends the user to the dialog.
                        _selectedDbml.DB.Connection.ConnectionString = GetConnectionString(_selectedDbml.DB.Connection.SettingsPropertyName);
                        if (!string.IsNullOrEmpty(_selectedDbml.DB.Connection.ConnectionString))
                        {
                            UserControl ucSync = new SyncTables(_parent, _selectedDbml);
                            _parent.LoadUserControl(ucSync);
                            load = true;
                        }
                    }

                    // Reached when Connection is null or no connection string could be resolved.
                    if (!load)
                    {
                        ConnectionStringDialog.DbmlData = _selectedDbml;
                        // Removing before adding keeps a single subscription across repeated
                        // clicks; without it each click would attach one more handler and a save
                        // would run it several times.
                        ConnectionStringDialog.ConnectionStringSaved -= new ConnectionStringManager.ConnectionStringSavedHandler(ConnectionStringDialog_ConnectionStringSaved);
                        ConnectionStringDialog.ConnectionStringSaved += new ConnectionStringManager.ConnectionStringSavedHandler(ConnectionStringDialog_ConnectionStringSaved);
                        ConnectionStringDialog.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures, including missing or malformed config files, are only written to the
                // event log and the UI stays as it was.
                LogUtil.EventLogMessage(ex.Message, ex.InnerException, ex.StackTrace);
            }
        }

        /// <summary>
        /// Same flow as Sync, but a resolved connection string opens DBManager instead of
        /// SyncTables.
        /// </summary>
        private void Add(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                string dbmlName = btn.CommandParameter.ToString();

                _selectedDbml = FindDbmlDataByName(dbmlName);

                bool load = false;

                if ((_selectedDbml != null) && (_selectedDbml.DB != null))
                {
                    if (_selectedDbml.DB.Connection != null)
                    {
                        _selectedDbml.DB.Connection.ConnectionString = GetConnectionString(_selectedDbml.DB.Connection.SettingsPropertyName);
                        if (!string.IsNullOrEmpty(_selectedDbml.DB.Connection.ConnectionString))
                        {
                            UserControl ucSync = new DBManager(_parent, _selectedDbml);
                            _parent.LoadUserControl(ucSync);
                            load = true;
                        }
                    }

                    if (!load)
                    {
                        ConnectionStringDialog.DbmlData = _selectedDbml;
                        ConnectionStringDialog.ConnectionStringSaved -= new ConnectionStringManager.ConnectionStringSavedHandler(ConnectionStringDialog_ConnectionStringSaved);
                        ConnectionStringDialog.ConnectionStringSaved += new ConnectionStringManager.ConnectionStringSavedHandler(ConnectionStringDialog_ConnectionStringSaved);
                        ConnectionStringDialog.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.EventLogMessage(ex.Message, ex.InnerException, ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns empty when DB or Connection is null or no source has the key, and null when a
        /// matching element lacks its value attribute; callers treat both as not found.
        /// </summary>
        private string GetConnectionString(string keyName)
        {
            string connectionString = string.Empty;

            //Check in the web.config
            if ((_selectedDbml.DB != null) && (_selectedDbml.DB.Connection != null))
            {
                //first get the connectionstring from web config (or external from appSettings - file attribute but is it applicable for connectionstring?)
                EnvDTE.Project project = SolutionUtil.GetWebProject(_parent.DTE);
                string projectFolder = FileUtil.GetFolderPath(AddInUtil.GetProjectFilePath(project));
                string webConfigPath = Path.Combine(projectFolder, "web.config");

                // SetBaseUri records this file's location so that a relative file attribute in its
                // appSettings can be resolved later.
                XElement xWebConfig = XElement.Load(webConfigPath, LoadOptions.SetBaseUri);
                XElement connStringCollection = xWebConfig.Elements("connectionStrings").Any() ? xWebConfig.Element("connectionStrings") : null;

                if (connStringCollection != null)
                {
                    // An add element without a name attribute throws on Value, and two entries
                    // with the same name make SingleOrDefault throw; both end in the caller's
                    // catch.
                    XElement connString = connStringCollection.Elements("add").Where(add => add.Attribute("name").Value == keyName).SingleOrDefault();

                    if (connString != null)
                    {
                        connectionString = connString.Attributes("connectionString").Any() ? (string)connString.Attribute("connectionString") : null; //if string is null/empty, it doesnt exist in the web.config
                    }
                }

                //if we cant find the connectionstring from web config, it could be in appSettings in web config
                if (string.IsNullOrEmpty(connectionString))
                {
                    XElement appSettings = xWebConfig.Elements("appSettings").Any() ? xWebConfig.Element("appSettings") : null; //current web.config


                    // The external file is checked before inline entries, so a key in both places
                    // takes the external value.
                    connectionString = GetConnectionStringFromExternalAppSettingsFile(appSettings, keyName); //from any external file

                    //from web config

                    if (string.IsNullOrEmpty(connectionString) && (appSettings != null))
                    {
                        connectionString = GetConnectionStringFromAppSettingsElement(appSettings, keyName);
                    }



                    //from parent webconfig (machine.config not machine.config.comments)
                    if (string.IsNullOrEmpty(connectionString) && (appSettings != null))
                    {
                        //Get the path for machine.config

                        string configFile = RuntimeEnvironment.SystemConfigurationFile;
                        // Machine.config is only read when web.config has an appSettings element.
                        // The path is rewritten, for example from
                        // ...\Framework\...\CONFIG\machine.config to
                        // ...\Framework64\...\CONFIG\machine.config.
                        string configFile64Bit = configFile.Replace("Framework", "Framework64");
                        // The 64-bit file is used only when it exists and the project's
                        // WebApplication.UseIIS property converts to true.
                        if (File.Exists(configFile64Bit))
                        {
                            //Check for x64 bit
                            bool use64Bit = Convert.ToBoolean(project.Properties.Item("WebApplication.UseIIS").Value);

                            //if x64, change the config file
                            if (use64Bit)
                            {
                                configFile = configFile64Bit;
                            }
                        }

                        //Load process.machine.config
                        XElement machineConfig = XElement.Load(configFile, LoadOptions.SetBaseUri);
                        // Searched like web.config appSettings: external file first, then inline
                        // entries.
                        XElement parentAppSettings = machineConfig.Elements("appSettings").Any() ? machineConfig.Element("appSettings") : null; //parent web.config

                        connectionString = GetConnectionStringFromExternalAppSettingsFile(parentAppSettings, keyName);


                        if (string.IsNullOrEmpty(connectionString) && (parentAppSettings != null))
                        {
                            connectionString = GetConnectionStringFromAppSettingsElement(parentAppSettings, keyName);
                        }
                    }
                }
            }

            return connectionString;
        }

        /// <summary>
        /// Looks the key up among the add elements; empty when the key is absent, null when the
        /// entry has no value attribute. A duplicate key or an add without a key attribute throws.
        /// </summary>
        private string GetConnectionStringFromAppSettingsElement(XElement appSettings, string keyName)
        {
            string connectionString = string.Empty;

            //findout if its a valid appSettings key (edge case?)
            XElement appSetting = appSettings.Elements("add").Where(add => add.Attribute("key").Value == keyName).SingleOrDefault();

            //make sure we found teh connectionstring from the appSettings
            if (appSetting != null)
            {
                connectionString = appSetting.Attributes("value").Any() ? (string)appSetting.Attribute("value") : null; //if string is null/empty, it doesnt exist in the web.config
            }
            

            
            return connectionString;
        }

        private string GetConnectionStringFromExternalAppSettingsFile(XElement appSettings, string keyName)
        {
            string connectionString = string.Empty;

            // With no appSettings element or no file attribute, empty is returned and only inline
            // entries are searched by the caller.
            if ((appSettings != null) && (appSettings.Attributes("file").Any())) //null if appsettings doesnt exist, no file attribute if no external
            {
                // A relative path is taken from the folder of the config file that names it.
                string file = (string)appSettings.Attribute("file");
                // Example: for C:\site\web.config with file="app.config" this loads
                // C:\site\app.config; the BaseUri is only set because the callers loaded the
                // parent with SetBaseUri.
                XElement extAppSettings = XElement.Load(Path.Combine(Path.GetDirectoryName(new Uri(appSettings.BaseUri).LocalPath), file));

                if (extAppSettings != null)
                {
                    connectionString = GetConnectionStringFromAppSettingsElement(extAppSettings, keyName);
                }
            }

            return connectionString;
        }

        /// <summary>
        /// Unlike Sync and Add, this uses the connection string already stored on the entry rather
        /// than resolving it from web.config.
        /// </summary>
        private void Remove(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                string dbmlName = btn.CommandParameter.ToString();

                _selectedDbml = FindDbmlDataByName(dbmlName);

                if (_selectedDbml != null)
                {
                    // Requires a stored connection string and at least one table, view or
                    // function.
                    if ((_selectedDbml.DB != null) && (_selectedDbml.DB.Connection != null) && !string.IsNullOrEmpty(_selectedDbml.DB.Connection.ConnectionString) && ((_selectedDbml.DB.Tables.Count > 0) || (_selectedDbml.DB.Views.Count > 0) || (_selectedDbml.DB.Functions.Count > 0)))
                    {
                        UserControl ucRemove = new RemoveTables(_parent, _selectedDbml);
                        _parent.LoadUserControl(ucRemove);
                    }
                    else
                    {
                        //shouldnt get here since we should hide the button
                        System.Windows.MessageBox.Show("Cannot call Remove on dbml without connection string and at least one table - don't allow this button to be seen in these scenarios");
                    }
                    
                }
            }
            catch (Exception ex)
            {
                LogUtil.EventLogMessage(ex.Message, ex.InnerException, ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs when the dialog saves; it keeps the dbml in memory and web.config in step.
        /// </summary>
        protected void ConnectionStringDialog_ConnectionStringSaved(object sender, DataBase dbmlDatabase)
        {
            //Check for null
            if (_selectedDbml != null && dbmlDatabase != null)
            {
                // A null database from the dialog leaves the previous DB in place.
                _selectedDbml.DB = dbmlDatabase;
            }

            //Check in the web.config
            EnvDTE.Project project = SolutionUtil.GetWebProject(_parent.DTE);
            string projectFolder = FileUtil.GetFolderPath(AddInUtil.GetProjectFilePath(project));
            string webConfigPath = Path.Combine(projectFolder, "web.config");

            // Loaded without SetBaseUri because this path only edits connectionStrings and never
            // resolves external files.
            XElement xWebConfig = XElement.Load(webConfigPath);
            XElement connStringCollection = xWebConfig.Element("connectionStrings");
            XElement newConnection = null;

            if (connStringCollection != null)
            {
                //Get those elements out !
                newConnection = connStringCollection.Elements("add").Where(connectionString => connectionString.Attribute("name").Value == _selectedDbml.DB.Connection.SettingsPropertyName).SingleOrDefault();

                //New connection, add it !
                if (newConnection == null)
                {
                    // Written only when no entry has this name, so an existing entry keeps its old
                    // string; providerName is always System.Data.SqlClient, and when web.config
                    // has no connectionStrings element nothing is saved.
                    connStringCollection.Add(new XElement("add", new XAttribute("name", dbmlDatabase.Connection.SettingsPropertyName), new XAttribute("connectionString", dbmlDatabase.Connection.ConnectionString), new XAttribute("providerName", "System.Data.SqlClient")));
                    xWebConfig.Save(webConfigPath);
                }
            }
        }
    }
}
