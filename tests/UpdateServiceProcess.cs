using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Tests
{
    /// <summary>
    /// The update-service stand-in (stubs/UpdateService) as a process on https://localhost:4595/
    /// for this HOME, serving a notifications file and recording into a record file; killed on
    /// Dispose.
    /// </summary>
    internal sealed class UpdateServiceProcess : IDisposable
    {
        private readonly Process m_process;

        public string RecordFile { get; }

        public UpdateServiceProcess(string notificationsJson)
        {
            string folder = Fresh.Folder();
            string notifications = Path.Combine(folder, "notifications.json");
            File.WriteAllText(notifications, notificationsJson);
            RecordFile = Path.Combine(folder, "record.txt");

            // tests/bin/<Configuration>/net48 -> stubs/UpdateService/bin/<Configuration>/net48
            string output = Path.GetDirectoryName(typeof(UpdateServiceProcess).Assembly.Location);
            string configuration = Path.GetFileName(Path.GetDirectoryName(output));
            string exe = Path.GetFullPath(Path.Combine(output, "..", "..", "..", "..", "stubs", "UpdateService", "bin", configuration, "net48", "UpdateService.exe"));
            m_process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" \"{notifications}\" \"{RecordFile}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            Task<string> firstLine = m_process.StandardOutput.ReadLineAsync();
            if (!firstLine.Wait(TimeSpan.FromSeconds(60)) || firstLine.Result == null || !firstLine.Result.StartsWith("listening"))
            {
                if (!m_process.HasExited)
                {
                    m_process.Kill();
                }
                throw new InvalidOperationException($"The update-service stand-in did not start: {m_process.StandardError.ReadToEnd()}");
            }
        }

        public void Dispose()
        {
            if (!m_process.HasExited)
            {
                m_process.Kill();
                m_process.WaitForExit(10000);
            }
            m_process.Dispose();
        }
    }
}
