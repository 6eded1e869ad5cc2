using System;
using System.Net.NetworkInformation;

namespace Lantedor.Installation.RegistrySettings
{
    /// <summary>
    /// Settings for Console
    /// </summary>
    public class DataStoreConfig : IDebugConsoleConfig,
                                   IDatabaseConfig,
                                   ISentinelServiceConfig
    {
        // Flag that indicates if the instance has to be enabled or disabled.
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "DataStore", "Active")]
        public bool m_fActive = false;

        // Enable Debug Console field
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "DataStore", "EnableConsole")]
        public bool m_fEnableConsole = false;

        // Debug console port
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "DataStore", "TelnetPort")]
        public int m_iTelnetPort = 5510;

        // The DataStore connection settings
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "DataStore", "DataServer")]
        public string m_szDataServer = "";

        /// <summary>
        /// Database name on the server above; empty until configured.
        /// </summary>
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "DataStore", "Database")]
        public string m_szDatabase = "";

        // The App GUID to use for security
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "DataStore", "AppGuid")]
        public Guid m_guidApp;

        // Debug console password
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "DataStore", "TelnetPassword", true)]
        public string m_szPassword = "";

        // Alarm listening port
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "DataStore", "IncomingPort")]
        public int m_iIncomingPortPort = 5500;

        // Alarm Archive file delay (in days)
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "DataStore", "KeepAlarmArchiveFor")]
        public int m_iKeepAlarmArchiveFor = 90;

        // MAC address the Sentinel will bind to
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "Common", "DataStoreBindToMAC")]
        public string m_strMACAddress = "";

        // Indiquate if the Database backup is enable
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "DataStore", "EnableBackup")]
        public bool m_fBackupEnabled = false;

        // The folder where to backup the DB
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "DataStore", "BackupFolder")]
        public string m_szBackupFolder = "c:\\";

        // The frequency for the backup
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "DataStore", "BackupFrequencies")]
        public int m_iBackupFrequencies = 0;

        // The time of the day for the backup
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "DataStore", "BackupTime")]
        public TimeSpan m_dateBackupTime;

        // The number of backup to keep (0 for all)
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "DataStore", "BackupKeep")]
        public int m_iBackupKeep = 1;

        // The flag for the secure communcation.
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "DataStore", "SecureCommunications")]
        public bool m_fSecureComm = false;

        // The renew delay
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "DataStore", "SecurityRenewalDelay")]
        public int m_iRenewDelay = 60;

        // Milliseconds to wait for the update thread to end before killing it
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "DataStore", "UpdateThreadTimeout")]
        public int m_iUpdateThreadTimeout = 120000;

        // Audit Trails file delay (in days)
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "DataStore", "KeepAuditTrailsFor")]
        public int m_iKeepAuditTrailsFor = 90;

        // Incidents file delay (in days)
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "DataStore", "KeepIncidentFor")]
        public int m_iKeepIncidentFor = 90;

        // Disable the AuditTrail feature.
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "DataStore", "DisableAuditTrail")]
        public bool m_fDisableAuditTrail = false;

        // Available disk space notification level
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "DataStore", "AvailableDiskSpace")]
        public int m_nAvailableDiskSpace = -1;

        // Database usage notification level
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "DataStore", "DatabaseUsage")]
        public int m_nDatabaseUsage = -1;

        /// <summary>
        /// An empty GUID marks an app GUID that has not been configured yet.
        /// </summary>
        public DataStoreConfig()
        {
            m_guidApp = Guid.Empty;
        }

        public bool DisableAuditTrail
        {
            set { m_fDisableAuditTrail = value; }
            get { return m_fDisableAuditTrail; }
        }

        /// <summary>
        /// Stored as text in the Common key rather than DataStore, so other services can read the
        /// same value. Setting null throws, since ToString is called on it.
        /// </summary>
        public PhysicalAddress NetworkCardMAC
        {
            set { m_strMACAddress = value.ToString(); }
            get
            {
                // An empty value means no binding, reported as null.
                if (string.IsNullOrEmpty(m_strMACAddress))
                    return null;

                try
                {
                    // PhysicalAddress.Parse expects the hyphen-separated or bare hex form that
                    // ToString writes; anything else falls into the catch and reads as null.
                    return PhysicalAddress.Parse(m_strMACAddress);
                }
                catch (FormatException)
                {
                    // Incorrect information in the registry.
                    return null;
                }
            }
        }

        public bool EnableConsole
        {
            set { m_fEnableConsole = value; }
            get { return m_fEnableConsole; }
        }

        public int TelnetPort
        {
            set { m_iTelnetPort = value; }
            get { return m_iTelnetPort; }
        }

        /// <summary>
        /// Kept in the TelnetPassword value, whose attribute carries an extra true flag unlike the
        /// other fields.
        /// </summary>
        public string Password
        {
            set { m_szPassword = value; }
            get { return m_szPassword; }
        }

        /// <summary>
        /// Gets and set the database server.
        /// </summary>
        public string DataServer
        {
            set { m_szDataServer = value; }
            get { return m_szDataServer; }
        }

        /// <summary>
        /// Gets and set the database name.
        /// </summary>
        public string Database
        {
            set { m_szDatabase = value; }
            get { return m_szDatabase; }
        }

        /// <summary>
        /// App GUID in the database to use for the security.
        /// </summary>
        public Guid AppGuid
        {
            set { m_guidApp = value; }
            get { return m_guidApp; }
        }

        /// <summary>
        /// The incoming port we are listening on.
        /// </summary>
        public int IncomingPort
        {
            // Defaults to 5500; the debug console defaults separately to 5510.
            set { m_iIncomingPortPort = value; }
            get { return m_iIncomingPortPort; }
        }

        /// <summary>
        /// Retention values are in days and each defaults to 90.
        /// </summary>
        public int KeepAlarmArchiveFor
        {
            set { m_iKeepAlarmArchiveFor = value; }
            get { return m_iKeepAlarmArchiveFor; }
        }

        public int KeepAuditTrailsFor
        {
            set { m_iKeepAuditTrailsFor = value; }
            get { return m_iKeepAuditTrailsFor; }
        }

        public int KeepIncidentFor
        {
            set { m_iKeepIncidentFor = value; }
            get { return m_iKeepIncidentFor; }
        }

        public bool BackupEnabled
        {
            set { m_fBackupEnabled = value; }
            get { return m_fBackupEnabled; }
        }

        public string BackupFolder
        {
            set { m_szBackupFolder = value; }
            get { return m_szBackupFolder; }
        }

        /// <summary>
        /// Zero is the default; the meaning of other values is defined by the consumer of this
        /// setting.
        /// </summary>
        public int BackupFrequencies
        {
            set { m_iBackupFrequencies = value; }
            get { return m_iBackupFrequencies; }
        }

        /// <summary>
        /// Time of day for the backup; left at zero, midnight, unless loaded.
        /// </summary>
        public TimeSpan BackupTime
        {
            set { m_dateBackupTime = value; }
            get { return m_dateBackupTime; }
        }

        /// <summary>
        /// Zero keeps all backups; the default keeps one.
        /// </summary>
        public int BackupKeep
        {
            set { m_iBackupKeep = value; }
            get { return m_iBackupKeep; }
        }

        public bool SecureComm
        {
            set { m_fSecureComm = value; }
            get { return m_fSecureComm; }
        }

        public int RenewDelay
        {
            set { m_iRenewDelay = value; }
            get { return m_iRenewDelay; }
        }

        /// <summary>
        /// The two notification levels default to -1, which differs from any level a user would set
        /// as a percentage or size.
        /// </summary>
        public int DatabaseUsageNotification
        {
            set { m_nDatabaseUsage = value; }
            get { return m_nDatabaseUsage; }
        }

        public int AvailableDiskSpaceNotification
        {
            set { m_nAvailableDiskSpace = value; }
            get { return m_nAvailableDiskSpace; }
        }

        public bool Active
        {
            get => m_fActive;
            set => m_fActive = value;
        }

        /// <summary>
        /// Must match the value name in the NetworkCardMAC field attribute.
        /// </summary>
        public const string REGISTRYKEY_BINDTOMAC = "DataStoreBindToMAC";
    }
}
