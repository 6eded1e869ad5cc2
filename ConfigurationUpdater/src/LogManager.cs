/*
 * Process-wide singleton holding one underlying logger and a per-type cache of ClassLogger
 * wrappers. Initialize keeps the first non-null logger and ignores later ones, so Initialize(null)
 * still leaves room for a later call. Each wrapper captures the logger current at its creation and
 * is then returned unchanged from the cache.
 */
using ConfigurationUpdater.Interfaces;
using System;
using System.Collections.Generic;

namespace ConfigurationUpdater
{
    internal sealed class LogManager
    {
        private ILogger m_logger;

        private static LogManager s_instance;
        public static LogManager Instance => s_instance ?? (s_instance = new LogManager());

        private IDictionary<Type, ISeverityLogger> m_classLoggers = new Dictionary<Type, ISeverityLogger>();
        private LogManager()
        {
        }

        internal void Initialize(ILogger logger)
        {
            if (m_logger != null)
            {
                return;
            }
            m_logger = logger;
        }

        internal ISeverityLogger GetClassLogger(Type classType)
        {
            if (m_classLoggers == null)
            {
                return null;
            }
            
            if (m_classLoggers.TryGetValue(classType, out var value))
            {
                return value;
            }
            else
            {
                // First request for a type creates its wrapper and stores it for every later
                // request.
                return m_classLoggers[classType] = new ClassLogger(m_logger, classType);
            }
        }
    }
}
