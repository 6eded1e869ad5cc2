namespace Lantedor.Installation.Upgrades
{
    /// <summary>
    /// The last options-file step: 5.11 to this version; a cloud client also gets the cloud
    /// branding in its general settings.
    /// </summary>
    public sealed class SCOptionsUpgradeToLatest : OptionsFilesUpgradeToNext
    {
        private readonly InstallationType m_installationType;

        public SCOptionsUpgradeToLatest(InstallationType installationType)
            : base("5.11", Constants.InstallationVersion.ToString(2))
        {
            m_installationType = installationType;
        }

        public override void Execute(InstallationType installationType)
        {
            base.Execute(installationType);
            if (m_installationType == InstallationType.StratocastClient)
            {
                StratocastSteps.UpdateGeneralSettings(this);
            }
        }
    }
}
