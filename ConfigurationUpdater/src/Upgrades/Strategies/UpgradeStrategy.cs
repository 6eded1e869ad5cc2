using System;
using System.Collections.Generic;
using System.Linq;
using ConfigurationUpdater.Interfaces;

namespace ConfigurationUpdater.Upgrades.Strategies
{
    /// <summary>
    /// Decides which documents survive the upgrade for an installation type and which upgrade
    /// actions run against them.
    /// </summary>
    internal abstract class UpgradeStrategy : IUpgradeStrategy
    {
        #region Fields

        /// <summary>
        /// Configs to keep are the only files taken as default if missing.
        /// They will be override in this InstallationPath by backed up version.
        /// </summary>
        protected HashSet<string> DefaultConfigsToTakeIfNotFound = new HashSet<string>();

        /// <summary>
        /// Configs Step will automatically generate and pre-override with this InstallationPath default configuration.
        /// (whether config backed-up exist or not)
        /// </summary>
        protected HashSet<string> ConfigsToOverrideFromDefault = new HashSet<string>();

        /// <summary>
        /// Configurations files to keep. Only configurations to keep are taken from previous version.
        /// Bool to keep or not same configurationFile between client/server.
        /// </summary>
        protected IList<(string, bool)> ConfigsToKeep = new List<(string, bool)>();

        /// <summary>
        /// Configurations files we don't handled.
        /// Not taken from previous version and not generated from embedded default.
        /// </summary>
        protected IList<string> ConfigsToSkip = new List<string>();

        /// <summary>
        /// Shortcut to logger
        /// </summary>
        protected ISeverityLogger Logger;

        #endregion

        #region Public methods

        /// <inheritdoc />
        public void PreUpgrade(IUpdateContext context)
        {
            Logger?.Information?.Trace("Started PreUpgrade");

            // Only handled config to keep if defined. Else take all configurationsFile from previous installation.
            if (ConfigsToKeep.Count != 0)
            {
                Logger?.Information?.Trace($"Found {ConfigsToKeep.Count} configurationFiles to keep [{string.Join(",", ConfigsToKeep.Select(c => c.Item1))}].");

                var documents = ConfigsToKeep.Select(c => c.Item1);
                Logger?.Information?.Trace("Exclude all other documents");
                // false is passed here, so no defaults are created for this step. Only entries
                // flagged true are filled in from defaults below.
                context.Container.ExcludeAllDocumentExcept(documents.ToList(), false);

                // Add configs from embedded resource if missing
                foreach (var configToKeep in ConfigsToKeep.Where(c => c.Item2))
                {
                    DefaultConfigsToTakeIfNotFound.Add(configToKeep.Item1);
                }
            }

            // Remove configs to skip
            context.Container.ExcludeDocuments(ConfigsToSkip);

            // Add configs from embedded resource if missing
            foreach (string configName in DefaultConfigsToTakeIfNotFound)
            {
                try
                {
                    context.Container.GetOrCreateDocument(configName, true);
                }
                catch (InvalidOperationException e)
                {
                    // Cannot find document, this valid. This means default configurationFile does not exist
                    Logger?.Error?.Trace(e.Message);
                }
            }

            // Pre-Override configs from default (generate files if missing)
            foreach (string fileName in ConfigsToOverrideFromDefault)
            {
                // This overwrites unconditionally, so any document from the previous installation
                // with this name is lost.
                context.Container.CreateDefaultDocument(fileName, true);
            }
        }

        /// <inheritdoc />
        public virtual void Upgrade(IReadOnlyDictionary<string, Action> upgradeActions)
        {
            if (upgradeActions == null || upgradeActions.Count == 0)
            {
                Logger?.Information?.Trace("No upgrade action found, will skip.");
                return;
            }

            const string msgStart = "Start upgrade documents [{0}]";
            // When a keep list exists, only actions keyed by a kept document run, and they run in
            // keep-list order. Actions for any other document are ignored.
            if (ConfigsToKeep.Count > 0)
            {
                // Run UpgradeActions only on configurations we want to keep
                Logger?.Information?.Trace(string.Format(msgStart, string.Join(",", ConfigsToKeep) ?? ""));
                foreach ((string key, bool value) configToKeep in ConfigsToKeep)
                {
                    upgradeActions.TryGetValue(configToKeep.key, out Action action);
                    action?.Invoke();
                }
            }
            else
            {
                // Run all inner upgrade actions
                Logger?.Information?.Trace(string.Format(msgStart, string.Join(",", upgradeActions.Keys) ?? ""));
                foreach (KeyValuePair<string, Action> kvp in upgradeActions)
                {
                    // A null action in the dictionary would throw here. The keep-list branch above
                    // tolerates one.
                    kvp.Value.Invoke();
                }
            }
        }

        #endregion
    }
}
