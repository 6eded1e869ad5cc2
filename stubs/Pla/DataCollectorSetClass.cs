// Stands in for the Performance Logs and Alerts COM server (pla.dll) as its type-library interop
// exposes it: DataCollectorSetClass, PlaDataCollectorSetStatus and CommitMode. Each committed set is
// kept as one XML file, <name>.xml, in the folder named by the PLA_STORE environment variable (else
// "PLA" in the temp folder). Failures are COMExceptions carrying PLA's HRESULTs.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;

namespace PlaLibrary
{
    /// <summary>
    /// State of a data collector set (pla.h DataCollectorSetStatus).
    /// </summary>
    public enum PlaDataCollectorSetStatus
    {
        eDataCollectorSetStopped = 0,
        eDataCollectorSetRunning = 1
    }

    /// <summary>
    /// How Commit saves a set (pla.h CommitMode).
    /// </summary>
    [Flags]
    public enum CommitMode
    {
        plaCreateNew = 0x1,
        plaModify = 0x2,
        plaCreateOrModify = 0x3
    }

    /// <summary>
    /// One data collector set: Query loads it by name, SetXml and Commit save it, start and Stop
    /// change its status, Delete removes it.
    /// </summary>
    public class DataCollectorSetClass
    {
        /// <summary>PLA_E_DCS_NOT_FOUND: no set of that name.</summary>
        private const int s_notFound = unchecked((int)0x80300002);
        /// <summary>PLA_E_DCS_IN_USE: the set is running.</summary>
        private const int s_inUse = unchecked((int)0x803000AA);
        /// <summary>PLA_E_DCS_ALREADY_EXISTS (ERROR_ALREADY_EXISTS).</summary>
        private const int s_alreadyExists = unchecked((int)0x800700B7);
        /// <summary>E_INVALIDARG: the XML is not a data collector set.</summary>
        private const int s_invalidArgument = unchecked((int)0x80070057);

        private string m_name;
        private XDocument m_document;

        private static string Store
        {
            get
            {
                string store = Environment.GetEnvironmentVariable("PLA_STORE");
                return string.IsNullOrEmpty(store) ? Path.Combine(Path.GetTempPath(), "PLA") : store;
            }
        }

        private static string FileOf(string name) => Path.Combine(Store, name + ".xml");

        /// <summary>Status of the set last queried or committed.</summary>
        public PlaDataCollectorSetStatus Status
        {
            get
            {
                XElement status = m_document?.Root?.Elements().FirstOrDefault(e => e.Name.LocalName == "Status");
                return status != null && status.Value == "1" ? PlaDataCollectorSetStatus.eDataCollectorSetRunning : PlaDataCollectorSetStatus.eDataCollectorSetStopped;
            }
        }

        /// <summary>Loads the set of that name; the server must be null (this machine).</summary>
        public void Query(string name, string server)
        {
            if (!File.Exists(FileOf(name)))
            {
                throw new COMException($"The data collector set '{name}' was not found.", s_notFound);
            }
            m_name = name;
            m_document = XDocument.Load(FileOf(name));
        }

        /// <summary>Takes the set's definition; Commit saves it.</summary>
        public void SetXml(string xml)
        {
            try
            {
                m_document = XDocument.Parse(xml);
            }
            catch (XmlException ex)
            {
                throw new COMException(ex.Message, s_invalidArgument);
            }
        }

        /// <summary>Saves the definition under the name as the mode allows; a new set is stopped.</summary>
        public object Commit(string name, string server, CommitMode mode)
        {
            bool exists = File.Exists(FileOf(name));
            if (exists && !mode.HasFlag(CommitMode.plaModify))
            {
                throw new COMException($"The data collector set '{name}' already exists.", s_alreadyExists);
            }
            if (!exists && !mode.HasFlag(CommitMode.plaCreateNew))
            {
                throw new COMException($"The data collector set '{name}' was not found.", s_notFound);
            }
            m_name = name;
            SetStatus(exists ? Status : PlaDataCollectorSetStatus.eDataCollectorSetStopped);
            return null;
        }

        /// <summary>Starts the set: its root path is created and it runs.</summary>
        public void start(bool synchronous)
        {
            Directory.CreateDirectory(m_document.Root.Attribute("RootPath").Value);
            SetStatus(PlaDataCollectorSetStatus.eDataCollectorSetRunning);
        }

        public void Stop(bool synchronous)
        {
            SetStatus(PlaDataCollectorSetStatus.eDataCollectorSetStopped);
        }

        /// <summary>Removes a stopped set.</summary>
        public void Delete()
        {
            if (Status == PlaDataCollectorSetStatus.eDataCollectorSetRunning)
            {
                throw new COMException($"The data collector set '{m_name}' is running.", s_inUse);
            }
            File.Delete(FileOf(m_name));
        }

        private void SetStatus(PlaDataCollectorSetStatus status)
        {
            XElement root = m_document.Root;
            XElement element = root.Elements().FirstOrDefault(e => e.Name.LocalName == "Status");
            if (element == null)
            {
                element = new XElement(root.Name.Namespace + "Status");
                root.Add(element);
            }
            element.Value = ((int)status).ToString();
            Directory.CreateDirectory(Store);
            m_document.Save(FileOf(m_name));
        }
    }
}
