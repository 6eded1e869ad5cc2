using Host;
using Lantedor.Installers.SuiteHelpers;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>002: the .NET prerequisite checks, called with the host's extension object.</summary>
    public class SuiteHelpersTests
    {
        private readonly SuiteExtension m_suite = new SuiteExtension();
        private readonly NetCoreSuiteEntryPoints m_entryPoints = new NetCoreSuiteEntryPoints();

        public SuiteHelpersTests()
        {
            Fresh.Registry();
        }

        private static void AddUninstallEntry(string key, string displayName, string displayVersion)
        {
            using (RegistryKey entry = Registry.LocalMachine.CreateSubKey($@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{key}"))
            {
                entry.SetValue("DisplayName", displayName);
                entry.SetValue("DisplayVersion", displayVersion);
            }
        }

        [Fact]
        public void CheckNetRuntime_MatchesALaterPatchOfTheSameLineOnly()
        {
            using (RegistryKey x86 = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\dotnet\Setup\InstalledVersions\x86\sharedfx\Microsoft.NETCore.App"))
            {
                x86.SetValue("8.0.1", 1);
                x86.SetValue("8.0.5", 1);
            }
            using (RegistryKey x64 = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\dotnet\Setup\InstalledVersions\x64\sharedfx\Microsoft.NETCore.App"))
            {
                x64.SetValue("8.1.0", 1);
            }
            m_suite.Properties["NETCORE8VERSION"] = "8.0.2";

            Assert.Equal(0u, m_entryPoints.CheckNetRuntime8(m_suite.ComObject));

            Assert.Equal("1", m_suite.GetProperty("NETCORE8_86INSTALLED"));
            Assert.Equal("0", m_suite.GetProperty("NETCORE8_64INSTALLED"));
        }

        [Fact]
        public void CheckWindowsDesktopRuntime_ReadsTheUninstallEntriesOfThatLineAndBitness()
        {
            AddUninstallEntry("{DesktopX64}", "Microsoft Windows Desktop Runtime - 6.0.9 (x64)", "6.0.9.31619");
            AddUninstallEntry("{DesktopX86}", "Microsoft Windows Desktop Runtime - 6.0.8 (x86)", "6.0.8.31518");
            m_suite.Properties["NETCORE6VERSION"] = "6.0.9";

            m_entryPoints.CheckWindowsDesktopRuntime6(m_suite.ComObject);

            Assert.Equal("1", m_suite.GetProperty("WINDESKTOPRUNTIME6_64INSTALLED"));
            Assert.Equal("0", m_suite.GetProperty("WINDESKTOPRUNTIME6_86INSTALLED"));

            AddUninstallEntry("{DesktopX86Later}", "Microsoft Windows Desktop Runtime - 6.0.12 (x86)", "6.0.12.32510");
            m_entryPoints.CheckWindowsDesktopRuntime6(m_suite.ComObject);
            Assert.Equal("1", m_suite.GetProperty("WINDESKTOPRUNTIME6_86INSTALLED"));
        }

        [Fact]
        public void CheckAspNetCore_FindsAnEqualOrLaterVersionUnderTheSharedFramework()
        {
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\ASP.NET Core\Shared Framework\v7.0\7.0.14").Close();
            m_suite.Properties["NETCORE7VERSION"] = "7.0.11";

            m_entryPoints.CheckAspNetCore7(m_suite.ComObject);

            Assert.Equal("1", m_suite.GetProperty("ASPNETCORE7_86INSTALLED"));
        }

        [Fact]
        public void CheckNetCoreWinServerHosting_ComparesTheHostingBundleVersion()
        {
            AddUninstallEntry("{Hosting}", "Microsoft .NET 8.0.5 - Windows Server Hosting", "8.0.5.24");
            AddUninstallEntry("{Runtime}", "Microsoft Windows Desktop Runtime - 8.0.5 (x64)", "8.0.5.33");
            m_suite.Properties["NETCORE8VERSION"] = "8.0.2";

            m_entryPoints.CheckNetCoreWinServerHosting8(m_suite.ComObject);

            Assert.Equal("1", m_suite.GetProperty("NETCOREWINSERVERHOSTING8_INSTALLED"));
        }

        [Fact]
        public void ErrorPaths_EmptyVersionAndMissingKeyAreLoggedNotThrown()
        {
            m_suite.Properties["NETCORE8VERSION"] = string.Empty;
            m_entryPoints.CheckNetRuntime8(m_suite.ComObject);
            Assert.Contains(m_suite.Log, line => line.StartsWith("CheckNetRuntime: Exception:"));
            Assert.Equal(string.Empty, m_suite.GetProperty("NETCORE8_64INSTALLED"));

            m_suite.Properties["NETCORE8VERSION"] = "8.0.2";
            m_entryPoints.CheckAspNetCore8(m_suite.ComObject);
            Assert.Contains(m_suite.Log, line => line.EndsWith(@"Shared Framework\v8.0' not found!"));
            Assert.Equal("0", m_suite.GetProperty("ASPNETCORE8_86INSTALLED"));
        }
    }
}
