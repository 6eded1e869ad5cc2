using System;
using System.Collections.Generic;
using ConfigurationUpdater.Constants_and_Enums;
using ConfigurationUpdater.Interfaces;
using ConfigurationUpdater.Upgrades.Strategies.Default;

namespace ConfigurationUpdater.Upgrades._5_12
{
    internal class UpgradeTo51200 : ConfigurationFileUpgradeItem
    {
        internal UpgradeTo51200()
        {
            TargetVersion = new Version(5, 12, 0, 0);
            Logger = LogManager.Instance.GetClassLogger(typeof(UpgradeTo51200));
        }

        protected override void InternalInitialize()
        {
            UpgradesStrategy = new Dictionary<InstallationType, IUpgradeStrategy>
            {
                { InstallationType.Server, new ServerDefaultStrategy(Context) },
                { InstallationType.DirectoryServer, new ServerDefaultStrategy(Context) },
                { InstallationType.Client, new ClientDefaultStrategy() },
                { InstallationType.StratocastClient, new StratocastDefaultStrategy(Context) }
            };
        }
    }
}
