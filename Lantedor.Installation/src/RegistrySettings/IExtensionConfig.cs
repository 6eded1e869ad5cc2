using Microsoft.Win32;

namespace Lantedor.Installation.RegistrySettings
{
    /// <summary>
    /// Application configuration based on security center registry settings. Discovery and full name.
    /// </summary>
    public interface IExtensionConfig
    {
        #region Properties

        /// <summary>
        /// Gets or sets the discovery ports.
        /// </summary>
        int[] DiscoveryPorts { get; set; }

        /// <summary>
        /// Gets or sets the full name of the extension.
        /// </summary>
        string FullName { get; set; }

        /// <summary>
        /// This path is read together with RegistryHive to locate where the extension's settings
        /// live in the registry.
        /// </summary>
        string RegistryBasePath { get; }

        RegistryHives RegistryHive { get; }
        #endregion
    }
}
