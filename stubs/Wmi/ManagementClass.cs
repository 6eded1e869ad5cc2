// Stands in for WMI's System.Management.ManagementClass (Mono's throws NotImplementedException).
// The instances of a class are kept in the registry: one key per instance under
// HKLM\SOFTWARE\WMI\<ClassName>\<n>, one value per property (a DWORD is read as UInt32).
using Microsoft.Win32;

namespace System.Management
{
    /// <summary>
    /// A WMI class, named by its path (the class name in the default namespace).
    /// </summary>
    public class ManagementClass
    {
        /// <summary>Where the instances of every class are kept.</summary>
        internal const string StoreKey = @"SOFTWARE\WMI";

        private readonly string m_className;

        /// <summary>
        /// Binds to the class named by <paramref name="path"/>.
        /// </summary>
        public ManagementClass(string path)
        {
            m_className = path;
        }

        /// <summary>
        /// Reads every instance of the class; throws "Invalid class" when the class is not there.
        /// </summary>
        public ManagementObjectCollection GetInstances()
        {
            using (RegistryKey classKey = Registry.LocalMachine.OpenSubKey(StoreKey + @"\" + m_className))
            {
                if (classKey == null)
                {
                    throw new ManagementException("Invalid class ");
                }
                var instances = new ManagementObjectCollection();
                foreach (string name in classKey.GetSubKeyNames())
                {
                    using (RegistryKey instanceKey = classKey.OpenSubKey(name))
                    {
                        var instance = new ManagementObject();
                        foreach (string property in instanceKey.GetValueNames())
                        {
                            object value = instanceKey.GetValue(property);
                            instance[property] = value is int dword ? unchecked((uint)dword) : value;
                        }
                        instances.Add(instance);
                    }
                }
                return instances;
            }
        }
    }
}
