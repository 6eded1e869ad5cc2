/*
 * Adapts one underlying logger to a fixed source name and severity, prefixing each message; e.g.
 * name ConfigurationUpdater.FileManager at Warning gives
 * "[ConfigurationUpdater.FileManager][Warning]: text".
 */
using ConfigurationUpdater.Interfaces;

namespace ConfigurationUpdater
{
    internal sealed class SeverityLogger : ILogger
    {
        private readonly string m_severityString;
        private readonly LogSeverityEnum m_severity;
        private readonly string m_loggerName;
        private readonly ILogger m_logger;

        internal SeverityLogger(ILogger logger, string loggerName, LogSeverityEnum logSeverity)
        {
            m_logger = logger;
            m_loggerName = loggerName;
            m_severity = logSeverity;
            m_severityString = logSeverity.ToString();
        }
                
        public void Trace(string message)
        {
            string formattedMessage = FormatMessage(message);
            // A logger implementing ISeverityTraceLogger also receives the severity value;
            // otherwise only the formatted text is passed, and a null logger drops the message.
            if (m_logger is ISeverityTraceLogger advancedLogger)
            {
                advancedLogger.Trace(formattedMessage, m_severity);
            }
            else
            {
                m_logger?.Trace(formattedMessage);
            }
        }

        private string FormatMessage(string message)
        {
            return $"[{m_loggerName}][{m_severityString}]: {message}";
        }
    }
}
