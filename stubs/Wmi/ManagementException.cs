// Stands in for WMI's System.Management.ManagementException: the error a WMI call reports.
namespace System.Management
{
    /// <summary>
    /// A WMI error, such as an invalid class or an unknown property.
    /// </summary>
    public class ManagementException : SystemException
    {
        public ManagementException(string message)
            : base(message)
        {
        }
    }
}
