using System.Collections.Generic;
using System.Xml.Linq;

namespace ConfigurationUpdater.Interfaces
{
    /// <summary>
    /// Holds configuration documents by name; changes stay in memory until Save writes them.
    /// </summary>
    internal interface IConfigurationFilesContainer
    {
        /// <summary>
        /// Used to introduce new document, updating the container content.
        /// </summary>
        XDocument GetOrCreateDocument(string configName, bool createDefaultIfNotExist = false);
        void CreateDefaultDocument(string configName, bool overrideIfExist = false);
        /// <summary>
        /// Used to update document, updating the container content.
        /// </summary>
        void SetDocument(string configName, XDocument document);
        /// <summary>
        /// Removes the named documents from the container.
        /// </summary>
        void ExcludeDocuments(IList<string> documents);

        // Delete all except documentsToKeep
        void ExcludeAllDocumentExcept(IList<string> documentsToKeep, bool createDefaultIfNotExist);
        /// <summary>
        /// Returns whether the named document was removed.
        /// </summary>
        bool Delete(string configName);
        /// <summary>
        /// Used to update the saved document contents.
        /// </summary>
        bool Save();
        /// <summary>
        /// True when the named document is held.
        /// </summary>
        bool Contains(string configName);
        /// <summary>
        /// Checks a list of names against held documents.
        /// </summary>
        bool Contains(IList<string> configs);
    }
}
