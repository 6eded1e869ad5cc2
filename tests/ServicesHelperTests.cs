using System;
using System.IO;
using System.Linq;
using Lantedor.Setup;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 008: ServicesHelper on the Service Control Manager stand-in. The tests run in stubs/bin, the
    /// folder that holds installutil.exe and sc.exe, as the sample does.
    /// </summary>
    public class ServicesHelperTests : IDisposable
    {
        private const string ServicesKey = @"SYSTEM\CurrentControlSet\Services\";
        private static readonly string s_tools = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(ServicesHelperTests).Assembly.Location), "../../../../stubs/bin"));
        private readonly string m_previousFolder = Environment.CurrentDirectory;
        private readonly string m_folder = Fresh.Folder();
        private readonly ServicesHelper m_helper = new ServicesHelper();

        public ServicesHelperTests()
        {
            Fresh.Registry();
            Environment.CurrentDirectory = s_tools;
            m_helper.SetLogFilePath(Path.Combine(m_folder, "ServicesHelper.InstallLog"));
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = m_previousFolder;
        }

        private static void AddService(string name, string status)
        {
            using (RegistryKey service = Registry.LocalMachine.CreateSubKey(ServicesKey + name))
            {
                service.SetValue("ServiceName", name);
                service.SetValue("Status", status);
            }
        }

        private static object Value(string name, string value)
        {
            using (RegistryKey service = Registry.LocalMachine.OpenSubKey(ServicesKey + name))
            {
                return service?.GetValue(value);
            }
        }

        /// <summary>The log's messages, without their time stamps.</summary>
        private string[] Log()
        {
            return File.ReadAllLines(Path.Combine(m_folder, "ServicesHelper.InstallLog")).Select(line => line.Substring(line.IndexOf(": ") + 2)).ToArray();
        }

        /// <summary>A copy of an assembly named as the service it installs.</summary>
        private string ServiceAssembly(string name)
        {
            string path = Path.Combine(m_folder, name + ".exe");
            File.Copy(Path.Combine(s_tools, "sc.exe"), path);
            return path;
        }

        [Fact]
        public void SetLogFilePath_AppendsDatedLinesToThatFile()
        {
            m_helper.IsServiceRunning("Missing");
            m_helper.IsServiceRunning("Missing");

            string[] lines = File.ReadAllLines(Path.Combine(m_folder, "ServicesHelper.InstallLog"));
            Assert.Equal(2, lines.Length);
            Assert.StartsWith(DateTime.Now.ToShortDateString() + " ", lines[1]);
            Assert.EndsWith(": The service is not installed", lines[1]);
        }

        [Fact]
        public void IsServiceRunning_OneOnlyForAnInstalledRunningServiceOfThatExactName()
        {
            AddService("Agent", "Running");
            AddService("Starting", "StartPending");

            Assert.Equal(1, m_helper.IsServiceRunning("Agent"));
            Assert.Equal(0, m_helper.IsServiceRunning("Starting"));
            Assert.Equal(0, m_helper.IsServiceRunning("agent"));
            Assert.Equal(new[] { "The service is not installed" }, Log());
        }

        [Fact]
        public void StartService_StartsAStoppedService()
        {
            AddService("Agent", "Stopped");

            m_helper.StartService("Agent", 5);

            Assert.Equal("Running", Value("Agent", "Status"));
            Assert.Equal(new[] { "Starting service called with service name: Agent", "Starting service Agent" }, Log());
        }

        [Fact]
        public void StartService_RunningMissingAndTimedOutAreLoggedNotThrown()
        {
            AddService("Agent", "Running");
            AddService("Hung", "StartPending");

            m_helper.StartService("Agent", 5);
            m_helper.StartService("Missing", 5);
            m_helper.StartService("Hung", 0);

            Assert.Equal(new[]
            {
                "Starting service called with service name: Agent", "The service is already running",
                "Starting service called with service name: Missing", "The service is not installed", "The service is not installed",
                "Starting service called with service name: Hung", "Starting service Hung",
                "An error has occurred while trying to start the service: Time out has expired and the operation has not been completed."
            }, Log());
        }

        [Fact]
        public void StopService_StopsARunningService()
        {
            AddService("Agent", "Running");

            m_helper.StopService("Agent", 5);

            Assert.Equal("Stopped", Value("Agent", "Status"));
            Assert.Equal(new[] { "Stopping service Agent" }, Log());
        }

        [Fact]
        public void StopService_MissingTimedOutAndStoppedAreLoggedNotThrown()
        {
            AddService("Hung", "StopPending");
            AddService("Agent", "Stopped");

            m_helper.StopService("Missing", 5);
            m_helper.StopService("Hung", 0);
            m_helper.StopService("Agent", 5);

            Assert.Equal(new[]
            {
                "Stopping service Missing", "The service is not installed",
                "Stopping service Hung", "System.ServiceProcess.TimeoutException: Time out has expired and the operation has not been completed.",
                "Stopping service Agent", "System.InvalidOperationException: Cannot stop Agent service on computer '.'."
            }, Log());
        }

        [Fact]
        public void DeleteService_StopsTheServiceThenDeletesItWithSc()
        {
            AddService("Agent", "Running");

            m_helper.DeleteService("Agent", 5);
            m_helper.DeleteService("Agent", 5);

            Assert.Null(Registry.LocalMachine.OpenSubKey(ServicesKey + "Agent"));
            Assert.Equal(new[]
            {
                "Deleting service Agent", "Stopping service Agent", "SC Command is located at: sc.exe",
                "Deleting service Agent", "The service is not installed"
            }, Log());
        }

        [Fact]
        public void InstallNETService2_InstallsTheAssemblyAsAStoppedLocalSystemService()
        {
            string path = ServiceAssembly("Lantedor Agent");

            Assert.Equal(1, m_helper.InstallNETService2(s_tools, path));

            Assert.Equal(0, m_helper.IsServiceRunning("Lantedor Agent"));
            Assert.Equal("LocalSystem", Value("Lantedor Agent", "ObjectName"));
            Assert.Equal(path, Value("Lantedor Agent", "ImagePath"));
            Assert.Equal(new[] { "Installing .NET Service: " + s_tools + ", installutil.exe: " + path }, Log());
        }

        [Fact]
        public void InstallNETService2_ANonzeroExitOfInstallutilGivesZero()
        {
            string path = ServiceAssembly("Agent");

            Assert.Equal(0, m_helper.InstallNETService2(s_tools, Path.Combine(m_folder, "Missing.exe")));
            Assert.Equal(1, m_helper.InstallNETService2(s_tools, path));
            Assert.Equal(0, m_helper.InstallNETService2(s_tools, path));

            Assert.Equal(2, Log().Count(line => line == "failed to install service"));
        }

        [Fact]
        public void InstallNETService_PassesTheEscapedServiceUserWithoutItsNulPadding()
        {
            string path = ServiceAssembly("Agent");

            Assert.Equal(1, m_helper.InstallNETService(s_tools, path, "DOMAIN\\sv\"c\\\0\0", "pa\"ss\\"));

            Assert.Equal("DOMAIN\\sv\"c\\", Value("Agent", "ObjectName"));
            Assert.Equal("Installing .NET Service: " + s_tools + ", installutil.exe: " + path + " with username: DOMAIN\\sv\"c\\", Log().Single());
        }

        [Fact]
        public void InstallNETServicePlanManager_PassesTheUserSwitch()
        {
            string path = ServiceAssembly("Plan Manager");

            Assert.Equal(1, m_helper.InstallNETServicePlanManager(s_tools, path, "DOMAIN\\planner", "secret"));

            Assert.Equal("DOMAIN\\planner", Value("Plan Manager", "ObjectName"));
            Assert.DoesNotContain(Log(), line => line.Contains("secret"));
        }

        [Fact]
        public void HasSQLServerServiceRunning_NamesTheRunningDefaultOrNamedInstance()
        {
            AddService("MSSQLSERVER", "Stopped");
            AddService("SQLSERVERAGENT", "Running");
            string instance = "kept";
            Assert.Equal(0, m_helper.HasSQLServerServiceRunning(ref instance));
            Assert.Equal("kept", instance);

            AddService("MSSQL$SQLEXPRESS", "Running");
            Assert.Equal(1, m_helper.HasSQLServerServiceRunning(ref instance));
            Assert.Equal("SQLEXPRESS", instance);

            Fresh.Registry();
            AddService("MSSQLSERVER", "Running");
            Assert.Equal(1, m_helper.HasSQLServerServiceRunning(ref instance));
            Assert.Equal("MSSQLSERVER", instance);
        }
    }
}
