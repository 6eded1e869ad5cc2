/*
 * Holds the SecurityDesk settings as public fields, each tagged with a hive, key path, subkey and
 * value name, and exposes every field through a property that reads or writes it directly. The
 * class itself does no registry access; it only carries those locations as attributes. The
 * properties add no checks, so any value, such as a negative port or a null string, is stored as
 * given.
 */
using System;

namespace Lantedor.Installation.RegistrySettings
{
    /// <summary>
    /// Each public field maps to a value under the current user's Software\Lantedor\Synergis 3.0
    /// key, SecurityDesk subkey. The properties below read and write those same fields.
    /// </summary>
    public class SecurityDeskConfig : IDebugConsoleConfig
    {
        /// <summary>
        /// This field has no initializer; the constructor sets it to Guid.Empty.
        /// </summary>
        [RegistryKeyLocation(RegistryHives.CurrentUser, @"Software\Lantedor\Synergis 3.0", "SecurityDesk", "AppGuid")]
        public Guid m_guidApp;

        [RegistryKeyLocation(RegistryHives.CurrentUser, @"Software\Lantedor\Synergis 3.0", "SecurityDesk", "EnableConsole")]
        public bool m_bEnableConsole = false;

        /// <summary>
        /// Defaults to 5514, and the TelnetPort property sets it with no range check.
        /// </summary>
        [RegistryKeyLocation(RegistryHives.CurrentUser, @"Software\Lantedor\Synergis 3.0", "SecurityDesk", "TelnetPort")]
        public int m_iTelnetPort = 5514;

        /// <summary>
        /// Only this attribute passes the extra true argument; the other fields use the
        /// four-argument form.
        /// </summary>
        [RegistryKeyLocation(RegistryHives.CurrentUser, @"Software\Lantedor\Synergis 3.0", "SecurityDesk", "TelnetPassword", true)]
        public string m_szPassword = "";

        [RegistryKeyLocation(RegistryHives.CurrentUser, @"Software\Lantedor\Synergis 3.0", "SecurityDesk", "DataStore")]
        public string m_strDataStore = "";

        [RegistryKeyLocation(RegistryHives.CurrentUser, @"Software\Lantedor\Synergis 3.0", "SecurityDesk", "IgnoreMinMaxInfo")]
        public bool m_bIgnoreMinMaxInfo = false;

        public SecurityDeskConfig()
        {
            m_guidApp = Guid.Empty;
        }

        /// <summary>
        /// The finalizer has an empty body.
        /// </summary>
        ~SecurityDeskConfig()
        {
        }

        public Guid AppGuid
        {
            get
            {
                return m_guidApp;
            }

            set
            {
                m_guidApp = value;
            }
        }

        public bool EnableConsole
        {
            get
            {
                return m_bEnableConsole;
            }

            set
            {
                m_bEnableConsole = value;
            }
        }

        public int TelnetPort
        {
            get { return m_iTelnetPort; }

            set { m_iTelnetPort = value; }
        }

        public string Password
        {
            get { return m_szPassword; }

            set { m_szPassword = value; }
        }

        public string DataStore
        {
            get { return m_strDataStore; }
            set { m_strDataStore = value; }
        }

        public bool IgnoreMinMaxInfo
        {
            get { return m_bIgnoreMinMaxInfo; }
            set { m_bIgnoreMinMaxInfo = value; }
        }

    }
}
