/*
 * Abstract base for add-in commands: it keeps the host DTE2 application and AddIn instance and
 * gives each object a new Guid. Caption and tooltip text are looked up by code in the embedded
 * string resources, and subclasses supply Perform.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Text;
using EnvDTE80;
using EnvDTE;
using System.Resources;
using System.Threading;
using System.Globalization;
using System.Configuration;

namespace zenneNia
{
	public abstract class CommandBase
	{
		protected static ResourceManager _rm = new ResourceManager("zenneNia.zenneNiaStrings", Assembly.GetExecutingAssembly());
		/// <summary>
		/// Read once, when the type is first used, so later changes to the thread's UI culture
		/// don't reach this field.
		/// </summary>
		protected static CultureInfo _ci = System.Threading.Thread.CurrentThread.CurrentUICulture;
		protected System.Configuration.Configuration appConfig =
			System.Configuration.ConfigurationManager.OpenExeConfiguration
				(
					System.Reflection.Assembly.GetExecutingAssembly().Location
				);

		private DTE2 _application;
		private AddIn _addInInstance;
		/// <summary>
		/// A new Guid for every instance, so two objects of the same command class get different
		/// IDs.
		/// </summary>
		private Guid _id = Guid.NewGuid();
		private string _caption;
		private string _tooltipText;

		public CommandBase(DTE2 application, AddIn addInInstance, string captionCode, string tooltipTextCode)
		{
			_application = application;
			_addInInstance = addInInstance;
			_caption = _rm.GetString(captionCode);
			// A missing or empty resource falls back to the code itself, so an unresolved "CmdX"
			// is shown as "CmdX". The tooltip has no such fallback and can stay null.
			if (_caption == null || _caption == string.Empty)
			{
				_caption = captionCode;
			}
			_tooltipText = _rm.GetString(tooltipTextCode);
		}
		public abstract void Perform();
		public DTE2 Application
		{
			get { return _application; }
		}
		public AddIn AddInInstance
		{
			get { return _addInInstance; }
		}
		public Guid ID
		{
			get { return _id; }
		}
		public string Name
		{
			// Gives the runtime subclass name, not "CommandBase".
			get { return this.GetType().Name; }
		}
		public string Caption
		{
			get { return _caption; }
			set { _caption = value; }
		}
		public string TooltipText
		{
			get { return _tooltipText; }
			set { _tooltipText = value; }
		}
	}
}
