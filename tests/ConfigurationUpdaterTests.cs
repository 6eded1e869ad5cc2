using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using ConfigurationUpdater.Constants_and_Enums;
using ConfigurationUpdater.Installer;
using ConfigurationUpdater.Interfaces;
using ConfigurationUpdater.Updater;
using ConfigurationUpdater.Upgrades.Video;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 001: deploy and upgrade of the configuration files. Each job runs in a fresh application
    /// domain, as in a new installer process: FileManager and LogManager are process-wide and the
    /// first use of each wins.
    /// </summary>
    public class ConfigurationUpdaterTests : IDisposable
    {
        private const string Current = "5.12.0.0";
        private readonly AppDomain m_domain = AppDomain.CreateDomain("001 job", null,
            new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(typeof(Job).Assembly.Location) });
        private readonly Job m_job;
        private readonly string m_source = Fresh.Folder();
        private readonly string m_target = Fresh.Folder();

        public ConfigurationUpdaterTests()
        {
            m_job = (Job)m_domain.CreateInstanceAndUnwrap(typeof(Job).Assembly.FullName, typeof(Job).FullName);
            Directory.CreateDirectory(Path.Combine(m_source, "ConfigurationFiles"));
            Directory.CreateDirectory(Path.Combine(m_target, "ConfigurationFiles"));
        }

        public void Dispose()
        {
            AppDomain.Unload(m_domain);
        }

        /// <summary>The installer's calls into 001, made inside the job's own domain.</summary>
        public sealed class Job : MarshalByRefObject, ILogger
        {
            private readonly StringBuilder m_log = new StringBuilder();

            public string Log => m_log.ToString();

            public void Trace(string message)
            {
                m_log.AppendLine(message);
            }

            public void Deploy(string target, InstallationType type, SynergisSettingsInstallationOption option)
            {
                new SynergisConfigurationInstaller(new ConfigurationInstallationInfo(target, type, option), this).DeployConfiguration();
            }

            public void Upgrade(InstallationType type, string source, string sourceVersion, string target, string targetVersion = null)
            {
                var info = new ConfigurationFilesUpdateInfo((source, new Version(sourceVersion)),
                    (target, targetVersion == null ? null : new Version(targetVersion)), type);
                IConfigurationFilesUpdater updater = new ConfigurationFilesUpdater(info, this);
                updater.ProcessUpgrades();
            }

            public void Backup(string fileName, string installationFolder)
            {
                VideoUpgradesHelper.BackupAppConfigValuesToGconfig(fileName, installationFolder, Trace);
            }
        }

        private static void Write(string folder, string file, string xml)
        {
            File.WriteAllText(Path.Combine(folder, file), xml);
        }

        private static string Files(string folder)
        {
            return string.Join(",", Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
        }

        /// <summary>The attribute values (or element names) an XPath finds in a file, joined by "|".</summary>
        private static string Values(string folder, string file, string xpath)
        {
            var found = (IEnumerable)XDocument.Load(Path.Combine(folder, file)).XPathEvaluate(xpath);
            return string.Join("|", found.Cast<XObject>().Select(o => o is XAttribute a ? a.Value : ((XElement)o).Name.LocalName));
        }

        private string Target(string file, string xpath) => Values(Path.Combine(m_target, "ConfigurationFiles"), file, xpath);

        private string Recorded(string type) => Target("ConfigurationFilesVersion.xml", $"//ConfigurationFileVersion[@InstallationType='{type}']/@Version");

        [Fact]
        public void DeployConfiguration_DirectoryServer_WritesTheDefaultsOfItsTypeAndRecordsTheVersion()
        {
            m_job.Deploy(m_target, InstallationType.DirectoryServer, SynergisSettingsInstallationOption.DeployNewSettings);

            Assert.Equal("App.ConfigTool.config,App.SecurityDesk.config,ConfigurationFilesVersion.xml,GeneralSettings.gconfig,"
                + "LantedorServer.PersistentServices.gconfig,MediaGateway.gconfig", Files(Path.Combine(m_target, "ConfigurationFiles")));
            Assert.Equal("DirectoryDomain", Target("LantedorServer.PersistentServices.gconfig", "//add/@serviceDomainId"));
            Assert.Equal("privilegeAuthority.claims.json", Files(m_target));
            Assert.Equal(Current, Recorded("DirectoryServer"));
        }

        [Fact]
        public void DeployConfiguration_ServerKeepingSettings_AddsMissingFilesAndRewritesOnlyItsPersistentServices()
        {
            string cfg = Path.Combine(m_target, "ConfigurationFiles");
            Write(cfg, "GeneralSettings.gconfig", "<configuration><tlsChannel policy='TrustedOnly'/></configuration>");
            Write(cfg, "ExtensionServer.PersistentServices.gconfig", "<configuration><staticServiceLoader><serviceDomains><add serviceDomainId='Old'/></serviceDomains></staticServiceLoader></configuration>");

            m_job.Deploy(m_target, InstallationType.Server, SynergisSettingsInstallationOption.KeepExistingSettings);

            Assert.Equal("TrustedOnly", Target("GeneralSettings.gconfig", "//tlsChannel/@policy"));
            Assert.Equal("", Target("ExtensionServer.PersistentServices.gconfig", "//add"));
            // The Extension Server's document also stands as the directory server's file.
            Assert.Equal("", Target("LantedorServer.PersistentServices.gconfig", "//add"));
            Assert.True(File.Exists(Path.Combine(cfg, "MediaGateway.gconfig")));
            Assert.Equal("", Files(m_target));
            Assert.Equal(Current, Recorded("Server"));
        }

        [Fact]
        public void ProcessUpgrades_ServerFrom55_AppliesEveryStepToTheWrittenFiles()
        {
            string cfg = Path.Combine(m_source, "ConfigurationFiles");
            Write(cfg, "GeneralSettings.gconfig", "<configuration><mediaPlayer><dimensionOverrides>"
                + "<dimensionOverride compression='VCSH264' viewableWidth='1920'><cropping top='4'/></dimensionOverride>"
                + "</dimensionOverrides></mediaPlayer><hardwareAcceleration maxCudaDecodersPerDevice='49' maxQuickSyncDecoders='4'/>"
                + "<MailServer UseSSL='true'/></configuration>");
            Write(cfg, "MediaGateway.gconfig", @"<configuration><MediaGateway ExportFolder='D:\Export'/></configuration>");
            Write(cfg, "App.SecurityDesk.config", "<configuration><configSections/><Presentation/></configuration>");
            Write(cfg, "ExtensionServer.PersistentServices.gconfig", "<configuration><staticServiceLoader><serviceDomains><add serviceDomainId='Old'/></serviceDomains></staticServiceLoader></configuration>");
            Write(cfg, "LantedorServer.PersistentServices.gconfig", "<configuration><staticServiceLoader><serviceDomains><add serviceDomainId='DirectoryDomain'/></serviceDomains></staticServiceLoader></configuration>");
            File.WriteAllText(Path.Combine(m_source, "fingerprintEddsa.bin"), "key");

            m_job.Upgrade(InstallationType.Server, m_source, "5.5.0.0", m_target);

            // 5.6 adds the MJPEG and MXPEG overrides, whose viewableSize 5.9 turns into aspectRatio;
            // 5.8 drops the cropped 1920 H.264 override and the old decoder limits; 5.10.4 replaces UseSSL.
            Assert.Equal("LantedorMjpeg|LantedorMxpeg", Target("GeneralSettings.gconfig", "//dimensionOverride/@compression"));
            Assert.Equal("640|640", Target("GeneralSettings.gconfig", "//dimensionOverride/aspectRatio/@numerator"));
            Assert.Equal("", Target("GeneralSettings.gconfig", "//viewableSize"));
            Assert.Equal("true", Target("GeneralSettings.gconfig", "//macroAgent/@evaluateIntegrityLevelNeeds"));
            Assert.Equal("-1|-1", Target("GeneralSettings.gconfig", "//hardwareAcceleration/@*"));
            Assert.Equal("Auto", Target("GeneralSettings.gconfig", "//MailServer/@*"));
            Assert.Equal(@"D:\Export", Target("MediaGateway.gconfig", "//MediaGateway/@*"));
            Assert.Equal("", Target("MediaGateway.gconfig", "//@ExportFolder"));
            Assert.Equal("Alarms", Target("App.SecurityDesk.config", "//configSections/section/@name"));
            Assert.Equal("false", Target("App.SecurityDesk.config", "//Presentation/@DisplayFederationArrow"));
            // The server's persistent services come from the default, also under the directory server's name.
            Assert.Equal("", Target("ExtensionServer.PersistentServices.gconfig", "//add"));
            Assert.Equal("", Target("LantedorServer.PersistentServices.gconfig", "//add"));
            Assert.Equal("key", File.ReadAllText(Path.Combine(m_target, "fingerprintEddsa.bin")));
            Assert.Equal(Current, Recorded("Server"));
        }

        [Theory]
        [InlineData(InstallationType.Client, "App.ConfigTool.config,App.SecurityDesk.config,ConfigurationFilesVersion.xml,GeneralSettings.gconfig,Language.xml", "")]
        [InlineData(InstallationType.StratocastClient, "ConfigurationFilesVersion.xml,GeneralSettings.gconfig", "Cloud")]
        [InlineData(InstallationType.DirectoryServer, "App.ConfigTool.config,App.SecurityDesk.config,ConfigurationFilesVersion.xml,Custom.gconfig,"
            + "GeneralSettings.gconfig,Language.xml,LantedorServer.PersistentServices.gconfig,MediaGateway.gconfig", "")]
        public void ProcessUpgrades_From59_KeepsAndSkipsTheFilesOfEachType(InstallationType type, string files, string branding)
        {
            string cfg = Path.Combine(m_source, "ConfigurationFiles");
            Write(cfg, "GeneralSettings.gconfig", "<configuration><MailServer UseSSL='true'/></configuration>");
            Write(cfg, "Language.xml", "<language name='fr'/>");
            Write(cfg, "Custom.gconfig", "<configuration/>");
            Write(cfg, "ExtensionServer.PersistentServices.gconfig", "<configuration/>");
            Write(cfg, "LantedorServer.PersistentServices.gconfig", "<configuration/>");

            m_job.Upgrade(type, m_source, "5.9.0.0", m_target);

            Assert.Equal(files, Files(Path.Combine(m_target, "ConfigurationFiles")));
            Assert.Equal("Auto", Target("GeneralSettings.gconfig", "//MailServer/@SslOption"));
            Assert.Equal(branding, Target("GeneralSettings.gconfig", "//ApplicationVisuals/@branding"));
            Assert.Equal(Current, Recorded(type.ToString()));
        }

        [Fact]
        public void ProcessUpgrades_FromBelow54_CarriesTheFilesOverUnchanged()
        {
            string cfg = Path.Combine(m_source, "ConfigurationFiles");
            Write(cfg, "GeneralSettings.gconfig", "<configuration><MailServer UseSSL='true'/></configuration>");
            Write(cfg, "Custom.gconfig", "<configuration/>");

            m_job.Upgrade(InstallationType.Client, m_source, "5.3.0.0", m_target);

            Assert.Contains("Upgrade from 5.3.0.0 not supported.", m_job.Log);
            Assert.Equal("true", Target("GeneralSettings.gconfig", "//MailServer/@*"));
            Assert.True(File.Exists(Path.Combine(m_target, "ConfigurationFiles", "Custom.gconfig")));
            Assert.Equal(Current, Recorded("Client"));
        }

        [Fact]
        public void VideoUpgradesHelper_BacksUpTheGcSettingsAndTheUpgradeRestoresThem()
        {
            Write(m_source, "LantedorRedirector.exe.config", "<configuration><runtime><gcServer enabled='true'/><gcConcurrent enabled='false'/></runtime></configuration>");
            Write(m_source, "LantedorMediaRouter.exe.config", "<configuration><runtime><gcConcurrent enabled='true'/></runtime></configuration>");
            Write(m_target, "LantedorRedirector.exe.config", "<configuration/>");
            Write(m_target, "LantedorServerHost.exe.config", "<configuration><runtime/></configuration>");

            m_job.Backup("LantedorRedirector.exe.config", m_source);
            m_job.Backup("LantedorMediaRouter.exe.config", m_source);
            string cfg = Path.Combine(m_source, "ConfigurationFiles");
            Assert.Equal("True|False", Values(cfg, "GeneralSettings.gconfig", "/configuration/redirector/@*"));
            Assert.Equal("False|True", Values(cfg, "MediaRouter.gconfig", "/configuration/applicationConfiguration/@*"));

            m_job.Upgrade(InstallationType.Server, m_source, Current, m_target);

            Assert.Equal("gcServer", Values(m_target, "LantedorRedirector.exe.config", "/configuration/runtime/*[@enabled='true']"));
            // No media router config in the new folder: the server host's is taken and saved under its name.
            Assert.Equal("gcConcurrent", Values(m_target, "LantedorMediaRouter.exe.config", "/configuration/runtime/*[@enabled='true']"));
        }

        [Fact]
        public void ProcessUpgrades_RunsOnlyTheStepsAfterTheSourceUpToTheTarget()
        {
            Write(Path.Combine(m_source, "ConfigurationFiles"), "GeneralSettings.gconfig", "<configuration><mediaPlayer><dimensionOverrides>"
                + "<dimensionOverride compression='vcsh264' viewableWidth='1920'><cropping top='4'/><viewableSize width='320' height='240'/></dimensionOverride>"
                + "</dimensionOverrides></mediaPlayer><MailServer UseSSL='true'/></configuration>");

            m_job.Upgrade(InstallationType.Client, m_source, "5.8.0.0", m_target, "5.9.0.0");

            // 5.8 is the source (its removal of the override is not redone), 5.9 is the target and runs, 5.10.4 does not.
            Assert.Equal("vcsh264", Target("GeneralSettings.gconfig", "//dimensionOverride/@compression"));
            Assert.Equal("320", Target("GeneralSettings.gconfig", "//aspectRatio/@numerator"));
            Assert.Equal("true", Target("GeneralSettings.gconfig", "//MailServer/@*"));
        }

        [Fact]
        public void ConfigurationFilesVersions_Save_MergesTheTargetsEntriesAndKeepsThisRunsVersion()
        {
            Write(Path.Combine(m_target, "ConfigurationFiles"), "ConfigurationFilesVersion.xml",
                "<ConfigurationFilesVersions><Versions><ConfigurationFileVersion InstallationType='Client' Version='5.9.0.0'/>"
                + "<ConfigurationFileVersion InstallationType='Server' Version='5.5.0.0'/></Versions></ConfigurationFilesVersions>");

            ConfigurationFilesVersions.Initialize(m_source, m_target);
            ConfigurationFilesVersions.Instance.SetVersion(InstallationType.Server, new Version(Current));
            ConfigurationFilesVersions.Instance.Save();

            Assert.Equal(Current, Recorded("Server"));
            Assert.Equal("5.9.0.0", Recorded("Client"));
        }
    }
}
