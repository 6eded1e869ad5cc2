/*
 * Configures an installation from the setup program through a COM-visible helper that reads and
 * rewrites XML .gconfig files in the current and previous configuration folders, records
 * previous-install paths and versions, backs up SQL databases, and manages event logs, performance
 * counters, URL reservations and data collector sets. Most public methods first trim trailing null
 * characters from their string arguments, log each step through the static Log, and turn failures
 * into a false or zero result, though several rethrow. Static state is shared between calls: the
 * cached app.config documents, the install log path, and the version and path overrides held by
 * ConfigurationFolderHelper. CacheConfigurationFiles and SetPreviousInstallationPath fill that
 * state, and UpgradeSynergisSettings consumes it, so the configuration-file upgrade only finds a
 * previous version, a path and cached documents when those two ran earlier in the same process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using ConfigurationUpdater.Constants_and_Enums;
using ConfigurationUpdater.Installer;
using ConfigurationUpdater.Interfaces;
using ConfigurationUpdater.Updater;
using ConfigurationUpdater.Upgrades;
using ConfigurationUpdater.Upgrades.Video;
using ConfigurationUpdater;
using Lantedor.Data;
using Lantedor.Data.Logging;
using Lantedor.IO;
using Lantedor.Installation.DataCollectorSet;
using Lantedor.Installation.RegistrySettings;
using Lantedor.Installation.Upgrades;
using Lantedor.Security.Cryptography;
using Lantedor.Sentinel.Common.Config.Define;
using Lantedor.Sentinel.Resources.RE.L;
using Lantedor.Synergis.Configuration.Settings;
using Lantedor.Synergis.Configuration.Settings.Sections;
using Microsoft.Data.SqlClient;
using Microsoft.Win32;

namespace Lantedor.Installation
{
    /// <summary>
    /// Helper to configure installation.
    /// </summary>
    [ComVisible(true)]
    [Guid("A3E3E461-B77F-48c8-B6E0-AF3FBFDDDFC1")]
    [ClassInterface(ClassInterfaceType.None)]
    public class InstallHelper : TraceListener, IInstallHelper
    {
        /// <summary>
        /// Bit flags returned as the int exit code of several entry points. Results are merged with
        /// |=, so a run that deleted an old event source and also found VertX registry values
        /// returns 1 | 2 = 3.
        /// </summary>
        [Flags]
        private enum ExitCodes
        {
            None = 0,
            RebootRequired = 1 << 0,
            VertxRegistryConfigDetected = 1 << 1
        }

        /// <summary>
        /// Relative folder, under the assembly directory, that holds an old version's default
        /// files; formatting it with "3.0" gives ConfigurationFiles\OldVersions\3.0.
        /// </summary>
        internal static string s_oldVersionLocation = @"ConfigurationFiles\OldVersions\{0}";
        /// <summary>
        /// Prefix of the embedded resources holding per-version configuration defaults. The
        /// placeholder takes the dotless version, so version 3.0 gives
        /// InstallHelper.ConfigurationFiles._30., and a resource with that prefix followed by
        /// Srv.Directory.config is written out as Srv.Directory.config.
        /// </summary>
        internal static string s_configurationFilesResourceNameTemplate = @"InstallHelper.ConfigurationFiles._{0}.";
        /// <summary>
        /// App.config documents captured by CacheConfigurationFiles, keyed by file name. The
        /// dictionary is static, so entries survive across instances in the same process, and
        /// UpgradeConfigurationFiles hands every entry to the configuration-file updater.
        /// </summary>
        private static IDictionary<string, XDocument> s_cachedConfigurationFiles = new Dictionary<string, XDocument>();

        /// <summary>
        /// Install log file name.
        /// </summary>
        internal const string InstallLogName = "InstallHelper.InstallLog";

        /// <summary>
        /// Name of the configuration folder.
        /// </summary>
        internal const string ConfigurationFolderName = "ConfigurationFiles";

        /// <summary>
        /// Inclusive range a web port must fall in before SetServerInformation writes it; the
        /// server port is not checked against it.
        /// </summary>
        private const int MinPort = 0;
        private const int MaxPort = 65535;

        #region server config
        internal const string GeneralSettingsGConfigFileName = "GeneralSettings.gconfig";

        internal const string LantedorServerGConfigFilename = "LantedorServer.gconfig";
        internal const string PersistentServicesGConfigFilename = "LantedorServer.PersistentServices.gconfig";
        internal const string LantedorServerXPath = "configuration/lantedorServer";
        internal const string TlsChannelXPath = "configuration/tlsChannel";
        internal const string DefaultDatabaseServerAttributeName = "defaultDatabaseServer";
        /// <summary>
        /// Fallback returned by GetDefaultDatabaseServer when the previous LantedorServer.gconfig
        /// lacks the attribute or its text cannot be converted.
        /// </summary>
        internal const string DefaultDatabaseInstanceName = @"(local)\sqlexpress";

        #endregion

        #region Directory Config
        internal const string DirectoryGConfigFilename = "Directory.gconfig";
        internal const string LicenseGConfigFilename = "License.gconfig";
        internal const string DatabaseXPath = "configuration/Database";
        internal const string LantedorServerHttpPortXPath = "configuration/lantedorServer/@httpPort";
        internal const string DirectoryDatabaseServerXPath = "configuration/Database/@Server";
        internal const string DefaultDatabaseServerXPath = "configuration/lantedorServer/@defaultDatabaseServer";
        internal const string DatabaseServerAttributeName = "Server";
        internal const string DatabaseInstanceAttributeName = "Instance";
        internal const string DatabaseUserAttributeName = "DatabaseUser";
        internal const string DatabasePasswordXPath = "configuration/Database/DatabasePassword";
        /// <summary>
        /// Used both as an attribute name holding encrypted text and, in SetExpansionServerInfo, as
        /// the name of the password element created under directoryInfo.
        /// </summary>
        internal const string DatabasePasswordPasswordAttributeName = "password";
        internal const string DatabasePasswordEncryptedAttributeName = "encrypted";
        #endregion

        #region Licensing
        internal const string LicensingXPath = "configuration/Licensing";
        internal const string LicensingWebActivationUrlAttributeName = "WebActivationUrl";
        #endregion

        #region Persistent services
        /// <summary>
        /// Selects every add entry in the persistent-services file; IsDirectoryServicePresent scans
        /// these for a serviceDomainId of DirectoryDomain.
        /// </summary>
        internal const string ServiceDomainsXPath = "configuration/staticServiceLoader/serviceDomains/add";
        #endregion

        #region Options.gconfig
        internal const string LicenseXPath = "configuration/Licensing/@License";
        #endregion

        #region DatabaseBackup
        /// <summary>
        /// Looked for in the previous version's configuration folder; when present,
        /// GetLastDatabaseBackupInfo reads dates from it instead of querying SQL Server.
        /// </summary>
        internal const string BackupInfoFileName = "DatabaseBackupInfo.xml";
        #endregion

        /// <summary>
        /// File names of the version 3.0 defaults that UpgradeRegistryToConfigurationFiles fills
        /// from registry values.
        /// </summary>
        private const string s_directoryConfigurationFilename = "Srv.Directory.config";
        private const string s_accessManagerConfigurationFilename = "Srv.AccessManager.config";
        private const string s_watchdogConfigurationFilename = "Srv.Watchdog.config";

        /// <summary>
        /// Path of the install log. It stays null until the first Log call places it beside the
        /// assembly, or until CacheConfigurationFiles points it into the installation folder; every
        /// later Log call writes to whichever path was set.
        /// </summary>
        private static string s_installLogPath = null;
        private static Dictionary<string, string> m_legacyNodeNames = new Dictionary<string, string>
        {
            {"szSystemID","e4"},
            {"szCompany","e5"},
            {"szTechnicalSupport", "e6"},
            {"szPackageName", "e7"},
            {"iNumOfReaders", "e8"},
            {"dateStart", "e10"},
            {"dateFinish", "e11"},
            {"iNumOfClient", "e12"},
            {"iNumOfCardholders", "e13"},
            {"iNumOfController", "e15"},
            {"fAntipassback", "e18"},
            {"fVisitors", "e19"},
            {"fEmail", "e21"},
            {"fPeopleCounting", "e23"},
            {"iNumOfInputs", "e29"},
            {"iNumOfOutputs", "e30"},
            {"iCustomField", "e31"},
            {"fCSVImport", "e33"},
            {"fMacro", "e35"},
            {"fBadge", "e37"},
            {"iNumOfWebClients", "e40"},
            {"fUSBReader", "e41"},
            {"iNumOfActiveDirectories", "e42"},
            {"iNumOfCashRegisters", "e43"},
            {"iNumOfCameras", "e44"},
            {"fIgnoreMacAndSid", "e45"},
            {"iNumOfFederation", "e47"},
            {"smaExpirationDate", "e49"},
            {"szSmaNumber", "e50"},
            {"szSmaType", "e51"},
            {"szPurchaseOrderView", "e52"},
            {"szPurchaseOrderContent", "e53"},
            {"iNumOfIntrusionUnits", "e54"},
            {"WebSDK", "e55"},
            {"RemoteSecurityDesk", "e56"},
            {"AuxiliaryArchivers", "e57"},
            {"FailoverArchivers", "e58"},
            {"DVRInputs", "e59"},
            {"CCTVKeyboards", "e60"},
            {"EdgeAnalyticsCameras", "e61"},
            {"EntitySyncronizers", "e62"},
            {"CameraAudio", "e63"},
            {"ForensicSearch", "e64"},
            {"EdgeRecording", "e65"},
            {"FailoverDirectories", "e66"},
            {"PlanManagerBasic", "e67"},
            {"PlanManagerAdvancedMap", "e68"},
            {"PlanManagerGIS", "e69"},
            {"PlanManagerExtra", "e70"},
            {"AssetManagement", "e71"},
            {"PanoramicCameras", "e72"},
            {"CameraBlocking", "e74"},
            {"ThreatLevel", "e75"},
            {"CertificateThumbprint", "e76"},
            {"CertificateFolder", "e77"},
            {"PromotionCamerasList", "e78"},
            {"NumberOfPromotionCameras", "e79"},
            {"CustomCameraList", "e80"},
            {"CustomCameras", "e81"},
            {"RtspStreams", "e82"},
            {"HardwareAcceleration", "e83"},
            {"CameraManufacturersWhiteList", "e84"},
            {"UseCustomBranding", "e86"},
            {"ActiveDirectoryBindingDomainName", "e87"},
            {"ActiveDirectoryBindingDomainId", "e88"},
            {"ArchiverEncryption", "e89"},
            {"AdfsRolesCount", "e90"},
            {"AdditionalInformation", "e91"},
            {"SecurityCenterCompact", "e92"},
            {"FailoverArchiversPerArchiver", "e93"},
            {"SecurityCenterOnline", "e94"},
            {"CameraManufacturersBlackList", "e95"},
            {"PluginSdk", "e96"},
            {"MediaSdk", "e97"},
            {"KiwiModule", "e98"},
            {"PlanManagerArcGIS", "e99"},
            {"SmartCardEncoding", "e100"},
            {"RestrictedCamerasCount", "e102"},
            {"DynamicLicenceItems", "e103"},
            {"Charts", "e104"},
            {"PrivacyProtectionStreams", "e105"},
            {"iAutoVuMapping", "e400"},
            {"iAutoVuGeocoding", "e401"},
            {"bingExpirationDate", "e403"},
            {"iNumAutoVuExternalSystem", "e405"},
            {"iNumAutoVuFixedSharp", "e406"},
            {"iNumAutoVuLawEnforcement", "e407"},
            {"iNumAutoVuCityParkingEnforcement", "e408"},
            {"iNumAutoVuUniversityParkingEnforcement", "e409"},
            {"iNumAutoVuPatrollersWithMapInfo", "e410"},
            {"fXmlImportModule", "e411"},
            {"iNumAutoVuMlpiPatrollers", "e412"},
            {"iNumAutoVuParkingZones", "e413"},
            {"NumberOfMobileServers", "e500"},
            {"NumberOfMobiles", "e501"},
            {"MobileServerExtra", "e502"},
            {"Certificates", "e601"},
            {"SynergisFeaturesEnabled", "e900"},
            {"OmnicastFeaturesEnabled", "e901"},
            {"AutoVuFeaturesEnabled", "e902"},
            {"MobileServerFeaturesEnabled", "e903"},
            {"NumberOfIncidentManagers", "e550000"},
            {"NumberOfMCDataPoints", "e550002"},
            {"NumberOfMCOperatorConnections", "e550003"},
            {"NumberOfMCIncidentTypes", "e550004"},
            {"MissionControlDynamicDocumentManagement", "e550015"},
            {"NumberOfMCDynamicDocuments", "e550005"},
            {"MissionControlIncidentExport", "e550006"},
            {"MissionControlRulesEngine", "e550007"},
            {"NumberOfMCWorkflows", "e550008"},
            {"MissionControlIncidentLinking", "e550009"},
            {"NumberOfMCOperatingProcedures", "e550010"},
            {"NumberOfMCForms", "e550011"},
            {"MissionControlAdvancedReporting", "e550012"},
            {"NumberOfMCDynamicSOPs", "e550013"},
            {"MissionControlEscalationProcess", "e550014"},
            {"NumberOfMCSupervisors", "e550016"},
            {"NumberOfMCDashboards", "e550017"},
            {"NumberOfMCMobileUsers", "e550018"},
            {"MissionControlDashboard", "e550019"}
        };

        /// <summary>
        /// Log action.
        /// </summary>
        public static Action<string> LogHook { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public InstallHelper()
        {
            // Registering as a trace listener routes Trace output through Write and WriteLine into
            // Log. The two helper log events and the AssemblyResolve handler are static
            // subscriptions that stay attached until Dispose(true) removes them.
            Trace.Listeners.Add(this);
            ConfigurationFolderHelper.LogMessage += ProductUpgradeItemLogMessage;
            InstallationFolderHelper.LogMessage += ProductUpgradeItemLogMessage;
            ListenToResolveEvents();
        }

        /// <summary>
        /// With disposing false nothing is detached, so the static event subscriptions and the
        /// trace listener remain registered.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeResolveEventsHandlers();
                Trace.Listeners.Remove(this);
                ConfigurationFolderHelper.LogMessage -= ProductUpgradeItemLogMessage;
                InstallationFolderHelper.LogMessage -= ProductUpgradeItemLogMessage;
            }
        }

        private void DisposeResolveEventsHandlers()
        {
            AppDomain.CurrentDomain.AssemblyResolve -= ResolveEventHandler;
        }

        /// <summary>
        /// Hooks AssemblyResolve for the life of the domain or until Dispose; a failure to
        /// subscribe is only logged, so construction still completes.
        /// </summary>
        private void ListenToResolveEvents()
        {
            try
            {
                Log("Listening to Assembly Resolve Events");
                AppDomain.CurrentDomain.AssemblyResolve += ResolveEventHandler;
            }
            catch (Exception ex)
            {
                Log("An exception occurred when adding the AssemblyResolve event handler");
                Log(ex.Message);
            }
        }

        /// <summary>
        /// Handles the AssemblyResolve event of the <see cref="AppDomain"/>
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="System.ResolveEventArgs"/> instance containing the event data.</param>
        /// <returns>AssemblyName</returns>
        private static Assembly ResolveEventHandler(object sender, ResolveEventArgs args)
        {
            try
            {
                var assemblyName = new Regex(",.*").Replace(args.Name, string.Empty);
                var installPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // Only a DLL with that simple name sitting beside the executing assembly is
                // loaded; otherwise, or on any error, null is returned and the runtime's normal
                // resolution failure stands.
                if (installPath != null && File.Exists(Path.Combine(installPath, assemblyName + ".dll")))
                {
                    return Assembly.Load(assemblyName);
                }
            }
            catch (Exception ex)
            {
                Log("An exception occurred when trying to resolve the assembly mismatch");
                Log(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Same as SetDatabaseConfiguration but with credentials. The database name is read from
        /// the current Directory.gconfig before anything is written, so a missing file throws
        /// FileNotFoundException and nothing is updated.
        /// </summary>
        public void SetDatabaseConfigurationAzure(string databaseServerName, string username, string password, bool isDirectory)
        {
            SetFullDatabaseConfiguration(databaseServerName, GetDirectoryDatabaseName(), username, password, isDirectory);
        }

        /// <summary>
        /// Maps the type string, ignoring case, to a collector set: Server and DirectoryServer
        /// share the Server set, Client and Common have their own, and any other value is only
        /// logged. The argument checks throw inside the try, so like every other failure they end
        /// up in the log, and the result is always 0 because exitCode is never changed.
        /// </summary>
        public int CreateDataCollectorSet(string installationType, string installationPath)
        {
            SanitizeMsiString(ref installationType);
            SanitizeMsiString(ref installationPath);

            ExitCodes exitCode = ExitCodes.None;

            try
            {
                if (string.IsNullOrEmpty(installationType))
                    throw new ArgumentException("InstallationType should be set", "installationType");

                if (string.IsNullOrEmpty(installationPath))
                    throw new ArgumentException("InstallationPath should be set", "installationPath");

                Log(string.Format("CreateDataCollectorSet: Start, installationType = ({0})", installationType));

                if (installationType.Equals("Server", StringComparison.OrdinalIgnoreCase) ||
                    installationType.Equals("DirectoryServer", StringComparison.OrdinalIgnoreCase))
                {
                    // DirectoryServer contains the feature Server like Data Collector Set
                    Log("CreateDataCollectorSet: Creating Server DataCollectorSet...");
                    DataCollectorSetManager.Create(InstallationType.Server, installationPath);
                }
                else if (installationType.Equals("Client", StringComparison.OrdinalIgnoreCase))
                {
                    Log("CreateDataCollectorSet: Creating Client DataCollectorSet...");
                    DataCollectorSetManager.Create(InstallationType.Client, installationPath);
                }
                else if (installationType.Equals("Common", StringComparison.OrdinalIgnoreCase))
                {
                    Log("CreateDataCollectorSet: Creating Common DataCollectorSet...");
                    DataCollectorSetManager.Create(InstallationType.Common, installationPath);
                }
                else
                {
                    Log("CreateDataCollectorSet: No DataCollectorSet to create in \'" + installationType + "\' mode.");
                }
            }
            catch (Exception ex)
            {
                Log("CreateDataCollectorSet: DataCollectorSet not created.");
                Log("CreateDataCollectorSet: Exception: " + ex);
            }

            finally
            {
                Log("CreateDataCollectorSet: End");
            }

            return (int)exitCode;
        }

        /// <summary>
        /// Loads the media router and redirector app.config files into the static cache and copies
        /// their values into gconfig files through VideoUpgradesHelper. Each file has its own try
        /// blocks, so one missing file does not stop the other, and the method always returns 0.
        /// </summary>
        public int CacheConfigurationFiles(string installationPath)
        {
            SanitizeMsiString(ref installationPath);

            /* try to install log in msilog */
            /* append the date of the operation */
            Action<String> logToFile;

            try
            {
                // From here on every Log call in the process, not only those in this method,
                // writes into the installation folder's log.
                s_installLogPath = Path.Combine(installationPath, InstallLogName);
                // Handed to VideoUpgradesHelper as its logger. It writes straight to the file with
                // the same timestamp format as Log but skips LogHook, and an IO error here is
                // thrown to the helper rather than swallowed.
                logToFile = (string s) => System.IO.File.AppendAllText(s_installLogPath, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + ": " + s + Environment.NewLine);

                Log("Started CacheConfigurationFiles, path: " + installationPath);
                string[] configurationFileNames = new string[] { "LantedorMediaRouter.exe.config", "LantedorRedirector.exe.config" };

                foreach (string configurationFileName in configurationFileNames)
                {
                    try
                    {
                        s_cachedConfigurationFiles[configurationFileName] = XDocument.Load(Path.Combine(installationPath, configurationFileName));
                    }
                    catch (Exception ex)
                    {
                        Log(string.Format("CacheConfigurationFiles: Failed to cache configuration file {0} in context: {1}", configurationFileName, ex));
                    }

                    try
                    {
                        VideoUpgradesHelper.BackupAppConfigValuesToGconfig(configurationFileName, installationPath, logToFile);
                    }
                    catch (Exception ex)
                    {
                        Log(string.Format("CacheConfigurationFiles: Failed to cache configuration file {0} in gconfig: {1}", configurationFileName, ex));
                    }
                }
            }
            catch (Exception ex)
            {
                Log(string.Format("CacheConfigurationFiles: general failure: {0}", ex));
            }

            return 0;
        }

        /// <summary>
        /// Uses the same type mapping as CreateDataCollectorSet; installationPath is not checked.
        /// Failures are logged, and the result is always 0 because exitCode is never changed.
        /// </summary>
        public int DeleteDataCollectorSet(string installationType, string installationPath)
        {
            SanitizeMsiString(ref installationType);
            SanitizeMsiString(ref installationPath);

            ExitCodes exitCode = ExitCodes.None;

            try
            {
                if (string.IsNullOrEmpty(installationType))
                    throw new ArgumentException("installationType should be set", "installationType");

                Log(string.Format("DeleteDataCollectorSet: Start, installationType = ({0})", installationType));

                if (installationType.Equals("Server", StringComparison.OrdinalIgnoreCase) ||
                        installationType.Equals("DirectoryServer", StringComparison.OrdinalIgnoreCase))
                // DirectoryServer contains the feature Server like Data Collector Set
                {
                    Log("DeleteDataCollectorSet: Deleting Server DataCollectorSet...");
                    DataCollectorSetManager.Delete(InstallationType.Server, installationPath);
                }
                else if (installationType.Equals("Client", StringComparison.OrdinalIgnoreCase))
                {
                    Log("DeleteDataCollectorSet: Deleting Client DataCollectorSet...");
                    DataCollectorSetManager.Delete(InstallationType.Client, installationPath);
                }
                else if (installationType.Equals("Common", StringComparison.OrdinalIgnoreCase))
                {
                    Log("DeleteDataCollectorSet: Deleting Common DataCollectorSet...");
                    DataCollectorSetManager.Delete(InstallationType.Common, installationPath);
                }
                else
                {
                    Log("DeleteDataCollectorSet: No DataCollectorSet installed on " + installationType + " installation.");
                }
            }
            catch (Exception ex)
            {
                Log("DeleteDataCollectorSet: DataCollectorSet not created.");
                Log("DeleteDataCollectorSet: Exception: " + ex);
            }
            finally
            {
                Log("DeleteDataCollectorSet: End");
            }

            return (int)exitCode;
        }

        /// <summary>
        /// True for every type except Client and StratocastClient, compared ignoring case, so
        /// DirectoryServer, Common and unknown strings all count as server installs. A null
        /// argument throws NullReferenceException.
        /// </summary>
        private static bool IsServerInstallation(string installationType)
        {
            return
                !installationType.Equals("Client", StringComparison.OrdinalIgnoreCase)
                && !installationType.Equals("StratocastClient", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Backup database from install.
        /// <param name="databaseName"></param>
        /// <param name="serverName"></param>
        /// <param name="backupFolderPath"></param>
        /// </summary>
        public bool BackupDatabase(string databaseName, string serverName, string backupFolderPath)
        {
            SanitizeMsiString(ref databaseName);
            SanitizeMsiString(ref serverName);
            SanitizeMsiString(ref backupFolderPath);

            bool success = false;
            // These checks run before the try, so whatever they raise reaches the caller instead
            // of being logged.
            Guard.ArgumentNotNullOrEmptyString(databaseName, "databaseName");
            Guard.ArgumentNotNullOrEmptyString(serverName, "serverName");
            Guard.ArgumentNotNullOrEmptyString(backupFolderPath, "backupFolderPath");

            Log("BackupDatabase Start >>>");

            try
            {
                // A missing server or database is raised as an exception so the catch logs it and
                // false is returned; only BackupDB's own result can make the method return true.
                if (!TSqlDatabaseHelper.IsServerPresent(serverName)) throw new Exception(string.Format("Error while connecting to database server ({0})", serverName));
                if (!TSqlDatabaseHelper.IsDatabasePresent(serverName, databaseName)) throw new Exception(string.Format("Database does not exist ({0})", databaseName));

                Log("Getting backup file name...");
                var backupFileName = TSqlDatabaseHelper.GetBackupFilename(serverName, backupFolderPath, databaseName, true);
                Log("Backup file name: " + backupFileName);

                Log("Performing Backup...");
                success = TSqlDatabaseHelper.BackupDB(serverName, databaseName, backupFileName);
                Log(string.Format("Backup procedure was {0}", success ? "successful" : "unsuccessful"));
            }
            catch (Exception ex)
            {
                Log(ex.Message);
            }
            finally
            {
                Log("BackupDatabase End <<<");
            }

            return success;
        }

        /// <summary>
        /// Sets the automatic directory database upgrades.
        /// </summary>
        /// <returns>True if successfull.</returns>
        public bool SetAutomaticDirectoryDbUpgrades(bool enable)
        {
            // Writes StartupInformation/@UpgradeDatabase in the current GeneralSettings.gconfig.
            // GetElement creates StartupInformation under the root when it is absent, and XElement
            // stores a bool as lowercase "true" or "false". Any failure, including a missing file,
            // is logged and gives false.
            var success = false;

            Log("SetAutomaticDirectoryDBUpgrade Start >>>");

            try
            {
                var configDir = ConfigurationFolderHelper.CurrentConfigurationFolder;
                var generalSettingsConfigFilePath = Path.Combine(configDir, GeneralSettingsGConfigFileName);

                Log("Using config file: " + generalSettingsConfigFilePath);

                if (!File.Exists(generalSettingsConfigFilePath))
                {
                    throw new Exception(string.Format("Cannot configure directory db upgrade information; {0} file not found",
                                                       generalSettingsConfigFilePath));
                }

                Log("Opening XML document: " + generalSettingsConfigFilePath);
                XDocument generalSettingsConfigDoc = XDocument.Load(generalSettingsConfigFilePath);

                Log("Opening StartupInformation node.");
                XElement startupInfoNode = GetElement(generalSettingsConfigDoc, "StartupInformation");

                Log("Setting UpgradeDatabase Attribute to " + enable);
                startupInfoNode.SetAttributeValue("UpgradeDatabase", enable);

                Log("Saving configuration file changes");
                generalSettingsConfigDoc.Save(generalSettingsConfigFilePath);

                success = true;
            }
            catch (Exception ex)
            {
                Log(ex.Message);
            }
            finally
            {
                Log("SetAutomaticDirectoryDBUpgrade End <<<");
            }
            return success;
        }


        /// <summary>
        /// Sets the server information.
        /// </summary>
        /// <param name="webPort">The web port.</param>
        /// <param name="serverPort">The server port.</param>
        /// <param name="password">The password.</param>
        /// <returns>True if successfull.</returns>
        public bool SetServerInformation(int webPort, int serverPort, string password)
        {
            // Loading and saving are outside any try, so a malformed or locked file throws to the
            // caller. A missing file or lantedorServer node returns false before any change; past
            // that point the file is always saved, and success drops to false when webPort is out
            // of range or the password element is missing, while the other values are still
            // written.
            SanitizeMsiString(ref password);

            Log(string.Format("SetServerInformation Start >>> Web: {0} Server: {1}", webPort, serverPort));

            bool success = true;

            var configDir = ConfigurationFolderHelper.CurrentConfigurationFolder;
            var lantedorServerConfigFilePath = Path.Combine(configDir, LantedorServerGConfigFilename);

            Log("Using config file: " + lantedorServerConfigFilePath);

            if (!File.Exists(lantedorServerConfigFilePath))
            {
                Log("Cannot configure server informations; LantedorServer.gconfig file not found");
                return false;
            }

            var lantedorServerConfigDoc = new XmlDocument();
            lantedorServerConfigDoc.Load(lantedorServerConfigFilePath);

            var node = lantedorServerConfigDoc.SelectSingleNode(LantedorServerXPath);

            if (node == null)
            {
                Log("Could not find node configuration/lantedorServer in config.");
                return false;
            }

            // Example: webPort 70000 is logged and skipped, leaving httpPort as it was, while
            // serverPort and the password are still updated and saved.
            if (webPort < MinPort || webPort > MaxPort)
            {
                Log(string.Format("Invalid argument webPort: {0}. Value should be between {1} and {2}", webPort, MinPort, MaxPort));
                success = false;
            }
            else
            {
                var httpPortAttribute = node.Attributes["httpPort"];

                if (httpPortAttribute == null)
                {
                    httpPortAttribute = lantedorServerConfigDoc.CreateAttribute("httpPort");
                    node.Attributes.Append(httpPortAttribute);
                }

                Log("Setting httpPort");
                httpPortAttribute.Value = webPort.ToString();
            }

            // serverPort is written as given, with no range check, creating the attribute when it
            // is missing.
            var serverPortAttribute = node.Attributes["serverPort"];

            if (serverPortAttribute == null)
            {
                serverPortAttribute = lantedorServerConfigDoc.CreateAttribute("serverPort");
                node.Attributes.Append(serverPortAttribute);
            }

            Log("Setting serverPort");
            serverPortAttribute.Value = serverPort.ToString();

            node = lantedorServerConfigDoc.SelectSingleNode("configuration/lantedorServer/password");
            if (node == null)
            {
                Log("Could not find node configuration/lantedorServer/password in config.");
                success = false;
            }
            else
            {
                XmlAttribute passwordEncryptedAttribute = node.Attributes[DatabasePasswordEncryptedAttributeName];
                if (passwordEncryptedAttribute == null)
                {
                    passwordEncryptedAttribute = lantedorServerConfigDoc.CreateAttribute(DatabasePasswordEncryptedAttributeName);
                    node.Attributes.Append(passwordEncryptedAttribute);
                }

                Log("Reseting password...");
                // Marks the stored value as ciphertext; the password attribute set below holds the
                // AesEncryptor output, so the two attributes are always written together.
                passwordEncryptedAttribute.Value = "true";


                XmlAttribute passwordAttribute = node.Attributes[DatabasePasswordPasswordAttributeName];
                if (passwordAttribute == null)
                {
                    passwordAttribute = lantedorServerConfigDoc.CreateAttribute(DatabasePasswordPasswordAttributeName);
                    node.Attributes.Append(passwordAttribute);
                }

                Log("Setting password done.");
                passwordAttribute.Value = AesEncryptor.Default.Encrypt(password);
            }

            Log("Saving document");
            lantedorServerConfigDoc.Save(lantedorServerConfigFilePath);

            Log("SetServerInformation End <<<");
            return success;

        }

        /// <summary>
        /// The type is parsed ignoring case before any file is read; an unknown type returns false
        /// without touching anything.
        /// </summary>
        public bool SetAllowOnlyTrustedConnections(bool allowOnlyTrustedConnections, string installationType)
        {
            SanitizeMsiString(ref installationType);

            InstallationType type;
            if (!Enum.TryParse(installationType, true, out type))
            {
                Log("Unknown installation type " + installationType);
                return false;
            }
            try
            {
                Log("SetAllowOnlyTrustedConnections Start >>>");

                var configDir = ConfigurationFolderHelper.CurrentConfigurationFolder;
                var generalSettingsConfigFilePath = Path.Combine(configDir, GeneralSettingsGConfigFileName);

                Log("Using config file: " + generalSettingsConfigFilePath);
                if (!File.Exists(generalSettingsConfigFilePath))
                {
                    Log("GeneralSettings.gconfig file not found");
                    return false;
                }

                // IsAllowOnlyTrustedConnections later compares the previous installation's value
                // of this attribute against TrustedOnlyPolicy.
                string policy = allowOnlyTrustedConnections ? Constants.TrustedOnlyPolicy : Constants.TrustFirstUsePolicy;
                Log("Setting policy to " + policy);
                var generalSettingsConfigDoc = new XmlDocument();
                generalSettingsConfigDoc.Load(generalSettingsConfigFilePath);
                var node = generalSettingsConfigDoc.SelectSingleNode(TlsChannelXPath);

                XmlAttribute policyAttr;
                if (node == null)
                {
                    var configurationNode = generalSettingsConfigDoc.SelectSingleNode("configuration");
                    if (configurationNode == null)
                    {
                        Log("configuration node file not found");
                        return false;
                    }

                    // A missing tlsChannel is created directly under configuration, together with
                    // an empty policy attribute that is filled below.
                    node = generalSettingsConfigDoc.CreateNode(XmlNodeType.Element, "tlsChannel", "");
                    configurationNode.AppendChild(node);

                    policyAttr = generalSettingsConfigDoc.CreateAttribute("policy");
                    node.Attributes.Append(policyAttr);
                }
                else
                {
                    // A tlsChannel without a policy attribute gets one.
                    policyAttr = node.Attributes["policy"] ?? node.Attributes.Append(generalSettingsConfigDoc.CreateAttribute("policy"));
                }
                policyAttr.Value = policy;

                Log("Saving document");
                generalSettingsConfigDoc.Save(generalSettingsConfigFilePath);

                // Runs after the file is saved, so if the certificate cache upgrade throws, the
                // new policy is already on disk while the method returns false.
                CertificateCache.Upgrade(policy, type, Log);


                Log("SetAllowOnlyTrustedConnections End <<<");

                return true;
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Erases the persisted cache.
        /// </summary>
        public void Cleanup()
        {
            // Errors while erasing are logged and swallowed. The persisted cache is also where
            // Setup keeps its IsSetup flag.
            try
            {
                Log("Erasing the persisted cache.");
                PersistedCache.Erase();
            }
            catch (Exception ex)
            {
                Log(string.Format("Exception when cleaning the cache on disk. It won't be erased. {0}",
                                   ex));
            }
        }

        /// <summary>
        /// Setup method.
        /// </summary>
        public void Setup()
        {
            try
            {
                // The IsSetup flag is saved in the persisted cache, so a call that finds it
                // already set returns without backing up the configuration folder again.
                if (PersistedCache.Current.IsSetup)
                {
                    Log("Setup called twice! Ignoring the second one.");
                    return;
                }

                // backup previous configuration files if an installation is already present
                var configFolder = ConfigurationFolderHelper.CurrentConfigurationFolder;

                if (Directory.Exists(configFolder))
                {
                    Log("Configuration already exists: backup! " + configFolder);
                    ConfigurationFolderHelper.Backup(configFolder);
                }
                else
                {
                    Log("Configuration does not exist. Nothing needs to be done for: " + configFolder);
                }

                // The flag is set even when no configuration folder existed; if the backup above
                // throws, it is not set and a later call tries again.
                PersistedCache.Current.IsSetup = true;
                PersistedCache.Current.Save();
            }
            catch (Exception ex)
            {
                Log(string.Format("Exception when setup the installation . {0}", ex));
            }
        }


        /// <summary>
        /// Throws ArgumentException for an empty path or type before anything is read.
        /// </summary>
        public bool IsDirectoryServer(string installationType, string installationPath)
        {
            SanitizeMsiString(ref installationType);
            SanitizeMsiString(ref installationPath);

            if (string.IsNullOrEmpty(installationPath))
            {
                throw new ArgumentException("installation path should have been defined");
            }

            if (string.IsNullOrEmpty(installationType))
            {
                throw new ArgumentException("installationType should have been defined");
            }

            // Any type whose lowercase form contains "directoryserver" uses DirectoryServer; every
            // other string, Client included, looks up the last Server installation.
            var installationTypeReal = installationType.ToLowerInvariant().Contains("directoryserver") ? InstallationType.DirectoryServer : InstallationType.Server;

            // Ensure directory service is installed on the machine, if not configure the directory server in client mode (simple service)
            var previousVersion = ConfigurationFolderHelper.GetLastInstalledVersion(installationTypeReal, installationPath);
            var oldConfigFolderPath = ConfigurationFolderHelper.GetOldConfigurationFileLocations(previousVersion);
            var persistentGConfigFilename = Path.Combine(oldConfigFolderPath, PersistentServicesGConfigFilename);

            // Reads the previous version's persistent-services file; a missing or unreadable file
            // gives false.
            bool directoryServicePresent = IsDirectoryServicePresent(persistentGConfigFilename);
            Log(string.Format("IsDirectoryServer result={{{0}}} installationType={{{1}}} installationPath={{{2}}}"
                , directoryServicePresent
                , installationType ?? "NULL"
                , installationPath ?? "NULL"));

            return directoryServicePresent;
        }

        public bool SetExpansionServerInfo(string endpoint, string password)
        {
            SanitizeMsiString(ref endpoint);
            SanitizeMsiString(ref password);

            Log("SetExpansionServerInfo Start >>>");

            bool success = true;
            var configDir = ConfigurationFolderHelper.CurrentConfigurationFolder;
            var lantedorServerConfigFilePath = Path.Combine(configDir, LantedorServerGConfigFilename);

            Log("Using config file: " + lantedorServerConfigFilePath);

            if (!File.Exists(lantedorServerConfigFilePath))
            {
                Log("Cannot configure server informations; LantedorServer.gconfig file not found");
                return false;
            }

            var lantedorServerConfigDoc = new XmlDocument();
            lantedorServerConfigDoc.Load(lantedorServerConfigFilePath);

            // XmlDocument's string indexer returns the first child element with that name, which
            // here is the document element when it is named configuration.
            var node = lantedorServerConfigDoc["configuration"];
            if (node == null)
            {
                Log("Cannot configure server information. LantedorServer.gconfig xml content is not valid");
                return false;
            }

            var nodeDir = node["directoryInfo"];
            if (nodeDir == null)
            {
                nodeDir = lantedorServerConfigDoc.CreateElement("directoryInfo");
                node.AppendChild(nodeDir);
            }

            var directoryAttribute = nodeDir.Attributes["directory"];
            if (directoryAttribute == null)
            {
                directoryAttribute = lantedorServerConfigDoc.CreateAttribute("directory");
                nodeDir.Attributes.Append(directoryAttribute);
            }

            Log("Setting directory attribute");
            directoryAttribute.Value = endpoint;

            var nodePwd = nodeDir[DatabasePasswordPasswordAttributeName];
            if (nodePwd == null)
            {
                nodePwd = lantedorServerConfigDoc.CreateElement(DatabasePasswordPasswordAttributeName);
                nodeDir.AppendChild(nodePwd);
            }

            var passwordEncryptedAttribute = nodePwd.Attributes[DatabasePasswordEncryptedAttributeName];
            if (passwordEncryptedAttribute == null)
            {
                passwordEncryptedAttribute = lantedorServerConfigDoc.CreateAttribute(DatabasePasswordEncryptedAttributeName);
                nodePwd.Attributes.Append(passwordEncryptedAttribute);
            }

            Log("Reseting password...");
            passwordEncryptedAttribute.Value = "true";

            var passwordAttribute = nodePwd.Attributes[DatabasePasswordPasswordAttributeName];
            if (passwordAttribute == null)
            {
                passwordAttribute = lantedorServerConfigDoc.CreateAttribute(DatabasePasswordPasswordAttributeName);
                nodePwd.Attributes.Append(passwordAttribute);
            }

            Log("Setting password done.");
            passwordAttribute.Value = AesEncryptor.Default.Encrypt(password);

            Log("Saving document");
            lantedorServerConfigDoc.Save(lantedorServerConfigFilePath);

            Log("SetExpansionServerInfo End <<<");
            return success;

        }

        /// <summary>
        /// With the UpgradeOldSettings option this delegates to UpgradeSynergisSettings. Otherwise it first
        /// deploys the configuration for the type, then runs the steps for that type. The Common
        /// type deploys no configuration files. An unparsable type or option returns 0 without
        /// doing anything.
        /// </summary>
        public int InstallSynergisSettings(string installationTypeString, string synergisSettingsInstallationOption)
        {
            // Both strings are parsed ignoring case; an unknown or null value for either returns 0
            // without doing anything.
            SanitizeMsiString(ref installationTypeString);
            SanitizeMsiString(ref synergisSettingsInstallationOption);

            ExitCodes exitCode = ExitCodes.None;
            Log("InstallSynergisSettings: Start, installationType = (" + installationTypeString + ")");
            try
            {
                InstallationType installationType;
                if (!Enum.TryParse(installationTypeString, true, out installationType))
                {
                    Log("Unknown installation type " + installationTypeString + ". Returning from InstallSynergisSettings.");
                    return 0;
                }

                SynergisSettingsInstallationOption settingOptions;
                if (!Enum.TryParse(synergisSettingsInstallationOption, true, out settingOptions))
                {
                    Log("Unknown installation type " + synergisSettingsInstallationOption + ". Returning from InstallSynergisSettings.");
                    return 0;
                }

                // The UpgradeOldSettings path returns UpgradeSynergisSettings's exit code and
                // skips deployment entirely.
                if (settingOptions == SynergisSettingsInstallationOption.UpgradeOldSettings)
                {
                    return UpgradeSynergisSettings(installationTypeString);
                }

                var installPath = InstallationFolderHelper.CurrentInstallationRootFolder;
                SynergisConfigurationInstaller installer = null;

                // Only building the installer is guarded here. If ConvertInstallationType throws
                // for a type it does not map, such as UninstallCommon, the error is logged and
                // installer stays null, so nothing is deployed but the per-type steps below still
                // run. Exceptions from DeployConfiguration itself reach the outer catch and are
                // rethrown.
                try
                {
                    if (installationType != InstallationType.Common)
                    {
                        IConfigurationInstallationInfo configurationInstallationInfo
                                        = new ConfigurationInstallationInfo(installPath
                                                                                , ConvertInstallationType(installationType)
                                                                                , settingOptions);
                        ConfigurationFilesUpgradesLogger logger = new ConfigurationFilesUpgradesLogger(Log);
                        installer = new SynergisConfigurationInstaller(configurationInstallationInfo, logger);
                    }
                }
                catch (Exception ex)
                {
                    Log($"ConfigurationFiles will not be deployed for this installationType ({installationType}): {ex}");
                }

                installer?.DeployConfiguration();

                // Common contributes the event-log flag and Server the VertX flag, while Client
                // and DirectoryServer add nothing to the exit code. UninstallCommon has no case
                // here and is only logged.
                switch (installationType)
                {
                    case InstallationType.StratocastClient:
                    case InstallationType.Client:
                        if (RegistryHelper.IsUpgradeRequired)
                        {
                            UpgradeCurrentUserSettings();
                        }
                        SetCurrentPathInConfigFiles();
                        AddUrlAcl(@"http://+:6020/lantedor"); // Allow the server to talk to the client. GC-74132 Avigilon NVR async callback
                        AddUrlAcl(@"http://+:6021/lantedor"); // Allow the server to talk to the client. GC-74132 Avigilon NVR async callback
                        break;
                    case InstallationType.Server:
                        exitCode |= VerifyForVertxRegistrySettings();
                        break;
                    case InstallationType.DirectoryServer:
                        if (RegistryHelper.IsUpgradeRequired)
                        {
                            UpgradeLocalMachineSettings();
                        }
                        SetCurrentPathInConfigFiles();
                        break;
                    case InstallationType.Common:
                        exitCode |= UpdateEventLog();
                        CreatePerformanceCounters();
                        break;
                    default:
                        Log(string.Format("There's no installation steps defined for {0}. Add steps.", installationType));
                        break;
                }
            }
            catch (Exception ex)
            {
                Log("InstallSynergisSettings: Exception: " + ex);
                throw;
            }

            return (int)exitCode;
        }

        /// <summary>
        /// Unlike InstallSynergisSettings, an empty type throws ArgumentException inside the try,
        /// which is logged and rethrown to the caller.
        /// </summary>
        public int UpgradeSynergisSettings(string installationType)
        {
            SanitizeMsiString(ref installationType);

            ExitCodes exitCode = ExitCodes.None;

            try
            {
                if (string.IsNullOrEmpty(installationType))
                    throw new ArgumentException("installationType should be set", "installationType");

                Log("UpgradeSynergisSettings: Start, installationType = (" + installationType + ")");
                InstallationType installation;
                if (!Enum.TryParse(installationType, true, out installation))
                {
                    Log("Unknown installation type " + installationType + ". Returning from UpgradeSynergisSettings.");
                    return 0;
                }

                // The first upgrade of each type records the previous version and root folder in
                // the persisted cache; later calls for that type keep the entry already stored.
                var cache = PersistedCache.Current;
                if (!cache.Installations.ContainsKey(installation))
                {
                    var version = ConfigurationFolderHelper.GetLastInstalledVersion(installation);
                    var configPath = ConfigurationFolderHelper.GetOldConfigurationFileLocations(version);
                    // The root is the parent of the old configuration folder, so a configuration
                    // path of C:\App\ConfigurationFiles gives C:\App; an empty path gives null.
                    var root = string.IsNullOrEmpty(configPath) ? null : new DirectoryInfo(configPath)?.Parent?.FullName;
                    var info = new PersistedCache.InstallationInformation() { Version = version.ToString(2), Root = root };
                    cache.Installations.Add(installation, info);
                    cache.Save();
                }

                // Within each case, registry settings are copied before configuration files are
                // upgraded, and SetCurrentPathInConfigFiles runs after the upgrade, so its
                // AudioFolder value is the last one written.
                switch (installation)
                {
                    case InstallationType.StratocastClient:
                    case InstallationType.Client:
                        if (RegistryHelper.IsUpgradeRequired)
                        {
                            UpgradeCurrentUserSettings();
                        }
                        UpgradeConfigurationFiles(installation);
                        UpgradeOptionsFiles(installation);
                        UpgradeHealthMonitoringCacheFiles(installation);
                        SetCurrentPathInConfigFiles();
                        AddUrlAcl(@"http://+:6020/lantedor"); // Allow the server to talk to the client. GC-74132 Avigilon NVR async callback
                        AddUrlAcl(@"http://+:6021/lantedor"); // Allow the server to talk to the client. GC-74132 Avigilon NVR async callback                        
                        break;
                    case InstallationType.Server:
                        exitCode |= VerifyForVertxRegistrySettings();
                        UpgradeConfigurationFiles(installation);
                        UpgradeHealthMonitoringCacheFiles(installation);
                        break;
                    case InstallationType.DirectoryServer:
                        if (RegistryHelper.IsUpgradeRequired)
                        {
                            UpgradeLocalMachineSettings();
                        }
                        UpgradeConfigurationFiles(installation);
                        UpgradeHealthMonitoringCacheFiles(installation);
                        SetCurrentPathInConfigFiles();
                        break;
                    case InstallationType.Common:
                        exitCode |= UpdateEventLog();
                        CreatePerformanceCounters();
                        break;
                    // UninstallCommon removes the performance counter categories and every
                    // SynergisCache folder, and adds nothing to the exit code.
                    case InstallationType.UninstallCommon:
                        DeletePerformanceCounters();
                        CleanSynergisCacheFolder();
                        break;                        
                    default:
                        Log(string.Format("There's no upgrade steps defined for {0}. Add steps.", installation));
                        break;
                }
            }
            catch (Exception ex)
            {
                Log("UpgradeSynergisSettings: Exception: " + ex);
                throw;
            }
            finally
            {
                Log("UpgradeSynergisSettings: End");
            }

            return (int)exitCode;
        }

        /// <summary>
        /// Trims trailing null characters, so "Server\0\0" becomes "Server"; null stays null, and
        /// leading or embedded nulls are kept.
        /// </summary>
        private static void SanitizeMsiString(ref string value)
        {
            value = value?.TrimEnd('\x0');
        }

        /// <summary>
        /// The status returned by HttpSysHelper is only logged; this method does not act on it.
        /// </summary>
        private void AddUrlAcl(string prefix)
        {
            Log($"AddUrlAcl {prefix}....");
            var status = HttpSysHelper.AddUrlAcls(prefix, false);
            Log($"AddUrlAcl {prefix}->{status}");
        }

        #region <Registry upgrade functions>
        /// <summary>
        /// Returns VertxRegistryConfigDetected only when VertxConfig.gconfig is in neither the
        /// current configuration folder nor the installation root and a VertX registry key holding
        /// at least one value exists. The Wow6432Node path is tried first, then the native path.
        /// </summary>
        private ExitCodes VerifyForVertxRegistrySettings()
        {
            var configFilename = "VertxConfig.gconfig";
            var configPath = ConfigurationFolderHelper.CurrentConfigurationFolder;

            // if our new configuration file is present, then we don't need to bother anymore
            if (File.Exists(Path.Combine(configPath, configFilename)))
                return ExitCodes.None;

            // if our new configuration file is not present, and we're installing from an unpacked AIO, then it's OK as well!
            var installationPath = InstallationFolderHelper.CurrentInstallationRootFolder;
            if (File.Exists(Path.Combine(installationPath, configFilename)))
                return ExitCodes.None;

            using (RegistryKey vertxRegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Lantedor\Synergis 3.0\VertX")
                                                            ?? Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Lantedor\Synergis 3.0\VertX"))
            {
                if (vertxRegKey == null)
                    return ExitCodes.None;

                string[] valueNames = vertxRegKey.GetValueNames();

                if (valueNames.Length == 0)
                    return ExitCodes.None;
            }

            return ExitCodes.VertxRegistryConfigDetected;
        }

        #endregion

        /// <summary>
        /// Sets the database configuration.
        /// </summary>
        /// <param name="databaseServerName">Database Server's name.</param>
        public void SetDatabaseConfiguration(string databaseServerName)
        {
            // Shorthand for a non-directory install.
            SetDatabaseConfiguration(databaseServerName, false);
        }

        /// <summary>
        /// Sets the database configuration.
        /// </summary>
        /// <param name="databaseServerName">Database Server's name.</param>
        /// <param name="isDirectory">Is this install a directory install?</param>
        public void SetDatabaseConfiguration(string databaseServerName, bool isDirectory)
        {
            SanitizeMsiString(ref databaseServerName);

            // GetDirectoryDatabaseName reads the current Directory.gconfig and throws
            // FileNotFoundException when it is missing, even when isDirectory is false. The null
            // credentials leave any stored ones untouched.
            SetFullDatabaseConfiguration(databaseServerName, GetDirectoryDatabaseName(), null, null, isDirectory);
        }

        /// <summary>
        /// Asserts that the database is plugged correctly.
        /// </summary>
        /// <param name="databaseServerName"></param>
        /// <param name="databaseName"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="directoryInstalled"></param>
        public void SetFullDatabaseConfiguration(string databaseServerName, string databaseName, string username, string password, bool directoryInstalled)
        {
            // Every failure is logged and rethrown, and the end marker is logged either way.
            SanitizeMsiString(ref databaseServerName);
            SanitizeMsiString(ref databaseName);
            SanitizeMsiString(ref username);
            SanitizeMsiString(ref password);

            Log("SetDatabaseConfiguration: Start: databaseServerName=" + databaseServerName);
            try
            {
                SetDatabaseServerAndUser(databaseServerName, databaseName, username, password, directoryInstalled);
            }
            catch (Exception ex)
            {
                Log("SetDatabaseConfiguration: Exception: " + ex);
                throw;
            }
            finally
            {
                Log("SetDatabaseConfiguration: End");
            }
        }

        /// <summary>
        /// Returns the Instance attribute of configuration/Database in the current
        /// Directory.gconfig, or an empty string when that node is missing; a missing file throws
        /// FileNotFoundException.
        /// </summary>
        public string GetDirectoryDatabaseName()
        {
            var configFolder = ConfigurationFolderHelper.CurrentConfigurationFolder;
            return GetDirectoryDatabaseNode(configFolder, DatabaseInstanceAttributeName);
        }

        public string GetLastInstalledDirectoryDatabaseServer()
        {
            // Empty string when the previous Directory.gconfig has no Database Server attribute.
            return GetLastInstalledValue<string>(InstallationType.DirectoryServer, DirectoryGConfigFilename, DirectoryDatabaseServerXPath, "");
        }

        public int GetLastInstalledServerHttpPort()
        {
            // Gives 80 when the previous LantedorServer.gconfig has no httpPort or its text is not
            // an int, for example "80a".
            return GetLastInstalledValue<int>(InstallationType.Server, LantedorServerGConfigFilename, LantedorServerHttpPortXPath, 80);
        }

        public string GetLastCollectionPolicy()
        {
            // Gives "Off" when the previous GeneralSettings.gconfig has no collectionPolicy.
            return GetLastInstalledValue<string>(InstallationType.DirectoryServer, GeneralSettingsGConfigFileName, "configuration/confidentiality/@collectionPolicy", "Off");
        }

        public string GetDefaultDatabaseServer()
        {
            return GetLastInstalledValue<string>(InstallationType.Server, LantedorServerGConfigFilename, DefaultDatabaseServerXPath, DefaultDatabaseInstanceName);
        }

        public bool IsAllowOnlyTrustedConnections()
        {
            // Compared ignoring case with TrustedOnlyPolicy; a missing attribute falls back to
            // TrustFirstUsePolicy and therefore gives false.
            return Constants.TrustedOnlyPolicy.Equals(GetLastInstalledValue<string>(InstallationType.Server, GeneralSettingsGConfigFileName, "configuration/tlsChannel/@policy", Constants.TrustFirstUsePolicy), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Always returns "PrimaryDirectory", whatever was installed before.
        /// </summary>
        public string GetLastServerKind()
        {
            return "PrimaryDirectory";
        }


        /// <summary>
        /// Resolves the configuration folder of the last installed version of the type and reads
        /// one XPath from a gconfig file there. A missing file throws FileNotFoundException instead
        /// of returning the default; a missing node, or text that Convert.ChangeType cannot turn
        /// into T, returns the default. Example: with T int, node text "8080" returns 8080, while
        /// "abc" logs the conversion error and returns the default. ChangeType uses the current
        /// culture.
        /// </summary>
        private T GetLastInstalledValue<T>(InstallationType installationType, string gconfigFile, string xpath, T defaultValue = default(T))
        {
            var lastConfigVersion = ConfigurationFolderHelper.GetLastInstalledVersion(installationType);
            var oldConfigFolderPath = ConfigurationFolderHelper.GetOldConfigurationFileLocations(lastConfigVersion);
            var configFilePath = Path.Combine(oldConfigFolderPath, gconfigFile);

            Log($"GetLastInstalledValue: LastVer: {lastConfigVersion} LastPath: [{oldConfigFolderPath}] GConfig: [{gconfigFile}] XPath: [{xpath}]");
            if (!File.Exists(configFilePath))
            {
                Log("File does not exist: " + configFilePath);
                throw new FileNotFoundException("File does not exist: " + configFilePath);
            }

            var configDoc = new XmlDocument();
            configDoc.Load(configFilePath);

            var node = configDoc.SelectSingleNode(xpath);
            if (node != null)
            {
                try
                {
                    var value = (T)Convert.ChangeType(node.InnerText, typeof(T));
                    Log($"The value was {value}");
                    return value;
                }
                catch (Exception ex)
                {
                    Log($"ERROR: Failed to convert {node.InnerText} to {typeof(T).Name}: {ex.Message}");
                }
            }

            Log(
                $"Failed to get the existing http port. Node {xpath} does not exist in file {configFilePath} or it is invalid. Using default value {defaultValue}");
            return defaultValue;
        }

        /// <summary>
        /// Reads one attribute of configuration/Database in the Directory.gconfig of the given
        /// folder. Only a missing file (thrown) and a missing Database node (empty string) are
        /// handled; the attribute itself must exist.
        /// </summary>
        private string GetDirectoryDatabaseNode(string configFolder, string attrName)
        {
            var directoryGconfigFilename = Path.Combine(configFolder, DirectoryGConfigFilename);

            Log("Getting directory database name from file " + directoryGconfigFilename);

            if (!File.Exists(directoryGconfigFilename))
            {
                Log(string.Format("Failed to get directory database name. File {0} does not exist.", directoryGconfigFilename));
                throw new FileNotFoundException(string.Format("File {0} does not exist.", directoryGconfigFilename));
            }

            var directoryGconfigDoc = new XmlDocument();
            directoryGconfigDoc.Load(directoryGconfigFilename);

            var node = directoryGconfigDoc.SelectSingleNode(DatabaseXPath);
            if (node == null)
            {
                Log(string.Format("Failed to get directory database name. Node {0} does not exist on file {1}.", DatabaseXPath, directoryGconfigFilename));
                return string.Empty;
            }

            var attribute = node.Attributes[attrName];
            return attribute.Value;
        }

        /// <summary>
        /// Each of these four getters returns one field of the backup information for the previous
        /// directory installation.
        /// </summary>
        public string GetLastDatabaseBackupDate()
        {
            return GetLastDatabaseBackupInfo("LastBackupDate");
        }

        public string GetLastDiffDatabaseBackupDate()
        {
            return GetLastDatabaseBackupInfo("LastDiffBackupDate");
        }

        public string GetLastDatabaseLogBackupDate()
        {
            return GetLastDatabaseBackupInfo("LastLogBackupDate");
        }

        public string GetLastDatabaseBackupInfoRetrievalDate()
        {
            return GetLastDatabaseBackupInfo("RetrievalDate");
        }

        /// <summary>
        /// Prefers the DatabaseBackupInfo.xml in the previous version's configuration folder,
        /// returning the text of BackupInfo/&lt;nodeName&gt; or an empty string when that node is
        /// absent. Without the file it queries the directory database on the previous server using
        /// Windows authentication. Errors while reading files or connecting propagate to the
        /// caller.
        /// </summary>
        private string GetLastDatabaseBackupInfo(string nodeName)
        {
            var lastConfigVersion = ConfigurationFolderHelper.GetLastInstalledVersion(InstallationType.DirectoryServer);
            var oldConfigFolderPath = ConfigurationFolderHelper.GetOldConfigurationFileLocations(lastConfigVersion);
            var backupFilePath = Path.Combine(oldConfigFolderPath, BackupInfoFileName);

            if (File.Exists(backupFilePath))
            {
                var xmltext = AtomicFile.ReadAllText(backupFilePath);
                var xmldoc = new XmlDocument();
                xmldoc.LoadXml(xmltext);
                string toFind = "BackupInfo/" + nodeName;
                XmlNode resultNode = xmldoc.SelectSingleNode(toFind);
                if (resultNode == null)
                {
                    Log(string.Format("Failed to get backup date info. Node {0} does not exist in file {1}.", toFind, backupFilePath));
                    return string.Empty;
                }

                return resultNode.InnerText;
            }

            var databaseName = GetDirectoryDatabaseNode(oldConfigFolderPath, DatabaseInstanceAttributeName);

            // The 10-second ConnectTimeout bounds how long an unreachable server holds up the
            // call.
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = GetLastInstalledDirectoryDatabaseServer(),
                InitialCatalog = databaseName,
                // Pool settings as defined in DatabaseSettings.gconfig
                Pooling = true,
                MinPoolSize = 20,
                PersistSecurityInfo = false,
                MultipleActiveResultSets = true,
                ConnectTimeout = 10,
                IntegratedSecurity = true
            };

            string result;
            using (var connection = new SqlConnection(builder.ConnectionString))
            {
                connection.Open();
                DatabaseLastBackupInfo info = TSqlDatabaseHelper.GetDatabaseBackupInfo(connection, databaseName);

                switch (nodeName)
                {
                    case "LastBackupDate":
                        {
                            // Null means nothing is known ("Unknown") and DateTime.MinValue means
                            // no backup was ever taken ("Never"); any other date is formatted with
                            // the current culture.
                            result = info.LastBackupDate == null ? "Unknown" : (info.LastBackupDate == DateTime.MinValue ? "Never" : info.LastBackupDate.ToString());
                            break;
                        }
                    case "LastDiffBackupDate":
                        {
                            result = info.LastDiffBackupDate == null ? "Unknown" : (info.LastDiffBackupDate == DateTime.MinValue ? "Never" : info.LastDiffBackupDate.ToString());
                            break;
                        }
                    case "LastLogBackupDate":
                        {
                            result = info.LastLogBackupDate == null ? "Unknown" : (info.LastLogBackupDate == DateTime.MinValue ? "Never" : info.LastLogBackupDate.ToString());
                            break;
                        }
                    case "RetrievalDate":
                        {
                            result = info.RetrievalDate.ToString();
                            break;
                        }
                    // Unknown names give an empty string; the four public getters only pass names
                    // that have a case.
                    default:
                        result = string.Empty;
                        break;
                }
            }

            return result;
        }

        public bool SetAutomaticDirectoryDbBackup(bool enable)
        {
            var success = false;

            Log("SetAutomaticDirectoryDBBackup Start >>>");

            try
            {
                var configDir = ConfigurationFolderHelper.CurrentConfigurationFolder;
                var generalSettingsConfigFilePath = Path.Combine(configDir, GeneralSettingsGConfigFileName);

                Log("Using config file: " + generalSettingsConfigFilePath);

                if (!File.Exists(generalSettingsConfigFilePath))
                {
                    throw new Exception(string.Format("Cannot configure directory db backup information; {0} file not found",
                                                       generalSettingsConfigFilePath));
                }

                Log("Opening XML document: " + generalSettingsConfigFilePath);
                XDocument generalSettingsConfigDoc = XDocument.Load(generalSettingsConfigFilePath);

                Log("Opening StartupInformation node.");
                XElement startupInfoNode = GetElement(generalSettingsConfigDoc, "StartupInformation");

                Log("Setting BackupDatabase Attribute to " + enable);
                startupInfoNode.SetAttributeValue("BackupDatabase", enable);

                Log("Saving configuration file changes");
                generalSettingsConfigDoc.Save(generalSettingsConfigFilePath);

                success = true;
            }
            catch (Exception ex)
            {
                Log(ex.Message);
            }
            finally
            {
                Log("SetAutomaticDirectoryDBBackup End <<<");
            }

            return success;
        }

        /// <summary>
        /// Sets the web activation URL of the current license.
        /// </summary>
        /// <param name="webActivationUrl">The web activation URL</param>
        public void SetLicensingConfiguration(string webActivationUrl)
        {
            // Failures are logged and rethrown; a missing license file is not one of them, since
            // SetWebActivationUrl only logs it.
            SanitizeMsiString(ref webActivationUrl);

            Log("SetWebActivationUrl: Start: webActivationUrl=" + webActivationUrl);
            try
            {
                SetWebActivationUrl(webActivationUrl);
            }
            catch (Exception ex)
            {
                Log("SetLicensingConfiguration: Exception: " + ex);
                throw;
            }
            finally
            {
                Log("SetLicensingConfiguration: End");
            }
        }

        /// <summary>
        /// new CultureInfo throws CultureNotFoundException for an unknown name, and nothing here
        /// catches it.
        /// </summary>
        public void SaveCulture(string cultureName)
        {
            SanitizeMsiString(ref cultureName);
            Log("SaveCulture: Start: cultureName=" + cultureName);
            Lantedor.Sentinel.Resources.TBaseResource.SaveCulture(new CultureInfo(cultureName));
        }

        /// <summary>
        /// Writes one attribute on a direct child of the root of the current
        /// GeneralSettings.gconfig, creating the element when needed. XElement.SetAttributeValue
        /// removes the attribute when value is null and writes a bool as "true" or "false". Returns
        /// false and logs on any failure.
        /// </summary>
        private bool SetGeneralSettingsElementAttributeValue(string element, string attribute, object value)
        {
            var success = false;

            Log("SetGeneralSettingsElementAttributeValue Start >>>"+element+" "+attribute+" "+(value != null ? value.ToString() : null));

            try
            {
                var configDir = ConfigurationFolderHelper.CurrentConfigurationFolder;
                var generalSettingsConfigFilePath = Path.Combine(configDir, GeneralSettingsGConfigFileName);

                Log("Using config file: " + generalSettingsConfigFilePath);

                if (!File.Exists(generalSettingsConfigFilePath))
                {
                    throw new Exception(string.Format("Cannot set DeactivateVideoUnitBasicAuthentication information; {0} file not found",
                                                       generalSettingsConfigFilePath));
                }

                Log("Opening XML document: " + generalSettingsConfigFilePath);
                XDocument generalSettingsConfigDoc = XDocument.Load(generalSettingsConfigFilePath);

                Log("Opening videoUnitConnection node.");
                XElement elementNode = GetElement(generalSettingsConfigDoc, element);

                elementNode.SetAttributeValue(attribute, value);

                Log("Saving configuration file changes");
                generalSettingsConfigDoc.Save(generalSettingsConfigFilePath);

                success = true;
            }
            catch (Exception ex)
            {
                Log(ex.Message);
            }
            finally
            {
                Log("SetGeneralSettingsElementAttributeValue End <<<");
            }

            return success;
        }

        /// <summary>
        /// Sets whether video units refuse basic authentication by default.
        /// </summary>
        /// <returns>True if successfull.</returns>
        public bool DeactivateVideoUnitBasicAuthentication(bool deactivateBasicAuthentication)
        {
            var success = false;

            Log("DeactivateVideoUnitBasicAuthentication Start >>>");

            // Stores the flag as refuseBasicAuthenticationDefault on videoUnitConnection.
            success = this.SetGeneralSettingsElementAttributeValue("videoUnitConnection", "refuseBasicAuthenticationDefault", deactivateBasicAuthentication);

            Log("DeactivateVideoUnitBasicAuthentication End >>>");
            return success;
        }

        /// <summary>
        /// Gets whether basic authentication flag has been set before during installation.
        /// </summary>
        /// <returns>True if the flag is set.</returns>
        public bool IsRefuseBasicAuthenticationSet(string installationType, string installationPath)
        {
            // The argument checks below run before the try and throw. The method reports only
            // whether the attribute exists in the previous version's GeneralSettings.gconfig, not
            // its value, so refuseBasicAuthenticationDefault="false" still returns true; a missing
            // file or any read error gives false.
            SanitizeMsiString(ref installationType);
            SanitizeMsiString(ref installationPath);

            Log("IsRefuseBasicAuthenticationSet Start >>>");

            if (string.IsNullOrEmpty(installationPath))
            {
                throw new ArgumentException("installation path should have been defined");
            }

            if (string.IsNullOrEmpty(installationType))
            {
                throw new ArgumentException("installationType should have been defined");
            }

            // Same type mapping as IsDirectoryServer: anything containing "directoryserver" looks
            // up DirectoryServer, the rest Server.
            var installationTypeReal = installationType.ToLowerInvariant().Contains("directoryserver") ? InstallationType.DirectoryServer : InstallationType.Server;

            var previousVersion = ConfigurationFolderHelper.GetLastInstalledVersion(installationTypeReal, installationPath);
            var oldConfigFolderPath = ConfigurationFolderHelper.GetOldConfigurationFileLocations(previousVersion);

            try
            {
                var generalSettingsConfigFilePath = Path.Combine(oldConfigFolderPath, GeneralSettingsGConfigFileName);
                Log("Using config file: " + generalSettingsConfigFilePath);

                if (!File.Exists(generalSettingsConfigFilePath))
                {
                    throw new Exception(string.Format("Cannot verify if RefuseBasicAuthentication is set; {0} file not found",
                                                       generalSettingsConfigFilePath));
                }

                Log("Opening XML document: " + generalSettingsConfigFilePath);
                XDocument generalSettingsConfigDoc = XDocument.Load(generalSettingsConfigFilePath);

                Log("Opening videoUnitConnection node.");
                XElement videoUnitConnectionNode = GetElement(generalSettingsConfigDoc, "videoUnitConnection");
                if (videoUnitConnectionNode == null)
                    return false;

                XAttribute refuseBasicAuthenticationSetting = videoUnitConnectionNode.Attribute("refuseBasicAuthenticationDefault");

                return refuseBasicAuthenticationSetting != null;
            }
            catch (Exception ex)
            {
                Log(ex.Message);
            }
            finally
            {
                Log("IsRefuseBasicAuthenticationSet End <<<");
            }

            return false;
        }

        /// <summary>
        /// Sets whether video streams use a secure connection by default.
        /// </summary>
        /// <returns>True if successfull.</returns>
        public bool ForceActivateRtsps(bool activateRtsps)
        {
            var success = false;

            Log("ForceActivateRtsps Start >>>");

            // Stores the flag as useSecureConnectionDefault on videoStreamSecurity.
            success = this.SetGeneralSettingsElementAttributeValue("videoStreamSecurity", "useSecureConnectionDefault", activateRtsps);

            Log("ForceActivateRtsps End >>>");
            return success;
        }

        public bool AddPluginRole(string pluginTypeGuid)
        {
            SanitizeMsiString(ref pluginTypeGuid);

            // Parsed before the try, so a malformed string throws FormatException to the caller.
            Guid pluginTypeGuidParsed = new Guid(pluginTypeGuid);

            var success = false;

            Log("AddPluginRole Start >>>");

            try
            {
                var configDir = ConfigurationFolderHelper.CurrentConfigurationFolder;
                var generalSettingsConfigFilePath = Path.Combine(configDir, GeneralSettingsGConfigFileName);

                Log("Using config file: " + generalSettingsConfigFilePath);

                if (!File.Exists(generalSettingsConfigFilePath))
                {
                    throw new Exception(string.Format("Cannot add plugin creation information; {0} file not found",
                                                       generalSettingsConfigFilePath));
                }

                Log("Opening XML document: " + generalSettingsConfigFilePath);
                XDocument lantedorConfigDoc = XDocument.Load(generalSettingsConfigFilePath);

                Log("Opening StartupInformation node.");
                XElement startupInfoNode = GetElement(lantedorConfigDoc, "StartupInformation");

                XElement pluginRolesNode = startupInfoNode.Element("PluginRolesCreation");
                if (pluginRolesNode == null)
                {
                    pluginRolesNode = new XElement("PluginRolesCreation");
                    startupInfoNode.Add(pluginRolesNode);
                }

                // Only the first add element is reused and its Type attribute overwritten, so a
                // second call with another GUID replaces the earlier role instead of adding one.
                XElement pluginRolesElementNode = pluginRolesNode.Element("add");
                if (pluginRolesElementNode == null)
                {
                    pluginRolesElementNode = new XElement("add");
                    pluginRolesNode.Add(pluginRolesElementNode);
                }

                Log("Adding role " + pluginTypeGuidParsed + " for automatic creation.");
                pluginRolesElementNode.SetAttributeValue("Type", pluginTypeGuidParsed);

                Log("Saving configuration file changes");
                lantedorConfigDoc.Save(generalSettingsConfigFilePath);

                success = true;
            }
            catch (Exception ex)
            {
                Log(ex.Message);
            }
            finally
            {
                Log("AddPluginRole End <<<");
            }

            return success;
        }

        /// <summary>
        /// Writes the patroller options file and disables hardware acceleration in the patroller configuration.
        /// </summary>
        /// <param name="installationPath">Installation path.</param>
        /// <param name="patrollerType">Type of patroller to be installed.</param>
        public void CreateOrUpdatePatrollerSettings(string installationPath, int patrollerType)
        {
            SanitizeMsiString(ref installationPath);

            // Stays Guid.Empty when no readable ApplicationGuid exists in the old options file.
            Guid applicationGuid = Guid.Empty;
            try
            {
                if (string.IsNullOrEmpty(installationPath))
                {
                    throw new ArgumentException("InstallationPath should be set", "installationPath");
                }

                Log(string.Format("CreateOrUpdatePatrollerSettings: Starting. \n\r InstallationPath = {0} \n\r PatrollerType = {1} \n\r", installationPath, patrollerType));

                var optionsFileName = Path.Combine(installationPath, "Options.config");

                // The old file is read only to recover its ApplicationGuid; load or parse failures
                // are logged and the rewrite still goes ahead.
                if (File.Exists(optionsFileName))
                {
                    try
                    {
                        var doc = new XmlDocument();
                        doc.Load(optionsFileName);
                        var node = (XmlElement)doc.SelectSingleNode("//appSettings/add[@key='ApplicationGuid']");

                        if (node != null)
                        {
                            try
                            {
                                applicationGuid = new Guid(node.Attributes["value"].Value);
                            }
                            catch (Exception ex)
                            {
                                Log(string.Format("CreateOrUpdatePatrollerSettings: Unable to fetch Application Guid from existing config file. \n\r Exception: {0}", ex));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log(string.Format("CreateOrUpdatePatrollerSettings: Unable to load or parse existing config file. \n\r Exception: {0}", ex));
                    }
                }

                XmlTextWriter textWriter = null;
                try
                {
                    // FileMode.Create truncates, so the file is rewritten with exactly two
                    // appSettings entries, Options and ApplicationGuid; any other entries in the
                    // old file are dropped.
                    textWriter = new XmlTextWriter(new FileStream(optionsFileName, FileMode.Create, FileAccess.Write), Encoding.UTF8);

                    textWriter.Formatting = Formatting.Indented;
                    textWriter.WriteStartDocument();
                    textWriter.WriteStartElement("configuration");
                    textWriter.WriteStartElement("appSettings");
                    textWriter.WriteStartElement("add");
                    textWriter.WriteAttributeString("key", "Options");
                    textWriter.WriteAttributeString("value", patrollerType.ToString());
                    textWriter.WriteEndElement();
                    textWriter.WriteStartElement("add");
                    textWriter.WriteAttributeString("key", "ApplicationGuid");
                    textWriter.WriteAttributeString("value", applicationGuid.ToString());
                    textWriter.WriteEndElement();
                    textWriter.WriteEndElement();
                    textWriter.WriteEndElement();
                    textWriter.Flush();
                }
                finally
                {
                    if (textWriter != null)
                    {
                        textWriter.Close();
                    }
                }

                // A missing or unreadable App.Patroller.config throws and is rethrown, after
                // Options.config has already been rewritten.
                try
                {
                    var configDir = ConfigurationFolderHelper.CurrentConfigurationFolder;
                    var configFilePath = Path.Combine(configDir, "App.Patroller.config");

                    Log("Opening XML document: " + configFilePath);
                    XDocument appConfigDoc = XDocument.Load(configFilePath);

                    Log("Opening Presentation node.");
                    XElement presentationNode = GetElement(appConfigDoc, "Presentation");

                    Log("Setting DisableHardwareAcceleration Attribute to True");
                    presentationNode.SetAttributeValue("DisableHardwareAcceleration", true);

                    Log("Saving configuration file changes");
                    appConfigDoc.Save(configFilePath);
                }
                catch (Exception ex)
                {
                    Log("CreateOrUpdatePatrollerSettings: Exception: " + ex);
                    throw;
                }

                // Event log cleanup runs last; its exit code is not returned by this method.
                UpdateEventLog();
            }
            catch (Exception ex)
            {
                Log("CreateOrUpdatePatrollerSettings: Exception: " + ex);
                throw;
            }

            finally
            {
                Log("CreateOrUpdatePatrollerSettings: End");
            }
        }

        /// <summary>
        /// Returns 0 when any active TCP listener already uses the port and 1 otherwise. Only
        /// listening TCP endpoints are checked, so UDP use and outgoing connections on that port do
        /// not count.
        /// </summary>
        public int IsPortAvailable(int port)
        {
            IPGlobalProperties props = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] activeListeners = props.GetActiveTcpListeners();
            foreach (IPEndPoint ep in activeListeners)
            {
                if (ep.Port == port)
                    return 0;
            }
            return 1;
        }

        /// <summary>
        /// Copies an embedded resource to the specified location
        /// </summary>
        /// <param name="assembly">The assembly where the embedded resource is present</param>
        /// <param name="sourceFileName">The logical name of the file.</param>
        /// <param name="targetFileFullPath"> The target file location</param>
        /// <returns>True if the file was copied successfully </returns>
        public static bool CopyResourceFile(Assembly assembly, string sourceFileName, string targetFileFullPath)
        {
            if (string.IsNullOrEmpty(sourceFileName))
            {
                throw new ArgumentNullException("sourceFileName");
            }

            if (string.IsNullOrEmpty(targetFileFullPath))
            {
                throw new ArgumentNullException("targetFileFullPath");
            }

            // Matching is by suffix and takes the first resource whose name ends with
            // sourceFileName, so a full resource name, as CopyConfigurationFiles passes, selects
            // that exact resource; no match makes First throw InvalidOperationException.
            var resourceFiles = assembly.GetManifestResourceNames();
            var resourceFileNotFoundMessage = string.Format("No Embedded resource files exist in assembly {0}.", assembly);

            if (resourceFiles == null || resourceFiles.Length == 0)
            {
                Log(resourceFileNotFoundMessage);
                throw new Exception(resourceFileNotFoundMessage);
            }

            // check if file name exist in list of file names
            string sourceFilePath = resourceFiles.Where(resourceName => resourceName.EndsWith(sourceFileName)).First();

            if (string.IsNullOrEmpty(sourceFilePath))
            {
                var sourceFileNotFoundMessage = string.Format("Embedded resource file {0} not found.", sourceFileName);
                Log(sourceFileNotFoundMessage);
                throw new Exception(sourceFileNotFoundMessage);
            }

            // Copy the resource file
            using (Stream resourceFileStream = assembly.GetManifestResourceStream(sourceFilePath))
            {
                // The target is created or truncated first, then the resource is copied as one
                // buffer sized from the stream's length.
                using (FileStream targetFileStream = new FileStream(targetFileFullPath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    if (resourceFileStream != null && resourceFileStream.CanRead)
                    {
                        var resourceFileLength = (int)resourceFileStream.Length;
                        var fileContents = new byte[resourceFileStream.Length];
                        resourceFileStream.Read(fileContents, 0, resourceFileLength);
                        targetFileStream.Write(fileContents, 0, resourceFileLength);
                    }
                }
            }

            // True whenever no exception was thrown.
            return true;
        }

        /// <summary>
        /// Sets the previous installation path.
        /// </summary>
        /// <param name="previousPath">The installation path.</param>
        /// <param name="previousVersion">The version of the installation.</param>
        /// <param name="installationType">The installation type</param>
        /// <returns>
        /// True if successfull.
        /// </returns>
        public bool SetPreviousInstallationPath(string previousPath, string previousVersion, string installationType)
        {
            SanitizeMsiString(ref previousPath);
            SanitizeMsiString(ref previousVersion);
            SanitizeMsiString(ref installationType);

            // When no version is given, it is taken from the folder name. "Lantedor Security Center
            // 5.10" gives "5.10". A name with no minor part, "Lantedor Security Center 6", gives
            // "6.0".
            if (string.IsNullOrEmpty(previousVersion) && !string.IsNullOrEmpty(previousPath))
            {
                // The $ anchor requires the version at the very end of the path, so a trailing
                // backslash makes the match fail and the method return false.
                Regex regex = new Regex(
                    @"Lantedor Security Center (?<majorbuild>\d+)(\.(?<minorbuild>\d+))?$",
                    RegexOptions.Compiled | RegexOptions.CultureInvariant);

                var match = regex.Match(previousPath);
                if (match.Success)
                {
                    previousVersion = $"{match.Groups["majorbuild"].Value}.{(match.Groups["minorbuild"].Success ? match.Groups["minorbuild"].Value : "0")}";
                    Log($"SetPreviousInstallationPath: previousPath ({previousPath}) is set and computed the previousVersion ({previousVersion})");
                }
                else
                {
                    Log($"SetPreviousInstallationPath: previousPath ({previousPath}) is set but unable to compute the previousVersion");
                    return false;
                }
            }

            Log("The path for version " + previousVersion + " was " + previousPath + ". Installation type: " + installationType);

            // Version.Parse needs at least major and minor, so an explicit previousVersion of "6"
            // throws ArgumentException while the path-derived "6.0" parses; "5.10" gives Major 5,
            // Minor 10.
            var version = Version.Parse(previousVersion);
            // These are the overrides UpgradeConfigurationFiles looks up: the type maps to this
            // version and the version maps to this path, so this call has to come before
            // UpgradeSynergisSettings for the configuration-file upgrade to run.
            ConfigurationFolderHelper.InstallationDirectoryOverrides[version] = previousPath;
            if (!string.IsNullOrEmpty(installationType))
            {
                InstallationType repairInstallationType;
                // Parsed case-sensitively here, unlike the other entry points, so "server" instead
                // of "Server" records the path but not the version for the type.
                if (Enum.TryParse(installationType, out repairInstallationType))
                {
                    ConfigurationFolderHelper.LastInstalledVersionsOverrides[repairInstallationType] = version;
                }
            }

            return true;
        }

        public string GetLicenseFeatureInPreviousInstallation(string featureName)
        {
            SanitizeMsiString(ref featureName);

            // Always throws NotSupportedException after trimming its argument.
            throw new NotSupportedException();
        }

        /// Ensure directory service is installed on the machine, if not configure the directory server in client mode
        private bool IsDirectoryServicePresent(string persistentServicesFile)
        {
            // True as soon as one add entry has serviceDomainId DirectoryDomain, compared ignoring
            // case. Every failure, including a missing file or an add element without that
            // attribute, is logged and gives false.
            try
            {
                var doc = new XmlDocument();
                doc.Load(persistentServicesFile);

                var nodes = doc.SelectNodes(ServiceDomainsXPath);
                if (nodes != null)
                {
                    foreach (XmlElement node in nodes)
                    {
                        var serviceDomainId = node.Attributes["serviceDomainId"].Value;
                        if (serviceDomainId.Equals("DirectoryDomain", StringComparison.OrdinalIgnoreCase))
                            return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log("Unable to get serviceDomainId on nodes "
                            + InstallHelper.ServiceDomainsXPath
                            + " in file "
                            + persistentServicesFile
                            + ". Details: "
                            + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Marks azurePluginConfig in the current CloudArchiverPlugin.gconfig as installed="false"
        /// and enabled="false"; XmlAttributeCollection.Append replaces an existing attribute of the
        /// same name. Returns true even when the file or node is missing; only an exception gives
        /// false.
        /// </summary>
        public bool UninstallCloudArchives()
        {
            try
            {
                const string attr_installed = "installed";
                const string attr_enabled = "enabled";
                var folder = ConfigurationFolderHelper.CurrentConfigurationFolder;
                var cloudGconfigFile = Path.Combine(folder, "CloudArchiverPlugin.gconfig");
                if (File.Exists(cloudGconfigFile))
                {
                    var xdoc = new XmlDocument();
                    xdoc.Load(cloudGconfigFile);
                    var xNode = xdoc.SelectSingleNode("/configuration/azurePluginConfig");
                    if (xNode != null)
                    {
                        XmlAttribute atInstalled = xdoc.CreateAttribute(attr_installed);
                        atInstalled.Value = "false";
                        XmlAttribute atEnabled = xdoc.CreateAttribute(attr_enabled);
                        atEnabled.Value = "false";
                        xNode.Attributes.Append(atInstalled);
                        xNode.Attributes.Append(atEnabled);
                        xdoc.Save(cloudGconfigFile);
                    }
                    else
                    {
                        Log(string.Format("Unable to parse configuration from {0}", cloudGconfigFile));
                    }
                }
                else
                {
                    Log(string.Format("Config file not found : {0}", cloudGconfigFile));
                }


                
                return true;
            }
            catch (Exception ex)
            {
                Log(string.Format("Exception occurred in UninstallCloudArchives. Message : {0} \nException : {1}\nInner : {2}",ex.Message,ex,ex.InnerException==null?"N/A":ex.InnerException.Message));

                return false;
            }

        }

        internal static void CreateAssemblyChildDirectory(string dir)
        {
            // The directory is relative to the executing assembly's folder; an existing one is
            // left as it is.
            var dirPath = Path.Combine(GetExecutingAssemblyLocation(), dir);
            if (Directory.Exists(dirPath)) { return; }

            Log("Creating directory " + dirPath);
            Directory.CreateDirectory(dirPath);
        }

        public void SetCollectionPolicy(string collectionPolicy)
        {
            // Accepts On, Off or Anonymous in any casing and writes the canonical spelling, so
            // "anonymous" is stored as "Anonymous". Empty input throws ArgumentNullException and
            // any other value ArgumentException. UpdateAttribute creates
            // configuration/confidentiality when it is missing.
            SanitizeMsiString(ref collectionPolicy);

            if (string.IsNullOrEmpty(collectionPolicy))
            {
                throw new ArgumentNullException("collectionPolicy");
            }

            var validCollectionPolicyValues = new[] { "On", "Off", "Anonymous" };
            var selectedCollectionPolicy = validCollectionPolicyValues.FirstOrDefault(val => string.Equals(val, collectionPolicy, StringComparison.InvariantCultureIgnoreCase));
            if (selectedCollectionPolicy == null)
            {
                throw new ArgumentException(collectionPolicy + " is not a valid collection policy.", "collectionPolicy");
            }

            var generalSettingsFile = Path.Combine(ConfigurationFolderHelper.CurrentConfigurationFolder, GeneralSettingsGConfigFileName);

            Log("Setting Collection Policy to " + selectedCollectionPolicy);
            UpdateAttribute(generalSettingsFile, "configuration/confidentiality", "collectionPolicy", selectedCollectionPolicy);
        }

        /// <summary>
        /// The default database server is always written to LantedorServer.gconfig. The directory's
        /// database settings are written only for a directory install whose Directory.gconfig
        /// exists. Credentials are written only when both username and password are given, so
        /// passing null keeps the ones already stored.
        /// </summary>
        private void SetDatabaseServerAndUser(string databaseServerName, string databaseName, string username, string password, bool directoryInstalled)
        {
            var configFolder = ConfigurationFolderHelper.CurrentConfigurationFolder;
            var lantedorServerConfigFilePath = Path.Combine(configFolder, LantedorServerGConfigFilename);

            Log("Updating " + lantedorServerConfigFilePath + " with database server default : " + databaseServerName);
            // Written for every install, directory or not. Each UpdateAttribute call loads and
            // saves the file on its own, so a failure partway leaves the earlier attributes
            // already written.
            UpdateAttribute(lantedorServerConfigFilePath, LantedorServerXPath, DefaultDatabaseServerAttributeName, databaseServerName);

            if (!directoryInstalled)
            {
                return;
            }
            
            var directoryGConfigFilePath = Path.Combine(configFolder, DirectoryGConfigFilename);
            if (!File.Exists(directoryGConfigFilePath))
            {
                Log("ERROR: File " + directoryGConfigFilePath + " not found. Cannot update ir with database server information.");
                return;
            }

            Log("Updating " + directoryGConfigFilePath + " with database server : " + databaseServerName);
            UpdateAttribute(directoryGConfigFilePath, DatabaseXPath, DatabaseServerAttributeName, databaseServerName);

            Log("Updating " + directoryGConfigFilePath + " with database instance name : " + databaseName);
            // Remove check when Table.SetDBName is fixed to avoid Null values.
            string databaseNameOrDefault = string.IsNullOrEmpty(databaseName) ? "Directory" : databaseName;
            UpdateAttribute(directoryGConfigFilePath, DatabaseXPath, DatabaseInstanceAttributeName, databaseNameOrDefault);

            if (username == null || password == null)
            {
                return;
            }

            Log("Updating " + directoryGConfigFilePath + " with user " + username + "...");

            UpdateAttribute(directoryGConfigFilePath, DatabaseXPath, DatabaseUserAttributeName, username);

            // EncryptedPassword receives the clear text, and its RawPassword is what lands in the
            // file; the encrypted="true" attribute written next marks it as such.
            var encryptedPassword = new EncryptedPassword { DecryptedPassword = password };
            UpdateAttribute(directoryGConfigFilePath, DatabasePasswordXPath, DatabasePasswordPasswordAttributeName, encryptedPassword.RawPassword);
            UpdateAttribute(directoryGConfigFilePath, DatabasePasswordXPath, DatabasePasswordEncryptedAttributeName, "true");            
        }

        /// <summary>
        /// License.gconfig is preferred; when it is absent the URL goes into Directory.gconfig, and
        /// with neither file the method logs and returns.
        /// </summary>
        private static void SetWebActivationUrl(string webActivationUrl)
        {
            var configFolder = ConfigurationFolderHelper.CurrentConfigurationFolder;
            var licenseGConfigFilePath = Path.Combine(configFolder, LicenseGConfigFilename);
            var directoryGConfigFilePath = Path.Combine(configFolder, DirectoryGConfigFilename);

            if (!File.Exists(licenseGConfigFilePath))
            {
                if (!File.Exists(directoryGConfigFilePath))
                {
                    Log("ERROR: File " + licenseGConfigFilePath + " not found. Cannot update it with web activation url information.");
                    return;
                }
                licenseGConfigFilePath = directoryGConfigFilePath;
            }

            if (File.Exists(licenseGConfigFilePath))
            {
                Log("Updating " + licenseGConfigFilePath + " with license web activation url : " + webActivationUrl);
                UpdateAttribute(licenseGConfigFilePath, LicensingXPath, LicensingWebActivationUrlAttributeName, webActivationUrl);
            }
        }


        /// <summary>
        /// Sets the current path in config files.
        /// </summary>
        private void SetCurrentPathInConfigFiles()
        {
            // The Audio folder is placed beside the executing assembly, not beside the
            // configuration files.
            var installPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            var configDir = ConfigurationFolderHelper.CurrentConfigurationFolder;

            var allFilesInConfig = Directory.GetFiles(configDir, "*.gconfig");

            foreach (var file in allFilesInConfig)
            {
                // Names are lowercased before the switch, so Directory.gconfig matches in any
                // casing; every other gconfig file is left unchanged.
                var fileName = Path.GetFileName(file).ToLowerInvariant();

                Log("SetCurrentPathInConfigFiles: filename=" + fileName);

                switch (fileName)
                {
                    case "directory.gconfig":
                        Log("SetCurrentPathInConfigFiles: directory.gconfig AudioFolder:" + Path.Combine(installPath, "Audio"));
                        UpdateAttribute(file, "configuration/Directory", "AudioFolder", Path.Combine(installPath, "Audio"));
                        break;

                    default:
                        // not found require for SUPP-21180
                        break;
                }
            }
        }

        private static void UpdateAttribute(string file, string xpath, string attributeName, string attributeValue)
        {
            // Always overwrites, unlike the overload below with updateOnlyIfValueNullOrEmpty set.
            UpdateAttribute(file, xpath, attributeName, attributeValue, false);
        }

        /// <summary>
        /// Returns the attribute text, or an empty string when the node is missing. A missing
        /// attribute or an unreadable file is logged and rethrown.
        /// </summary>
        private static string GetAttribute(string file, string xpath, string attributeName)
        {
            try
            {
                var doc = new XmlDocument();
                doc.Load(file);

                var node = doc.SelectSingleNode(xpath);
                if (node != null)
                {
                    XmlAttribute attribute = node.Attributes[attributeName];
                    return attribute.InnerText;
                }
            }
            catch (Exception ex)
            {
                Log("Getting attribute " + attributeName + " on node " + xpath + " in file " + file + " failed. " + "Details: " + ex.Message);
                throw;
            }

            return string.Empty;
        }

        /// <summary>
        /// Loads the file, creates the node path when missing, then sets, adds or keeps the
        /// attribute, saving only when something changed, so an unchanged value leaves the file
        /// untouched. With updateOnlyIfValueNullOrEmpty, an existing non-empty value is kept. Any
        /// failure is logged and returns false.
        /// </summary>
        private static bool UpdateAttribute(string file, string xpath, string attributeName, string attributeValue, bool updateOnlyIfValueNullOrEmpty)
        {
            try
            {
                var doc = new XmlDocument();
                doc.Load(file);

                var node = doc.SelectSingleNode(xpath);
                var isModified = false;

                if (node == null)
                {
                    node = GetNode(doc, xpath);
                    Log(string.Format("Node '{0}' created on file '{1}'", xpath, file));
                }

                var attribute = node.Attributes[attributeName];

                if (attribute != null)
                {
                    // Example: existing "a", new "b": without the flag "b" is written and saved;
                    // with it "a" stays and nothing is saved. A new attribute is always added
                    // regardless of the flag.
                    if (attribute.Value != attributeValue)
                    {
                        if (updateOnlyIfValueNullOrEmpty)
                        {
                            if (string.IsNullOrEmpty(attribute.Value))
                            {
                                attribute.Value = attributeValue;
                                isModified = true;
                                Log(string.Format("Attribute '{0}' on node '{1}' set with value '{2}'", attribute.Name, node.Name, attributeValue));
                            }
                        }
                        else
                        {
                            attribute.Value = attributeValue;
                            Log(string.Format("Attribute '{0}' on node '{1}' set with value '{2}'", attribute.Name, node.Name, attributeValue));
                            isModified = true;
                        }
                    }
                }
                else
                {
                    var newAttribute = doc.CreateAttribute(attributeName);
                    newAttribute.Value = attributeValue;
                    node.Attributes.Append(newAttribute);
                    Log(string.Format("Attribute '{0}' on node '{1}' set with value '{2}'", newAttribute.Name, node.Name, attributeValue));
                    isModified = true;
                }

                if (isModified)
                {
                    // Write the file only if it's modified
                    doc.Save(file);
                }
            }
            catch (Exception ex)
            {
                Log("Updating attribute " + attributeName + " on node " + xpath + " in file " + file + " failed. " + "Details: " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds an element path segment by segment, creating missing segments. Trace for
        /// "configuration/tlsChannel" on an empty document: the first slash is at index 13,
        /// "configuration" is missing and becomes the document element, no further slash is found,
        /// so "tlsChannel" is created under it and returned. Intermediate segments are appended to
        /// the document element and the last one to the segment before it. A path without a slash
        /// yields one element under the document element, or as the document element when there is
        /// none.
        /// </summary>
        private static XmlNode GetNode(XmlDocument doc, string xpath)
        {
            XmlNode lastNode = null;
            int lastIndex = 0;
            int index = xpath.IndexOf('/');

            if (index == -1)
            {
                lastNode = doc.CreateNode(XmlNodeType.Element, xpath, "");
                if (doc.DocumentElement == null)
                {
                    doc.AppendChild(lastNode);
                }
                else
                {
                    doc.DocumentElement.AppendChild(lastNode);
                }
            }

            while (index != -1 && lastIndex < xpath.Length)
            {
                string nodeName = xpath.Substring(lastIndex, index - lastIndex);
                string fullPath = xpath.Substring(0, index);

                var tempNode = doc.SelectSingleNode(fullPath);
                if (tempNode == null)
                {
                    tempNode = doc.CreateNode(XmlNodeType.Element, nodeName, "");
                    if (doc.DocumentElement == null)
                    {
                        doc.AppendChild(tempNode);
                    }
                    else
                    {
                        doc.DocumentElement.AppendChild(tempNode);
                    }
                }

                lastIndex = index + 1;
                index = xpath.IndexOf('/', lastIndex);

                if (index == -1)
                {
                    lastNode = doc.CreateNode(XmlNodeType.Element, xpath.Substring(lastIndex), "");
                    tempNode.AppendChild(lastNode);
                    lastIndex = xpath.Length;
                }
            }

            return lastNode;
        }
        /// <summary>
        /// Deletes SynergisCache under the common application data folder and under every local
        /// application data folder InstallationFolderHelper returns. Each deletion is tried
        /// separately and failures are only logged.
        /// </summary>
        private static void CleanSynergisCacheFolder()
        {
            Log("CleanSynergisCacheFolder: Start");

            string commonCachefolder = null;
            try
            {
                commonCachefolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SynergisCache");
            }
            catch (Exception ex)
            {
                Log("CleanSynergisCacheFolder: Failed to retrieve common cache folder path. Skipping common cache folder cleaning. Error: " + ex);
            }

            // Verify that the cache folder exists.
            if (!string.IsNullOrEmpty(commonCachefolder) && Directory.Exists(commonCachefolder))
            {
                // remove the folder if it exist
                Log("CleanSynergisCacheFolder: Common cache folder exists. Trying to remove the folder now...");
                try
                {
                    Directory.Delete(commonCachefolder, true);
                    Log("CleanSynergisCacheFolder: Common cache folder deleted successfully.");
                }
                catch (Exception ex)
                {
                    Log("CleanSynergisCacheFolder: Failed to delete common cache folder. Error: " + ex);
                }
            }

            // Verify that the other "SynergisCache folders" exist.
            var folders = InstallationFolderHelper.GetAllLocalAppDataFolders().Select(p => Path.Combine(p, "SynergisCache")).Where(Directory.Exists);
            foreach (var localSynergisCachefolder in folders)
            {
                Log("CleanSynergisCacheFolder: Local cache folder exists for " + localSynergisCachefolder + ". Trying to remove the folder now...");
                try
                {
                    Directory.Delete(localSynergisCachefolder, true);
                    Log("CleanSynergisCacheFolder: " + localSynergisCachefolder + " local cache folder deleted successfully.");
                }
                catch (Exception ex)
                {
                    Log($"CleanSynergisCacheFolder: Failed to delete {localSynergisCachefolder} local cache folder. Error: {ex}");
                }
            }
        }

        /// <summary>
        /// Sends the message to LogHook, then appends it with date and time to the install log.
        /// Each step swallows its own errors, so logging never throws. Without a path set, the log
        /// goes beside the executing assembly, and a null message is written as an empty entry.
        /// </summary>
        private static void Log(string message)
        {
            try
            {
                LogHook?.Invoke(message);
            }
            catch
            { }

            try
            {
                if (string.IsNullOrEmpty(s_installLogPath))
                {
                    s_installLogPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), InstallLogName);
                }

                File.AppendAllText(s_installLogPath, string.Format("{0} {1}: {2}{3}", DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString(), message ?? string.Empty, Environment.NewLine));
            }
            catch
            { }
        }

        /// <summary>
        /// Removes two older event logs along with every source seen in their entries, then makes
        /// sure the current log exists. Deleting any source that still exists sets RebootRequired.
        /// Any exception is logged and None is returned, dropping a RebootRequired already found.
        /// </summary>
        private static ExitCodes UpdateEventLog()
        {
            try
            {
                Log("UpdateEventLog: Start");

                var exitCode = ExitCodes.None;

                // Cleaning old Event log
                const string oldObservationEventLog = "Lantedor Security Suite";
                if (EventLog.Exists(oldObservationEventLog))
                {
                    // remove all the observation sources
                    var observationSources = new List<string>();

                    using (var eventLog = new EventLog(oldObservationEventLog))
                    {
                        // Sources are gathered from the entries, so a source registered to the log
                        // with no entries is not deleted here.
                        foreach (var entry in eventLog.Entries)
                        {
                            EventLogEntry eventlogEntry = (EventLogEntry)entry;
                            if (!observationSources.Contains(eventlogEntry.Source))
                            {
                                observationSources.Add(eventlogEntry.Source);
                            }
                        }
                    }

                    foreach (var source in observationSources)
                    {
                        if (EventLog.SourceExists(source))
                        {
                            exitCode = ExitCodes.RebootRequired;
                            EventLog.DeleteEventSource(source);
                        }
                    }

                    EventLog.Delete(oldObservationEventLog);
                }

                const string intermediateObservationEventLog = "Lantedor Security Center";
                if (EventLog.Exists(intermediateObservationEventLog))
                {
                    // remove all the observation sources
                    var observationSources = new List<string>();

                    using (var eventLog = new EventLog(intermediateObservationEventLog))
                    {
                        foreach (var entry in eventLog.Entries)
                        {
                            EventLogEntry eventlogEntry = (EventLogEntry)entry;
                            if (!observationSources.Contains(eventlogEntry.Source))
                            {
                                observationSources.Add(eventlogEntry.Source);
                            }
                        }
                    }

                    foreach (var source in observationSources)
                    {
                        if (EventLog.SourceExists(source))
                        {
                            exitCode = ExitCodes.RebootRequired;
                            EventLog.DeleteEventSource(source);
                        }
                    }

                    EventLog.Delete(intermediateObservationEventLog);
                }

                using (var currentObservationEventLog = new EventLog(GlobalDefinitions.EventLogName))
                {
                    // Writing an entry under this source registers the source, and with it the
                    // log, when it does not exist yet. The overflow policy then overwrites old
                    // entries as needed, with 0 minimum retention days.
                    currentObservationEventLog.Source = GlobalDefinitions.EventLogName;
                    currentObservationEventLog.WriteEntry(string.Format("Event log {0} created", GlobalDefinitions.EventLogName));
                    currentObservationEventLog.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 0);
                }


                Log("UpdateEventLog: End");

                return exitCode;
            }
            catch (Exception exc)
            {
                Log(string.Format("Update event log error: {0}", exc));
            }

            return ExitCodes.None;
        }

        /// <summary>
        /// Turns version 3.0 registry settings into .gconfig files under
        /// ConfigurationFiles\OldVersions\3.0 beside the assembly. It copies the embedded 3.0
        /// defaults there, keeping files that already exist, then loads each registry-backed
        /// settings object and writes its values into the Directory, AccessManager and Watchdog
        /// files. Errors are not caught here and reach the caller.
        /// </summary>
        private static void UpgradeRegistryToConfigurationFiles()
        {
            Log("UpgradeRegistryToConfigurationFiles: Start");

            var oldVersionPath = string.Format(s_oldVersionLocation, "3.0");

            /* Copy the default configuration files to the Old version locaction with default values
             * Override the version 3 registry settings default values */
            CreateAssemblyChildDirectory(oldVersionPath);
            Log("Override configuration files path to old version location: " + oldVersionPath);

            var installPath = GetExecutingAssemblyLocation();
            var directoryGconfigFile = Path.Combine(oldVersionPath, s_directoryConfigurationFilename);
            // The relative old-version path is combined with the assembly folder only after the
            // file name is added, giving an absolute path beside the assembly.
            directoryGconfigFile = Path.Combine(installPath, directoryGconfigFile);

            var accessGconfigFile = Path.Combine(oldVersionPath, s_accessManagerConfigurationFilename);
            accessGconfigFile = Path.Combine(installPath, accessGconfigFile);

            var watchdogGconfigFile = Path.Combine(oldVersionPath, s_watchdogConfigurationFilename);
            watchdogGconfigFile = Path.Combine(installPath, watchdogGconfigFile);

            Log("Creating default version 3 configuration files on old version location: " + oldVersionPath);
            CopyConfigurationFiles(new Version("3.0"), oldVersionPath);

            try
            {
                Log("Editing configuration file sections");

                Log("UpgradeRegistryToConfigurationFiles: Load configuration classes");

                Log("UpgradeRegistryToConfigurationFiles: DataStoreConfig");
                DataStoreConfig dsc = new DataStoreConfig();
                RegistryAttributeParser.LoadObjectFromRegistry(dsc);

                var directoryDoc = XDocument.Load(directoryGconfigFile);
                // The annotation is the folder SetNodeAttribute resolves configSource references
                // against; all three annotations are removed once the files are saved.
                directoryDoc.AddAnnotation(Path.Combine(installPath, oldVersionPath));

                Log(string.Format("   - {0} : Channel node", directoryGconfigFile));
                XElement channel = GetElement(directoryDoc, "Channel");
                SetNodeAttribute(channel, "EnableEncryption", dsc.SecureComm);
                // TimeSpan(0, 0, minutes, 0): a RenewDelay of 30 gives 00:30:00. SetNodeAttribute
                // stores value.ToString(), so TimeSpans appear as "00:30:00" and bools as "True".
                SetNodeAttribute(channel, "RenewKeyInterval", new TimeSpan(0, 0, dsc.RenewDelay, 0));

                Log(string.Format("   - {0} : Database node", directoryGconfigFile));
                XElement database = GetElement(directoryDoc, "Database");
                SetNodeAttribute(database, "BackupFolder", dsc.BackupFolder);
                SetNodeAttribute(database, "BackupRecurrence", ConvertBackupFrequencyToBackupRecurrence(dsc.BackupFrequencies));
                SetNodeAttribute(database, "BackupTime", dsc.BackupTime);
                SetNodeAttribute(database, "EnableBackup", dsc.BackupEnabled);
                SetNodeAttribute(database, DatabaseInstanceAttributeName, dsc.Database);
                SetNodeAttribute(database, "MaximumArchivedFiles", dsc.BackupKeep);
                SetNodeAttribute(database, "RemainingDiskSpaceNotification", dsc.AvailableDiskSpaceNotification);
                SetNodeAttribute(database, "DatabaseUsageNotification", dsc.DatabaseUsageNotification);

                Log(string.Format("   - {0} : NetworkBinding node", directoryGconfigFile));
                XElement networkBinding = GetElement(directoryDoc, "NetworkBinding");
                SetNodeAttribute(networkBinding, "MacAddress", dsc.m_strMACAddress);

                Log(string.Format("   - {0} : PersistentApplicatino node", directoryGconfigFile));
                XElement app = GetElement(directoryDoc, "PersistentApplication");
                SetNodeAttribute(app, "ApplicationGuid", dsc.AppGuid);

                Log(string.Format("   - {0} : AccessDatastore node", directoryGconfigFile));
                XElement dataStore = GetElement(directoryDoc, "AccessDatastore");
                SetNodeAttribute(dataStore, "EnableAudiTrailLogging", !dsc.DisableAuditTrail);
                SetNodeAttribute(dataStore, "ListeningPort", (UInt16)dsc.IncomingPort);
                // Timeouts here are milliseconds, so 5000 gives 00:00:05.
                SetNodeAttribute(dataStore, "UpdateThreadTimeout", new TimeSpan(0, 0, 0, 0, dsc.m_iUpdateThreadTimeout));

                // A non-negative day count becomes the retention with its infinite flag False, so
                // 90 gives "90.00:00:00". A negative count only sets the infinite flag to True and
                // leaves any existing retention attribute as it was.
                int days = dsc.KeepAlarmArchiveFor;
                if (days >= 0)
                {
                    SetNodeAttribute(dataStore, "ArchivedAlarmRetention", new TimeSpan(days, 0, 0, 0));
                    SetNodeAttribute(dataStore, "InfiniteArchivedAlarmRetention", false);
                }
                else
                {
                    SetNodeAttribute(dataStore, "InfiniteArchivedAlarmRetention", true);
                }

                days = dsc.KeepAuditTrailsFor;
                if (days >= 0)
                {
                    SetNodeAttribute(dataStore, "AuditTrailRetention", new TimeSpan(days, 0, 0, 0, 0));
                    SetNodeAttribute(dataStore, "InfiniteAuditTrailRetention", false);
                }
                else
                {
                    SetNodeAttribute(dataStore, "InfiniteAuditTrailRetention", true);
                }

                days = dsc.KeepIncidentFor;
                if (days >= 0)
                {
                    SetNodeAttribute(dataStore, "IncidentRetention", new TimeSpan(days, 0, 0, 0, 0));
                    SetNodeAttribute(dataStore, "InfiniteIncidentRetention", false);
                }
                else
                {
                    SetNodeAttribute(dataStore, "InfiniteIncidentRetention", true);
                }

                Log(string.Format("   - {0} : Telnet node", directoryGconfigFile));
                XElement telnet = GetElement(directoryDoc, "Telnet");
                SetNodeAttribute(telnet, "EnableConsole", dsc.EnableConsole);
                SetNodeAttribute(telnet, "Password", dsc.Password);
                SetNodeAttribute(telnet, "Port", (UInt16)dsc.TelnetPort);

                directoryDoc.Save(directoryGconfigFile);

                Log("UpgradeRegistryToConfigurationFiles: SystemConfig");
                SystemConfig sc = new SystemConfig();
                RegistryAttributeParser.LoadObjectFromRegistry(sc);

                Log(string.Format("   - {0} : MailServer node", directoryGconfigFile));
                XElement mailServer = GetElement(directoryDoc, "MailServer");
                SetNodeAttribute(mailServer, "From", sc.m_strAddressFrom);
                SetNodeAttribute(mailServer, "Port", (UInt16)sc.m_nSMTPServerPort);
                SetNodeAttribute(mailServer, "Server", sc.m_strSMTPServerIPAddress);

                directoryDoc.Save(directoryGconfigFile);

                Log("UpgradeRegistryToConfigurationFiles: ReportingConfig");
                ReportingConfig rc = new ReportingConfig();
                RegistryAttributeParser.LoadObjectFromRegistry(rc);

                directoryDoc.Save(directoryGconfigFile);

                Log("UpgradeRegistryToConfigurationFiles: ControllerConfig");
                ControllerConfig cc = new ControllerConfig();
                RegistryAttributeParser.LoadObjectFromRegistry(cc);

                XDocument srvAccessDoc = System.Xml.Linq.XDocument.Load(accessGconfigFile);
                srvAccessDoc.AddAnnotation(Path.Combine(installPath, oldVersionPath));

                Log(string.Format("   - {0} : Database node", accessGconfigFile));
                XElement srvAccessDatabase = GetElement(srvAccessDoc, "Database");
                SetNodeAttribute(srvAccessDatabase, "BackupFolder", cc.BackupFolder);
                SetNodeAttribute(srvAccessDatabase, "BackupRecurrence", ConvertBackupFrequencyToBackupRecurrence(cc.BackupFrequencies));
                SetNodeAttribute(srvAccessDatabase, "BackupTime", cc.BackupTime);
                SetNodeAttribute(srvAccessDatabase, "EnableBackup", cc.BackupEnabled);
                SetNodeAttribute(srvAccessDatabase, DatabaseInstanceAttributeName, cc.Database);
                SetNodeAttribute(srvAccessDatabase, "MaximumArchivedFiles", cc.BackupKeep);
                SetNodeAttribute(srvAccessDatabase, "RemainingDiskSpaceNotification", cc.AvailableDiskSpaceNotification);
                SetNodeAttribute(srvAccessDatabase, "DatabaseUsageNotification", cc.DatabaseUsageNotification);

                Log(string.Format("   - {0} : NetworkBinding node", accessGconfigFile));
                XElement srvAccessNetworkBinding = GetElement(srvAccessDoc, "NetworkBinding");
                SetNodeAttribute(srvAccessNetworkBinding, "MacAddress", cc.m_strMACAddress);

                Log(string.Format("   - {0} : PersistentApplication node", accessGconfigFile));
                XElement persistentApplication = GetElement(srvAccessDoc, "PersistentApplication");
                SetNodeAttribute(persistentApplication, "ApplicationGuid", cc.AppGuid);

                Log(string.Format("   - {0} : ServerEndPoint node", accessGconfigFile));
                XElement serverEndPoint = GetElement(srvAccessDoc, "ServerEndPoint");
                SetNodeAttribute(serverEndPoint, "Name", cc.DataStore);

                Log(string.Format("   - {0} : AccessManager node", accessGconfigFile));
                XElement accessManager = GetElement(srvAccessDoc, "AccessManager");
                SetNodeAttribute(accessManager, "AccessRequestThreadTimeout", new TimeSpan(0, 0, 0, 0, cc.AccessRequestsThreadTimeout));
                SetNodeAttribute(accessManager, "CleanupInterval", new TimeSpan(0, 0, cc.LogCleanupPeriod, 0));
                SetNodeAttribute(accessManager, "DoorOpenLockActiveInterval", new TimeSpan(0, 0, 0, 0, cc.DoorOpenLockActive));
                SetNodeAttribute(accessManager, "EnableDiscovery", !cc.DisableDiscovery);
                SetNodeAttribute(accessManager, "EnableMixedModeAccessValidation", !cc.IsMixedModeAccessValidationDisabled);
                SetNodeAttribute(accessManager, "EntityWarningBootBackoff", new TimeSpan(0, 0, 0, cc.EntityWarningBootBackoff));
                SetNodeAttribute(accessManager, "LoggingThreadTimeout", new TimeSpan(0, 0, 0, 0, cc.LoggingThreadTimeout));
                SetNodeAttribute(accessManager, "MainThreadTimeout", new TimeSpan(0, 0, 0, 0, cc.MainThreadTimeout));
                SetNodeAttribute(accessManager, "MaximumOfflineSynchronizationThreadPoolSize", cc.OffLineSyncThread);
                SetNodeAttribute(accessManager, "MaximumUnitConnectionThreadPoolSize", cc.UnitConnectionThread);
                SetNodeAttribute(accessManager, "OfflineSynchronizationBackoff", new TimeSpan(0, 0, 0, cc.OffLineSyncBackOff));
                SetNodeAttribute(accessManager, "OfflineSynchronizationThreadTimeout", new TimeSpan(0, 0, 0, 0, cc.OfflineSyncThreadTimeout));
                // The registry string must be four characters in HHMM form; see
                // ConvertPreferredSyncTimeStringToTimeSpan.
                SetNodeAttribute(accessManager, "PreferredSynchronizationTime", ConvertPreferredSyncTimeStringToTimeSpan(cc.m_stringPreferredScheduleSyncTime));
                SetNodeAttribute(accessManager, "SaveUnitState", cc.IsSaveDeviceStateEnabled);
                SetNodeAttribute(accessManager, "UnlockSchedulingThreadTimeout", new TimeSpan(0, 0, 0, 0, cc.UnlockShedulingThreadTimeout));

                // Here logretention is stored inversely from other File maps Logretention= infinite means LogRetention
                // has no value(<LogRetention />) TimeSpan.MaxValue is not a viable to be used in GUI
                days = cc.LogMaxRetention;
                // Same rule as the data store retentions: 30 days gives "30.00:00:00", a negative
                // count only sets InfiniteLogRetention to True.
                if (days >= 0)
                {
                    SetNodeAttribute(accessManager, "LogRetention", new TimeSpan(days, 0, 0, 0));
                    SetNodeAttribute(accessManager, "InfiniteLogRetention", false);
                }
                else
                {
                    SetNodeAttribute(accessManager, "InfiniteLogRetention", true);
                }

                Log(string.Format("   - {0} : Telnet node", accessGconfigFile));
                XElement srvAccessTelnet = GetElement(srvAccessDoc, "Telnet");
                SetNodeAttribute(srvAccessTelnet, "EnableConsole", cc.EnableConsole);
                SetNodeAttribute(srvAccessTelnet, "Password", cc.Password);
                SetNodeAttribute(srvAccessTelnet, "Port", (UInt16)cc.TelnetPort);

                srvAccessDoc.Save(accessGconfigFile);

                Log("UpgradeRegistryToConfigurationFiles: Controller Extensions");

                // Each extension is saved right after it is written; one with an empty FullName in
                // the registry adds nothing.
                UpgradeExtension("ACIM", srvAccessDoc, new AcimExtensionConfig());
                srvAccessDoc.Save(accessGconfigFile);

                UpgradeExtension("ION", srvAccessDoc, new IONExtensionConfig());
                srvAccessDoc.Save(accessGconfigFile);

                UpgradeExtension("VertX", srvAccessDoc, new VertXExtensionConfig());
                srvAccessDoc.Save(accessGconfigFile);

                UpgradeExtension("Simulation", srvAccessDoc, new SimulationExtensionConfig());
                srvAccessDoc.Save(accessGconfigFile);

                Log("UpgradeRegistryToConfigurationFiles: WDAppConfig");
                WDAppConfig wdc = new WDAppConfig();
                RegistryAttributeParser.LoadObjectFromRegistry(wdc);

                XDocument wdDoc = System.Xml.Linq.XDocument.Load(watchdogGconfigFile);
                wdDoc.AddAnnotation(Path.Combine(installPath, oldVersionPath));

                Log(string.Format("   - {0} : Channel node", watchdogGconfigFile));
                XElement wdChannel = GetElement(wdDoc, "Channel");
                SetNodeAttribute(wdChannel, "EnableEncryption", wdc.SecureComm);
                SetNodeAttribute(wdChannel, "RenewKeyInterval", new TimeSpan(0, 0, wdc.RenewDelay, 0));

                Log(string.Format("   - {0} : ServerEndPoint node", watchdogGconfigFile));
                XElement wdEP = GetElement(wdDoc, "ServerEndPoint");
                SetNodeAttribute(wdEP, "Port", (UInt16)wdc.WDPort);

                Log(string.Format("   - {0} : NetworkBinding node", watchdogGconfigFile));
                XElement wdNetworkBinding = GetElement(wdDoc, "NetworkBinding");
                SetNodeAttribute(wdNetworkBinding, "MacAddress", wdc.m_strMACAddress);

                Log(string.Format("   - {0} : Watchdog node", watchdogGconfigFile));
                XElement watchdog = GetElement(wdDoc, "Watchdog");
                // KillTimeout is in seconds, so 15 gives 00:00:15.
                SetNodeAttribute(watchdog, "KillTimeout", new TimeSpan(0, 0, 0, wdc.KillTimeout));
                SetNodeAttribute(watchdog, "To", wdc.m_strSMTPEmailAddress);
                SetNodeAttribute(watchdog, "EmailFilterLevel", ConvertSmtpFilterName(wdc.SMTPFilter));
                SetNodeAttribute(watchdog, "TryToConnect", !wdc.m_fClientDisable);

                Log(string.Format("   - {0} : Telnet node", watchdogGconfigFile));
                XElement wdTelnet = GetElement(wdDoc, "Telnet");
                SetNodeAttribute(wdTelnet, "EnableConsole", wdc.EnableConsole);
                SetNodeAttribute(wdTelnet, "Password", wdc.Password);
                SetNodeAttribute(wdTelnet, "Port", (UInt16)wdc.TelnetPort);

                wdDoc.Save(watchdogGconfigFile);

                directoryDoc.RemoveAnnotations<string>();
                srvAccessDoc.RemoveAnnotations<string>();
                wdDoc.RemoveAnnotations<string>();
            }
            finally
            {
                Log("Editing configuration file sections.");
            }
        }

        /// <summary>
        /// Any filter value without a case maps to "None", the same as E_SMTPFILTER_NONE.
        /// </summary>
        private static string ConvertSmtpFilterName(WDAppConfig.ESMTPFilter smtpFilter)
        {
            switch (smtpFilter)
            {
                case WDAppConfig.ESMTPFilter.E_SMTPFILTER_NONE: return "None";
                case WDAppConfig.ESMTPFilter.E_SMTPFILTER_ERROR: return "Error";
                case WDAppConfig.ESMTPFilter.E_SMTPFILTER_WARNING: return "Warning";
                case WDAppConfig.ESMTPFilter.E_SMTPFILTER_INFO: return "Info";
            }

            return "None";
        }

        /// <summary>
        /// Copies the configuration files based on the version
        /// </summary>
        /// <param name="version">Old version (ex., 3.0)</param>
        /// <param name="dir">Location of the configuration files (ex., 3.0)</param>
        private static void CopyConfigurationFiles(Version version, string dir)
        {
            // Copies every embedded resource for the version into dir under the assembly folder,
            // naming each file by removing the resource prefix, so
            // InstallHelper.ConfigurationFiles._30.Srv.Watchdog.config becomes
            // Srv.Watchdog.config. Existing files are kept, so values written by an earlier run
            // are not reset. Each file failure is logged and the rest continue; the folder itself
            // is not created here.
            if (string.IsNullOrEmpty(dir))
            {
                throw new ArgumentNullException("dir");
            }

            // Accessing the resources within the same assembly --> executing/current
            var currentAssembly = Assembly.GetExecutingAssembly();
            if (currentAssembly == null)
            {
                throw new Exception("Failed to get the executing assembly.");
            }

            var configFilesLocation = Path.Combine(GetExecutingAssemblyLocation(), dir);
            string resourceNamePrefixForTheGivenVersion = String.Format(s_configurationFilesResourceNameTemplate, GetVersionNoDot(version));
            foreach (string resourceName in GetConfigurationFileResourceNames(currentAssembly, version))
            {
                string path = string.Empty;
                try
                {
                    // Removes the Resource Name Prefix to get the name of the file to be created like SrvAccessManager.config
                    var resourceFileName = resourceName.Replace(resourceNamePrefixForTheGivenVersion, string.Empty);

                    path = Path.Combine(configFilesLocation, resourceFileName);
                    if (File.Exists(path)) continue;

                    if (CopyResourceFile(currentAssembly, resourceName, path))
                    {
                        Log(string.Format("File {0} created successfully.", path));
                    }
                }
                catch (Exception ex)
                {
                    Log(string.Format("Failed to create file {0}. {1}", path, ex));
                }
            }
        }

        /// <summary>
        /// Major then Minor with no separator: 3.0 gives "30" and 5.10 gives "510".
        /// </summary>
        internal static string GetVersionNoDot(System.Version version)
        {
            return string.Format("{0}{1}", version.Major, version.Minor);
        }

        /// <summary>
        /// Lazy: the names are read only when enumerated, and only those starting with the
        /// version's prefix are yielded; an assembly without resources yields an empty sequence.
        /// </summary>
        internal static System.Collections.Generic.IEnumerable<string> GetConfigurationFileResourceNames(Assembly assembly, System.Version version)
        {
            string[] resourceNames = assembly.GetManifestResourceNames();
            if (resourceNames != null && resourceNames.Length != 0)
            {
                string resourceNamePrefix = String.Format(s_configurationFilesResourceNameTemplate, GetVersionNoDot(version));
                foreach (string resourceName in resourceNames.Where(resourceName => resourceName.StartsWith(resourceNamePrefix)))
                {
                    yield return resourceName;
                }
            }
        }

        /// <summary>
        /// Throws when the assembly has no file location, as with an assembly loaded from bytes.
        /// </summary>
        public static string GetExecutingAssemblyLocation()
        {
            var assembly = Assembly.GetExecutingAssembly();
            if (assembly == null || string.IsNullOrEmpty(assembly.Location))
            {
                throw new Exception("Failed to get executing assembly location");
            }
            return Path.GetDirectoryName(assembly.Location);
        }

        //<Extensions>
        //    <VertX FullName="Lantedor.AccessControl.Extensions.VertX.VertXBoardDescriptor">
        //    </VertX>
        //    <ION FullName="Lantedor.AccessControl.Extensions.ToshibaLonworks.IONBoardDescriptor">
        //    </ION>
        //    <Simulation FullName="Lantedor.AccessControl.Extensions.Simulation.Descriptor">
        //    </Simulation>
        //    <ACIM FullName="Lantedor.AccessControl.Extensions.ACIM.Descriptor">
        //        <Ports DiscoveryPort="2680,2681,2682,2685,2690" />
        //    </ACIM>
        //</Extensions>
        private static void UpgradeExtension(string extensionAbr, XDocument document, IExtensionConfig extensionRegistryConfiguration)
        {
            // Loads the extension's registry values and, unless FullName is empty, marks
            // Extensions/<abbreviation> under the root as installed with its descriptor name and
            // discovery ports. Simulation always gets the fixed descriptor name instead of the
            // registry one. Ports are joined with commas, so 2680 and 2681 give "2680,2681". A
            // document without a root throws XmlSchemaException.
            Log("UpgradeRegistryToConfigurationFiles: Start: Extension=" + extensionAbr);
            RegistryAttributeParser.LoadObjectFromRegistry(extensionRegistryConfiguration);
            if (extensionRegistryConfiguration.FullName == string.Empty)
            {
                return;
            }

            if (document.Root == null)
            {
                throw new XmlSchemaException("No Root in xml");
            }

            var extensions = document.Root.Element("Extensions");
            if (extensions == null)
            {
                extensions = new XElement("Extensions");
                document.Root.Add(extensions);
            }

            var extensionsSpecifique = extensions.Element(extensionAbr);
            if (extensionsSpecifique == null)
            {
                extensionsSpecifique = new XElement(extensionAbr);
                extensions.Add(extensionsSpecifique);
            }

            SetNodeAttribute(extensionsSpecifique, "Installed", true);
            SetNodeAttribute(extensionsSpecifique,
                "FullName",
                extensionRegistryConfiguration.GetType() == typeof(SimulationExtensionConfig)
                    ? "Lantedor.AccessControl.Extensions.Simulation.Descriptor"
                    : extensionRegistryConfiguration.FullName);


            string[] ports = new string[extensionRegistryConfiguration.DiscoveryPorts.Length];

            for (int i = 0; i < extensionRegistryConfiguration.DiscoveryPorts.Length; i++)
            {
                ports[i] = extensionRegistryConfiguration.DiscoveryPorts[i].ToString();
            }

            SetNodeAttribute(extensionsSpecifique, "DiscoveryPorts", string.Join(",", ports));
        }

        /// <summary>
        /// Gets the element with the input name if it exists in the document root.
        /// If it didn't exists, a new element is created and added to the document root.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="nodeName">Name of the node.</param>
        /// <returns>The node with the input name or the created node.</returns>
        private static XElement GetElement(XDocument document, string nodeName)
        {
            // Searches only the root's direct children; an empty document first gets a
            // configuration root. The returned element is never null.
            XElement root = document.Root;
            if (root == null)
            {
                root = new XElement("configuration");
                document.Add(root);
            }

            // Reads the document root until the element is found
            XElement element = root.Element(nodeName);

            // If it did not existed in the document root, creates a new empty element
            if (element == null)
            {
                element = new XElement(nodeName);
                root.Add(element);
            }

            return element;
        }

        /// <summary>
        /// When the element carries a configSource attribute, the value is written to the root of
        /// the referenced file, resolved against the folder string annotated on its document, and
        /// the element itself is left unchanged. If that fails for any reason, such as no
        /// annotation, a missing file or no root, the value is set on the element instead. Values
        /// are stored as value.ToString().
        /// </summary>
        internal static void SetNodeAttribute(XElement element, XName name, object value)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            XAttribute configSourceAttribute = element.Attribute("configSource");
            if (configSourceAttribute != null)
            {
                //file is "splitted", so attempt to modify it in its file
                try
                {
                    string configSource = configSourceAttribute.Value;
                    if (element.Document == null)
                        throw new Exception();

                    //get the base directory.
                    string configFolder = element.Document.Annotation<string>();
                    if (string.IsNullOrEmpty(configFolder))
                        throw new Exception();

                    string file = Path.Combine(configFolder, configSource);
                    XDocument doc = XDocument.Load(file);

                    if (doc.Root == null)
                        throw new Exception();

                    doc.Root.SetAttributeValue(name, value.ToString());
                    doc.Save(file);
                    return;
                }
                catch (Exception)
                {
                    //default behavior... file is not splitted or this is new install case
                }

            }
            element.SetAttributeValue(name, value.ToString());
        }

        /// <summary>
        /// Expects at least four characters in HHMM form: "0830" becomes "08:30:0" and parses to 8
        /// hours 30 minutes. Fewer characters throw IndexOutOfRangeException, and text that does
        /// not parse, such as "2575", gives a zero TimeSpan.
        /// </summary>
        private static TimeSpan ConvertPreferredSyncTimeStringToTimeSpan(string syncTime)
        {
            var strTime = new StringBuilder();
            //hours
            strTime.Append(syncTime[0]);
            strTime.Append(syncTime[1]);

            strTime.Append(":");

            //Minutes
            strTime.Append(syncTime[2]);
            strTime.Append(syncTime[3]);

            strTime.Append(":0");

            TimeSpan preferredSyncTime;
            if (TimeSpan.TryParse(strTime.ToString(), out preferredSyncTime))
            {
                return preferredSyncTime;
            }

            return new TimeSpan();
        }

        /// <summary>
        /// Values 1 to 7 map to Sunday through Saturday; anything else, including 0 and negatives,
        /// gives Everyday.
        /// </summary>
        private static WeekDays ConvertBackupFrequencyToBackupRecurrence(int frequency)
        {
            switch (frequency)
            {
                case 1:
                    return WeekDays.Sunday;
                case 2:
                    return WeekDays.Monday;
                case 3:
                    return WeekDays.Tuesday;
                case 4:
                    return WeekDays.Wednesday;
                case 5:
                    return WeekDays.Thursday;
                case 6:
                    return WeekDays.Friday;
                case 7:
                    return WeekDays.Saturday;
                default:
                    return WeekDays.Everyday;
            }
        }

        /// <summary>
        /// Registry settings are converted only when CopyRegistryBranch(true) reports true; the
        /// BindToMAC values are moved into Common before the conversion reads the registry.
        /// </summary>
        private static void UpgradeLocalMachineSettings()
        {
            Log("UpgradeLocalMachineSettings: Start");
            if (RegistryHelper.CopyRegistryBranch(true))
            {
                UpgradeClusteringRegistryKeys();
                UpgradeRegistryToConfigurationFiles();
            }
        }

        private static void UpgradeCurrentUserSettings()
        {
            Log("UpgradeCurrentUserSettings: Start");
            RegistryHelper.CopyRegistryBranch();
        }

        /// <summary>
        /// Each BindToMAC value moves into the Common key under a prefixed name:
        /// Controller\BindToMAC becomes Common\ControllerBindToMAC, and the WatchDog one becomes
        /// WDBindToMAC.
        /// </summary>
        private static void UpgradeClusteringRegistryKeys()
        {
            Log("UpgradeClusteringRegistryKeys: Start");

            var branch = "Software\\Lantedor\\Synergis 3.0" + @"\" + "Common";
            var regPath = "Software\\Lantedor\\Synergis 3.0" + @"\" + "Controller";
            RegistryHelper.MoveRegistryValue(regPath, "BindToMAC", branch, "ControllerBindToMAC", false);
            regPath = "Software\\Lantedor\\Synergis 3.0" + @"\" + "DataStore";
            RegistryHelper.MoveRegistryValue(regPath, "BindToMAC", branch, "DataStoreBindToMAC", false);
            regPath = "Software\\Lantedor\\Synergis 3.0" + @"\" + "Simulator";
            RegistryHelper.MoveRegistryValue(regPath, "BindToMAC", branch, "SimulatorBindToMAC", false);
            regPath = "Software\\Lantedor\\Synergis 3.0" + @"\" + "WatchDog";
            RegistryHelper.MoveRegistryValue(regPath, "BindToMAC", branch, "WDBindToMAC", false);
        }

        /// <summary>
        /// Existing categories are deleted before counters are created. Each step is tried
        /// separately, so a failed delete still lets creation run.
        /// </summary>
        private static void CreatePerformanceCounters()
        {
            Log("CreatePerformanceCounters: Start");
            try
            {
                PerformanceCounters.DeleteCategories();
            }
            catch (Exception e)
            {
                Log("Unable to delete Performance counters" + e);
            }

            try
            {
                PerformanceCounters.CreateCounters();
            }
            catch (Exception exc)
            {
                Log("Unable to create Performance counters" + exc);
            }
        }

        private static void DeletePerformanceCounters()
        {
            Log("DeletePerformanceCounters: Start");
            try
            {
                PerformanceCounters.DeleteCategories();
            }
            catch (Exception exc)
            {
                Log("Unable to delete Performance counters" + exc);
            }
        }

        /// <summary>
        /// Only Client, Server, StratocastClient and DirectoryServer have a counterpart; any other
        /// type, such as Common or UninstallCommon, throws InvalidOperationException.
        /// </summary>
        private static ConfigurationUpdater.Constants_and_Enums.InstallationType ConvertInstallationType(InstallationType type)
        {
            switch (type)
            {
                case InstallationType.Client: return ConfigurationUpdater.Constants_and_Enums.InstallationType.Client;
                case InstallationType.Server: return ConfigurationUpdater.Constants_and_Enums.InstallationType.Server;
                case InstallationType.StratocastClient: return ConfigurationUpdater.Constants_and_Enums.InstallationType.StratocastClient;
                case InstallationType.DirectoryServer: return ConfigurationUpdater.Constants_and_Enums.InstallationType.DirectoryServer;
            }
            throw new InvalidOperationException($"Invalid installation type: {type}");
        }

        /// <summary>
        /// Runs the configuration-file updater from the previous installation to the current one.
        /// It needs both overrides recorded by SetPreviousInstallationPath, a version for the type
        /// and a path for that version, and skips with a log entry when either is missing. Any
        /// exception is logged and swallowed.
        /// </summary>
        private static void UpgradeConfigurationFiles(InstallationType installationType)
        {
            ConfigurationFilesUpgradesLogger logger = new ConfigurationFilesUpgradesLogger(Log);
            try
            {
                Version previousVersion;
                ConfigurationFolderHelper.LastInstalledVersionsOverrides.TryGetValue(installationType, out previousVersion);
                if (previousVersion == null)
                {
                    logger.Trace($"No previous installation version found for {installationType} installation. Upgrade will be skipped");
                    return;
                }

                string previousInstallPath;
                ConfigurationFolderHelper.InstallationDirectoryOverrides.TryGetValue(previousVersion, out previousInstallPath);
                if (previousInstallPath == null)
                {
                    logger.Trace($"No previous installation path found for {installationType} installation with version {previousVersion}. Upgrade will be skipped");
                    return;
                }

                string currentInstallPath = InstallationFolderHelper.CurrentInstallationRootFolder;

                // The current configuration folder is created when needed before the updater runs.
                if (!Directory.Exists(ConfigurationFolderHelper.CurrentConfigurationFolder)) Directory.CreateDirectory(ConfigurationFolderHelper.CurrentConfigurationFolder);

                // Install path is well known
                previousVersion = new Version(previousVersion.Major, previousVersion.Minor, 0, 0);

                IConfigurationFilesUpdateInfo updateInfo =
                        new ConfigurationFilesUpdateInfo(
                            (previousInstallPath, previousVersion),
                            (currentInstallPath, null),
                            ConvertInstallationType(installationType));
                        
                IConfigurationFilesUpdater updater = new ConfigurationFilesUpdater(updateInfo, logger);

                // Hands over the app.config documents cached by CacheConfigurationFiles; without
                // that earlier call in the same process the cache is empty.
                s_cachedConfigurationFiles.ForEach(kvp => updater.AddToConfigurationFilesCache(kvp.Key, kvp.Value));

                updater.ProcessUpgrades();
            }
            catch(Exception ex)
            {
                logger.Trace($"Unhandled exception occurred when processing upgrades: {ex}");
            }
           
        }

        /// <summary>
        /// Runs the options-file upgrade steps in version order, ending with the step to the latest
        /// version. Each step is isolated: a failure is logged and the next step still runs, and
        /// its log handler is detached in finally.
        /// </summary>
        public static void UpgradeOptionsFiles(InstallationType installationType)
        {
            Log("UpgradeOptionsFiles: Start");

            var steps = new List<ProductUpgradeItem>
            {
                /* Note - SC 3.0 upgrades are not yet implemented */
                new SecurityCenterOptionsFilesUpgradeTo52(),
                new ApplicationGuidsUpgradeTo52(),
                new SecurityCenterOptionsFilesUpgradeTo53(),
                new SecurityCenterOptionsFilesUpgradeTo54(),
                new SecurityCenterOptionsFilesUpgradeTo55(),
                new SecurityCenterOptionsFilesUpgradeTo56(),
                new SecurityCenterOptionsFilesUpgradeTo57(),
                new SecurityCenterOptionsFilesUpgradeTo58(),
                new Upgrades._5._8.SCOptionsToUpgradeTo59(),
                new Upgrades._5._9.SCOptionsToUpgradeTo510(),
                new Upgrades._5._10.SCOptionsToUpgradeTo511(),
                new SCOptionsUpgradeToLatest(installationType)
            };

            foreach (var step in steps)
            {
                if (step == null)
                    continue;
                try
                {
                    Log($"Executing {step}");
                    step.LogMessage += ProductUpgradeItemLogMessage;
                    step.Execute(installationType);
                }
                catch (Exception ex)
                {
                    Log("UpgradeOptionsFiles: Exception " + ex);
                }
                finally
                {
                    step.LogMessage -= ProductUpgradeItemLogMessage;
                }
            }

            Log("UpgradeOptionsFiles: Stopped.");
        }

        public static void UpgradeHealthMonitoringCacheFiles(InstallationType installationType)
        {
            Log("UpgradeHealthMonitoringCacheFiles: Start");

            // A single step; its failure is logged and swallowed.
            HealthMonitoringCacheFilesUpgradeToLatestVersion step = new HealthMonitoringCacheFilesUpgradeToLatestVersion(installationType);
            try
            {
                step.Execute(installationType);
            }
            catch (Exception ex)
            {
                Log("UpgradeHealthMonitoringCacheFiles: Exception " + ex);
            }

            Log("UpgradeHealthMonitoringCacheFiles: Stopped.");
        }

        /// <summary>
        /// Relays log messages raised by upgrade items and the folder helpers into Log; a null
        /// argument is ignored.
        /// </summary>
        private static void ProductUpgradeItemLogMessage(object sender, MessageEventArgs e)
        {
            if (e != null)
            {
                Log(e.Message);
            }
        }

        /// <summary>
        /// Both overrides go straight to Log, which adds its own timestamp and line break, so each
        /// Write call becomes a separate log entry.
        /// </summary>
        public override void Write(string message)
        {
            Log(message);
        }

        public override void WriteLine(string message)
        {
            Log(message);
        }

        /// <summary>
        /// Calls ReflectionTryGetTranslatedString through reflection; any failure, such as a
        /// missing field, or a blank result returns defaultValue.
        /// </summary>
        private static string TryGetTranslatedString(string stringName, string defaultValue)
        {
            string translatedString = "";
            try
            {
                translatedString = (string)typeof(InstallHelper).GetMethod("ReflectionTryGetTranslatedString", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { stringName });
            }
            catch
            {
            }

            if (string.IsNullOrWhiteSpace(translatedString))
                return defaultValue;
            else
                return translatedString;
        }

        /// <summary>
        /// Reads the public static field named stringName on S as an int identifier and asks
        /// TLanguage for that string; a missing field throws, which TryGetTranslatedString catches.
        /// </summary>
        private static string ReflectionTryGetTranslatedString(string stringName)
        {
            return Lantedor.Sentinel.Resources.TLanguage.GetString((int)typeof(S).GetField(stringName, BindingFlags.Static | BindingFlags.Public).GetValue(null));
        }
    }
}
