using System.Windows.Controls;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using zenneNia.Util;

namespace zenneNia.UI
{
	/// <summary>
	/// The manager window: it opens on the list of the solution's DBMLs, and each screen it
	/// loads replaces the one before.
	/// </summary>
	public partial class MainWindow : System.Windows.Window, IUserControlParent
	{
		public DTE2 DTE { get; set; }
		public AddIn AddInInstance { get; set; }
		public MenuManager MenuManager { get; set; }
		public CommandBarPopup PopupMenu { get; set; }

		public MainWindow(DTE2 dte, AddIn addInInstance, MenuManager menuManager, CommandBarPopup popupMenu)
		{
			InitializeComponent();

			DTE = dte;
			AddInInstance = addInInstance;
			MenuManager = menuManager;
			PopupMenu = popupMenu;

			LoadUserControl(new DatabaseList(this, AddInUtil.GetAllDBMLsInSolution(DTE)));
		}

		/// <summary>
		/// Throws unless the control implements IChildUserControl.
		/// </summary>
		public void LoadUserControl(UserControl userControl)
		{
			IChildUserControl childUserControl = userControl as IChildUserControl;

			if (childUserControl == null)
			{
				throw new System.Exception("UserControls must implement IChildUserControl interface");
			}

			UserControlHost.Content = userControl;
			childUserControl.Display();
		}

		public void RunCustomToolOnFile(string filePath)
		{
			ProjectItem item = AddInUtil.GetProjectItemByFilePath(this.DTE, filePath);
			AddInUtil.SetCustomToolOnProjectItem(item);
			AddInUtil.RunCustomToolOnProjectItem(item);
		}
	}
}
