using System.Collections.Generic;

namespace ConfigurationUpdater.Upgrades.Strategies.Default
{
    internal class ClientDefaultStrategy : UpgradeStrategy
    {
        /// <summary>
        /// Language.xml is kept when it is present but gets no default, so a client without it ends
        /// up with no Language.xml.
        /// </summary>
        internal ClientDefaultStrategy()
        {
            // Configuration files we want to keep from previous version, if missing we take default version
            ConfigsToKeep = new List<(string, bool)>
            {
                ("Language.xml", false),
                ("GeneralSettings.gconfig", true),
                ("App.SecurityDesk.config", true),
                ("App.ConfigTool.config", true)
            };

            Logger = LogManager.Instance.GetClassLogger(typeof(ClientDefaultStrategy));
        }
    }
}
