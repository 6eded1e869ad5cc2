using System.IO;
using System.Linq;
using System.Xml.Linq;
using Lantedor.Installation;
using Xunit;

namespace Tests
{
    /// <summary>007: InstallHelper, created and called as the installer does.</summary>
    public class InstallationTests
    {
        public InstallationTests()
        {
            Fresh.Registry();
        }

        [Fact]
        public void InstallSynergisSettings_DeploysTheServerDefaultsIntoConfigurationFiles()
        {
            // The folder holding InstallHelper.dll is the installation root; the installer lays
            // an empty ConfigurationFiles folder there.
            string configurationFiles = Path.Combine(Path.GetDirectoryName(typeof(InstallHelper).Assembly.Location), "ConfigurationFiles");
            if (Directory.Exists(configurationFiles))
            {
                Directory.Delete(configurationFiles, true);
            }
            Directory.CreateDirectory(configurationFiles);

            using (var installHelper = new InstallHelper())
            {
                Assert.Equal(0, installHelper.InstallSynergisSettings("Server", "DeployNewSettings"));
            }

            Assert.True(File.Exists(Path.Combine(configurationFiles, "GeneralSettings.gconfig")));
            // A Server takes the extension server's persistent services as its own.
            Assert.Equal(XDocument.Load(Path.Combine(configurationFiles, "ExtensionServer.PersistentServices.gconfig")).ToString(),
                XDocument.Load(Path.Combine(configurationFiles, "LantedorServer.PersistentServices.gconfig")).ToString());
            XElement version = XDocument.Load(Path.Combine(configurationFiles, "ConfigurationFilesVersion.xml")).Descendants("ConfigurationFileVersion").Single();
            Assert.Equal("Server", (string)version.Attribute("InstallationType"));
            Assert.Equal(Lantedor.Synergis.Common.Config.Define.Product.ProductVersion, (string)version.Attribute("Version"));
        }
    }
}
