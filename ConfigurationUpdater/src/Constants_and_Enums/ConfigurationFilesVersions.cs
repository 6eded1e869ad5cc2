/*
 * Keeps one version string per installation type: it loads them from an XML file under the source
 * configuration folder and writes them back, merged, to the target folder. Initialize must run
 * first, because it stores both root paths and sets Instance from the source file, or from an
 * empty list if that file can't be read. Callers then use SetVersion and GetVersion on Instance
 * and finish with Save. Save rereads the target file and adds only the installation types this
 * instance lacks, then overwrites that file. Failures while reading or saving the file are logged,
 * not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

using ConfigurationUpdater.Interfaces;

namespace ConfigurationUpdater.Constants_and_Enums
{
    [XmlRoot]
    public class ConfigurationFilesVersions
    {
        public List<ConfigurationFileVersion> Versions;
        [NonSerialized]
        private static ISeverityLogger s_logger;

        public static void Initialize(string configSource, string configTarget)
        {
            ConfigSourcePath = configSource;
            ConfigTargetPath = configTarget;
            Instance = CreateRoot();
        }

        private static string ConfigSourcePath { get; set; }

        private static string ConfigTargetPath { get; set; }

        /// <summary>
        /// Fetches the class logger on first access and caches it; the null-conditional calls at
        /// each use tolerate a missing logger or severity channel.
        /// </summary>
        private static ISeverityLogger Logger => s_logger ?? (s_logger = LogManager.Instance.GetClassLogger(typeof(ConfigurationFilesVersions)));

        /// <summary>
        /// A null root gives an empty path, for which File.Exists is false, so reading returns
        /// null.
        /// </summary>
        private static string ConfigurationFileVersionPath(string path)
        {
            return path == null
                ? string.Empty
                : Path.Combine(path, ConfigurationFileConstants.ConfigurationFilesFolderName, ConfigurationFileConstants.ConfigurationFilesVersionXml);
        }

        public static ConfigurationFilesVersions Instance { get; private set; }

        /// <summary>
        /// When there is no usable source file, the fallback root gets an empty list so SetVersion
        /// and GetVersion have something to search.
        /// </summary>
        private static ConfigurationFilesVersions CreateRoot()
        {
            var root = ReadConfigurationFilesVersions(ConfigSourcePath);
            if (root == null)
            {
                root = new ConfigurationFilesVersions();
                root.Versions = new List<ConfigurationFileVersion>();
            }

            return root;
        }

        /// <summary>
        /// Stores the enum name as the key; for a combined flags value such as Server | Client,
        /// ToString gives "Server, Client", which becomes a key of its own.
        /// </summary>
        public void SetVersion(InstallationType installationType, Version version, bool updateIfExist = true)
        {
            string installationTypeString = installationType.ToString();
            string versionString = version.ToString();
            SetVersion(installationTypeString, versionString, updateIfExist);
        }

        /// <summary>
        /// Matches by exact, case-sensitive string. An existing entry is overwritten only when
        /// updateIfExist is true, and a missing one is appended. The trace shows the requested
        /// version even when the old one is kept.
        /// </summary>
        private void SetVersion(string installationType, string version, bool updateIfExist = true)
        {
            var versionInfo = Versions.FirstOrDefault(v => v.InstallationType.Equals(installationType));
            if (versionInfo != null)
            {
                if (updateIfExist)
                {
                    versionInfo.Version = version;
                }
            }
            else
            {
                Versions.Add(new ConfigurationFileVersion
                {
                    InstallationType = installationType,
                    Version = version,
                });
            }

            Logger?.Information?.Trace($"Version set to {version} for {installationType} installation");
        }

        /// <summary>
        /// Returns null when the type has no entry; otherwise it parses the stored string, so
        /// "5.10.2" gives Version 5.10.2 and a malformed string makes the constructor throw.
        /// </summary>
        public Version GetVersion(InstallationType installationType)
        {
            string installationTypeString = installationType.ToString();

            var versionInfo = Versions.FirstOrDefault(v => v.InstallationType.Equals(installationTypeString));
            return versionInfo == null
                ? null
                : new Version(versionInfo.Version);
        }

        public void Save()
        {
            try
            {
                // Rereads the target file first so that entries found only there survive the
                // overwrite below.
                var targetVersionConfig = ReadConfigurationFilesVersions(ConfigTargetPath);
                Merge(targetVersionConfig);

                var serializer = new XmlSerializer(typeof(ConfigurationFilesVersions));
                // StreamWriter creates or truncates the file; a missing ConfigurationFiles folder
                // or an empty path throws, and the catch logs it.
                using (TextWriter writer = new StreamWriter(ConfigurationFileVersionPath(ConfigTargetPath)))
                {
                    serializer.Serialize(writer, this);
                    Logger?.Debug?.Trace("ConfigVersion file successfully serialized and saved.");
                }
            }
            catch (Exception ex)
            {
                Logger?.Error?.Trace($"Failed to serialize {nameof(ConfigurationFilesVersions)}: {ex}");
            }
        }

        /// <summary>
        /// Adds each target entry whose type this instance lacks and keeps the values already set
        /// here. Example: this instance has Server 5.10, the target has Server 5.9 and Client 5.8,
        /// and the result is Server 5.10 and Client 5.8.
        /// </summary>
        private void Merge(ConfigurationFilesVersions config)
        {
            if (config != null)
            {
                config.Versions.ForEach(v => SetVersion(v.InstallationType, v.Version, updateIfExist: false));
            }
        }

        /// <summary>
        /// Returns null for a missing file or a failed deserialization, leaving the default to the
        /// caller.
        /// </summary>
        private static ConfigurationFilesVersions ReadConfigurationFilesVersions(string path)
        {
            string configurationVersionPath = ConfigurationFileVersionPath(path);

            if (!File.Exists(configurationVersionPath))
            {
                Logger?.Debug?.Trace($"File not found {configurationVersionPath}");
                return null;
            }

            var serializer = new XmlSerializer(typeof(ConfigurationFilesVersions));

            try
            {
                using (StreamReader sr = new StreamReader(configurationVersionPath))
                {
                    return (ConfigurationFilesVersions)serializer.Deserialize(sr);
                }
            }
            catch (Exception ex)
            {
                Logger?.Error?.Trace($"Failed to open ConfigVersion file {ConfigurationFileConstants.ConfigurationFilesVersionXml}: {ex}");
            }

            return null;
        }
    }

    /// <summary>
    /// One XML entry with two string attributes, so type names the enum doesn't know are still kept
    /// through Merge.
    /// </summary>
    public class ConfigurationFileVersion
    {
        [XmlAttribute("InstallationType")]
        public string InstallationType;

        [XmlAttribute("Version")]
        public string Version;
    }
}
