namespace Lantedor.Installation.RegistrySettings
{
    /// <summary>
    /// Simulation registry configuration class ( info about extensions )
    /// </summary>
    public class SimulationExtensionConfig : IExtensionConfig
    {

        #region Attributes
        /// <summary>
        /// Shares the extension key with RegistryBasePath below; both must change together.
        /// </summary>
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", @"Controller\InstalledExtensions\Simulation", "FullName")]
        public string m_sFullName = string.Empty;

        // this registry path is used only in the client. The value is hardcoded in controller
        private const string EXTENSION_PATH = @"InstalledExtensions\Simulation";

        /// <summary>
        /// Read as an array, so the registry value holds several ports.
        /// </summary>
        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, @"Software\Lantedor\Synergis 3.0", @"Controller\InstalledExtensions\Simulation", "DiscoveryPort")]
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
        /// Must match the hive used on the field attributes above.
        /// </summary>
        public RegistryHives RegistryHive
        {
            get { return RegistryHives.LocalMachine; }
        }


        public string RegistryBasePath
        {
            // Gives "Software\Lantedor\Synergis 3.0\Controller\InstalledExtensions\Simulation", the
            // same key as the field attributes.
            get { return "Software\\Lantedor\\Synergis 3.0\\Controller\\" + EXTENSION_PATH; }
        }

        #endregion
    }

}
