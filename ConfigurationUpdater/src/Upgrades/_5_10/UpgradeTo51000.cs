using System;
using System.Collections.Generic;
using ConfigurationUpdater.Constants_and_Enums;
using ConfigurationUpdater.Interfaces;
using ConfigurationUpdater.Upgrades.Strategies.Default;

namespace ConfigurationUpdater.Upgrades._5_10
{
    class UpgradeTo51000 : ConfigurationFileUpgradeItem
    {
        internal UpgradeTo51000()
        {
            // Version compares components numerically, so minor 10 places this step after 5.9.0.0.
            TargetVersion = new Version(5, 10, 0, 0);
            Logger = LogManager.Instance.GetClassLogger(typeof(UpgradeTo51000));
        }

        protected override void InternalInitialize()
        {
            UpgradesStrategy = new Dictionary<InstallationType, IUpgradeStrategy>
            {
                {
                    InstallationType.Server, new ServerDefaultStrategy(Context)
                },
                {
                    InstallationType.DirectoryServer, new ServerDefaultStrategy(Context)
                },
                {
                    InstallationType.Client, new ClientDefaultStrategy()
                },
                {
                    InstallationType.StratocastClient, new StratocastDefaultStrategy(Context)
                }
            };
        }
    }
}
