/*
 * Copies a folder tree recursively and reports each step through the caller's log action. Each
 * level copies its own files first, then calls itself for every subfolder with the matching path
 * under the destination.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Lantedor.Installation
{
    /// <summary>
    /// Directory specific methods.
    /// </summary>
    internal static class DirectoryHelper
    {
        /// <summary>
        /// Makes copy of all files in the <paramref name="sourcePath"/> to the <paramref name="destinationPath"/>
        /// </summary>
        /// <param name="sourcePath">Source path</param>
        /// <param name="destinationPath">Destination path.</param>
        /// <param name="log">The action to log to.</param>
        internal static void FullDirectoryCopy(string sourcePath, string destinationPath, Action<string> log)
        {
            DirectoryInfo sourceDir = new DirectoryInfo(sourcePath);
            DirectoryInfo destinationDir = new DirectoryInfo(destinationPath);
            if (!sourceDir.Exists)
            {
                log(sourceDir.FullName + " was not found. The copy is not made to " + destinationDir.FullName);
                return;
            }
            // The copy goes ahead only into a destination that this call creates. An existing
            // destination ends this level without copying anything, so no files are merged or
            // overwritten.
            if (!destinationDir.Exists)
            {
                destinationDir.Create();
            }
            else
            {
                log("Folder " + destinationDir.FullName + " already exists. No files nor directory will be copy.");
                return;
            }
            log("Copying " + sourceDir.FullName + " to " + destinationDir.FullName);
            // Copy the files.
            foreach (FileInfo file in sourceDir.EnumerateFiles())
            {
                string dest = Path.Combine(destinationDir.FullName, file.Name);
                // Overwrite is off, but the destination folder was created just above, so it
                // starts out empty.
                file.CopyTo(dest, false);
            }
            // Copy the subfolders
            foreach (DirectoryInfo subDirectory in sourceDir.EnumerateDirectories())
            {
                // The nested call creates this subfolder itself, because it finds the target
                // missing.
                DirectoryInfo nextTargetSubFolder = new DirectoryInfo(Path.Combine(destinationDir.FullName, subDirectory.Name));
                FullDirectoryCopy(subDirectory.FullName, nextTargetSubFolder.FullName, log);
            }
            log("Copy to " + destinationDir.FullName + " done.");
        }
    }
}
