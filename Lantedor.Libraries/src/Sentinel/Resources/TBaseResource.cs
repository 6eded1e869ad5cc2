using System.Globalization;
using Microsoft.Win32;

namespace Lantedor.Sentinel.Resources
{
    /// <summary>
    /// The product's user-interface culture.
    /// </summary>
    public static class TBaseResource
    {
        /// <summary>The product key holding the <c>Language</c> value, in HKCU and HKLM.</summary>
        internal const string ProductKeyPath = @"Software\Lantedor\Synergis 3.0";

        /// <summary>The value holding the culture name.</summary>
        internal const string LanguageValueName = "Language";

        /// <summary>
        /// Makes a culture the product's user-interface culture: stored as the <c>Language</c>
        /// value of the current user and of the machine.
        /// </summary>
        /// <param name="culture">The culture.</param>
        public static void SaveCulture(CultureInfo culture)
        {
            foreach (RegistryKey hive in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                using (RegistryKey key = hive.CreateSubKey(ProductKeyPath))
                {
                    key.SetValue(LanguageValueName, culture.Name, RegistryValueKind.String);
                }
            }
        }

        /// <summary>
        /// Gets the saved culture: the user's, else the machine's, else the current UI culture.
        /// </summary>
        internal static CultureInfo GetCulture()
        {
            foreach (RegistryKey hive in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                using (RegistryKey key = hive.OpenSubKey(ProductKeyPath))
                {
                    if (key?.GetValue(LanguageValueName) is string name && name.Length > 0)
                    {
                        return CultureInfo.GetCultureInfo(name);
                    }
                }
            }
            return CultureInfo.CurrentUICulture;
        }
    }
}
