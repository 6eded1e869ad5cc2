using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using Lantedor.Collections.Generic;
using Lantedor.Data;
using Lantedor.Security.Cryptography;
using Lantedor.Synergis.Configuration.Settings.Sections;
using Lantedor.Utils.RegistryUtils;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>010: the maker's library classes, on the rules 001 and 007 rest on.</summary>
    public class LantedorLibrariesTests
    {
        public LantedorLibrariesTests()
        {
            Fresh.Registry();
        }

        [Fact]
        public void CopyKey_CopiesTheSubtreeAndSkipsValuesAHandlerCancels()
        {
            using (RegistryKey source = Registry.LocalMachine.CreateSubKey(@"Software\Lantedor\Synergis 2.9"))
            {
                source.SetValue("Language", "fr");
                source.SetValue("InstallDir", @"C:\Old");
                using (RegistryKey common = source.CreateSubKey(@"Common\Ports"))
                {
                    common.SetValue("Port", 5500, RegistryValueKind.DWord);
                    common.SetValue("Hosts", new[] { "a", "b" }, RegistryValueKind.MultiString);
                }
            }
            string seenKey = null;
            TRegistryHelper.RegistryCopyEventHandler handler = e =>
            {
                if (e.Name == "Language")
                {
                    seenKey = e.Key.Name;
                    e.Cancel = true;
                }
            };

            TRegistryHelper.CopyingValue += handler;
            try
            {
                TRegistryHelper.CopyKey(Registry.LocalMachine, @"Software\Lantedor\Synergis 2.9", @"Software\Lantedor\Synergis 3.0");
            }
            finally
            {
                TRegistryHelper.CopyingValue -= handler;
            }

            using (RegistryKey target = Registry.LocalMachine.OpenSubKey(@"Software\Lantedor\Synergis 3.0"))
            using (RegistryKey ports = target.OpenSubKey(@"Common\Ports"))
            {
                Assert.Null(target.GetValue("Language"));
                Assert.Equal(@"C:\Old", target.GetValue("InstallDir"));
                Assert.Equal(5500, ports.GetValue("Port"));
                Assert.Equal(RegistryValueKind.DWord, ports.GetValueKind("Port"));
                Assert.Equal(new[] { "a", "b" }, (string[])ports.GetValue("Hosts"));
            }
            // The handler sees the target key, where its exclusion list points.
            Assert.Equal(@"hkey_local_machine\software\lantedor\synergis 3.0", seenKey.ToLowerInvariant());
            using (RegistryKey source = Registry.LocalMachine.OpenSubKey(@"Software\Lantedor\Synergis 2.9"))
            {
                Assert.Equal("fr", source.GetValue("Language"));
            }
            Assert.Throws<ArgumentException>(() => TRegistryHelper.CopyKey(Registry.LocalMachine, @"Software\Lantedor\Missing", @"Software\Lantedor\Synergis 3.1"));
        }

        public enum Kind
        {
            Server,
            Client,
        }

        public class Entry
        {
            [XmlElement("root")]
            public string Root { get; set; }

            [XmlElement("version")]
            public string Version { get; set; }
        }

        [XmlRoot("cache")]
        public class Cache
        {
            [XmlElement("versions")]
            public SerializableDictionary<Kind, Entry> Installations { get; set; }

            [XmlElement("setup")]
            public bool IsSetup { get; set; }
        }

        private static Cache RoundTrip(Cache cache)
        {
            var serializer = new XmlSerializer(typeof(Cache));
            var writer = new StringWriter();
            serializer.Serialize(writer, cache);
            return (Cache)serializer.Deserialize(new StringReader(writer.ToString()));
        }

        [Fact]
        public void SerializableDictionary_RoundTripsThroughXmlSerializerAndLeavesTheNextElement()
        {
            var cache = new Cache { Installations = new SerializableDictionary<Kind, Entry>(), IsSetup = true };
            cache.Installations.Add(Kind.Server, new Entry { Root = @"C:\SC", Version = "5.11" });
            cache.Installations.Add(Kind.Client, new Entry { Root = @"C:\Client", Version = "5.10" });

            Cache read = RoundTrip(cache);

            Assert.Equal(2, read.Installations.Count);
            Assert.True(read.Installations.TryGetValue(Kind.Client, out Entry client));
            Assert.Equal(@"C:\Client", client.Root);
            Assert.Equal("5.11", read.Installations[Kind.Server].Version);
            Assert.True(read.IsSetup);

            Cache empty = RoundTrip(new Cache { Installations = new SerializableDictionary<Kind, Entry>(), IsSetup = true });
            Assert.Empty(empty.Installations);
            Assert.True(empty.IsSetup);
        }

        private static string Decrypt(string raw, byte[] key)
        {
            byte[] bytes = Convert.FromBase64String(raw);
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                byte[] iv = new byte[16];
                Array.Copy(bytes, iv, 16);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 16, bytes.Length - 16));
                }
            }
        }

        [Fact]
        public void EncryptedPassword_StoresACipherTextOnlyItsKeyOpens()
        {
            var password = new EncryptedPassword { DecryptedPassword = "S3cret!" };
            Assert.NotEqual("S3cret!", password.RawPassword);
            Assert.DoesNotContain("S3cret!", Encoding.UTF8.GetString(Convert.FromBase64String(password.RawPassword)));

            byte[] keyA = new byte[32];
            byte[] keyB = new byte[32];
            keyB[0] = 1;
            string rawA = new AesEncryptor(keyA).Encrypt("S3cret!");
            string rawB = new AesEncryptor(keyB).Encrypt("S3cret!");
            Assert.Equal("S3cret!", Decrypt(rawA, keyA));
            Assert.Equal("S3cret!", Decrypt(rawB, keyB));
            string wrong;
            try
            {
                wrong = Decrypt(rawB, keyA);
            }
            catch (CryptographicException)
            {
                wrong = null;
            }
            Assert.NotEqual("S3cret!", wrong);
        }

        [Fact]
        public void GetBackupFilename_NamesTheFileAfterTheDatabaseAndTheTime()
        {
            DateTime before = DateTime.Now.AddSeconds(-1);
            string timed = TSqlDatabaseHelper.GetBackupFilename("server", "backups", "Directory", true);
            DateTime after = DateTime.Now.AddSeconds(1);

            Assert.Equal("backups", Path.GetDirectoryName(timed));
            string name = Path.GetFileName(timed);
            Assert.StartsWith("Directory_", name);
            Assert.EndsWith(".bak", name);
            DateTime stamp = DateTime.ParseExact(name.Substring(10, 15), "yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
            Assert.InRange(stamp, before.AddSeconds(-1), after);

            Assert.Equal(Path.Combine("backups", "Directory.bak"), TSqlDatabaseHelper.GetBackupFilename("server", "backups", "Directory", false));
            Assert.Equal(Path.Combine("backups", "Dir_ectory.bak"), TSqlDatabaseHelper.GetBackupFilename("server", "backups", "Dir/ectory", false));
        }
    }
}
