/*
 * Bundles four severity-specific loggers for one class, all forwarding to the same underlying
 * logger and tagged with the class's name, so callers pick a severity property and call Trace on
 * it.
 */
using ConfigurationUpdater.Interfaces;
using System;

namespace ConfigurationUpdater
{
    internal sealed class ClassLogger : ISeverityLogger
    {
        internal ClassLogger(ILogger logger, Type classType)
        {
            Debug = new SeverityLogger(logger, FormatClassName(classType), LogSeverityEnum.Debug);
            Information = new SeverityLogger(logger, FormatClassName(classType), LogSeverityEnum.Information);
            Warning = new SeverityLogger(logger, FormatClassName(classType), LogSeverityEnum.Warning);
            Error = new SeverityLogger(logger, FormatClassName(classType), LogSeverityEnum.Error);
        }

        public ILogger Debug { get; }

        public ILogger Information { get; }

        public ILogger Warning { get; }

        public ILogger Error { get; }

        /// <summary>
        /// The tag is the namespace-qualified name, e.g. ConfigurationUpdater.FileManager.
        /// </summary>
        private string FormatClassName(Type classType)
        {
            return classType.FullName;
        }
    }
}
