/*
 * Sets the branding attribute of the ApplicationVisuals element in GeneralSettings.gconfig to
 * "Cloud". The file is in the current configuration folder, and the element or attribute is
 * created if absent. The file is saved in place, and a missing file is only logged through the
 * upgrade item.
 */
using Lantedor.Installation.Upgrades;
using System.IO;
using System.Xml.Linq;

namespace Lantedor.Installation
{
    internal static class StratocastSteps
    {
        internal static void UpdateGeneralSettings(ConfigurationFileUpgradeItem item)
        {
            var filePath = Path.Combine(ConfigurationFolderHelper.CurrentConfigurationFolder, "GeneralSettings.gconfig");
            if (File.Exists(filePath))
            {
                var xDoc = XDocument.Load(filePath);
                // A document without a root is neither changed nor logged.
                if (xDoc.Root != null)
                {
                    var visualsElement = xDoc.Root.Element("ApplicationVisuals");
                    if (visualsElement != null)
                    {
                        var brandingAttribute = visualsElement.Attribute("branding");
                        if (brandingAttribute != null)
                        {
                            brandingAttribute.Value = "Cloud";
                        }
                        else
                        {
                            visualsElement.Add(new XAttribute("branding", "Cloud"));
                        }
                    }
                    else
                    {
                        // The new element is appended under the root.
                        var element = new XElement("ApplicationVisuals");
                        element.Add(new XAttribute("branding", "Cloud"));
                        xDoc.Root.Add(element);
                    }

                    // This overwrites the original file, and only runs when a root exists.
                    xDoc.Save(filePath);
                }
            }
            else
            {
                item.Log($"Cannot update stratocaster 'GeneralSettings.gconfig'. File does not exist.");
            }
        }
    }
}
