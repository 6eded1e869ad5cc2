using System;

namespace Lantedor.Installation.RegistrySettings
{
	/// <summary>
	/// Central Manager tool configuration settings
	/// </summary>
	public class ConfigToolConfig : IDebugConsoleConfig
	{
		/// <summary>
        /// AppGuid - Identifies an application Guid)  (feature was introduced in Synergis 3.0)
		/// </summary>
		[RegistryKeyLocation( Lantedor.Installation.RegistrySettings.RegistryHives.CurrentUser , @"Software\Lantedor\Synergis 3.0" , "ConfigTool" , "AppGuid" )]
		public System.Guid					m_guidApp;
		/// <summary>
		/// AppGuid
		/// </summary>
		public System.Guid AppGuid
		{
			get{ return m_guidApp; }
			set{ m_guidApp = value; }
		}

		/// <summary>
		/// Data Store
		/// </summary>
		public string DataStore
		{
			// Stored as "DataStore" here, while the controller uses "Datastore". Registry value
			// names ignore case, so within one key either spelling finds the same value.
			get{ return m_strDataStore; }
			set{ m_strDataStore = value; }
		}

		/// <summary>
		/// Enable Console- Enables debugging permissions (feature was introduced in Synergis 3.0)
        /// Default value is false- no debugging.
		/// </summary>
		[RegistryKeyLocation( Lantedor.Installation.RegistrySettings.RegistryHives.CurrentUser , @"Software\Lantedor\Synergis 3.0" , "ConfigTool" , "EnableConsole" )]
		public bool							m_bEnableConsole = false;
		/// <summary>
		/// Telnet Port - Port to communnicate with the Controller through Telnet (feature was introduced in Synergis 3.0)
        /// Defaults port number is 5513.
		/// </summary>
		[RegistryKeyLocation( Lantedor.Installation.RegistrySettings.RegistryHives.CurrentUser , @"Software\Lantedor\Synergis 3.0" , "ConfigTool" , "TelnetPort" )]
		public int							m_iTelnetPort = 5513;

		/// <summary>
		/// Telnet Password - Password to communnicate with the Controller through Telnet (feature was introduced in Synergis 3.0)
        /// Default password is empty.
		/// </summary>
		[RegistryKeyLocation( Lantedor.Installation.RegistrySettings.RegistryHives.CurrentUser , @"Software\Lantedor\Synergis 3.0" , "ConfigTool" , "TelnetPassword" , true )]
		public string						m_szPassword = "";

		/// <summary>
		/// Data Store- Path of the data store that contains users and synergis sql settings. is saved in registry
		/// Default value is Empty
		/// </summary>
		[RegistryKeyLocation( Lantedor.Installation.RegistrySettings.RegistryHives.CurrentUser , @"Software\Lantedor\Synergis 3.0" , "ConfigTool" , "DataStore" )]
		public string						m_strDataStore = "";
        /// <summary>
        /// Same value name as the admin tool's IgnoreMinMaxInfo, but under the ConfigTool subkey,
        /// so the two tools never share this setting.
        /// </summary>
        [RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.CurrentUser,
                                @"Software\Lantedor\Synergis 3.0",
                                "ConfigTool",
                                "IgnoreMinMaxInfo")]
        public bool m_bIgnoreMinMaxInfo = false;

        public ConfigToolConfig()
		{
            // A Guid field already starts as Guid.Empty; this line only makes that explicit.
            m_guidApp = System.Guid.Empty;
		}

        ~ConfigToolConfig()
		{
		}

		/// <summary>
		/// Debugging allows
		/// </summary>
		public bool EnableConsole
		{
			get { return m_bEnableConsole; }
			set { m_bEnableConsole = value; }
		}
        public bool IgnoreMinMaxInfo
        {
            get { return m_bIgnoreMinMaxInfo; }
            set { m_bIgnoreMinMaxInfo = value; }
        }
		/// <summary>
		/// TelnetPort
		/// </summary>
		public int TelnetPort
		{
			// Defaults to 5513 and lives in the per-user ConfigTool key. The controller's
			// machine-wide TelnetPort is separate and defaults to 5512.
			get{ return m_iTelnetPort; }
			set{ m_iTelnetPort = value; }
		}

		/// <summary>
		/// Telnet 
		/// Password
		/// </summary>
		public string Password
		{
			// The attribute on this password field takes an extra true argument that no other
			// ConfigTool value has. Keep it when moving or renaming the field.
			get{ return m_szPassword; }
			set{ m_szPassword = value; }
		}
	}
}
