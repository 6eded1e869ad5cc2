using System.Runtime.Versioning;

using Microsoft.Win32;
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using  Lantedor.Utils.RegistryUtils;

namespace Lantedor.Installation.RegistrySettings
{
    /// <summary>
    /// 	Provides helper functions regarding the registry
    /// </summary>
    public class RegistryHelper
    {
        /// <summary>
        /// Reference version for Synergis
        /// </summary>
        public const int SENTINEL_REGISTRY_PRODUCT_MAJOR_VERSION = 3;

        /// <summary>
        /// Reference version for Synergis
        /// </summary>
        public const int SENTINEL_REGISTRY_PRODUCT_MINOR_VERSION = 0;
        
        /// <summary>
        /// Filled with a major and minor number, e.g. (2, 5) gives "Synergis 2.5"; must stay in
        /// step with the regex below so found keys can be rebuilt.
        /// </summary>
        public const string SENTINEL_REGISTRY_PRODUCTPATH_STRINGFORMAT = "Synergis {0}.{1}";

        /// <summary>
        /// Each group matches a single digit, so a key like "Synergis 10.0" only matches on its
        /// "0.0" part; the match is not anchored, so extra text around it is accepted. Key names
        /// are case-insensitive (Mono lists them in lower case), so the match ignores case.
        /// </summary>
        public const string SENTINEL_REGISTRY_PRODUCTPATH_REGEX = @"(?i)Synergis (\d)\.(\d)"; 

        /// <summary>
        /// Must equal the string format applied to the major and minor constants above, since
        /// copies target this name while the search builds names from the format.
        /// </summary>
        public const string SENTINEL_REGISTRY_PRODUCTVERSION = "Synergis 3.0";

        /// <summary>
        /// List of registry keys to exclude from copying to new target (added at startup)
        /// </summary>
        static readonly List<string> RegistryKeysToExcludeFromCopy;

        /// <summary>
        /// Entries are full value paths in lower case, because OnCopyingValue lowers the key name
        /// plus value name before looking them up.
        /// </summary>
        static RegistryHelper()
        {
            // add registry keys to exclude when copying registry from old version to new version
            // use the format XXX.ToLower() cause the comparison is lower charset
            RegistryKeysToExcludeFromCopy = new List<string>();

            // don't copy the following elements since they aren't version independant and installer sets them anyway
            RegistryKeysToExcludeFromCopy.Add(string.Format("HKEY_CURRENT_USER\\{0}\\{1}", @"Software\Lantedor\" + RegistryHelper.SENTINEL_REGISTRY_PRODUCTVERSION, "Language").ToLower());
            // The paths are built from the current version key, so they match only values being
            // written under the new branch, not under the old one being read.
            RegistryKeysToExcludeFromCopy.Add(string.Format("HKEY_LOCAL_MACHINE\\{0}\\{1}", @"Software\Lantedor\" + RegistryHelper.SENTINEL_REGISTRY_PRODUCTVERSION, "Language").ToLower());
            RegistryKeysToExcludeFromCopy.Add(string.Format("HKEY_LOCAL_MACHINE\\{0}\\{1}", @"Software\Lantedor\" + RegistryHelper.SENTINEL_REGISTRY_PRODUCTVERSION, "AudioFolder").ToLower());
            RegistryKeysToExcludeFromCopy.Add(string.Format("HKEY_LOCAL_MACHINE\\{0}\\{1}", @"Software\Lantedor\" + RegistryHelper.SENTINEL_REGISTRY_PRODUCTVERSION, "DatabaseScriptsFolder").ToLower());
            RegistryKeysToExcludeFromCopy.Add(string.Format("HKEY_LOCAL_MACHINE\\{0}\\{1}", @"Software\Lantedor\" + RegistryHelper.SENTINEL_REGISTRY_PRODUCTVERSION, "HelpFolder").ToLower());
            RegistryKeysToExcludeFromCopy.Add(string.Format("HKEY_LOCAL_MACHINE\\{0}\\{1}", @"Software\Lantedor\" + RegistryHelper.SENTINEL_REGISTRY_PRODUCTVERSION, "InstallDirClient").ToLower());
            RegistryKeysToExcludeFromCopy.Add(string.Format("HKEY_LOCAL_MACHINE\\{0}\\{1}", @"Software\Lantedor\" + RegistryHelper.SENTINEL_REGISTRY_PRODUCTVERSION, "InstallDirServer").ToLower());
  
            // don't copy the following elements cause these keys were removed from SENTINEL_REGISTRY_PRODUCTVERSION
            RegistryKeysToExcludeFromCopy.Add(string.Format("HKEY_LOCAL_MACHINE\\{0}\\{1}\\{2}", @"Software\Lantedor\" + RegistryHelper.SENTINEL_REGISTRY_PRODUCTVERSION, "Reporting", "TemplatesFile").ToLower());
            // These Reporting values are no longer carried over; ReportingConfig still reads
            // TemplatesPath from the current key, so it comes from the installer.
            RegistryKeysToExcludeFromCopy.Add(string.Format("HKEY_LOCAL_MACHINE\\{0}\\{1}\\{2}", @"Software\Lantedor\" + RegistryHelper.SENTINEL_REGISTRY_PRODUCTVERSION, "Reporting", "TemplatesPath").ToLower());
           
  
            // dont copy the following elements cause these values changed from version to version and installer sets the correct one
            RegistryKeysToExcludeFromCopy.Add(string.Format("HKEY_LOCAL_MACHINE\\{0}\\{1}\\{2}", @"Software\Lantedor\" + RegistryHelper.SENTINEL_REGISTRY_PRODUCTVERSION, "Controller", "Active").ToLower());
            // The Active flags of the three services are always left as the installer writes them,
            // whatever the older install held.
            RegistryKeysToExcludeFromCopy.Add(string.Format("HKEY_LOCAL_MACHINE\\{0}\\{1}\\{2}", @"Software\Lantedor\" + RegistryHelper.SENTINEL_REGISTRY_PRODUCTVERSION, "DataStore", "Active").ToLower());
            RegistryKeysToExcludeFromCopy.Add(string.Format("HKEY_LOCAL_MACHINE\\{0}\\{1}\\{2}", @"Software\Lantedor\" + RegistryHelper.SENTINEL_REGISTRY_PRODUCTVERSION, "WatchDog", "Active").ToLower());
       
        }

        /// <summary>
        ///  this method is called back prior to copying a value.
        /// </summary>
        /// <param name="e"></param>
        static void OnCopyingValue(RegistryCopyEventArgs e)
        {
            // build complete key name in a string in lower case exactly like used 
            string strFullKeyName = string.Format("{0}\\{1}", e.Key.Name, e.Name).ToLower();
            // cancel the copy of values that are in the exclusion list
            e.Cancel = RegistryHelper.RegistryKeysToExcludeFromCopy.Contains(strFullKeyName);
        }


        /// <summary>
        /// Copies the most recent registry keys from the previous installs to the current SENTINEL_REGISTRY_PRODUCTPATH
        /// </summary>
        /// <returns>bool</returns>
        public static bool CopyRegistryBranch()
        {
            // With no argument, only the current user hive is searched and copied.
            return CopyRegistryBranch(false);
        }


        /// <summary>
        /// Copies the most recent registry keys from the previous installs to the current SENTINEL_REGISTRY_PRODUCTPATH
        /// </summary>
        /// <param name="fLocalMachine">if true, copy HKEY_LOCAL_MACHINE instead of HEKY_CURRENT_USER</param>
        /// <returns>bool</returns>
        public static bool CopyRegistryBranch(bool fLocalMachine)
        {
            // Only branches at or below this version are candidates, so a newer install's keys are
            // never copied down.
            Version versionCurrent     = new Version( SENTINEL_REGISTRY_PRODUCT_MAJOR_VERSION, SENTINEL_REGISTRY_PRODUCT_MINOR_VERSION );
            // The empty Version compares lower than any parsed version, so the first valid
            // candidate always wins at first.
            Version versionMostRecent  = new Version();
            Regex   regexProductPath   = new Regex( SENTINEL_REGISTRY_PRODUCTPATH_REGEX );
            // OpenSubKey on the chosen root opens read-only handles; the search only reads.
            RegistryKey keyRoot        = fLocalMachine? Registry.LocalMachine : Registry.CurrentUser;

            // search for most recent Synergis registry key
            using ( RegistryKey keyLantedor = keyRoot.OpenSubKey(@"Software\Lantedor") )
            {
                // return false if we cant find the Software\Lantedor key 
                if (keyLantedor == null)
                {
                    // No Lantedor key means nothing to migrate, so false is the same result as
                    // finding no older branch.
                    return false;
                }

                // Subkeys are not returned in version order, so every one is checked and the
                // highest qualifying version is kept.
                foreach ( string strSubKey in keyLantedor.GetSubKeyNames() )
                {
                    Match match = regexProductPath.Match(strSubKey);
                    // if we have a Synergis key 
                    if ( match.Success )
                    {
                        // The groups hold single digits, so int.Parse cannot fail here.
                        Version versionCursor = new Version( int.Parse( match.Groups[1].Value ), int.Parse( match.Groups[2].Value ) );
                        // if the version we are in the process of checking is not newer than the current one but
                        // more recent than the branch found so far, check that it has the Synergis\Common key. If yes, we found
                        // our most recent branch since Synergis\Common is what we need to copy
                        if ( ( versionCursor <= versionCurrent ) && ( versionCursor > versionMostRecent ) )
                        {
                            // Rebuilds the name from the parsed numbers, e.g. 2.5 gives
                            // "Software\Lantedor\Synergis 2.5\Common"; a branch without Common is
                            // skipped.
                            string strRegistryKeyPath = String.Format(SENTINEL_REGISTRY_PRODUCTPATH_STRINGFORMAT, versionCursor.Major, versionCursor.Minor);
                            strRegistryKeyPath = string.Format(@"{0}\{1}\{2}", @"Software\Lantedor", strRegistryKeyPath, "Common");
                            // Only the handle's null check is used; it is disposed at the end of
                            // this block.
                            using RegistryKey keySentinelMostRecent = keyRoot.OpenSubKey( strRegistryKeyPath );

                            // if the particular key we want has been found, we've got a winner 
                            if ( keySentinelMostRecent != null )
                            {
                                // The current version itself can win here when it already has a
                                // Common key; the check below then skips the copy.
                                versionMostRecent = versionCursor;
                            }
                        }
                    }
                }
            }

            // if at some point a previous version was found in the registry, then 
            // copy its branch into the SENTINEL_REGISTRY_PRODUCTVERSION key
            if ( versionMostRecent != versionCurrent && versionMostRecent.Major > 0)
            {
                // Copy runs only when an older branch with Common was found; Major > 0 rules out
                // the empty starting Version.
                string strPreviousVersionRegistryPath = String.Format(SENTINEL_REGISTRY_PRODUCTPATH_STRINGFORMAT, versionMostRecent.Major, versionMostRecent.Minor);
                string strPreviousVersionFullRegistryPath = string.Format("{0}\\{1}", @"Software\Lantedor", strPreviousVersionRegistryPath);

                // The whole old version branch is copied, not just Common, into the current
                // version key.
                string strCurrentVersionFullRegistryPath = string.Format("{0}\\{1}", @"Software\Lantedor", SENTINEL_REGISTRY_PRODUCTVERSION );


                // before copying key handle the copy event through a callback
                Lantedor.Utils.RegistryUtils.TRegistryHelper.CopyingValue += new TRegistryHelper.RegistryCopyEventHandler(OnCopyingValue);
                // The handler is static and shared, so it is removed in finally to keep it from
                // firing on later, unrelated copies even if CopyKey throws.
                try
                {
                    // in most cases, we don't want to copy these pseudo-generic values
                    Lantedor.Utils.RegistryUtils.TRegistryHelper.CopyKey(keyRoot, strPreviousVersionFullRegistryPath, strCurrentVersionFullRegistryPath);
                }
                finally
                {
                    // unregister from the copying event (onetime event)
                    Lantedor.Utils.RegistryUtils.TRegistryHelper.CopyingValue -= new TRegistryHelper.RegistryCopyEventHandler(OnCopyingValue);
                }
                // True means a copy was attempted, not that each value was copied; excluded values
                // are cancelled silently.
                return true;
            }

            // Reached when the current version was the best match or no qualifying older branch
            // exists.
            return false;

        }

        /// <summary>
        /// Moves a registry value from one key to another.
        /// </summary>
        /// <param name="strSource"></param>
        /// <param name="strSourceName"></param>
        /// <param name="strTarget"></param>
        /// <param name="strTargetName"></param>
        /// <param name="bOverwrite"></param>
        /// <returns></returns>
        public static bool MoveRegistryValue(string strSource, string strSourceName, string strTarget, string strTargetName, bool bOverwrite)
        {
            // Always works on HKEY_LOCAL_MACHINE; both paths are relative to it.
            RegistryKey rootKey = Registry.LocalMachine;
            if (rootKey == null)
            {
                return false;
            }

            // Opened writable because the value is deleted after the move.
            using (RegistryKey sourceKey = rootKey.OpenSubKey(strSource, true))
            {
                if (sourceKey == null)
                {
                    return false;
                }

                // Get old value
                object oOldValue = sourceKey.GetValue(strSourceName);
                // A missing source value returns false and leaves the target untouched.
                if (oOldValue == null)
                {
                    return false;
                }

                // open target key... create if does not exist
                using RegistryKey targetKey = rootKey.CreateSubKey(strTarget);
                // CreateSubKey gives a writable key, creating it if needed; the handle is
                // disposed with the source key's.
                object      oTargetValue  = targetKey.GetValue(strTargetName);
                
                // override only if set and (not present or overwrite is true)
                if ((oTargetValue == null) | ((oTargetValue != null) & bOverwrite))
                {
                    // write it
                    targetKey.SetValue(strTargetName, oOldValue);

                    // delete it
                    sourceKey.DeleteValue(strSourceName);
                }
            }
            // Also returns true when the target existed and bOverwrite was false, even though
            // nothing moved and the source value stays.
            return true;
        }

        /// <summary>
        /// Whether this installation will create a new registry, or if existing setting have to be migrated.
        /// </summary>
        /// <remarks>
        /// We have to migrate user configuration if a Lantedor key exists, but not the current Synergis version key.
        /// </remarks>
        public static bool IsUpgradeRequired
        {
            // Reads HKEY_LOCAL_MACHINE only, even though CopyRegistryBranch defaults to the
            // current user hive.
            get
            {
                // Has a product already installed, but not the current version
                using RegistryKey keyLantedor = Registry.LocalMachine.OpenSubKey(@"Software\Lantedor");
                using RegistryKey keyCurrent = Registry.LocalMachine.OpenSubKey(@"Software\Lantedor\" + SENTINEL_REGISTRY_PRODUCTVERSION);
                return keyLantedor != null && keyCurrent == null;
            }
        }
    }
}
