/*
 * Holds the file name constant for the general settings configuration file.
 */
namespace Lantedor.Installation
{
    internal static class ConfigurationFiles
    {
        internal const string GeneralSettings = "GeneralSettings.gconfig";
    }
}
