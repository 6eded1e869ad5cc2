using System;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.Resources;

namespace Lantedor.Installation.RegistrySettings
{
	/// <summary>
	/// WD registry configuration class
	/// </summary>
	public sealed class WDAppConfig : IDebugConsoleConfig, ISentinelServiceConfig
	{

        /// <summary>
        /// The filter used on the WD's SMTP messages.
        /// </summary>
        /// <remarks>
        /// These flags are stored in the WatchDog registry key
        /// to dertermine the SMTP Filters selected at install time.
        /// </remarks>
        [Flags]
        public enum ESMTPFilter
        {
            /// <summary>
            /// No SMTP messages will be sent.
            /// </summary>
            E_SMTPFILTER_NONE       = 0,
            /// <summary>
            /// SMTP messages sent with Error Type.
            /// </summary>
            E_SMTPFILTER_ERROR      = 0x01,
            /// <summary>
            /// SMTP messages sent with Warning Type.
            /// </summary>
            E_SMTPFILTER_WARNING    = 0x02,
            /// <summary>
            /// SMTP messages sent with Info Type.
            /// </summary>
            E_SMTPFILTER_INFO       = 0x04
        };

		#region Constants
        /// <summary>
        /// Same value name as the WDBindToMAC attribute below, under LocalMachine Common.
        /// </summary>
        public const string REGISTRYKEY_BINDTOMAC = "WDBindToMAC";
		#endregion

		#region Attributes

		// Watchdog
		
		[RegistryKeyLocationAttribute( RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "WatchDog", "Active" )]
		public bool m_fActive = false;

		// Debug console
		
		[RegistryKeyLocationAttribute( RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "WatchDog", "EnableConsole" )]
		public bool m_fEnableConsole = false;

		/// <summary>
		/// Defaults are used when values are absent: 5511 telnet, 5501 WD port, 30 kill timeout, 60
		/// renew delay.
		/// </summary>
		[RegistryKeyLocationAttribute( RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "WatchDog", "TelnetPort" )]
		public int m_iTelnetPort = 5511;

		/// <summary>
		/// The extra true argument is handled by the attribute parser; its effect on how the
		/// password is stored is not seen here.
		/// </summary>
		[RegistryKeyLocationAttribute( RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "WatchDog", "TelnetPassword", true )]
		public string m_szPassword = "";

		// WatchDog communication
		
		[RegistryKeyLocationAttribute( RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "WatchDog", "WDPort" )]
		public int m_iWDPort = 5501;

		/// <summary>
		/// The units of the timeout are not fixed here; they depend on whoever reads it.
		/// </summary>
		[RegistryKeyLocationAttribute( RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "WatchDog", "KillTimeout" )]
		public int m_iKillTimeout = 30;

		/// <summary>
		/// Empty by default, so NetworkCardMAC returns an empty address rather than null until set.
		/// </summary>
		[RegistryKeyLocationAttribute( RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "Common", "WDBindToMAC" )]
		public string m_strMACAddress = "";

		// SMTP configs
        [RegistryKeyLocation( RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "WatchDog", "SMTPEmailAddress" )]
		public string m_strSMTPEmailAddress = "";

		/// <summary>
		/// Kept as an int so the registry stores a DWORD; flags combine, e.g. error and warning
		/// gives 3.
		/// </summary>
		[RegistryKeyLocation( RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "WatchDog", "SMTPFilter" )]
        public int m_iSMTPMessageFilter = (int) ESMTPFilter.E_SMTPFILTER_NONE;

		//Security configs
		[RegistryKeyLocation( RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "WatchDog", "SecureCommunications" )]
		public bool m_fSecureComm = false;

		/// <summary>
		/// Used together with SecureCommunications.
		/// </summary>
		[RegistryKeyLocation( RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "WatchDog", "SecurityRenewalDelay" )]
		public int m_iRenewDelay = 60;

		/// <summary>
		/// Stored under WatchDog; only the field is shown here, with no property for it.
		/// </summary>
		[RegistryKeyLocation( RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "WatchDog", "ClientDisable" )]
		public bool m_fClientDisable = false;

		#endregion Attributes

		#region Properties
		public int WDPort
		{
			get{ return m_iWDPort; }
			set{ m_iWDPort = value; }
		}

		public int KillTimeout
		{
			get{ return m_iKillTimeout; }
			set{ m_iKillTimeout = value; }
		}

		/// <summary>
		/// The network card to use when querying services
		/// </summary>
		/// <value>The network card MAC address</value>
		public PhysicalAddress NetworkCardMAC
		{
			// Only a FormatException is caught; a bad value gives null instead of throwing.
			get
			{
				try
				{
                    return PhysicalAddress.Parse(m_strMACAddress);
				}
				catch (FormatException)
				{
					return null;
				}
			}

			// Passing null throws NullReferenceException.
			set
			{
				m_strMACAddress = value.ToString();
			}
		}

		/// <summary>
		/// The filter to be used when sending the SMTP messages.
		/// </summary>
		/// <remarks>
		/// Filter is a int flag(bitmask) allowing to send SMTP messages with certain levels.
		/// </remarks>
		public ESMTPFilter SMTPFilter
		{
			// The cast does not check the value, so bits outside the defined flags pass through.
			get{ return (ESMTPFilter) m_iSMTPMessageFilter; }
			set{ m_iSMTPMessageFilter = (int) value; }
		}

		public bool SecureComm
		{
			get{ return m_fSecureComm; }
			set{ m_fSecureComm = value; }
		}

		public int RenewDelay
		{
			get{ return m_iRenewDelay; }
			set{ m_iRenewDelay = value; }
		}

		// External interface configuration
		public bool EnableConsole
		{
			get{ return m_fEnableConsole; }
			set{ m_fEnableConsole = value; }
		}

		public int TelnetPort
		{
			get{ return m_iTelnetPort; }
			set{ m_iTelnetPort = value; }
		}

		public string Password
		{
			get{ return m_szPassword; }
			set{ m_szPassword = value; }
		}

		// Watchdog
		public bool Active
		{
			// WatchDog Active is in the copy exclusion list, so the installer's value always
			// stands after an upgrade.
			get{ return m_fActive; }
			set{ m_fActive = value; }
		}
		#endregion
	}

}
