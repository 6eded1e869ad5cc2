using System;
using System.Collections.Generic;
using ConfigurationUpdater.Constants_and_Enums;
using ConfigurationUpdater.Interfaces;
using ConfigurationUpdater.Upgrades.Strategies.Default;
using System.Xml.Linq;
using System.Linq;

namespace ConfigurationUpdater.Upgrades._5._6
{
    class UpgradeTo5600 : ConfigurationFileUpgradeItem
    {
        internal UpgradeTo5600()
        {
            TargetVersion = new Version(5, 6, 0, 0);
            Logger = LogManager.Instance.GetClassLogger(typeof(UpgradeTo5600));
        }

        protected override void InternalInitialize()
        {
            // Keys are configuration file names; each action fetches its own document through a
            // base-class getter.
            UpgradeActions = new Dictionary<string, Action>
            {
                { "MediaGateway.gconfig",     UpgradeMediaGatewayFileAction },
                { "GeneralSettings.gconfig",  UpgradeGeneralSettingsAction }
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

        /// <summary>
        /// A rootless document is skipped with a warning; a null document throws
        /// NullReferenceException at document.Root, which the catch below logs.
        /// </summary>
        private void UpgradeGeneralSettings(XDocument document)
        {
            try
            {
                if (document.Root == null)
                {
                    Logger?.Warning?.Trace("Cannot parse GeneralSettings");
                    return;
                }

                Logger?.Information?.Trace("Upgrading GeneralSettings");

                var mediaPlayerElement = document.Root.Element(XName.Get("mediaPlayer"));

                // If there is none, we add
                if (mediaPlayerElement == null)
                {
                    mediaPlayerElement = new XElement("mediaPlayer");
                    document.Root.Add(mediaPlayerElement);
                }

                var dimensionOverridesElement = mediaPlayerElement.Element("dimensionOverrides");

                // If there is none, we add
                if (dimensionOverridesElement == null)
                {
                    dimensionOverridesElement = new XElement("dimensionOverrides");
                    mediaPlayerElement.Add(dimensionOverridesElement);
                }

                // The viewableSize element and both stream attributes are built once and added to
                // both new overrides; LINQ to XML copies a node that already has a parent when it
                // is added again, so the second override receives its own copies.
                var viewableSizeElement = new XElement("viewableSize");
                viewableSizeElement.Add(new XAttribute("width", "640"), new XAttribute("height", "240"));
                var streamWidthAttribute = new XAttribute("streamWidth", "640");
                var streamHeightAttribute = new XAttribute("streamHeight", "240");

                // Elements is a lazy query, never null, so each Any below re-reads the current
                // children and the second check sees anything the first added. An entry counts
                // only if compression, streamWidth 640 and streamHeight 240 all match exactly, so
                // an existing LantedorMjpeg entry at 1280x720 still gets a 640x240 sibling.
                var dimensionOverrides = dimensionOverridesElement.Elements("dimensionOverride");
                // If the mjpeg doesn't exist : create it
                var found = dimensionOverrides != null && dimensionOverrides.Any(
                    (e) =>
                        e.Attribute("compression")?.Value == "LantedorMjpeg" &&
                        e.Attribute("streamWidth")?.Value == "640" && e.Attribute("streamHeight")?.Value == "240");

                if (!found)
                {
                    var jpegSereversDimentionOverride = new XElement("dimensionOverride");
                    jpegSereversDimentionOverride.Add(new XAttribute("compression", "LantedorMjpeg"), streamWidthAttribute, streamHeightAttribute);
                    jpegSereversDimentionOverride.Add(viewableSizeElement);
                    dimensionOverridesElement.Add(jpegSereversDimentionOverride);
                }

                // If the mxpeg doesn't exist : create it
                found = dimensionOverrides != null && dimensionOverrides.Any(
                    (e) =>
                        e.Attribute("compression")?.Value == "LantedorMxpeg" &&
                        e.Attribute("streamWidth")?.Value == "640" && e.Attribute("streamHeight")?.Value == "240");

                if (!found)
                {
                    var mxpegSereversDimentionOverride = new XElement("dimensionOverride");
                    mxpegSereversDimentionOverride.Add(new XAttribute("compression", "LantedorMxpeg"), streamWidthAttribute, streamHeightAttribute);
                    mxpegSereversDimentionOverride.Add(viewableSizeElement);
                    dimensionOverridesElement.Add(mxpegSereversDimentionOverride);
                }
            }
            catch (Exception e)
            {
                // Returning here keeps the completion message below for the success path only.
                Logger?.Error?.Trace($"Failed to upgrade GeneralSettings config: {e}");
                return;
            }

            Logger?.Information?.Trace("Done upgrading GeneralSettings config");
        }

        private void UpgradeMediaGatewayFileAction()
        {
            UpgradeMediaGatewayFile(GetMediaGatewayConfig());
        }

        private void UpgradeMediaGatewayFile(XDocument document)
        {
            // A null document returns without logging; a rootless one logs a warning and returns.
            if (document == null)
            {
                return;
            }

            if (document.Root == null)
            {
                Logger?.Warning?.Trace("Cannot parse GeneralSettings");
                return;
            }

            Logger?.Information?.Trace("Upgrading MediaGateway config");
            // MediaGateway is looked up directly under the root; if it or its ExportFolder
            // attribute is missing nothing changes. Example: ExportFolder="D:\Export" becomes
            // PlayerCacheFolder="D:\Export". If PlayerCacheFolder already exists, Add throws
            // because LINQ to XML rejects duplicate attribute names, and nothing here catches it.
            var mediaGateway = document.Root.Element(XName.Get("MediaGateway"));
            var exportFolder = mediaGateway?.Attribute("ExportFolder");
            if (exportFolder != null)
            {
                Logger?.Debug?.Trace("Found an exportFolder with value " + exportFolder.Value + ", upgrading to PlayerCacheFolder");
                mediaGateway.Add(new XAttribute("PlayerCacheFolder", exportFolder.Value));
                Logger?.Debug?.Trace("Removing old ExportFolder attribute");
                exportFolder.Remove();
            }

            Logger?.Information?.Trace("Done upgrading MediaGateway");
        }
    }
}
