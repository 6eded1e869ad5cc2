using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Lantedor.Diagnostics.Dump
{
    /// <summary>
    /// Writes memory dumps of the current process (Windows <c>MiniDumpWriteDump</c>).
    /// </summary>
    public class MemoryDumpManager
    {
        /// <summary>MINIDUMP_TYPE: all accessible memory, handles and thread information.</summary>
        private const uint DumpType = 0x00000002 | 0x00000004 | 0x00001000;

        private readonly string m_dumpFolder;

        private MemoryDumpManager(string dumpFolder)
        {
            m_dumpFolder = dumpFolder;
        }

        /// <summary>
        /// Gets the manager that writes dumps to the temporary folder.
        /// </summary>
        public static MemoryDumpManager DefaultManager { get; } = new MemoryDumpManager(Path.GetTempPath());

        /// <summary>
        /// Writes a full memory dump of the current process to
        /// <c>&lt;folder&gt;/&lt;process&gt;_&lt;pid&gt;_&lt;yyyyMMdd_HHmmss&gt;.dmp</c>.
        /// A failure is traced, never thrown, since callers take dumps on their way to report
        /// another error.
        /// </summary>
        /// <returns>The dump file path, or null when no dump could be written.</returns>
        public string CreateDump()
        {
            using (Process process = Process.GetCurrentProcess())
            {
                string path = Path.Combine(m_dumpFolder, string.Format("{0}_{1}_{2:yyyyMMdd_HHmmss}.dmp", process.ProcessName, process.Id, DateTime.Now));
                try
                {
                    using (var stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                    {
                        if (!MiniDumpWriteDump(process.Handle, (uint)process.Id, stream.SafeFileHandle, DumpType, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero))
                        {
                            throw new Win32Exception(Marshal.GetLastWin32Error());
                        }
                    }
                    Trace.TraceInformation("Memory dump written to {0}", path);
                    return path;
                }
                catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException || e is Win32Exception || e is IOException || e is UnauthorizedAccessException)
                {
                    Trace.TraceError("Memory dump to {0} failed: {1}", path, e.Message);
                    try
                    {
                        File.Delete(path);
                    }
                    catch (IOException)
                    {
                    }
                    return null;
                }
            }
        }

        [DllImport("dbghelp.dll", SetLastError = true)]
        private static extern bool MiniDumpWriteDump(IntPtr hProcess, uint processId, SafeFileHandle hFile, uint dumpType, IntPtr exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);
    }
}
