/*
 * Decides whether the partition upgrade has to run against a directory database, connecting with
 * integrated Windows authentication. IsNeeded opens one connection and first reads VersionInfo: a
 * version at or above 530004 means no upgrade. Otherwise it counts hierarchical entities whose
 * Section, Section2 or Section3 holds a value other than one fixed GUID; the upgrade is needed
 * when that count is not zero. Connection and query failures propagate as exceptions.
 */
using Lantedor.Sentinel.Common;
using Lantedor.Sentinel.Common.Config.Define;
using Microsoft.Data.SqlClient;
using System;
using System.Linq;

namespace Lantedor.Installation
{
    class PartitionUpgradeToolValidation
    {
        static readonly int PartitionChangesDatabaseVersion = 530004;

        /// <summary>
        /// Check in database if the upgrade is needed.
        /// Need +
        ///   - Upgrade was not done before
        ///   - Found entities in the wrong partition
        /// </summary>
        /// <param name="databaseServer">Database server</param>
        /// <param name="databaseName">Database name</param>
        /// <returns>True if upgrade is needed</returns>
        public static bool IsNeeded(string databaseServer, string databaseName)
        {
            using (var connection = BuildConnection(databaseServer, databaseName))
            {
                connection.Open();
                
                // The version check runs first, so an upgraded database is never scanned for
                // entities.
                if (UpgradeAlreadyDone(connection))
                    return false;
                return !IsLogicalEntitiesOnlyInPublicPartition(connection);
            }
        }

        private static SqlConnection BuildConnection(string databaseServer, string databaseName)
        {
            var connectionStringBuilder = new SqlConnectionStringBuilder
            {
                DataSource = databaseServer,
                InitialCatalog = databaseName,
                PersistSecurityInfo = false,
                IntegratedSecurity = true,
                ApplicationName = "InstallHelper",
            };

            return new SqlConnection(connectionStringBuilder.ToString());
        }

        private static bool IsLogicalEntitiesOnlyInPublicPartition(SqlConnection connection)
        {
            var hierarchicalTypes = GlobalTypes.HierarchichalEntityTypes.Cast<int>().ToList();
            // The joined type values go straight into the IN list of the query below.
            string ids = hierarchicalTypes.StringJoin(",");

            var section1Guid = Guid.Parse("{00000000-0000-0000-0000-00000000000B}");

            string countPrivateLogicalEntitiesQuery = string.Format(
                "SELECT COUNT(Guid) from Entity WHERE Type IN ( {0} ) " +
                "AND ((Section <> '{1}' AND Section IS NOT NULL) OR " +
                "(Section2 <> '{1}' AND Section2 IS NOT NULL) OR " +
                "(Section3 <> '{1}' AND Section3 IS NOT NULL))", ids, section1Guid);

            using (SqlCommand cmd = new SqlCommand(countPrivateLogicalEntitiesQuery, connection))
            {
                // COUNT returns an int, so a result of 0 means every matching entity has null or
                // the fixed GUID in all three section columns.
                return (int)cmd.ExecuteScalar() == 0;
            }
        }

        private static bool UpgradeAlreadyDone(SqlConnection connection)
        {
            string getDatabaseVersionQuery = string.Format("SELECT [DBType], [VersionNo] FROM [VersionInfo]");
            using (SqlCommand cmd = new SqlCommand(getDatabaseVersionQuery, connection))
            {
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Only the first row is read; a DBType other than 1 stops the check with
                        // an exception.
                        if (reader.GetByte(0) != 1)
                            throw new Exception("Specified database is not a directory database");

                        var databaseVersion = reader.GetInt32(1);
                        // For example, version 530003 means the upgrade is still pending and
                        // 530004 means it is already done.
                        return databaseVersion >= PartitionChangesDatabaseVersion; // Data is partition aware
                    }
                }
            }

            // Reached only when VersionInfo has no rows.
            throw new Exception("No version entry found in the specified database");
        }
    }
}
