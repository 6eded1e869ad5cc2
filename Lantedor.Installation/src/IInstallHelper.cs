/*
 * Declares the COM-visible installer helper contract and the installation type enumeration.
 * IInstallHelper exposes database, backup, port, licensing, culture, connection security and data
 * collector set operations, mostly taking strings and returning int, bool or string results.
 * InstallationType names installation kinds, including uninstall variants.
 */
using System;
using System.Runtime.InteropServices;

namespace Lantedor.Installation
{
    #region Interfaces

    /// <summary>
    /// The fixed GUID and ComVisible give COM callers a stable interface identity; renaming the
    /// GUID or reordering members changes what early-bound COM clients bind to.
    /// </summary>
    [Guid("2A25667A-F27E-43f9-BA21-6B522D8C422F")]
    [ComVisible(true)]
    public interface IInstallHelper
    {
        #region Methods

        /// <summary>
        /// The installation type arrives as a string rather than as the InstallationType enum, and
        /// the result is an int status.
        /// </summary>
        int CreateDataCollectorSet(string installationType, string installationPath);

        int CacheConfigurationFiles(string installationPath);

        int DeleteDataCollectorSet(string installationType, string installationPath);

        int InstallSynergisSettings(string installationType, string synergisSettingsInstallationOption);

        int UpgradeSynergisSettings(string installationType);

        void SetDatabaseConfiguration(string databaseServerName, bool isDirectory);

        void SetFullDatabaseConfiguration(string databaseServerName, string databaseName, string username, string password, bool isDirectory);

        string GetDirectoryDatabaseName();

        string GetLastInstalledDirectoryDatabaseServer();

        string GetDefaultDatabaseServer();

        int GetLastInstalledServerHttpPort();

        /// <summary>
        /// Return the last data collection policy selected by the user
        /// </summary>
        string GetLastCollectionPolicy();

        /// <summary>
        /// These four backup dates are returned as strings, not DateTime values.
        /// </summary>
        string GetLastDatabaseBackupDate();
        string GetLastDiffDatabaseBackupDate();
        string GetLastDatabaseLogBackupDate();
        string GetLastDatabaseBackupInfoRetrievalDate();

        bool SetAutomaticDirectoryDbBackup(bool enable);

        bool BackupDatabase(string databaseName, string serverName, string backupFolderPath);

        /// <summary>
        /// Enable or disable the automatic upgrades of the directory database
        /// </summary>
        bool SetAutomaticDirectoryDbUpgrades(bool enable);

        void CreateOrUpdatePatrollerSettings(string installationPath, int patrollerType);

        bool SetServerInformation(int webPort, int serverPort, string password);

        bool SetExpansionServerInfo(string endpoint, string password);

        /// <summary>
        /// Returns an int rather than a bool.
        /// </summary>
        int IsPortAvailable(int port);

        void SetLicensingConfiguration(string webActivationUrl);

        void SaveCulture(string cultureName);

        bool AddPluginRole(string pluginTypeGuid);

        bool SetAllowOnlyTrustedConnections(bool allowOnlyTrustedConnections, string installationType);

        bool IsAllowOnlyTrustedConnections();

        bool IsDirectoryServer(string lastInstallationType, string installationPath);

        string GetLastServerKind();

        bool DeactivateVideoUnitBasicAuthentication(bool deactivateBasicAuthentication);

        bool IsRefuseBasicAuthenticationSet(string installationType, string installationPath);

        bool ForceActivateRtsps(bool activateRtsps);

        /// <summary>
        /// The Previous installation path is stored in registry on SC 5.13+. 
        /// If the OldRegistryPath parameter is set, this method should be called to put the value in the new registry.
        /// </summary>
        bool SetPreviousInstallationPath(string path, string previousVersion, string installationType);

        bool UninstallCloudArchives();

        void SetCollectionPolicy(string collectionPolicy);

        void Cleanup();
        void Setup();

        string GetLicenseFeatureInPreviousInstallation(string featureName);

        void SetDatabaseConfigurationAzure(string databaseServerName, string username, string password, bool isDirectory);

        #endregion
    }

    #endregion

    /// <summary>
    /// No explicit values are given, so Server is 0 and UninstallCommon is 7; inserting a member
    /// shifts the number of every member after it. DataCollectorSetManager acts only on Server,
    /// Client and Common.
    /// </summary>
    public enum InstallationType
    {
        Server,
        DirectoryServer,
        Client,
        Common,
        StratocastClient,
        UninstallClient,
        UninstallServer,
        UninstallCommon
    }
}
