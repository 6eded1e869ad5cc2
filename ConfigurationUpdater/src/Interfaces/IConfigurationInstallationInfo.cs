/*
 * Describes an installation: its target path, its installation type, and what to do with existing
 * settings, plus a validation call.
 */
using ConfigurationUpdater.Constants_and_Enums;

namespace ConfigurationUpdater.Interfaces
{
    public interface IConfigurationInstallationInfo
    {
        string TargetPath { get; }
        InstallationType InstallationType { get; }
        SynergisSettingsInstallationOption InstallationOption { get; }

        void ValidateData();
    }
}
