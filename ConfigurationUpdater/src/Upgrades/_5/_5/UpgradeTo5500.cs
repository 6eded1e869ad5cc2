using System;
using System.Collections.Generic;
using ConfigurationUpdater.Constants_and_Enums;
using ConfigurationUpdater.Interfaces;
using ConfigurationUpdater.Upgrades.Strategies.Default;

namespace ConfigurationUpdater.Upgrades._5._5
{
    class UpgradeTo5500 : ConfigurationFileUpgradeItem
    {
        internal UpgradeTo5500()
        {
            TargetVersion = new Version(5, 5, 0, 0);
            Logger = LogManager.Instance.GetClassLogger(typeof(UpgradeTo5500));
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
