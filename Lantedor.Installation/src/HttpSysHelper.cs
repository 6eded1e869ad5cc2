/*
 * Grants an HTTP.sys URL reservation for a prefix through the native HTTP Server API configuration
 * calls. AddUrlAcls initializes the API in config mode and copies the prefix and a fixed SDDL into
 * unmanaged UTF-16 buffers. It then queries for an existing reservation, may delete a differing
 * one, and sets the new one. A finally block releases the buffers and the query memory and
 * terminates the API on every exit path, early returns included. The enums and structures mirror
 * native types, and the P/Invoke declarations pass their field order and numeric values unchanged.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;

namespace Lantedor.Installation
{
    internal class HttpSysHelper
    {
        /// <summary>
        /// The reservation is written with this SDDL. It is also compared as an exact string with
        /// the SDDL read back, to find a reservation that already matches.
        /// </summary>
        private const string UrlAclSidEveryone = "D:(A;;GX;;;WD)";

        /// <summary>
        /// Returns AlreadyThere without changes when an ACL exists and replaceIfExists is false, or
        /// when the existing SDDL already matches. Otherwise it deletes an existing ACL and sets
        /// this one, and any other query error gives Failure.
        /// </summary>
        public static ConfigStatus AddUrlAcls(string prefix, bool replaceIfExists = false)
        {
            // Default instances hold a zero pointer, so the finally block can dispose them and
            // free queryInfoPtr even when an early step failed. Freeing a zero pointer does
            // nothing.
            var sddl = default(UnmanagedUniBytes);
            var prefixData = default(UnmanagedUniBytes);
            IntPtr queryInfoPtr = IntPtr.Zero;

            try
            {
                HttpInitialize(new HTTPAPI_VERSION(1, 0), 2, IntPtr.Zero); // 2: HTTP_INITIALIZE_CONFIG
                sddl = new UnmanagedUniBytes(UrlAclSidEveryone);
                prefixData = new UnmanagedUniBytes(prefix);
                // The query holds a pointer into prefixData, so prefixData must stay alive until
                // the last native call. Disposal happens only in finally, which keeps it alive
                // that long.
                var query = new HTTP_SERVICE_CONFIG_URLACL_QUERY
                {
                    Key = prefixData.Data,
                    Type = HttpServiceConfigQueryType.Exact
                };
                int retValueQuery, requiredBufferSize;
                // This first query passes no output buffer. An existing reservation returns 122
                // and sets requiredBufferSize, a missing one returns 2, and any other code makes
                // the method return Failure.
                retValueQuery = HttpQueryServiceConfiguration(IntPtr.Zero, HttpServiceConfigId.UrlAclInfo, ref query, Marshal.SizeOf(query), IntPtr.Zero, 0, out requiredBufferSize, IntPtr.Zero);
                switch (retValueQuery)
                {
                    case 2: // 2: ERROR_FILE_NOT_FOUND
                        break;
                    case 122: // 122: ERROR_INSUFFICIENT_BUFFER
                        if (!replaceIfExists) return ConfigStatus.AlreadyThere;
                        // lets Query and compare the SDDL
                        queryInfoPtr = Marshal.AllocHGlobal(requiredBufferSize);
                        int bytesReturned;
                        retValueQuery = HttpQueryServiceConfiguration(IntPtr.Zero, HttpServiceConfigId.UrlAclInfo, ref query, Marshal.SizeOf(query), queryInfoPtr, requiredBufferSize, out bytesReturned, IntPtr.Zero);
                        if (retValueQuery == 0)
                        {
                            // The returned buffer is read as a set structure, and its Param field
                            // is read as the stored UTF-16 SDDL string.
                            HTTP_SERVICE_CONFIG_URLACL_SET queryInfo = (HTTP_SERVICE_CONFIG_URLACL_SET)Marshal.PtrToStructure(queryInfoPtr, typeof(HTTP_SERVICE_CONFIG_URLACL_SET));
                            string sddlFromQuery = Marshal.PtrToStringUni(queryInfo.Param);
                            if (UrlAclSidEveryone == sddlFromQuery) return ConfigStatus.AlreadyThere;
                            // Another SDDL: the entry goes first, as the set call fails on an
                            // existing one.
                            HttpDeleteServiceConfiguration(IntPtr.Zero, HttpServiceConfigId.UrlAclInfo, ref queryInfo, Marshal.SizeOf(queryInfo), IntPtr.Zero);
                        }
                        break;
                    default:
                        return ConfigStatus.Failure;
                }

                // Both pointers refer to the unmanaged copies made above. They are still valid
                // here because disposal happens only in finally.
                var httpAclSet = new HTTP_SERVICE_CONFIG_URLACL_SET
                {
                    Key = prefixData.Data,
                    Param = sddl.Data
                };
                // A set call that fails (e.g. the entry could not be deleted) is reported as
                // Failure.
                int retValueSet = HttpSetServiceConfiguration(IntPtr.Zero, HttpServiceConfigId.UrlAclInfo, ref httpAclSet, Marshal.SizeOf(httpAclSet), IntPtr.Zero);
                if (retValueSet == 0) return ConfigStatus.Added;
                return ConfigStatus.Failure;
            }
            finally
            {
                sddl.Dispose();
                prefixData.Dispose();
                Marshal.FreeHGlobal(queryInfoPtr);
                // Termination passes the same flag as the initialize call, so the config-mode
                // initialization is paired with its release.
                HttpTerminate(2, IntPtr.Zero); // 2: HTTP_INITIALIZE_CONFIG
            }
        }

        #region enums

        /// <summary>
        /// AlreadyThere means nothing was changed, Added follows a successful set, and Failure
        /// covers an unexpected query code or a failed set.
        /// </summary>
        public enum ConfigStatus
        {
            AlreadyThere,
            Failure,
            Added,
        }

        /// <summary>
        /// The implicit values 0 to 3 go to the native calls as the config id, so reordering
        /// members would change which configuration is addressed.
        /// </summary>
        public enum HttpServiceConfigId
        {
            IPListenList = 0,
            SSLCertInfo,
            UrlAclInfo,
            Max
        }

        /// <summary>
        /// The numeric value goes to the native query as is. Exact, which is 0, asks for the single
        /// entry that matches the key.
        /// </summary>
        public enum HttpServiceConfigQueryType
        {
            Exact,
            Next,
            Max
        }
        #endregion

        #region HttpSys Native methods

        [DllImport("httpapi.dll", SetLastError = true)]
        private static extern int HttpSetServiceConfiguration(IntPtr ServiceIntPtr, HttpServiceConfigId ConfigId, ref HTTP_SERVICE_CONFIG_URLACL_SET pConfigInformation, int ConfigInformationLength, IntPtr pOverlapped);

        [DllImport("httpapi.dll", SetLastError = true)]
        private static extern int HttpDeleteServiceConfiguration(IntPtr ServiceIntPtr, HttpServiceConfigId ConfigId, ref HTTP_SERVICE_CONFIG_URLACL_SET pConfigInformation, int ConfigInformationLength, IntPtr pOverlapped);

        [DllImport("httpapi.dll", SetLastError = true)]
        private static extern int HttpQueryServiceConfiguration(IntPtr ServiceIntPtr, HttpServiceConfigId ConfigId, ref HTTP_SERVICE_CONFIG_URLACL_QUERY query, int queryLen, IntPtr outputBuffer, int outputBufferSize, out int expectedBufferSize, IntPtr pOverlapped);

        [DllImport("httpapi.dll", SetLastError = true)]
        private static extern uint HttpInitialize(HTTPAPI_VERSION Version, uint Flags, IntPtr pReserved);

        [DllImport("httpapi.dll", SetLastError = true)]
        private static extern uint HttpTerminate(uint Flags, IntPtr pReserved);

        /// <summary>
        /// Pack of 2 keeps the two 16-bit fields adjacent, which gives the 4-byte value passed to
        /// HttpInitialize.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct HTTPAPI_VERSION
        {
            public ushort HttpApiMajorVersion;
            public ushort HttpApiMinorVersion;

            public HTTPAPI_VERSION(ushort majorVersion, ushort minorVersion)
            {
                this.HttpApiMajorVersion = majorVersion;
                this.HttpApiMinorVersion = minorVersion;
            }
        }
        #endregion

        #region Native structures
        /// <summary>
        /// Key comes before Param. The same layout is read from the query buffer and passed to the
        /// set and delete calls.
        /// </summary>
        private struct HTTP_SERVICE_CONFIG_URLACL_SET
        {
            public IntPtr Key;
            public IntPtr Param;
        }

        /// <summary>
        /// The field order Type, Key, Token follows the native query layout. Token stays 0 because
        /// only Exact queries are made.
        /// </summary>
        private struct HTTP_SERVICE_CONFIG_URLACL_QUERY
        {
            public HttpServiceConfigQueryType Type;
            public IntPtr Key;
            public int Token;
        }

        /// <summary>
        /// Creation and disposal wrapper to wrap get some UnmanagedStringPtr, the unafe pointer will be automatically freed
        /// </summary>
        public struct UnmanagedUniBytes : IDisposable
        {
            /// <summary>
            /// Gives the null-terminated UTF-16 copy of the string, or zero for a default instance.
            /// </summary>
            public IntPtr Data { get { return m_unsafeBytes; } }

            public UnmanagedUniBytes(string str)
            {
                m_unsafeBytes = Marshal.StringToHGlobalUni(str);
            }

            /// <summary>
            /// Frees the unmanaged copy. On a default instance this frees a zero pointer, which
            /// does nothing.
            /// </summary>
            public void Dispose()
            {
                Marshal.FreeHGlobal(m_unsafeBytes);
            }

            private readonly IntPtr m_unsafeBytes;
        }
        #endregion
    }
}
