using System.IO;
using System.Resources;

namespace Lantedor.Installation.RegistrySettings
{
	/// <summary>
	/// Synergis registry configuration class
	/// </summary>
	public sealed class SynergisConfig
	{
		#region Properties

		/// <summary>
		/// Comes only from the installer; this value is excluded from the copy of older versions.
		/// </summary>
		public string DatabaseScriptsFolder
		{
			get { return m_strDatabaseScriptsFolder; }
		}

        public string AudioFolder
        {
            get { return m_strAudioFolder; }
        }

        // joins folder + file name
        public string AudioFileFullPath
        {
            // make sure we get the correct audio file
            get
            {
                // load from registry if its the first call (language is null)
                if (m_sLanguage == null)
                {
                    // load the language from registry
                    LanguageConfig languageConfig = new LanguageConfig();
                    // Reads the language only on the first call, then keeps it for the life of the
                    // object.
                    RegistryAttributeParser.LoadObjectFromRegistry(languageConfig);
                    m_sLanguage = languageConfig.Language;
                }

                // Check for null, it might not be in the registry
                if (string.IsNullOrEmpty(m_sLanguage))
                {
                    // Caches the fallback so missing or empty values cost only one registry read.
                    m_sLanguage = "en";
                }

                // For example folder "C:\A" with language "fr" gives "C:\A\AudioFiles-fr.xml".
                return Path.Combine(AudioFolder, "AudioFiles-" + m_sLanguage + ".xml");
            }
        }
		#endregion Properties

		#region Attributes

		/// <summary>
		/// The empty subkey reads the value directly from the version key, as the exclusion list
		/// paths in RegistryHelper expect.
		/// </summary>
		[RegistryKeyLocationAttribute( RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "", "DatabaseScriptsFolder" )]
		public string m_strDatabaseScriptsFolder = string.Empty;

        /// <summary>
        /// Also in the exclusion list, so older versions' folders are never carried over.
        /// </summary>
        [RegistryKeyLocation( RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "", "AudioFolder" )]
        public string m_strAudioFolder = string.Empty;

        // language of the Synergis, os-compatible language
        private string m_sLanguage = null;
		#endregion Attributes

	}

}
