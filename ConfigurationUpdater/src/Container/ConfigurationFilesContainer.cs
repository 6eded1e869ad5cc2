/*
 * Holds the configuration documents of an update in memory, keyed by file name, and passes the
 * whole set to the file generator on Save. Upgrade strategies prune it with the exclude methods
 * and fill gaps from embedded defaults. Upgrade actions then edit the returned XDocument instances
 * in place, and Save writes those same instances. Every default goes through CreateDefaultConfig,
 * which adds nothing when no default document is found, so a name can still be absent after a
 * create call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ConfigurationUpdater.Helpers;
using ConfigurationUpdater.Interfaces;

namespace ConfigurationUpdater.Container
{
    internal class ConfigurationFilesContainer : IConfigurationFilesContainer
    {
        private readonly IConfigurationFileGenerator m_configurationFilesGenerator;
        private readonly ISeverityLogger m_logger;
        /// <summary>
        /// This field is not readonly because the exclude methods replace it with a filtered copy.
        /// Keys use the default case-sensitive string comparison, so 'GeneralSettings.gconfig' and
        /// 'generalsettings.gconfig' are separate entries.
        /// </summary>
        private Dictionary<string, XDocument> m_container = new Dictionary<string, XDocument>();

        /// <summary>
        /// Constructor
        /// </summary>
        internal ConfigurationFilesContainer(IConfigurationFileGenerator generator)
        {
            m_configurationFilesGenerator = generator;
            m_logger = LogManager.Instance.GetClassLogger(typeof(ConfigurationFilesContainer));
        }

        /// <inheritdoc />
        public XDocument GetOrCreateDocument(string configName, bool createDefaultIfNotExist = false)
        {
            // Without the flag, a missing name throws InvalidOperationException. With the flag,
            // the embedded default is added first and then looked up.
            if (!Contains(configName))
            {
                if (createDefaultIfNotExist)
                {
                    CreateDefaultConfig(configName);
                }
                else
                {
                    throw new InvalidOperationException("Document not found: " + configName);
                }
            }

            return m_container[configName];
        }

        /// <inheritdoc />
        public void CreateDefaultDocument(string configName, bool overrideIfExist = false)
        {
            // Without override, an existing document is left as it is. With override, it is
            // replaced by a fresh default and any kept content is discarded.
            if (!overrideIfExist && Contains(configName))
            {
                return;
            }

            CreateDefaultConfig(configName);
        }

        /// <inheritdoc />
        public void SetDocument(string configName, XDocument document)
        {
            m_logger?.Debug?.Trace($"Set document [{configName}] requested.");
            m_container[configName] = document;
        }

        /// <inheritdoc />
        public void ExcludeDocuments(IList<string> documents)
        {
            if (documents.Count > 0)
            {
                m_logger?.Debug?.Trace($"Skip documents: [{string.Join(",", documents)}]");

                // A new dictionary is built rather than removing entries during enumeration. An
                // empty list keeps the current instance.
                m_container = m_container.Where(kvp => !documents.Contains(kvp.Key)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            }
        }

        /// <inheritdoc />
        public void ExcludeAllDocumentExcept(IList<string> documentsToKeep, bool createDefaultIfNotExist)
        {
            // Only names that are listed and already present survive. Listed names that are absent
            // are added afterwards, and only when the flag is set, with existing ones skipped so
            // kept documents are not replaced.
            m_container = m_container.Where(kvp => documentsToKeep.Contains(kvp.Key)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            m_logger?.Debug?.Trace($"Keep only documents: {string.Join(",", documentsToKeep)}");

            if (createDefaultIfNotExist)
            {
                foreach (var document in documentsToKeep)
                {
                    CreateDefaultConfig(document, true);
                }
            }
        }

        /// <inheritdoc />
        public bool Delete(string configName)
        {
            m_logger?.Debug?.Trace($"Delete document [{configName}] requested.");
            return m_container.Remove(configName);
        }

        /// <inheritdoc />
        public bool Save()
        {
            return m_configurationFilesGenerator.Save(m_container);
        }

        /// <inheritdoc />
        public bool Contains(string configName)
        {
            return m_container.ContainsKey(configName);
        }

        /// <inheritdoc />
        public bool Contains(IList<string> configs)
        {
            // Return whether it contains all the configurations or not
            return configs.All(Contains);
        }

        /// <summary>
        /// Add configs from embedded resource if missing
        /// </summary>
        private void CreateDefaultConfig(string configName, bool skipIfExist = false)
        {
            // skipIfExist is set only on the ExcludeAllDocumentExcept path. The other callers have
            // already decided to create or replace.
            if (skipIfExist && Contains(configName))
            {
                return;
            }

            XDocument doc = ResourceHelper.GetDocumentFromResource(configName, false);
            if (doc != null)
            {
                m_logger?.Debug?.Trace($"Create default document [{configName}].");
                SetDocument(configName, doc);
            }
        }
    }
}
