/*
 * Decides where the old and new installations live on disk and carries the garbage-collector
 * settings from the old application config file into the new one during an upgrade. The old root
 * comes from the old configuration file location for a given version, and the new root is the
 * folder of the running assembly. CopyGcServerConfig reads the two flags from the old file and
 * writes them into the new file's runtime section, creating that section or a whole document if
 * needed. Progress and failures are reported only through the LogMessage event, never as
 * exceptions.
 */
using Lantedor.Installation.Upgrades;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using System.Reflection;

namespace Lantedor.Installation
{
    internal static class InstallationFolderHelper
    {
        /// <summary>
        /// Raised with a null sender for every log line; with no subscribers the messages are
        /// dropped.
        /// </summary>
        public static event EventHandler<MessageEventArgs> LogMessage;

        /// <summary>
        /// Folder of the executing assembly, taken from its CodeBase URI converted to a local path;
        /// the new config file is written here.
        /// </summary>
        internal static string CurrentInstallationRootFolder { get; } = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);

        /// <summary>
        /// Gets the root folder from the upgrading filesystem. Returns null if the root folder cannot be determined.
        /// </summary>
        /// <param name="version">Old version, i.e. version of the installation being upgraded</param>
        /// <returns>The root folder, otherwise null</returns>
        internal static string GetInstallationRootFolder(Version version)
        {
            var configFilePath = ConfigurationFolderHelper.GetOldConfigurationFileLocations(version);

            // The root is the parent of the path returned for the old configuration file, so a
            // blank result or a path with no parent gives null.
            return string.IsNullOrWhiteSpace(configFilePath) ? null : new DirectoryInfo(ConfigurationFolderHelper.GetOldConfigurationFileLocations(version)).Parent?.FullName;
        }

        /// <summary>
        /// Returns all "Local AppData" folders in all User profiles on the current machine.
        /// </summary>
        /// <returns>"Local AppData" folders in all User profiles on the current machine</returns>
        public static IEnumerable<string> GetAllLocalAppDataFolders()
        {
            var currentUserLocalAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var currentUserProfilePath = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

            var profileFolders = currentUserProfilePath.Parent.GetDirectories();

            // Strips the current profile prefix from the Local AppData path to get a relative
            // part, then applies it to every sibling profile folder; for example
            // C:\Users\x\AppData\Local with profile C:\Users\x gives AppData\Local under each
            // folder in C:\Users, and only folders that exist are returned.
            return profileFolders.Select(p => Path.Combine(p.FullName, currentUserLocalAppDataPath.Replace(currentUserProfilePath + @"\", "")))
                .Where(Directory.Exists);
        }

        /// <summary>
        /// Returns true on every path, including load and save failures, which are only logged.
        /// </summary>
        internal static bool CopyGcServerConfig(string filename, Version sourceVersion)
        {
            string oldInstallationFolder = InstallationFolderHelper.GetInstallationRootFolder(sourceVersion);
            if (string.IsNullOrEmpty(oldInstallationFolder))
            {
                // With no old root, Path.Combine yields just the file name, so the old file is
                // looked up relative to the current working directory.
                oldInstallationFolder = string.Empty;
            }
            string oldConfigFilePath = Path.Combine(oldInstallationFolder, filename);
            string newConfigFilePath = Path.Combine(CurrentInstallationRootFolder, filename);

            XDocument oldConfigurationFile;
            try
            {
                oldConfigurationFile = XDocument.Load(oldConfigFilePath);
            }
            catch (Exception ex)
            {
                Log($"Could not load old config file '{oldConfigFilePath}': {ex.Message}");
                return true;
            }

            var oldRuntime = oldConfigurationFile.Root?.Element("runtime");
            var gcServer     = oldRuntime?.Element("gcServer")?.Attribute("enabled")?.Value;
            var gcConcurrent = oldRuntime?.Element("gcConcurrent")?.Attribute("enabled")?.Value;

            // The comparison is exact and case-sensitive, so only the literal value "true" counts
            // as enabled; otherwise the new file is left untouched.
            if (gcServer != "true" && gcConcurrent != "true")
            {
                Log($"GcServer was not configured in old config file '{oldConfigFilePath}'");
                return true;
            }

            XDocument newConfigurationFile;
            XElement newRuntime;
            try
            {
                newConfigurationFile = XDocument.Load(newConfigFilePath);
                newRuntime = newConfigurationFile.Root?.Element("runtime");

                if (newRuntime == null)
                {
                    newRuntime = new XElement("runtime");
                    // Attaches the new runtime element to the document root so later additions end
                    // up in the saved file.
                    newConfigurationFile.Root?.Add(newRuntime);
                }
            }
            catch (Exception ex)
            {
                Log($"Could not open or assign the runtime section of file '{newConfigFilePath}': {ex.Message}");
                // If the new file can't be loaded, a fresh document with a configuration root and
                // an empty runtime section is built, and saving it replaces the unreadable file.
                var configuration = new XElement("configuration");
                newRuntime = new XElement("runtime");
                configuration.Add(newRuntime);
                newConfigurationFile = new XDocument(configuration);
            }

            if (gcServer == "true")
            {
                Log($"GcServer was enabled in old config file '{oldConfigFilePath}'. Copying it into '{newConfigFilePath}'");

                // Existing gcServer elements are removed first so the new file ends up with
                // exactly one.
                newRuntime.Elements("gcServer").Remove();

                var newGcServer = new XElement("gcServer");
                // The boolean is written as the attribute text "true".
                newGcServer.SetAttributeValue("enabled", true);
                newRuntime.Add(newGcServer);
            }

            if (gcConcurrent == "true")
            {
                Log($"GcConcurrent was enabled in old config file '{oldConfigFilePath}'. Copying it into '{newConfigFilePath}'");

                // Same removal as for gcServer, keeping a single gcConcurrent element.
                newRuntime.Elements("gcConcurrent").Remove();

                var newGcConcurrent = new XElement("gcConcurrent");
                newGcConcurrent.SetAttributeValue("enabled", true);
                newRuntime.Add(newGcConcurrent);
            }

            try
            {
                newConfigurationFile.Save(newConfigFilePath);
            }
            catch (Exception ex)
            {
                // Failure to save is logged but does not change the result.
                Log($"Could not write file '{newConfigFilePath}', please manually apply gcServer mode: {ex.Message}");
            }

            return true;
        }

        private static void Log(string message)
        {
            LogMessage?.Invoke(null, new MessageEventArgs(message));
        }

    }
}
