using System;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Data.SqlClient;

namespace Lantedor.Data
{
    /// <summary>
    /// SQL Server routines for the product's databases, over Windows authentication.
    /// </summary>
    public static class TSqlDatabaseHelper
    {
        /// <summary>Seconds to wait for a connection.</summary>
        private const int ConnectTimeout = 10;

        /// <summary>Extension of backup files.</summary>
        private const string BackupExtension = ".bak";

        /// <summary>
        /// Tells whether a SQL Server instance accepts a connection.
        /// </summary>
        /// <param name="server">The instance (e.g. <c>.\SQLEXPRESS</c>).</param>
        /// <returns>True when a connection to its master database opens.</returns>
        public static bool IsServerPresent(string server)
        {
            try
            {
                using (SqlConnection connection = OpenMaster(server))
                {
                    return connection.State == ConnectionState.Open;
                }
            }
            catch (SqlException e)
            {
                Trace.TraceWarning("SQL Server {0} not reachable: {1}", server, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Tells whether a database exists on an instance.
        /// </summary>
        /// <param name="server">The instance.</param>
        /// <param name="database">The database name.</param>
        /// <returns>True when the instance lists the database.</returns>
        public static bool IsDatabasePresent(string server, string database)
        {
            using (SqlConnection connection = OpenMaster(server))
            using (var command = new SqlCommand("SELECT COUNT(*) FROM sys.databases WHERE name = @database", connection))
            {
                command.Parameters.Add("@database", SqlDbType.NVarChar, 128).Value = database;
                return (int)command.ExecuteScalar() > 0;
            }
        }

        /// <summary>
        /// Gets the file a backup of a database goes to: <c>&lt;folder&gt;/&lt;database&gt;[_yyyyMMdd_HHmmss].bak</c>,
        /// characters not allowed in file names replaced by '_'. Without a folder, the instance's
        /// default backup folder is used.
        /// </summary>
        /// <param name="server">The instance (asked for its default backup folder only when <paramref name="backupFolder"/> is empty).</param>
        /// <param name="backupFolder">The folder, as seen by the instance.</param>
        /// <param name="database">The database name.</param>
        /// <param name="appendTimestamp">True to add the local date and time, so earlier backups are kept.</param>
        /// <returns>The backup file path.</returns>
        public static string GetBackupFilename(string server, string backupFolder, string database, bool appendTimestamp)
        {
            if (string.IsNullOrEmpty(backupFolder))
            {
                backupFolder = GetDefaultBackupFolder(server);
            }
            char[] invalid = Path.GetInvalidFileNameChars();
            string name = new string(database.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
            if (appendTimestamp)
            {
                name += "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
            }
            return Path.Combine(backupFolder, name + BackupExtension);
        }

        /// <summary>
        /// Takes a full backup of a database into a file, replacing the backup sets it holds.
        /// </summary>
        /// <param name="server">The instance.</param>
        /// <param name="database">The database name.</param>
        /// <param name="backupFile">The backup file, as seen by the instance.</param>
        /// <returns>True when the backup completed; false when SQL Server reported an error.</returns>
        public static bool BackupDB(string server, string database, string backupFile)
        {
            try
            {
                using (SqlConnection connection = OpenMaster(server))
                using (var command = new SqlCommand("BACKUP DATABASE @database TO DISK = @backupFile WITH INIT", connection))
                {
                    command.CommandTimeout = 0;
                    command.Parameters.Add("@database", SqlDbType.NVarChar, 128).Value = database;
                    command.Parameters.Add("@backupFile", SqlDbType.NVarChar, 260).Value = backupFile;
                    command.ExecuteNonQuery();
                    return true;
                }
            }
            catch (SqlException e)
            {
                Trace.TraceError("Backup of {0} to {1} failed: {2}", database, backupFile, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads from msdb when a database was last backed up (full, differential, log).
        /// </summary>
        /// <param name="connection">An open connection to the instance.</param>
        /// <param name="database">The database name.</param>
        /// <returns>The dates; null dates when msdb could not be read.</returns>
        public static DatabaseLastBackupInfo GetDatabaseBackupInfo(SqlConnection connection, string database)
        {
            const string query =
                "SELECT MAX(CASE WHEN type = 'D' THEN backup_finish_date END), " +
                "MAX(CASE WHEN type = 'I' THEN backup_finish_date END), " +
                "MAX(CASE WHEN type = 'L' THEN backup_finish_date END) " +
                "FROM msdb.dbo.backupset WHERE database_name = @database";

            var info = new DatabaseLastBackupInfo { RetrievalDate = DateTime.Now };
            try
            {
                using (var command = new SqlCommand(query, connection))
                {
                    command.Parameters.Add("@database", SqlDbType.NVarChar, 128).Value = database;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            info.LastBackupDate = reader.IsDBNull(0) ? DateTime.MinValue : reader.GetDateTime(0);
                            info.LastDiffBackupDate = reader.IsDBNull(1) ? DateTime.MinValue : reader.GetDateTime(1);
                            info.LastLogBackupDate = reader.IsDBNull(2) ? DateTime.MinValue : reader.GetDateTime(2);
                        }
                    }
                }
            }
            catch (SqlException e)
            {
                Trace.TraceWarning("Backup history of {0} not readable: {1}", database, e.Message);
            }
            return info;
        }

        /// <summary>
        /// Gets the instance's default backup folder.
        /// </summary>
        private static string GetDefaultBackupFolder(string server)
        {
            using (SqlConnection connection = OpenMaster(server))
            using (var command = new SqlCommand("SELECT CAST(SERVERPROPERTY('InstanceDefaultBackupPath') AS nvarchar(260))", connection))
            {
                return command.ExecuteScalar() as string ?? string.Empty;
            }
        }

        /// <summary>
        /// Opens a connection to an instance's master database with Windows authentication.
        /// </summary>
        private static SqlConnection OpenMaster(string server)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = server,
                InitialCatalog = "master",
                IntegratedSecurity = true,
                ConnectTimeout = ConnectTimeout,
            };
            var connection = new SqlConnection(builder.ConnectionString);
            try
            {
                connection.Open();
            }
            catch
            {
                connection.Dispose();
                throw;
            }
            return connection;
        }
    }
}
