using System.IO;
using System.Linq;
using Host;
using Microsoft.Win32;
using SetupHelper;
using Xunit;

namespace Tests
{
    /// <summary>009: the setup helper's suite actions, called with the host's extension object.</summary>
    public class SetupHelperTests
    {
        private readonly SuiteExtension m_suite = new SuiteExtension();
        private readonly Suite m_actions = new Suite();
        private readonly string m_folder = Fresh.Folder();
        private readonly string m_logDir;

        public SetupHelperTests()
        {
            Fresh.Registry();
            m_logDir = Directory.CreateDirectory(Path.Combine(m_folder, "log")).FullName;
            m_suite.Properties["ISLogDir"] = m_logDir;
        }

        private string Write(string relativePath, string text)
        {
            string path = Path.Combine(m_folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void GatherSql2022InstallLogFiles_CopiesTheSummaryAndTheRulesReportFolderFiles()
        {
            string log = @"Program Files/Microsoft SQL Server/160/Setup Bootstrap/Log/";
            string report = Write(log + "20261213_101500/SystemConfigurationCheck_Report.htm", "report");
            Write(log + "20261213_101500/Detail.txt", "detail");
            Write(log + "summary.txt", "Overall summary:\r\n  Rules report file:               " + report + "\r\n");
            m_suite.Properties["ProgramFiles64Folder"] = Path.Combine(m_folder, "Program Files");

            Assert.Equal(0u, m_actions.GatherSql2022InstallLogFiles(m_suite.ComObject));

            Assert.StartsWith("Overall summary:", File.ReadAllText(Path.Combine(m_logDir, "SQL2022Summary.txt")));
            Assert.Equal("report", File.ReadAllText(Path.Combine(m_logDir, "SQL2022SystemConfigurationCheck_Report.htm")));
            Assert.Equal("detail", File.ReadAllText(Path.Combine(m_logDir, "SQL2022Detail.txt")));
            Assert.Equal("Copied all SQl 2022 log files.", m_suite.Log.Last());
        }

        [Fact]
        public void FindAllScInstalled_ListsTheInstalledProductsOfTheUpgradeCode()
        {
            using (RegistryKey upgrade = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Classes\Installer\UpgradeCodes\11111111222233334444555555555510"))
            {
                foreach (string packed in new[] { "AAAAAAAABBBBCCCCDDDDEEEEEEEEEE10", "AAAAAAAABBBBCCCCDDDDEEEEEEEEEE20", "AAAAAAAABBBBCCCCDDDDEEEEEEEEEE30" })
                {
                    upgrade.SetValue(packed, string.Empty);
                }
            }
            // The third product is registered with the upgrade code only: not installed.
            foreach (var (packed, version) in new[] { ("AAAAAAAABBBBCCCCDDDDEEEEEEEEEE10", "5.10.1.0"), ("AAAAAAAABBBBCCCCDDDDEEEEEEEEEE20", "5.11.0.0") })
            {
                using (RegistryKey properties = Registry.LocalMachine.CreateSubKey(
                    $@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\{packed}\InstallProperties"))
                {
                    properties.SetValue("DisplayVersion", version);
                    properties.SetValue("InstallLocation", @"C:\Program Files\Lantedor\" + version + @"\");
                }
            }
            m_suite.Properties["UpgradeCodeSC"] = "{11111111-2222-3333-4444-555555555501}";

            Assert.Equal(0u, m_actions.FindAllScInstalled(m_suite.ComObject));

            var pairs = m_suite.GetProperty("InstalledSCVersions").Split(';')
                .Zip(m_suite.GetProperty("InstalledSCInstallDirs").Split(';'), (version, dir) => version + "=" + dir).OrderBy(pair => pair);
            Assert.Equal(new[] { "=", @"5.10.1.0=C:\Program Files\Lantedor\5.10.1.0\", @"5.11.0.0=C:\Program Files\Lantedor\5.11.0.0\" }, pairs);
        }

        [Fact]
        public void GatherInstallHelperLogFiles_CopiesTheMainAndEachListedInstallationsLog()
        {
            Write("Lantedor/Security Center/InstallHelper.InstallLog", "5.12");
            string old1 = Path.GetDirectoryName(Write("old1/InstallHelper.InstallLog", "5.10"));
            string old2 = Path.GetDirectoryName(Write("old2/InstallHelper.InstallLog", "5.11"));
            m_suite.Properties["ProductVersion"] = "5.12.0.0";
            m_suite.Properties["ISInstallDir"] = Path.Combine(m_folder, "Lantedor");
            m_suite.Properties["SCNAME"] = "Security Center";
            m_suite.Properties["InstalledSCVersions"] = "5.10.1.0;5.11.0.0;";
            m_suite.Properties["InstalledSCInstallDirs"] = old1 + ";" + old2 + ";";

            Assert.Equal(0u, m_actions.GatherInstallHelperLogFiles(m_suite.ComObject));

            Assert.Equal("5.12", File.ReadAllText(Path.Combine(m_logDir, "InstallHelper.5.12.0.0.InstallLog")));
            Assert.Equal("5.10", File.ReadAllText(Path.Combine(m_logDir, "InstallHelper.5.10.1.0.InstallLog")));
            Assert.Equal("5.11", File.ReadAllText(Path.Combine(m_logDir, "InstallHelper.5.11.0.0.InstallLog")));
        }

        [Fact]
        public void CreateSsmsPrefix_NamesTheLogThatGatherSsmsInstallLogCopies()
        {
            m_actions.CreateSsmsPrefix(m_suite.ComObject);
            string prefix = m_suite.GetProperty("SSMSPREFIX");
            Assert.Matches(@"^SSMSSetup_\d{6,8}_\d{3,6}\.log$", Path.GetFileName(prefix));
            Assert.Equal(Path.GetTempPath(), Path.GetDirectoryName(prefix) + Path.DirectorySeparatorChar);
            File.WriteAllText(prefix, "ssms");
            try
            {
                m_actions.GatherSsmsInstallLog(m_suite.ComObject);

                Assert.Equal("ssms", File.ReadAllText(Path.Combine(m_logDir, Path.GetFileName(prefix))));
            }
            finally
            {
                File.Delete(prefix);
            }
        }

        [Fact]
        public void ErrorPaths_AMissingPropertyAndUnequalListsAreLoggedNotThrown()
        {
            Assert.Equal(0u, m_actions.GatherSql2022InstallLogFiles(m_suite.ComObject));
            Assert.Equal("GatherSql2022InstallLogFiles: parameters missing", m_suite.Log.Last());

            m_suite.Properties["InstalledSCVersions"] = "5.10.1.0;5.11.0.0;";
            m_suite.Properties["InstalledSCInstallDirs"] = m_folder + ";";
            Assert.Equal(0u, m_actions.GatherInstallHelperLogFiles(m_suite.ComObject));
            Assert.Equal("GatherInstallHelperLogFiles: versions and installDirs not matching.", m_suite.Log.Last());
            Assert.Empty(Directory.GetFiles(m_logDir));
        }
    }
}
