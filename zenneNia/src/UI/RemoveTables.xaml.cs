/*
 * Lets the user pick tables, views and stored procedures of one loaded DBML and remove them. It
 * lives inside an IUserControlParent that supplies the host and reruns the code generator. Each
 * tab fills its list lazily when it gets focus with an empty list; after a removal the in-memory
 * model is edited, associations sharing a name with a removed table's are dropped from the
 * remaining tables, the file is checked out, rewritten from the model and regenerated, and then
 * the current tab is rebuilt while the others are cleared to reload later. Per-tab flags keep each
 * select-all checkbox in step with its list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using zenneNia.CodeGen.Models;
using zenneNia.CodeGen.Util;
using zenneNia.Util;

namespace zenneNia.UI
{
    using LogUtil = zenneNia.CodeGen.Util.LogUtil;

    public partial class RemoveTables : UserControl, IChildUserControl
    {
        private DbmlData _dbml;
        private IUserControlParent _parent;
        /// <summary>
        /// True only while SelectAll runs, so the SelectionChanged events it raises don't uncheck
        /// the select-all box; the two flags below do the same for views and procedures.
        /// </summary>
        private bool _settingSelectAllTables = false;
        private bool _settingSelectAllViews = false;
        private bool _settingSelectAllProcs = false;

        public RemoveTables(IUserControlParent parent, DbmlData dbml)
        {
            InitializeComponent();
            _parent = parent;
            _dbml = dbml;
            TitleBar.Text = "Remove from " + _dbml.Name;
        }

        #region IChildUserControl Members

        /// <summary>
        /// Binds the model's list itself rather than a copy, so the tables list is non-empty and
        /// the tab's focus handler won't reload it.
        /// </summary>
        public void Display()
        {
            List<Table> dbmlTables = _dbml.DB.Tables;
            Tables.ItemsSource = dbmlTables;
            Tables.SelectedIndex = -1;
        }

        #endregion

        /// <summary>
        /// Rescans the whole solution for DBML files and shows the database list again through the
        /// parent.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            List<DbmlData> allDBMLs = AddInUtil.GetAllDBMLsInSolution(_parent.DTE);
            UserControl userControl = new DatabaseList(_parent, allDBMLs);
            _parent.LoadUserControl(userControl);
        }

        #region Tables

        private void tabTables_GotFocus(object sender, RoutedEventArgs e)
        {
            ToggleSelectAllVisibility(RemoveTablesTabs.Tables);

            // Loads only when empty, so a list cleared by ReloadTabs refills on the next focus
            // while a filled list keeps its selection.
            if (Tables.Items.Count <= 0)
            { LoadTables(); }
        }

        private void LoadTables()
        {
            // A copy of the references: removing from the model later leaves this collection
            // unchanged, which is why ReloadTabs builds a new one.
            ObservableCollection<Table> dbmlTables = new ObservableCollection<Table>(_dbml.DB.Tables);
            Tables.SelectedIndex = -1;
            Tables.ItemsSource = dbmlTables;
        }

        private void ClearTables()
        {
            Tables.SelectedIndex = -1;
            // ItemsSource must be detached before Items.Clear, since WPF refuses to clear Items
            // while a source is bound.
            Tables.ItemsSource = null;
            Tables.Items.Clear();
        }
        #endregion

        #region Views

        private void tabViews_GotFocus(object sender, RoutedEventArgs e)
        {
            ToggleSelectAllVisibility(RemoveTablesTabs.Views);

            if (Views.Items.Count <= 0)
            { LoadViews(); }
        }

        private void LoadViews()
        {
            // Add dummy Views
            var ssView = new { Name = "" };
            var list = new[] { ssView }.ToList();
            list.RemoveAt(0);
            list.Add(new { Name = "View" });
            list.Add(new { Name = "View2" });
            list.Add(new { Name = "View3" });

            Views.SelectedIndex = -1;
            Views.ItemsSource = list;
        }

        private void ClearViews()
        {
            Views.SelectedIndex = -1;
            Views.ItemsSource = null;
            Views.Items.Clear();
        }
        #endregion

        #region StoredProcs

        private void tabStoredProcs_GotFocus(object sender, RoutedEventArgs e)
        {
            ToggleSelectAllVisibility(RemoveTablesTabs.Procs);

            if (StoredProcs.Items.Count <= 0)
            { LoadStoredProcs(); }
        }

        private void LoadStoredProcs()
        {
            ObservableCollection<Function> dbmlFunctions = new ObservableCollection<Function>(_dbml.DB.Functions);
            StoredProcs.SelectedIndex = -1;
            StoredProcs.ItemsSource = dbmlFunctions;

            // Hides the busy animation once procedures are bound; the table and view loaders leave
            // it unchanged.
            busyAnimation.Visibility = Visibility.Hidden;
        }

        private void ClearStoredProcs()
        {
            StoredProcs.SelectedIndex = -1;
            StoredProcs.ItemsSource = null;
            StoredProcs.Items.Clear();
        }
        #endregion

        #region Remove

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool changed = false;

                // Selected items are matched back to the model by name, and Find removes only the
                // first table of that name; a selected table no longer in the model is skipped.
                foreach (Table dbmlTable in Tables.SelectedItems)
                {
                    Table t = _dbml.DB.Tables.Find(delegate(Table table) { return (table.Name == dbmlTable.Name); });

                    if (t != null)
                    {
                        // dbml in memory doesn't have the table attached to any of the stored procs, we can just remove them.
                        changed = true;
                        _dbml.DB.Tables.Remove(t);
                    }
                }

                // Stored procedures are matched back to the model by name in the same way.
                foreach (Function dbmlFunction in StoredProcs.SelectedItems)
                {
                    Function f = _dbml.DB.Functions.Find(delegate(Function function) { return (function.Name == dbmlFunction.Name); }); ;

                    if (f != null)
                    {
                        // dbml in memory doesn't have the function attached to any of the tables, we can just remove them.
                        changed = true;
                        _dbml.DB.Functions.Remove(f);
                    }
                }

                // For each selected table, every association it declared is searched for by name
                // in all remaining tables, and the first match in each table is removed; e.g.
                // removing Orders with an association named Customer_Order drops Customer_Order
                // from Customer too. Skipped when no tables remain.
                if (_dbml.DB.Tables.Count > 0)
                {
                    foreach (Table dbmlTable in Tables.SelectedItems)
                    {
                        foreach (Association association in dbmlTable.Type.Associations)
                        {
                            foreach (Table t in _dbml.DB.Tables)
                            {
                                Association a = t.Type.Associations.Find(delegate(Association association2) { return (association2.Name == association.Name); });

                                if (a != null)
                                {
                                    changed = true;
                                    t.Type.Associations.Remove(a);
                                }
                            }
                        }
                    }
                }

                if (changed)
                {
                    // Order matters: the file is checked out before being overwritten, and the
                    // custom tool runs only on the saved file. Nothing is written if no selected
                    // item was found in the model.
                    AddInUtil.CheckFileOutOfSourceControl(_parent.DTE, _dbml.FilePath);

                    XElement dbml = _dbml.SerializeToXml();
                    dbml.Save(_dbml.FilePath);

                    _parent.RunCustomToolOnFile(_dbml.FilePath);
                }
            }
            catch (Exception exp)
            {
                // Failures are written to the event log only; the tabs are still reloaded below.
                LogUtil.EventLogMessage(exp.Message, exp.InnerException, exp.StackTrace);
            }

            // refresh the tabs
            ReloadTabs();
        }

        /// <summary>
        /// Rebuilds the visible tab from the model and empties the other two so their focus
        /// handlers reload them; if no tab is selected nothing changes.
        /// </summary>
        private void ReloadTabs()
        {
            if (tabTables.IsSelected)
            {
                // Load Tables and Clear Views and Stored Procs
                LoadTables();
                ClearViews();
                ClearStoredProcs();

            }
            else if (tabViews.IsSelected)
            {
                // Load Views and Clear Tables and Stored Procs
                LoadViews();
                ClearTables();
                ClearStoredProcs();
            }
            else if (tabStoredProcs.IsSelected)
            {
                // Load Stored Procs and Clear Tables and Views
                LoadStoredProcs();
                ClearTables();
                ClearViews();
            }
        }
        #endregion

        #region SelectAll Handling

        private void chkSelectAllTables_Click(object sender, RoutedEventArgs e)
        {
            if (chkSelectAllTables.IsChecked.Value)
            {
                _settingSelectAllTables = true;
                Tables.SelectAll();
                _settingSelectAllTables = false;
            }
            else
            {
                Tables.UnselectAll();
            }
        }

        /// <summary>
        /// Any selection change not caused by SelectAll unchecks the box; the UnselectAll in the
        /// click handler runs with the box already unchecked, so it changes nothing here.
        /// </summary>
        private void Tables_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (!_settingSelectAllTables && chkSelectAllTables.IsChecked.Value)
            {
                chkSelectAllTables.IsChecked = false;
            }
        }

        private void chkSelectAllViews_Click(object sender, RoutedEventArgs e)
        {
            if (chkSelectAllViews.IsChecked.Value)
            {
                _settingSelectAllViews = true;
                Views.SelectAll();
                _settingSelectAllViews = false;
            }
            else
            {
                Views.UnselectAll();
            }
        }

        private void Views_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (!_settingSelectAllViews && chkSelectAllViews.IsChecked.Value)
            {
                chkSelectAllViews.IsChecked = false;
            }
        }

        private void chkSelectAllProcs_Click(object sender, RoutedEventArgs e)
        {
            if (chkSelectAllProcs.IsChecked.Value)
            {
                _settingSelectAllProcs = true;
                StoredProcs.SelectAll();
                _settingSelectAllProcs = false;
            }
            else
            {
                StoredProcs.UnselectAll();
            }
        }

        private void Procs_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (!_settingSelectAllProcs && chkSelectAllProcs.IsChecked.Value)
            {
                chkSelectAllProcs.IsChecked = false;
            }
        }

        /// <summary>
        /// Shows only the active tab's select-all checkbox; Hidden, unlike Collapsed, keeps the
        /// space of the other two in the layout.
        /// </summary>
        private void ToggleSelectAllVisibility(RemoveTablesTabs selectedTab)
        {
            switch (selectedTab)
            {
                case RemoveTablesTabs.Tables:
                    chkSelectAllTables.Visibility = Visibility.Visible;
                    chkSelectAllViews.Visibility = Visibility.Hidden;
                    chkSelectAllProcs.Visibility = Visibility.Hidden;
                    break;

                case RemoveTablesTabs.Views:
                    chkSelectAllTables.Visibility = Visibility.Hidden;
                    chkSelectAllViews.Visibility = Visibility.Visible;
                    chkSelectAllProcs.Visibility = Visibility.Hidden;
                    break;

                case RemoveTablesTabs.Procs:
                    chkSelectAllTables.Visibility = Visibility.Hidden;
                    chkSelectAllViews.Visibility = Visibility.Hidden;
                    chkSelectAllProcs.Visibility = Visibility.Visible;
                    break;
            }
        }
        #endregion
    }
}
