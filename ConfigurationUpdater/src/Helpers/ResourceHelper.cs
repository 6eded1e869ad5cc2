/*
 * Static helpers for files embedded as manifest resources in this assembly: an enumerator of every
 * embedded configuration document, a lookup of one XML document, and a byte-for-byte copy of one
 * resource to disk. Both single-resource methods pick the first manifest name that ends with the
 * given file name, so a short name can match a longer one. They share one error convention through
 * ThrowOnErrors: with throwOnErrors false they log and return null or false, with true they throw
 * the prepared exception.
 */
using ConfigurationUpdater.Constants_and_Enums;
using ConfigurationUpdater.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Diagnostics;

namespace ConfigurationUpdater.Helpers
{
    internal class ResourceHelper
    {
        private static ISeverityLogger s_logger;
        private static ISeverityLogger Logger => s_logger ?? (s_logger = LogManager.Instance.GetClassLogger(typeof(ResourceHelper)));
        /// <summary>
        /// The exception is always constructed by the caller; it is thrown only when shouldThrow is
        /// true.
        /// </summary>
        public static void ThrowOnErrors<T>(bool shouldThrow, T exception) where T : Exception
        {
            if (shouldThrow)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Lazy iterator: each resource is read only when the caller reaches it, and its stream is
        /// disposed before the next item is yielded. A resource that is not valid XML makes
        /// XDocument.Load throw into the caller's loop.
        /// </summary>
        public static IEnumerable<(string Name, XDocument Document)> GetAllDefaultConfigsFromResource()
        {
            var assemblyInfo = Assembly.GetAssembly(typeof(ResourceHelper));
            var resourceNames = assemblyInfo.GetManifestResourceNames()
                .Where(r => ConfigurationFileConstants.ConfigurationFileExtensions.Any(r.EndsWith));
            foreach(var resourceName in resourceNames)
            {
                using (Stream sourceStream = assemblyInfo.GetManifestResourceStream(resourceName))
                {
                    yield return (resourceName, XDocument.Load(sourceStream));
                }
            }
        }

        /// <summary>
        /// Return the default document, using the content of the file "sourceFile", embedded in this assembly's resources.
        /// </summary>
        public static XDocument GetDocumentFromResource(string sourceFile, bool throwOnErrors = false)
        {
            // An empty or null name gives null, or ArgumentNullException when throwOnErrors is
            // true.
            if (string.IsNullOrEmpty(sourceFile))
            {
                ThrowOnErrors(throwOnErrors, new ArgumentNullException(nameof(sourceFile)));
                return null;
            }

            Assembly resourcesAssembly = Assembly.GetAssembly(typeof(ResourceHelper));
                
            // Suffix matching means "Server.gconfig" also matches a resource named
            // "X.ExtensionServer.gconfig"; the first match in manifest order wins.
            var resourceName = resourcesAssembly.GetManifestResourceNames().FirstOrDefault(name => name.EndsWith(sourceFile));
                
            if (string.IsNullOrEmpty(resourceName))
            {
                var message = $"Embedded resource file {sourceFile} not found.";
                Logger?.Warning?.Trace(message);
                ThrowOnErrors(throwOnErrors, new FileNotFoundException(message));
                return null;
            }

            Stream s = resourcesAssembly.GetManifestResourceStream(resourceName);

            // The stream is disposed whether or not parsing succeeds; a parse error propagates
            // regardless of throwOnErrors.
            try
            {
                return XDocument.Load(s);
            }
            finally
            {
                s?.Dispose();
            }
        }

        /// <summary>
        /// Copies "sourceFileName" from this assembly's embedded resources, into any desired "targetFullName".
        /// </summary>
        public static bool CopyResourceFile(string sourceFileName, string targetFullName, bool throwOnErrors = false)
        {
            if (string.IsNullOrEmpty(sourceFileName))
            {
                Logger?.Warning?.Trace("CopyResourceFile with source file name empty");
                ThrowOnErrors(throwOnErrors, new ArgumentNullException(nameof(sourceFileName)));
                return false;
            }

            if (string.IsNullOrEmpty(targetFullName))
            {
                Logger?.Warning?.Trace("CopyResourceFile with target file name empty");
                ThrowOnErrors(throwOnErrors, new ArgumentNullException(nameof(targetFullName)));
                return false;
            }

            Assembly resourcesAssembly = Assembly.GetAssembly(typeof(ResourceHelper));
            var resourceNames = resourcesAssembly.GetManifestResourceNames();

            // An assembly with no embedded resources is reported separately from a missing name.
            if (resourceNames.Length == 0)
            {
                var message = $"No Embedded resource files exist in assembly {resourcesAssembly}.";
                Logger?.Warning?.Trace(message);
                ThrowOnErrors(throwOnErrors, new Exception(message));
                return false;
            }

            string resourceName = resourceNames.FirstOrDefault(name => name.EndsWith(sourceFileName));

            if (string.IsNullOrEmpty(resourceName))
            {
                string message = $"Embedded resource file {sourceFileName} not found.";
                Logger?.Warning?.Trace(message);
                ThrowOnErrors(throwOnErrors, new Exception(message));
                return false;
            }

            try
            {
                // FileMode.Create creates the file or truncates an existing one, and
                // FileShare.None blocks other opens during the write; the target's directory must
                // already exist.
                using (Stream s = resourcesAssembly.GetManifestResourceStream(resourceName))
                using (var newFile = new FileStream(targetFullName, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    // If the stream is null or unreadable, the target file is still created empty
                    // and the method returns true.
                    if (s != null && s.CanRead)
                    {
                        // The whole resource is buffered in memory; its length is cast to int for
                        // the read and write counts.
                        int availableSize = (int)s.Length;
                        var fileBuffer = new byte[s.Length];
                        Logger?.Debug?.Trace("Reading " + sourceFileName + " from resources.");
                        s.Read(fileBuffer, 0, availableSize);
                        Logger?.Debug?.Trace("Saving " + sourceFileName + " in [" + targetFullName + "].");
                        newFile.Write(fileBuffer, 0, availableSize);
                    }
                    else
                    {
                        Logger?.Debug?.Trace("Could not read [" + sourceFileName + "] from resources.");
                    }
                }
            }
            catch (Exception e)
            {
                // Any I/O failure is logged by message only and rethrown only when throwOnErrors
                // is true.
                Logger?.Error?.Trace(e.Message);
                ThrowOnErrors(throwOnErrors, e);
                return false;
            }
            return true;
        }
    }
}
