/*
 * Detects whether Windows is a server edition by calling the shell IsOS function, which is
 * imported by its export ordinal rather than by name.
 */
namespace SetupHelper
{
    using System.Runtime.InteropServices;

    internal static class OsHelper
    {
        // https://docs.microsoft.com/en-us/windows/desktop/api/shlwapi/ne-shlwapi-product_type
        private const int OS_ANYSERVER = 29;

        // https://docs.microsoft.com/en-us/windows/desktop/api/shlwapi/nf-shlwapi-isos
        [DllImport("shlwapi.dll", SetLastError = true, EntryPoint = "#437")]
        private static extern bool IsOS(int os);

        internal static bool IsWindowsServer()
        {
            return IsOS(OS_ANYSERVER);
        }
    }
}
