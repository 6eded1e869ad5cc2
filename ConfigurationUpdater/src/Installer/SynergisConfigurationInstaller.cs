/*
 * Writes the default configuration documents loaded from resources into the ConfigurationFiles
 * folder under the target path, deciding per file from the settings option and installation type
 * whether it may be written. The constructor initializes the shared LogManager, validates the
 * installation info and initializes ConfigurationFilesVersions on the target path, so a missing
 * folder stops construction before any deployment. DeployConfiguration saves each allowed document
 * after its optional update action, has FileManager copy configuration files and records the
 * product version; any exception there is logged, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Lantedor.Synergis.Common.Config.Define;
using ConfigurationUpdater.Constants_and_Enums;
using ConfigurationUpdater.Helpers;
using ConfigurationUpdater.Interfaces;

namespace ConfigurationUpdater.Installer
{
    public class SynergisConfigurationInstaller
    {
        private IConfigurationInstallationInfo InstallationInfo { get; }

        private ISeverityLogger Logger { get; }

        /// <summary>
        /// Keyed by file name: the installation type an entry concerns and whether an existing file
        /// may be overwritten; read only by CanDeployConfig.
        /// </summary>
        private IDictionary<string, (InstallationType Type, bool OverrideIfExists)> DeployConfigurationPerInstallation { get; }
        /// <summary>
        /// Keyed by file name: an action that edits the loaded document in place before it is
        /// saved, applied when the installation type has the entry's flag.
        /// </summary>
        private IDictionary<string, (InstallationType Type, Action<XDocument> ApplyAction)> UpdateConfigFileActions { get; }


        public SynergisConfigurationInstaller(IConfigurationInstallationInfo installationInfo, ILogger logger)
        {
            // LogManager has to be initialized before GetClassLogger below; ValidateData runs
            // before Logger is set, so its exception simply propagates out of the constructor.
            LogManager.Instance.Initialize(logger);
            installationInfo.ValidateData();
            Logger = LogManager.Instance.GetClassLogger(typeof(SynergisConfigurationInstaller));
            InstallationInfo = installationInfo;
            DeployConfigurationPerInstallation = new Dictionary<string, (InstallationType Type, bool)> 
            {
                { "ExtensionServer.PersistentServices.gconfig", (InstallationType.Server, true) },
                { "LantedorServer.PersistentServices.gconfig", (InstallationType.DirectoryServer, true) },
            };
            UpdateConfigFileActions = new Dictionary<string, (InstallationType Type, Action<XDocument> ApplyAction)>
            {
                {
                    "ExtensionServer.PersistentServices.gconfig",
                    (InstallationType.Server, DeployPersistenceServiceForExtensionServer)
                }
            };

            ConfigurationFilesVersions.Initialize(InstallationInfo.TargetPath, InstallationInfo.TargetPath);
        }

        public void DeployConfiguration()
        {
            try
            {
                Logger?.Information?.Trace("New configuration files deployment started.");
                Logger?.Information?.Trace("Retrieving configurationFiles to override from the source path.");
                var configsToDeploy = ResourceHelper.GetAllDefaultConfigsFromResource().ToList();
                Logger?.Information?.Trace($"There are {configsToDeploy.Count} configs to deploy.");

                foreach (var file in configsToDeploy)
                {
                    var destinationFilePath = GetConfigurationFileDestinationPath(file.Name);
                    if (CanDeployConfig(file.Name))
                    {
                        // The action mutates file.Document, so its edits become part of the save
                        // below; for the extension server file it may also write a second file.
                        if (UpdateConfigFileActions.TryGetValue(file.Name, out var updateAction) && 
                            InstallationInfo.InstallationType.HasFlag(updateAction.Type))
                        {
                            updateAction.ApplyAction(file.Document);
                        }
                        file.Document.Save(destinationFilePath);
                        Logger?.Debug?.Trace($"{file.Name} config saved.");
                    }
                }

                // Reached only after every allowed document is saved; an exception in the loop
                // skips copying and version recording and goes straight to the catch.
                FileManager.Instance
                    .Initialize(InstallationInfo.InstallationType, InstallationInfo.TargetPath,
                        InstallationInfo.TargetPath).CopyConfigurationFiles();

                ConfigurationFilesVersions.Instance?.SetVersion(InstallationInfo.InstallationType, new Version(Product.ProductVersion), true);
                ConfigurationFilesVersions.Instance?.Save();
            }
            catch (Exception e)
            {
                Logger?.Error?.Trace($"Configuration files deployment failed: {e}");
            }
        }

        /// <summary>
        /// Three checks in order, any of which allows deployment: DeployNewSettings unless the file
        /// has an entry whose type lacks the installation type's flags; KeepExistingSettings when
        /// the destination file is missing; any option when the entry matches the type and allows
        /// overwriting. Example: a file with no entry is written under DeployNewSettings, but under
        /// KeepExistingSettings only if it is absent.
        /// </summary>
        private bool CanDeployConfig(string documentName)
        {
            var destinationFilePath = GetConfigurationFileDestinationPath(documentName);
            var hasOverrideInfo = DeployConfigurationPerInstallation.TryGetValue(documentName, out var overrideInfo);

            if (InstallationInfo.InstallationOption == SynergisSettingsInstallationOption
                    .DeployNewSettings &&
                (!hasOverrideInfo || overrideInfo.Type.HasFlag(InstallationInfo.InstallationType)))
            {
                return true;
            }

            if (InstallationInfo.InstallationOption == SynergisSettingsInstallationOption.KeepExistingSettings &&
                !File.Exists(destinationFilePath))
            {
                return true;
            }

            // Deploy if the file is authorized to be overridden for this installation type
            if (hasOverrideInfo && overrideInfo.Type.HasFlag(InstallationInfo.InstallationType) && overrideInfo.OverrideIfExists)
            {
                return true;
            }
            
            return false;
        }

        private string GetConfigurationFileDestinationPath(string fileName)
        {
            return Path.Combine(InstallationInfo.TargetPath, "ConfigurationFiles", fileName);
        }

        /// <summary>
        /// Acts only on an exact Server match, saving the extension server document a second time
        /// under the LantedorServer persistent services name, so both files get its content.
        /// </summary>
        private void DeployPersistenceServiceForExtensionServer(XDocument document)
        {
            if (InstallationInfo.InstallationType == InstallationType.Server)
            {
                document.Save(GetConfigurationFileDestinationPath("LantedorServer.PersistentServices.gconfig"));
            }
        }
    }
}
