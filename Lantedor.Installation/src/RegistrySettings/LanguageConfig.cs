/*
 * Holds the UI language setting, taken from a per-user and a machine-wide registry value, plus the
 * ShowStringIds flag. Language prefers the per-user value and falls back to the machine one.
 * SaveDefaultValues fills whichever language value is empty from the other, or both with "en",
 * then writes every tagged field back through RegistryAttributeParser.
 */
namespace Lantedor.Installation.RegistrySettings
{
    public class LanguageConfig
    {
        #region Properties

        public string Language
        {
            get
            {
                // A null or empty per-user value falls back to the machine value: user "" and
                // machine "fr" gives "fr".
                if (string.IsNullOrEmpty(m_sCurrentUserLanguage))
                {
                    return (m_sLocalMachineLanguage ?? string.Empty);
                }
                else
                    return (m_sCurrentUserLanguage ?? string.Empty);
            }
        }

        public bool ShowStringIds
        {
            get { return m_fShowStringIds; }
        }

        #endregion

        [RegistryKeyLocationAttribute(RegistryHives.CurrentUser, "Software\\Lantedor\\Synergis 3.0", "", "Language", false)]
        public string m_sCurrentUserLanguage = string.Empty;

        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "", "Language", false)]
        public string m_sLocalMachineLanguage = string.Empty;

        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "", "ShowStringIds", false)]
        public bool m_fShowStringIds = false;

        public void SaveDefaultValues()
        {
            if (string.IsNullOrEmpty(m_sCurrentUserLanguage) && string.IsNullOrEmpty(m_sLocalMachineLanguage))
            {
                // Both empty: both get "en" so neither registry value stays blank.
                m_sCurrentUserLanguage = m_sLocalMachineLanguage = "en";
            }
            else if (string.IsNullOrEmpty(m_sCurrentUserLanguage))
            {
                // One side empty copies the other: user "" and machine "de" leaves both as "de".
                m_sCurrentUserLanguage = m_sLocalMachineLanguage;
            }
            else if (string.IsNullOrEmpty(m_sLocalMachineLanguage))
            {
                m_sLocalMachineLanguage = m_sCurrentUserLanguage;
            }

            // Any exception from the write is swallowed, so the defaults above may live only in
            // memory.
            try
            {
                // Save the language in registry
                RegistryAttributeParser.SaveObjectInRegistry(this);
            }
            catch //if the Registry issntall well locked the entry will not be change.
            {
            }
        }
    }
}
