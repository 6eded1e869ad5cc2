/*
 * Decides whether a required .NET shared runtime, Windows Desktop Runtime, ASP.NET Core runtime or
 * Windows Server Hosting entry is installed, and reports it through suite properties. Each
 * internal method reads a version string from the property named by NetStruct.Versionprop, parses
 * it, and hands it to a private registry check that inspects HKEY_LOCAL_MACHINE and writes "1" or
 * "0" into a result property. The three runtime checks do x86 first and x64 only on a 64-bit OS.
 * Each registry check writes "0" before looking, then "1" on a match. Failures are logged through
 * LogInfo and caught, so no exception leaves these methods.
 */
using System;
using System.Linq;
using Microsoft.Win32;

namespace Lantedor.Installers.SuiteHelpers
{
    // This is the series of functions that is used to compare the version of .NET/Asp.NET installed with the required version(s) of those.
    public class NetCoreHelpers
    {
        /// <summary>
        /// Reads the required version from the property named by Versionprop and checks the shared
        /// framework value names for x86, then x64 on a 64-bit OS. If the property is empty or not
        /// a version string, the Version constructor throws, the catch logs it, and neither result
        /// property is written by this call.
        /// </summary>
        internal static void CheckNetRuntime(ISuiteExtension suiteExtension, NetCoreSuiteEntryPoints.NetStruct definedNet)
        {
            try
            {
                string versionToCheck = suiteExtension.get_Property(definedNet.Versionprop);
                suiteExtension.LogInfo($"CheckNetRuntime: Version to check for is: {versionToCheck}");
                // Only Major, Minor and Build are passed on, so a fourth part is dropped. A
                // two-part value such as "8.0" gives Build -1, which the helper reads as 0.
                Version version = new Version(versionToCheck);

                // Check x86 regardless of what OS we are running on.
                CheckNetCoreRegistry(suiteExtension, RegistryView.Registry32, "x86", definedNet.X86Installedprop, version.Major, version.Minor, version.Build);

                // On a 32-bit OS the x64 result property is left untouched rather than set to "0".
                if (Environment.Is64BitOperatingSystem)
                {
                    CheckNetCoreRegistry(suiteExtension, RegistryView.Registry32, "x64", definedNet.X64Installedprop, version.Major, version.Minor, version.Build);
                }
            }
            catch (Exception ex)
            {
                suiteExtension.LogInfo($"CheckNetRuntime: Exception: {ex.Message}");
            }
        }

        private static void CheckNetCoreRegistry(ISuiteExtension suiteExtension, RegistryView registryView, string bitness, string propertyName, int major, int minor, int build)
        {
            // Writing "0" before anything else means a missing key, an exception or no matching
            // value all leave a definite "0"; later matches only ever write "1", so one match is
            // enough.
            suiteExtension.set_Property(propertyName, "0");
            Version NetVersionToCheckFor = new Version(major, minor, Math.Max(build, 0));
            try
            {
                using RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView);
                using RegistryKey netCoreKey = baseKey.OpenSubKey($@"SOFTWARE\dotnet\Setup\InstalledVersions\{bitness}\sharedfx\Microsoft.NETCore.App");
                if (netCoreKey == null)
                {
                    suiteExtension.LogInfo($@"CheckNetCoreRegistry: Registry key 'SOFTWARE\dotnet\Setup\InstalledVersions\{bitness}\sharedfx\Microsoft.NETCore.App' not found!");
                    return;
                }
                suiteExtension.LogInfo($"CheckNetCoreRegistry: Registry key '{netCoreKey}' found.");
                // Installed versions are stored as value names under this key, not as value data,
                // so only the names are enumerated; the loop does not stop at the first match.
                foreach (string subKeyValue in netCoreKey.GetValueNames())
                {
                    if (subKeyValue != null)
                    {
                        // Names that do not parse are logged and skipped; a three-part name such
                        // as 8.0.2 has Revision -1 and compares equal to a required 8.0.2.
                        if (Version.TryParse(subKeyValue, out var InstalledNetCoreVersion))
                        {
                            suiteExtension.LogInfo($"CheckNetCoreRegistry: Version to check for: {NetVersionToCheckFor}, subKeyValue version is: {InstalledNetCoreVersion}");
                            // A match needs an equal or newer version within the same major.minor
                            // line: with 8.0.2 required, 8.0.5 matches, 8.0.1 is older, and 8.1.0
                            // or 9.0.0 fail the Minor or Major test.
                            if (InstalledNetCoreVersion.CompareTo(NetVersionToCheckFor) >= 0 && InstalledNetCoreVersion.Major == NetVersionToCheckFor.Major && InstalledNetCoreVersion.Minor == NetVersionToCheckFor.Minor)
                            {
                                suiteExtension.set_Property(propertyName, "1");
                                suiteExtension.LogInfo($"CheckNetCoreRegistry: Installed version: {InstalledNetCoreVersion} is greater or equal to the version to check for: {NetVersionToCheckFor}");
                            }
                        }
                        else
                        {
                            suiteExtension.LogInfo($"CheckNetCoreRegistry: Unable to parse the subKeyValue '{subKeyValue}' to a Version number.");
                        }
                    }
                    else
                    {
                        suiteExtension.LogInfo($"CheckNetCoreRegistry: {netCoreKey} did not have any values.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any registry or COM failure ends the scan here; the property keeps "0" or a "1"
                // already written.
                suiteExtension.LogInfo($"CheckNetCoreRegistry: Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// Same flow as CheckNetRuntime, but the private check takes no registry view because it
        /// always reads the 32-bit view of the uninstall key.
        /// </summary>
        internal static void CheckWindowsDesktopRuntime(ISuiteExtension suiteExtension, NetCoreSuiteEntryPoints.NetStruct definedNet)
        {
            try
            {
                string versionToCheck = suiteExtension.get_Property(definedNet.Versionprop);
                suiteExtension.LogInfo($"CheckWindowsDesktopRuntime: Version to check for is: {versionToCheck}");
                Version version = new Version(versionToCheck);

                // Check x86 regardless of what OS we are running on.
                CheckWindowsDesktopRuntimeRegistry(suiteExtension, "x86", definedNet.X86Installedprop, version.Major, version.Minor, version.Build);

                // As above, a 32-bit OS leaves the x64 desktop runtime property untouched.
                if (Environment.Is64BitOperatingSystem)
                {
                    CheckWindowsDesktopRuntimeRegistry(suiteExtension, "x64", definedNet.X64Installedprop, version.Major, version.Minor, version.Build);
                }
            }
            catch (Exception ex)
            {
                suiteExtension.LogInfo($"CheckWindowsDesktopRuntime: Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// Searches the 32-bit uninstall key for an entry whose DisplayName names the required
        /// major.minor line and bitness, then compares its DisplayVersion.
        /// </summary>
        private static void CheckWindowsDesktopRuntimeRegistry(ISuiteExtension suiteExtension, string bitness, string propertyName, int major, int minor, int build)
        {
            // Reset to "0" first, as in the other registry checks, so finding no matching
            // uninstall entry still leaves a definite result.
            suiteExtension.set_Property(propertyName, "0");
            Version NetVersionToCheckFor = new Version(major, minor, Math.Max(build, 0));
            try
            {
                using RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                using RegistryKey uninstallKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
                if (uninstallKey == null)
                {
                    suiteExtension.LogInfo(@"CheckWindowsDesktopRuntimeRegistry: Registry key 'SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall' not found!");
                    return;
                }
                suiteExtension.LogInfo(@"CheckWindowsDesktopRuntimeRegistry: Registry key 'SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall' found.");
                // Each uninstall entry is opened in turn; entries without a matching DisplayName
                // are passed over, and several matching entries may each write "1".
                foreach (string subKeyName in uninstallKey.GetSubKeyNames())
                {
                    using RegistryKey subKey = uninstallKey.OpenSubKey(subKeyName);
                    if (subKey != null)
                    {
                        // GetValue returns null when DisplayName is absent, which the null test
                        // below relies on; a value that is not a string makes this cast throw.
                        var displayName = (string)subKey.GetValue("DisplayName");
                        // The DisplayName must name the required major.minor line plus "(x86)" or
                        // "(x64)"; the DisplayVersion then decides the patch.
                        if (displayName != null && displayName.StartsWith("Microsoft Windows Desktop Runtime - ") && displayName.Contains($"Microsoft Windows Desktop Runtime - {NetVersionToCheckFor.Major}.{NetVersionToCheckFor.Minor}.") && displayName.Contains($"({bitness})"))
                        {
                            suiteExtension.LogInfo($"CheckWindowsDesktopRuntimeRegistry: subkeyName is {subKeyName} DisplayName is: {displayName}");
                            // A matching entry with no DisplayVersion, or one that is not a
                            // version string, throws here; the catch below then ends the whole
                            // scan.
                            Version installedVersion = new Version((string)subKey.GetValue("DisplayVersion"));
                            suiteExtension.LogInfo($"CheckWindowsDesktopRuntimeRegistry: Version to check for: {NetVersionToCheckFor}, DisplayVersion is: {installedVersion}");
                            // !(a < b) is the same test as a >= b; together with the Major and
                            // Minor checks, a required 7.0.10 accepts 7.0.14 but not 7.0.9 or
                            // 7.1.0.
                            if (!(installedVersion < NetVersionToCheckFor) && installedVersion.Major == NetVersionToCheckFor.Major && installedVersion.Minor == NetVersionToCheckFor.Minor)
                            {
                                suiteExtension.set_Property(propertyName, "1");
                                suiteExtension.LogInfo($"CheckWindowsDesktopRuntimeRegistry: Installed version: {installedVersion} is greater or equal to the version to check for: {NetVersionToCheckFor}");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                suiteExtension.LogInfo($"CheckWindowsDesktopRuntimeRegistry: Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// Unlike the other two runtime checks, this one reads the x64 result from the 64-bit
        /// registry view and the x86 result from the 32-bit view; a version property that fails to
        /// parse skips both.
        /// </summary>
        internal static void CheckAspNetCore(ISuiteExtension suiteExtension, NetCoreSuiteEntryPoints.NetStruct definedNet)
        {
            try
            {
                string versionToCheck = suiteExtension.get_Property(definedNet.Versionprop);
                suiteExtension.LogInfo($"CheckAspNetCore: Version to check for is: {versionToCheck}");
                Version version = new Version(versionToCheck);

                // Check x86 regardless of what OS we are running on.
                CheckAspNetCoreRegistry(suiteExtension, RegistryView.Registry32, definedNet.X86Installedprop, version.Major, version.Minor, version.Build);


                if (Environment.Is64BitOperatingSystem)
                {
                    CheckAspNetCoreRegistry(suiteExtension, RegistryView.Registry64, definedNet.X64Installedprop, version.Major, version.Minor, version.Build);
                }
            }
            catch (Exception ex)
            {
                suiteExtension.LogInfo($"CheckAspNetCore: Exception: {ex.Message}");
            }
        }

        private static void CheckAspNetCoreRegistry(ISuiteExtension suiteExtension, RegistryView registryView, string propertyName, int major, int minor, int build)
        {
            suiteExtension.set_Property(propertyName, "0");
            try
            {
                using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView);
                // The key path pins the major.minor line, e.g. a required 6.0.3 gives folder v6.0,
                // so the comparison below needs no Major or Minor equality test.
                string folder = $"v{major}.{minor}";
                using var netCoreKey = baseKey.OpenSubKey($@"SOFTWARE\Microsoft\ASP.NET Core\Shared Framework\{folder}");
                if (netCoreKey == null)
                {
                    suiteExtension.LogInfo($@"CheckAspNetCoreRegistry: Registry key 'SOFTWARE\Microsoft\ASP.NET Core\Shared Framework\{folder}' not found!");
                    return;
                }
                suiteExtension.LogInfo($@"CheckAspNetCoreRegistry: Registry key 'SOFTWARE\Microsoft\ASP.NET Core\Shared Framework\{folder}' found.");
                // Any stops at the first subkey name at or above major.minor.max(build,0); a name
                // reached before that which is not a version string throws, so the catch logs it
                // and the property stays "0".
                if (netCoreKey.GetSubKeyNames().Select(subkey => new Version(subkey)).Any(v => v.CompareTo(new Version(major, minor, Math.Max(build, 0))) >= 0))
                {
                    suiteExtension.set_Property(propertyName, "1");
                    suiteExtension.LogInfo($"CheckAspNetCoreRegistry: Installed version is greater or equal to the version to check for: {major}.{minor}.{build}");
                }
            }
            catch (Exception ex)
            {
                suiteExtension.LogInfo($"CheckAspNetCoreRegistry: Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// Checks a single result: only X86Installedprop is written, and the full parsed Version,
        /// including any fourth part, is passed on unchanged.
        /// </summary>
        internal static void CheckNetCoreWinServerHosting(ISuiteExtension suiteExtension, NetCoreSuiteEntryPoints.NetStruct definedNet)
        {
            try
            {
                string versionToCheck = suiteExtension.get_Property(definedNet.Versionprop);
                suiteExtension.LogInfo($"CheckNetCoreWinServerHosting: Version to check for is: {versionToCheck}");
                // An empty or invalid version property throws here, and the result property is not
                // written at all.
                Version versionToCheckFor = new Version(versionToCheck);

                CheckNetCoreWinServerHostingRegistry(suiteExtension, definedNet.X86Installedprop, versionToCheckFor);
            }
            catch (Exception ex)
            {
                suiteExtension.LogInfo($"CheckNetCoreWinServerHosting: Exception: {ex.Message}");
            }
        }

        private static void CheckNetCoreWinServerHostingRegistry(ISuiteExtension suiteExtension, string propertyName, Version versionToCheck)
        {
            suiteExtension.set_Property(propertyName, "0");
            try
            {
                // Only the 32-bit view of the uninstall key is read, whatever the OS bitness.
                using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                using var uninstallKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
                if (uninstallKey == null)
                {
                    suiteExtension.LogInfo($@"CheckNetCoreWinServerHostingRegistry: Registry key 'SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall' not found!");
                    return;
                }
                suiteExtension.LogInfo($@"CheckNetCoreWinServerHostingRegistry: Registry key 'SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall' found.");
                foreach (string subKeyName in uninstallKey.GetSubKeyNames())
                {
                    using RegistryKey subKey = uninstallKey.OpenSubKey(subKeyName);
                    if (subKey != null)
                    {
                        var displayName = (string)subKey.GetValue("DisplayName");
                        if (displayName == null || (!displayName.Contains($@"Microsoft .NET Core {versionToCheck.Major}.{versionToCheck.Minor}") && !displayName.Contains("Windows Server Hosting")) || (!displayName.Contains($@"Microsoft .NET {versionToCheck.Major}.{versionToCheck.Minor}") && !displayName.Contains("Windows Server Hosting"))) continue;
                        suiteExtension.LogInfo($"CheckNetCoreWinServerHostingRegistry: subkeyName is: {subKeyName}, DisplayName is: {displayName}");
                    }
                    if (subKey != null)
                    {
                        // A missing DisplayVersion, or one that is not a version string, throws
                        // here and the catch below ends the scan.
                        Version installedVersion = new Version((string)subKey.GetValue("DisplayVersion"));
                        suiteExtension.LogInfo($"CheckNetCoreWinServerHostingRegistry: Version to check for: {versionToCheck}, DisplayVersion is: {installedVersion}");
                        // With 6.0.3 required, a DisplayVersion of 6.0.8 matches, while 6.0.2 is
                        // older and 7.0.0 fails the Major test.
                        if (installedVersion >= versionToCheck && installedVersion.Major == versionToCheck.Major && installedVersion.Minor == versionToCheck.Minor)
                        {
                            suiteExtension.set_Property(propertyName, "1");
                            suiteExtension.LogInfo($"CheckNetCoreWinServerHostingRegistry: Installed version: {installedVersion} is greater or equal to the version to check for: {versionToCheck}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                suiteExtension.LogInfo($"CheckNetCoreWinServerHostingRegistry: Exception: {ex.Message}");
            }
        }
    }
}
