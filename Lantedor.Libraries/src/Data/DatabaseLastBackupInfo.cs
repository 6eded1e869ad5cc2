using System;

namespace Lantedor.Data
{
    /// <summary>
    /// When a database was last backed up, by backup type. A date is null when it could not be
    /// read and <see cref="DateTime.MinValue"/> when no such backup was ever taken.
    /// </summary>
    public class DatabaseLastBackupInfo
    {
        /// <summary>Gets the end of the last full backup.</summary>
        public DateTime? LastBackupDate { get; internal set; }

        /// <summary>Gets the end of the last differential backup.</summary>
        public DateTime? LastDiffBackupDate { get; internal set; }

        /// <summary>Gets the end of the last transaction log backup.</summary>
        public DateTime? LastLogBackupDate { get; internal set; }

        /// <summary>Gets when this information was read.</summary>
        public DateTime RetrievalDate { get; internal set; }
    }
}
