using Microsoft.Win32;

namespace Lantedor.Installation.RegistrySettings
{
    /// <summary>
    /// Application configuration based on security center registry settings.
    /// </summary>
    public interface IDebugConsoleConfig
    {
        #region Methods

        /// <summary>
        /// Active / Disable Telnet
        /// </summary>
        bool EnableConsole { get; set; }

        /// <summary>
        /// Configure telnet port
        /// </summary>
        int TelnetPort { get; set; }

        /// <summary>
        /// Telnet password
        /// </summary>
        string Password { get; set; }

        #endregion
    }
}
