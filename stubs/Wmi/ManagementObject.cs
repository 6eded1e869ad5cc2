// Stands in for WMI's System.Management.ManagementObject: one instance and its property values.
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>
    /// A WMI instance.
    /// </summary>
    public class ManagementObject
    {
        private readonly Dictionary<string, object> m_properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The value of a property; an unknown property throws "Not found" as WMI does.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                if (!m_properties.TryGetValue(propertyName, out object value))
                {
                    throw new ManagementException("Not found ");
                }
                return value;
            }
            internal set
            {
                m_properties[propertyName] = value;
            }
        }
    }
}
