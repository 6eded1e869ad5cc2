/*
 * Writes each in-memory configuration document as a file named by its key into a
 * ConfigurationFiles folder under the target path. It returns whether every document was saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using ConfigurationUpdater.Interfaces;

namespace ConfigurationUpdater.Writers
{
    internal class ConfigurationFileGenerator : IConfigurationFileGenerator
    {
        private readonly string m_targetPath;
        private readonly ISeverityLogger m_logger;

        /// <summary>
        /// Constructor
        /// </summary>
        internal ConfigurationFileGenerator(string targetPath)
        {
            // The constructor only stores the path; nothing is checked until Save.
            m_targetPath = targetPath;
            m_logger = LogManager.Instance.GetClassLogger(typeof(ConfigurationFileGenerator));
        }

        /// <inheritdoc />
        public bool Save(IReadOnlyDictionary<string, XDocument> documents)
        {
            try
            {
                string configFilesPath = Path.Combine(m_targetPath, "ConfigurationFiles");
                // Creation errors are ignored here because the existence check that follows
                // decides. An unusable path is logged once and returns false.
                try
                {
                    // Create if doesn't exist
                    Directory.CreateDirectory(configFilesPath);
                }
                catch (Exception)
                {
                    // Silent
                }

                if (!Directory.Exists(configFilesPath))
                {
                    m_logger?.Error?.Trace($"ConfigurationFiles directory path [{configFilesPath}] not found. Exit without saving configurationFiles.");
                    return false;
                }

                m_logger?.Information?.Trace($"Started saving [{documents.Count}] configurationFiles in: {configFilesPath}.");
                // Documents are saved one by one. An exception from any of them stops the loop and
                // returns false, leaving the files already saved on disk.
                foreach (var kvp in documents)
                {
                    string target = Path.Combine(configFilesPath, kvp.Key);
                    kvp.Value.Save(target);
                }

                m_logger?.Information?.Trace("Finished saving configurationFiles.");
            }
            catch (Exception e)
            {
                m_logger?.Error?.Trace($"Error while saving document in [{m_targetPath}]: {e.Message}");
                return false;
            }

            return true;
        }
    }
}
