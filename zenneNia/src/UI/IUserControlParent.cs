using System.Windows.Controls;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;

namespace zenneNia.UI
{
	/// <summary>
	/// A window that hosts the manager's screens and lends them the add-in's objects.
	/// </summary>
	public interface IUserControlParent
	{
		DTE2 DTE { get; set; }
		AddIn AddInInstance { get; set; }
		MenuManager MenuManager { get; set; }
		CommandBarPopup PopupMenu { get; set; }

		void LoadUserControl(UserControl userControl);
		void RunCustomToolOnFile(string filePath);
		void Close();
	}
}
