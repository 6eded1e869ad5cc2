using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Lantedor.Installation.Upgrades
{
    /// <summary>
    /// Upgrades the <c>Settings</c> files from the old SecurityCenter 5.0 filepath (\{DocsAndSettings}\Local\IsolatedStorage\) to SecurityCenter 5.2 filepath (\{ProgramData}\Lantedor Security Center 5.2\).
    /// </summary>
    /// <remarks>
    /// This is purposely separate from generic ProductUpgradeHandler, because configuration files were also used for storage. Changing (for new workspace service) the way these files are read (read once instead of lazy loading) would cause major backward compatibility break. It seems to be fine to do that for applications though.
    /// </remarks>
    public sealed class ApplicationGuidsUpgradeTo52 : ProductUpgradeItem
    {
        /// <summary>
        /// Folder structure in <c>IsolatedStorageFile</c> which contains roaming setting files.
        /// </summary>
        /// <remarks>
        /// This is an undocumented Microsoft structure which seems to have been consistent since Windows 2000. Storage files for LocalApplicationData and CommonApplicationData are different.
        /// </remarks>
        private const string IsolatedStorage = "IsolatedStorage";

        /// <summary>
        /// The folder where roaming setting files are stored.
        /// </summary>
        private static string s_machineApplicationDataPath;

        /// <summary>
        /// Folder name under CommonApplicationData where settings are moved.
        /// </summary>
        public static string ProductNameWithStreamingVersion
        {
            get { return "Lantedor Security Center 5.2"; }
        }


        /// <summary>
        /// Gets the machine-level application data folder of the product.
        /// </summary>
        /// <value>
        /// The machine application data path.
        /// </value>
        public static string MachineApplicationData
        {
            // Cached once and not safe for concurrent first use, though a race only computes the
            // same path twice.
            get
            {
                // Cache computation
                if (string.IsNullOrEmpty(s_machineApplicationDataPath))
                {
                    string machineApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    s_machineApplicationDataPath = Path.Combine(machineApplicationData, ProductNameWithStreamingVersion);
                }
                return s_machineApplicationDataPath;
            }
        }

        /// <summary>
        /// Updates the configuration files in the new location
        /// </summary>
        /// <param name="installationType"></param>
        public override void Execute(InstallationType installationType)
        {
            // Log comes from the base class; each file failure is logged, not thrown.
            Log("Starting...");

            if (!Directory.Exists(MachineApplicationData))
            {
                // CreateDirectory is fine if the folder exists; the check only skips the call.
                Directory.CreateDirectory(MachineApplicationData);
            }

            string commonProgramDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // A missing folder holds no files to copy.
            commonProgramDataFolder = Path.Combine(commonProgramDataFolder, IsolatedStorage);

            List<string> programDataSettingsFile = new List<string>();

            // Each subfolder is searched recursively again by GetFiles, so a file in a nested
            // folder is listed once per parent and duplicates are possible; GetLatestConfigFiles
            // merges them by file name.
            string[] directories = Directory.Exists(commonProgramDataFolder) ? Directory.GetDirectories(commonProgramDataFolder, "*", SearchOption.AllDirectories) : new string[0];
            foreach (string directory in directories)
            {
                List<string> filesRead = GetFiles(directory);
                if (filesRead != null)
                {
                    programDataSettingsFile.AddRange(filesRead);
                }
            }

            // Per-user local data of the account running the installer, not of every user.
            string localApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            localApplicationData = Path.Combine(localApplicationData, IsolatedStorage);

            List<string> localApplicationDataSettingsFile = new List<string>();

            // The same missing-folder rule applies here as for the common folder.
            directories = Directory.Exists(localApplicationData) ? Directory.GetDirectories(localApplicationData, "*", SearchOption.AllDirectories) : new string[0];
            foreach (string directory in directories)
            {
                List<string> filesRead = GetFiles(directory);
                if (filesRead != null)
                {
                    localApplicationDataSettingsFile.AddRange(filesRead);
                }
            }

            // We cannot differentiate the Local and Common here we must guess which one
            // is the good one. The latest will be chosen here.
            List<string> settingFile = new List<string>();
            // Common files are added first; on equal creation times the later local entry wins
            // because of the >= test.
            settingFile.AddRange(programDataSettingsFile);
            settingFile.AddRange(localApplicationDataSettingsFile);

            // Every file lands flat in one folder, so files of the same name from different stores
            // keep only one.
            string machineAppDataPath = MachineApplicationData;

            // One path per file name, the most recently created one.
            List<string> latestSettingFiles = GetLatestConfigFiles(settingFile);
            foreach (string filePath in latestSettingFiles)
            {
                // A failure on one file is logged and the loop goes on with the rest.
                try
                {
                    string fileName = Path.GetFileName(filePath);
                    string newConfigFileName = Path.Combine(machineAppDataPath, fileName);

                    // Copy only if we haven't done it yet.
                    if (!File.Exists(newConfigFileName))
                    {
                        // If a copy fails partway the file may remain, and the next run treats it
                        // as already upgraded.
                        File.Copy(filePath, newConfigFileName, false);

                        // Filter the .Workspace.Settings files
                        string configAsStr = File.ReadAllText(newConfigFileName);
                        // Only files whose text contains this name have namespaces stripped;
                        // others are copied as is.
                        if (configAsStr.Contains("Lantedor.Synergis.Workspace"))
                        {
                            // Remove the xmlns for the Workspace xml setting file
                            string withStrippedXmlNameSpaces = StripXmlNameSpaces(configAsStr);
                            // Rewrites the copy only; the source file is left untouched.
                            File.WriteAllText(newConfigFileName, withStrippedXmlNameSpaces);
                        }

                        Log(string.Format("Copied '{0}' to '{1}'", filePath, newConfigFileName));
                    }
                    else
                    {
                        // Existing targets are never overwritten, so running again is harmless.
                        Log(string.Format("Setting file '{0}' has already been upgraded", newConfigFileName));
                    }
                }
                catch (Exception e)
                {
                    Log(string.Format("Exception while copying {0}: {1}", filePath, e.Message));
                }
            }
        }

        private List<String> GetFiles(string path)
        {
            // Matches file names ending in ".Workspace.Settings", searching under the path
            // recursively.
            return new List<string>(Directory.GetFiles(path, "*.Workspace.Settings", SearchOption.AllDirectories));
        }

        /// <summary>
        /// Pairs a path with its creation time read once, when the item is built.
        /// </summary>
        private sealed class FileItem
        {
            public string FilePath { get; private set; }
            public DateTime Time { get; private set; }
            public FileItem(string filePath)
            {
                FilePath = filePath;
                // Creation time, not last write time, decides which copy counts as latest.
                Time = File.GetCreationTime(filePath);
            }

            public override string ToString()
            {
                return FilePath;
            }
        }

        /// <summary>
        /// Keys on the file name without its folder, comparing names case-sensitively.
        /// </summary>
        private List<string> GetLatestConfigFiles(IEnumerable<string> files)
        {
            Dictionary<string, FileItem> data = new Dictionary<string, FileItem>();
            foreach (string file in files)
            {
                string fileName = Path.GetFileName(file);

                // Ignore blank path
                if (!string.IsNullOrEmpty(fileName))
                {
                    FileItem newFileItem = new FileItem(file);
                    FileItem existingItem;

                    // Add the file name, if an entry already exists save the most up-to-date entry
                    if (data.TryGetValue(fileName, out existingItem))
                    {
                        // Use the latest version
                        if (newFileItem.Time >= existingItem.Time)
                        {
                            // Ties go to the file seen later in the list.
                            data[fileName] = newFileItem;
                        }
                    }
                    else
                    {
                        data.Add(fileName, newFileItem);
                    }
                }
            }

            // Order follows the dictionary and carries no meaning.
            List<string> latestFiles = new List<string>(data.Count);
            foreach (KeyValuePair<string, FileItem> keyValuePair in data)
            {
                latestFiles.Add(keyValuePair.Value.FilePath);
            }

            return latestFiles;
        }

        /// <summary>
        /// Strip the first level namespace out (ex: namespaces ending with ':')
        /// </summary>
        /// <param name="xmlFileWithXmlNamespaces">The xml for which to remove namespaces.</param>
        /// <returns>The XMLFile without XMLNameSpaces.</returns>
        private static string StripXmlNameSpaces(string xmlFileWithXmlNamespaces)
        {
            // REGEX: remove xmlns="XXX" value and himself.
            return Regex.Replace(xmlFileWithXmlNamespaces, @"xmlns(:\w+)?=""[^""]*""", "");
        }
    }
}
