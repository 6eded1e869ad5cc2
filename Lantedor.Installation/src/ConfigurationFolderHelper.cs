using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Reflection;
using System.IO;
using System.Globalization;
using Lantedor.Installation.Upgrades;
using System.Xml.Linq;
using Lantedor.Utils;
using System.Text.RegularExpressions;
using System.Xml;

namespace Lantedor.Installation
{
    /// <summary>
    /// Class that provides methods to deal with configuration files
    /// </summary>
    /// <remarks>
    /// Note, as of SC 3.0, we also use this class in the Server setup
    /// </remarks>
    internal static class ConfigurationFolderHelper
    {
        #region Consts

        public const string ConfigFileVersionFilename = "ConfigVersion.xml";
        private const string ConfigurationFilesFolder = "ConfigurationFiles";

        // Registry search path
        private const string LantedorRegistryPath = @"Software\Lantedor";
        // The path is SC {0}\..., so for example we will find "Security Center\5.5" (In the past, it was "Security Center 4.1")
        private const string SecurityCenterPath = @"Security Center";
        // Used for version 3.x
        private const string PreviousVersionConfigurationPathFormat = @"Lantedor Security Center {0}\ConfigurationFiles";

        // 5.1 and before
        private const string PreviousVersionRegistryPath = @"Software\Lantedor\Security Center {0}";
        // 5.2 and after
        private const string PreviousVersionRegistryPathAlternate = @"Software\Lantedor\Security Center\{0}";
        #endregion

        #region Properties
        /// <summary>
        /// Resolved once from the executing assembly's location, so configuration files always live
        /// in "ConfigurationFiles" next to the running assembly.
        /// </summary>
        public static string CurrentConfigurationFolder { get; } = Path.Combine(Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath), ConfigurationFilesFolder);
        /// <summary>
        /// Dictionnary in-memory for overriding last installed version
        /// </summary>
        /// <remarks>So it doesn't fallback to the registry, or we don't need a dedicated json config reading</remarks>
        public static Dictionary<InstallationType, Version> LastInstalledVersionsOverrides = new Dictionary<InstallationType, Version>();

        /// <summary>
        /// Dictionnary in-memory for overriding last installed path
        /// </summary>
        /// <remarks>So it doesn't fallback to the registry, or we don't need a dedicated json config reading</remarks>
        public static Dictionary<Version, string> InstallationDirectoryOverrides = new Dictionary<Version, string>();

        #endregion
        #region Events
        /// <summary>
        /// Occurs when only a string message is needed.
        /// </summary>
        public static event EventHandler<MessageEventArgs> LogMessage;
        #endregion

        #region Methods

        /// <summary>
        /// Renames the folder to the next free numbered suffix; with "Config_1" and "Config_2"
        /// present, "Config" becomes "Config_3". The count includes any folder matching the
        /// pattern, so a taken suffix (only "Config_2" left) moves on to the next free one.
        /// </summary>
        public static void Backup(string directoryrPath)
        {
            if (!Directory.Exists(directoryrPath))
            {
                Log($"{directoryrPath} could not be backup because it does not exists.");
                return;
            }
            DirectoryInfo srcDirectory = new DirectoryInfo(directoryrPath);
            string srcDirectoryName = srcDirectory.Name;
            //Get number of backup directory
            var listOfDirectory = srcDirectory.Parent.EnumerateDirectories($"{srcDirectoryName}_*", SearchOption.TopDirectoryOnly);
            int numbeOfBackupDirectory = listOfDirectory.Count();
            while (Directory.Exists(Path.Combine(srcDirectory.Parent.FullName, $"{srcDirectory.Name}_{numbeOfBackupDirectory + 1}")))
            {
                numbeOfBackupDirectory++;
            }
            srcDirectory.MoveTo(Path.Combine(srcDirectory.Parent.FullName, $"{srcDirectory.Name}_{++numbeOfBackupDirectory}"));
        }

        public static bool DirectoryExists(string dir)
        {
            bool exists = false;
            try
            {
                if (Directory.Exists(dir))
                {
                    exists = true;
                }
                else
                {
                    Log($"Directory {dir} was not found.");
                }
            }
            catch (Exception e)
            {
                Log($"Directory {dir} invalid. {e}");
            }
            return exists;
        }

        public static Version GetLastInstalledVersion(InstallationType installationType)
        {
            return GetLastInstalledVersion(installationType, null);
        }

        /// <summary>
        /// Lookup order is the override dictionary, then the "&lt;type&gt;ConfigVersion.xml" file,
        /// then the registry. The registry path always yields a version and falls back to 3.0 when
        /// none can be used.
        /// </summary>
        public static Version GetLastInstalledVersion(InstallationType installationType, string currentInstallationPath)
        {
            if (LastInstalledVersionsOverrides.TryGetValue(installationType, out Version overrideVersion))
            {
                Log($"Found last installed version in dictionary {overrideVersion}");
                return overrideVersion;
            }
            else
            {
                Version version;
                Log($"Not found In dictionnary override. Getting last installed version: '{installationType}' installation");

                if (string.IsNullOrEmpty(currentInstallationPath))
                {
                    currentInstallationPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                }
                // The file name is the installation type followed by the fixed suffix, for example
                // "ClientConfigVersion.xml".
                string configFilePath = Path.Combine(currentInstallationPath ?? string.Empty, installationType.ToString() + ConfigFileVersionFilename);

                if (File.Exists(configFilePath))
                {
                    ConfigFilesInfo configurationInfo = ConfigFilesInfo.Deserialize(File.ReadAllText(configFilePath));
                    var versionFromFile = new Version(configurationInfo.Version);
                    Log($"Found version {versionFromFile} from configuration file {configFilePath}");
                    return versionFromFile;
                }
                else
                {
                    //This is to handle the case where an installed version of SCC 4.0 - Client - Not WTS version must force the use of the old installation path. 
                    List<Version> installedVersions = new List<Version>();
                    RegistryKey localMachine = Registry.LocalMachine;
                    // Open under Lantedor key
                    if (localMachine != null)
                    {
                        // Start by searching for the previous installation
                        using (RegistryKey lantedorKey = localMachine.OpenSubKey(LantedorRegistryPath, false))
                        {
                            installedVersions = GetInstalledVersions(lantedorKey, SecurityCenterPath);
                        }

                        // Also check installs below "Security Center". Valid after 5.0. (This only affects up to SCC 5.3)
                        using (RegistryKey scKey = localMachine.OpenSubKey(@"Software\Lantedor\Security Center", false))
                        {
                            installedVersions.AddRange(GetInstalledVersions(scKey, string.Empty));
                        }
                    }

                    // Max over an empty list returns null, so the Version constructor below throws
                    // and the 3.0 fallback applies.
                    Version lastInstalledVersion = installedVersions.Max();
                    try
                    {
                        version = new Version(lastInstalledVersion.Major, lastInstalledVersion.Minor);
                    }
                    catch (Exception)
                    {
                        // No usable version was found (ex: an Addon returns 2011.16 instead of 2011.16.0.0)
                        version = new Version("3.0");
                    }

                    Log($"Last version found : {version}");
                    return version;
                }
            }
        }

        public static System.Collections.Generic.IList<string> GetInstalledVersionsPath(InstallationType installationType)
        {
            IList<string> installedVersionPaths = new List<string>();
            Log($"Getting installed versions: '{installationType}' installation");

            // Now lets get config file with most recent version number
            //Must be here to handle the case where an installed version of SCC 4.0 - Client - Not WTS version must force the use of the old installation path.
            List<Version> installedVersions = new List<Version>();
            RegistryKey localMachine = Registry.LocalMachine;
            // Open under Lantedor key  
            if (localMachine != null)
            {
                // Start by searching for the previous installation  
                using (RegistryKey lantedorKey = localMachine.OpenSubKey(LantedorRegistryPath))
                {
                    installedVersions = GetInstalledVersions(lantedorKey, SecurityCenterPath);
                }
                // Also check installs below "Security Center". Valid after 5.0
                using (RegistryKey scKey = localMachine.OpenSubKey(@"Software\Lantedor\Security Center", false))
                {
                    installedVersions.AddRange(GetInstalledVersions(scKey, string.Empty));
                }
            }

            // The order is by version, newest first, so 5.10 comes before 5.9.
            foreach (var installedVersion in installedVersions.OrderByDescending(c => c))
            {
                try
                {
                    var location = GetOldConfigurationFileLocations(installedVersion);
                    if (!string.IsNullOrEmpty(location))
                    {
                        //Since Installation is  in configurationFile folder
                        //We will return only parent folder of parent folder
                        installedVersionPaths.Add(Directory.GetParent(location).FullName);
                    }
                }
                catch (Exception)
                {
                    Log("Error while getting installed version: " + installedVersion);
                }
            }
            return installedVersionPaths;
        }

        internal static Stream OpenConfigurationFile(Version version, string configurationFileName)
        {
            // Throws if no location is found, because an empty folder makes the path just the file
            // name, relative to the working directory.
            string configurationFilePath = Path.Combine(GetOldConfigurationFileLocations(version), configurationFileName);
            Log("Opening the configuration " + configurationFilePath);
            return File.Open(configurationFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
        }

        internal static Stream OpenConfigurationFile(string configurationFileName) => OpenConfigurationFile(Constants.InstallationVersion, configurationFileName);

        /// <summary>
        /// Search order is the override dictionary, the current version, a folder under the current
        /// install root, the registry key for 5.1 and earlier, the key for 5.2 and later, and
        /// finally Program Files. An empty string means nothing was found.
        /// </summary>
        public static string GetOldConfigurationFileLocations(Version lastInstalledVersion)
        {
            if (InstallationDirectoryOverrides.TryGetValue(lastInstalledVersion, out string overridePath))
            {
                if (overridePath != null)
                {
                    Log("Configuration files path override: " + overridePath + "\\" + ConfigurationFilesFolder);
                    return Path.Combine(overridePath, ConfigurationFilesFolder);
                }
                else
                {
                    return "";
                }
            }

            Log($"Not found in override dictionnary: {lastInstalledVersion}"); 
            if (Constants.InstallationVersion.CompareTo(lastInstalledVersion) == 0)
            {
                //Seems to be current version we should use the local configuration for that version.
                return CurrentConfigurationFolder;

            }
            // The format string comes from InstallHelper and receives the major.minor text, for
            // example "5.4".
            string olderconfig = string.Format(InstallHelper.s_oldVersionLocation, lastInstalledVersion.ToString(2));
            string path = Path.Combine(InstallationFolderHelper.CurrentInstallationRootFolder, olderconfig);
            if (DirectoryExists(path))
            {
                Log("Got old configuration files from location: " + path);
                return path;
            }
            try
            {
                RegistryKey localMachine = Registry.LocalMachine;
                if (localMachine != null)
                {
                    // The format here receives major.minor, while the alternate key below uses the
                    // full Version text as is.
                    using (RegistryKey localConfigVersion = localMachine.OpenSubKey(string.Format(CultureInfo.InvariantCulture, PreviousVersionRegistryPath, lastInstalledVersion.ToString(2)), false))
                    {
                        // We use the installation directory instead
                        if (localConfigVersion != null)
                        {
                            Log("Got old configuration files from registry: " + localConfigVersion.GetValue("InstallDir")?.ToString());
                            // Throws if the key lacks InstallDir; the catch then falls through to
                            // the Program Files default.
                            return Path.Combine(localConfigVersion.GetValue("InstallDir").ToString(), ConfigurationFilesFolder);
                        }

                        using (RegistryKey localConfigVersionAlt = localMachine.OpenSubKey(string.Format(CultureInfo.InvariantCulture, PreviousVersionRegistryPathAlternate, lastInstalledVersion.ToString()), false))
                        {
                            // We use the installation directory instead
                            if (localConfigVersionAlt != null)
                            {
                                Log("Got old configuration files from registry: " + localConfigVersionAlt.GetValue("InstallDir")?.ToString());
                                return Path.Combine(localConfigVersionAlt.GetValue("InstallDir").ToString(), ConfigurationFilesFolder);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log("Failed to get configuration file location from the registry. " + e);
            }

            // Let's take the SCC default location
            string bestSoFar = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), string.Format(CultureInfo.InvariantCulture, PreviousVersionConfigurationPathFormat, lastInstalledVersion.ToString()));
            Log("Got old configuration files from location: " + bestSoFar);
            return DirectoryExists(bestSoFar) ? bestSoFar : string.Empty;
        }

        /// <summary>
        /// This always returns true. A missing source leaves the target as it is or creates it from
        /// embedded resources.
        /// </summary>
        internal static bool CopyFile(string filename, Version sourceVersion, bool fileExistedBeforeUpdate, bool createDefaultFromResources = true, bool forceCopy = false)
        {
            string configurationFilesFolder = GetOldConfigurationFileLocations(sourceVersion);
            string sourceFilePath = Path.Combine(configurationFilesFolder, filename);
            string targetFilePath = Path.Combine(CurrentConfigurationFolder, filename);
            // In case of repair, the file already exists, but must be overwritten
            if (fileExistedBeforeUpdate && !forceCopy)
            {
                Log($"Config file '{filename}' already exists. Skipping copying from {sourceVersion}");
                return true;
            }
            // If forceCopy is true take care of calling this method only on files existing in new platform version
            if ((forceCopy || !string.IsNullOrWhiteSpace(configurationFilesFolder)) && File.Exists(sourceFilePath))
            {
                Log("old config file: " + sourceFilePath + ". New config file: " + targetFilePath);
                // Overwrites any target that already exists.
                File.Copy(sourceFilePath, targetFilePath, true);
                return true;
            }
            // The file doesn't exist in the old folder
            if (!File.Exists(targetFilePath))
            {
                if (createDefaultFromResources)
                {
                    CreateDefaultConfig(filename, targetFilePath);
                }
                else
                {
                    Log($"{filename} doesn't exist but it will not be created by default.");
                }
                return true;
            }
            Log("Config file '" + filename + "' already created");
            return true;
        }

        /// <summary>
        /// Creates a default configuration file from the resources.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="targetFullPath">The target path.</param>
        public static void CreateDefaultConfig(string filename, string targetFullPath)
        {
            Log("Creating default file " + targetFullPath + " from resource file " + filename);
            Assembly execAsm = Assembly.GetAssembly(typeof(ConfigurationFolderHelper));
            InstallHelper.CopyResourceFile(execAsm, filename, targetFullPath);
        }

        /// <summary>
        /// Recovers installed version numbers of SC or its addon
        /// </summary>
        /// <param name="parentKey">The "Lantedor" registry key or "Security Center" (...\Lantedor)</param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        private static List<Version> GetInstalledVersions(RegistryKey parentKey, string prefix)
        {
            List<Version> result = new List<Version>();
            if (parentKey != null)
            {
                foreach (string key in parentKey.GetSubKeyNames())
                {
                    // If prefix is null or when we are enumerating "Security Center" key, prefix is empty
                    if (string.IsNullOrEmpty(prefix) || key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    {
                        string verString = key;
                        // Remove the prefix
                        if (!String.IsNullOrEmpty(prefix)) verString = key.Substring(prefix.Length);

                        try
                        {
                            Version version = new Version(verString);
                            result.Add(version);
                        }
                        catch (Exception) { }
                    }
                }
            }
            return result;
        }

        private static void Log(string message)
        {
            //If no one listen to the LogMessage, no need to create the MessageEventArgs
            //to avoid the memory consumption
            if (LogMessage != null)
            {
                LogMessage(null, new MessageEventArgs(message));
            }
        }

        internal static class VersionFile
        {
            private const string ConfigUpgradeFileName = "gConfigUpgrade.xml";

            /// <summary>
            /// Check the version found in the file : gconfigupgrade.xml, the file contains a 
            /// value that is the version of the last upgrade performed.
            /// </summary>
            /// <param name="expectedVersion">The expected version in the file. If the file is after the expected date, no upgrade was required</param>
            /// <param name="installationType">The installation type (Client/Server/Wts)</param>
            /// <returns>True if upgrade is required, false otherwise (file upgrade several version higher than the referential</returns>
            internal static bool IsUpgradeRequired(double expectedVersion, InstallationType installationType)
            {
                string configFilePath = Path.Combine(CurrentConfigurationFolder, ConfigUpgradeFileName);
                if (!File.Exists(configFilePath))
                {
                    Log("Upgrade version file " + configFilePath + " not found.  Upgrade is required.");
                    return true;
                }
                try
                {
                    Log("Checking version on file " + configFilePath);
                    // FileShare.None makes the read fail while another handle has the file open;
                    // the catch then reports that an upgrade is required.
                    using (FileStream stream = new FileStream(configFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    {
                        using (XmlReader reader = XmlReader.Create(stream))
                        {
                            while (reader.Read())
                            {
                                if (reader.IsStartElement() && string.Compare(reader.Name, "version", true) == 0)
                                {
                                    string type = reader.GetAttribute("type");
                                    string valueAsString = reader.ReadElementContentAsString();

                                    double versionInFile;
                                    // Tries invariant-culture parsing first and falls back to the
                                    // current culture, so a value like "5,5" can still parse on
                                    // comma-decimal systems. If both attempts fail, versionInFile
                                    // is 0.
                                    if (!double.TryParse(valueAsString, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out versionInFile))
                                        double.TryParse(valueAsString, out versionInFile);
                                    Log($"Version on file {configFilePath} : {versionInFile}");
                                    // Older files carry no type attribute and are compared by
                                    // number only.
                                    if (type != null)
                                    {
                                        return versionInFile < expectedVersion || type != FastEnum.ToString(installationType);
                                    }
                                    else
                                    {
                                        return versionInFile < expectedVersion;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log("Error while checking upgrade file version: " + e.Message + " ");
                }
                return true;
            }

            /// <summary>
            /// Reads the version from the upgrade file witthout transforming it in a double.
            /// This methods is used the get the version of the last upgrade to compare with 
            /// the current patch for dynamic data upgrade.  In this particular case, the last
            /// digit is important.
            /// </summary>
            /// <returns>A new version object with the major minor version in the file contente</returns>
            internal static Version GetUpgradeVersionAsVersion()
            {
                string configFilePath = Path.Combine(CurrentConfigurationFolder, ConfigUpgradeFileName);
                string result = "0.0";
                if (!File.Exists(configFilePath))
                {
                    //Might not have been upgraded yet.
                    return new Version(result);
                }
                try
                {
                    using (FileStream stream = new FileStream(configFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    {
                        using (XmlReader reader = XmlReader.Create(stream))
                        {
                            while (reader.Read())
                            {
                                if (reader.IsStartElement() && string.Compare(reader.Name, "version", true) == 0)
                                {
                                    string valueAsString = reader.ReadElementContentAsString();
                                    Regex re = new Regex(@"^(?<majorminor>\d+)(\.(?<minorbuild>\d+))?$", RegexOptions.CultureInvariant | RegexOptions.Compiled);
                                    var matches = re.Matches(valueAsString);
                                    if (matches.Count > 0)
                                    {
                                        string majorMinor = matches[0].Groups["majorminor"].Value;
                                        string minorBuild = matches[0].Groups["minorbuild"].Value;
                                        // The first digit is taken as the major version and the
                                        // remaining digits as the minor, so "55.1" gives 5.5,
                                        // "5.1" gives 5.1 and a whole number "6" gives 6.0.
                                        string major = majorMinor.Substring(0, 1);
                                        string minor = majorMinor.Substring(1);
                                        if (minor == string.Empty) minor = minorBuild;
                                        if (minor == string.Empty) minor = "0";
                                        // Only the last version element matched is kept, because
                                        // the loop keeps reading after a match.
                                        result = major + "." + minor;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log("Error while checking upgrade file version: " + e.Message + " ");
                }
                return new Version(result);
            }

            /// <summary>
            /// Writes the new upgrade version in the version file
            /// </summary>
            /// <param name="upgradeFileVersion">The new version</param>
            /// <param name="installationType">The type of installation, if we are overwriting another installation type, the version file will be updated accordingly</param>
            internal static void UpgradeTo(double upgradeFileVersion, InstallationType installationType)
            {
                string configFilePath = Path.Combine(CurrentConfigurationFolder, ConfigUpgradeFileName);
                // The whole file is replaced by a single version element, and the double is
                // written through XElement's invariant formatting.
                var newelement = new XElement("version", upgradeFileVersion);
                newelement.Add(new XAttribute("type", FastEnum.ToString(installationType)));
                newelement.Save(configFilePath);
                Log($"File {configFilePath} updated to version {upgradeFileVersion} successfully");
            }

            /// <summary>
            /// Gets the last version installed in the version upgrade file
            /// </summary>
            /// <returns>Returns zero if the file was not found, the version of the upgrade performed otherwise</returns>
            internal static double GetUpgradeVersion()
            {
                string configFilePath = Path.Combine(CurrentConfigurationFolder, ConfigUpgradeFileName);
                if (!File.Exists(configFilePath))
                {
                    return 0;
                }
                try
                {
                    using (FileStream stream = new FileStream(configFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    {
                        using (XmlReader reader = XmlReader.Create(stream))
                        {
                            while (reader.Read())
                            {
                                if (reader.IsStartElement() && string.Compare(reader.Name, "version", true) == 0)
                                {
                                    string valueAsString = reader.ReadElementContentAsString();
                                    double versionInFile;
                                    if (!double.TryParse(valueAsString, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out versionInFile))
                                        double.TryParse(valueAsString, out versionInFile);
                                    return versionInFile;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log("Error while checking upgrade file version: " + e.Message + " ");
                }
                return 0;
            }
        }
        #endregion

    }
}
