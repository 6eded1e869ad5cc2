/*
 * Lists the registry value names used for application settings as string constants. The strings
 * are the stored names, so changing one means values written under the old name are no longer
 * found. The Debug alias points to System.Diagnostics.Debug.
 */
using Lantedor.Installation;
using Debug = System.Diagnostics.Debug;

namespace Lantedor.Installation.RegistrySettings
{
    /// <summary>
    /// AppSetting registry keys
    /// </summary>
    public static class AppSettingRegistryKey
    {
        /// <summary>
        /// The Active flag, then the console settings: enable flag, telnet port and password.
        /// </summary>
        public const string REGISTRYKEY_ACTIVE = "Active";
        public const string REGISTRYKEY_ENABLECONSOLE = "EnableConsole";
        public const string REGISTRYKEY_TELNETPORT = "TelnetPort";
        public const string REGISTRYKEY_PASSWORD = "TelnetPassword";
        /// <summary>
        /// Database location, then the backup switch, folder, frequency, time and retention count.
        /// </summary>
        public const string REGISTRYKEY_DATABASE = "Database";
        public const string REGISTRYKEY_DATASERVER = "DataServer";
        public const string REGISTRYKEY_ENABLEBACKUP = "EnableBackup";
        public const string REGISTRYKEY_BACKUPFOLDER = "BackupFolder";
        public const string REGISTRYKEY_BACKUPFREQUENCIES = "BackupFrequencies";
        public const string REGISTRYKEY_BACKUPTIME = "BackupTime";
        public const string REGISTRYKEY_BACKUPKEEP = "BackupKeep";
        public const string REGISTRYKEY_SECURECOMM = "SecureCommunications";
        public const string REGISTRYKEY_RENEWDELAY = "SecurityRenewalDelay";
        /// <summary>
        /// Timeouts for individual worker threads, each stored under its own value name.
        /// </summary>
        public const string REGISTRYKEY_OFFLINESYNCTHREAD_TIMEOUT = "OfflineSyncThreadTimeout";
        public const string REGISTRYKEY_UNLOCKSCHEDULINGTHREAD_TIMEOUT = "UnlockSchedulingThreadTimeout";
        public const string REGISTRYKEY_MAINTHREAD_TIMEOUT = "MainThreadTimeout";
        public const string REGISTRYKEY_LOGGINGTHREAD_TIMEOUT = "ActivityLoggingThreadTimeout";
        public const string REGISTRYKEY_ACCESSREQUESTTHREAD_TIMEOUT = "AccessRequestThreadTimeout";
        /// <summary>
        /// Notification thresholds for disk space and database usage.
        /// </summary>
        public const string REGISTRYKEY_LOWDISKSPACE = "AvailableDiskSpace";
        public const string REGISTRYKEY_DATABASEUSAGE = "DatabaseUsage";
        public const string REGISTRYKEY_FULLNAME = "FullName";
        public const string REGISTRYKEY_DISCOVERYPORT = "DiscoveryPort";
        public const string REGISTRYKEY_SMTP_DOMAIN = "SMTPDomain";
        /// <summary>
        /// The value name is matched exactly as spelled, so the spelling must be kept.
        /// </summary>
        public const string REGISTRYKEY_SMTP_SERVERIPADRESS = "SMTPServerIPAdress";
        public const string REGISTRYKEY_SMTP_SERVERPORT = "SMTPServerPort";
        public const string REGISTRYKEY_SMTP_EMAILFROM = "EmailAddressFrom";
        public const string REGISTRYKEY_OMNICAST_MANUAL_RECORDING_LENGTH = "OmnicastManualRecordingLength";
        public const string REGISTRYKEY_COMMON_SEARCHFORM_STATE = "SearchForm";
    }
}
