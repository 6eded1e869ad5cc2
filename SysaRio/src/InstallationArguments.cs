/*
 * Installation settings plus an error code; the nullable properties can hold null, which keeps an
 * unset value apart from false or zero.
 */
namespace SysaRio
{
    public enum InstallationErrorCode
    {
        /// <summary>
        /// Zero, so an unset InstallationError reads as None.
        /// </summary>
        None = 0,
        FiveSixAutoVuUnsupported = 1
    }

    public class InstallationArguments
    {
        public bool IsPasswordSet { get; set; }

        public string Password { get; set; }

        public int? CollectionPolicy { get; set; }

        public bool? CheckForUpdates { get; set; }

        public InstallationErrorCode InstallationError { get; set; }

        public bool? IsScDrabetiaIntegrationEnabled { get; set; }
    }
}
