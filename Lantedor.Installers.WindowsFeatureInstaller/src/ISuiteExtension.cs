/*
 * Declares the COM dual interface used to reach the installer host. Through it the code reads
 * attributes and named properties, writes properties, writes log lines, formats a property value
 * and resolves string IDs to text.
 */
using System.Runtime.InteropServices;

namespace Lantedor.Installers.WindowsFeatureInstaller
{
    [ComImport]
    [Guid("BAFAEAED-08C6-4679-B94E-487A4D89DE63")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface ISuiteExtension
    {
        [DispId(1)]
        string get_Attribute(string bstrName);

        [DispId(2)]
        void LogInfo(string bstr);

        [DispId(3)]
        string get_Property(string bstrName);

        [DispId(3)]
        void set_Property(string bstrName, string bstrValue);

        [DispId(4)]
        string FormatProperty(string bstrValue);

        [DispId(5)]
        string ResolveString(string bstrStringId);
    }
}
