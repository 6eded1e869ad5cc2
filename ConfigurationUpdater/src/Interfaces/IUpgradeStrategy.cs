using System;
using System.Collections.Generic;

namespace ConfigurationUpdater.Interfaces
{
    /// <summary>
    /// PreUpgrade must run before Upgrade so the context is ready.
    /// </summary>
    internal interface IUpgradeStrategy
    {
        /// <summary>
        /// Prepare all necessary components for the upgrade
        /// </summary>
        /// <param name="context">
        /// Context with tools to handle current configs
        /// </param>
        void PreUpgrade(IUpdateContext context);

        /// <summary>
        /// Do upgrade
        /// </summary>
        /// <param name="upgradeActions">
        /// Mapping installation from source version to target version
        /// </param>
        void Upgrade(IReadOnlyDictionary<string, Action> upgradeActions);
    }
}
