/*
 * Holds the settings for one database connection, where Mode, SettingsObjectName and Provider fall
 * back to fixed defaults whenever their stored value is null or empty; reading such a property
 * then saves the default into its field.
 */
using System;
using System.Xml.Serialization;

namespace zenneNia.CodeGen.Models
{
	[Serializable]
	public class Connection
	{
		private const string DefaultMode = "WebSettings";
		private const string DefaultProvider = "System.Data.SqlClient";
		private const string DefaultSettingsObjectName =
			"System.Configuration.ConfigurationManager.ConnectionStrings";

		private string _mode;
		private string _settingsObjectName;
		private string _provider;

		public string Mode
		{
			get
			{
				// An empty string counts as unset too, so setting Mode to "" still reads back as
				// WebSettings.
				if (string.IsNullOrEmpty(_mode) )
				{
					_mode = DefaultMode;
				}
				return _mode;
			}
			set { _mode = value; }
		}

		public string ConnectionString { get; set; }

		public string SettingsObjectName
		{
			get
			{
				if (string.IsNullOrEmpty(_settingsObjectName))
				{
					_settingsObjectName = DefaultSettingsObjectName;
				}
				return _settingsObjectName;
			}
			set { _settingsObjectName = value; }
		}

		public string SettingsPropertyName { get; set; }

		public string Provider
		{
			get
			{
				if (string.IsNullOrEmpty(_provider))
				{
					_provider = DefaultProvider;
				}
				return _provider;
			}
			set { _provider = value; }
		}
	}
}
