using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Lantedor.Installation;
using Lantedor.Installation.RegistrySettings;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 007: InstallHelper's install and upgrade flows, called as the installer calls them, with the
    /// test output folder (where InstallHelper.dll, libhttpapi.so and libshfolder.so lie) as the
    /// product root.
    /// </summary>
    public class InstallFlowsTests : IDisposable
    {
        private const string S3 = @"Software\Lantedor\Synergis 3.0";
        private const string S25 = @"Software\Lantedor\Synergis 2.5";

        private static readonly string s_root = Path.GetDirectoryName(new Uri(typeof(InstallHelper).Assembly.CodeBase).LocalPath);
        private static readonly string s_cfg = Path.Combine(s_root, "ConfigurationFiles");
        private static readonly string s_cacheFile = Path.Combine(Path.GetTempPath(), "SecurityCenterTempInstallation.xml");
        private static readonly string s_aclFile = Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") ?? "", "httpapi-urlacl.txt");
        private static readonly string s_localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        private static readonly string s_commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        private readonly List<string> m_log = new List<string>();
        private readonly InstallHelper m_helper;

        public InstallFlowsTests()
        {
            Fresh.Registry();
            Fresh.PreviousInstallations();
            ClearFolders();
            PersistedCache.Erase();
            File.Delete(s_aclFile);
            InstallHelper.LogHook = m_log.Add;
            m_helper = new InstallHelper();
        }

        public void Dispose()
        {
            InstallHelper.LogHook = null;
            Trace.Listeners.Remove(m_helper);
            m_helper.Dispose();
            PersistedCache.Erase();
            ClearFolders();
        }

        private static void ClearFolders()
        {
            var folders = Directory.GetDirectories(s_root, "ConfigurationFiles*").ToList();
            if (Directory.Exists(s_localAppData))
            {
                folders.AddRange(Directory.GetDirectories(s_localAppData).Where(d => Regex.IsMatch(Path.GetFileName(d), "^(IsolatedStorage|SynergisCache|Lantedor Security Center .*)$")));
            }
            // The options-file test adds machine-wide workspace and Patterns files; the steps leave an empty 5.2 folder.
            folders.AddRange(Directory.GetDirectories(s_commonAppData, "IsolatedStorage"));
            Directory.GetDirectories(s_commonAppData, "Lantedor Security Center *").SelectMany(d => Directory.GetFiles(d, "*.Workspace.Settings").Concat(Directory.GetFiles(d, "Patterns*.xml"))).ToList().ForEach(File.Delete);
            folders.AddRange(Directory.GetDirectories(s_commonAppData, "Lantedor Security Center *").Where(d => !Directory.EnumerateFileSystemEntries(d).Any()));
            folders.ForEach(d => Directory.Delete(d, true));
        }

        private static void Seed(RegistryKey hive, string path, params (string Name, object Value)[] values)
        {
            using (RegistryKey key = hive.CreateSubKey(path))
            {
                foreach (var (name, value) in values)
                {
                    key.SetValue(name, value);
                }
            }
        }

        private static object Value(RegistryKey hive, string path, string name)
        {
            using (RegistryKey key = hive.OpenSubKey(path))
            {
                return key?.GetValue(name);
            }
        }

        private static string Attribute(string file, string element, string attribute)
        {
            return XDocument.Load(file).Root.Descendants(element).First().Attribute(attribute)?.Value;
        }

        private static void WriteExeConfigs(string folder, bool gcServer, bool gcConcurrent)
        {
            foreach (string name in new[] { "LantedorMediaRouter.exe.config", "LantedorRedirector.exe.config" })
            {
                File.WriteAllText(Path.Combine(folder, name), $"<configuration><runtime><gcServer enabled=\"{gcServer}\"/><gcConcurrent enabled=\"{gcConcurrent}\"/></runtime></configuration>");
            }
        }

        private static void WriteDirectoryGconfig(string folder)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Directory.gconfig"), "<configuration><Database Server=\"db\" Instance=\"Directory\"/><Directory AudioFolder=\"\"/></configuration>");
        }

        [Fact]
        public void Setup_BacksUpTheConfigurationOnce_RewritesALeftoverCache_AndCleanupErasesIt()
        {
            Directory.CreateDirectory(s_cfg);
            // Only the second backup is left, so the count (1) names a taken folder.
            Directory.CreateDirectory(s_cfg + "_2");
            // An uninstall that never reached Cleanup left its cache with setup=false; "true" is one
            // character shorter.
            PersistedCache.Current.Installations.Add(InstallationType.UninstallCommon, new PersistedCache.InstallationInformation { Version = "5.10" });
            PersistedCache.Current.Save();
            string leftover = File.ReadAllText(s_cacheFile);
            PersistedCache.Erase();
            File.WriteAllText(s_cacheFile, leftover);

            m_helper.Setup();
            m_helper.Setup();

            Assert.False(Directory.Exists(s_cfg));
            Assert.True(Directory.Exists(s_cfg + "_3"));
            XElement cache = XDocument.Load(s_cacheFile).Root;
            Assert.Equal("true", cache.Element("setup").Value);
            Assert.Equal("5.10", cache.Descendants("version").Single().Value);
            Assert.Contains("Setup called twice! Ignoring the second one.", m_log);

            m_helper.Cleanup();

            Assert.False(File.Exists(s_cacheFile));
        }

        [Fact]
        public void CacheConfigurationFiles_CopiesTheGcFlagsIntoTheGconfigFiles_AndOnlyLogsWhatIsMissing()
        {
            string path = Fresh.Folder();
            Directory.CreateDirectory(Path.Combine(path, "ConfigurationFiles"));
            WriteExeConfigs(path, true, false);
            string bare = Fresh.Folder();

            Assert.Equal(0, m_helper.CacheConfigurationFiles(path + "\0"));
            Assert.Equal(0, m_helper.CacheConfigurationFiles(bare));

            string files = Path.Combine(path, "ConfigurationFiles");
            Assert.Equal("True", Attribute(Path.Combine(files, "MediaRouter.gconfig"), "applicationConfiguration", "RuntimeGcServer"));
            Assert.Equal("False", Attribute(Path.Combine(files, "GeneralSettings.gconfig"), "redirector", "RuntimeGcConcurrent"));
            Assert.Contains("Started CacheConfigurationFiles, path: " + path, File.ReadAllText(Path.Combine(path, "InstallHelper.InstallLog")));
            Assert.Contains(m_log, l => l.StartsWith("CacheConfigurationFiles: Failed to cache configuration file LantedorRedirector.exe.config in context"));
            Assert.False(Directory.Exists(Path.Combine(bare, "ConfigurationFiles")));
        }

        [Fact]
        public void InstallSynergisSettings_DirectoryServer_Migrates25RegistryIntoSrvConfigs_ThenServerReportsVertX()
        {
            Seed(Registry.LocalMachine, S25, ("Language", "fr"));
            Seed(Registry.LocalMachine, S25 + @"\Common", ("SMTPServerIPAdress", "mail.test"), ("SMTPServerPort", 2525));
            Seed(Registry.LocalMachine, S25 + @"\DataStore", ("Active", 1), ("TelnetPort", 6510), ("KeepAlarmArchiveFor", -1), ("BindToMAC", "00-11"));
            Seed(Registry.LocalMachine, S25 + @"\Controller", ("PreferredScheduleSyncTime", "0230"));
            Seed(Registry.LocalMachine, S25 + @"\Controller\InstalledExtensions\VertX", ("FullName", "VertX"), ("DiscoveryPort", new[] { "4050", "4070" }));
            Seed(Registry.LocalMachine, S25 + @"\WatchDog", ("SMTPFilter", 2));
            Seed(Registry.LocalMachine, S25 + @"\VertX", ("Port", 3001));
            WriteDirectoryGconfig(s_cfg);

            Assert.Equal(0, m_helper.InstallSynergisSettings("DirectoryServer", "DeployNewSettings"));

            string old = Path.Combine(s_cfg, "OldVersions", "3.0");
            string directory = Path.Combine(old, "Srv.Directory.config"), access = Path.Combine(old, "Srv.AccessManager.config");
            Assert.Equal("6510", Attribute(directory, "Telnet", "Port"));
            Assert.Equal("True", Attribute(directory, "AccessDatastore", "InfiniteArchivedAlarmRetention"));
            Assert.Equal("mail.test", Attribute(directory, "MailServer", "Server"));
            Assert.Equal("00-11", Attribute(directory, "NetworkBinding", "MacAddress"));
            Assert.Equal("02:30:00", Attribute(access, "AccessManager", "PreferredSynchronizationTime"));
            Assert.Equal("4050,4070", Attribute(access, "VertX", "DiscoveryPorts"));
            Assert.Equal("Warning", Attribute(Path.Combine(old, "Srv.Watchdog.config"), "Watchdog", "EmailFilterLevel"));
            Assert.Null(Value(Registry.LocalMachine, S3 + @"\DataStore", "Active"));
            Assert.Null(Value(Registry.LocalMachine, S3 + @"\DataStore", "BindToMAC"));
            Assert.Null(Value(Registry.LocalMachine, S3, "Language"));
            Assert.Equal(Path.Combine(s_root, "Audio"), Attribute(Path.Combine(s_cfg, "Directory.gconfig"), "Directory", "AudioFolder"));
            Assert.True(File.Exists(Path.Combine(s_cfg, "GeneralSettings.gconfig")));

            Assert.Equal(2, m_helper.InstallSynergisSettings("Server", "DeployNewSettings"));
        }

        [Fact]
        public void InstallSynergisSettings_Client_CopiesTheUserBranch_AndReservesTheUrls()
        {
            Registry.LocalMachine.CreateSubKey(@"Software\Lantedor").Dispose();
            Seed(Registry.CurrentUser, S25, ("Language", "de"));
            Seed(Registry.CurrentUser, S25 + @"\Common", ("SearchForm", 1));
            Directory.CreateDirectory(s_cfg);

            Assert.Equal(0, m_helper.InstallSynergisSettings("Client", "DeployNewSettings"));
            Assert.Equal(0, m_helper.InstallSynergisSettings("StratocastClient", "KeepExistingSettings"));

            Assert.Equal(1, Value(Registry.CurrentUser, S3 + @"\Common", "SearchForm"));
            Assert.Null(Value(Registry.CurrentUser, S3, "Language"));
            Assert.Equal(new[] { "http://+:6020/lantedor\tD:(A;;GX;;;WD)", "http://+:6021/lantedor\tD:(A;;GX;;;WD)" }, File.ReadAllLines(s_aclFile));
            Assert.Contains("AddUrlAcl http://+:6020/lantedor->Added", m_log);
            Assert.Contains("AddUrlAcl http://+:6021/lantedor->AlreadyThere", m_log);
        }

        [Fact]
        public void InstallSynergisSettings_Common_DeploysNothing_UnknownNamesDoNothing_UpgradeOldSettingsHandsOverTheNewestRegistryVersion()
        {
            Seed(Registry.LocalMachine, S3 + @"\VertX", ("Port", 3001));
            Seed(Registry.LocalMachine, @"Software\Lantedor\Security Center 5.7", ("InstallDir", "/sc57"));
            Seed(Registry.LocalMachine, @"Software\Lantedor\Security Center\5.6", ("InstallDir", "/sc56"));

            Assert.Equal(0, m_helper.InstallSynergisSettings("Common", "DeployNewSettings"));
            Assert.Equal(0, m_helper.InstallSynergisSettings("Gateway", "DeployNewSettings"));
            Assert.Equal(2, m_helper.InstallSynergisSettings("server", "upgradeoldsettings"));

            Assert.Contains("CreatePerformanceCounters: Start", m_log);
            Assert.Contains("Unknown installation type Gateway. Returning from InstallSynergisSettings.", m_log);
            Assert.Contains("UpgradeSynergisSettings: Start, installationType = (server)", m_log);
            Assert.Contains(m_log, l => l.Contains("No previous installation version found for Server installation. Upgrade will be skipped"));
            Assert.Equal("5.7", PersistedCache.Current.Installations[InstallationType.Server].Version);
            Assert.False(Directory.Exists(s_cfg));
        }

        [Fact]
        public void UpgradeSynergisSettings_CarriesThePreviousInstallIntoThisOne()
        {
            string prev = Fresh.Folder();
            string prevFiles = Path.Combine(prev, "ConfigurationFiles");
            WriteDirectoryGconfig(prevFiles);
            File.WriteAllText(Path.Combine(prevFiles, "GeneralSettings.gconfig"), "<configuration><tlsChannel policy=\"TrustedOnly\"/><redirector/><MailServer UseSSL=\"true\"/></configuration>");
            WriteExeConfigs(prev, true, true);
            string isolated = Path.Combine(s_localAppData, "IsolatedStorage", "a", "b");
            Directory.CreateDirectory(isolated);
            File.WriteAllText(Path.Combine(isolated, "GeneralOptionsExtension.xml"), "<Options/>");
            // The user's 5.2 events file already there is kept, not rebuilt from the older one.
            File.WriteAllText(Path.Combine(isolated, "EventsOptionsExtension.xml"), "<EventType>513</EventType>");
            string events52 = Path.Combine(s_localAppData, "Lantedor Security Center 5.2", "EventsOptionsExtension.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(events52));
            File.WriteAllText(events52, "<Events/>");

            m_helper.Setup();
            m_helper.CacheConfigurationFiles(prev);
            foreach (string type in new[] { "DirectoryServer", "Server", "Client" })
            {
                Assert.True(m_helper.SetPreviousInstallationPath(prev, "5.10", type));
            }
            Assert.Equal(0, m_helper.UpgradeSynergisSettings("DirectoryServer"));
            Assert.Equal(0, m_helper.UpgradeSynergisSettings("Server"));
            Assert.Equal(0, m_helper.UpgradeSynergisSettings("Client"));

            string general = Path.Combine(s_cfg, "GeneralSettings.gconfig");
            Assert.Equal("TrustedOnly", Attribute(general, "tlsChannel", "policy"));
            Assert.Equal("Auto", Attribute(general, "MailServer", "SslOption"));
            Assert.Equal("True", Attribute(general, "redirector", "RuntimeGcConcurrent"));
            Assert.Equal(Path.Combine(s_root, "Audio"), Attribute(Path.Combine(s_cfg, "Directory.gconfig"), "Directory", "AudioFolder"));
            Assert.True(File.Exists(Path.Combine(s_cfg, "LantedorServer.PersistentServices.gconfig")));
            PersistedCache.InstallationInformation server = PersistedCache.Current.Installations[InstallationType.Server];
            Assert.Equal(("5.10", prev), (server.Version, server.Root));
            Assert.True(File.Exists(Path.Combine(s_localAppData, "Lantedor Security Center 5.12", "GeneralOptionsExtension.xml")));
            Assert.Equal(2, File.ReadAllLines(s_aclFile).Length);
            Assert.Equal("<Events/>", File.ReadAllText(events52));
        }

        [Fact]
        public void UpgradeSynergisSettings_UninstallCommon_DeletesTheUserCache()
        {
            string cache = Path.Combine(s_localAppData, "SynergisCache", "tiles");
            Directory.CreateDirectory(cache);
            File.WriteAllText(Path.Combine(cache, "a.bin"), "x");

            Assert.Equal(0, m_helper.UpgradeSynergisSettings("UninstallCommon"));

            Assert.False(Directory.Exists(Path.Combine(s_localAppData, "SynergisCache")));
            Assert.Contains("DeletePerformanceCounters: Start", m_log);
        }

        [Fact]
        public void UpgradeOptionsFiles_CarriesUserOptionsToThisVersion_WithEventTypesRemapped_AndSnapshotsAsVault()
        {
            // Before any per-user store: a machine-wide workspace file keeps its other attributes; the 5.7 client's Patterns.xml.
            string common = Path.Combine(s_commonAppData, "IsolatedStorage", "c"), sc57 = Fresh.Folder();
            Directory.CreateDirectory(common);
            File.WriteAllText(Path.Combine(common, "SecurityDesk.Workspace.Settings"), "<W xmlns=\"urn:Lantedor.Synergis.Workspace\" Layout=\"2x2\"/>");
            File.WriteAllText(Path.Combine(sc57, "Patterns.xml"), "<Patterns/>");
            Seed(Registry.LocalMachine, @"Software\Lantedor\Security Center 5.7", ("InstallDir", sc57));
            InstallHelper.UpgradeOptionsFiles(InstallationType.Client);
            Assert.Equal("2x2", XDocument.Load(Path.Combine(s_commonAppData, "Lantedor Security Center 5.2", "SecurityDesk.Workspace.Settings")).Root.Attribute("Layout")?.Value);
            // The user customises the 5.3 Patterns.xml; the next run keeps it.
            string patterns = Path.Combine(s_commonAppData, "Lantedor Security Center 5.3", "Patterns.xml");
            File.WriteAllText(patterns, "<Patterns>mine</Patterns>");

            string isolated = Path.Combine(s_localAppData, "IsolatedStorage", "a", "b");
            Directory.CreateDirectory(isolated);
            // Escaped and raw entries: 513 and 1795 are remapped to 516/7 and 1793/4, 1000 stays.
            File.WriteAllLines(Path.Combine(isolated, "EventsOptionsExtension.xml"),
                new[] { "<Events>", "  &gt;513&lt;/EventType&gt;", "  <EventType>1795</EventType>", "  <EventType>1000</EventType>", "</Events>" });
            File.WriteAllText(Path.Combine(isolated, "SnapshotOptionsExtension.xml"), "<SnapshotOptionsExtension><SnapshotFormat>Png</SnapshotFormat></SnapshotOptionsExtension>");

            InstallHelper.UpgradeOptionsFiles(InstallationType.Client);

            string events = File.ReadAllText(Path.Combine(s_localAppData, "Lantedor Security Center 5.12", "EventsOptionsExtension.xml"));
            var pairs = Regex.Matches(events, @"SubType&gt;(\d+)&lt;/SubType&gt;\s*&lt;Type&gt;(\d+)").Cast<Match>()
                .Select(m => m.Groups[2].Value + "/" + m.Groups[1].Value);
            Assert.Equal(new[] { "516/7", "1793/4", "1000/0" }, pairs);
            string vault = Path.Combine(s_localAppData, "Lantedor Security Center 5.12", "VaultOptionsExtension.xml");
            Assert.Equal("Png", XDocument.Load(vault).Root.Element("VaultSnapshotFormat").Value);
            Assert.Contains("UpgradeOptionsFiles: Stopped.", m_log);
            Assert.Equal("<Patterns>mine</Patterns>", File.ReadAllText(patterns));
        }

        [Fact]
        public void UpgradeHealthMonitoringCacheFiles_CopiesThePreviousCacheOnlyIntoANewFolder()
        {
            string source = Path.Combine(s_commonAppData, "Lantedor Security Center 5.10", "HealthMonitoring");
            string target = Path.Combine(s_commonAppData, "Lantedor Security Center 5.12", "HealthMonitoring");
            try
            {
                Directory.CreateDirectory(Path.Combine(source, "units"));
                File.WriteAllText(Path.Combine(source, "units", "a.cache"), "5.10");
                PersistedCache.Current.Installations.Add(InstallationType.Server, new PersistedCache.InstallationInformation { Version = "5.10" });

                InstallHelper.UpgradeHealthMonitoringCacheFiles(InstallationType.Server);
                File.WriteAllText(Path.Combine(source, "units", "a.cache"), "changed");
                InstallHelper.UpgradeHealthMonitoringCacheFiles(InstallationType.Server);
                InstallHelper.UpgradeHealthMonitoringCacheFiles(InstallationType.Client);

                Assert.Equal("5.10", File.ReadAllText(Path.Combine(target, "units", "a.cache")));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(source), true);
                if (Directory.Exists(target))
                {
                    Directory.Delete(Path.GetDirectoryName(target), true);
                }
            }
        }

        [Fact]
        public void RegistryHelper_CopiesTheNewestOlderBranchWithCommon_MovesValues_AndTellsWhenToUpgrade()
        {
            Seed(Registry.LocalMachine, @"Software\Lantedor\Synergis 2.0\Common", ("SMTPServerPort", 20));
            Seed(Registry.LocalMachine, S25, ("HelpFolder", "help"));
            Seed(Registry.LocalMachine, S25 + @"\Common", ("SMTPServerPort", 25), ("DataStoreBindToMAC", "kept"));
            Seed(Registry.LocalMachine, S25 + @"\DataStore", ("Active", 1), ("BindToMAC", "00-11"));
            Seed(Registry.LocalMachine, @"Software\Lantedor\Synergis 2.9\Controller", ("TelnetPort", 29));
            Seed(Registry.LocalMachine, @"Software\Lantedor\Synergis 4.0\Common", ("SMTPServerPort", 40));

            Assert.True(RegistryHelper.IsUpgradeRequired);
            Assert.True(RegistryHelper.CopyRegistryBranch(true));
            Assert.False(RegistryHelper.IsUpgradeRequired);
            Assert.False(RegistryHelper.CopyRegistryBranch(false));

            Assert.Equal(25, Value(Registry.LocalMachine, S3 + @"\Common", "SMTPServerPort"));
            Assert.Null(Value(Registry.LocalMachine, S3, "HelpFolder"));
            Assert.Null(Value(Registry.LocalMachine, S3 + @"\DataStore", "Active"));
            Assert.Null(Value(Registry.LocalMachine, S3 + @"\Controller", "TelnetPort"));

            string dataStore = S3 + @"\DataStore", common = S3 + @"\Common";
            Assert.True(RegistryHelper.MoveRegistryValue(dataStore, "BindToMAC", common, "DataStoreBindToMAC", false));
            Assert.Equal("00-11", Value(Registry.LocalMachine, dataStore, "BindToMAC"));
            Assert.True(RegistryHelper.MoveRegistryValue(dataStore, "BindToMAC", common, "DataStoreBindToMAC", true));
            Assert.Equal("00-11", Value(Registry.LocalMachine, common, "DataStoreBindToMAC"));
            Assert.False(RegistryHelper.MoveRegistryValue(dataStore, "BindToMAC", common, "DataStoreBindToMAC", true));
        }

        [Fact]
        public void RegistrySettings_LoadThroughTheParser_WithTheUserLanguageFirst()
        {
            Seed(Registry.LocalMachine, S3, ("Language", "fr"), ("AudioFolder", "/audio"));
            Seed(Registry.CurrentUser, S3, ("Language", "de"));
            Seed(Registry.LocalMachine, S3 + @"\Reporting", ("TemplatesPath", "/reports"));
            Seed(Registry.LocalMachine, S3 + @"\Controller", ("Datastore", "ds1"));
            Seed(Registry.LocalMachine, S3 + @"\WatchDog", ("SMTPFilter", 3));
            Seed(Registry.LocalMachine, S3 + @"\Controller\InstalledExtensions\VertX", ("DiscoveryPort", new[] { "4050", "4070" }));
            var reporting = new ReportingConfig();
            var synergis = new SynergisConfig();
            var controller = new ControllerConfig();
            var watchdog = new WDAppConfig();
            var vertx = new VertXExtensionConfig();

            foreach (object config in new object[] { reporting, synergis, controller, watchdog, vertx })
            {
                RegistryAttributeParser.LoadObjectFromRegistry(config);
            }

            Assert.Equal(Path.Combine("/reports", "de", "ReportTemplates.xml"), reporting.TemplateFileFullPath);
            Assert.Equal(Path.Combine("/audio", "AudioFiles-de.xml"), synergis.AudioFileFullPath);
            Assert.Equal(("ds1", 5512), (controller.DataStore, controller.m_iTelnetPort));
            Assert.Equal((3, 5501), (watchdog.m_iSMTPMessageFilter, watchdog.m_iWDPort));
            Assert.Equal(new[] { 4050, 4070 }, vertx.DiscoveryPorts);
        }

        [Fact]
        public void LanguageConfig_SaveDefaultValues_FillsTheMissingHiveOrWritesEnglish()
        {
            Seed(Registry.LocalMachine, S3, ("Language", "fr"));
            var loaded = new LanguageConfig();
            RegistryAttributeParser.LoadObjectFromRegistry(loaded);

            loaded.SaveDefaultValues();

            Assert.Equal("fr", Value(Registry.CurrentUser, S3, "Language"));
            Fresh.Registry();
            new LanguageConfig().SaveDefaultValues();
            Assert.Equal(("en", "en"), ((string)Value(Registry.CurrentUser, S3, "Language"), (string)Value(Registry.LocalMachine, S3, "Language")));
        }
    }
}
