namespace Lantedor.Installation.RegistrySettings
{
    /// <summary>
    /// Extension registry configuration class
    /// </summary>
    public class VertXExtensionConfig : IExtensionConfig
    {
        #region Attributes
        /// <summary>
        /// Shares the extension key with RegistryBasePath below; keep the two in step.
        /// </summary>
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", @"Controller\InstalledExtensions\VertX", "FullName")]
        public string m_sFullName = string.Empty;

        // this registry path is used only in the client. The value is hardcoded in controller
        private const string EXTENSION_PATH = @"InstalledExtensions\VertX";

        /// <summary>
        /// Read as an array, so several discovery ports can be stored.
        /// </summary>
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, @"Software\Lantedor\Synergis 3.0", @"Controller\InstalledExtensions\VertX", "DiscoveryPort")]
        public int[] m_listDiscoveryPort;

        #endregion

        #region Methods
        #endregion Methods

        #region IExtensionConfig implementation
        public string FullName
        {
            get { return m_sFullName; }
            set { m_sFullName = value; }
        }


        public int[] DiscoveryPorts
        {
            get { return m_listDiscoveryPort; }
            set { m_listDiscoveryPort = value; }
        }


        /// <summary>
        /// Must match the hive in the field attributes.
        /// </summary>
        public RegistryHives RegistryHive
        {
            get { return RegistryHives.LocalMachine; }
        }


        public string RegistryBasePath
        {
            // Gives "Software\Lantedor\Synergis 3.0\Controller\InstalledExtensions\VertX", the same
            // key as the fields.
            get { return "Software\\Lantedor\\Synergis 3.0\\Controller\\" + EXTENSION_PATH; }
        }
        #endregion
    }
}
