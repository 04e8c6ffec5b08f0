/*
 * Lets the user choose which table's type becomes the result class of a procedure. Callers set
 * DbmlData, call LoadData, and subscribe to ResultClassSaved, which Save raises with the chosen
 * type name and procedure name before hiding the control.
 */
namespace zenneNia.UI
{
    using System;
    using System.Windows;
    using zenneNia.CodeGen.Models;
    
    using zenneNia.CodeGen.Util;

    using System.Windows.Controls;

    public partial class ResultClassSelector : UserControl
    {
        protected string _procedureName = string.Empty;
        protected string _currentResultClass = string.Empty;

        public ResultClassSelector()
        {
            this.InitializeComponent();
        }

        public void LoadData(string procedureName, string currentResultClass)
        {
            _procedureName = procedureName;
            _currentResultClass = currentResultClass;

            // load the current procedure that will be changed
            this.ProcedureName.Text = _procedureName;

            // now get the tables and then select the current one
            this.ResultClasses.ItemsSource = DbmlData.DB.Tables;
            // Clearing the selection first leaves no row selected when no type name matches; if
            // several match, the loop leaves the last one selected.
            this.ResultClasses.SelectedIndex = -1;
            foreach (Table tbl in this.ResultClasses.Items)
            {
                if (tbl.Type.Name == _currentResultClass)
                {
                    this.ResultClasses.SelectedItem = tbl;
                }
            }
        }

        /// <summary>
        /// Must be assigned before LoadData, which reads its DB tables.
        /// </summary>
        public DbmlData DbmlData { get; set; }
        public event ResultClassSavedHandler ResultClassSaved;

        public delegate void ResultClassSavedHandler(object sender, string resultClass, string procedureName);

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Table selectedTable = (Table)this.ResultClasses.SelectedItem;

                string resultClass = string.Empty;
                // With nothing selected, the event reports an empty class name.
                if (selectedTable != null)
                {
                    resultClass = selectedTable.Type.Name;
                }

                _currentResultClass = resultClass;
                // The control hides itself only when a handler is attached; otherwise it stays
                // visible.
                if (ResultClassSaved != null)
                {
                    ResultClassSaved.Invoke(this, resultClass, _procedureName);
                    Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                // Errors from the cast or the handler are logged, not rethrown, so the control
                // stays shown.
                LogUtil.EventLogMessage(ex.Message, ex.InnerException, ex.StackTrace);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Hides without raising ResultClassSaved.
            this.Visibility = Visibility.Hidden;
        }
    }
}
