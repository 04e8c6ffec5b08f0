using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using zenneNia.CodeGen.Models;
using zenneNia.Util;
using Table = zenneNia.CodeGen.Models.Table;

namespace zenneNia.UI
{
	using LogUtil = zenneNia.CodeGen.Util.LogUtil;

	/// <summary>
	/// Refreshes the selected tables of one DBML from the live schema and saves the file.
	/// </summary>
	public partial class SyncTables : UserControl, IChildUserControl
	{
		private DbmlData _dbml;
		private IUserControlParent _parent;

		public SyncTables(IUserControlParent parent, DbmlData dbml)
		{
			InitializeComponent();
			_parent = parent;
			_dbml = dbml;
			TitleBar.Text = "Sync " + _dbml.Name;
		}

		public void Display()
		{
			Tables.ItemsSource = new ObservableCollection<Table>(_dbml.DB.Tables);
			Tables.SelectedIndex = -1;
		}

		private void btnBack_Click(object sender, RoutedEventArgs e)
		{
			List<DbmlData> allDBMLs = AddInUtil.GetAllDBMLsInSolution(_parent.DTE);
			_parent.LoadUserControl(new DatabaseList(_parent, allDBMLs));
		}

		/// <summary>
		/// Each selected table is replaced by its synced form, which keeps the table's
		/// associations; a table gone from the database stays as it is. The file is saved and
		/// regenerated only when a table was selected.
		/// </summary>
		private void btnSync_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				List<Table> selected = Tables.SelectedItems.Cast<Table>().ToList();
				if (selected.Count > 0)
				{
					Server server = new Server(new ServerConnection(new SqlConnection(_dbml.DB.Connection.ConnectionString)));
					Database smoDb = SmoUtil.GetSmoDatabase(server, _dbml.DB.Name);

					foreach (Table dbmlTable in selected)
					{
						Table syncedTable = SmoUtil.SyncDbmlTableWithDatabase(smoDb, dbmlTable);
						if (syncedTable != dbmlTable)
						{
							syncedTable.Type.Associations.AddRange(dbmlTable.Type.Associations);
						}
						_dbml.DB.Tables[_dbml.DB.Tables.IndexOf(dbmlTable)] = syncedTable;
					}

					AddInUtil.CheckFileOutOfSourceControl(_parent.DTE, _dbml.FilePath);
					_dbml.SerializeToXml().Save(_dbml.FilePath);
					_parent.RunCustomToolOnFile(_dbml.FilePath);
				}
			}
			catch (Exception ex)
			{
				LogUtil.EventLogMessage(ex.Message, ex.InnerException, ex.StackTrace);
			}

			Display();
		}
	}
}
