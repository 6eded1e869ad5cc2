using System;
using System.IO;
using System.Linq;
using Host;
using Lantedor.InstallTroubleShooting.InstallerCacheHelper;
using Lantedor.InstallTroubleShooting.SuiteActions;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>004 and 005: products whose cached MSI and install sources are all gone.</summary>
    public class InstallTroubleShootingTests
    {
        private readonly SuiteExtension m_suite = new SuiteExtension();
        private readonly string m_folder = Fresh.Folder();

        public InstallTroubleShootingTests()
        {
            Fresh.Registry();
        }

        /// <summary>
        /// Registers a product as Windows Installer does, under the packed upgrade and product
        /// codes given as they are.
        /// </summary>
        private static void Register(string packedUpgradeCode, string packedProductCode, string name, string localPackage, string installSource)
        {
            using (RegistryKey upgrade = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Classes\Installer\UpgradeCodes\" + packedUpgradeCode))
            {
                upgrade.SetValue(packedProductCode, string.Empty);
            }
            using (RegistryKey properties = Registry.LocalMachine.CreateSubKey(
                $@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\{packedProductCode}\InstallProperties"))
            {
                properties.SetValue("DisplayName", name);
                properties.SetValue("DisplayVersion", "5.9.3.0");
                properties.SetValue("LocalPackage", localPackage);
                properties.SetValue("InstallSource", installSource);
            }
        }

        private string Touch(string relativePath)
        {
            string path = Path.Combine(m_folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, string.Empty);
            return path;
        }

        [Fact]
        public void TreatParcels_ReportsTheProductWithNoSourceLeft_SkipsParcelsBeingRemoved()
        {
            string gone = Path.Combine(m_folder, "gone");
            Register("11111111222233334444555555555510", "AAAAAAAABBBBCCCCDDDDEEEEEEEEEE10", "Client", Touch(@"Installer/1.msi"), gone);
            Register("11111111222233334444555555555520", "AAAAAAAABBBBCCCCDDDDEEEEEEEEEE20", "Server", Path.Combine(gone, "2.msi"), gone);
            Register("11111111222233334444555555555520", "AAAAAAAABBBBCCCCDDDDEEEEEEEEEE21", "Server Docs", Touch(@"Installer/21.msi"), gone);
            Register("11111111222233334444555555555530", "AAAAAAAABBBBCCCCDDDDEEEEEEEEEE30", "Tools", Path.Combine(gone, "3.msi"), gone);
            File.WriteAllText(Touch("support/UpgradeAndParcelCodes.json"), @"{ ""ParcelsToTreat"": [
                { ""Name"": ""Client"", ""ParcelCode"": ""P1"", ""UpgradeCode"": ""{11111111-2222-3333-4444-555555555501}"" },
                { ""Name"": ""Server"", ""ParcelCode"": ""P2"", ""UpgradeCode"": ""{11111111-2222-3333-4444-555555555502}"" },
                { ""Name"": ""Tools"", ""ParcelCode"": ""P3"", ""UpgradeCode"": ""{11111111-2222-3333-4444-555555555503}"" } ] }");
            m_suite.Properties["SETUPSUPPORTDIR"] = Path.Combine(m_folder, "support");
            m_suite.Properties["ISLogDir"] = Path.Combine(m_folder, "log");
            Directory.CreateDirectory(m_suite.Properties["ISLogDir"]);
            m_suite.Properties["@Parcel(P3).ActionState"] = "5";

            Assert.Equal(1603u, new SuiteActions().TreatParcels(m_suite.ComObject));

            string expected = "ID_STRING_MISSINGMSI_1 Server ID_STRING_MISSINGMSI_2 5.9.3.0 ID_STRING_MISSINGMSI_3." + Environment.NewLine;
            Assert.Equal(expected, m_suite.GetProperty("MISSINGMSIFILES"));
            string report = Directory.GetFiles(m_suite.Properties["ISLogDir"], "MissingMsiFilesInfo_*.txt").Single();
            Assert.Equal(report, m_suite.GetProperty("MISSINGMSIFILESPATH"));
            Assert.Equal(expected + Environment.NewLine, File.ReadAllText(report));
        }

        [Fact]
        public void TreatParcels_WithoutTheJsonFile_LogsItAndLetsSetupGoOn()
        {
            m_suite.Properties["SETUPSUPPORTDIR"] = m_folder;

            Assert.Equal(0u, new SuiteActions().TreatParcels(m_suite.ComObject));

            Assert.Contains(m_suite.Log, line => line.StartsWith("Could not deserialize UpgradeAndParcelCodes.json. Exception message: "));
            Assert.Empty(m_suite.PropertiesSet);
        }

        [Fact]
        public void TreatUpgradeCode_FindsTheCachedMsiUnderThePackedProductCode()
        {
            // {12345678-ABCD-EF01-2345-6789ABCDEF01} packed: groups reversed, then each byte's digits swapped.
            string cached = Touch("Installer/1.msi");
            Register("11111111222233334444555555555510", "87654321DCBA10FE32547698BADCFE10", "Client", cached, string.Empty);

            Assert.Null(WinInstallCacheHelperInternals.TreatUpgradeCode("{11111111-2222-3333-4444-555555555501}", out string information));

            Assert.Contains(" -- ProductCode is: {12345678-ABCD-EF01-2345-6789ABCDEF01}", information);
            Assert.Contains(" -- Path to cached msi is: " + cached, information);
            Assert.DoesNotContain("Cached msi is NOT AVAILABLE", information);
        }

        [Fact]
        public void TreatUpgradeCode_CountsAnInstallSourceOnlyWhenItsFolderHoldsADotMsiFile()
        {
            string cached = Path.Combine(m_folder, "Installer", "gone.msi");
            Register("11111111222233334444555555555510", "AAAAAAAABBBBCCCCDDDDEEEEEEEEEE10", "Client", cached, Path.GetDirectoryName(Touch("source/Client.msi")));
            Register("11111111222233334444555555555520", "AAAAAAAABBBBCCCCDDDDEEEEEEEEEE20", "Upper", cached, Path.GetDirectoryName(Touch("upper/Server.MSI")));
            Register("11111111222233334444555555555530", "AAAAAAAABBBBCCCCDDDDEEEEEEEEEE30", "NoFolder", cached, Path.Combine(m_folder, "nowhere"));

            Assert.Null(WinInstallCacheHelperInternals.TreatUpgradeCode("{11111111-2222-3333-4444-555555555501}", out _));
            Assert.Null(WinInstallCacheHelperInternals.TreatUpgradeCode("{11111111-2222-3333-4444-555555555502}", out _));
            MissingMsiDetails noFolder = WinInstallCacheHelperInternals.TreatUpgradeCode("{11111111-2222-3333-4444-555555555503}", out _).Single();

            Assert.Equal(("NoFolder", "5.9.3.0", cached), (noFolder.ProductName, noFolder.ProductVersion, noFolder.MsiPathName));
        }
    }
}
