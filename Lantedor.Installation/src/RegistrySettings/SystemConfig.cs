/*
 * Holds machine-wide Synergis settings for the license challenge and key, exception message boxes
 * and SMTP mail, with one public field per registry value. Each field's attribute gives the
 * LocalMachine hive, the "Software\Lantedor\Synergis 3.0" base key, the "Common" subkey and the
 * value name, so a field's name and its stored value name need not match.
 */
using Microsoft.Win32;

namespace Lantedor.Installation.RegistrySettings
{
	/// <summary>
	/// System registry configuration class
	/// </summary>
	public class SystemConfig
	{

		#region Attributes
		
		[RegistryKeyLocationAttribute( RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "Common", "Challenge" )]
		public string m_szChallenge = string.Empty;

		[RegistryKeyLocationAttribute( RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "Common", "License" )]
		public string m_szLicense = string.Empty;
		
		[RegistryKeyLocationAttribute( RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "Common", "ExceptionMsgBox" )]
		public bool m_fExceptionMsgBox = false;

        [RegistryKeyLocationAttribute( RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "Common", "SMTPDomain" )]
        public string m_strSMTPDomain = string.Empty;

        [RegistryKeyLocationAttribute( RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "Common", "SMTPServerIPAdress" )]
        public string m_strSMTPServerIPAddress = string.Empty;

        /// <summary>
        /// The initializer 25 is the standard SMTP port; it is the value the field holds before any
        /// registry load.
        /// </summary>
        [RegistryKeyLocationAttribute( RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "Common", "SMTPServerPort" )]
        public int m_nSMTPServerPort = 25;

        [RegistryKeyLocationAttribute(RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "Common", "EmailAddressFrom")]
        public string m_strAddressFrom = "alerts@sender.example";

		#endregion Attributes

	}
}
