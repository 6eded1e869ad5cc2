using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

using Lantedor.Collections.Generic;

namespace Lantedor.Installation
{
    /// <summary>
    /// Implements an interface to persist some values during an installation; can be important when for instance during a 
    /// repair operation, the MSI don't offer any way to retrieve the product that is installed. That would prevent us from figuring
    /// out which version is being repaired.
    /// </summary>
    public static class PersistedCache
    {
        private const string TemporaryFileName = "SecurityCenterTempInstallation.xml";

        private static XmlCache s_instance;

        /// <summary>
        /// Gets an instance of the cache loaded from the temporary file.
        /// </summary>
        /// <remarks>
        /// This will load an XML file from the Temporary folder designed to save all required state for all installation types.
        /// Some of the operations might fail if the file is incomplete or non-existent, but will not throw.
        /// </remarks>
        public static XmlCache Current
        {
            get
            {
                if (s_instance != null)
                    return s_instance;

                if (!File.Exists(TempFilePath))
                {
                    s_instance = XmlCache.CreateEmpty();
                }
                else
                {
                    using (FileStream stream = File.Open(TempFilePath, FileMode.Open, FileAccess.Read))
                    {
                        using (XmlReader reader = XmlReader.Create(stream))
                        {
                            var serializer = new XmlSerializer(typeof(XmlCache));
                            
                            if (!serializer.CanDeserialize(reader))
                            {
                                s_instance = XmlCache.CreateEmpty();
                            }
                            else
                            {
                                
                                s_instance = (XmlCache) serializer.Deserialize(reader);
                            }
                        }
                    }
                }

                return s_instance;
            }
        }

        private static string TempFilePath => Path.Combine(Path.GetTempPath(), TemporaryFileName);

        /// <summary>
        /// Erases all values from the cached file and deletes it.
        /// </summary>
        /// <remarks>
        /// This function will not throw if the file is not already present or could not be deleted, because it does not generally affect any next installation.
        /// It is designed to clean up the temporary file if the system manages to exit the installer properly, for instance using IIS that relies on an http response output.
        /// The file being present when it should not would affect future uninstallation or repair operation.
        /// </remarks>
        public static void Erase()
        {
            try
            {
                if (File.Exists(TempFilePath)) File.Delete(TempFilePath);
            }
            finally
            {
                s_instance = null;
            }
        }

        [XmlRoot("installation")]
        public class InstallationInformation : MarshalByRefObject
        {
            /// <summary>
            /// Gets or sets the installation root directory for the specified version.
            /// </summary>
            [XmlElement("root")]
            public string Root { get; set; }

            /// <summary>
            /// Gets or sets the version which is being installed, removed or upgraded.
            /// </summary>
            [XmlElement("version")]
            public string Version { get; set; }
        }

        [XmlRoot("cache")]
        public class XmlCache : MarshalByRefObject
        {
            /// <summary>
            /// Gets or sets information about a specific installation
            /// </summary>
            [XmlElement("versions")]
            public SerializableDictionary<InstallationType, InstallationInformation> Installations { get; set; }

            /// <summary>
            /// Gets or sets whether the current operation is a product setup.
            /// </summary>
            [XmlElement("setup")]
            public bool IsSetup { get; set; }

            /// <summary>
            /// Initializes an empty cache with default values.
            /// </summary>
            public static XmlCache CreateEmpty() => new XmlCache()
            {
                Installations = new SerializableDictionary<InstallationType, InstallationInformation>(),
                IsSetup = false
            };

            /// <summary>
            /// Saves the current cache to the temporary file system.
            /// </summary>
            public void Save()
            {
                using (FileStream stream = File.Open(TempFilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    var serializer = new XmlSerializer(typeof(XmlCache));
                    serializer.Serialize(stream, this);
                }
            }
        }
    }
}
