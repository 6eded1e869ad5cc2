using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ConfigurationUpdater.Constants_and_Enums;
using ConfigurationUpdater.Interfaces;
using ConfigurationUpdater.Upgrades.Strategies.Default;

namespace ConfigurationUpdater.Upgrades._5._8
{
    class UpgradeTo5800 : ConfigurationFileUpgradeItem
    {
        internal UpgradeTo5800()
        {
            TargetVersion = new Version(5, 8, 0, 0);
            Logger = LogManager.Instance.GetClassLogger(typeof(UpgradeTo5800));
        }

        protected override void InternalInitialize()
        {
            UpgradeActions = new Dictionary<string, Action>
            {
                {
                    "App.SecurityDesk.config", UpdateAppSecurityDeskConfigAction
                },
                {
                    "GeneralSettings.gconfig", UpdateGeneralSettingsFileAction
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

        private void UpdateGeneralSettingsFileAction()
        {
            UpdateGeneralSettingsFile(GetGeneralSettingsConfig());
        }

        private void UpdateGeneralSettingsFile(XDocument document)
        {
            if (document == null)
            {
                return;
            }

            // With a null root, Add is skipped, so the new macroAgent stays detached and the
            // attribute added below does not reach the document.
            var macroAgent = document.Root?.Element("macroAgent");
            if (macroAgent == null)
            {
                macroAgent = new XElement("macroAgent");
                document.Root?.Add(macroAgent);
            }

            // An existing evaluateIntegrityLevelNeeds is kept whatever its value, even false.
            if (!macroAgent.Attributes("evaluateIntegrityLevelNeeds").Any())
            {
                macroAgent.Add(new XAttribute("evaluateIntegrityLevelNeeds", "true"));
            }

            // remove the first 1920-wide vcsh264 dimension override cropped at the top.
            var mediaPlayerElement = document.Root?.Element("mediaPlayer");
            var overridesElement = mediaPlayerElement?.Element("dimensionOverrides");
            // Only the first match is removed: compression vcsh264 in any letter case,
            // viewableWidth exactly 1920 and a cropping child with top exactly 4; a missing level
            // anywhere leaves the document unchanged.
            var overrideElementToRemove = overridesElement?.Elements("dimensionOverride").FirstOrDefault(e =>
                e.Attributes("compression").Any(a => a.Value.Equals("vcsh264", StringComparison.OrdinalIgnoreCase)) &&
                e.Attributes("viewableWidth").Any(a => a.Value == "1920") &&
                e.Elements("cropping").Any(crop => crop.Attributes("top").Any(a => a.Value == "4")));
            overrideElementToRemove?.Remove();

            var hardwareAccelerationElement = document.Root?.Element("hardwareAcceleration");
            // Only the exact strings 49 and 4 are replaced; for example
            // maxCudaDecodersPerDevice="49" becomes "-1" while "48" stays.
            if (hardwareAccelerationElement?.Attribute("maxCudaDecodersPerDevice")?.Value == "49")
            {
                hardwareAccelerationElement.Attribute("maxCudaDecodersPerDevice").Value = "-1";
            }

            if (hardwareAccelerationElement?.Attribute("maxQuickSyncDecoders")?.Value == "4")
            {
                hardwareAccelerationElement.Attribute("maxQuickSyncDecoders").Value = "-1";
            }
        }

        private void UpdateAppSecurityDeskConfigAction()
        {
            UpdateAppSecurityDeskConfig(GetAppSecurityDeskConfig());
        }

        private void UpdateAppSecurityDeskConfig(XDocument document)
        {
            try
            {
                if (document == null)
                {
                    return;
                }

                if (document.Root != null)
                {
                    var presentationElement = document.Root.Element("Presentation");
                    if (presentationElement != null)
                    {
                        if (presentationElement.Attribute("DisplayFederationArrow") == null)
                        {
                            // false.ToString() gives "False", so ToLower yields "false"; an
                            // attribute already present keeps its value.
                            presentationElement.Add(new XAttribute("DisplayFederationArrow", false.ToString().ToLower()));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, without the stack trace.
                Logger?.Error?.Trace("Failed to update App.SecurityDesk.config to update DisplayFederationArrow: " + ex.Message);
            }
        }
    }
}
