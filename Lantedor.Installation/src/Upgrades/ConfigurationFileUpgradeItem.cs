using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lantedor.Installation.Upgrades
{
    /// <summary>
    /// A step that carries the options files of one version's folders to the next version's.
    /// </summary>
    public abstract class ConfigurationFileUpgradeItem : ProductUpgradeItem
    {
        /// <summary>
        /// Names of the files whose copy replaces a file the new folder already holds; any other
        /// file already there is kept.
        /// </summary>
        protected IList<string> UserConfigToOverride { get; } = new List<string>();

        /// <summary>
        /// Copies every file of "Lantedor Security Center <paramref name="sourceVersion"/>" into
        /// "Lantedor Security Center <paramref name="targetVersion"/>", keeping subfolders, in the
        /// common application data folder and in each profile's local application data folder. A
        /// folder that fails is logged and the others are still carried.
        /// </summary>
        protected void CarryOptionsFiles(string sourceVersion, string targetVersion)
        {
            var dataFolders = new[] { Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) }
                .Concat(InstallationFolderHelper.GetAllLocalAppDataFolders()).Distinct();
            foreach (string dataFolder in dataFolders)
            {
                var source = new DirectoryInfo(Path.Combine(dataFolder, string.Format(Constants.ScFolderName, sourceVersion)));
                string target = Path.Combine(dataFolder, string.Format(Constants.ScFolderName, targetVersion));
                try
                {
                    if (!source.Exists)
                    {
                        continue;
                    }
                    Log($"Carrying the options files of '{source.FullName}' to '{target}'");
                    foreach (FileInfo file in source.EnumerateFiles("*", SearchOption.AllDirectories))
                    {
                        string targetFile = Path.Combine(target, file.FullName.Substring(source.FullName.Length + 1));
                        if (File.Exists(targetFile) && !UserConfigToOverride.Contains(file.Name))
                        {
                            Log($"Kept '{targetFile}'");
                            continue;
                        }
                        Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
                        file.CopyTo(targetFile, true);
                        Log($"Copied '{file.FullName}' to '{targetFile}'");
                    }
                }
                catch (Exception ex)
                {
                    Log($"Exception while carrying '{source.FullName}' to '{target}': {ex.Message}");
                }
            }
        }
    }
}
