using System;
using System.Collections;
using System.IO;
using Microsoft.Win32;
using Xunit;

// The parts keep their state in the one emulated registry and in process-wide statics.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A fresh registry and folder for each test.</summary>
    internal static class Fresh
    {
        /// <summary>
        /// Empties Mono's file-backed registry (HKLM under MONO_REGISTRY_PATH, HKCU under HOME);
        /// refuses to run against the machine's own registry.
        /// </summary>
        public static void Registry()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"))
                || !(Environment.GetEnvironmentVariable("HOME") ?? string.Empty).StartsWith(Path.GetTempPath().TrimEnd('/')))
            {
                throw new InvalidOperationException("Run the tests with MONO_REGISTRY_PATH and HOME set to fresh folders (README).");
            }
            foreach (RegistryKey hive in new[] { Microsoft.Win32.Registry.LocalMachine, Microsoft.Win32.Registry.CurrentUser })
            {
                foreach (string name in hive.GetSubKeyNames())
                {
                    hive.DeleteSubKeyTree(name);
                }
            }
        }

        /// <summary>
        /// Forgets the previous installations SetPreviousInstallationPath recorded: InstallHelper
        /// keeps them for the process.
        /// </summary>
        public static void PreviousInstallations()
        {
            Type folderHelper = typeof(Lantedor.Installation.InstallHelper).Assembly.GetType("Lantedor.Installation.ConfigurationFolderHelper");
            ((IDictionary)folderHelper.GetField("LastInstalledVersionsOverrides").GetValue(null)).Clear();
            ((IDictionary)folderHelper.GetField("InstallationDirectoryOverrides").GetValue(null)).Clear();
        }

        /// <summary>A new empty folder under the temp folder.</summary>
        public static string Folder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "lantedor-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
