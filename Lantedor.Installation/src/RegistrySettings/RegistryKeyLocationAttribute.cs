using System;

namespace Lantedor.Installation.RegistrySettings
{
    /// <summary>
    /// Places a public field in the registry: value <see cref="ValueName"/> of the key
    /// <see cref="BasePath"/>\<see cref="SubKey"/> in <see cref="Hive"/>. Read and written by
    /// <see cref="RegistryAttributeParser"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RegistryKeyLocationAttribute : Attribute
    {
        public RegistryKeyLocationAttribute(RegistryHives hive, string basePath, string subKey, string valueName)
        {
            Hive = hive;
            BasePath = basePath;
            SubKey = subKey;
            ValueName = valueName;
        }

        /// <summary>
        /// <paramref name="encrypted"/> marks a value the product stored encrypted (the telnet
        /// passwords); the parser carries such a value over as stored.
        /// </summary>
        public RegistryKeyLocationAttribute(RegistryHives hive, string basePath, string subKey, string valueName, bool encrypted)
            : this(hive, basePath, subKey, valueName)
        {
        }

        public RegistryHives Hive { get; }
        public string BasePath { get; }
        public string SubKey { get; }
        public string ValueName { get; }

        /// <summary>The key path under the hive; an empty sub key names the base key itself.</summary>
        internal string KeyPath => string.IsNullOrEmpty(SubKey) ? BasePath : BasePath + "\\" + SubKey;
    }
}
