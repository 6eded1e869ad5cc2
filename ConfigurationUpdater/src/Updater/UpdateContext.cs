/*
 * Pairs the update info with the configuration container so version-independent updates and each
 * upgrade item share the same documents and versions.
 */
using ConfigurationUpdater.Interfaces;

namespace ConfigurationUpdater.Updater
{
    internal class UpdateContext : IUpdateContext
    {
        internal UpdateContext(IConfigurationFilesUpdateInfo updateInfo, IConfigurationFilesContainer container)
        {
            UpdateInfo = updateInfo;
            Container = container;
        }
        public IConfigurationFilesUpdateInfo UpdateInfo { get; }
        public IConfigurationFilesContainer Container { get; }
    }
}
