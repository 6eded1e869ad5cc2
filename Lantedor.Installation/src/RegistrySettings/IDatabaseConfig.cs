/*
 * Database settings as read-write properties: server and database names, backup switch, folder,
 * frequency, time of day, retention count and two notification thresholds.
 */
using System;
using Microsoft.Win32;

namespace Lantedor.Installation.RegistrySettings
{
    /// <summary>
    /// Application configuration based on SecurityCenterConfig.xml
    /// </summary>
    public interface IDatabaseConfig
    {
        string DataServer { get; set; }
        string Database { get; set; }
        bool BackupEnabled { get; set; }
        string BackupFolder { get; set; }
        int BackupFrequencies { get; set; }
        TimeSpan BackupTime { get; set; }
        int BackupKeep { get; set; }
        int AvailableDiskSpaceNotification { get; set; }
        int DatabaseUsageNotification { get; set; }
    }
}
