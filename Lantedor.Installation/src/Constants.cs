using System;
using System.Reflection;

namespace Lantedor.Installation
{
    /// <summary>
    /// Generic constants
    /// </summary>
    internal static class Constants
    {
        /// <summary>Used on copying the certificate cache.</summary>
        internal const string CertificateCacheFolderName = "CertificateCache";
        /// <summary>The installation version.</summary>
        public static Version m_installationVersion { get; private set; }
        /// <summary>
        /// Gets the currently installing version (this version).
        /// </summary>
        /// <value>The installation version.</value>
        internal static Version InstallationVersion
        {
            get {
                if (m_installationVersion != null) return m_installationVersion;
                var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
                // Dropping build and revision is what lets this compare equal to the major.minor
                // versions read from the registry.
                m_installationVersion = new Version(currentVersion.Major, currentVersion.Minor);
                return m_installationVersion;
            }
        }

        /// <summary>Name of the Security Center folder in all appdata trees.</summary>
        internal const string ScFolderName = @"Lantedor Security Center {0}";
        /// <summary>SC policy literal to only trust new certificate.</summary>
        internal const string TrustedOnlyPolicy = "TrustedOnly";
        /// <summary>SC Policy to trust on first use.</summary>
        internal const string TrustFirstUsePolicy = "TrustFirstUse";
    }
}
