namespace ConfigurationUpdater.Interfaces
{
    /// <summary>
    /// Allows to log through multiple tools like Lantedor.Diagnostics, log4net.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// One sink per severity, so a message carries no level of its own.
        /// </summary>
        void Trace(string message);
    }

    /// <summary>
    /// Each property may be null to turn that level off; callers use ?. on both the logger and the
    /// level.
    /// </summary>
    internal interface ISeverityLogger
    {
        /// <summary>
        /// Detailed tracing information useful for troubleshooting complex issues.
        /// </summary>
        ILogger Debug { get; } 
        /// <summary>
        /// General operational messages indicating standard application behavior.
        /// </summary>
        ILogger Information { get; } 
        /// <summary>
        /// Alerts the user about potential issues that don't prevent the application from working. Used in limited cases.
        /// </summary>
        ILogger Warning { get; } 
        /// Critical problems that prevent functionality and require immediate attention.
        ILogger Error { get; } 
    }

    /// <summary>
    /// Single sink that takes the severity as an argument instead.
    /// </summary>
    public interface ISeverityTraceLogger : ILogger
    {
        void Trace(string message, LogSeverityEnum severity);
    }

    public enum LogSeverityEnum
    {
        Debug,
        Information,
        Warning,
        Error
    }
}
