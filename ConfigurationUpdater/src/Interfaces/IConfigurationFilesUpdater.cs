using System.Xml.Linq;

namespace ConfigurationUpdater.Interfaces
{
    /// <summary>
    /// One upgrade run of the configuration files: extra documents are cached, then the upgrades run.
    /// </summary>
    public interface IConfigurationFilesUpdater
    {
        /// <summary>
        /// Caches a document that replaces the one of the same name read from the source.
        /// </summary>
        void AddToConfigurationFilesCache(string configName, XDocument document);

        /// <summary>
        /// Reads the source files, runs the upgrade steps and writes the target files.
        /// </summary>
        void ProcessUpgrades();
    }
}
