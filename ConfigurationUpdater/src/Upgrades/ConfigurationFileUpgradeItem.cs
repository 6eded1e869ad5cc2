using System;
using System.Collections.Generic;
using System.Xml.Linq;
using ConfigurationUpdater.Constants_and_Enums;
using ConfigurationUpdater.Interfaces;

namespace ConfigurationUpdater.Upgrades
{
    /// <summary>
    /// Base for a single versioned upgrade step. A subclass sets TargetVersion in its constructor
    /// and fills the strategies and actions in InternalInitialize.
    /// </summary>
    internal abstract class ConfigurationFileUpgradeItem : IConfigurationFileUpgradeItem
    {
        #region Fields

        protected bool IsInitialized;
        protected IUpdateContext Context;
        protected ISeverityLogger Logger;

        /// <summary>
        /// List of installation type handled and their related UpgradeStrategy.
        /// Defined by children type.
        /// </summary>
        protected IReadOnlyDictionary<InstallationType, IUpgradeStrategy> UpgradesStrategy;

        /// <summary>
        /// List of configurationFiles name and their equivalent UpgradeAction to execute.
        /// </summary>
        protected IReadOnlyDictionary<string, Action> UpgradeActions;

        #endregion

        #region Properties

        /// <summary>
        /// Version to upgrade configurationFiles to
        /// </summary>
        public Version TargetVersion { get; protected set; }

        #endregion

        #region Public methods

        /// <inheritdoc />
        public void Initialize(IUpdateContext context)
        {
            Context = context;

            // A step outside the version range never builds its strategies, so IsInitialized stays
            // false and Execute does nothing.
            if (CanExecute())
            {
                InternalInitialize();
                IsInitialized = true;
            }
        }

        /// <inheritdoc />
        public void Execute()
        {
            if (CanExecute())
            {
                if (!IsInitialized)
                {
                    Logger?.Debug?.Trace("UpgradeItem not initialized before calling Execute()");
                    return;
                }

                // Installation types missing from UpgradesStrategy are skipped without being
                // treated as an error.
                if (!UpgradesStrategy.TryGetValue(Context.UpdateInfo.InstallationType, out IUpgradeStrategy strategy))
                {
                    Logger?.Debug?.Trace("No Upgrade Strategy defined for the current UpgradeItem, will skip");
                    return;
                }

                Logger?.Information?.Trace($"Upgrading to version {TargetVersion}");

                // PreUpgrade must run before Upgrade, because actions expect the kept and default
                // documents to be in the container already.
                strategy.PreUpgrade(Context);
                strategy.Upgrade(UpgradeActions);

                Logger?.Information?.Trace("UpgradeItem executed.");

                // Advancing the source version means a later step's CanExecute compares against
                // this step's TargetVersion. For example, going from 5.9 to 5.12 runs 5.10.4
                // first, and the 5.12 check then uses 5.10.4 as its source.
                InternalUpgradeContextSourceVersion();
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// (Optional) Override this method for child classes initialization logic
        /// </summary>
        protected virtual void InternalInitialize()
        {
            // Override if any specific logic
        }

        /// <summary>
        /// Validate if this ConfigurationFileUpgradeItem required to be applied for the update
        /// </summary>
        protected bool CanExecute()
        {
            return TargetVersion.CompareTo(Context.UpdateInfo.Source.version) > 0 &&
                   TargetVersion.CompareTo(Context.UpdateInfo.Target.version) <= 0;
        }

        /// <summary>
        /// Shortcut method to get the general settings config xml document
        /// </summary>
        protected XDocument GetGeneralSettingsConfig()
        {
            return GetOrCreateDocument("GeneralSettings.gconfig");
        }

        /// <summary>
        /// Shortcut method to get the AppSecurityDesk config xml document
        /// </summary>
        protected XDocument GetAppSecurityDeskConfig()
        {
            return GetOrCreateDocument("App.SecurityDesk.config");
        }

        /// <summary>
        /// Shortcut method to get the mediaGateway config xml document
        /// </summary>
        protected XDocument GetMediaGatewayConfig()
        {
            return GetOrCreateDocument("MediaGateway.gconfig");
        }

        /// <summary>
        /// Returns configuration document from the container.
        /// Will create the file using defaults if not present.
        /// </summary>
        private XDocument GetOrCreateDocument(string documentName)
        {
            // Errors become null so that actions can skip a document that has no default. Callers
            // must check for null.
            try
            {
                return Context.Container.GetOrCreateDocument(documentName, true);
            }
            catch (Exception e)
            {
                Logger?.Warning?.Trace(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Update context Source version with this UpgradeItem TargetVersion
        /// </summary>
        private void InternalUpgradeContextSourceVersion()
        {
            Context.UpdateInfo.UpdateSourceVersion(TargetVersion);
        }

        #endregion
    }
}
