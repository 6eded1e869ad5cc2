using System;

namespace Lantedor.Synergis.Common.Config.Define
{
    /// <summary>
    /// Product-wide definitions: the version being installed and the names derived from it.
    /// </summary>
    public static class Product
    {
        /// <summary>
        /// The full product version ("major.minor.build.revision"), the one the installation
        /// assembly carries (the newest configuration upgrade step is 5.12); recorded in
        /// ConfigurationFilesVersion.xml after a deploy or an upgrade.
        /// </summary>
        public const string ProductVersion = "5.12.0.0";

        /// <summary>
        /// The per-version product folder name used under the application data folders
        /// (major.minor of <see cref="ProductVersion"/>), e.g. "Lantedor Security Center 5.12".
        /// </summary>
        public static string ProductNameWithStreamingVersion
        {
            get
            {
                var version = new Version(ProductVersion);
                return "Lantedor Security Center " + version.ToString(2);
            }
        }
    }
}
