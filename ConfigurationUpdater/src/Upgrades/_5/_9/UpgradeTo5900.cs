using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ConfigurationUpdater.Constants_and_Enums;
using ConfigurationUpdater.Interfaces;
using ConfigurationUpdater.Upgrades.Strategies.Default;

namespace ConfigurationUpdater.Upgrades._5._9
{
    class UpgradeTo5900 : ConfigurationFileUpgradeItem
    {
        internal UpgradeTo5900()
        {
            TargetVersion = new Version(5, 9, 0, 0);
            Logger = LogManager.Instance.GetClassLogger(typeof(UpgradeTo5900));
        }

        protected override void InternalInitialize()
        {
            UpgradeActions = new Dictionary<string, Action>
            {
                {
                    "GeneralSettings.gconfig", UpgradeGeneralSettingsAction
                }
            };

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

        private void UpgradeGeneralSettingsAction()
        {
            UpgradeGeneralSettings(GetGeneralSettingsConfig());
        }

        private void UpgradeGeneralSettings(XDocument document)
        {
            if (document == null)
            {
                return;
            }

            // ToArray fixes the list of overrides before the loop edits their children. A missing
            // root, mediaPlayer or dimensionOverrides yields null and ends with a debug message;
            // an empty dimensionOverrides gives an empty array and no change.
            var dimensionOverrides = document.Root?.Element("mediaPlayer")?.Element("dimensionOverrides")
                ?.Elements("dimensionOverride").ToArray();
            if (dimensionOverrides == null)
            {
                Logger?.Debug?.Trace("Cannot update 'GeneralSettings.gconfig'. Cannot find dimensionOverrides.");
                return;
            }

            foreach (var dimensionOverride in dimensionOverrides)
            {
                // Element returns only the first viewableSize child, so a second one in the same
                // override is left unchanged.
                var viewableSizeElement = dimensionOverride.Element("viewableSize");
                if (viewableSizeElement == null)
                {
                    continue;
                }

                if (viewableSizeElement.Name == "viewableSize")
                {
                    //Old "viewableSize" element rename to aspectRatio"
                    var height = viewableSizeElement.Attribute("height")?.Value;
                    var width = viewableSizeElement.Attribute("width")?.Value;
                    // An element lacking either attribute keeps its name and attributes. Example:
                    // viewableSize width="640" height="240" becomes aspectRatio numerator="640"
                    // denominator="240"; RemoveAttributes runs first, so any other attribute is
                    // dropped.
                    if (height != null && width != null)
                    {
                        viewableSizeElement.RemoveAttributes();
                        viewableSizeElement.Name = "aspectRatio";
                        viewableSizeElement.Add(new XAttribute("numerator", width ?? ""));
                        viewableSizeElement.Add(new XAttribute("denominator", height ?? ""));
                    }
                }
            }
        }
    }
}
