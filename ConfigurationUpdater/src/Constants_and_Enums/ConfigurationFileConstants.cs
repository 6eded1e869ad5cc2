/*
 * Holds the names, folder and extensions the updater uses to find configuration files. Every
 * member is a compile-time constant except the extensions array, which is a static readonly field.
 */
namespace ConfigurationUpdater.Constants_and_Enums
{
    class ConfigurationFileConstants
    {
        /// <summary>
        /// Each extension includes its leading dot, so it compares against extension strings that
        /// keep the dot.
        /// </summary>
        public static readonly string[] ConfigurationFileExtensions = { ".gconfig", ".config", ".xml" };
        /// <summary>
        /// ConfigurationFilesVersions puts this folder between a root path and
        /// ConfigurationFilesVersion.xml to build the version file path.
        /// </summary>
        public const string ConfigurationFilesFolderName = "ConfigurationFiles";
        public const string GeneralSettingsConfigName = "GeneralSettings.gconfig";
        public const string ExtensionServerPersistentServicesConfig = "ExtensionServer.PersistentServices.gconfig";
        public const string LantedorServerPersistentServicesConfig = "LantedorServer.PersistentServices.gconfig";
        public const string LantedorServerConfig = "LantedorServer.gconfig";
        public const string AppSecurityDeskConfigName = "App.SecurityDesk.config";
        public const string AppConfigToolConfigName = "App.ConfigTool.config";
        public const string LantedorMediaRouterExeConfigName = "LantedorMediaRouter.exe.config";
        public const string LantedorRedirectorExeConfigName = "LantedorRedirector.exe.config";
        public const string MediaGatewayConfigName = "MediaGateway.gconfig";
        public const string LanguageXmlName = "Language.xml";
        public const string PrivilegeAuthorityClaimsJson = "privilegeAuthority.claims.json";
        public const string ConfigurationFilesVersionXml = "ConfigurationFilesVersion.xml";
    }
}
