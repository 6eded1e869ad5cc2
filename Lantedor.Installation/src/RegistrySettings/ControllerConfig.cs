using System;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace Lantedor.Installation.RegistrySettings
{
	/// <summary>
	/// This class contains the actual controller configuration settings.  This is what is
	/// saved from the ConfigUpdater and read by the controller when it starts.  This
	/// class implements the IDebugConsoleConfig, IDatabaseConfig and ISentinelServiceConfig
	/// interfaces.  All its variables to be saved in the registry use the
	/// RegistryKeyLocation attribute.
	/// </summary>
	public class ControllerConfig: IDebugConsoleConfig, IDatabaseConfig, ISentinelServiceConfig
	{
		#region Constants

		/// <summary>
		/// Value to enable/disable MAC binding
		/// </summary>
		public const string REGISTRYKEY_BINDTOMAC = "ControllerBindToMAC";
		#endregion

		// CONTROLLER CONFIGURATION

		// It is very important that when you add a new startup configuration, that default values
		// are provides for all of them.  Currently the Updater app for versions lower than 5.2.1 will 
		// always save **ALL** settings.  The updater is not able to detect whether new keys are 
		// available.  It saves values of 0 for those keys.

		/// <summary>
		/// AppGuid - Identifies an application Guid) 
		/// </summary>
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
								@"Software\Lantedor\Synergis 3.0",
								"Controller",
								"AppGuid")]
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
		/// Active
		/// </summary>
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
			@"Software\Lantedor\Synergis 3.0",
			"Controller",
			"Active")]
		public bool							m_fActive = false;
		/// <summary>
		/// Enable Console
		/// </summary>
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
								@"Software\Lantedor\Synergis 3.0",
								"Controller",
								"EnableConsole")]
		public bool							m_fEnableConsole = false;
		/// <summary>
		/// Telnet Port
		/// </summary>
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
								@"Software\Lantedor\Synergis 3.0",
								"Controller",
								"TelnetPort")]
		public int							m_iTelnetPort = 5512;
		/// <summary>
		/// Telnet Password
		/// </summary>
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
								@"Software\Lantedor\Synergis 3.0",
								"Controller",
								"TelnetPassword",true)]
		public string						m_szPassword = "";

		/// <summary>
		/// Path of the data store that contains the configuration of the role
		/// </summary>
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
            @"Software\Lantedor\Synergis 3.0",
            "Controller",
            "Datastore")]
		public string m_strDataStore = "";

		/// <summary>
		/// Data Store
		/// </summary>
		public string DataStore
		{
			get{ return m_strDataStore; }
			set{ m_strDataStore = value; }
		}

		// Instance of SQL server where the database is located
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
								@"Software\Lantedor\Synergis 3.0",
								"Controller",
								"DataServer")]
		public string						m_strDataServer = "";
		/// <summary>
		/// Name of the database in SQL server
		/// </summary>
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
								@"Software\Lantedor\Synergis 3.0",
								"Controller",
								"Database")]
		public string						m_strDatabase = "";

		/// <summary>
		/// The unit is minutes, while EventLogMaxRetention below is in days. Any new key needs a
		/// usable default like this one, because an older updater writes 0 for keys it does not
		/// know.
		/// </summary>
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
			@"Software\Lantedor\Synergis 3.0",
			"Controller",
			"EventLogCleanupPeriod")]
		public int							m_nCleanupPeriodMinutes = 60;//Standard -> 60 min default
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
			@"Software\Lantedor\Synergis 3.0",
			"Controller",
			"EventLogMaxRetention")]
		public int							m_nMaxLogRetentionDays = 90; //default 90 days
		/// <summary>
		/// Bind the NIC to a specific MAC Address
		/// </summary>
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
								@"Software\Lantedor\Synergis 3.0",
								"Common",
								"ControllerBindToMAC")]
		public string						m_strMACAddress = "";
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
								@"Software\Lantedor\Synergis 3.0",
								"Controller",
								"EnableBackup")]
		public bool							m_fBackupEnabled = false;
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
								@"Software\Lantedor\Synergis 3.0",
								"Controller",
								"BackupFolder")]
		public string						m_szBackupFolder = @"c:\";
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
								@"Software\Lantedor\Synergis 3.0",
								"Controller",
								"BackupFrequencies")]
		public int							m_iBackupFrequencies = 0;
		/// <summary>
		/// TimeSpan.Zero is midnight, which matches the default documented on the BackupTime
		/// property.
		/// </summary>
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
								@"Software\Lantedor\Synergis 3.0",
								"Controller",
								"BackupTime")]
		public System.TimeSpan				m_dateBackupTime = System.TimeSpan.Zero;
		/// <summary>
		/// The default of 1 keeps a single backup.
		/// </summary>
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
								@"Software\Lantedor\Synergis 3.0",
								"Controller",
								"BackupKeep")]
		public int							m_iBackupKeep = 1;

		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
								@"Software\Lantedor\Synergis 3.0",
								"Controller",
								"OfflineSyncThreadTimeout")]
		public int m_nOfflineSyncThreadTimeout = 90000;
		/// <summary>
		/// The registry value is spelled UnlockSchedulingThreadTimeout, while the field and
		/// property use Sheduling. Renaming either C# member leaves the stored name in the
		/// attribute unchanged.
		/// </summary>
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
			@"Software\Lantedor\Synergis 3.0",
			"Controller",
			"UnlockSchedulingThreadTimeout")]
		public int m_nUnlockShedulingThreadTimeout = 90000;
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
			@"Software\Lantedor\Synergis 3.0",
			"Controller",
			"MainThreadTimeout")]
		public int m_nMainThreadTimeout = 90000;
		/// <summary>
		/// Stored as ActivityLoggingThreadTimeout, the name in the attribute, while the field and
		/// property only say Logging.
		/// </summary>
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
			@"Software\Lantedor\Synergis 3.0",
			"Controller",
			"ActivityLoggingThreadTimeout")]
		public int m_nLoggingThreadTimeout = 90000;
		/// <summary>
		/// Defaults to 30000, a third of the 90000 used by the other thread timeouts. The property
		/// reads it as AccessRequestsThreadTimeout, with an extra s.
		/// </summary>
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
			@"Software\Lantedor\Synergis 3.0",
			"Controller",
			"AccessRequestThreadTimeout")]
		public int m_nAccessRequestThreadTimeout = 30000;
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
			@"Software\Lantedor\Synergis 3.0",
			"Controller",
			"OfflineSyncBackOff")]
		public int m_nOffLineSyncBackoff = 180;
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
			@"Software\Lantedor\Synergis 3.0",
			"Controller",
			"DisableDiscovery")]
		public bool m_fDisableDiscovery = false;
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
			@"Software\Lantedor\Synergis 3.0",
			"Controller",
			"OfflineSyncThread")]
		public int m_nOffLineSyncThread = 50;
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
			@"Software\Lantedor\Synergis 3.0",
			"Controller",
			"EntityWarningBootBackoff")]
		public int m_nEntityWarningBootBackoff = 90;
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
			@"Software\Lantedor\Synergis 3.0",
			"Controller",
			"DoorOpenLockActive")]
		public int m_nDoorOpenLockActive = 500;
		/// <summary>
		/// 2147483647 is int.MaxValue, the largest value this field can hold.
		/// </summary>
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
			@"Software\Lantedor\Synergis 3.0",
			"Controller",
			"UnitConnectionThread")]
		public int m_nUnitConnectionThread = 2147483647;
		/// <summary>
		/// Kept as a string in HHMM form. The two PreferredScheduleSync getters parse it again on
		/// every read.
		/// </summary>
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
			@"Software\Lantedor\Synergis 3.0",
			"Controller",
			"PreferredScheduleSyncTime")]
		public string m_stringPreferredScheduleSyncTime = "0000";

        /// <summary>
        /// Flag to disable card number and PIN each other validation
        /// </summary>
        [RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine,
            @"Software\Lantedor\Synergis 3.0",
            "Controller",
            "MixedModeAccessValidationDisabled")]
        public bool m_fMixedModeAccessValidationDisabled = false;

		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
			@"Software\Lantedor\Synergis 3.0",
			"Controller",
			"SaveDeviceStateEnabled")]
		public bool m_fSaveDeviceStateEnabled = false;

		/// <summary>
		/// Defaults to -1 rather than 0, so it differs from the 0 an older updater writes for
		/// unknown keys. It is read through AvailableDiskSpaceNotification.
		/// </summary>
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine, 
			@"Software\Lantedor\Synergis 3.0",
			"Controller",
			"AvailableDiskSpace")]
		public int m_nAvailableDiskSpace = -1;

		/// <summary>
		/// Read through DatabaseUsageNotification, although the registry value name is only
		/// DatabaseUsage. The default is -1 rather than 0.
		/// </summary>
		[RegistryKeyLocation(Lantedor.Installation.RegistrySettings.RegistryHives.LocalMachine,
			@"Software\Lantedor\Synergis 3.0",
			"Controller",
			"DatabaseUsage")]
		public int m_nDatabaseUsage = -1;

		public ControllerConfig()
		{
			// A Guid field already starts as Guid.Empty; this line only makes that explicit.
			m_guidApp = System.Guid.Empty;
		}

		~ControllerConfig()
		{
		}

		/// <summary>
		/// Active
		/// </summary>
		public bool Active
		{
			get{ return m_fActive; }
			set{ m_fActive = value; }
		}

		#region IDebugConsolConfig Members

        /// <summary>
        /// Debugging option
        /// </summary>		
		public bool EnableConsole
		{
			get{ return m_fEnableConsole; }
			set{ m_fEnableConsole = value; }
		}

		/// <summary>
		/// TelnetPort
		/// </summary>		
		public int TelnetPort
		{
			get{ return m_iTelnetPort; }
			set{ m_iTelnetPort = value; }
		}

		/// <summary>
		/// Telnet 
		/// Password
		/// </summary>
		public string Password
		{
			get{ return m_szPassword; }
			set{ m_szPassword = value; }
		}

		#endregion

		#region IDatabaseConfig Members
		/// <summary>
		/// DataServer
		/// </summary>
		public string DataServer
		{
			// DataServer names the SQL Server instance and Database the database within it. Both
			// start empty.
			get{ return m_strDataServer; }
			set{ m_strDataServer = value; }
		}
		/// <summary>
		/// Database
		/// </summary>
		public string Database
		{
			get{ return m_strDatabase; }
			set{ m_strDatabase = value; }
		}

		#endregion

		#region ISentinelServiceConfig Members
        /// <summary>
        /// LogCleanupPeriod - Property to set/get the minutes that represent the period 
        ///										between log cleanup.  The default is every 60 minutes.
        /// </summary>        
		public int LogCleanupPeriod
		{
			get{ return m_nCleanupPeriodMinutes; }
			// There is no range check, so zero or negative minutes are stored as given.
			set
			{
				m_nCleanupPeriodMinutes = value;
			}
		}

		/// <summary>
		/// LogMaxRetention - Property to set/get the maximum number of days before a log
		///									begins to be truncated out of the log table.  The default
		///									is 90 days.
		/// </summary>		
		public int LogMaxRetention
		{
			get{ return m_nMaxLogRetentionDays; }
			set
			{
				// There is no range check, so any day count is stored as given.
				m_nMaxLogRetentionDays = value;
			}
		}

		/// <summary>
		/// NetworkCardMAC - This identifies a specific NIC that the SentinelService should bind
		///									to.  This is to prevent the service from binding to the wrong NIC when a multi-
		///									homed machine is used
		/// </summary>
		public PhysicalAddress NetworkCardMAC
		{
			get
			{
				try
				{
					// A malformed string makes Parse throw FormatException, which is turned into
					// null here, so callers must handle a null address. The string comes from the
					// Common subkey under the name in REGISTRYKEY_BINDTOMAC, not from Controller.
					return PhysicalAddress.Parse(m_strMACAddress);
				}
				catch (FormatException)
				{
					return null;
				}
			}
			// The value must not be null, because ToString is called on it directly. ToString
			// writes twelve hex digits with no separators, such as "001122AABBCC", and Parse
			// accepts that form when reading it back.
			set{ m_strMACAddress = value.ToString(); }
		}

        /// <summary>
        /// Is database backup enabled? - Property to set/get whether the data store will have 
        ///										full backups performed. The default is disabled.
        /// </summary>		
		public bool BackupEnabled
		{
			get{ return m_fBackupEnabled; }
			set{ m_fBackupEnabled = value; }
		}
        /// <summary>
        /// Backup folder - Property to get/set the base folder to copy to.  All data will be copied
        ///							down this folder tree structure.  The default is c:\.
        /// </summary>		
		public string BackupFolder
		{
			get{ return m_szBackupFolder; }
			set{ m_szBackupFolder = value; }
		}

		public int BackupFrequencies
		{
			get{ return m_iBackupFrequencies; }
			set{ m_iBackupFrequencies = value; }
		}

        /// <summary>
        /// This value is used when there is no active schedule.  Default value is midnight.
        /// </summary>		
		public System.TimeSpan BackupTime
		{
			get{ return m_dateBackupTime; }
			set{ m_dateBackupTime = value; }
		}

		/// <summary>
		/// Number of backups to keep.
		/// </summary>
		public int BackupKeep
		{
			get{ return m_iBackupKeep; }
			set{ m_iBackupKeep = value; }
		}

		/// <summary>
		/// Offline sync thread timeout.
		/// </summary>
		public int OfflineSyncThreadTimeout
		{
			get{ return m_nOfflineSyncThreadTimeout; }
			set{ m_nOfflineSyncThreadTimeout = value; }
		}

		/// <summary>
		/// Unlock Schedules thread timeout.
		/// </summary>
		public int UnlockShedulingThreadTimeout
		{
			get{ return m_nUnlockShedulingThreadTimeout; }
			set{ m_nUnlockShedulingThreadTimeout = value; }
		}
		/// <summary>
		/// Main thread timeout.
		/// </summary>
		public int MainThreadTimeout
		{
			get{ return m_nMainThreadTimeout; }
			set{ m_nMainThreadTimeout = value; }
		}
		/// <summary>
		/// Logging thread timeout.
		/// </summary>
		public int LoggingThreadTimeout
		{
			get{ return m_nLoggingThreadTimeout; }
			set{ m_nLoggingThreadTimeout = value; }
		}
		/// <summary>
		/// Access Requests thread timeout.
		/// </summary>
		public int AccessRequestsThreadTimeout
		{
			get{ return m_nAccessRequestThreadTimeout; }
			set{ m_nAccessRequestThreadTimeout = value; }
		}
		/// <summary>
		/// OffLine Sync Back Off.
		/// </summary>
		public int OffLineSyncBackOff
		{
			get{ return m_nOffLineSyncBackoff; }
			set{ m_nOffLineSyncBackoff = value; }
		}
		/// <summary>
		/// Disable Discovery.
		/// </summary>
		public bool DisableDiscovery
		{
			get{ return m_fDisableDiscovery; }
			set{ m_fDisableDiscovery = value; }
		}
		/// <summary>
		/// OffLine Sync Thread.
		/// </summary>
		public int OffLineSyncThread
		{
			get{ return m_nOffLineSyncThread; }
			set{ m_nOffLineSyncThread = value; }
		}
		/// <summary>
		/// Entity Warning Boot Backoff.
		/// </summary>
		public int EntityWarningBootBackoff
		{
			get{ return m_nEntityWarningBootBackoff; }
			set{ m_nEntityWarningBootBackoff = value; }
		}
		/// <summary>
		/// DoorOpenLockActive.
		/// </summary>
		public int DoorOpenLockActive
		{
			get{ return m_nDoorOpenLockActive; }
			set{ m_nDoorOpenLockActive = value; }
		}
		/// <summary>
		/// UnitConnectionThread.
		/// </summary>
		public int UnitConnectionThread
		{
			get{ return m_nUnitConnectionThread; }
			set{ m_nUnitConnectionThread = value; }
		}

		public int DatabaseUsageNotification
		{
			get{ return m_nDatabaseUsage; }
			set{ m_nDatabaseUsage = value; }
		}

		public int AvailableDiskSpaceNotification
		{
			get{ return m_nAvailableDiskSpace; }
			set{ m_nAvailableDiskSpace = value; }
		}

		/// <summary>
		/// The time the cardholder schedule resync feature will preferably occur.  
		/// This key is built into the registry is HHMM format (i.e. 14:27 is actually 
		/// saved in the registry as 1427, do not include the colon in the regkey).  
		/// If this key is absent/invalid, the preferred time will default to 
		/// midnight (0000).
		/// </summary>
		public int PreferredScheduleSyncHour
		{
			get
			{
				// Only exactly four digits match, so "1427" gives hour 14 while "14:27" or "930"
				// give 0. The hour is not range-checked, so "9999" yields 99. $ also matches
				// before one trailing newline, so "1427\n" still parses.
				Match m = Regex.Match (m_stringPreferredScheduleSyncTime, @"^(\d{2})\d{2}$", RegexOptions.Singleline);
				if (m.Success)
				{
					return Int32.Parse(m.Groups[1].Value);
				}
				else
				{
					return 0;
				}
			}
		}

		public int PreferredScheduleSyncMinute
		{
			get
			{
				// Uses the same four-digit pattern as the hour but captures the last two digits.
				// "1427" gives 27, and "0960" gives 60 because minutes are not range-checked.
				Match m = Regex.Match (m_stringPreferredScheduleSyncTime, @"^\d{2}(\d{2})$", RegexOptions.Singleline);
				if (m.Success)
				{
					return Int32.Parse(m.Groups[1].Value);
				}
				else
				{
					return 0;
				}
			}
		}
        
        /// <summary>
        /// Get the flag that indicates wether the card number and PIN
        /// Mixed mode access validation is repectively disable or enable.
        /// </summary>
        public bool IsMixedModeAccessValidationDisabled
        {
            // No setter, so this property is read-only and only the public field can change the
            // value.
            get { return m_fMixedModeAccessValidationDisabled; }
        }

        /// <summary>
        /// Get the flag that indicates wether the key SaveDeviceState
        /// is enabled or disabled.
        /// </summary>
        public bool IsSaveDeviceStateEnabled
        {
            // Read-only like IsMixedModeAccessValidationDisabled; only the public field changes
            // the value.
            get { return m_fSaveDeviceStateEnabled; }
        }

		#endregion
    }
}
