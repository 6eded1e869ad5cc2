using System.IO;
using System.Resources;
namespace Lantedor.Installation.RegistrySettings
{
	/// <summary>
	/// Reporting registry configuration class
	/// </summary>
	public sealed class ReportingConfig
	{

		#region Properties
		/// <summary>
		/// Read from the Reporting key after the object is loaded from the registry; false when the
		/// value is absent.
		/// </summary>
		public bool RecreateTemplates
		{
			get { return m_bRecreateTemplates; }
		}

		public string TemplatesFile
		{
			// Fixed name; TemplatesFile in the registry is no longer read.
			get { return "ReportTemplates.xml"; }
		}

		public string TemplatesPath
		{
			get 
			{
				// load from registry if its the first call (language is null)
				if (m_sLanguage == null)
				{
					// load the language from registry
					LanguageConfig languageConfig = new LanguageConfig( );
					// The language is read once per instance and cached; later registry changes
					// are not seen.
					RegistryAttributeParser.LoadObjectFromRegistry( languageConfig );
					m_sLanguage = languageConfig.Language;
				}

				// Check for null, it might not be in the registry
				if (string.IsNullOrEmpty(m_sLanguage))
				{
					// Fallback also stored, so an empty registry value is not read again.
					m_sLanguage = "en";
				}

				// append the language to the m_strTemplatesPath
				return Path.Combine( m_strTemplatesPath, m_sLanguage );
			}
		}

		/// <summary>
		/// For example base "C:\T" with language "en" gives "C:\T\en\ReportTemplates.xml".
		/// </summary>
		public string TemplateFileFullPath
		{
			get { return Path.Combine(TemplatesPath, TemplatesFile); }
		}

		#endregion Properties

		#region Attributes

		/// <summary>
		/// Skipped when copying from older versions, so this path comes only from the current
		/// install.
		/// </summary>
		[RegistryKeyLocationAttribute( RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "Reporting", "TemplatesPath" )]
		public string m_strTemplatesPath = string.Empty;

		[RegistryKeyLocationAttribute( RegistryHives.LocalMachine, "Software\\Lantedor\\Synergis 3.0", "Reporting", "RecreateTemplates" )]
		public bool m_bRecreateTemplates = false;

		// language of the Synergis, os-compatible language
		private string m_sLanguage = null;
		#endregion Attributes

	}

}
