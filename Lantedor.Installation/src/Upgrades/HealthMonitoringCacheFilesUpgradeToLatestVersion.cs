using System;
using System.IO;

namespace Lantedor.Installation.Upgrades
{
    /// <summary>
    /// Carries the health monitoring cache of the previous install (the version the persisted
    /// cache recorded for the type) into this version's application data folder, unless this
    /// version already has one.
    /// </summary>
    public sealed class HealthMonitoringCacheFilesUpgradeToLatestVersion : ProductUpgradeItem
    {
        private const string HealthMonitoringFolderName = "HealthMonitoring";
        private readonly InstallationType m_installationType;

        public HealthMonitoringCacheFilesUpgradeToLatestVersion(InstallationType installationType)
        {
            m_installationType = installationType;
        }

        public override void Execute(InstallationType installationType)
        {
            if (!PersistedCache.Current.Installations.TryGetValue(m_installationType, out var lastInstalled))
            {
                Log($"{m_installationType} was not found in the cache. No health monitoring cache upgrade will be performed.");
                return;
            }
            var source = SecurityCenterEnvironment.GetAppDataDirectory(new Version(lastInstalled.Version));
            var target = SecurityCenterEnvironment.GetAppDataDirectory(Constants.InstallationVersion);
            DirectoryHelper.FullDirectoryCopy(Path.Combine(source.FullName, HealthMonitoringFolderName), Path.Combine(target.FullName, HealthMonitoringFolderName), Log);
        }
    }
}
