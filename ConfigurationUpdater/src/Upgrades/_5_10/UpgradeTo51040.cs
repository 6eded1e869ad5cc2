using System;
using System.Collections.Generic;
using System.Xml.Linq;
using ConfigurationUpdater.Constants_and_Enums;
using ConfigurationUpdater.Interfaces;
using ConfigurationUpdater.Upgrades.Strategies.Default;
using Lantedor.Synergis.Common.Config.Enumerations;

namespace ConfigurationUpdater.Upgrades._5_10
{
    internal class UpgradeTo51040 : ConfigurationFileUpgradeItem
    {
        internal UpgradeTo51040()
        {
            TargetVersion = new Version(5, 10, 4, 0);
            Logger = LogManager.Instance.GetClassLogger(typeof(UpgradeTo51040));
        }

        protected override void InternalInitialize()
        {
            UpgradeActions = new Dictionary<string, Action>
            {
                { "GeneralSettings.gconfig", UpgradeSmtpSslOptionAction },
            };

            // Both server entries get separate instances, and each reads the current installation
            // type in its constructor.
            UpgradesStrategy = new Dictionary<InstallationType, IUpgradeStrategy>
            {
                { InstallationType.Server, new ServerDefaultStrategy(Context) },
                { InstallationType.DirectoryServer, new ServerDefaultStrategy(Context) },
                { InstallationType.Client, new ClientDefaultStrategy() },
                { InstallationType.StratocastClient, new StratocastDefaultStrategy(Context) }
            };
        }

        private void UpgradeSmtpSslOptionAction()
        {
            UpgradeSmtpSslOption(GetGeneralSettingsConfig());
        }

        private void UpgradeSmtpSslOption(XDocument? document)
        {
            // GetGeneralSettingsConfig returns null when the container lookup throws, and the
            // action then does nothing.
            if (document == null)
            {
                return;
            }

            var mailServerElement = document.Root?.Element("MailServer");
            if (mailServerElement == null)
            {
                Logger?.Debug?.Trace($"Cannot update 'GeneralSettings.gconfig'. Cannot find 'MailServer' element.");
                return;
            }

            var smtpSslOption = SmtpSslOption.None;

            // If "UseSSL" is true then SmtpSslOption = Auto else SmtpSslOption = None
            // The "UseSSL" value will be deprecated in 5.10.4.
            XAttribute? useSslAttribute = mailServerElement.Attribute("UseSSL");
            if (useSslAttribute != null)
            {
                // Only a value that parses as true, in any case, selects Auto. False or an
                // unparsable value keeps None, and the old attribute is removed either way.
                if (bool.TryParse(useSslAttribute.Value, out bool useSslValue) && useSslValue)
                {
                    smtpSslOption = SmtpSslOption.Auto;
                }

                useSslAttribute.Remove();
            }

            //"SslOption" is a new value for the "MaliServer" element
            var smtpSslOptionAttribute = mailServerElement.Attribute("SslOption");
            // An existing SslOption is kept over the converted value. The enum is stored by name,
            // so UseSSL="true" with no SslOption ends as SslOption="Auto".
            if (smtpSslOptionAttribute == null)
            {
                mailServerElement.Add(new XAttribute("SslOption", smtpSslOption));
            }
        }
    }
}
