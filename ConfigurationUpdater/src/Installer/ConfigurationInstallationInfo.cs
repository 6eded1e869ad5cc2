/*
 * Holds the target folder, installation type and settings option chosen for an installation, fixed
 * at construction, and lets a caller confirm the target folder exists before anything is written
 * there.
 */
using System.IO;
using ConfigurationUpdater.Constants_and_Enums;
using ConfigurationUpdater.Interfaces;

namespace ConfigurationUpdater.Installer
{
    public class ConfigurationInstallationInfo : IConfigurationInstallationInfo
    {
        public string TargetPath { get; }

        public InstallationType InstallationType { get; }

        public SynergisSettingsInstallationOption InstallationOption { get; }

        public ConfigurationInstallationInfo(string targetPath, InstallationType installationType, SynergisSettingsInstallationOption installationOption)
        {
            TargetPath = targetPath;
            InstallationType = installationType;
            InstallationOption = installationOption;
        }

        /// <summary>
        /// Throws InvalidDataException when TargetPath is null, empty or not an existing directory;
        /// otherwise it returns without side effects.
        /// </summary>
        public void ValidateData()
        {
            if (string.IsNullOrEmpty(TargetPath) || !Directory.Exists(TargetPath))
            {
                throw new InvalidDataException("Invalid installation info data: TargetPath[" + TargetPath + "]");
            }
        }
    }
}
