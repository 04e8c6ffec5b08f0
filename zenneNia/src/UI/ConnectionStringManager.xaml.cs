/*
 * Lets the user enter a SQL Server connection string, test it, and save it as a DataBase model.
 * Test and Save both call GetDbFromConnectionString. That method opens an SMO Server over the
 * string and looks for a database whose name matches the string's initial catalog, and a null
 * result counts as failure. Save names the model from DbmlData and the found database, raises
 * ConnectionStringSaved, and hides the control. Messages appear in TestResult, colored by outcome,
 * and then fade out.
 */
namespace zenneNia.UI {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Microsoft.SqlServer.Management.Smo;
    using Microsoft.SqlServer.Management.Common;
    using System.Data.SqlClient;
    using zenneNia.CodeGen.Util;
    using zenneNia.CodeGen.Models;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Interaction logic for ConnectionStringManager.xaml
    /// </summary>
    public partial class ConnectionStringManager : UserControl {
        /// <summary>
        /// Subscribers receive the model built in btnSave_Click.
        /// </summary>
        public delegate void ConnectionStringSavedHandler(object sender, DataBase dbmlDatabase);
        public event ConnectionStringSavedHandler ConnectionStringSaved;
        /// <summary>
        /// Its Name prefixes the generated class name. It is read inside btnSave_Click's try block,
        /// so if it is null the error is only logged.
        /// </summary>
        public DbmlData DbmlData { get; set; }

        private string _connectionString;
        public string ConnectionString {
            get { return _connectionString; }
            set { this._connectionString = value; }
        }

        public ConnectionStringManager() {
            InitializeComponent();
        }

        /// <summary>
        /// A reachable server reports failure too if no database there matches the catalog named in
        /// the string.
        /// </summary>
        private void btnTest_Click(object sender, RoutedEventArgs e) {
            Database db = GetDbFromConnectionString(this.txtConnectionString.Text);
            if (db != null) {
                DisplayTestResult("Connection succeeded", true);
            } else {
                DisplayTestResult("Connection failed", false);
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e) {
            try {
                Database db = GetDbFromConnectionString(this.txtConnectionString.Text);
                if (db != null) {
                    DataBase dataBase = new DataBase();
                    // For example, DbmlData.Name "Shop" gives "ShopDataContext", and a database
                    // named "Northwind" gives the setting name "NorthwindConnectionString".
                    dataBase.Class = this.DbmlData.Name + "DataContext";
                    dataBase.Name = db.Name;
                    dataBase.Connection = new Connection();
                    dataBase.Connection.ConnectionString = this.txtConnectionString.Text;
                    dataBase.Connection.SettingsPropertyName = dataBase.Name + "ConnectionString";
                    // With no subscriber, nothing is raised and the control stays visible.
                    if (ConnectionStringSaved != null) {
                        ConnectionStringSaved(this, dataBase);
                        this.Visibility = System.Windows.Visibility.Collapsed;
                    }
                } else {
                    DisplayTestResult("Invalid connection string", false);
                    return;
                }
            } catch (Exception ex) {
                LogUtil.EventLogMessage(ex.Message, ex.InnerException, ex.StackTrace);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            this.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Returns the first database whose Name equals the catalog by ordinal, case-sensitive
        /// string equality. Any exception, whether from a malformed string or an unreachable
        /// server, becomes null, so callers cannot tell these causes apart.
        /// </summary>
        private Database GetDbFromConnectionString(string connectionString) {
            Database db = null;
            try {
                using (SqlConnection sqlConn = new SqlConnection(connectionString)) {
                    Server sqlServer = new Server(new ServerConnection(sqlConn));
                    string initialCatalog = GetInitialCatalogFromConnectionString(connectionString);
                    if (sqlServer != null) {
                        // Enumerating the Databases collection makes SMO query the server, so
                        // connection errors surface inside this try block.
                        foreach (Database searchDb in sqlServer.Databases) {
                            if (searchDb.Name == initialCatalog) {
                                db = searchDb;
                                break;
                            }
                        }
                    }
                }
            } catch (Exception) {
                db = null;
            }
            return db;
        }

        /// <summary>
        /// Returns an empty string, after logging, when the builder rejects the string.
        /// </summary>
        private string GetInitialCatalogFromConnectionString(string connectionString) {
            string initialValue = string.Empty;
            try {
                // The builder reads the "Initial Catalog" or "Database" key in any case, with or
                // without spaces around '=', so "Server=s;Database = Shop" gives "Shop".
                initialValue = new SqlConnectionStringBuilder(connectionString).InitialCatalog;
            } catch (Exception ex) {
                LogUtil.EventLogMessage(ex.Message, ex.InnerException, ex.StackTrace);
            }
            return initialValue;
        }

        private void DisplayTestResult(string output, bool succeeded) {
            this.TestResult.Text = output;
            // Opacity is reset so a new message is fully visible even after an earlier fade has
            // ended at 0.
            this.TestResult.Opacity = 1;
            if (succeeded) {
                // Green marks success and red marks failure.
                this.TestResult.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 51, 204, 51));
            } else {
                this.TestResult.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 204, 51, 51));
            }
            this.TestResult.Visibility = System.Windows.Visibility.Visible;

            //Fade out results
            FadeOutTestResults();
        }

        /// <summary>
        /// Animates TestResult's Opacity from 1 to 0 over four seconds. The target is found by name
        /// in this control's scope, so TestResult must have a registered Name.
        /// </summary>
        private void FadeOutTestResults() {
            Storyboard fadeOutStoryboard = new Storyboard();
            DoubleAnimation fadeOutAnimation = new DoubleAnimation();
            fadeOutAnimation.From = 1;
            fadeOutAnimation.To = 0;
            fadeOutAnimation.Duration = new Duration(TimeSpan.FromSeconds(4));
            Storyboard.SetTargetName(fadeOutAnimation, this.TestResult.Name);
            Storyboard.SetTargetProperty(fadeOutAnimation, new PropertyPath(UserControl.OpacityProperty));
            fadeOutStoryboard.Children.Add(fadeOutAnimation);
            fadeOutStoryboard.Begin(this);
        }
    }
}
