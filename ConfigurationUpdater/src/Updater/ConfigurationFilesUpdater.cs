/*
 * Drives an upgrade of configuration files from a source installation to a target one.
 * Construction validates the update info, sets up logging and the version store, may raise the
 * source version to the stored config version, and fills a missing target version from the upgrade
 * list. ProcessUpgrades loads embedded defaults and source documents into a container, adds cached
 * extra documents, runs version-independent updates, runs the upgrade items in ascending
 * target-version order when the source is new enough, then saves documents, the version record and
 * auxiliary files. Errors inside ProcessUpgrades are logged, not thrown.
 */
using ConfigurationUpdater.Container;
using ConfigurationUpdater.Constants_and_Enums;
using ConfigurationUpdater.Interfaces;
using ConfigurationUpdater.Upgrades;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Lantedor;
using System.Diagnostics;

namespace ConfigurationUpdater.Updater
{
    public class ConfigurationFilesUpdater : IConfigurationFilesUpdater
    {
        private ISeverityLogger m_logger;
        private IConfigurationFilesUpdateInfo m_updateInfo;
        private ICollection<IConfigurationFileUpgradeItem> m_upgrades;
        private IConfigurationFilesReader m_configurationFilesReader;
        /// <summary>
        /// Documents added here before ProcessUpgrades are set into the container after the reader
        /// has loaded its files; a repeated name replaces the earlier entry here.
        /// </summary>
        private IDictionary<string, XDocument> m_configurationFilesToCache = new Dictionary<string, XDocument>();
        /// <summary>
        /// Source versions below this skip every upgrade item, though documents are still saved.
        /// </summary>
        private readonly Version m_upgradesSupportedOnlyFrom = new Version(5, 4, 0, 0);
        public ConfigurationFilesUpdater(IConfigurationFilesUpdateInfo updateInfo, ILogger logger = null)
        {
            // Initialized before the reader is built because the reader's constructor fetches its
            // class logger, which captures the logger present at that moment.
            LogManager.Instance.Initialize(logger);
            ConfigurationFileReader configurationFilesReader = new ConfigurationFileReader(new ConfigurationFilesContainer(new Writers.ConfigurationFileGenerator(updateInfo.Target.path)));
            InternalInitialize(configurationFilesReader, updateInfo, logger);
        }

        /// <summary>
        /// Takes any reader in place of the file-system reader built by the public constructor.
        /// </summary>
        internal ConfigurationFilesUpdater(IConfigurationFilesReader reader, IConfigurationFilesUpdateInfo updateInfo, ILogger logger = null)
        {
            InternalInitialize(reader, updateInfo, logger);
        }

        private void InternalInitialize(IConfigurationFilesReader reader, IConfigurationFilesUpdateInfo updateInfo, ILogger logger = null)
        {
            // Runs first, so invalid paths or a null source version throw from the constructor
            // before any state is set.
            updateInfo.ValidateData();
            LogManager.Instance.Initialize(logger);
            m_logger = LogManager.Instance.GetClassLogger(typeof(ConfigurationFilesUpdater));
            m_updateInfo = updateInfo;
            m_configurationFilesReader = reader;
            ConfigurationFilesVersions.Initialize(m_updateInfo.Source.path, m_updateInfo.Target.path);
            var targetVersion = ConfigurationFilesVersions.Instance?.GetVersion(m_updateInfo.InstallationType);
            if (m_updateInfo.Source.version.Major == targetVersion?.Major && m_updateInfo.Source.version.Minor == targetVersion?.Minor)
            {
                m_logger?.Information?.Trace($"ConfigVersion found, source version will be updated to {targetVersion}");
                m_updateInfo.UpdateSourceVersion(targetVersion);
            }

            try
            {
                m_upgrades = GetUpgradeItems();
            }
            catch (Exception e)
            {
                m_logger?.Error?.Trace($"Error when initializing upgradeItems: {e}");
                // Returning here leaves the upgrade list and the target version unset.
                return;
            }

            if(updateInfo.Target.version == null)
            {
                // Uses the last item in GetUpgradeItems order, not the highest version after
                // sorting.
                updateInfo.UpdateTargetVersion(m_upgrades.Last().TargetVersion);
            }
        }

        public void AddToConfigurationFilesCache(string configName, XDocument document)
        {
            m_configurationFilesToCache[configName] = document;
        }

        public void ProcessUpgrades()
        {
            try
            {
                m_logger?.Information?.Trace($"Upgrade processing started.");
                m_logger?.Information?.Trace($"Upgrade from version {m_updateInfo.Source.version} to {m_updateInfo.Target.version}.");
                var sourceConfigurationFilePath = Path.Combine(m_updateInfo.Source.path, "ConfigurationFiles");
                // Creating the ConfigurationFiles subdirectory when absent lets Construct succeed,
                // since it throws for a missing directory; the container then holds only embedded
                // defaults and cached documents.
                if (!Directory.Exists(sourceConfigurationFilePath))
                {
                    m_logger?.Information?.Trace($"{sourceConfigurationFilePath} not found, will be created.");
                    Directory.CreateDirectory(sourceConfigurationFilePath);
                }

                var configurationContainer = m_configurationFilesReader.Construct(sourceConfigurationFilePath);
                m_logger?.Information?.Trace($"Caching extra configuration files to containers.");
                m_configurationFilesToCache.ForEach(kvp => configurationContainer.SetDocument(kvp.Key, kvp.Value));
                var context = new UpdateContext(m_updateInfo, configurationContainer);

                try
                {
                    AllVersionUpdater.ApplyUpdates(context);
                }
                catch (Exception e)
                {
                    m_logger?.Error?.Trace($"AllVersionUpdater.ApplyUpdates failed with exception: {e}");
                }

                if (context.UpdateInfo.Source.version >= m_upgradesSupportedOnlyFrom)
                {
                    foreach (var upgradeItem in m_upgrades.OrderBy(x => x.TargetVersion))
                    {
                        // Every item gets the same context before Execute; an exception from any
                        // item stops the remaining items and jumps to the outer catch, skipping
                        // all saving below.
                        upgradeItem.Initialize(context);
                        upgradeItem.Execute();
                    }

                    m_logger?.Information?.Trace($"ConfigurationFiles upgrade processing finished.");
                }
                else
                {
                    m_logger?.Warning?.Trace($"Upgrade from {context.UpdateInfo.Source.version} not supported.");
                }

                m_logger?.Information?.Trace($"Start saving configurationFiles document.");
                // Records the product version for this installation type before the documents are
                // saved.
                ConfigurationFilesVersions.Instance?.SetVersion(m_updateInfo.InstallationType, new Version(Lantedor.Synergis.Common.Config.Define.Product.ProductVersion), true);
                configurationContainer.Save();
                m_logger?.Information?.Trace($"Executing extra process (copying non-configurationFiles files)...");
                // FileManager is a singleton that ignores re-initialization, so only the first
                // run's paths and type apply within the process.
                FileManager.Instance.Initialize(m_updateInfo).CopyConfigurationFiles();
                // Runs after the container is saved, reading from the in-memory container.
                DeployPersistentServicesConfigForExtensionServer(configurationContainer);
                m_logger?.Information?.Trace("Serializing and saving configVersion.");
                // The version record is written last, so any earlier failure leaves it unsaved.
                ConfigurationFilesVersions.Instance?.Save();
                m_logger?.Information?.Trace("Processing upgrades ended successfully");
            }
            catch (Exception e)
            {
                m_logger?.Error?.Trace($"Error during process: {e}");
            }
        }
        
        /// <summary>
        /// For server installations, the content of ExtensionServer.PersistentServices.gconfig, when present,
        /// is saved as LantedorServer.PersistentServices.gconfig in the target ConfigurationFiles directory.
        /// </summary> 
        private void DeployPersistentServicesConfigForExtensionServer(IConfigurationFilesContainer container)
        {
            // An equality test, so only the exact Server value passes, not a combination that
            // includes it.
            if (m_updateInfo.InstallationType != InstallationType.Server)
            {
                return;
            }

            string extensionServerPersistentServiceFileName = "ExtensionServer.PersistentServices.gconfig";
            if (container.Contains(extensionServerPersistentServiceFileName))
            {
                var persistentServicesFilePath = Path.Combine(m_updateInfo.Target.path, "ConfigurationFiles", 
                    $"LantedorServer.PersistentServices.gconfig");
                m_logger?.Debug?.Trace($"Saving {extensionServerPersistentServiceFileName} to {persistentServicesFilePath}");
                container.GetOrCreateDocument(extensionServerPersistentServiceFileName, false).Save(persistentServicesFilePath);
            }
        }

        /// <summary>
        /// A fresh list on each call; ProcessUpgrades sorts it by TargetVersion, while the
        /// constructor's Last() uses this order.
        /// </summary>
        private static List<IConfigurationFileUpgradeItem> GetUpgradeItems()
        {
            return new List<IConfigurationFileUpgradeItem>
            {
                new Upgrades._5._5.UpgradeTo5500(),
                new Upgrades._5._6.UpgradeTo5600(),
                new Upgrades._5._7.UpgradeTo5700(),
                new Upgrades._5._8.UpgradeTo5800(),
                new Upgrades._5._9.UpgradeTo5900(),
                new Upgrades._5_10.UpgradeTo51000(),
                new Upgrades._5_10.UpgradeTo51040(),
                new Upgrades._5_12.UpgradeTo51200(),
            };
        }
    }
}
