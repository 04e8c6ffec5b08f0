using System;
using System.Collections.Generic;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;

namespace zenneNia
{
	/// <summary>
	/// Puts the add-in's popups and their command buttons into Visual Studio's command bars.
	/// </summary>
	public class MenuManager
	{
		private DTE2 _application;

		/// <summary>
		/// The buttons are kept so that their click handlers live as long as the add-in.
		/// </summary>
		private List<CommandBarButton> _buttons = new List<CommandBarButton>();

		public MenuManager(DTE2 application)
		{
			_application = application;
		}

		/// <summary>
		/// Adds a popup with the caption to the named command bar, e.g. "Solution" or "Project".
		/// </summary>
		public CommandBarPopup CreatePopupMenu(string commandBarName, string caption)
		{
			CommandBar commandBar = ((CommandBars)_application.CommandBars)[commandBarName];
			CommandBarPopup popup = (CommandBarPopup)commandBar.Controls.Add(MsoControlType.msoControlPopup, Type.Missing, Type.Missing, Type.Missing, true);
			popup.Caption = caption;
			return popup;
		}

		/// <summary>
		/// Adds a button for the command at the position in the popup; clicking it runs the
		/// command's Perform.
		/// </summary>
		public void AddCommandMenu(CommandBarPopup popupMenu, CommandBase command, int position)
		{
			CommandBarButton button = (CommandBarButton)popupMenu.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, position, true);
			button.Caption = command.Caption;
			button.TooltipText = command.TooltipText;
			button.Click += delegate(CommandBarButton ctrl, ref bool cancelDefault) { command.Perform(); };
			_buttons.Add(button);
		}
	}
}
