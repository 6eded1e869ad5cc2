using System.Xml.Serialization;
using System;
using Lantedor.Serialization;
using System.IO;

namespace Lantedor.Installation
{
    /// <summary>
    /// Xml configuration info to manage version to install
    /// Lantedor.ConfigurationFilesInfo.xml
    /// </summary>
    [Serializable, XmlRoot("ConfigurationFilesInfo")]
    public class ConfigFilesInfo
    {
        private string m_version;

        /// <summary>
        /// Gets the version of the configuration file
        /// </summary>
        [XmlElement("Version")]
        public string Version
        {
            get { return m_version; }
            set { m_version = value; }
        }

        /// <summary>
        /// Deserializes the specified string into a ConfigFilesInfo object.
        /// </summary>
        /// <param name="xml">The xml.</param>
        /// <returns>System.Object.</returns>
        public static ConfigFilesInfo Deserialize(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return new ConfigFilesInfo();
            }
            else
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ConfigFilesInfo));
                using (StringReader reader = new StringReader(xml))
                {
                    return (ConfigFilesInfo)serializer.Deserialize(reader);
                }
            }
        }

        /// <summary>
        /// Serializes this instance of the ConfigFilesInfo object.
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // This is the inverse of Deserialize, but the output goes through the compact XML
            // helper rather than XmlSerializer directly.
            return SerializationHelper.SerializeToCompactXml(this, typeof(ConfigFilesInfo), true);
        }
    }
}
