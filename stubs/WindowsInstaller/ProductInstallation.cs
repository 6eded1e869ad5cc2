// Stand-in for ProductInstallation of Windows Installer's Microsoft.Deployment.WindowsInstaller
// (MsiEnumRelatedProducts, MsiGetProductInfo, MsiQueryProductState). It reads the registry where
// Windows Installer keeps its products: the upgrade codes under
// HKLM\SOFTWARE\Classes\Installer\UpgradeCodes\<packed upgrade code> (one value a packed product
// code) and each product's properties under
// HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\<packed product code>\InstallProperties.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Microsoft.Deployment.WindowsInstaller
{
    /// <summary>
    /// A product registered with Windows Installer, named by its product code.
    /// </summary>
    public class ProductInstallation
    {
        private const string UpgradeCodesKey = @"SOFTWARE\Classes\Installer\UpgradeCodes\";
        private const string ProductsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\";

        /// <summary>The lengths of the GUID's groups whose hex digits are reversed in a packed GUID.</summary>
        private static readonly int[] s_packedGroups = { 8, 4, 4, 2, 2, 2, 2, 2, 2, 2, 2 };

        private ProductInstallation(string productCode)
        {
            ProductCode = productCode;
        }

        /// <summary>The product code, a braced upper-case GUID.</summary>
        public string ProductCode { get; }

        /// <summary>True when the product is installed for the machine (its InstallProperties are there).</summary>
        public bool IsInstalled
        {
            get
            {
                using (RegistryKey properties = OpenInstallProperties())
                {
                    return properties != null;
                }
            }
        }

        /// <summary>The installed product's name (DisplayName).</summary>
        public string ProductName => this["DisplayName"];

        /// <summary>The installed product's version (DisplayVersion), null when there is none.</summary>
        public Version ProductVersion
        {
            get
            {
                string version = this["DisplayVersion"];
                return version.Length == 0 ? null : new Version(version);
            }
        }

        /// <summary>The folder the product was installed from.</summary>
        public string InstallSource => this["InstallSource"];

        /// <summary>The folder the product was installed to.</summary>
        public string InstallLocation => this["InstallLocation"];

        /// <summary>
        /// A product property from its InstallProperties; empty when the product or the property is
        /// not there.
        /// </summary>
        private string this[string name]
        {
            get
            {
                using (RegistryKey properties = OpenInstallProperties())
                {
                    return properties?.GetValue(name) as string ?? string.Empty;
                }
            }
        }

        /// <summary>
        /// The products registered with the upgrade code (a braced GUID); none when the upgrade
        /// code is not registered.
        /// </summary>
        public static IEnumerable<ProductInstallation> GetRelatedProducts(string upgradeCode)
        {
            string[] packedProductCodes;
            using (RegistryKey upgradeKey = Registry.LocalMachine.OpenSubKey(UpgradeCodesKey + Pack(upgradeCode)))
            {
                packedProductCodes = upgradeKey?.GetValueNames() ?? new string[0];
            }
            return packedProductCodes.Select(packed => new ProductInstallation(Unpack(packed))).ToList();
        }

        private RegistryKey OpenInstallProperties()
        {
            return Registry.LocalMachine.OpenSubKey(ProductsKey + Pack(ProductCode) + @"\InstallProperties");
        }

        /// <summary>
        /// The packed form of a braced GUID: the hex digits of each of the first three groups
        /// reversed, then those of each following byte swapped, with no separators.
        /// </summary>
        private static string Pack(string guid)
        {
            return Swap(new Guid(guid).ToString("N").ToUpperInvariant());
        }

        /// <summary>The braced GUID of a packed one.</summary>
        private static string Unpack(string packed)
        {
            return new Guid(Swap(packed.ToUpperInvariant())).ToString("B").ToUpperInvariant();
        }

        private static string Swap(string digits)
        {
            var swapped = new System.Text.StringBuilder(digits.Length);
            int start = 0;
            foreach (int length in s_packedGroups)
            {
                swapped.Append(digits.Substring(start, length).Reverse().ToArray());
                start += length;
            }
            return swapped.ToString();
        }
    }
}
