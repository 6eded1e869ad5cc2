/*
 * Carries garbage-collector runtime flags across an upgrade. BackupAppConfigValuesToGconfig reads
 * gcServer and gcConcurrent from the runtime section of an installed .config file and stores them
 * as attributes in the matching gconfig file on disk. RestoreRuntimeSettingsToVideoAppConfigFile
 * later reads those attributes from the update context's container and writes enabled flags into
 * the target installation's .config. Both methods recognise the same two file names and map them
 * to the same gconfig file and element path.
 */
using System;

namespace ConfigurationUpdater.Upgrades.Video
{
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using Helpers;
    using Interfaces;

    public static class VideoUpgradesHelper
    {
        private static ISeverityLogger? s_logger;
        /// <summary>
        /// The logger is created on first use and cached in the static field. If the manager
        /// returns null, every later access asks again.
        /// </summary>
        private static ISeverityLogger? Logger => s_logger ??= LogManager.Instance.GetClassLogger(typeof(VideoUpgradesHelper));

        /// <summary>
        /// Transforms specific settings which were stored in gconfig files to use the runtime node in the appConfig file
        /// </summary>
        /// <param name="filename">Must be exactly "LantedorRedirector.exe.config" or "LantedorMediaRouter.exe.config" (case insensitive)</param>
        internal static void RestoreRuntimeSettingsToVideoAppConfigFile(string filename, IUpdateContext context)
        {
            string targetFolder = context.UpdateInfo.Target.path;

            Logger?.Information?.Trace($"RestoreRuntimeSettingsToVideoAppConfigFile for {filename}");

            string exeConfigFullName = Path.Combine(targetFolder, filename);
            // These are left unassigned here. The try either assigns both or returns from its
            // catch, which satisfies definite assignment.
            bool gcServerWasEnabled;
            bool gcConcurrentWasEnabled;

            string appConfigFilename, oldAppConfigElement;
            // Matching ignores case. Any other name maps to empty strings, and the method returns
            // without touching anything.
            switch (filename.ToLowerInvariant())
            {
                case "lantedormediarouter.exe.config":
                    appConfigFilename = "MediaRouter.gconfig";
                    oldAppConfigElement = "/configuration/applicationConfiguration";
                    break;
                case "lantedorredirector.exe.config":
                    appConfigFilename = "GeneralSettings.gconfig";
                    oldAppConfigElement = "/configuration/redirector";
                    break;
                default:
                    appConfigFilename = oldAppConfigElement = string.Empty;
                    break;
            }

            if (string.IsNullOrEmpty(appConfigFilename))
            {
                // Nothing to do
                return;
            }

            try
            {
                // Read the element that contains the script initialization values
                var oldAppConfigDocument = context.Container.GetOrCreateDocument(appConfigFilename);
                // The element path, for example /configuration/redirector, is resolved as XPath on
                // the container document. A missing element gives null, and every attribute read
                // below then yields false.
                var oldAppConfigTargetElement = oldAppConfigDocument.XPathSelectElement(oldAppConfigElement);

                // A missing or unparsable attribute leaves false. The combined attribute enables
                // both flags: RuntimeGcServerAndGcConcurrent="True" with the other two absent
                // gives gcServer=true and gcConcurrent=true, while RuntimeGcServer="true" alone
                // gives only gcServer. Parsing ignores case, so the "True" and "False" written by
                // the backup method read back correctly.
                bool.TryParse(oldAppConfigTargetElement?.Attribute("RuntimeGcServerAndGcConcurrent")?.Value, out bool upgradeGcServerPre58);
                bool.TryParse(oldAppConfigTargetElement?.Attribute("RuntimeGcServer")?.Value, out bool upgradeGcServer);
                bool.TryParse(oldAppConfigTargetElement?.Attribute("RuntimeGcConcurrent")?.Value, out bool upgradeGcConcurrent);
                gcServerWasEnabled = upgradeGcServerPre58 || upgradeGcServer;
                gcConcurrentWasEnabled = upgradeGcServerPre58 || upgradeGcConcurrent;

                Logger?.Information?.Trace($"From {appConfigFilename} in context, found gcServer={gcServerWasEnabled} and gcConcurrent={gcConcurrentWasEnabled}");
            }
            catch (Exception ex)
            {
                Logger?.Error?.Trace($"Could not load old gconfig file '{appConfigFilename}': {ex.Message}");
                return;
            }

            // Only enabled flags are restored. When both are false the .config is neither opened
            // nor rewritten, and enabled=false is never written.
            if (!gcServerWasEnabled && !gcConcurrentWasEnabled)
            {
                Logger?.Information?.Trace($"GcServer was not configured in old config file '{appConfigFilename}'");
                return;
            }

            // Try to directly open this .exe.config file
            // If the file doesn't exist, fall back to LantedorServerHost.exe.config next to it
            string targetAppConfigFilename = exeConfigFullName;
            XDocument targetAppConfigDocument;
            XElement targetAppConfigRuntimeElement;
            try
            {
                // Path.Combine appends '..' after the file name and GetFullPath folds it away. For
                // folder T, T\X.exe.config\..\Host.exe.config becomes T\Host.exe.config, a sibling
                // of the missing file.
                if (!File.Exists(exeConfigFullName))
                {
                    // Scenario LantedorServer.exe.compatible.config/exe.update.config (> 5.3.1.2)
                    targetAppConfigFilename = Path.GetFullPath(Path.Combine(exeConfigFullName, @"..", "LantedorServerHost.exe.config"));
                }
                targetAppConfigDocument = XDocument.Load(targetAppConfigFilename);
                // A document without a root throws here and is handled by the catch. A root
                // without a runtime section gets an empty one appended.
                targetAppConfigRuntimeElement = targetAppConfigDocument.Root.Element("runtime");
                if (targetAppConfigRuntimeElement == null)
                {
                    targetAppConfigRuntimeElement = new XElement("runtime");
                    targetAppConfigDocument.Root.Add(targetAppConfigRuntimeElement);
                }
            }
            catch (Exception ex)
            {
                // The message names the fallback file only when it was the one being opened.
                if (exeConfigFullName != targetAppConfigFilename)
                {
                    Logger?.Error?.Trace($"Could not open or assign the runtime section of file '{targetAppConfigFilename}' to update '{exeConfigFullName}': {ex.Message}");
                }
                else
                {
                    Logger?.Error?.Trace($"Could not open or assign the runtime section of file '{exeConfigFullName}': {ex.Message}");
                }
                return;
            }

            if (gcServerWasEnabled)
            {
                Logger?.Information?.Trace($"GcServer was enabled in old config file '{appConfigFilename}'. Copying it into '{exeConfigFullName}'");
                // Removing any existing gcServer elements first leaves exactly one, which is
                // written as enabled="true".
                targetAppConfigRuntimeElement.Elements("gcServer").Remove();
                var gcServerElement = new XElement("gcServer");
                gcServerElement.SetAttributeValue("enabled", true);
                targetAppConfigRuntimeElement.Add(gcServerElement);
            }

            if (gcConcurrentWasEnabled)
            {
                Logger?.Information?.Trace($"GcConcurrent was enabled in old config file '{appConfigFilename}'. Copying it into '{exeConfigFullName}'");
                // This uses the same remove-then-add as gcServer, so repeated upgrades never
                // accumulate duplicates.
                targetAppConfigRuntimeElement.Elements("gcConcurrent").Remove();
                var gcConccurentElement = new XElement("gcConcurrent");
                gcConccurentElement.SetAttributeValue("enabled", true);
                targetAppConfigRuntimeElement.Add(gcConccurentElement);
            }

            // The save always targets the .config path. When the document came from the fallback
            // file, its content plus the runtime flags becomes a new .config for this executable,
            // and the fallback file itself is unchanged.
            try
            {
                // Save changes
                targetAppConfigDocument.Save(exeConfigFullName);
            }
            catch (Exception ex)
            {
                Logger?.Error?.Trace($"Could not write file '{exeConfigFullName}', please manually apply gcServer mode: {ex.Message}");
            }
        }

        /// <summary>
        /// Backups gcServer and gcConccurrent values from App.config files into GConfig files
        /// </summary>
        public static void BackupAppConfigValuesToGconfig(string filename, string installationFolder, System.Action<string> externalLogAction = null)
        {
            var exeConfigFullName = Path.Combine(installationFolder, filename);
            bool gcServerWasEnabled = false;
            bool gcConcurrentWasEnabled = false;
            try
            {
                // A missing .config leaves both flags false, and those false values are still
                // written to the gconfig below.
                if (File.Exists(exeConfigFullName))
                {
                    var document = XDocument.Load(exeConfigFullName);
                    var runtimeEl = document.Root?.Element("runtime");
                    // TryParse leaves false for a missing element, attribute or unparsable value.
                    // Only the first element of each name is read.
                    bool.TryParse(runtimeEl?.Element("gcServer")?.Attribute("enabled")?.Value, out gcServerWasEnabled);
                    bool.TryParse(runtimeEl?.Element("gcConcurrent")?.Attribute("enabled")?.Value, out gcConcurrentWasEnabled);
                }
            }
            catch (Exception ex)
            {
                LoggerErrorTrace($"Could not load old config file '{exeConfigFullName}': {ex.Message}");
            }

            LoggerDebugTrace($"GcServer ({gcServerWasEnabled}) and GcConcurrent ({gcConcurrentWasEnabled}) from the old config file '{exeConfigFullName}'");

            string destinationFilename, oldAppConfigElement;
            // This is the same name mapping as the restore method, so the attributes land where
            // that method reads them.
            switch (filename.ToLowerInvariant())
            {
                case "lantedormediarouter.exe.config":
                    destinationFilename = "MediaRouter.gconfig";
                    oldAppConfigElement = "/configuration/applicationConfiguration";
                    break;
                case "lantedorredirector.exe.config":
                    destinationFilename = "GeneralSettings.gconfig";
                    oldAppConfigElement = "/configuration/redirector";
                    break;
                default:
                    destinationFilename = oldAppConfigElement = string.Empty;
                    break;
            }

            // An unrecognised file name gives an empty array: it has no GConfig file, so nothing is written.
            string[] elementPaths = oldAppConfigElement.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (elementPaths.Length == 0)
            {
                LoggerErrorTrace($"No GConfig file is known for '{filename}'");
                return;
            }

            //Write the settings in its new location
            var gConfigFullname = Path.Combine(installationFolder, "ConfigurationFiles", destinationFilename);
            // An absent gconfig starts as a document holding only the first path segment as its
            // root, for example an empty configuration element.
            XDocument newConfigDocument = File.Exists(gConfigFullname) 
                ? XDocument.Load(gConfigFullname)
                : XDocument.Parse($"<?xml version=\"1.0\" encoding=\"utf-8\"?><{elementPaths[0]}></{elementPaths[0]}>");
            // Element() on the document matches only the root. An existing file whose root has
            // another name yields null and is reported instead of being modified.
            XElement? element = newConfigDocument.Element(elementPaths[0]);
            if (element != null)
            {
                // Walks the remaining segments and creates each missing child, so
                // /configuration/redirector ends on a redirector element under the root.
                foreach (var elementName in elementPaths.Skip(1))
                {
                    var existingElement = element.Element(elementName);
                    if (existingElement == null)
                    {
                        existingElement = new XElement(elementName);
                        element.Add(existingElement);
                    }

                    element = existingElement;
                }

                // bool.ToString() writes "True" or "False". Both flags are written every time, so
                // a disabled value replaces an earlier enabled one.
                element.SetAttributeValue("RuntimeGcServer", gcServerWasEnabled.ToString());
                element.SetAttributeValue("RuntimeGcConcurrent", gcConcurrentWasEnabled.ToString());

                try
                {
                    newConfigDocument.Save(gConfigFullname);
                }
                catch (Exception ex)
                {
                    LoggerErrorTrace($"Could not write file '{gConfigFullname}', GcServer and GcConcurrent have to be applied manually: {ex.Message}");
                }
            }
            else
            {
                LoggerErrorTrace($"Could not interpret the format of '{gConfigFullname}'");
            }

            return;

            // Local helpers send each message both to the optional external callback and to the
            // class logger, at error or debug level.
            void LoggerErrorTrace(string s)
            {
                externalLogAction?.Invoke(s);
                Logger?.Error?.Trace(s);
            }

            void LoggerDebugTrace(string s)
            {
                externalLogAction?.Invoke(s);
                Logger?.Debug?.Trace(s);
            }
        }
    }
}
