using System;
using Microsoft.Win32;

namespace Lantedor.Utils.RegistryUtils
{
    /// <summary>
    /// A registry value about to be copied by <see cref="TRegistryHelper.CopyKey"/>.
    /// </summary>
    public class RegistryCopyEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes the arguments for one value.
        /// </summary>
        /// <param name="key">The target key the value is written to.</param>
        /// <param name="name">The value name.</param>
        public RegistryCopyEventArgs(RegistryKey key, string name)
        {
            Key = key;
            Name = name;
        }

        /// <summary>Gets the target key the value is written to.</summary>
        public RegistryKey Key { get; }

        /// <summary>Gets the value name.</summary>
        public string Name { get; }

        /// <summary>Gets or sets whether the value is skipped.</summary>
        public bool Cancel { get; set; }
    }
}
