/*
 * A WPF panel that picks database tables and stored procedures not yet in a LINQ to SQL DBML file
 * and generates code for them. The tab handlers fill each list lazily, and select-all checkboxes
 * drive the selections. btnGenerate_Click builds a fresh DbmlData from the selected SMO objects
 * and pulls in related tables from the existing DBML. It merges the result into the shared _dbml,
 * then uses that merged model to write the DBML file, partial model classes, common support
 * classes, project references, controllers and views. MappedTableIDs carries
 * procedure-to-result-class choices from the selector dialog into the procedure conversion, and
 * ReloadTabs refreshes the lists afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.Win32;
using System.Data.SqlClient;
using System.IO;
using System.Xml.Linq;
using EnvDTE;
using zenneNia.CodeGen.Models;
using zenneNia.CodeGen.Util;
using zenneNia.Util;
using Table = zenneNia.CodeGen.Models.Table;

namespace zenneNia.UI
{
    using FileUtil = zenneNia.CodeGen.Util.FileUtil;
    using LogUtil = zenneNia.CodeGen.Util.LogUtil;

    public partial class DBManager : UserControl, IChildUserControl
    {
        /// <summary>
        /// The DBML being extended. It supplies the name, connection, project and file path, and
        /// btnGenerate_Click merges new content into it before reading from and saving it.
        /// </summary>
        DbmlData _dbml = null;
        /// <summary>
        /// SMO tables absent from _dbml, refreshed by Display and LoadTables.
        /// </summary>
        private List<Microsoft.SqlServer.Management.Smo.Table> _tables = new List<Microsoft.SqlServer.Management.Smo.Table>();

        //holds onto the mapping between select table sps and result classes
        Dictionary<string, string> MappedTableIDs = new Dictionary<string, string>();

        /// <summary>
        /// Set only while SelectAll runs on the matching list, so its SelectionChanged handler can
        /// tell a select-all from a user click and leave the checkbox checked.
        /// </summary>
        private bool _settingSelectAllTables = false;
        private bool _settingSelectAllViews = false;
        private bool _settingSelectAllProcs = false;

        /// <summary>
        /// The parent gives access to the DTE automation object and swaps the displayed control.
        /// </summary>
        public DBManager(IUserControlParent parent, DbmlData dbml)
        {
            InitializeComponent();

            _parent = parent;

            _dbml = dbml;

            TitleBar.Text = "Add to " + _dbml.Name;
        }

        #region IChildUserControl Members

        /// <summary>
        /// Resets the generation options to model-only and loads the candidate tables. The views
        /// and procedure lists load when their tabs get focus.
        /// </summary>
        public void Display()
        {
            chkGenerateModel.IsChecked = true;
            chkGenerateController.IsChecked = false;
            chkGenerateViews.IsChecked = false;

            // The list is recomputed on every display, so tables added by an earlier generation no
            // longer appear.
            _tables = SmoUtil.GetAllTablesNotInDbml(_dbml);
            Tables.ItemsSource = _tables;

            // Index -1 starts the list with nothing selected, so nothing is generated until the
            // user picks.
            Tables.SelectedIndex = -1;
        }

        #endregion

        #region UI Events

        private IUserControlParent _parent;
        /// <summary>
        /// The DBML list is rebuilt from the solution on each return, so the list control sees any
        /// DBML files added since it was last shown.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            List<DbmlData> dbmls = AddInUtil.GetAllDBMLsInSolution(_parent.DTE);

            UserControl uc = new DatabaseList(_parent, dbmls);
            _parent.LoadUserControl(uc);
        }

        #region Tabs

        /// <summary>
        /// Loading is lazy: the list is filled only when it is empty. The Clear methods empty it so
        /// the next focus reloads it.
        /// </summary>
        private void tabTables_GotFocus(object sender, RoutedEventArgs e)
        {
            ToggleSelectAllVisibility(DbManagerTabs.Tables);

            if (Tables.Items.Count <= 0)
            {
                LoadTables();
            }
        }

        /// <summary>
        /// Re-queries the database for tables not in _dbml and binds them as a new
        /// ObservableCollection, dropping any previous selection.
        /// </summary>
        private void LoadTables()
        {
            _tables = SmoUtil.GetAllTablesNotInDbml(_dbml);
            ObservableCollection<Microsoft.SqlServer.Management.Smo.Table> tables = new ObservableCollection<Microsoft.SqlServer.Management.Smo.Table>(_tables);

            Tables.SelectedIndex = -1;
            Tables.ItemsSource = tables;
        }

        /// <summary>
        /// ItemsSource must be set to null before Items.Clear, because WPF throws when Items is
        /// modified while an ItemsSource is bound. An empty list makes the next tab focus reload
        /// it.
        /// </summary>
        private void ClearTables()
        {
            Tables.SelectedIndex = -1;
            Tables.ItemsSource = null;
            Tables.Items.Clear();
        }

        private void tabViews_GotFocus(object sender, RoutedEventArgs e)
        {
            ToggleSelectAllVisibility(DbManagerTabs.Views);

            if (Views.Items.Count <= 0)
            {
                LoadViews();
            }
        }

        /// <summary>
        /// Builds a list of an anonymous type with a Name property. The template instance gives the
        /// compiler the element type for ToList, and RemoveAt(0) drops it so only the added entries
        /// remain.
        /// </summary>
        private void LoadViews()
        {
            var template = new { Name = "" };
            var views = new[] { template }.ToList();
            views.RemoveAt(0);
            views.Add(new { Name = "View" });
            views.Add(new { Name = "View2" });
            views.Add(new { Name = "View3" });

            Views.SelectedIndex = -1;
            Views.ItemsSource = views;
        }

        private void ClearViews()
        {
            Views.SelectedIndex = -1;
            Views.ItemsSource = null;
            Views.Items.Clear();
        }

        private void tabStoredProcs_GotFocus(object sender, RoutedEventArgs e)
        {
            ToggleSelectAllVisibility(DbManagerTabs.Procs);

            if (StoredProcs.Items.Count <= 0)
            {
                LoadStoredProcs();
            }
        }

        /// <summary>
        /// Binds the stored procedures not in _dbml, then hides the busy animation once the list is
        /// in place.
        /// </summary>
        private void LoadStoredProcs()
        {
            ObservableCollection<StoredProcedure> procs = new ObservableCollection<StoredProcedure>(SmoUtil.GetAllStoredProceduresNotInDbml(_dbml));

            StoredProcs.SelectedIndex = -1;
            StoredProcs.ItemsSource = procs;

            busyAnimation.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Same order as ClearTables: unbind first, then clear, so the next focus on the tab
        /// reloads the list.
        /// </summary>
        private void ClearStoredProcs()
        {
            StoredProcs.SelectedIndex = -1;
            StoredProcs.ItemsSource = null;
            StoredProcs.Items.Clear();
        }

        /// <summary>
        /// The clicked button's CommandParameter is the procedure name used as the MappedTableIDs
        /// key. Any mapped class is passed to the selector as the current choice, and an empty
        /// string is passed when none exists.
        /// </summary>
        private void MapProcToClass(object sender, RoutedEventArgs e)
        {
            Button btn = e.OriginalSource as Button;

            string resultClass = string.Empty;
            if (MappedTableIDs.ContainsKey(btn.CommandParameter.ToString()))
            {
                resultClass = MappedTableIDs[btn.CommandParameter.ToString()];
            }

            ResultClassSelector.DbmlData = _dbml;
            ResultClassSelector.LoadData(btn.CommandParameter.ToString(), resultClass);
            // The selector reports the chosen class through ResultClassSaved, which records it in
            // MappedTableIDs.
            ResultClassSelector.ResultClassSaved += new ResultClassSelector.ResultClassSavedHandler(ResultClassSelector_ResultClassSaved);
            ResultClassSelector.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Keeps one entry per procedure, with the last choice winning. Dictionary.Add throws on a
        /// duplicate key, hence the remove first. For example, mapping proc GetOrders to Order and
        /// then to OrderSummary leaves only GetOrders -&gt; OrderSummary.
        /// </summary>
        protected void ResultClassSelector_ResultClassSaved(object sender, string resultClass, string procedureName)
        {
            if (MappedTableIDs.ContainsKey(procedureName))
            {
                MappedTableIDs.Remove(procedureName);
            }

            MappedTableIDs.Add(procedureName, resultClass);
        }

        #endregion

        /// <summary>
        /// The order of steps matters. The new model is built and paired, then merged into _dbml,
        /// and every later step looks tables up in the merged _dbml. Any exception stops the
        /// remaining steps and is only logged, but work already written to disk or the solution
        /// stays.
        /// </summary>
        private void btnGenerate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Converts selected SMO elements to a DbmlData model
                DbmlData dbml = new DbmlData();
                // The new model copies the existing database identity and connection, so the merge
                // treats it as the same database.
                dbml.Name = _dbml.Name;
                dbml.DB = new DataBase();
                dbml.DB.Name = _dbml.DB.Name;
                dbml.DB.Class = _dbml.DB.Class;
                dbml.DB.XmlNamespace = _dbml.DB.XmlNamespace;
                dbml.DB.Connection = _dbml.DB.Connection;
                dbml.DB.Tables = new List<Table>();
                // Only selected tables are converted. Each conversion yields a DBML Table whose
                // relationships are paired within this set.
                foreach (Microsoft.SqlServer.Management.Smo.Table t in Tables.SelectedItems)
                {
                    Table dbmlTable = SmoUtil.GetDbmlTableFromSmoTable(t);
                    dbml.DB.Tables.Add(dbmlTable);
                }

                //loop through each of the tables until no new relationships are found
                DbmlUtil.PairTableRelationships(dbml.DB.Tables);

                //Get related tables from existing DBML (that go beyond the tables requested)
                List<Table> relatedTables = GetRelatedDbmlTables(_dbml, dbml);
                // Existing tables reached by unpaired relationships are added. Pairing runs again
                // so relationships between the new tables and these related ones are matched too.
                dbml.DB.Tables.AddRange(relatedTables);
                DbmlUtil.PairTableRelationships(dbml.DB.Tables);

                //Determine property associations
                DbmlUtil.PopulateAssociations(dbml.DB.Tables);

                //handle populating stored procs
                using (SqlConnection conn = new SqlConnection(_dbml.DB.Connection.ConnectionString))
                {
                    // One open connection is shared by every selected procedure's conversion.
                    // MappedTableIDs tells the conversion which result class each mapped procedure
                    // returns.
                    conn.Open();
                    foreach (StoredProcedure proc in StoredProcs.SelectedItems)
                    {
                        Function dbmlFunc = SmoUtil.GetDbmlFunctionFromSmoStoredProcedure(proc, conn, MappedTableIDs);
                        dbml.DB.Functions.Add(dbmlFunc);
                    }
                }

                // After this call _dbml holds the merged content. The lookups by schema-qualified
                // name below depend on it.
                DbmlUtil.MergeNewDbmlWithOld(dbml, _dbml);

                #region SetupPaths

                Project dataModelProject = SolutionUtil.GetProjectByName(_parent.DTE.Solution.Projects, _dbml.ProjectName);
                // With no web project in the solution, controllers, views and web references all
                // go to the data model project.
                Project webProject = SolutionUtil.GetWebProject(_parent.DTE) ?? dataModelProject;

                //Project relative paths and namespaces
                string projectModelFolder = AddInUtil.GetRelativeFolderPath(dataModelProject, _dbml.FilePath);//eg: Model
                string projectControllerFolderName = "Controllers";
                string projectViewsFolderName = "Views";
                // Namespace derived from where the DBML file sits within the data model project.
                string projectModelNamespace = AddInUtil.GetNamespaceFromFilePath(dataModelProject, _dbml.FilePath);
                // For a web project named Shop these give "Shop.Controllers" and "Shop.Views". A
                // data model project named ShopData gives the common namespace
                // "ShopData.zenneNiaCommon".
                string projectControllersNamespace = webProject.Name + "." + projectControllerFolderName;
                string projectViewsNamespace = webProject.Name + "." + projectViewsFolderName;

                //Common Code paths and namespaces
                string commonFolder = "zenneNiaCommon";
                string commonNamespace = dataModelProject.Name + "." + commonFolder;

                // The web project file is checked out up front, because references and generated
                // files are added to it later.
                AddInUtil.CheckFileOutOfSourceControl(_parent.DTE, webProject.FileName);

                #endregion

                // Model generation: save the merged DBML, run its code generator, add partial
                // classes and common classes, then add references.
                if (chkGenerateModel.IsChecked.Value)
                {
                    //save the merged DBML file
                    //do this first to ensure materialized dbml in proper format
                    XElement xml = _dbml.SerializeToXml();

                    //files will be saved in the next step.. so make sure the solution will allow it
                    //causes a "passive edit" which can be cancelled when the file is saved
                    AddInUtil.CheckFileOutOfSourceControl(_parent.DTE, dataModelProject.FileName);
                    // Both the project file and the DBML are checked out before the save below,
                    // because that save and the custom tool change them.
                    AddInUtil.CheckFileOutOfSourceControl(_parent.DTE, _dbml.FilePath);
                    // The merged DBML overwrites the existing file at the same path.
                    xml.Save(_dbml.FilePath);

                    //must run custom tool manually because, for some reason, not fired by save event!
                    _parent.RunCustomToolOnFile(_dbml.FilePath);

                    //Various paths we'll use now that the dbml has the correct item name and namespace values
                    string commonDestinationFolder = FileUtil.GetFolderPath(AddInUtil.GetProjectFilePath(dataModelProject));
                    // Per-table partial classes go beside the DBML file, while common classes go
                    // under the project root folder.
                    string destinationFolder = FileUtil.GetFolderPath(_dbml.FilePath);

                    // The add-in's own assembly is handed to every template call below.
                    Assembly assembly = this.GetType().Module.Assembly;

                    //Add partial db object files to model project
                    foreach (Microsoft.SqlServer.Management.Smo.Table t in Tables.SelectedItems)
                    {
                        // Names are matched in schema-qualified form, the same form used when the
                        // tables were converted above.
                        Table dbmlTable = _dbml.DB.Tables.Find(delegate(Table temp) { return temp.Name == DbmlUtil.BuildDbmlTableName(t.Schema, t.Name); });
                        //class partial
                        AddInUtil.AddClassFromSimpleTemplate(
                                                dbmlTable.Type.Name,
                                                "PartialClass.cst",
                                                new Dictionary<string, string>() { { "$Namespace$", projectModelNamespace }, { "$ClassName$", dbmlTable.Type.Name }, { "$CommonNamespace$", commonNamespace } },
                                                dataModelProject,
                                                projectModelFolder,
                                                destinationFolder,
                                                assembly);

                        //query class partial
                        AddInUtil.AddClassFromSimpleTemplate(
                                                dbmlTable.Type.Name + "Query",
                                                "PartialQueryClass.cst",
                                                new Dictionary<string, string>() { { "$Namespace$", projectModelNamespace }, { "$ClassName$", dbmlTable.Type.Name + "Query" }, { "$CommonNamespace$", commonNamespace } },
                                                dataModelProject,
                                                projectModelFolder,
                                                destinationFolder,
                                                assembly);
                    }

                    //common classes shared by all generated models
                    string[] commonClassNames = new string[] {
                        "EntityStateEnum",
                        "IEntity",
                        "IModelFactory",
                        "ModelFactory",
                        "LinqEntityBase",
                        "ManyToManyList",
                        "ZenneNiaDataContext",
                        "ZenneNiaProcedures",
                        "ZenneNiaModelBinder",
                        "IAuditable",
                        "IZenneNiaController",
                        "IZenneNiaValidationAttribute",
                        "RunWhenEnum",
                        "ValidationAttributes",
                        "ZenneNiaHtmlHelpers",
                        "SerializationUtil",
                        "DebugTextWriter",
                        "LinqEntityBaseExtensions",
                        "GenericSorter",
                        "IPagedList",
                        "BasePagedList",
                        "PagedList",
                        "PagedListExtensions",
                        "StaticPagedList"
                    };

                    // Each common class uses a template named after it, for example IEntity.cst
                    // for IEntity. All of them go into the zenneNiaCommon folder with the common
                    // namespace.
                    foreach (string commonClassName in commonClassNames)
                    {
                        Dictionary<string, string> replacements = new Dictionary<string, string>() { { "$Namespace$", commonNamespace } };
                        // These two templates also refer to model types, so they also get the
                        // model namespace.
                        if (commonClassName == "ZenneNiaModelBinder" || commonClassName == "SerializationUtil")
                        {
                            replacements.Add("$ModelNamespace$", projectModelNamespace);
                        }

                        AddInUtil.AddClassFromSimpleTemplate(commonClassName,
                                    commonClassName + ".cst",
                                    replacements,
                                    dataModelProject,
                                    commonFolder,
                                    commonDestinationFolder,
                                    assembly);
                    }

                    #region Add Installation Directory & Web Project References
                    //add common assembly references for all web projects
                    string installationFolderPath = (Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\zenneNia", "InstallationPath", /*default value*/ string.Empty)).ToString();

                    // The registry value is required. Throwing here lands in the outer catch, so
                    // references, the global.asax change, controllers and views are skipped, but
                    // the DBML and classes already added stay.
                    if (string.IsNullOrEmpty(installationFolderPath))
                    {
                        throw new Exception("InstallationPath not found or is null in registry: HKEY_LOCAL_MACHINE\\Software\\zenneNia\\InstallationPath");
                    }

                    // The assemblies referenced by path are looked up in the Shared subfolder of
                    // the installation path.
                    installationFolderPath = Path.Combine(installationFolderPath, "Shared");

                    // The data model project gets framework references by name, plus two
                    // annotation assemblies from the installation folder.
                    List<string> dataModelAssemblyReferences = new List<string>() { "System.Configuration", "System.Web.Mvc", "System.Web.Routing", "System.Runtime.Serialization" };
                    AddInUtil.AddAssemblyReferences(dataModelProject, dataModelAssemblyReferences);
                    AddInUtil.AddAssemblyReferenceFromSpecificPath(dataModelProject, "System.ComponentModel.DataAnnotations", installationFolderPath);
                    AddInUtil.AddAssemblyReferenceFromSpecificPath(dataModelProject, "Microsoft.Web.Mvc.DataAnnotations", installationFolderPath);
                    AddInUtil.AddAssemblyReferenceFromSpecificPath(webProject, "Microsoft.Web.Mvc", installationFolderPath);

                    // The web project gets LINQ to SQL, a reference to the data model project and
                    // the MVC assembly from the installation folder.
                    List<string> webProjectAssemblyReferences = new List<string>() { "System.Data.Linq" };
                    AddInUtil.AddAssemblyReferences(webProject, webProjectAssemblyReferences);
                    AddInUtil.AddProjectReference(webProject, dataModelProject);

                    // Runs on every model generation. The method itself skips files that already
                    // register the binder.
                    AddModelBinderCodeToGlobalAsax(webProject, commonNamespace);

                    // When no web project exists, webProject is the data model project, which
                    // already received this reference above.
                    if (dataModelProject != webProject)
                    {
                        AddInUtil.AddAssemblyReferenceFromSpecificPath(webProject, "Microsoft.Web.Mvc.DataAnnotations", installationFolderPath);
                    }
                    #endregion
                }

                // Computed outside the model block because controllers and views need it even when
                // model generation is off.
                string webProjectFolder = FileUtil.GetFolderPath(AddInUtil.GetProjectFilePath(webProject));
                // One controller file per selected table, written to the Controllers folder and
                // added to the web project. Table Customer gives CustomerController.cs in
                // namespace <web>.Controllers.
                if (chkGenerateController.IsChecked.Value)
                {
                    string destinationFolder = Path.Combine(webProjectFolder, projectControllerFolderName);

                    foreach (Microsoft.SqlServer.Management.Smo.Table t in Tables.SelectedItems)
                    {
                        Table dbmlTable = _dbml.DB.Tables.Find(delegate(Table temp) { return temp.Name == DbmlUtil.BuildDbmlTableName(t.Schema, t.Name); });

                        TemplatedFile controllerFile = new TemplatedFile(zenneNia.CodeGen.Models.zenneNia.FileTypeEnum.Controller, destinationFolder, projectControllerFolderName, webProject.Name);
                        controllerFile.FileName = dbmlTable.Type.Name + "Controller.cs";
                        // The controller is built from the merged DBML table and the data context
                        // class name, so its model references match the classes generated above.
                        zenneNia.CodeGen.Models.zenneNia.Controller controller = new zenneNia.CodeGen.Models.zenneNia.Controller(dbmlTable, _dbml.DB.Class, projectControllersNamespace, projectModelNamespace, commonNamespace);
                        controllerFile.CodeBlocks.Add(controller);
                        controllerFile.GenerateFile();
                        SolutionUtil.AddTemplatedFile(_parent.DTE, controllerFile);
                    }
                }

                // Per selected table, four page views and one form partial are generated into
                // Views/<type name>, with namespace <web>.Views.<type name>.
                if (chkGenerateViews.IsChecked.Value)
                {
                    foreach (Microsoft.SqlServer.Management.Smo.Table t in Tables.SelectedItems)
                    {
                        Table dbmlTable = _dbml.DB.Tables.Find(delegate(Table temp) { return temp.Name == DbmlUtil.BuildDbmlTableName(t.Schema, t.Name); });

                        // For type Customer on Windows this gives Views\Customer relative to the
                        // project, and destinationFolder adds the web project folder in front.
                        string viewFolder = projectViewsFolderName + Path.DirectorySeparatorChar + dbmlTable.Type.Name;
                        string destinationFolder = Path.Combine(webProjectFolder, viewFolder);
                        string viewsNamespace  = projectViewsNamespace + "." + dbmlTable.Type.Name;

                        GeneratePageView("Index", "Index", dbmlTable.Type.Name + " List", webProject, projectModelNamespace, commonNamespace, viewsNamespace, viewFolder, destinationFolder, dbmlTable);
                        GeneratePageView("Show", "Show", dbmlTable.Type.Name + " Detail", webProject, projectModelNamespace, commonNamespace, viewsNamespace, viewFolder, destinationFolder, dbmlTable);
                        GeneratePageView("New", "New", "Create a new " + dbmlTable.Type.Name, webProject, projectModelNamespace, commonNamespace, viewsNamespace, viewFolder, destinationFolder, dbmlTable);
                        GeneratePageView("Edit", "Edit", "Edit an existing " + dbmlTable.Type.Name, webProject, projectModelNamespace, commonNamespace, viewsNamespace, viewFolder, destinationFolder, dbmlTable);

                        // The partial name is "_" plus the camel-case form of the type name plus
                        // "Form", and it uses the _form template. It gets an empty page title.
                        GeneratePartialView("_" + StringUtil.GetCamelCaseName(dbmlTable.Type.Name) + "Form", "_form", string.Empty, webProject, projectModelNamespace, commonNamespace, viewsNamespace, viewFolder, destinationFolder, dbmlTable);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the message, inner exception and stack trace, and swallows the exception,
                // so ReloadTabs below still runs.
                LogUtil.EventLogMessage(ex.Message, ex.InnerException, ex.StackTrace);
            }

            // Tables and procedures just added to _dbml no longer qualify as "not in DBML", so
            // reloading removes them from the lists.
            ReloadTabs();
        }

        /// <summary>
        /// Registers the generated model binder as the default binder in the web project's global.asax.cs
        /// </summary>
        /// <param name="webProject"></param>
        /// <param name="commonNamespace"></param>
        private void AddModelBinderCodeToGlobalAsax(Project webProject, string commonNamespace)
        {
            // Assumes global.asax.cs is in the web project root folder. File.ReadAllText throws if
            // it is missing, and the outer catch of btnGenerate_Click then handles it.
            string webProjectFolder = FileUtil.GetFolderPath(AddInUtil.GetProjectFilePath(webProject));
            string globalAsaxPath = Path.Combine(webProjectFolder, "global.asax.cs");
            // CRLF plus three tabs places the statement on its own line at method-body
            // indentation.
            string binderCode = "\r\n\t\t\tModelBinders.Binders.DefaultBinder = new " + commonNamespace + ".ZenneNiaModelBinder();";
            string globalAsaxText = File.ReadAllText(globalAsaxPath);

            // Checking for the constructor call makes the edit idempotent, so repeated generations
            // do not add the line again.
            if (!globalAsaxText.Contains("ZenneNiaModelBinder()"))
            {
                string applicationStart = "protected void Application_Start()";
                int insertIndex = globalAsaxText.IndexOf(applicationStart);
                // Without an Application_Start method the file is left unchanged and nothing is
                // reported.
                if (insertIndex == -1)
                {
                    return;
                }

                // Moves past the opening brace, on the same line or the next, so the statement
                // becomes the first one in the method body.
                insertIndex = globalAsaxText.IndexOf("{", insertIndex) + 1;
                // Inserted right after the brace, so the binder is registered before the rest of
                // Application_Start runs.
                globalAsaxText = globalAsaxText.Insert(insertIndex, binderCode);
                // Checked out only when a change will actually be written.
                AddInUtil.CheckFileOutOfSourceControl(_parent.DTE, globalAsaxPath);
                File.WriteAllText(globalAsaxPath, globalAsaxText);
            }
        }

        /// <summary>
        /// Reloads the list on the visible tab and clears the other two. The cleared ones reload
        /// lazily through their GotFocus handlers when next shown.
        /// </summary>
        private void ReloadTabs()
        {
            if (tabTables.IsSelected)
            {
                //Reload tables
                LoadTables();
                ClearViews();
                ClearStoredProcs();
            }
            else if (tabViews.IsSelected)
            {
                //Reload views
                LoadViews();
                ClearTables();
                ClearStoredProcs();
            }
            else if (tabStoredProcs.IsSelected)
            {
                //Reload procs
                LoadStoredProcs();
                ClearTables();
                ClearViews();
            }
        }

        /// <summary>
        /// Generates a top-level view taking a partial view into account
        /// </summary>
        /// <param name="viewName"></param>
        /// <param name="templateName"></param>
        /// <param name="pageTitle"></param>
        /// <param name="webProject"></param>
        /// <param name="modelNamespace"></param>
        /// <param name="commonNamespace"></param>
        /// <param name="viewNamespace"></param>
        /// <param name="viewFolder"></param>
        /// <param name="fullDestinationFolder"></param>
        /// <param name="dbmlTable"></param>
        private void GeneratePageView(string viewName, string templateName, string pageTitle, Project webProject, string modelNamespace, string commonNamespace, string viewNamespace, string viewFolder, string fullDestinationFolder, Table dbmlTable)
        {
            // Page views get the .aspx extension.
            GenerateView(viewName, templateName, pageTitle, webProject, modelNamespace, commonNamespace, viewNamespace, viewFolder, fullDestinationFolder, dbmlTable, ViewEnum.Page);
        }

        /// <summary>
        /// Generates a partial view taking a partial view into account
        /// </summary>
        /// <param name="viewName"></param>
        /// <param name="templateName"></param>
        /// <param name="pageTitle"></param>
        /// <param name="webProject"></param>
        /// <param name="modelNamespace"></param>
        /// <param name="commonNamespace"></param>
        /// <param name="viewNamespace"></param>
        /// <param name="viewFolder"></param>
        /// <param name="fullDestinationFolder"></param>
        /// <param name="dbmlTable"></param>
        private void GeneratePartialView(string viewName, string templateName, string pageTitle, Project webProject, string modelNamespace, string commonNamespace, string viewNamespace, string viewFolder, string fullDestinationFolder, Table dbmlTable)
        {
            // Partial views get the .ascx extension.
            GenerateView(viewName, templateName, pageTitle, webProject, modelNamespace, commonNamespace, viewNamespace, viewFolder, fullDestinationFolder, dbmlTable, ViewEnum.Partial);
        }

        /// <summary>
        /// Encapsulates the generation of a view for a top-level page and a partial view
        /// </summary>
        /// <param name="viewName"></param>
        /// <param name="templateName"></param>
        /// <param name="pageTitle"></param>
        /// <param name="webProject"></param>
        /// <param name="modelNamespace"></param>
        /// <param name="commonNamespace"></param>
        /// <param name="viewNamespace"></param>
        /// <param name="viewFolder"></param>
        /// <param name="fullDestinationFolder"></param>
        /// <param name="dbmlTable"></param>
        /// <param name="viewType"></param>
        private void GenerateView(string viewName, string templateName, string pageTitle, Project webProject, string modelNamespace, string commonNamespace, string viewNamespace, string viewFolder, string fullDestinationFolder, Table dbmlTable, ViewEnum viewType)
        {
            // The file targets the full disk folder and the project-relative folder, inside the
            // web project.
            zenneNia.CodeGen.T4.T4TemplatedFile view = new zenneNia.CodeGen.T4.T4TemplatedFile(zenneNia.CodeGen.Models.zenneNia.FileTypeEnum.View, fullDestinationFolder, viewFolder, webProject.Name);
            // ViewEnum.Page selects .aspx, and any other value selects .ascx.
            string viewExtension = viewType == ViewEnum.Page ? ".aspx" : ".ascx";
            view.FileName = viewName + viewExtension;
            zenneNia.CodeGen.Models.zenneNia.View v = new zenneNia.CodeGen.Models.zenneNia.View(viewName, templateName, pageTitle, dbmlTable, _dbml.DB.Class, viewNamespace, modelNamespace, commonNamespace);
            view.CodeBlocks.Add(v);
            view.GenerateFile();
            // The file is generated first and then added to the solution through the DTE.
            SolutionUtil.AddTemplatedFile(_parent.DTE, view);
        }

        /// <summary>
        /// Walks every unpaired relationship of the new tables and looks for the other side among
        /// tables already in the existing DBML. For each match it adds the mirrored relationship to
        /// that existing table, so both ends are described. Each matched table is synced once
        /// against the live database and returned, so the caller can add and pair it.
        /// </summary>
        protected List<Table> GetRelatedDbmlTables(DbmlData existingDbml, DbmlData newDbml)
        {
            List<Table>  related = new List<Table>();
            
            using (SqlConnection conn = new SqlConnection(existingDbml.DB.Connection.ConnectionString))
            {
                // SMO works over the same connection string as the DBML, so the sync reads the
                // schema of the database the DBML points to.
                Microsoft.SqlServer.Management.Smo.Server server = new Microsoft.SqlServer.Management.Smo.Server(new Microsoft.SqlServer.Management.Common.ServerConnection(conn));
                Database db = SmoUtil.GetSmoDatabase(server, existingDbml.DB.Name);

                foreach (Table t in newDbml.DB.Tables)
                {
                    foreach (TableRelationship r in t.TableRelationships)
                    {
                        // Relationships already paired have both ends among the new tables and
                        // need nothing from the existing DBML.
                        if (!r.Paired)
                        {
                            Table tableInExistingDbml = null;
                            TableRelationship newR = null;
                            // When the new table holds the foreign key, the existing table is the
                            // referenced side, so it gets the referenced half built from this
                            // referencing relationship.
                            if (r.IsReferencingTable)//if t references r
                            {
                                string fullTableName = DbmlUtil.BuildDbmlTableName(r.ReferencedTableSchema, r.ReferencedTable);
                                // SingleOrDefault needs table names to be unique in the DBML,
                                // because a duplicate name throws. No match leaves the
                                // relationship unpaired and nothing is added.
                                tableInExistingDbml = existingDbml.DB.Tables.SingleOrDefault(delegate(Table temp) { return temp.Name == fullTableName; });
                                if (tableInExistingDbml != null)
                                {
                                    newR = new TableRelationship();
                                    //Establish pair relationship
                                    DbmlUtil.SetReferencedRelationshipFromReferencingRelationship(newR, r, tableInExistingDbml.Type.Name);
                                    tableInExistingDbml.TableRelationships.Add(newR);
                                }
                            }
                            else
                            {
                                // When the new table is the one referenced, the existing table
                                // holds the foreign key and gets the referencing half.
                                string fullTableName = DbmlUtil.BuildDbmlTableName(r.ReferencingTableSchema, r.ReferencingTable);
                                tableInExistingDbml = existingDbml.DB.Tables.SingleOrDefault(delegate(Table temp) { return temp.Name == fullTableName; });
                                if (tableInExistingDbml != null)
                                {
                                    newR = new TableRelationship();
                                    //Establish pair relationship
                                    DbmlUtil.SetReferencingRelationshipFromReferencedRelationship(newR, r, tableInExistingDbml.Type.Name);
                                    tableInExistingDbml.TableRelationships.Add(newR);
                                }
                            }

                            //determine if the table has already been retrieved from the Database and added to the related collection
                            if (tableInExistingDbml != null)
                            {
                                //get already added table from the related collection
                                Table relatedTable = related.Find(delegate(Table temp) { return temp.Name == tableInExistingDbml.Name; });
                                // A table reached through several relationships is synced and added to
                                // the result only on its first match. Later matches still get their
                                // mirror relationship above.
                                if (relatedTable == null)
                                {
                                    //just add the table correctly as it doesn't exist yet
                                    tableInExistingDbml = SmoUtil.SyncDbmlTableWithDatabase(db, tableInExistingDbml);
                                    // The table returned by the sync replaces the one found, and
                                    // it is the one added. Later name matches compare against this
                                    // synced table.
                                    related.Add(tableInExistingDbml);
                                }
                            }
                        }
                    }
                }
            }

            return related;
        }

        /// <summary>
        /// Unchecking clears the whole selection. Checking selects everything with the guard flag
        /// set, so the resulting SelectionChanged events do not uncheck the box.
        /// </summary>
        void chkSelectAllTables_Click(object sender, RoutedEventArgs e)
        {
            if (!chkSelectAllTables.IsChecked.Value)
            {
                Tables.UnselectAll();
                return;
            }
            _settingSelectAllTables = true;
            Tables.SelectAll();
            _settingSelectAllTables = false;
        }

        /// <summary>
        /// Any selection change not caused by select-all means the user picked items by hand, so
        /// the select-all box is unchecked to stay accurate.
        /// </summary>
        void Tables_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (!_settingSelectAllTables)
            {
                if (chkSelectAllTables.IsChecked.Value)
                {
                    chkSelectAllTables.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Same pattern as the tables checkbox, applied to the views list and its own guard flag.
        /// </summary>
        void chkSelectAllViews_Click(object sender, RoutedEventArgs e)
        {
            if (!chkSelectAllViews.IsChecked.Value)
            {
                Views.UnselectAll();
                return;
            }
            _settingSelectAllViews = true;
            Views.SelectAll();
            _settingSelectAllViews = false;
        }

        void Views_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (!_settingSelectAllViews)
            {
                if (chkSelectAllViews.IsChecked.Value)
                {
                    chkSelectAllViews.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Same pattern for stored procedures, using _settingSelectAllProcs as the guard.
        /// </summary>
        void chkSelectAllProcs_Click(object sender, RoutedEventArgs e)
        {
            if (!chkSelectAllProcs.IsChecked.Value)
            {
                StoredProcs.UnselectAll();
                return;
            }
            _settingSelectAllProcs = true;
            StoredProcs.SelectAll();
            _settingSelectAllProcs = false;
        }

        void Procs_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (!_settingSelectAllProcs)
            {
                if (chkSelectAllProcs.IsChecked.Value)
                {
                    chkSelectAllProcs.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Only the active tab's select-all checkbox is visible. Hidden keeps the layout space of
        /// the other two, and an unlisted tab value changes nothing.
        /// </summary>
        private void ToggleSelectAllVisibility(DbManagerTabs selectedTab)
        {
            switch (selectedTab)
            {
                case DbManagerTabs.Tables:
                    chkSelectAllTables.Visibility = Visibility.Visible;
                    chkSelectAllViews.Visibility = Visibility.Hidden;
                    chkSelectAllProcs.Visibility = Visibility.Hidden;
                    break;
                case DbManagerTabs.Views:
                    chkSelectAllTables.Visibility = Visibility.Hidden;
                    chkSelectAllViews.Visibility = Visibility.Visible;
                    chkSelectAllProcs.Visibility = Visibility.Hidden;
                    break;
                case DbManagerTabs.Procs:
                    chkSelectAllTables.Visibility = Visibility.Hidden;
                    chkSelectAllViews.Visibility = Visibility.Hidden;
                    chkSelectAllProcs.Visibility = Visibility.Visible;
                    break;
            }
        }
        #endregion
    }
}
