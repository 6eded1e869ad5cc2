/*
 * Defines installation types as combinable bit flags, where All (int.MaxValue) contains every
 * defined flag, plus the choices for handling existing settings.
 */
using System;

namespace ConfigurationUpdater.Constants_and_Enums
{
    [Flags]
    public enum InstallationType
    {
        Server = 1 << 0,
        DirectoryServer = 1 << 1,
        Client = 1 << 2,
        StratocastClient = 1 << 3,
        All = int.MaxValue
    }

    public enum SynergisSettingsInstallationOption
    {
        DeployNewSettings,
        KeepExistingSettings,
        UpgradeOldSettings
    }
}
