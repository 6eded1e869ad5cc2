/*
 * Process-wide singleton that copies a fixed set of auxiliary files once it has been initialized
 * with source and target directories and an installation type. Two lists drive the copy: files
 * taken from the source installation root and written to the target root, and files extracted from
 * embedded resources into the target. Each entry is used only when its installation-type flags
 * contain the current type. Initialize must be called before CopyConfigurationFiles; later
 * Initialize calls are ignored, so the first paths and type stay in effect for the process. A
 * failure on one file is logged and the loop moves on to the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ConfigurationUpdater.Constants_and_Enums;
using ConfigurationUpdater.Helpers;
using ConfigurationUpdater.Interfaces;
using ConfigurationUpdater.Updater;
using System.Diagnostics;

namespace ConfigurationUpdater
{
    internal sealed class FileManager
    {
        private static FileManager s_instance;
        public static FileManager Instance => s_instance ?? (s_instance = new FileManager());
        private ISeverityLogger Logger { get; set; }
        private string Source { get; set; }
        private string Target { get; set; }
        private InstallationType InstallationType { get; set; }
        private IList<(string fileName, string source, string target, InstallationType installationType)> FilesToCopy { get; set; }
        private IList<(string fileName, string target, InstallationType installationType)> FilesToCopyFromResources { get; set; }
        private bool Initialized { get; set; }
           
        private FileManager()
        {
            Logger = LogManager.Instance.GetClassLogger(typeof(FileManager));
        }

        /// <summary>
        /// Wraps the paths in update info with null versions; only the paths and type are read from
        /// it.
        /// </summary>
        internal FileManager Initialize(InstallationType installationType, string sourcePath, string targetPath)
        {
            var updateInfo = new ConfigurationFilesUpdateInfo((sourcePath, null), (targetPath, null), installationType);
            return Initialize(updateInfo);
        }

        internal FileManager Initialize(IConfigurationFilesUpdateInfo updateInfo)
        {
            // Returns without reading updateInfo, so a second call with different paths or type
            // has no effect.
            if (Initialized)
            {
                Logger?.Debug?.Trace("Already initialized. Will skip.");
                return this;
            }
            
            Logger?.Debug?.Trace("Started initializing FileManager");
            InternalInitialize(updateInfo);
            // "." places a file directly in the root: with Source "/old", sourcePath becomes
            // "/old/." and the file "/old/./fingerprintEddsa.bin".
            FilesToCopy = new List<(string, string, string, InstallationType)>
            {
                ("fingerprintEddsa.bin", ".", ".", InstallationType.All),
                ("privateEddsa.bin", ".", ".", InstallationType.All)
            };
            FilesToCopyFromResources = new List<(string, string, InstallationType)>
            {
                ("privilegeAuthority.claims.json", ".", InstallationType.DirectoryServer),
            };
            Initialized = true;
            return this;
        }
        
        internal void CopyConfigurationFiles()
        {
            if (Initialized == false)
            {
                Logger?.Error?.Trace("Executed but not initialized.");
                throw new InvalidOperationException("FileManager not initialized");
            }

            Logger?.Information?.Trace($"Started copying files from old installation path.");
            foreach ((string fileName, string source, string target, InstallationType installationType) in FilesToCopy)
            {
                // HasFlag requires every bit of the current type to be set in the entry's flags; a
                // current type carrying bits the entry lacks is skipped.
                if (installationType.HasFlag(InstallationType) == false)
                {
                    continue;
                }

                try
                {
                    string sourcePath = Path.Combine(Source, source);
                    string targetPath = Path.Combine(Target, target);
                    CopyFileIfExist(fileName, sourcePath, targetPath);
                }
                catch (Exception e)
                {
                    Logger?.Error?.Trace($"Error while copying {fileName} from old installation path:\n{e}");
                }
            }

            Logger?.Information?.Trace("Started copying files from resources.");
            foreach ((string fileName, string target, InstallationType installationType) in FilesToCopyFromResources)
            {
                if (installationType.HasFlag(InstallationType) == false)
                {
                    continue;
                }

                try
                {
                    // The output path is Target/target/fileName, and the same fileName is used as
                    // the suffix to find the resource.
                    var resourceTarget = Path.Combine(Target, target, fileName);
                    // With throwOnErrors left false, CopyResourceFile logs its own failures and
                    // returns false, and that result is not checked here.
                    ResourceHelper.CopyResourceFile(fileName, resourceTarget);
                }
                catch (Exception e)
                {
                    Logger?.Error?.Trace($"Error while copying {fileName} from resources:\n{e}");
                }
            }

            Logger?.Information?.Trace("Finished execution.");
        }

        private void CopyFileIfExist(string fileName, string source, string target)
        {
            string sourcePath = Path.Combine(source, fileName);
            string targetPath = Path.Combine(target, fileName);
            // A missing source file is only logged at debug level; an existing target file is
            // overwritten.
            if (File.Exists(sourcePath))
            {
                Logger?.Debug?.Trace($"Copying [{sourcePath}]...");
                File.Copy(sourcePath, targetPath, true);
            }
            else
            {
                Logger?.Debug?.Trace($"[{sourcePath}] not found");
            }
        }

        /// <summary>
        /// Only the paths and installation type are kept; the versions in updateInfo are not used
        /// here.
        /// </summary>
        private void InternalInitialize(IConfigurationFilesUpdateInfo updateInfo)
        {
            Source = updateInfo.Source.path;
            Target = updateInfo.Target.path;
            InstallationType = updateInfo.InstallationType;
        }
    }
}
