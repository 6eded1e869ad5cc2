using System;
using System.Net.NetworkInformation;

namespace Lantedor.Installation.RegistrySettings
{
	/// <summary>
	/// Summary description for Simulator.
	/// </summary>
	public class SimulatorConfig
	{
		#region Constants
		/// <summary>
		/// Value name under the current user Common key; WDAppConfig has its own name under
		/// LocalMachine.
		/// </summary>
		public const string REGISTRYKEY_BINDTOMAC = "SimulatorBindToMAC";
		#endregion

		#region Properties
  
        /// <summary>
        /// The network card to use when simulating license validation
        /// </summary>
        /// <value>The network card MAC address</value>
        public PhysicalAddress NetworkCardMAC
        {
            get
            {
                try
                {
                    // The default empty string gives an empty address rather than a failure; only
                    // text that is not a valid address returns null.
                    return PhysicalAddress.Parse(m_strMACAddress);
                }
                catch (FormatException)
                {
                    return null;
                }
            }

            // A null value throws here; there is no way to clear the address through this setter.
            set
            {
                m_strMACAddress = value.ToString();
            }
        }

        /// <summary>
        /// The query limit for issuing queries.
        /// </summary>
        /// <value>Number of items to return per query</value>
        public int QueryPageSize
        {
            get { return m_nQueryPageSize; }
            set { m_nQueryPageSize = value; }
        }

		#endregion

		#region Attributes

		// Simulator
        [RegistryKeyLocation( RegistryHives.CurrentUser, "Software\\Lantedor\\Synergis 3.0", "Common", SimulatorConfig.REGISTRYKEY_BINDTOMAC )]
		public string m_strMACAddress = string.Empty;

        /// <summary>
        /// Defaults to 25 items when the value is absent from the registry.
        /// </summary>
        [RegistryKeyLocation( RegistryHives.CurrentUser, "Software\\Lantedor\\Synergis 3.0", @"Simulator", @"QueryPageSize" )]
        public int m_nQueryPageSize = 25;
		
		#endregion Attributes
	}

}
