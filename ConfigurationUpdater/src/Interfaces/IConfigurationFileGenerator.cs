using System.Collections.Generic;
using System.Xml.Linq;
using ConfigurationUpdater.Constants_and_Enums;

namespace ConfigurationUpdater.Interfaces
{
    /// <summary>
    /// Writes finished documents, keyed by configuration name, to the target.
    /// </summary>
    internal interface IConfigurationFileGenerator
    {
        /// <summary>
        /// Store the modified documents in the base configuration folder (depending on <see cref="InstallationType"/>) and create wrappers.
        /// </summary>
        bool Save(IReadOnlyDictionary<string,XDocument> documents);
    }
}
