using System;
using System.IO;
using System.Linq;
using Lantedor.Installation;

namespace Lantedor.Installation
{
    /// <summary>
    /// Certificate cache related operation for the installation.
    /// </summary>
    internal static class CertificateCache
    {
        /// <summary>
        /// Performs the certificate cache upgrade.
        /// </summary>
        /// <param name="targetPolicy">New target Security Center policy.  If policy is TrustFirstUse, folder won't be upgraded.  If target policy is TrustedOnly, folders will be upgraded.</param>
        /// <param name="installationType">Type of installation (Client, Server, Service Host or WTS installation)</param>
        /// <param name="log">Action to log any kind of messages.</param>
        internal static void Upgrade(string targetPolicy, InstallationType installationType, Action<string> log)
        {
            log("Upgrading certificate cache. Start >>>");
            try
            {
                // Only installation types recorded in the persisted cache are upgraded; a type
                // with no entry there leaves every certificate cache untouched.
                if (!PersistedCache.Current.Installations.TryGetValue(installationType, out var lastInstalledInfo))
                {
                    log($"{installationType} was not found in the cache. No certificate upgrade will be performed.");
                    return;
                }
                Version oldVersion = new Version(lastInstalledInfo.Version);
                Version newVersion = Constants.InstallationVersion;
                // Sources older than 5.4 are skipped entirely, whatever the target policy is.
                if (oldVersion >= new Version("5.4"))
                {
                    // Any policy other than TrustedOnly, including TrustFirstUse, leaves the
                    // caches where they are.
                    if (targetPolicy == Constants.TrustedOnlyPolicy)
                    {
                        log($"Upgrading the certificate cache for {oldVersion} to {newVersion}");
                        log("Upgrade local persistence");
                        var appDataFolders = InstallationFolderHelper.GetAllLocalAppDataFolders();
                        foreach (var appDataFolder in appDataFolders)
                        {
                            // Folder names carry only major.minor, so for oldVersion 5.4 and
                            // newVersion 5.5 the copy goes from "Lantedor Security Center 5.4" to
                            // "Lantedor Security Center 5.5".
                            DirectoryInfo source = new DirectoryInfo(Path.Combine(appDataFolder, $"Lantedor Security Center {oldVersion.ToString(2)}"));
                            DirectoryInfo target = new DirectoryInfo(Path.Combine(appDataFolder, $"Lantedor Security Center {newVersion.ToString(2)}"));
                            if (!source.Exists)
                            {
                                continue; // No such installation in this user profile
                            }
                            // FullDirectoryCopy returns without copying anything if the target
                            // cache folder already exists, so a rerun never overwrites a cache
                            // that was migrated earlier.
                            DirectoryHelper.FullDirectoryCopy(Path.Combine(source.FullName, Constants.CertificateCacheFolderName), Path.Combine(target.FullName, Constants.CertificateCacheFolderName), log);
                            log($"Copy of {source} into {target} done.");
                        }
                        log($"Copying a possible CertificateCache into the ProgramFile folder from {oldVersion} to {newVersion}");
                        var sourceInstallationFolder = lastInstalledInfo.Root;
                        // An empty or blank Root means the earlier version recorded no
                        // installation folder, so only the per-user caches are copied.
                        if (!string.IsNullOrWhiteSpace(sourceInstallationFolder))
                        {
                            var sourceCertificateCacheFolder = Path.Combine(sourceInstallationFolder, Constants.CertificateCacheFolderName);
                            var targetCertificateCacheFolder = Path.Combine(InstallationFolderHelper.CurrentInstallationRootFolder, Constants.CertificateCacheFolderName);
                            DirectoryHelper.FullDirectoryCopy(sourceCertificateCacheFolder, targetCertificateCacheFolder, log);
                            log($"Copy of the CertificateCache from ProgramFiles done.");
                        }
                        else
                        {
                            log($"There was no installation folder for version {oldVersion}.");
                        }
                    }
                    else
                    {
                        log($"The CertificateCache won't be upgraded.  Policy is {targetPolicy}.");
                    }
                }
                else
                {
                    log($"The source is version {oldVersion} and does not need any upgrade.");
                }
            }
            catch (Exception exception)
            {
                log($"Exception when upgrading the certificat cache: {exception}");
            }
            finally
            {
                log("Upgrading certificate cache. Stop <<<");
            }
        }
    }
}
