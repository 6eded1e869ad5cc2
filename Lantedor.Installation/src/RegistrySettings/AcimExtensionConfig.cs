namespace Lantedor.Installation.RegistrySettings
{
    /// <summary>
    /// Contains configuration for the extension, this is used by the SDK
    /// to hold info about the extension
    /// </summary>
    public class AcimExtensionConfig : IExtensionConfig
    {
        /// <summary>
        /// Registry values for this extension live under the Controller key; the attributes below
        /// repeat that subkey in full rather than using this constant.
        /// </summary>
        private const string ExtensionPath = "InstalledExtensions\\ACIM";

        // Hold the full assembly name
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "Controller\\InstalledExtensions\\ACIM", "FullName")]
        public string m_sFullName = string.Empty;

        // The Discovery Ports
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "Controller\\InstalledExtensions\\ACIM", "DiscoveryPort")]
        public int[] m_listDiscoveryPort;

        /// <summary>
        /// Full assembly name of the extension, read from and written to the FullName value.
        /// </summary>
        public string FullName
        {
            set { m_sFullName = value; }
            get { return m_sFullName; }
        }

        /// <summary>
        /// Null until set or loaded from the registry; there is no default list.
        /// </summary>
        public int[] DiscoveryPorts
        {
            set { m_listDiscoveryPort = value; }
            get { return m_listDiscoveryPort; }
        }

        public RegistryHives RegistryHive => RegistryHives.LocalMachine;
        /// <summary>
        /// Must stay in step with the hive, base key and subkey in the field attributes above.
        /// </summary>
        public string RegistryBasePath => @"Software\Lantedor\Synergis 3.0\Controller\InstalledExtensions\ACIM";
    }
}
