using System;
using System.IO;

namespace Lantedor.Installation
{
    /// <summary>
    /// Definitions for environment variables used by Security Center Installer.
    /// </summary>
    /// <remarks>
    /// These classes cannot reference System.Windows.Forms, because this would introduce an additional
    /// dependency on .NET Framework for third-party systems.
    /// </remarks>
    internal static class SecurityCenterEnvironment
    {
        /// <summary>
        /// Gets the path to the ApplicationData directory used by Security Center
        /// installer.
        /// </summary>
        /// <returns>A DirectoryInfo object for the folder.</returns>
        internal static DirectoryInfo GetAppDataDirectory(Version version)
        {
            return new DirectoryInfo(
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    string.Format("Lantedor Security Center {0}.{1}", version.Major, version.Minor)));
        }
    }
}
