using System;
using ConfigurationUpdater.Interfaces;

namespace Lantedor.Installation.Upgrades
{
    /// <summary>
    /// Sends ConfigurationUpdater's messages to InstallHelper's log.
    /// </summary>
    public class ConfigurationFilesUpgradesLogger : ILogger
    {
        private readonly Action<string> m_log;

        public ConfigurationFilesUpgradesLogger(Action<string> log)
        {
            m_log = log;
        }

        public void Trace(string message)
        {
            m_log(message);
        }
    }
}
