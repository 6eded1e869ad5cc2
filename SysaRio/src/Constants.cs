/*
 * Mutable static strings for calling the Drabetia service: base address, relative endpoint paths,
 * token request body template, and authentication scheme name.
 */
using System;

namespace SysaRio
{
    public class Constants
    {
        public static String DrabetiaBaseUri = "https://localhost:4595/";
        public static String DrabetiaNotifyScInstallationCompleteUri = "api/v4/Master/ScInstallationComplete";
        public static String DrabetiaGetTokenUri = "Token";
        /// <summary>
        /// Form-encoded password-grant body; {0} is a composite-format slot for the password.
        /// </summary>
        public static String DrabetiaDefaultTokenPayloadData = "username=username&password={0}&grant_type=password";
        public static String DrabetiaDefaultPassword = null;
        public static String DrabetiaAuthenticationSchema = "ScAuthentication";
        public static String DrabetiaPassword = "<DRABETIA_PASSWORD>";
    }
}
