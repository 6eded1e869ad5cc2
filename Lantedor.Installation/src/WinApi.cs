using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Lantedor.Installation
{
    #region WinApi
    /// <summary>
    /// Windows API declare for Shell32.
    /// </summary>
    internal static class WinApi
    {
        #region Internal variables

        /// <summary>
        /// Shell.lib wrapper.
        /// </summary>
        internal static class Shell32
        {
            #region Internal methods

            /// <summary>
            /// Retrieves the path of a folder as a string.
            /// </summary>
            /// <param name="hwndOwner">Reserved. If this parameter is not available, specify HWND_DESKTOP, available in Platform SDK and Windows User Experience.</param>
            /// <param name="nFolder">A CSIDL value that identifies the folder whose path is to be retrieved.</param>
            /// <param name="hToken">An access token that can be used to represent a particular user. This parameter is typically used to verify access to a folder, such as My Documents. </param>
            /// <param name="dwFlags">Flags to specify which path is to be returned. (Shell.h).</param>
            /// <param name="lpszPath">A null-terminated string that receives the path. (Shell.h for constants)</param>
            [DllImport("shfolder.dll", CharSet = CharSet.Auto)]
            internal static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, int dwFlags, StringBuilder lpszPath);

            #endregion
        }

        #endregion
    }
    #endregion 
}
