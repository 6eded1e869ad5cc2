/*
 * Fills a configuration container from two sources in a fixed order: first every XML document
 * embedded in the assembly resources with a configuration extension, then every file in the source
 * directory with such an extension, parsed as XML. Embedded documents are keyed by their full
 * manifest resource name and directory files by their bare file name. Construct returns the same
 * container instance it was given, so documents accumulate in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using ConfigurationUpdater.Constants_and_Enums;
using ConfigurationUpdater.Container;
using ConfigurationUpdater.Helpers;
using ConfigurationUpdater.Interfaces;
using System.Diagnostics;

namespace ConfigurationUpdater
{
    internal class ConfigurationFileReader : IConfigurationFilesReader
    {
        private readonly IConfigurationFilesContainer m_container;
        private readonly ISeverityLogger m_logger;
        public ConfigurationFileReader(IConfigurationFilesContainer container)
        {
            m_container = container;
            m_logger = LogManager.Instance.GetClassLogger(typeof(ConfigurationFileReader));
        }

        public IConfigurationFilesContainer Construct(string sourcePath)
        {
            return InternalConstruct(sourcePath);
        }

        private IConfigurationFilesContainer InternalConstruct(string sourcePath)
        {
            List<string> fileList;
            // A missing directory is logged and raised as InvalidDataException before anything is
            // written to the container.
            if (Directory.Exists(sourcePath) == false)
            {
                string message = $"Source path [{sourcePath}] doesn't exists.";
                m_logger?.Warning?.Trace(message);
                throw new InvalidDataException(message);
            }
            
            m_logger?.Information?.Trace("Retrieving default documents from resources and save them in the container.");
            foreach ((string fileName, XDocument document) in ResourceHelper.GetAllDefaultConfigsFromResource())
            {
                m_container.SetDocument(fileName, document);
            }

            m_logger?.Information?.Trace("Retrieving configurationFiles from the source path.");
            // Only the top level of the directory is listed, and the extension test is a
            // case-sensitive suffix match on the full path.
            fileList = Directory.GetFiles(sourcePath)
                .Where(f => ConfigurationFileConstants.ConfigurationFileExtensions.Any(f.EndsWith))
                .ToList();
            m_logger?.Information?.Trace($"Found {fileList.Count} configurationFiles.");
            foreach (string filePath in fileList)
            {
                // A file that fails to load or parse is logged and skipped, so the remaining files
                // are still loaded.
                try
                {
                    m_container.SetDocument(Path.GetFileName(filePath), XDocument.Load(filePath));
                }
                catch (Exception e)
                {
                    m_logger?.Error?.Trace($"Failed loading file: {filePath}, error: {e}");
                }
            }

            return m_container;
        }
    }
}
