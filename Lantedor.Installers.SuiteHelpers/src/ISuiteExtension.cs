/*
 * Declares a COM dual interface, imported by its GUID, whose methods take and return BSTR strings;
 * the helpers in NetCoreHelpers use it to read and write named properties and to write log lines.
 */
using System.Runtime.InteropServices;

namespace Lantedor.Installers.SuiteHelpers
{
    [ComImport]
    [Guid("BAFAEAED-08C6-4679-B94E-487A4D89DE63")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface ISuiteExtension
    {
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(1)]
        string get_Attribute([MarshalAs(UnmanagedType.BStr)] [In] string bstrName);

        [DispId(2)]
        void LogInfo([MarshalAs(UnmanagedType.BStr)] [In] string bstr); 

        [DispId(3)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_Property([MarshalAs(UnmanagedType.BStr)] [In] string bstrName);

        /// <summary>
        /// Shares dispatch id 3 with get_Property, so through IDispatch the two calls act as the
        /// get and put halves of one property.
        /// </summary>
        [DispId(3)]
        void set_Property([MarshalAs(UnmanagedType.BStr)] [In] string bstrName, 
            [MarshalAs(UnmanagedType.BStr)] [In] string bstrValue);

        [DispId(4)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string FormatProperty([MarshalAs(UnmanagedType.BStr)] [In] string bstrValue);

        [DispId(5)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string ResolveString([MarshalAs(UnmanagedType.BStr)] [In] string bstrStringId);
    }
}
