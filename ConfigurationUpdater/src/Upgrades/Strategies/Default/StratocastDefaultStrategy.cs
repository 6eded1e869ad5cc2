/*
 * Upgrade strategy that keeps only the general settings document from the previous installation.
 * After the regular upgrade actions run, it forces the branding attribute of the
 * ApplicationVisuals element in that document to Cloud. Because the document's keep flag is true,
 * the base PreUpgrade creates it from its default when it was not kept.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using ConfigurationUpdater.Interfaces;

namespace ConfigurationUpdater.Upgrades.Strategies.Default
{
    internal class StratocastDefaultStrategy : UpgradeStrategy
    {
        protected IUpdateContext Context;

        internal StratocastDefaultStrategy(IUpdateContext context)
        {
            Context = context;
            Logger = LogManager.Instance.GetClassLogger(typeof(StratocastDefaultStrategy));

            // Configuration files we want to keep from previous version, if missing we take default version
            ConfigsToKeep = new List<(string, bool)>
            {
                ("GeneralSettings.gconfig", true)
            };
        }

        /// <summary>
        /// This override runs even when base.Upgrade returns early for an empty action map, so the
        /// branding is set every time an upgrade item executes with this strategy. The container is
        /// asked without a default, so it throws if the document is absent.
        /// </summary>
        public override void Upgrade(IReadOnlyDictionary<string, Action> upgradeActions)
        {
            base.Upgrade(upgradeActions);
            XDocument generalConfigDocument = Context.Container.GetOrCreateDocument("GeneralSettings.gconfig");
            UpdateGeneralSettings(generalConfigDocument);
        }

        internal void UpdateGeneralSettings(XDocument document)
        {
            Logger?.Information?.Trace("Started updating generalSettings");

            try
            {
                // A document without a root is left unchanged. A null document throws inside the
                // try and ends up in the catch log.
                if (document.Root != null)
                {
                    XElement applicationVisuals = document.Root.Element("ApplicationVisuals");
                    if (applicationVisuals != null)
                    {
                        XAttribute? branding = applicationVisuals.Attribute("branding");
                        if (branding != null)
                        {
                            branding.Value = "Cloud";
                        }
                        else
                        {
                            applicationVisuals.Add(new XAttribute("branding", "Cloud"));
                        }
                    }
                    else
                    {
                        var applicationVisualsElement = new XElement("ApplicationVisuals");
                        applicationVisualsElement.Add(new XAttribute("branding", "Cloud"));
                        document.Root.Add(applicationVisualsElement);
                    }
                }
                Logger?.Information?.Trace("Ended updating generalSettings");
            }
            catch (Exception)
            {
                Logger?.Error?.Trace("Cannot update stratocaster GeneralSettings.gconfig. File does not exist.");
            }
        }
    }
}
