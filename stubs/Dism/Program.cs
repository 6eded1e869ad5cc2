// Stands in for dism.exe, for "dism.exe /online /enable-feature /featurename:X [/featurename:Y …]":
// each named feature is marked enabled (InstallState 1) among the Win32_OptionalFeature instances
// of the WMI stand-in (HKLM\SOFTWARE\WMI\Win32_OptionalFeature\<n>, values Name and InstallState),
// a new instance when there is none of that name. Options are case-insensitive as dism's are.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Dism
{
    /// <summary>
    /// The dism.exe stand-in.
    /// </summary>
    public static class Program
    {
        private const string OptionalFeatures = @"SOFTWARE\WMI\Win32_OptionalFeature";
        private const uint Enabled = 1;
        private const int ErrorInvalidParameter = 87;

        public static int Main(string[] args)
        {
            var features = new List<string>();
            bool online = false;
            bool enable = false;
            foreach (string arg in args)
            {
                if (arg.Equals("/online", StringComparison.OrdinalIgnoreCase))
                {
                    online = true;
                }
                else if (arg.Equals("/enable-feature", StringComparison.OrdinalIgnoreCase))
                {
                    enable = true;
                }
                else if (arg.StartsWith("/featurename:", StringComparison.OrdinalIgnoreCase))
                {
                    features.Add(arg.Substring("/featurename:".Length));
                }
            }
            if (!online || !enable || features.Count == 0)
            {
                Console.Error.WriteLine("Error: 87");
                Console.Error.WriteLine("The enable-feature option needs /online and at least one /featurename.");
                return ErrorInvalidParameter;
            }

            using (RegistryKey store = Registry.LocalMachine.CreateSubKey(OptionalFeatures))
            {
                foreach (string feature in features.Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    Console.WriteLine("Enabling feature " + feature);
                    using (RegistryKey instance = FindOrAdd(store, feature))
                    {
                        instance.SetValue("InstallState", unchecked((int)Enabled), RegistryValueKind.DWord);
                    }
                }
            }
            Console.WriteLine("The operation completed successfully.");
            return 0;
        }

        /// <summary>
        /// The instance key of the feature, or a new one under the next free number.
        /// </summary>
        private static RegistryKey FindOrAdd(RegistryKey store, string feature)
        {
            string[] names = store.GetSubKeyNames();
            foreach (string name in names)
            {
                RegistryKey instance = store.OpenSubKey(name, true);
                if (string.Equals(instance.GetValue("Name") as string, feature, StringComparison.OrdinalIgnoreCase))
                {
                    return instance;
                }
                instance.Close();
            }
            int next = 0;
            while (names.Contains(next.ToString()))
            {
                next++;
            }
            RegistryKey added = store.CreateSubKey(next.ToString());
            added.SetValue("Name", feature);
            return added;
        }
    }
}
