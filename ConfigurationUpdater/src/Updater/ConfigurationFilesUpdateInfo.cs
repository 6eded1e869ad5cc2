/*
 * Carries the source and target directories, their versions and the installation type for one
 * update run. Versions may start as null; ValidateData demands existing directories and a non-null
 * source version, while the target version can be filled in later. Versions change only through
 * the two update methods, each replacing the tuple and keeping its path.
 */
using System;
using System.IO;
using ConfigurationUpdater.Constants_and_Enums;
using ConfigurationUpdater.Interfaces;
using System.Diagnostics;

namespace ConfigurationUpdater.Updater
{
    public class ConfigurationFilesUpdateInfo : IConfigurationFilesUpdateInfo
    {
        private ISeverityLogger m_logger;
        private ISeverityLogger Logger => m_logger ?? (m_logger = LogManager.Instance.GetClassLogger(typeof(ConfigurationFilesUpdateInfo)));

        /// <summary>
        /// Item 'path' holds a directory path, and item 'version' may be null until it is
        /// updated.
        /// </summary>
        public (string path, Version version) Source { get; private set; }
        public (string path, Version version) Target { get; private set; }
        public InstallationType InstallationType { get; }

        public ConfigurationFilesUpdateInfo((string path, Version version) source, (string path, Version version) target, InstallationType installationType)
        {
            Source = source;
            Target = target;
            InstallationType = installationType;
        }

        /// <summary>
        /// Source is checked before Target, so when both are invalid the InvalidDataException
        /// message ends with "Source".
        /// </summary>
        public void ValidateData()
        {
            string exceptionPrefix = "Invalid update info data: ";

            if (string.IsNullOrEmpty(Source.path) || !Directory.Exists(Source.path) || Source.version == null)
            {
                throw new InvalidDataException(exceptionPrefix + "Source");
            }

            if (string.IsNullOrEmpty(Target.path) || !Directory.Exists(Target.path))
            {
                throw new InvalidDataException(exceptionPrefix + "Target");
            }
        }

        public void UpdateSourceVersion(Version version)
        {
            Logger?.Information?.Trace($"Source version updated from {Source.version} to {version}");
            Source = (Source.path, version);
        }
        public void UpdateTargetVersion(Version version)
        {
            // A null previous target version is logged as "Undefined version".
            Logger?.Information?.Trace($"Target version updated from {Target.version?.ToString() ?? "Undefined version"} to {version}");
            Target = (Target.path, version);
        }
    }
}
