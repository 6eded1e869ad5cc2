using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ConfigurationUpdater.Constants_and_Enums;
using ConfigurationUpdater.Interfaces;
using ConfigurationUpdater.Upgrades.Strategies.Default;

namespace ConfigurationUpdater.Upgrades._5._7
{
    class UpgradeTo5700 : ConfigurationFileUpgradeItem
    {
        internal UpgradeTo5700()
        {
            TargetVersion = new Version(5, 7, 0, 0);
            Logger = LogManager.Instance.GetClassLogger(typeof(UpgradeTo5700));
        }

        protected override void InternalInitialize()
        {
            UpgradeActions = new Dictionary<string, Action>
            {
                { "App.SecurityDesk.config", UpdateSecurityDeskConfigAction }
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

        private void UpdateSecurityDeskConfigAction()
        {
            UpdateSecurityDeskConfig(GetAppSecurityDeskConfig());
        }

        private void UpdateSecurityDeskConfig(XDocument document)
        {
            // Only a missing document is logged, at debug level; a missing root or configSections
            // is skipped silently.
            if (document == null)
            {
                Logger?.Debug?.Trace("Cannot update App.SecurityDesk. File does not exist.");
            }
            else
            {
                if (document.Root != null)
                {
                    //Add the AlarmSection
                    var sections = document.Root.Element("configSections");
                    if (sections != null)
                    {
                        // Searches every child of configSections, whatever its element name, for a
                        // name attribute equal to Alarms by case-sensitive comparison; children
                        // without the attribute give null and count as no match through ?? false.
                        // So a child named "alarms" does not block the add, while any element
                        // named "Alarms" does.
                        var alarmSection = sections.Elements().FirstOrDefault(e => e.Attribute("name")?.Value.Equals("Alarms") ?? false);
                        if (alarmSection == null)
                        {
                            alarmSection = new XElement("section");
                            alarmSection.Add(new XAttribute("name", "Alarms"));
                            // The type string is written exactly as shown, including the run of
                            // spaces after the comma.
                            alarmSection.Add(new XAttribute("type", @"Lantedor.Synergis.Configuration.Sections.AlarmSection,                Lantedor.Platform.Configuration"));
                            sections.Add(alarmSection);
                        }
                    }
                }
            }
        }
    }
}
