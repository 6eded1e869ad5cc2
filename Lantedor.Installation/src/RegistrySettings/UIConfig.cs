namespace Lantedor.Installation.RegistrySettings
{
    /// <summary>
	/// UI registry configuration class
	/// </summary>
    public class UIConfig
    {
        #region Properties

        /// <summary>
        /// Holds the form state as a string, as read from the registry.
        /// </summary>
        public string SearchFormState
        {
            get
            {
                return this.m_sSearchFormState;
            }

            set
            {
                this.m_sSearchFormState = value;
            }
        }

        #endregion Properties

        #region Attributes

        /// <summary>
        /// Current user hive, so each user keeps their own form state.
        /// </summary>
        [RegistryKeyLocationAttribute(RegistryHives.CurrentUser, "Software\\Lantedor\\Synergis 3.0", "Common", "SearchForm")]
        public string m_sSearchFormState = string.Empty;

        // key to the OmniCast length of the manual record default value in the registry
        [RegistryKeyLocationAttribute(RegistryHives.CurrentUser, "Software\\Lantedor\\Synergis 3.0", "Common", "OmnicastManualRecordingLength")]
        public int m_iManualRecordingLength = 120;

        #endregion Attributes
    }

}
