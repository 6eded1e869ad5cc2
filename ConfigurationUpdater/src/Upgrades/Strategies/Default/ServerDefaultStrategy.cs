/*
 * Configures the shared upgrade strategy for server installations. ConfigsToKeep stays empty, so
 * PreUpgrade keeps every previous document and applies only the skip and override lists chosen
 * here.
 */
using System.Collections.Generic;
using ConfigurationUpdater.Constants_and_Enums;
using ConfigurationUpdater.Interfaces;

namespace ConfigurationUpdater.Upgrades.Strategies.Default
{
    internal class ServerDefaultStrategy : UpgradeStrategy
    {
        internal ServerDefaultStrategy(IUpdateContext context)
        {
            // The two server types mirror each other: each regenerates its own persistent-services
            // file from the default and drops the other one's. Any other installation type leaves
            // both lists empty, so nothing is skipped or overridden.
            switch (context.UpdateInfo.InstallationType)
            {
                case InstallationType.Server:
                    ConfigsToOverrideFromDefault = new HashSet<string>
                    {
                        "ExtensionServer.PersistentServices.gconfig",
                    };

                    ConfigsToSkip = new List<string>
                    {
                        "LantedorServer.PersistentServices.gconfig",
                    };
                    break;

                case InstallationType.DirectoryServer:
                    ConfigsToOverrideFromDefault = new HashSet<string>
                    {
                        "LantedorServer.PersistentServices.gconfig",
                    };

                    ConfigsToSkip = new List<string>
                    {
                        "ExtensionServer.PersistentServices.gconfig",
                    };
                    break;
            }

            Logger = LogManager.Instance.GetClassLogger(typeof(ServerDefaultStrategy));
        }
    }
}
