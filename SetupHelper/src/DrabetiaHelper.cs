/*
 * Asks a local notification service over HTTPS whether an update matching a given version is
 * offered. The static constructor builds one shared HttpClient rooted at BaseUri.
 * GetUpdateNotificationsAsync fetches the notification list and keeps only update entries.
 * IsSecurityCenterUpdateAvailableAsync then searches those entries for a SecurityCenterSr or
 * SecurityCenterCu entry with the requested version, and turns any exception thrown while fetching
 * or parsing into a false answer.
 */
namespace SetupHelper
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Security;
    using System.Threading.Tasks;

    using Newtonsoft.Json;

    public static class DrabetiaHelper
    {
        #region Constants and Fields

        /// <summary>
        /// Read only once, when the static constructor sets BaseAddress; assigning it later does
        /// not change the already-built client.
        /// </summary>
        private static string BaseUri = @"https://localhost:4595/";

        /// <summary>
        /// Created once in the static constructor and shared by every request, so all calls go
        /// through the same handler.
        /// </summary>
        private static readonly HttpClient HttpClient;

        #endregion

        #region Constructors and Destructors

        static DrabetiaHelper()
        {
            var handler = new WebRequestHandler();
            handler.ServerCertificateValidationCallback += (sender, cert, chain, error) => { return true; };
            HttpClient = new HttpClient(handler) { BaseAddress = new Uri(BaseUri) };
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Returns true only when the service lists a SecurityCenterSr or SecurityCenterCu update
        /// whose Version equals the argument ignoring case; a null version throws before any
        /// request is sent.
        /// </summary>
        public static async Task<bool> IsSecurityCenterUpdateAvailableAsync(string version)
        {
            if (version == null) 
                throw new ArgumentNullException("version");

            IEnumerable<UpdateNotification> updateNotifications;

            // Any exception from the request, reading the body or deserialization is swallowed
            // here and reported as no update available.
            try
            {
                updateNotifications = await GetUpdateNotificationsAsync();
            }
            catch (Exception)
            {
                return false;
            }

            // Example: version "5.10" matches an entry of type SecurityCenterCu with Version
            // "5.10"; the same version on a Patroller entry does not.
            return updateNotifications.Any(x => ((x.UpdateType == UpdateType.SecurityCenterSr || x.UpdateType == UpdateType.SecurityCenterCu) && x.Version.Equals(version, StringComparison.InvariantCultureIgnoreCase)));
        }

        #endregion

        #region Methods

        /// <summary>
        /// A non-success status returns an empty sequence, so the caller's Any yields false without
        /// an exception.
        /// </summary>
        private static async Task<IEnumerable<UpdateNotification>> GetUpdateNotificationsAsync()
        {
            var updateNotificationUri = "api/v1/Notifications";
            var response = await HttpClient.GetAsync(updateNotificationUri);

            if (!response.IsSuccessStatusCode)
            {
                return Enumerable.Empty<UpdateNotification>();
            }

            var responseString = await response.Content.ReadAsStringAsync();
            // Enum properties are filled by Newtonsoft's default enum handling, which accepts the
            // numeric values declared below.
            var updateNotifications = JsonConvert.DeserializeObject<UpdateNotification[]>(responseString);

            // Only entries whose Type is Update are kept; ToList materializes the filtered list.
            return updateNotifications.Where(x => x.Type == NotificationType.Update).ToList();
        }

        #endregion

        public class UpdateNotification
        {
            public string Title { get; set; }
            public NotificationType Type { get; set; }
            public string Version { get; set; }
            public UpdateType UpdateType { get; set; }
            public DateTime Timestamp { get; set; }
        }

        public enum NotificationType
        {
            None = 0,
            Update = 1
        }

        public enum UpdateType
        {
            None = 0,
            LantedorUpdateService = 100000,
            LantedorSelfUpdater = 100001,
            SystemAvailabilityMonitor = 200000,
            /// <summary>
            /// Only these two values count as a match in IsSecurityCenterUpdateAvailableAsync; the
            /// other values are deserialized but ignored.
            /// </summary>
            SecurityCenterSr = 300000,
            SecurityCenterCu = 300001,
            SecurityCenterSdk = 400000,
            SecurityCenterMobile = 500000,
            Patroller = 600000,
            Softwire = 700000,
            DecisionSupportSystem = 800000,
            Windows = 900000,
            Firmware = 1000000,
            StreamvaultControlPanel = 1100000,
        }
    }
}
