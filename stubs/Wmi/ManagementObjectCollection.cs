// Stands in for WMI's System.Management.ManagementObjectCollection: the instances a query returned.
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>
    /// The instances of a class.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> m_objects = new List<ManagementObject>();

        internal void Add(ManagementObject instance)
        {
            m_objects.Add(instance);
        }

        /// <summary>
        /// Enumerates the instances.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return m_objects.GetEnumerator();
        }
    }
}
