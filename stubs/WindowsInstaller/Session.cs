// Stand-in for Session of Windows Installer's Microsoft.Deployment.WindowsInstaller: an install
// session's property table (MsiGetProperty, MsiSetProperty) and its log (MsiProcessMessage with
// INSTALLMESSAGE_INFO), kept in memory and written to standard output.
using System;
using System.Collections.Generic;

namespace Microsoft.Deployment.WindowsInstaller
{
    /// <summary>An install session: its properties and its log.</summary>
    public class Session
    {
        private readonly Dictionary<string, string> m_properties = new Dictionary<string, string>();

        /// <summary>A session property; empty when it is not set.</summary>
        public string this[string property]
        {
            get { return m_properties.TryGetValue(property, out string value) ? value : string.Empty; }
            set { m_properties[property] = value ?? string.Empty; }
        }

        /// <summary>Writes a line to the session's log.</summary>
        public void Log(string msg)
        {
            Console.WriteLine(msg);
        }
    }
}
