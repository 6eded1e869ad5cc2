/*
 * Finds the installed Windows Installer products that share an upgrade code and checks whether any
 * copy of each product's package can still be reached. TreatUpgradeCode gets the related products
 * from the installer API and passes each one to ProcessProductInstallation. That method compresses
 * the product code and reads the cached package path and the install source from the SYSTEM user's
 * UserData registry key. It then checks those two paths, plus the product's own install source, on
 * disk. Each product's report text is added to the caller's information string, and only products
 * with no reachable source become MissingMsiDetails entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;

namespace Lantedor.InstallTroubleShooting.InstallerCacheHelper
{
    /// <summary>
    /// Holds a list of detected missing packages; after the parameterless constructor the list
    /// stays null until it is set.
    /// </summary>
    public class MissingMsis
    {
        public MissingMsis()
        {
        }

        public MissingMsis(List<MissingMsiDetails> detectedMissingMsis)
        {
            DetectedMissingMsis = detectedMissingMsis;
        }

        public List<MissingMsiDetails> DetectedMissingMsis { get; set; }
    }

    /// <summary>
    /// Describes one product with no reachable package; MsiPathName carries the registry's cached
    /// path, which can be empty or null when the registry had none.
    /// </summary>
    public class MissingMsiDetails
    {
        public MissingMsiDetails()
        {
        }

        public MissingMsiDetails(string productName, string productVersion, string msiPathName)
        {
            ProductName = productName;
            ProductVersion = productVersion;
            MsiPathName = msiPathName;
        }

        public string ProductName { get; set; }
        public string ProductVersion { get; set; }
        public string MsiPathName { get; set; }
    }

    /// <summary>
    /// Class implementing missing installer cache detection.
    /// </summary>
    public class WinInstallCacheHelperInternals
    {
        /// <summary>
        /// Treat the specified upgrade code.
        /// </summary>
        /// <returns>List of MissingMsiDetails</returns>
        /// <param name="upgradeCode">UpgradeCode to treat.</param>
        /// <param name="information">Information (logging) gathered while treating upgrade code.</param>
        public static List<MissingMsiDetails> TreatUpgradeCode(string upgradeCode, out string information)
        {
            // Stays null until the first missing product is found, so the method returns null when
            // the API returns null, when there are no related products, or when every product
            // still has a source; it never returns an empty list.
            List<MissingMsiDetails> detectedMissingMsis = null;

            information = string.Empty;
            var relatedProducts = ProductInstallation.GetRelatedProducts(upgradeCode); // Gets a list of products using the upgrade code
            if (relatedProducts == null)
            {
                return null;
            }

            foreach (var product in relatedProducts)
            {
                // Each product's report is appended, so the caller receives the reports of all.
                var detected = ProcessProductInstallation(product, out var productInformation);
                information += productInformation;
                if (detected == null)
                {
                    // A null from ProcessProductInstallation means this product still has a
                    // source, so it is not counted as missing.
                    continue;
                }
                if (detectedMissingMsis == null)
                {
                    detectedMissingMsis = new List<MissingMsiDetails>();
                }
                detectedMissingMsis.Add(detected);
            }
            return detectedMissingMsis;
        }

        private static MissingMsiDetails ProcessProductInstallation(ProductInstallation product, out string information)
        {
            StringBuilder informationStringBuilder = new StringBuilder();
            string cachedMsiPath;
            // The UserData products key is named by the compressed code, not by the braced GUID,
            // so the code must be compressed before the lookup.
            cachedMsiPath = FindCachedMsiPath(CompressProductCode(product.ProductCode), out var userDataInstallSource); // Find the cached path from the userdata GUID portion of the registry

            var cachedMsiAvailable = IsCachedMsiAvailable(cachedMsiPath);
            var userdataInstallSourceAvailable = IsInstallSourceAvailable(userDataInstallSource);

            var uninstallRegKeyInstallSourceAvailable = IsInstallSourceAvailable(product.InstallSource);

            informationStringBuilder.AppendLine(" -- ProductCode is: " + product.ProductCode);
            informationStringBuilder.AppendLine(" -- ProductName is: " + product.ProductName);
            informationStringBuilder.AppendLine(string.Format(" -- ProductVersion is: {0}", product.ProductVersion));
            informationStringBuilder.AppendLine(" -- Path to cached msi is: " + cachedMsiPath);
            informationStringBuilder.AppendLine(" -- InstallSource stored in userdata registry is: " + userDataInstallSource);
            informationStringBuilder.AppendLine(" -- InstallSource stored in uninstall reg key is: " + product.InstallSource);
            if (string.IsNullOrEmpty(cachedMsiPath) || cachedMsiAvailable == false)
            {
                informationStringBuilder.AppendLine(" -- Cached msi is NOT AVAILABLE");
            }
            if (string.IsNullOrEmpty(userDataInstallSource) || userdataInstallSourceAvailable == false)
            {
                informationStringBuilder.AppendLine(" -- Installsource stored in userdata registry is NOT AVAILABLE");
            }
            if (string.IsNullOrEmpty(product.InstallSource) || uninstallRegKeyInstallSourceAvailable == false)
            {
                informationStringBuilder.AppendLine(" -- Installsource stored in uninstall reg key is NOT AVAILABLE");
            }
            information = informationStringBuilder.ToString();
            // if any of the msi install sources are still available, we don't want to count this product as missing.
            if (cachedMsiAvailable || userdataInstallSourceAvailable || uninstallRegKeyInstallSourceAvailable)
            {
                return null;
            }
            return new MissingMsiDetails(product.ProductName, product.ProductVersion.ToString(), cachedMsiPath);
        }

        /// <summary>
        /// Returns true only for an existing directory that holds at least one file with an .msi
        /// extension directly inside it; subfolders are not searched.
        /// </summary>
        private static bool IsInstallSourceAvailable(string installSource)
        {
            if (string.IsNullOrEmpty(installSource))
            {
                return false;
            }

            var installSourceDirInfo = new DirectoryInfo(installSource);
            if (!installSourceDirInfo.Exists)
            {
                return false;
            }

            // GetFiles throws when the folder cannot be listed, and nothing here catches it, so
            // the exception reaches the caller of TreatUpgradeCode.
            var installSourceFilesInfo = installSourceDirInfo.GetFiles();
            // The extension match ignores case, as Windows file names do.
            var foundMsis = (from x in installSourceFilesInfo where string.Equals(x.Extension, ".msi", StringComparison.OrdinalIgnoreCase) select x.Name).ToList();

            return (foundMsis.Count > 0);
        }

        private static bool IsCachedMsiAvailable(string cachedMsiPath)
        {
            // File.Exists returns false rather than throwing for a null or empty path, so a failed
            // registry lookup simply reads as unavailable.
            return File.Exists(cachedMsiPath);
        }

        /// <summary>
        /// Finds the path to the cached msi.
        /// </summary>
        /// <returns>The cached msi path. Empty string if not found.</returns>
        /// <param name="compressedProductCode">Compressed product code.</param>
        /// <param name="userDataInstallSource">Install source found in userdata registry key</param>
        private static string FindCachedMsiPath(object compressedProductCode, out string userDataInstallSource)
        {
            var result = string.Empty;
            userDataInstallSource = string.Empty;
            // The explicit 64-bit view reads the real 64-bit hive even from a 32-bit process,
            // where the default view would be redirected.
            using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                var installerPath =
                    string.Format(
                        @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\{0}\InstallProperties",
                        compressedProductCode);
                // Opened read-only; when the product has no key under this SID, both outputs stay
                // as empty strings.
                using var userDataProductSubKey = localMachine.OpenSubKey(installerPath, false);
                if (userDataProductSubKey == null)
                {
                    return result;
                }

                // GetValue returns null for an absent value, so result and userDataInstallSource
                // can be null rather than empty; a non-string value would make the cast throw.
                result = (string)userDataProductSubKey.GetValue("LocalPackage");
                userDataInstallSource = (string)userDataProductSubKey.GetValue("InstallSource");

                return result;
            }
        }

        /// <summary>
        /// Prepends each character in turn, so "AB12" becomes "21BA"; an empty input returns an
        /// empty string.
        /// </summary>
        private static string ReverseString(string stringToReverse)
        {
            var stringToReverseLength = stringToReverse.Length;
            var reversedString = string.Empty;

            for (var i = 0; i < stringToReverseLength; i++)
                reversedString = stringToReverse.Substring(i, 1) + reversedString;

            return reversedString;
        }

        /// <summary>
        /// Expects a braced 38-character GUID and takes the hex groups at fixed offsets, skipping
        /// the hyphens at 8, 13, 18 and 23; a shorter input makes Substring throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static string CompressProductCode(string productCode)
        {
            // Strips the braces, leaving the 36-character hyphenated form.
            var guidOnlyString = productCode.Substring(1, productCode.Length - 2);
            var part1 = guidOnlyString.Substring(0, 8);
            var part2 = guidOnlyString.Substring(9, 4);
            var part3 = guidOnlyString.Substring(14, 4);
            // The last two groups are split into two-character pairs, so each byte has its two hex
            // digits swapped, while the first three groups are reversed whole.
            var part4 = guidOnlyString.Substring(19, 2);
            var part5 = guidOnlyString.Substring(21, 2);
            var part6 = guidOnlyString.Substring(24, 2);
            var part7 = guidOnlyString.Substring(26, 2);
            var part8 = guidOnlyString.Substring(28, 2);
            var part9 = guidOnlyString.Substring(30, 2);
            var part10 = guidOnlyString.Substring(32, 2);
            var part11 = guidOnlyString.Substring(34, 2);

            // Worked example: "{12345678-ABCD-EF01-2345-6789ABCDEF01}" becomes "87654321" + "DCBA"
            // + "10FE" + "32" + "54" + "76" + "98" + "BA" + "DC" + "FE" + "10".
            var reversedPart1 = ReverseString(part1);
            var reversedPart2 = ReverseString(part2);
            var reversedPart3 = ReverseString(part3);
            var reversedPart4 = ReverseString(part4);
            var reversedPart5 = ReverseString(part5);
            var reversedPart6 = ReverseString(part6);
            var reversedPart7 = ReverseString(part7);
            var reversedPart8 = ReverseString(part8);
            var reversedPart9 = ReverseString(part9);
            var reversedPart10 = ReverseString(part10);
            var reversedPart11 = ReverseString(part11);

            // The result is 32 hex characters with no braces or hyphens, the form
            // FindCachedMsiPath puts into the UserData key path.
            return (reversedPart1 + reversedPart2 + reversedPart3 + reversedPart4 + reversedPart5 + reversedPart6 +
                reversedPart7 + reversedPart8 + reversedPart9 + reversedPart10 + reversedPart11);
        }
    }
}
