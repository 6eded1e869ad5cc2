using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using Lantedor.Installation;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 007: InstallHelper's settings (written into ROOT/ConfigurationFiles, ROOT being the folder of
    /// InstallHelper.dll), its readers of the previous installation (pointed at a folder through
    /// SetPreviousInstallationPath, or at ROOT itself to read back what a setter wrote) and its
    /// data collector sets on the PLA stand-in. Each test lays the files it needs and removes them.
    /// </summary>
    public class InstallHelperSettingsTests : IDisposable
    {
        /// <summary>One instance: each one adds a trace listener for good.</summary>
        private static readonly InstallHelper s_helper = new InstallHelper();

        private static readonly string s_root = Path.GetDirectoryName(new Uri(typeof(InstallHelper).Assembly.CodeBase).LocalPath);
        private static readonly string s_cfg = Path.Combine(s_root, "ConfigurationFiles");
        private readonly string m_folder = Fresh.Folder();

        public InstallHelperSettingsTests()
        {
            Fresh.Registry();
            Fresh.PreviousInstallations();
            if (Directory.Exists(s_cfg))
            {
                Directory.Delete(s_cfg, true);
            }
            Directory.CreateDirectory(s_cfg);
        }

        public void Dispose()
        {
            Directory.Delete(s_cfg, true);
            Directory.Delete(m_folder, true);
            Environment.SetEnvironmentVariable("PLA_STORE", null);
        }

        private static string Write(string folder, string name, string xml)
        {
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, name);
            File.WriteAllText(file, xml);
            return file;
        }

        private static string Cfg(string name, string xml) => Write(s_cfg, name, xml);

        /// <summary>The value of the node or attribute at the XPath, null when there is none.</summary>
        private static string Read(string file, string xpath)
        {
            var document = new XmlDocument();
            document.Load(file);
            XmlNode node = document.SelectSingleNode(xpath);
            return node?.Value ?? node?.InnerText;
        }

        /// <summary>Makes the previous installation of the type (version 5.10) the folder given.</summary>
        private static void Previous(string folder, string type, string version = "5.10")
        {
            Assert.True(s_helper.SetPreviousInstallationPath(folder, version, type));
        }

        private static string Set(string store, string name) => Path.Combine(store, name + ".xml");

        [Fact]
        public void DataCollectorSetsAreCreatedAndDeletedPerInstallationType()
        {
            string store = Path.Combine(m_folder, "PLA");
            Environment.SetEnvironmentVariable("PLA_STORE", store);
            string[] server = { "Lantedor - Server - Platform", "Lantedor - Server - Video", "Lantedor - Server - Access Control", "Lantedor - Server - Access Control Roles", "Lantedor - Server" };
            // A client set already there and running is stopped and rewritten.
            Write(store, "Lantedor - Client.xml", "<DataCollectorSet xmlns=\"http://schemas.microsoft.com/2004/07/pla/dcs/1.0\" Name=\"Lantedor - Client\"><Status>1</Status></DataCollectorSet>");

            Assert.Equal(0, s_helper.CreateDataCollectorSet("directoryserver", m_folder));
            Assert.Equal(0, s_helper.CreateDataCollectorSet("Client", m_folder));
            Assert.Equal(0, s_helper.CreateDataCollectorSet("Common", m_folder));
            Assert.Equal(0, s_helper.CreateDataCollectorSet("StratocastClient", m_folder));
            Assert.Equal(0, s_helper.CreateDataCollectorSet("Common", ""));

            Assert.Equal(server.Concat(new[] { "Lantedor - Client", "Lantedor - General" }).OrderBy(n => n),
                Directory.GetFiles(store).Select(Path.GetFileNameWithoutExtension).OrderBy(n => n));
            string platform = Set(store, server[0]);
            Assert.Equal(Path.Combine(m_folder, "PerfLogs", server[0]), Read(platform, "/*/@RootPath"));
            Assert.Equal(server[0], Read(platform, "/*/@Name"));
            Assert.Equal("0", Read(platform, "/*/*[local-name()='Status']"));
            Assert.Equal("0", Read(Set(store, "Lantedor - Client"), "/*/*[local-name()='Status']"));
            Assert.NotNull(Read(Set(store, "Lantedor - Client"), "/*/@SegmentMaxSize"));
            Assert.False(Directory.Exists(Path.Combine(m_folder, "PerfLogs")));

            // Server deletes its five sets only; a set that is not there is only logged.
            Assert.Equal(0, s_helper.DeleteDataCollectorSet("Server", m_folder));
            Assert.Equal(0, s_helper.DeleteDataCollectorSet("Server", m_folder));
            Assert.Equal(new[] { "Lantedor - Client", "Lantedor - General" },
                Directory.GetFiles(store).Select(Path.GetFileNameWithoutExtension).OrderBy(n => n));
            Assert.Equal(0, s_helper.DeleteDataCollectorSet("client", m_folder));
            Assert.Equal(0, s_helper.DeleteDataCollectorSet("Common", m_folder));
            Assert.Empty(Directory.GetFiles(store));
        }

        [Fact]
        public void DatabaseConfigurationIsWrittenInEachForm()
        {
            string server = Cfg("LantedorServer.gconfig", "<configuration><lantedorServer defaultDatabaseServer=\"(local)\\sqlexpress\"/></configuration>");
            string directory = Cfg("Directory.gconfig", "<configuration><Database Server=\"(local)\\sqlexpress\" Instance=\"Directory\"><DatabasePassword password=\"\" encrypted=\"false\"/></Database></configuration>");

            s_helper.SetDatabaseConfiguration("SQL1\\one");
            Assert.Equal("SQL1\\one", Read(server, "configuration/lantedorServer/@defaultDatabaseServer"));
            Assert.Equal("(local)\\sqlexpress", Read(directory, "configuration/Database/@Server"));

            s_helper.SetDatabaseConfiguration("SQL2\\two", true);
            Assert.Equal("SQL2\\two", Read(server, "configuration/lantedorServer/@defaultDatabaseServer"));
            Assert.Equal("SQL2\\two", Read(directory, "configuration/Database/@Server"));
            Assert.Equal("Directory", s_helper.GetDirectoryDatabaseName());
            Assert.Null(Read(directory, "configuration/Database/@DatabaseUser"));

            s_helper.SetFullDatabaseConfiguration("SQL3\\full", "Directory52", "sa", "secret", true);
            Assert.Equal("SQL3\\full", Read(directory, "configuration/Database/@Server"));
            Assert.Equal("Directory52", s_helper.GetDirectoryDatabaseName());
            Assert.Equal("sa", Read(directory, "configuration/Database/@DatabaseUser"));
            Assert.Equal("true", Read(directory, "configuration/Database/DatabasePassword/@encrypted"));
            string stored = Read(directory, "configuration/Database/DatabasePassword/@password");
            Assert.False(string.IsNullOrEmpty(stored));
            Assert.NotEqual("secret", stored);

            // Not a directory: only the default server; an empty database name becomes "Directory".
            s_helper.SetDatabaseConfigurationAzure("azure-sql.example", "dbuser", "dbsecret", false);
            Assert.Equal("azure-sql.example", Read(server, "configuration/lantedorServer/@defaultDatabaseServer"));
            Assert.Equal("SQL3\\full", Read(directory, "configuration/Database/@Server"));
            Assert.Equal("sa", Read(directory, "configuration/Database/@DatabaseUser"));
            s_helper.SetFullDatabaseConfiguration("SQL4", "", null, null, true);
            Assert.Equal("Directory", s_helper.GetDirectoryDatabaseName());
            Assert.Equal(stored, Read(directory, "configuration/Database/DatabasePassword/@password"));
        }

        [Fact]
        public void DatabaseConfigurationNeedsDirectoryGconfigAndItsInstance()
        {
            string server = Cfg("LantedorServer.gconfig", "<configuration><lantedorServer/></configuration>");
            Assert.Throws<FileNotFoundException>(() => s_helper.GetDirectoryDatabaseName());
            Assert.Throws<FileNotFoundException>(() => s_helper.SetDatabaseConfiguration("SQL1"));
            Assert.Throws<FileNotFoundException>(() => s_helper.SetDatabaseConfigurationAzure("SQL1", "u", "p", true));
            Assert.Null(Read(server, "configuration/lantedorServer/@defaultDatabaseServer"));

            // The full form needs no Directory.gconfig: the default server is still written.
            s_helper.SetFullDatabaseConfiguration("SQL1", "Directory", "u", "p", true);
            Assert.Equal("SQL1", Read(server, "configuration/lantedorServer/@defaultDatabaseServer"));

            Cfg("Directory.gconfig", "<configuration/>");
            Assert.Equal("", s_helper.GetDirectoryDatabaseName());
            Cfg("Directory.gconfig", "<configuration><Database Server=\"x\"/></configuration>");
            Assert.Throws<NullReferenceException>(() => s_helper.GetDirectoryDatabaseName());
        }

        [Fact]
        public void ReadersTakeThePreviousInstallationsValuesOrTheirDefaults()
        {
            string previous = Path.Combine(m_folder, "prev"), config = Path.Combine(previous, "ConfigurationFiles");
            Write(config, "Directory.gconfig", "<configuration><Database Server=\"OLDSQL\\directory\"/></configuration>");
            Write(config, "LantedorServer.gconfig", "<configuration><lantedorServer httpPort=\"8080\" defaultDatabaseServer=\"OLDSQL\\server\"/></configuration>");
            Write(config, "GeneralSettings.gconfig", "<configuration><tlsChannel policy=\"trustedonly\"/><confidentiality collectionPolicy=\"On\"/></configuration>");
            Write(config, "LantedorServer.PersistentServices.gconfig", "<configuration><staticServiceLoader><serviceDomains><add serviceDomainId=\"MediaDomain\"/><add serviceDomainId=\"directorydomain\"/></serviceDomains></staticServiceLoader></configuration>");
            Previous(previous, "Server");
            Previous(previous, "DirectoryServer");

            Assert.Equal("OLDSQL\\directory", s_helper.GetLastInstalledDirectoryDatabaseServer());
            Assert.Equal(8080, s_helper.GetLastInstalledServerHttpPort());
            Assert.Equal("OLDSQL\\server", s_helper.GetDefaultDatabaseServer());
            Assert.Equal("On", s_helper.GetLastCollectionPolicy());
            Assert.True(s_helper.IsAllowOnlyTrustedConnections());
            Assert.True(s_helper.IsDirectoryServer("DirectoryServer", previous));
            Assert.True(s_helper.IsDirectoryServer("Server", previous));
            Assert.Equal("PrimaryDirectory", s_helper.GetLastServerKind());
            Assert.Throws<NotSupportedException>(() => s_helper.GetLicenseFeatureInPreviousInstallation("Feature"));

            // Missing or unconvertible nodes give the defaults; an add without its id gives false.
            foreach (string name in new[] { "Directory.gconfig", "LantedorServer.gconfig", "GeneralSettings.gconfig" })
            {
                Write(config, name, "<configuration><lantedorServer httpPort=\"eighty\"/></configuration>");
            }
            Write(config, "LantedorServer.PersistentServices.gconfig", "<configuration><staticServiceLoader><serviceDomains><add/><add serviceDomainId=\"DirectoryDomain\"/></serviceDomains></staticServiceLoader></configuration>");
            Assert.Equal("", s_helper.GetLastInstalledDirectoryDatabaseServer());
            Assert.Equal(80, s_helper.GetLastInstalledServerHttpPort());
            Assert.Equal("(local)\\sqlexpress", s_helper.GetDefaultDatabaseServer());
            Assert.Equal("Off", s_helper.GetLastCollectionPolicy());
            Assert.False(s_helper.IsAllowOnlyTrustedConnections());
            Assert.False(s_helper.IsDirectoryServer("DirectoryServer", previous));
            Assert.Throws<ArgumentException>(() => s_helper.IsDirectoryServer("", previous));

            // A previous installation whose files are gone.
            Previous(Path.Combine(m_folder, "none"), "Server", "5.9");
            Assert.Throws<FileNotFoundException>(() => s_helper.GetLastInstalledServerHttpPort());
            Assert.False(s_helper.IsDirectoryServer("Server", previous));
        }

        [Fact]
        public void CollectionPolicyIsWrittenAndReadBack()
        {
            string settings = Cfg("GeneralSettings.gconfig", "<configuration/>");
            Previous(s_root, "DirectoryServer", "5.11");

            s_helper.SetCollectionPolicy("anonymous");
            Assert.Equal("Anonymous", s_helper.GetLastCollectionPolicy());
            Assert.Throws<ArgumentException>(() => s_helper.SetCollectionPolicy("Everyone"));
            Assert.Throws<ArgumentNullException>(() => s_helper.SetCollectionPolicy(""));
            Assert.Equal("Anonymous", Read(settings, "configuration/confidentiality/@collectionPolicy"));
        }

        [Fact]
        public void TrustedConnectionsPolicyIsWrittenReadBackAndUpgradesTheCertificateCache()
        {
            // tlsChannel without a policy attribute gets one.
            string settings = Cfg("GeneralSettings.gconfig", "<configuration><tlsChannel/></configuration>");
            Previous(s_root, "Server", "5.11");
            string oldRoot = Path.Combine(m_folder, "old");
            Write(Path.Combine(oldRoot, "CertificateCache"), "machine.cer", "m");
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string oldUser = Path.Combine(appData, "Lantedor Security Center 5.10"), newUser = Path.Combine(appData, "Lantedor Security Center 5.12");
            Write(Path.Combine(oldUser, "CertificateCache"), "user.cer", "u");
            string newMachine = Path.Combine(s_root, "CertificateCache");
            PersistedCache.Current.Installations[InstallationType.Server] = new PersistedCache.InstallationInformation { Version = "5.10", Root = oldRoot };
            try
            {
                Assert.True(s_helper.SetAllowOnlyTrustedConnections(false, "server"));
                Assert.Equal("TrustFirstUse", Read(settings, "configuration/tlsChannel/@policy"));
                Assert.False(s_helper.IsAllowOnlyTrustedConnections());
                Assert.False(Directory.Exists(newMachine));

                Assert.True(s_helper.SetAllowOnlyTrustedConnections(true, "Server"));
                Assert.True(s_helper.IsAllowOnlyTrustedConnections());
                Assert.Equal("m", File.ReadAllText(Path.Combine(newMachine, "machine.cer")));
                Assert.Equal("u", File.ReadAllText(Path.Combine(newUser, "CertificateCache", "user.cer")));

                // A missing tlsChannel is created; an unknown type or a missing file writes nothing.
                Cfg("GeneralSettings.gconfig", "<configuration/>");
                Assert.True(s_helper.SetAllowOnlyTrustedConnections(true, "Client"));
                Assert.Equal("TrustedOnly", Read(settings, "configuration/tlsChannel/@policy"));
                Assert.False(s_helper.SetAllowOnlyTrustedConnections(false, "Workstation"));
                File.Delete(settings);
                Assert.False(s_helper.SetAllowOnlyTrustedConnections(false, "Server"));
            }
            finally
            {
                PersistedCache.Current.Installations.Remove(InstallationType.Server);
                foreach (string folder in new[] { newMachine, oldUser, newUser })
                {
                    if (Directory.Exists(folder))
                    {
                        Directory.Delete(folder, true);
                    }
                }
            }
        }

        [Fact]
        public void BackupDatesComeFromThePreviousDatabaseBackupInfo()
        {
            string previous = Path.Combine(m_folder, "prev");
            string info = Write(Path.Combine(previous, "ConfigurationFiles"), "DatabaseBackupInfo.xml", "<BackupInfo><LastBackupDate>2026-11-30 02:00</LastBackupDate><LastDiffBackupDate>2026-12-12 02:00</LastDiffBackupDate><LastLogBackupDate>Never</LastLogBackupDate><RetrievalDate>2026-12-12 09:15</RetrievalDate></BackupInfo>");
            Previous(previous, "DirectoryServer");

            Assert.Equal("2026-11-30 02:00", s_helper.GetLastDatabaseBackupDate());
            Assert.Equal("2026-12-12 02:00", s_helper.GetLastDiffDatabaseBackupDate());
            Assert.Equal("Never", s_helper.GetLastDatabaseLogBackupDate());
            Assert.Equal("2026-12-12 09:15", s_helper.GetLastDatabaseBackupInfoRetrievalDate());
            File.WriteAllText(info, "<BackupInfo/>");
            Assert.Equal("", s_helper.GetLastDatabaseBackupDate());
        }

        [Fact]
        public void BackupDatabaseChecksItsArgumentsFirst()
        {
            Assert.Throws<ArgumentException>(() => s_helper.BackupDatabase("", "SQL1", m_folder));
            Assert.Throws<ArgumentNullException>(() => s_helper.BackupDatabase("Directory", null, m_folder));
            Assert.Throws<ArgumentNullException>(() => s_helper.BackupDatabase("Directory", "SQL1", null));
        }

        [Fact]
        public void StartupInformationTakesBackupUpgradeAndOnePluginRole()
        {
            Assert.False(s_helper.SetAutomaticDirectoryDbBackup(true));
            Assert.False(s_helper.SetAutomaticDirectoryDbUpgrades(true));
            Assert.False(s_helper.AddPluginRole(Guid.NewGuid().ToString()));

            string settings = Cfg("GeneralSettings.gconfig", "<configuration/>");
            Assert.True(s_helper.SetAutomaticDirectoryDbBackup(true));
            Assert.True(s_helper.SetAutomaticDirectoryDbUpgrades(false));
            Assert.Equal("true", Read(settings, "configuration/StartupInformation/@BackupDatabase"));
            Assert.Equal("false", Read(settings, "configuration/StartupInformation/@UpgradeDatabase"));

            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            Assert.True(s_helper.AddPluginRole(first.ToString()));
            Assert.True(s_helper.AddPluginRole(second.ToString("B")));
            var document = new XmlDocument();
            document.Load(settings);
            XmlNodeList roles = document.SelectNodes("configuration/StartupInformation/PluginRolesCreation/add");
            Assert.Equal(1, roles.Count);
            Assert.Equal(second.ToString(), roles[0].Attributes["Type"].Value);
            Assert.Throws<FormatException>(() => s_helper.AddPluginRole("not-a-guid"));
        }

        [Fact]
        public void ServerAndExpansionServerInformationAreWritten()
        {
            Assert.False(s_helper.SetServerInformation(8080, 4590, "pwd"));
            Assert.False(s_helper.SetExpansionServerInfo("directory.example:5500", "pwd"));
            string server = Cfg("LantedorServer.gconfig", "<configuration><lantedorServer httpPort=\"80\"><password/></lantedorServer></configuration>");

            Assert.True(s_helper.SetServerInformation(8080, 4590, "serverSecret"));
            Assert.Equal("8080", Read(server, "configuration/lantedorServer/@httpPort"));
            Assert.Equal("4590", Read(server, "configuration/lantedorServer/@serverPort"));
            Assert.Equal("true", Read(server, "configuration/lantedorServer/password/@encrypted"));
            string stored = Read(server, "configuration/lantedorServer/password/@password");
            Assert.False(string.IsNullOrEmpty(stored));
            Assert.NotEqual("serverSecret", stored);

            // An out-of-range web port is skipped and reported, the server port still saved.
            Assert.False(s_helper.SetServerInformation(70000, 4591, "serverSecret"));
            Assert.Equal("8080", Read(server, "configuration/lantedorServer/@httpPort"));
            Assert.Equal("4591", Read(server, "configuration/lantedorServer/@serverPort"));

            Assert.True(s_helper.SetExpansionServerInfo("directory.example:5500", "expansionSecret"));
            Assert.Equal("directory.example:5500", Read(server, "configuration/directoryInfo/@directory"));
            Assert.Equal("true", Read(server, "configuration/directoryInfo/password/@encrypted"));
            Assert.False(string.IsNullOrEmpty(Read(server, "configuration/directoryInfo/password/@password")));

            // Without the password element the ports are saved and the result is false.
            Cfg("LantedorServer.gconfig", "<configuration><lantedorServer/></configuration>");
            Assert.False(s_helper.SetServerInformation(443, 4592, "serverSecret"));
            Assert.Equal("443", Read(server, "configuration/lantedorServer/@httpPort"));
            Cfg("LantedorServer.gconfig", "<configuration/>");
            Assert.False(s_helper.SetServerInformation(443, 4592, "serverSecret"));
        }

        [Fact]
        public void IsPortAvailableSeesATcpListener()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                Assert.Equal(0, s_helper.IsPortAvailable(port));
            }
            finally
            {
                listener.Stop();
            }
            Assert.Equal(1, s_helper.IsPortAvailable(port));
        }

        [Fact]
        public void WebActivationUrlGoesToLicenseElseDirectoryGconfig()
        {
            s_helper.SetLicensingConfiguration("https://activation.example/none");
            string directory = Cfg("Directory.gconfig", "<configuration/>");
            s_helper.SetLicensingConfiguration("https://activation.example/directory");
            Assert.Equal("https://activation.example/directory", Read(directory, "configuration/Licensing/@WebActivationUrl"));

            string license = Cfg("License.gconfig", "<configuration><Licensing WebActivationUrl=\"\"/></configuration>");
            s_helper.SetLicensingConfiguration("https://activation.example/license");
            Assert.Equal("https://activation.example/license", Read(license, "configuration/Licensing/@WebActivationUrl"));
            Assert.Equal("https://activation.example/directory", Read(directory, "configuration/Licensing/@WebActivationUrl"));
        }

        [Fact]
        public void SaveCultureStoresTheLanguageForUserAndMachine()
        {
            CultureInfo before = CultureInfo.DefaultThreadCurrentUICulture;
            try
            {
                s_helper.SaveCulture("fr-CA");
                foreach (RegistryKey hive in new[] { Registry.CurrentUser, Registry.LocalMachine })
                {
                    using (RegistryKey key = hive.OpenSubKey(@"Software\Lantedor\Synergis 3.0"))
                    {
                        Assert.Equal("fr-CA", key.GetValue("Language"));
                    }
                }
                Assert.Throws<CultureNotFoundException>(() => s_helper.SaveCulture("no-such-culture-name"));
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentUICulture = before;
            }
        }

        [Fact]
        public void VideoUnitBasicAuthenticationAndRtspsAreWrittenAndReadBack()
        {
            Assert.False(s_helper.DeactivateVideoUnitBasicAuthentication(true));
            Assert.False(s_helper.ForceActivateRtsps(true));
            string settings = Cfg("GeneralSettings.gconfig", "<configuration/>");
            Previous(s_root, "Server", "5.11");

            Assert.False(s_helper.IsRefuseBasicAuthenticationSet("Server", s_root));
            Assert.True(s_helper.DeactivateVideoUnitBasicAuthentication(false));
            Assert.Equal("false", Read(settings, "configuration/videoUnitConnection/@refuseBasicAuthenticationDefault"));
            Assert.True(s_helper.IsRefuseBasicAuthenticationSet("Server", s_root));
            Assert.True(s_helper.ForceActivateRtsps(true));
            Assert.Equal("true", Read(settings, "configuration/videoStreamSecurity/@useSecureConnectionDefault"));
            Assert.Throws<ArgumentException>(() => s_helper.IsRefuseBasicAuthenticationSet("Server", ""));
        }

        [Fact]
        public void UninstallCloudArchivesDisablesThePlugin()
        {
            Assert.True(s_helper.UninstallCloudArchives());
            string plugin = Cfg("CloudArchiverPlugin.gconfig", "<configuration><azurePluginConfig installed=\"true\" enabled=\"true\"/></configuration>");
            Assert.True(s_helper.UninstallCloudArchives());
            Assert.Equal("false", Read(plugin, "configuration/azurePluginConfig/@installed"));
            Assert.Equal("false", Read(plugin, "configuration/azurePluginConfig/@enabled"));
        }

        [Fact]
        public void PatrollerSettingsKeepTheApplicationGuid()
        {
            Guid application = Guid.NewGuid();
            string options = Write(m_folder, "Options.config", $"<configuration><appSettings><add key=\"Legacy\" value=\"x\"/><add key=\"ApplicationGuid\" value=\"{application}\"/></appSettings></configuration>");
            string patroller = Cfg("App.Patroller.config", "<configuration><Presentation/></configuration>");

            s_helper.CreateOrUpdatePatrollerSettings(m_folder, 2);
            var document = new XmlDocument();
            document.Load(options);
            Assert.Equal(new[] { "Options=2", $"ApplicationGuid={application}" },
                document.SelectNodes("//appSettings/add").Cast<XmlElement>().Select(e => e.GetAttribute("key") + "=" + e.GetAttribute("value")));
            Assert.Equal("true", Read(patroller, "configuration/Presentation/@DisableHardwareAcceleration"));

            // Without App.Patroller.config the options file is still rewritten, then it throws.
            File.Delete(patroller);
            File.Delete(options);
            Assert.Throws<FileNotFoundException>(() => s_helper.CreateOrUpdatePatrollerSettings(m_folder, 3));
            Assert.Equal(Guid.Empty.ToString(), Read(options, "//appSettings/add[@key='ApplicationGuid']/@value"));
        }
    }
}
