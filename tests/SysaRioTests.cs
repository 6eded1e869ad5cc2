using System;
using System.IO;
using System.Net.Http;
using SysaRio;
using Xunit;

namespace Tests
{
    /// <summary>006: the update-service client against the stand-in (stubs/UpdateService).</summary>
    public class SysaRioTests
    {
        private static readonly InstallationArguments s_arguments = new InstallationArguments
        {
            IsPasswordSet = true,
            Password = "secret",
            CollectionPolicy = 2,
            InstallationError = InstallationErrorCode.FiveSixAutoVuUnsupported
        };

        [Fact]
        public void NotifyScInstallationCompleteWithPassword_PostsTheArgumentsAsJson()
        {
            using (var service = new UpdateServiceProcess("[]"))
            using (var client = new Client())
            {
                client.NotifyScInstallationCompleteWithPassword(s_arguments);

                Assert.Equal(
                    new[] { "{\"IsPasswordSet\":true,\"Password\":\"secret\",\"CollectionPolicy\":2,\"CheckForUpdates\":null,\"InstallationError\":1,\"IsScDrabetiaIntegrationEnabled\":null}" },
                    File.ReadAllLines(service.RecordFile));
            }
        }

        [Fact]
        public void NotifyScInstallationCompleteWithPassword_ServiceDown_IsACommunicationFailure()
        {
            using (var client = new Client())
            {
                var ex = Assert.Throws<DrabetiaCommunicationException>(() => client.NotifyScInstallationCompleteWithPassword(s_arguments));

                Assert.IsType<HttpRequestException>(ex.InnerException);
            }
        }

        [Fact]
        public void NotifyScInstallationCompleteWithPassword_Refused_CarriesTheStatusInAnApiException()
        {
            string schema = Constants.DrabetiaAuthenticationSchema;
            Constants.DrabetiaAuthenticationSchema = "Basic";
            try
            {
                using (var service = new UpdateServiceProcess("[]"))
                using (var client = new Client())
                {
                    var ex = Assert.Throws<DrabetiaApiException>(() => client.NotifyScInstallationCompleteWithPassword(s_arguments));

                    Assert.Equal(401, ex.HttpCode);
                    Assert.False(File.Exists(service.RecordFile));
                }
            }
            finally
            {
                Constants.DrabetiaAuthenticationSchema = schema;
            }
        }
    }
}
