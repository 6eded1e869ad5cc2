namespace Lantedor.Installation.Upgrades
{
    /// <summary>
    /// Carries the options files from one version's folders to the next version's.
    /// </summary>
    public abstract class OptionsFilesUpgradeToNext : ConfigurationFileUpgradeItem
    {
        private readonly string m_sourceVersion;
        private readonly string m_targetVersion;

        protected OptionsFilesUpgradeToNext(string sourceVersion, string targetVersion)
        {
            m_sourceVersion = sourceVersion;
            m_targetVersion = targetVersion;
        }

        public override void Execute(InstallationType installationType)
        {
            CarryOptionsFiles(m_sourceVersion, m_targetVersion);
        }
    }

    public sealed class SecurityCenterOptionsFilesUpgradeTo54 : OptionsFilesUpgradeToNext
    {
        public SecurityCenterOptionsFilesUpgradeTo54() : base("5.3", "5.4") { }
    }

    public sealed class SecurityCenterOptionsFilesUpgradeTo55 : OptionsFilesUpgradeToNext
    {
        public SecurityCenterOptionsFilesUpgradeTo55() : base("5.4", "5.5") { }
    }

    public sealed class SecurityCenterOptionsFilesUpgradeTo56 : OptionsFilesUpgradeToNext
    {
        public SecurityCenterOptionsFilesUpgradeTo56() : base("5.5", "5.6") { }
    }

    public sealed class SecurityCenterOptionsFilesUpgradeTo57 : OptionsFilesUpgradeToNext
    {
        public SecurityCenterOptionsFilesUpgradeTo57() : base("5.6", "5.7") { }
    }

    public sealed class SecurityCenterOptionsFilesUpgradeTo58 : OptionsFilesUpgradeToNext
    {
        public SecurityCenterOptionsFilesUpgradeTo58() : base("5.7", "5.8") { }
    }
}

namespace Lantedor.Installation.Upgrades._5._8
{
    public sealed class SCOptionsToUpgradeTo59 : OptionsFilesUpgradeToNext
    {
        public SCOptionsToUpgradeTo59() : base("5.8", "5.9") { }
    }
}

namespace Lantedor.Installation.Upgrades._5._9
{
    public sealed class SCOptionsToUpgradeTo510 : OptionsFilesUpgradeToNext
    {
        public SCOptionsToUpgradeTo510() : base("5.9", "5.10") { }
    }
}

namespace Lantedor.Installation.Upgrades._5._10
{
    public sealed class SCOptionsToUpgradeTo511 : OptionsFilesUpgradeToNext
    {
        public SCOptionsToUpgradeTo511() : base("5.10", "5.11") { }
    }
}
