/*
 * Provides custom actions that a setup suite calls through COM. Each action receives the suite's
 * dispatch object, reads and writes suite properties, copies log files into the ISLogDir folder
 * and logs what happened. Suite properties carry state between calls: FindAllScInstalled writes
 * InstalledSCVersions and InstalledSCInstallDirs for GatherInstallHelperLogFiles, and
 * CreateSsmsPrefix writes SSMSPREFIX for GatherSsmsInstallLog, so each writer must run before its
 * reader. Every action returns ErrorSuccess on all paths, including missing properties and caught
 * exceptions, so problems appear only in the suite log.
 */
using System.Text;

namespace SetupHelper
{
    using Microsoft.Deployment.WindowsInstaller;

    using Microsoft.SqlServer.Management.Smo;

    using System;
    using System.Data.SqlClient;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;

    using Version = System.Version;

    #region Suite Extension

    public class Suite
    {
        /// <summary>
        /// Copies the SQL Server 2022 setup summary, and, when the summary names a rules report
        /// file, also copies the configuration-check report and the detail log from that report's
        /// folder.
        /// </summary>
        public uint GatherSql2022InstallLogFiles(object pDispatch)
        {
            ISuiteExtension pSuiteExt = null;
            try
            {
                pSuiteExt = Functions.GetExtensionFromDispatch(pDispatch);

                string ispDir = pSuiteExt.get_Property("ISLogDir");
                string progFiles64 = pSuiteExt.get_Property("ProgramFiles64Folder");

                // Both properties are required; if either is blank the action logs and returns
                // without touching any files.
                if (string.IsNullOrWhiteSpace(ispDir) || string.IsNullOrWhiteSpace(progFiles64))
                {
                    pSuiteExt.LogInfo("GatherSql2022InstallLogFiles: parameters missing");
                    return Functions.ErrorSuccess;
                }

                var sqlBootStrapLogDir = Path.Combine(progFiles64, @"Microsoft SQL Server\160\Setup Bootstrap\Log");

                // File.Copy does not overwrite, so an existing destination or a missing
                // summary.txt throws; the catch then logs the message and every later copy is
                // skipped.
                File.Copy(Path.Combine(sqlBootStrapLogDir, @"summary.txt"),
                    Path.Combine(ispDir, "SQL2022Summary.txt"));
                var summary = File.ReadAllText(Path.Combine(sqlBootStrapLogDir, @"summary.txt"));
                // The lookbehind captures everything after "Rules report file:" and its following
                // whitespace up to the end of the line; a trailing carriage return stays in the
                // match and is removed by Trim.
                var lookbehind = new Regex(@"(?<=Rules report file:\s+).*");
                var match = lookbehind.Match(summary);
                if (match.Success)
                {
                    var rulesFile = match.Value;
                    rulesFile = rulesFile.Trim();
                    if (rulesFile.Length > 0)
                    {
                        // Only the folder of the named report is used, and the two fixed file
                        // names are expected beside it. Example: a match of
                        // C:\Logs\Run1\SystemConfigurationCheck_Report.htm gives C:\Logs\Run1.
                        var rulesDir = Path.GetDirectoryName(rulesFile);
                        if (rulesDir != null)
                        {
                            File.Copy(Path.Combine(rulesDir, @"SystemConfigurationCheck_Report.htm"),
                                Path.Combine(ispDir, "SQL2022SystemConfigurationCheck_Report.htm"));
                            File.Copy(Path.Combine(rulesDir, @"Detail.txt"),
                                Path.Combine(ispDir, "SQL2022Detail.txt"));
                        }
                    }
                }

                pSuiteExt.LogInfo("Copied all SQl 2022 log files.");
            }
            catch (Exception exc)
            {
                if (pSuiteExt != null)
                {
                    pSuiteExt.LogInfo(exc.Message);
                }
            }

            return Functions.ErrorSuccess;
        }

        /// <summary>
        /// Records every installed product related to the UpgradeCodeSC upgrade code as two
        /// parallel, semicolon-terminated lists, which GatherInstallHelperLogFiles reads later.
        /// </summary>
        public uint FindAllScInstalled(object pDispatch)
        {
            ISuiteExtension pSuiteExt = null;
            try
            {
                pSuiteExt = Functions.GetExtensionFromDispatch(pDispatch);

                string scUpgradeCode = pSuiteExt.get_Property("UpgradeCodeSC");

                if (string.IsNullOrWhiteSpace(scUpgradeCode))
                {
                    pSuiteExt.LogInfo("GatherInstallHelperLogFiles: parameters missing");
                    return Functions.ErrorSuccess;
                }

                var relatedProducts = ProductInstallation.GetRelatedProducts(scUpgradeCode);
                if (relatedProducts == null)
                {
                    pSuiteExt.LogInfo("GatherInstallHelperLogFiles: no installed products related to " + scUpgradeCode);
                    return Functions.ErrorSuccess;
                }

                var versionStringBuilder = new StringBuilder();
                var installDirStringBuilder = new StringBuilder();
                foreach (var productInstallation in relatedProducts)
                {
                    // Only consider settings from installed products
                    if (productInstallation?.IsInstalled == true)
                    {
                        var installDir = productInstallation.InstallLocation;
                        var version = productInstallation.ProductVersion;

                        // These are semicolon-separated MSIEXEC formatted string lists
                        installDirStringBuilder.AppendFormat("{0};", installDir);
                        versionStringBuilder.AppendFormat("{0};", version);
                    }
                }

                pSuiteExt.set_Property("InstalledSCVersions", versionStringBuilder.ToString());
                pSuiteExt.set_Property("InstalledSCInstallDirs", installDirStringBuilder.ToString());
            }
            catch (Exception exc)
            {
                if (pSuiteExt != null)
                {
                    pSuiteExt.LogInfo("FindAllSCInstalled: exception " + exc.Message);
                }
            }
            return Functions.ErrorSuccess;
        }

        /// <summary>
        /// Copies InstallHelper.InstallLog files into ISLogDir, naming each copy by product
        /// version: first the log of the current installation, then one log per entry of the lists
        /// stored by FindAllScInstalled.
        /// </summary>
        public uint GatherInstallHelperLogFiles(object pDispatch)
        {
            ISuiteExtension pSuiteExt = null;
            try
            {
                pSuiteExt = Functions.GetExtensionFromDispatch(pDispatch);

                string is_logDir = pSuiteExt.get_Property("ISLogDir");
                if (string.IsNullOrWhiteSpace(is_logDir))
                {
                    pSuiteExt.LogInfo("GatherInstallHelperLogFiles: ISLogDir not defined.");
                    return Functions.ErrorSuccess;
                }

                var productVersion = pSuiteExt.get_Property("ProductVersion");
                var installDir = pSuiteExt.get_Property("ISInstallDir");
                var securityCenterName = pSuiteExt.get_Property("SCNAME");

                // The current installation's log is copied only when SCNAME, ISInstallDir and
                // ProductVersion are all set; its own try keeps a failure from stopping the loop
                // below.
                if (!string.IsNullOrWhiteSpace(securityCenterName) && !string.IsNullOrWhiteSpace(installDir) && !string.IsNullOrWhiteSpace(productVersion))
                {
                    // Copy log file from main installation first
                    try
                    {
                        var srcFileName = Path.Combine(installDir, securityCenterName, @"InstallHelper.InstallLog");
                        var destFileName = Path.Combine(is_logDir, @"InstallHelper." + productVersion + @".InstallLog");
                        File.Copy(srcFileName, destFileName);
                        pSuiteExt.LogInfo("GatherInstallHelperLogFiles: copied " + srcFileName + @" to " + destFileName);
                    }
                    catch (Exception exc)
                    {
                        pSuiteExt.LogInfo("GatherInstallHelperLogFiles: exception " + exc.Message);
                    }
                }

                string versions = pSuiteExt.get_Property("InstalledSCVersions");
                string installDirs = pSuiteExt.get_Property("InstalledSCInstallDirs");

                if (string.IsNullOrWhiteSpace(versions) || string.IsNullOrWhiteSpace(installDirs))
                {
                    pSuiteExt.LogInfo("GatherInstallHelperLogFiles: parameters missing.");
                    return Functions.ErrorSuccess;
                }

                // These are semicolon-separated MSIEXEC formatted string lists
                versions = versions.TrimEnd(';');
                installDirs = installDirs.TrimEnd(';');


                var versionList = versions.Split(';');
                var installDirList = installDirs.Split(';');

                // The lists are paired by index, so differing counts stop all copying from known
                // installations.
                if (versionList.Length != installDirList.Length)
                {
                    pSuiteExt.LogInfo("GatherInstallHelperLogFiles: versions and installDirs not matching.");
                    return Functions.ErrorSuccess;
                }

                // Copy all log files from known installations
                for (var i = 0; i < versionList.Length; i++)
                {
                    // Per-item try: a missing log, or a destination already written for the same
                    // version by the first copy, is logged and the loop continues.
                    try
                    {
                        var srcFileName = Path.Combine(installDirList[i], @"InstallHelper.InstallLog");
                        var destFileName = Path.Combine(is_logDir, @"InstallHelper." + versionList[i] + @".InstallLog");
                        File.Copy(srcFileName, destFileName);
                        pSuiteExt.LogInfo("GatherInstallHelperLogFiles: copied " + srcFileName + @" to " + destFileName);
                    }
                    catch (Exception exc)
                    {
                        pSuiteExt.LogInfo("GatherInstallHelperLogFiles: exception " + exc.Message);
                    }
                }
            }
            catch (Exception exc)
            {
                if (pSuiteExt != null)
                {
                    pSuiteExt.LogInfo("GatherInstallHelperLogFiles: exception " + exc.Message);
                }
            }

            return Functions.ErrorSuccess;
        }

        /// <summary>
        /// Builds a timestamped log path in the temp folder and stores it in SSMSPREFIX for
        /// GatherSsmsInstallLog.
        /// </summary>
        public uint CreateSsmsPrefix(object pDispatch)
        {
            ISuiteExtension pSuiteExt = null;
            try
            {
                pSuiteExt = Functions.GetExtensionFromDispatch(pDispatch);
                var now = DateTime.Now;
                // Date and time parts are written without zero padding, so month 3 and day 5
                // appear as "35".
                var ssmsPrefix = Path.Combine(Path.GetTempPath(), string.Format("SSMSSetup_{0}{1}{2}_{3}{4}{5}.log",
                    now.Year, now.Month, now.Day,
                    now.Hour, now.Minute, now.Second));

                pSuiteExt.set_Property("SSMSPREFIX", ssmsPrefix);
            }
            catch (Exception exc)
            {
                if (pSuiteExt != null)
                {
                    pSuiteExt.LogInfo(exc.Message);
                }
            }

            return Functions.ErrorSuccess;
        }

        /// <summary>
        /// Copies the file named by SSMSPREFIX into ISLogDir under the same file name; if that file
        /// does not exist, File.Copy throws and only the message is logged.
        /// </summary>
        public uint GatherSsmsInstallLog(object pDispatch)
        {
            ISuiteExtension pSuiteExt = null;
            try
            {
                pSuiteExt = Functions.GetExtensionFromDispatch(pDispatch);

                string is_logDir = pSuiteExt.get_Property("ISLogDir");
                string ssmsPrefix = pSuiteExt.get_Property("SSMSPREFIX");

                if (string.IsNullOrWhiteSpace(is_logDir) || string.IsNullOrWhiteSpace(ssmsPrefix))
                {
                    pSuiteExt.LogInfo("GatherSSMSInstallLog: parameters missing");
                    return Functions.ErrorSuccess;
                }


                var destFileName = Path.Combine(is_logDir, Path.GetFileName(ssmsPrefix));

                File.Copy(ssmsPrefix, destFileName);
            }
            catch (Exception exc)
            {
                if (pSuiteExt != null)
                {
                    pSuiteExt.LogInfo(exc.Message);
                }
            }

            return Functions.ErrorSuccess;
        }
    }

    #endregion

    #region Interface

    /// <summary>
    /// Layout of the suite's COM dual interface. With ComImport, member order defines the vtable
    /// slots, so members must not be reordered or have others inserted between them.
    /// </summary>
    [ComImport]
    [Guid("BAFAEAED-08C6-4679-B94E-487A4D89DE63")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface ISuiteExtension
    {
        [DispId(1)]
        string Get_Attribute(string bstrName);

        [DispId(2)]
        void LogInfo(string bstr);

        /// <summary>
        /// get_Property and set_Property share DispId 3 as the read and write halves of one
        /// property.
        /// </summary>
        [DispId(3)]
        string get_Property(string bstrName);
        [DispId(3)]
        void set_Property(string bstrName, string bstrValue);

        [DispId(4)]
        string FormatProperty(string bstrValue);


        [DispId(5)]
        string ResolveString(string bstrStringId);
    }

    #endregion
}
