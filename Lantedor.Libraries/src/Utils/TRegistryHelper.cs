using Microsoft.Win32;

namespace Lantedor.Utils.RegistryUtils
{
    /// <summary>
    /// Registry tree operations.
    /// </summary>
    public static class TRegistryHelper
    {
        /// <summary>
        /// Handles <see cref="CopyingValue"/>.
        /// </summary>
        /// <param name="e">The value about to be copied; set <see cref="RegistryCopyEventArgs.Cancel"/> to skip it.</param>
        public delegate void RegistryCopyEventHandler(RegistryCopyEventArgs e);

        /// <summary>
        /// Raised by <see cref="CopyKey"/> before each value is written to the target key.
        /// </summary>
        public static event RegistryCopyEventHandler CopyingValue;

        /// <summary>
        /// Copies a key with all its values and subkeys to another key of the same root, creating
        /// the target keys as needed and overwriting values of the same name.
        /// </summary>
        /// <param name="root">The root both paths are relative to (e.g. HKEY_LOCAL_MACHINE).</param>
        /// <param name="sourcePath">The key to copy.</param>
        /// <param name="targetPath">The key to copy it to.</param>
        /// <exception cref="System.ArgumentException">The source key does not exist.</exception>
        public static void CopyKey(RegistryKey root, string sourcePath, string targetPath)
        {
            using (RegistryKey source = root.OpenSubKey(sourcePath, false))
            {
                if (source == null)
                {
                    throw new System.ArgumentException("Registry key not found: " + root.Name + "\\" + sourcePath, nameof(sourcePath));
                }
                using (RegistryKey target = root.CreateSubKey(targetPath))
                {
                    CopyTree(source, target);
                }
            }
        }

        /// <summary>
        /// Copies the values, then the subkeys, of one open key into another.
        /// </summary>
        private static void CopyTree(RegistryKey source, RegistryKey target)
        {
            foreach (string valueName in source.GetValueNames())
            {
                var args = new RegistryCopyEventArgs(target, valueName);
                CopyingValue?.Invoke(args);
                if (args.Cancel)
                {
                    continue;
                }
                object value = source.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                target.SetValue(valueName, value, source.GetValueKind(valueName));
            }

            foreach (string subKeyName in source.GetSubKeyNames())
            {
                using (RegistryKey sourceSubKey = source.OpenSubKey(subKeyName, false))
                using (RegistryKey targetSubKey = target.CreateSubKey(subKeyName))
                {
                    CopyTree(sourceSubKey, targetSubKey);
                }
            }
        }
    }
}
