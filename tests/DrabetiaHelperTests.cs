using System;
using System.Threading.Tasks;
using SetupHelper;
using Xunit;

namespace Tests
{
    /// <summary>009: the update check against the update-service stand-in (stubs/UpdateService).</summary>
    public class DrabetiaHelperTests
    {
        [Fact]
        public async Task IsSecurityCenterUpdateAvailable_NamesOnlySrAndCuUpdates()
        {
            const string notifications = @"[
                { ""Title"": ""SR"", ""Type"": 1, ""Version"": ""5.12.1.0"", ""UpdateType"": 300000, ""Timestamp"": ""2026-11-02T00:00:00Z"" },
                { ""Title"": ""CU"", ""Type"": 1, ""Version"": ""5.12.0.3"", ""UpdateType"": 300001, ""Timestamp"": ""2026-11-20T00:00:00Z"" },
                { ""Title"": ""SDK"", ""Type"": 1, ""Version"": ""5.12.2.0"", ""UpdateType"": 400000, ""Timestamp"": ""2026-11-21T00:00:00Z"" },
                { ""Title"": ""notice"", ""Type"": 0, ""Version"": ""5.13.0.0"", ""UpdateType"": 300000, ""Timestamp"": ""2026-12-01T00:00:00Z"" }
            ]";
            using (new UpdateServiceProcess(notifications))
            {
                Assert.True(await DrabetiaHelper.IsSecurityCenterUpdateAvailableAsync("5.12.1.0"));
                Assert.True(await DrabetiaHelper.IsSecurityCenterUpdateAvailableAsync("5.12.0.3"));
                Assert.False(await DrabetiaHelper.IsSecurityCenterUpdateAvailableAsync("5.12.2.0"));
                Assert.False(await DrabetiaHelper.IsSecurityCenterUpdateAvailableAsync("5.13.0.0"));
            }
        }

        [Fact]
        public async Task IsSecurityCenterUpdateAvailable_ServiceDown_IsFalse()
        {
            Assert.False(await DrabetiaHelper.IsSecurityCenterUpdateAvailableAsync("5.12.1.0"));
        }

        [Fact]
        public async Task IsSecurityCenterUpdateAvailable_NullVersion_Throws()
        {
            await Assert.ThrowsAsync<ArgumentNullException>(() => DrabetiaHelper.IsSecurityCenterUpdateAvailableAsync(null));
        }
    }
}
