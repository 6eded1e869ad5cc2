/*
 * Runs on every upgrade before any version-specific steps, restoring runtime settings into two
 * video application .exe.config files through the shared update context. Any exception is logged
 * and swallowed, so a failure on the first file skips the second without stopping the caller.
 */
using ConfigurationUpdater.Upgrades.Video;
using ConfigurationUpdater.Interfaces;
using System;
using System.Diagnostics;

namespace ConfigurationUpdater.Updater
{
    /// <summary>
    /// Class responsible of applying updates without any version constraints
    /// </summary>
    internal static class AllVersionUpdater
    {
        private static ISeverityLogger s_logger;
        private static ISeverityLogger Logger => s_logger ?? (s_logger = LogManager.Instance.GetClassLogger(typeof(VideoUpgradesHelper)));
        public static void ApplyUpdates(IUpdateContext context)
        {
            try
            {
                Logger?.Information?.Trace("Transfer GcServer/GcConcurrent from gconfig to .exe.config.");
                VideoUpgradesHelper.RestoreRuntimeSettingsToVideoAppConfigFile("LantedorMediaRouter.exe.config", context);
                VideoUpgradesHelper.RestoreRuntimeSettingsToVideoAppConfigFile("LantedorRedirector.exe.config", context);
            }
            catch (Exception e)
            {
                Logger?.Error?.Trace($"Video updates failed with exception {e}");
            }
        }
    }
}
