/*
 * Detects and enables optional Windows features for an installer host, and reports outcomes
 * through host properties rather than return values. Detect methods read WMI, the registry or the
 * OS version. They set a feature's _INSTALLED property to "1" or "0" and write its _STATUS text
 * when found, or mark it not required on embedded systems. Install methods build dism.exe
 * arguments and hand them to InstallWindowsFeatureDism. That method runs dism, maps the exit code
 * onto the same property pair and WINFEATURE_NEEDS_REBOOT, and appends failure or reboot notes to
 * a file in the host log directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace Lantedor.Installers.WindowsFeatureInstaller
{
    /// <summary>
    /// This class provides Windows feature enabling util functions.
    /// </summary>
    public class WindowsFeatureEnabler
    {
        #region Constants

        /// <summary>
        /// Detail errors file
        /// </summary>
        private const string WindowsFeaturesErrorMsgsFile = "WindowsFeaturesErrors.txt";

        /// <summary>
        /// WindowsFeatureInstaller string constants
        /// </summary>
        private const string FeatureInstallSuccessNeedReboot = "Installation succeeded and needs reboot to complete.";
        /// <summary>
        /// Log texts, one per outcome branch of InstallWindowsFeatureDism, written after a
        /// "&lt;display name&gt;: " prefix. They go only to the host log; the _STATUS properties
        /// receive resolved string IDs instead.
        /// </summary>
        private const string FeatureInstallSuccessNoReboot = "Installation succeeded and does not need reboot.";
        private const string FeatureInstallFailureNeedReboot = "Installation failed and needs reboot to complete.";
        private const string FeatureInstallFailureNoReboot = "Installation failed and does not need reboot.";
        private const string FeatureInstallTimeout = "Installation timeout.";
        private const string FeatureInstallNoChange = "Installation: No change - Already installed.";
        private const string FeatureInstallOtherError = "Installation: Other error";

        /// <summary>
        /// Win32_ServerFeature ID that DetectServerMediaFoundation passes to HasServerFeatureById.
        /// </summary>
        private const int SERVER_MEDIA_FOUNDATION = 467;
        /// <summary>
        /// Timeouts are milliseconds handed to Process.WaitForExit: 1,800,000 ms is 30 minutes.
        /// Once the limit passes, the install is reported as failed.
        /// </summary>
        private const int SMfTimeout = 1800000; //30 minutes
        /// <summary>
        /// Win32_ServerFeature ID that DetectDesktopExperience checks on systems older than version
        /// 10.
        /// </summary>
        private const int DESKTOP_EXPERIENCE_ID = 35;
        /// <summary>
        /// Desktop Experience gets 3,600,000 ms, twice the limit of the other features.
        /// </summary>
        private const int DETimeout = 3600000; //60 minutes
        private const int WMpTimeout = 1800000; //30 minutes
        private const int MsmqTimeout = 1800000; //30 minutes
        #endregion

        #region Private methods

        /// <summary>
        /// Check if WMI provider returns server feature.
        /// </summary>
        /// <param name="suiteExtension"></param>
        /// <param name="roleId"></param>
        /// <returns></returns>
        private static bool HasServerFeatureById(ISuiteExtension suiteExtension, UInt32 roleId)
        {
            // Scans every Win32_ServerFeature instance and stops at the first whose ID equals
            // roleId. Both no match and a ManagementException yield false, so a WMI failure reads
            // as "not installed". Other exceptions, such as one from unboxing ID, reach the
            // caller, whose own catch logs them.
            bool isInstalled = false;
            try
            {
                var serverFeaturesManagement = new ManagementClass("Win32_ServerFeature");

                foreach (ManagementObject f in serverFeaturesManagement.GetInstances())
                {
                    // The indexer returns a boxed object; the cast unboxes it and requires the
                    // stored value to be a UInt32.
                    if ((UInt32)f["ID"] == roleId)
                    {
                        isInstalled = true;
                        break;
                    }
                }
            }
            catch (ManagementException)
            {
                // Only logged; isInstalled keeps its initial false.
                suiteExtension.LogInfo("HasServerFeatureById: ManagementException");
            }

            return isInstalled;
        }

        /// <summary>
        /// NOTE:
        /// "<FeatureName>_INSTALLED" will be set to "1" if feature is enabled or wasn't required.
        /// "<FeatureName>_INSTALLED" will be set to "0" if the configuration fails for any reason.
        /// We use value "1" or "0" (string) to be able to use custom condition to decide if we run the installer.
        /// While this property can contains two value INSTALLED and INSTALLED_FAILED, it would not be able
        /// to be used with custom condition.
        /// </summary>
        // In case a Windows feature is not detected by any of the existing Windows feature detecting functions,
        // use this function to detect it.
        private static bool DetectWindowsFeature(ISuiteExtension suiteExtension, string featureName)
        {
            // Returns true only when some Win32_OptionalFeature instance has exactly this Name and
            // an InstallState of 1. Name is matched with object.Equals, so the comparison is
            // ordinal and case-sensitive, and a null Name simply fails to match. Any exception,
            // including a failed unboxing of InstallState, is logged and treated as not installed.
            try
            {
                var optionalFeaturesManagement = new ManagementClass("Win32_OptionalFeature");

                if (optionalFeaturesManagement.GetInstances()
                                .Cast<ManagementObject>()
                                .Where(feature => {
                                                    return object.Equals(feature["Name"], featureName);
                                                  })
                                .Any(feature =>  (UInt32)feature["InstallState"] == 1))
                {
                    suiteExtension.LogInfo(featureName + " is already installed.");
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Falls through, so both a failed query and an absent feature log "is not
                // installed" and return false.
                suiteExtension.LogInfo("DetectWindowsFeature: " + ex.Message);
            }

            suiteExtension.LogInfo(featureName + " is not installed.");
            return false;
        }

        /// <summary>
        /// Write feature install failed error message to log dir.
        /// </summary>
        /// <param name="suiteExtension"></param>
        /// <param name="filename"></param>
        /// <param name="message"></param>
        /// <returns>bool</returns>
        private static bool WriteErrorToFile(ISuiteExtension suiteExtension, string filename, string message)
        {
            // Appends one line to filename inside the host's ISLogDir folder, or inside the temp
            // folder when that property is null, empty or whitespace. Any exception, whether from
            // the host call, the path or the write, is swallowed and reported as false, and the
            // caller decides whether to log it.
            StreamWriter writer = null;
            try
            {
                string logDir;
                logDir = suiteExtension.get_Property("ISLogDir");
                if (String.IsNullOrWhiteSpace(logDir))
                {
                    logDir = Path.GetTempPath();
                }
                string detailsFilePath = Path.Combine(logDir, filename);
                // Append mode creates the file if absent and otherwise adds to it, so lines from
                // several features accumulate in one file.
                writer = new StreamWriter(detailsFilePath, true);
                writer.WriteLine(message);
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // Closing in finally flushes and releases the file even when WriteLine throws.
                if (writer != null) writer.Close();
            }

            return true;
        }

        /// <summary>
        /// Check if the OS is a desktop OS, query registry for installation type.
        /// </summary>
        /// <param name="suiteExtension"></param>
        /// <returns>bool</returns>
        private static bool IsWindowsClientOs(ISuiteExtension suiteExtension)
        {
            // True only when InstallationType under CurrentVersion is exactly "Client" (ordinal,
            // case-sensitive). A missing key, missing value or non-string value leaves it false.
            // Registry access errors are not caught here.
            bool isClientOs = false;
            // The 64-bit view is opened explicitly so that a 32-bit process reads the native key
            // rather than the WOW6432Node redirection; the two methods below do the same.
            using (RegistryKey view64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using RegistryKey versionKey = view64.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                string installType = versionKey?.GetValue("InstallationType") as string;
                if (installType != null && installType.Equals("Client"))
                {
                    isClientOs = true;
                }
            }
            suiteExtension.LogInfo(string.Format("IsWindowsClientOs: {0}", isClientOs));
            return isClientOs;
        }

        /// <summary>
        /// Check if the OS is an embedded OS by checking the registry.
        /// </summary>
        /// <param name="suiteExtension"></param>
        /// <returns></returns>
        private static bool IsEmbedded(ISuiteExtension suiteExtension)
        {
            // Case-sensitive substring test on ProductName. Any edition containing "Embedded"
            // counts, which is broader than IsWindowsEmbeddedStandard: every product passing that
            // check also passes this one.
            bool result = false;
            using (RegistryKey view64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using RegistryKey versionKey = view64.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"); //Use the 64-bit key.
                string productName = versionKey?.GetValue("ProductName") as string;
                if (productName != null && productName.Contains("Embedded"))
                {
                    result = true;
                }
            }
            suiteExtension.LogInfo(string.Format("IsEmbedded: {0}", result));
            return result;
        }

        /// <summary>
        /// Check if the OS is a Windows Embedded Standard Edition by checking the registry.
        /// </summary>
        /// <param name="suiteExtension"></param>
        /// <returns></returns>
        private static bool IsWindowsEmbeddedStandard(ISuiteExtension suiteExtension)
        {
            // Media Player detection and install use this narrower test, while MSMQ uses
            // IsEmbedded.
            bool result = false;
            using (RegistryKey view64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using RegistryKey versionKey = view64.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"); //Use the 64-bit key.
                string productName = versionKey?.GetValue("ProductName") as string;

                //Windows Embedded Standard or
                //Windows Embedded Standard Embedded or
                //Windows Embedded Standard Server
                if (productName != null && productName.Contains("Windows Embedded Standard"))
                {
                    result = true;
                }
            }
            suiteExtension.LogInfo(string.Format("IsWindowsEmbeddedStandard: {0}", result));
            return result;
        }

        #endregion

        /// <summary>
        /// Set status to not required for each feature marked not required.
        /// </summary>
        /// <param name="suiteExtension"></param>
        /// <returns></returns>
        public static UInt32 SetStatusNotRequired(ISuiteExtension suiteExtension)
        {
            // For each of DE, WMF, WMP and MSMQ, a _Required value of exactly "0" sets the
            // matching _STATUS to the resolved not-required text. Null or any other value leaves
            // _STATUS as it was, and _INSTALLED is never touched. Host exceptions are not caught
            // here.
            string deRequired = suiteExtension.get_Property("DE_Required");
            if (deRequired != null && deRequired == "0")
            {
                suiteExtension.set_Property("DE_STATUS", suiteExtension.ResolveString("ID_WIN_FEAT_NOT_REQUIRED"));
            }
            string wmfRequired = suiteExtension.get_Property("WMF_Required");
            if (wmfRequired != null && wmfRequired == "0")
            {
                suiteExtension.set_Property("WMF_STATUS", suiteExtension.ResolveString("ID_WIN_FEAT_NOT_REQUIRED"));
            }
            string wmpRequired = suiteExtension.get_Property("WMP_Required");
            if (wmpRequired != null && wmpRequired == "0")
            {
                suiteExtension.set_Property("WMP_STATUS", suiteExtension.ResolveString("ID_WIN_FEAT_NOT_REQUIRED"));
            }
            string msmqRequired = suiteExtension.get_Property("MSMQ_Required");
            if (msmqRequired != null && msmqRequired == "0")
            {
                suiteExtension.set_Property("MSMQ_STATUS", suiteExtension.ResolveString("ID_WIN_FEAT_NOT_REQUIRED"));
            }
            return 0;
        }

        /// <summary>
        /// Enable Windows features using Dism.exe.
        /// </summary>
        /// <param name="suiteExtension"></param>
        /// <param name="featureDisplayName"></param>
        /// <param name="cmdLine"></param>
        /// <param name="timeout"></param>
        /// <param name="installPropertyName"></param>
        /// <param name="statusPropertyName"></param>
        /// <returns></returns>
        private static void InstallWindowsFeatureDism(ISuiteExtension suiteExtension, string featureDisplayName, string cmdLine, int timeout, string installPropertyName, string statusPropertyName)
        {
            // Runs dism.exe with cmdLine, waits up to timeout ms, and turns the result into host
            // properties. installPropertyName becomes "1" or "0", statusPropertyName gets the
            // installed or failed text, and a reboot-needing exit code sets
            // WINFEATURE_NEEDS_REBOOT. An exception from starting the process is not caught here
            // and leaves both properties untouched.
            bool failed = false;
            bool needRebootToComplete = false;
            using Process installFeature = new Process();
            // For a 32-bit process on 64-bit Windows, Sysnative under the Windows folder resolves
            // to the native System32. This makes the 64-bit dism run rather than the redirected
            // 32-bit copy.
            string enableFeaturePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Sysnative", "dism.exe");
            //Suppress the child process window to gain control of the UI
            installFeature.StartInfo.UseShellExecute = false;
            installFeature.StartInfo.FileName = enableFeaturePath;
            installFeature.StartInfo.Arguments = cmdLine;
            installFeature.StartInfo.CreateNoWindow = true;
            installFeature.Start();
            // WaitForExit(int) returns once dism ends or the limit passes. HasExited then chooses
            // between the exit-code branch and the timeout branch.
            installFeature.WaitForExit(timeout);
            if (installFeature.HasExited)
            {
                int exitCode = installFeature.ExitCode;
                suiteExtension.LogInfo(string.Format("dism.exe exited with exitcode: {0}", exitCode));
                //http://technet.microsoft.com/en-us/library/hh825180.aspx
                switch (exitCode)
                {
                    // Exit codes map onto two flags. 0 and 1003 (already installed) count as
                    // success, and 3010 is success needing a reboot. 1001 is failure needing a
                    // reboot, and 1000, 1002, 1004 or any other value is plain failure. Only 3010
                    // and 1001 set needRebootToComplete.
                    case 0:
                        suiteExtension.LogInfo(string.Format("{0}: {1}", featureDisplayName, FeatureInstallSuccessNoReboot));
                        break;
                    case 3010:
                        needRebootToComplete = true;
                        suiteExtension.LogInfo(string.Format("{0}: {1}", featureDisplayName, FeatureInstallSuccessNeedReboot));
                        break;
                    // No change is treated as success, so the install property still becomes "1".
                    case 1003:
                        suiteExtension.LogInfo(string.Format("{0}: {1}", featureDisplayName, FeatureInstallNoChange));
                        break;
                    case 1000:
                        suiteExtension.LogInfo(string.Format("{0}: {1}", featureDisplayName, FeatureInstallFailureNoReboot));
                        failed = true;
                        break;
                    case 1001:
                        needRebootToComplete = true;
                        suiteExtension.LogInfo(string.Format("{0}: {1}", featureDisplayName, FeatureInstallFailureNeedReboot));
                        failed = true;
                        break;
                    case 1002:
                    case 1004:
                    default:
                        suiteExtension.LogInfo(string.Format("{0}: {1}", featureDisplayName, FeatureInstallOtherError));
                        failed = true;
                        break;
                }
            }
            else 
            {
                // The limit is logged in milliseconds, e.g. "... more than 1800000 milliseconds."
                // for the 30-minute features.
                suiteExtension.LogInfo(string.Format("{0}: {1} - more than {2} milliseconds.", featureDisplayName, FeatureInstallTimeout, timeout));
                failed = true;
            }

            // On success, _STATUS receives only the installed text. The reboot text is appended to
            // the local message afterwards, so it reaches the details file but not the status
            // property. A success that needs no reboot writes nothing to the file.
            if (!failed)
            {
                suiteExtension.set_Property(installPropertyName, "1");

                string message;

                message = suiteExtension.ResolveString("ID_WIN_FEAT_INSTALLED");
                suiteExtension.set_Property(statusPropertyName, message);

                if (needRebootToComplete)
                {
                    // This class only ever sets WINFEATURE_NEEDS_REBOOT to "1", and nothing here
                    // resets it, so one feature needing a reboot keeps it set through later
                    // installs.
                    suiteExtension.set_Property("WINFEATURE_NEEDS_REBOOT", "1");
                    message += " ";
                    message += suiteExtension.ResolveString("ID_WIN_FEAT_REQUIRES_REBOOT");

                    if (!WriteErrorToFile(suiteExtension, WindowsFeaturesErrorMsgsFile, string.Format("{0}: ", featureDisplayName) + message))
                    {
                        suiteExtension.LogInfo("Could not write to details file.");
                    }
                }
            }
            else
            {
                // Failure, including timeout, always writes the failed text to the details file,
                // with the reboot text appended for exit code 1001. Example: exit 1001 leaves
                // _INSTALLED "0", _STATUS the failed text and WINFEATURE_NEEDS_REBOOT "1", and
                // writes the file line "<display name>: <failed text> <reboot text>".
                string message;
                suiteExtension.set_Property(installPropertyName, "0");

                message = suiteExtension.ResolveString("ID_WIN_FEAT_INSTALL_FAIL");
                suiteExtension.set_Property(statusPropertyName, message);

                if (needRebootToComplete)
                {
                    suiteExtension.set_Property("WINFEATURE_NEEDS_REBOOT", "1");
                    message += " ";
                    message += suiteExtension.ResolveString("ID_WIN_FEAT_REQUIRES_REBOOT");
                }

                // A write failure is only logged; the properties already set stand.
                if (!WriteErrorToFile(suiteExtension, WindowsFeaturesErrorMsgsFile, string.Format("{0}: ", featureDisplayName) + message))
                {
                    suiteExtension.LogInfo("Could not write to details file.");
                }
            }
        }

        /// <summary>
        /// Check if Server Media Foundation is enabled.
        /// This detect method queries specificly the state of the Windows Media Foundations as a Role and not a Feature.
        /// </summary>
        /// <returns></returns>
        public static UInt32 DetectServerMediaFoundation(ISuiteExtension suiteExtension)
        {
            // Sets WMF_INSTALLED from the server-feature lookup. WMF_STATUS is written only when
            // the feature is found, so a not-found result keeps any status set earlier, such as
            // the not-required text.
            try
            {
                if (HasServerFeatureById(suiteExtension, SERVER_MEDIA_FOUNDATION))
                {
                    suiteExtension.LogInfo("DetectServerMediaFoundation: feature is enabled");
                    suiteExtension.set_Property("WMF_INSTALLED", "1");
                    suiteExtension.set_Property("WMF_STATUS", suiteExtension.ResolveString("ID_WIN_FEAT_INSTALLED"));
                }
                else
                {
                    suiteExtension.LogInfo("DetectServerMediaFoundation: feature is NOT enabled");
                    suiteExtension.set_Property("WMF_INSTALLED", "0");
                }
            }
            catch (Exception e)
            {
                // HasServerFeatureById already absorbs ManagementException, so this catch sees
                // other failures, such as unboxing or host call errors, and records them as not
                // installed.
                suiteExtension.LogInfo("DetectServerMediaFoundation exception: " + e.Message);
                suiteExtension.set_Property("WMF_INSTALLED", "0");
            }

            return 0;
        }


        /// <summary>
        /// Media foundation function using DISM.
        /// </summary>
        /// <param name="suiteExtension"></param>
        /// <returns></returns>
        public static UInt32 InstallMediaFoundation(ISuiteExtension suiteExtension)
        {
            // Logs any exception from the dism path and returns 0 in every case. The caller learns
            // the outcome only from WMF_INSTALLED and WMF_STATUS, which stay unchanged if dism
            // could not be started.
            try
            {
                InstallMediaFoundationDism(suiteExtension);
                return 0;
            }
            catch (Exception e)
            {
                suiteExtension.LogInfo("Exception in InstallMediaFoundation : " + e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Enables, if needed, the Windows Media Foundation.
        /// </summary>
        /// <param name="suiteExtension"></param>
        private static void InstallMediaFoundationDism(ISuiteExtension suiteExtension)
        {
            // /all also enables the parent features the named one depends on. /norestart leaves a
            // needed reboot to be reported through exit code 3010 rather than performed.
            InstallWindowsFeatureDism(suiteExtension,
                                      "Media Foundation",
                                      "/online /enable-feature /featurename:ServerMediaFoundation /all /norestart /quiet",
                                      SMfTimeout,
                                      "WMF_INSTALLED",
                                      "WMF_STATUS");
        }

        /// <summary>
        /// Check if Desktop Experience is enabled.
        /// This detect method use WMI to query the state of the Desktop Experience.
        /// </summary>
        /// <returns></returns>
        public static UInt32 DetectDesktopExperience(ISuiteExtension suiteExtension)
        {
            try
            {
                // On Windows 10 Desktop Experience is part of the base install
                Version requiredVersion = new Version(10, 0, 0 ,0);
                // Any version 10.0 or later passes without a WMI query: 10.0.19045 compares
                // greater than 10.0.0.0. A 6.3 system falls through to the server-feature lookup
                // by ID.
                if (Environment.OSVersion.Version >= requiredVersion)
                {
                    suiteExtension.LogInfo("DetectDesktopExperience: feature is enabled");
                    suiteExtension.set_Property("DE_INSTALLED", "1");
                    suiteExtension.set_Property("DE_STATUS", suiteExtension.ResolveString("ID_WIN_FEAT_INSTALLED"));
                }
                else if (HasServerFeatureById(suiteExtension, DESKTOP_EXPERIENCE_ID))
                {
                    suiteExtension.LogInfo("DetectDesktopExperience: feature is enabled");
                    suiteExtension.set_Property("DE_INSTALLED", "1");
                    suiteExtension.set_Property("DE_STATUS", suiteExtension.ResolveString("ID_WIN_FEAT_INSTALLED"));
                }
                else
                {
                    // A not-found result leaves DE_STATUS as it was.
                    suiteExtension.LogInfo("DetectDesktopExperience: feature is NOT enabled");
                    suiteExtension.set_Property("DE_INSTALLED", "0");
                }
            }
            catch (Exception e)
            {
                suiteExtension.LogInfo("DetectDesktopExperience exception: " + e.Message);
                suiteExtension.set_Property("DE_INSTALLED", "0");
            }

            return 0;
        }

        /// <summary>
        /// Enable Desktop Experience feature.
        /// </summary>
        /// <param name="suiteExtension"></param>
        /// <returns></returns>
        public static UInt32 InstallDesktopExperience(ISuiteExtension suiteExtension)
        {
            // Same wrapper pattern as InstallMediaFoundation; the outcome lands in DE_INSTALLED
            // and DE_STATUS.
            try
            {
                InstallDesktopExperienceDism(suiteExtension);
                return 0;
            }
            catch (Exception e)
            {
                suiteExtension.LogInfo("Exception in InstallDesktopExperience : " + e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Enable desktop experience features using DISM.
        /// </summary>
        /// <param name="suiteExtension"></param>
        private static void InstallDesktopExperienceDism(ISuiteExtension suiteExtension)
        {
            // Uses the 60-minute DETimeout rather than the 30-minute limit of the other features.
            InstallWindowsFeatureDism(suiteExtension,
                                      "Windows Desktop Experience",
                                      "/online /enable-feature /featurename:DesktopExperience /all /norestart /quiet",
                                      DETimeout,
                                      "DE_INSTALLED",
                                      "DE_STATUS");
        }

        /// <summary>
        /// Check if Windows Media Player is enabled.
        /// This detect method queries specificly the state of WindowsMediaPlayer as a Feature and not a Role.
        /// </summary>
        /// <returns></returns>
        public static UInt32 DetectWindowsMediaPlayer(ISuiteExtension suiteExtension)
        {
            try
            {
                // On Windows Embedded Standard the feature is marked not required through
                // WMP_Required and WMP_STATUS, and the method returns early without setting
                // WMP_INSTALLED. Elsewhere the optional-feature query decides.
                if (IsWindowsEmbeddedStandard(suiteExtension))
                {
                    suiteExtension.set_Property("WMP_Required", "0");
                    suiteExtension.set_Property("WMP_STATUS", suiteExtension.ResolveString("ID_WIN_FEAT_NOT_REQUIRED"));

                    suiteExtension.LogInfo("OS is Windows Embedded Standard, we do not detect Windows Media Player.");
                    return 0;
                }

                // Detection queries the optional-feature name "WindowsMediaPlayer", the same name
                // the dism command enables.
                if (DetectWindowsFeature(suiteExtension, "WindowsMediaPlayer"))
                {
                    suiteExtension.LogInfo("DetectWindowsMediaPlayer: feature is enabled");
                    suiteExtension.set_Property("WMP_INSTALLED", "1");
                    suiteExtension.set_Property("WMP_STATUS", suiteExtension.ResolveString("ID_WIN_FEAT_INSTALLED"));
                }
                else
                {
                    suiteExtension.LogInfo("DetectWindowsMediaPlayer: feature is NOT enabled");
                    suiteExtension.set_Property("WMP_INSTALLED", "0");
                }
            }
            catch (Exception e)
            {
                // Any failure is recorded as not installed; WMP_STATUS is left as it was.
                suiteExtension.LogInfo("DetectWindowsMediaPlayer exception: " + e.Message);
                suiteExtension.set_Property("WMP_INSTALLED", "0");
            }

            return 0;
        }

        /// <summary>
        /// Media Player function using DISM.
        /// </summary>
        /// <param name="suiteExtension"></param>
        /// <returns></returns>
        public static UInt32 InstallWindowsMediaPlayer(ISuiteExtension suiteExtension)
        {
            try
            {
                // Repeats the Embedded Standard test instead of reading WMP_Required, so dism is
                // skipped on those systems whatever that property holds.
                if (IsWindowsEmbeddedStandard(suiteExtension))
                {
                    return 0;
                }

                InstallWindowsMediaPlayerDism(suiteExtension);
                return 0;
            }
            catch (Exception e)
            {
                suiteExtension.LogInfo("Exception in InstallWindowsMediaPlayer : " + e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Enables, if needed, the WindowsMediaPlayer feature.
        /// </summary>
        /// <param name="suiteExtension"></param>
        private static void InstallWindowsMediaPlayerDism(ISuiteExtension suiteExtension)
        {
            // Enables the same feature name that detection queries, with the 30-minute limit.
            InstallWindowsFeatureDism(suiteExtension,
                                      "Windows Media Player",
                                      "/online /enable-feature /featurename:WindowsMediaPlayer /all /norestart /quiet",
                                      WMpTimeout,
                                      "WMP_INSTALLED",
                                      "WMP_STATUS");
        }

        /// <summary>
        /// Check if Message Queues (ADIntegration and DCOMProxy) are installed.
        /// </summary>
        /// <returns></returns>
        public static UInt32 DetectMsmqForSecurityCenter(ISuiteExtension suiteExtension)
        {
            try
            {
                // Any Embedded product marks MSMQ not required and returns before WMI is queried.
                // This test is broader than the one used for Media Player.
                if (IsEmbedded(suiteExtension))
                {
                    suiteExtension.set_Property("MSMQ_Required", "0");
                    suiteExtension.set_Property("MSMQ_STATUS", suiteExtension.ResolveString("ID_WIN_FEAT_NOT_REQUIRED"));

                    suiteExtension.LogInfo("OS is Embedded, we do not detect MSMQ.");
                    return 0;
                }
                
                // Both features are queried up front, so each gets its own log line even when the
                // first is missing. MSMQ counts as installed only when both are enabled.
                var isMsmq_ADIntegration_Installed = DetectWindowsFeature(suiteExtension, "MSMQ-ADIntegration");
                var isMsmq_DCOMProxy_Installed = DetectWindowsFeature(suiteExtension, "MSMQ-DCOMProxy");

                if (isMsmq_ADIntegration_Installed & isMsmq_DCOMProxy_Installed)
                {
                    suiteExtension.LogInfo("DetectMsmqForSecurityCenter: feature is enabled");
                    suiteExtension.set_Property("MSMQ_INSTALLED", "1");
                    suiteExtension.set_Property("MSMQ_STATUS", suiteExtension.ResolveString("ID_WIN_FEAT_INSTALLED"));
                }
                else
                {
                    suiteExtension.LogInfo("DetectMsmqForSecurityCenter: feature is NOT enabled");
                    suiteExtension.set_Property("MSMQ_INSTALLED", "0");
                }
            }
            catch (Exception e)
            {
                suiteExtension.LogInfo("DetectMsmqForSecurityCenter exception: " + e.Message);
                suiteExtension.set_Property("MSMQ_INSTALLED", "0");
            }

            return 0;
        }

        /// <summary>
        /// Enables Message Queue features requested by the Installer.
        /// </summary>
        /// <param name="suiteExtension"></param>
        private static void InstallMsmqFeatures(ISuiteExtension suiteExtension, string cmdLine)
        {
            // Uses the same result properties as DetectMsmqForSecurityCenter, so a dism run
            // overwrites the detected MSMQ_INSTALLED and MSMQ_STATUS.
            InstallWindowsFeatureDism(suiteExtension,
                                      "Message Queuing",
                                      cmdLine,
                                      MsmqTimeout,
                                      "MSMQ_INSTALLED",
                                      "MSMQ_STATUS");
        }

        /// <summary>
        /// Builds one dism command for the requested MSMQ features that are not already enabled.
        /// cmdLine and defaultCmdLine receive the same base prefix, but only cmdLine receives
        /// feature names. If the two still match, nothing is missing and dism is skipped. On
        /// Embedded systems it returns 0 at once without touching any property.
        /// </summary>
        public static UInt32 InstallMsmq(ISuiteExtension suiteExtension)
        {
            // Every version other than 6.1 takes the /All branch instead.
            bool isVersion61 = (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1);


            try
            {
                // Don't install on Embedded OSs
                if (IsEmbedded(suiteExtension))
                {
                    return 0;
                }

                var isClientOs = IsWindowsClientOs(suiteExtension);

                // Both strings start identical and get the same version-dependent suffix. A 6.1
                // client becomes "/Online /Enable-Feature /FeatureName:MSMQ-Container", a 6.1
                // non-client stays "/Online /Enable-Feature", and any other version becomes
                // "/Online /Enable-Feature /All".
                var defaultCmdLine = "/Online /Enable-Feature";
                var cmdLine = "/Online /Enable-Feature";

                // If the MSMQ parent is not installed locally, we 
                // can stop ourselves to the default list or else
                // the specific modules will fail the call.
                if (isVersion61)
                {
                    if (isClientOs)
                    {
                        cmdLine += " /FeatureName:MSMQ-Container";
                        defaultCmdLine += " /FeatureName:MSMQ-Container";
                    }
                }
                else
                {
                    // On other versions /All lets dism enable parent features itself. On 6.1 those
                    // parents are instead named explicitly in the branches below.
                    cmdLine += " /All";
                    defaultCmdLine += " /All";
                }


                // A request counts only when its property is exactly "Yes" (ordinal,
                // case-sensitive); null, "yes" or "1" mean not requested. A requested feature is
                // added only if DetectWindowsFeature reports it not enabled. A failed query counts
                // as not enabled, so the feature is still added.
                var isMsmq_ADIntegration_Requested = suiteExtension.get_Property("MSMQ_ADIntegrationToEnable");
                var isMsmq_DCOMProxy_Requested = suiteExtension.get_Property("MSMQ_DCOMProxyToEnable");
                var isMsmq_MSMQServer_Requested = suiteExtension.get_Property("MSMQ_MSMQServerToEnable");
                var isMsmq_HTTP_Requested = suiteExtension.get_Property("MSMQ_HTTPToEnable");

                // to make it coherent with what is done for other Windows Features.
                // If the feature is already enabled, we just return here.
                // If not, we setup the commande line...


    #region ADIntegration feature Installation (requested)
                if (isMsmq_ADIntegration_Requested == "Yes" &&
                    !DetectWindowsFeature(suiteExtension, "MSMQ-ADIntegration"))
                {
                    // Without /All on 6.1, MSMQ-Server is named ahead of the feature that depends
                    // on it.
                    if (isVersion61)
                    {
                        cmdLine += " /FeatureName:MSMQ-Server";
                    }

                    cmdLine += " /FeatureName:MSMQ-ADIntegration";
                }
    #endregion

    #region DCOMProxy feature Installation (requested)
                // Needs no extra parent names on either version.
                if (isMsmq_DCOMProxy_Requested == "Yes" &&
                    !DetectWindowsFeature(suiteExtension, "MSMQ-DCOMProxy"))
                {
                    cmdLine += " /FeatureName:MSMQ-DCOMProxy";
                }
    #endregion

    #region MSMQServer feature Installation (requested)
                if (isMsmq_MSMQServer_Requested == "Yes" &&
                    !DetectWindowsFeature(suiteExtension, "MSMQ-Server"))
                {
                    cmdLine += " /FeatureName:MSMQ-Server";
                }
    #endregion

    #region HTTP feature installation
                if (isMsmq_HTTP_Requested == "Yes" &&
                    !DetectWindowsFeature(suiteExtension, "MSMQ-HTTP"))
                {
                    // On 6.1 MSMQ-HTTP is preceded by MSMQ-Server and the IIS features listed
                    // here; other versions rely on /All instead.
                    if (isVersion61)
                    {
                        cmdLine += " /FeatureName:MSMQ-Server";
                        cmdLine += " /FeatureName:IIS-StaticContent";
                        cmdLine += " /FeatureName:IIS-CommonHttpFeatures";
                        cmdLine += " /FeatureName:IIS-WebServer";
                        cmdLine += " /FeatureName:IIS-WebServerRole";
                        cmdLine += " /FeatureName:IIS-DefaultDocument";
                        cmdLine += " /FeatureName:IIS-DirectoryBrowsing";
                        cmdLine += " /FeatureName:IIS-HttpErrors";
                        cmdLine += " /FeatureName:IIS-HttpRedirect";
                        cmdLine += " /FeatureName:IIS-NetFxExtensibility";
                        cmdLine += " /FeatureName:IIS-ApplicationDevelopment";
                        cmdLine += " /FeatureName:IIS-RequestFiltering";
                        cmdLine += " /FeatureName:IIS-Security";
                        cmdLine += " /FeatureName:IIS-HttpLogging";
                        cmdLine += " /FeatureName:IIS-HealthAndDiagnostics";
                        cmdLine += " /FeatureName:IIS-LoggingLibraries";
                        cmdLine += " /FeatureName:IIS-RequestMonitor";
                        cmdLine += " /FeatureName:IIS-HttpTracing";
                        cmdLine += " /FeatureName:IIS-HttpCompressionStatic";
                        cmdLine += " /FeatureName:IIS-Performance";
                        cmdLine += " /FeatureName:IIS-ManagementConsole";
                        cmdLine += " /FeatureName:IIS-WebServerManagementTools";
                        cmdLine += " /FeatureName:IIS-ISAPIExtensions";
                        cmdLine += " /FeatureName:IIS-Metabase";
                        cmdLine += " /FeatureName:IIS-IIS6ManagementCompatibility";
                    }

                    cmdLine += " /FeatureName:MSMQ-HTTP";
                }
    #endregion

                // Ordinal comparison against the untouched copy; equality means no feature was
                // appended. Example: version 10 with MSMQ-HTTP requested and missing gives
                // "/Online /Enable-Feature /All /FeatureName:MSMQ-HTTP /NoRestart /Quiet". With
                // nothing missing the strings stay equal and dism is not run.
                if (string.Compare(cmdLine, defaultCmdLine, StringComparison.Ordinal) != 0)
                {
                    // Add /NoRestart in the end of the command line
                    cmdLine += " /NoRestart /Quiet";
                    suiteExtension.LogInfo("InstallMsmq cmdLine: " + cmdLine);
                    InstallMsmqFeatures(suiteExtension, cmdLine);
                    // Returning here leaves MSMQ_INSTALLED and MSMQ_STATUS to the dism result.
                    return 0;
                }

                // Reached when nothing was requested or every requested feature is already
                // enabled; both cases count as installed without running dism.
                suiteExtension.set_Property("MSMQ_INSTALLED", "1");

                string message;

                message = suiteExtension.ResolveString("ID_WIN_FEAT_INSTALLED");
                suiteExtension.set_Property("MSMQ_STATUS", message);
            }
            catch (Exception e)
            {
                // Exceptions, including those from the registry checks, end the method early and
                // may leave the MSMQ properties unset; 0 is returned either way.
                suiteExtension.LogInfo("Exception in InstallMsmq : " + e.Message);
                return 0;
            }

            return 0;
        }
    }
}
