using System;
using System.IO;
using System.Linq;
using Host;
using Lantedor.Installers.WindowsFeatureInstaller;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 003: Windows features detected through WMI and enabled with dism.exe (the stand-ins), called
    /// with the host's extension object. dism.exe is found as Sysnative/dism.exe in the current folder.
    /// </summary>
    public class WindowsFeatureTests : IDisposable
    {
        private readonly SuiteExtension m_suite = new SuiteExtension();
        private readonly ISuiteExtension m_extension;
        private readonly string m_folder = Environment.CurrentDirectory;

        public WindowsFeatureTests()
        {
            Fresh.Registry();
            m_extension = (ISuiteExtension)m_suite.ComObject;
            Environment.CurrentDirectory = Path.GetDirectoryName(typeof(WindowsFeatureEnabler).Assembly.Location);
            SetWindows("Server", "Windows Server 2019 Standard");
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = m_folder;
        }

        private static void SetWindows(string installationType, string productName)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                key.SetValue("InstallationType", installationType);
                key.SetValue("ProductName", productName);
            }
        }

        private static void AddInstance(string className, int n, string name, int idOrState)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey($@"SOFTWARE\WMI\{className}\{n}"))
            {
                key.SetValue("Name", name);
                key.SetValue(className == "Win32_ServerFeature" ? "ID" : "InstallState", idOrState, RegistryValueKind.DWord);
            }
        }

        private static void AddServerFeature(int id, string name)
        {
            AddInstance("Win32_ServerFeature", id, name, id);
        }

        private static void AddOptionalFeature(int n, string name, int installState)
        {
            AddInstance("Win32_OptionalFeature", n, name, installState);
        }

        [Fact]
        public void SetStatusNotRequired_MarksOnlyTheFeaturesRequiredIsExactlyZero()
        {
            m_suite.Properties["DE_Required"] = "0";
            m_suite.Properties["WMF_Required"] = "1";
            m_suite.Properties["WMP_Required"] = "00";
            m_suite.Strings["ID_WIN_FEAT_NOT_REQUIRED"] = "Not required";

            Assert.Equal(0u, WindowsFeatureEnabler.SetStatusNotRequired(m_extension));

            Assert.Equal(new[] { "DE_STATUS=Not required" }, m_suite.PropertiesSet.Select(p => p.Key + "=" + p.Value));
        }

        [Fact]
        public void MediaFoundation_DetectsTheServerRoleAndInstallsWithDism()
        {
            AddServerFeature(467, "Media Foundation");

            WindowsFeatureEnabler.DetectServerMediaFoundation(m_extension);
            Assert.Equal("1", m_suite.GetProperty("WMF_INSTALLED"));
            Assert.Equal("ID_WIN_FEAT_INSTALLED", m_suite.GetProperty("WMF_STATUS"));

            m_suite.Properties.Clear();
            Assert.Equal(0u, WindowsFeatureEnabler.InstallMediaFoundation(m_extension));
            Assert.Contains("dism.exe exited with exitcode: 0", m_suite.Log);
            Assert.Equal("1", m_suite.GetProperty("WMF_INSTALLED"));
            Assert.Equal("ID_WIN_FEAT_INSTALLED", m_suite.GetProperty("WMF_STATUS"));
        }

        [Fact]
        public void DetectServerFeature_WithoutTheRoleOrTheWmiClassReportsZero()
        {
            m_suite.Properties["WMF_STATUS"] = "Not required";
            WindowsFeatureEnabler.DetectServerMediaFoundation(m_extension);
            Assert.Contains("HasServerFeatureById: ManagementException", m_suite.Log);
            Assert.Equal("0", m_suite.GetProperty("WMF_INSTALLED"));
            Assert.Equal("Not required", m_suite.GetProperty("WMF_STATUS"));

            AddServerFeature(35, "Desktop Experience");
            WindowsFeatureEnabler.DetectServerMediaFoundation(m_extension);
            Assert.Equal("DetectServerMediaFoundation: feature is NOT enabled", m_suite.Log.Last());
        }

        [Fact]
        public void DesktopExperience_DetectsTheServerFeatureAndInstallsWithDism()
        {
            AddServerFeature(35, "Desktop Experience");

            WindowsFeatureEnabler.DetectDesktopExperience(m_extension);
            Assert.Equal("1", m_suite.GetProperty("DE_INSTALLED"));

            m_suite.Properties.Clear();
            WindowsFeatureEnabler.InstallDesktopExperience(m_extension);
            Assert.Equal("1", m_suite.GetProperty("DE_INSTALLED"));
            Assert.Equal("ID_WIN_FEAT_INSTALLED", m_suite.GetProperty("DE_STATUS"));
        }

        [Fact]
        public void WindowsMediaPlayer_ADisabledFeatureIsInstalledThenDetected()
        {
            AddOptionalFeature(0, "WindowsMediaPlayer", 2);

            WindowsFeatureEnabler.DetectWindowsMediaPlayer(m_extension);
            Assert.Equal("0", m_suite.GetProperty("WMP_INSTALLED"));

            WindowsFeatureEnabler.InstallWindowsMediaPlayer(m_extension);
            Assert.Equal("1", m_suite.GetProperty("WMP_INSTALLED"));

            m_suite.Properties.Clear();
            WindowsFeatureEnabler.DetectWindowsMediaPlayer(m_extension);
            Assert.Equal("1", m_suite.GetProperty("WMP_INSTALLED"));
            Assert.Equal("ID_WIN_FEAT_INSTALLED", m_suite.GetProperty("WMP_STATUS"));
        }

        [Fact]
        public void EmbeddedStandard_WindowsMediaPlayerIsNotRequiredAndNotInstalled()
        {
            SetWindows("Client", "Windows Embedded Standard");

            WindowsFeatureEnabler.DetectWindowsMediaPlayer(m_extension);
            WindowsFeatureEnabler.InstallWindowsMediaPlayer(m_extension);

            Assert.Equal("0", m_suite.GetProperty("WMP_Required"));
            Assert.Equal("ID_WIN_FEAT_NOT_REQUIRED", m_suite.GetProperty("WMP_STATUS"));
            Assert.Equal(string.Empty, m_suite.GetProperty("WMP_INSTALLED"));
            Assert.DoesNotContain(m_suite.Log, line => line.StartsWith("dism.exe"));
        }

        [Fact]
        public void Msmq_OnlyTheRequestedMissingFeaturesGoToDismAndThenBothAreDetected()
        {
            AddOptionalFeature(0, "MSMQ-ADIntegration", 1);
            WindowsFeatureEnabler.DetectMsmqForSecurityCenter(m_extension);
            Assert.Equal("0", m_suite.GetProperty("MSMQ_INSTALLED"));

            m_suite.Properties["MSMQ_ADIntegrationToEnable"] = "Yes";
            m_suite.Properties["MSMQ_DCOMProxyToEnable"] = "Yes";
            m_suite.Properties["MSMQ_HTTPToEnable"] = "yes";
            WindowsFeatureEnabler.InstallMsmq(m_extension);
            string cmdLine = m_suite.Log.Single(line => line.StartsWith("InstallMsmq cmdLine: "));
            Assert.EndsWith(" /FeatureName:MSMQ-DCOMProxy /NoRestart /Quiet", cmdLine);
            Assert.DoesNotContain("ADIntegration", cmdLine);

            m_suite.Properties.Clear();
            WindowsFeatureEnabler.DetectMsmqForSecurityCenter(m_extension);
            Assert.Equal("1", m_suite.GetProperty("MSMQ_INSTALLED"));
        }

        [Fact]
        public void Msmq_NothingLeftToEnableIsInstalledAndEmbeddedIsNotRequired()
        {
            m_suite.Properties["MSMQ_DCOMProxyToEnable"] = "No";
            WindowsFeatureEnabler.InstallMsmq(m_extension);
            Assert.Equal("1", m_suite.GetProperty("MSMQ_INSTALLED"));
            Assert.DoesNotContain(m_suite.Log, line => line.StartsWith("InstallMsmq cmdLine"));

            m_suite.Properties.Clear();
            SetWindows("Server", "Windows Server 2019 Embedded");
            WindowsFeatureEnabler.DetectMsmqForSecurityCenter(m_extension);
            WindowsFeatureEnabler.InstallMsmq(m_extension);
            Assert.Equal("0", m_suite.GetProperty("MSMQ_Required"));
            Assert.Equal(string.Empty, m_suite.GetProperty("MSMQ_INSTALLED"));
        }

        [Fact]
        public void DismFailure_SetsZeroAndAppendsEachFeatureToTheDetailsFile()
        {
            // A Linux exit status keeps 8 bits, so dism's 3010 and 1000-1004 cannot come back here;
            // 87 (a bad parameter) takes the "other error" branch.
            string windows = Fresh.Folder();
            string logDir = Fresh.Folder();
            string dism = Path.Combine(windows, "Sysnative", "dism.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(dism));
            File.WriteAllText(dism, "#!/bin/sh\nexit 87\n");
            System.Diagnostics.Process.Start("chmod", "+x " + dism).WaitForExit();
            Environment.CurrentDirectory = windows;
            m_suite.Properties["ISLogDir"] = logDir;

            WindowsFeatureEnabler.InstallMediaFoundation(m_extension);
            WindowsFeatureEnabler.InstallDesktopExperience(m_extension);

            Assert.Equal("0", m_suite.GetProperty("WMF_INSTALLED"));
            Assert.Equal("ID_WIN_FEAT_INSTALL_FAIL", m_suite.GetProperty("DE_STATUS"));
            Assert.Contains("Windows Desktop Experience: Installation: Other error", m_suite.Log);
            Assert.Equal(new[] { "Media Foundation: ID_WIN_FEAT_INSTALL_FAIL", "Windows Desktop Experience: ID_WIN_FEAT_INSTALL_FAIL" },
                         File.ReadAllLines(Path.Combine(logDir, "WindowsFeaturesErrors.txt")));
        }
    }
}
