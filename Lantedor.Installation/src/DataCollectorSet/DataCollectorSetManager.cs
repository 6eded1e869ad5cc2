/*
 * Builds performance log data collector sets from XML templates and creates or deletes them
 * through the PLA COM library, choosing the sets by installation type. Create formats each
 * template with the set's name and a folder under PerfLogs, then runs CreateAsync for one set at a
 * time, waiting at most twenty minutes for each. On a timeout it requests a memory dump and
 * throws. CreateAsync queries any existing set, stops it if it is running, commits the new XML and
 * can optionally start it with retries. Delete builds the same names, then queries, stops and
 * deletes each set, logging COM failures instead of throwing. Both public methods write every
 * formatted XML into one shared static dictionary keyed by set name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

using PlaLibrary;

using Lantedor.Diagnostics.Dump;
using Lantedor.Installation.Resources;

namespace Lantedor.Installation.DataCollectorSet
{
    internal static class DataCollectorSetManager
    {
        /// <summary>
        /// A start attempt counts as timed out after five minutes; the start call itself is not
        /// cancelled and keeps running on its pool thread.
        /// </summary>
        private static readonly TimeSpan DataCollectorSetStartTimeout = TimeSpan.FromMinutes(5);
        private static readonly TimeSpan DataCollectorSetStartRetryDelay = TimeSpan.FromMinutes(1);
        /// <summary>
        /// Counts all start attempts, not extra retries: attemptsRemaining starts at 2 and drops
        /// after every attempt, so a set gets at most two starts with one retry delay between them.
        /// </summary>
        private static readonly int DataCollectorSetStartRetryCount = 2;
        
        /// <summary>
        /// Bounds one CreateAsync call, covering query, stop, commit and every start attempt; the
        /// worst start path is 5 + 1 + 5 = 11 minutes, which fits inside this limit.
        /// </summary>
        private static readonly TimeSpan CreateTimeout = TimeSpan.FromMinutes(20);

        /// <summary>
        /// Static and never cleared; each Create or Delete call overwrites entries by set name, so
        /// repeated calls keep one entry per name.
        /// </summary>
        private static readonly IDictionary<string, string> SecurityCenterDataCollectorSets = new Dictionary<string, string>();

        /// <summary>
        /// Each set is formatted with {0} as its name and {1} as PerfLogs\&lt;name&gt; under the
        /// install path. For example, "C:\App" gives "C:\App\PerfLogs\Lantedor - General".
        /// </summary>
        public static void Create(InstallationType installationType, string installationPath)
        {
            // Every entry added below passes false for Start, so sets created from here are
            // committed but never started.
            var dataCollectorSetToCreate = new List<(string Name, string Xml, bool Start)>();
            var dcsName = string.Empty;
            var dcsXml = string.Empty;
            var basePerfLogsPath = Path.Combine(installationPath, "PerfLogs");

            // Only Server, Client and Common produce sets; every other InstallationType leaves the
            // list empty, and the method then returns without doing anything.
            if (installationType == InstallationType.Server)
            {
                // Server yields five sets, created later in exactly this order.
                dcsName = "Lantedor - Server - Platform";
                dcsXml = string.Format(DataCollectorSets.LantedorPlatform, dcsName, Path.Combine(basePerfLogsPath, dcsName));
                SecurityCenterDataCollectorSets[dcsName] = dcsXml;
                dataCollectorSetToCreate.Add((dcsName, dcsXml, false));

                dcsName = "Lantedor - Server - Video";
                dcsXml = string.Format(DataCollectorSets.LantedorVideo, dcsName, Path.Combine(basePerfLogsPath, dcsName));
                SecurityCenterDataCollectorSets[dcsName] = dcsXml;
                dataCollectorSetToCreate.Add((dcsName, dcsXml, false));

                dcsName = "Lantedor - Server - Access Control";
                dcsXml = string.Format(DataCollectorSets.LantedorAccessControl, dcsName, Path.Combine(basePerfLogsPath, dcsName));
                SecurityCenterDataCollectorSets[dcsName] = dcsXml;
                dataCollectorSetToCreate.Add((dcsName, dcsXml, false));

                dcsName = "Lantedor - Server - Access Control Roles";
                dcsXml = string.Format(DataCollectorSets.LantedorAccessControlRoles, dcsName, Path.Combine(basePerfLogsPath, dcsName));
                SecurityCenterDataCollectorSets[dcsName] = dcsXml;
                dataCollectorSetToCreate.Add((dcsName, dcsXml, false));

                dcsName = "Lantedor - Server";
                dcsXml = string.Format(DataCollectorSets.LantedorServer, dcsName, Path.Combine(basePerfLogsPath, dcsName));
                SecurityCenterDataCollectorSets[dcsName] = dcsXml;
                dataCollectorSetToCreate.Add((dcsName, dcsXml, false));
            }
            else if (installationType == InstallationType.Client)
            {
                dcsName = "Lantedor - Client";
                dcsXml = string.Format(DataCollectorSets.LantedorClientApplications, dcsName, Path.Combine(basePerfLogsPath, dcsName));
                SecurityCenterDataCollectorSets[dcsName] = dcsXml;
                dataCollectorSetToCreate.Add((dcsName, dcsXml, false));
            }
            else if (installationType == InstallationType.Common)
            {
                dcsName = "Lantedor - General";
                dcsXml = string.Format(DataCollectorSets.General, dcsName, Path.Combine(basePerfLogsPath, dcsName));
                SecurityCenterDataCollectorSets[dcsName] = dcsXml;
                dataCollectorSetToCreate.Add((dcsName, dcsXml, false));
            }

            // Runs sequentially. Task.Run wraps the blocking Wait so this thread can race it
            // against the timeout. A faulted creation also completes first in WhenAny, so it is
            // not treated as a timeout.
            dataCollectorSetToCreate.ForEach(p =>
            {
                var setCreation = Task.Run(() => CreateAsync(p.Name, p.Xml, p.Start).Wait());
                var timeout = Task.Delay(CreateTimeout);

                // Result blocks the caller until either task finishes; if the timeout wins, the
                // creation task keeps running in the background.
                if (Task.WhenAny(setCreation, timeout).Result != setCreation)
                {
                    // The dump is requested while the creation is still in progress; the throw
                    // leaves ForEach, so no later set in the list is attempted.
                    MemoryDumpManager.DefaultManager.CreateDump();
                    throw new Exception("DataCollectorSetManager.Create: timeout");
                }
            });
            
        }

        /// <summary>
        /// Selects the same names as Create, so the sets that Create made are the ones found here;
        /// the XML is formatted and stored in the dictionary, but only the names are used.
        /// </summary>
        public static void Delete(InstallationType installationType, string installationPath)
        {
            var dcsToDelete = new List<string>();
            var dcsName = string.Empty;
            var dcsXml = string.Empty;
            var basePerfLogsPath = Path.Combine(installationPath, "PerfLogs");

            if(installationType == InstallationType.Server)
            {
                dcsName = "Lantedor - Server - Platform";
                dcsXml = string.Format(DataCollectorSets.LantedorPlatform, dcsName, Path.Combine(basePerfLogsPath, dcsName));
                SecurityCenterDataCollectorSets[dcsName] = dcsXml;
                dcsToDelete.Add(dcsName);

                dcsName = "Lantedor - Server - Video";
                dcsXml = string.Format(DataCollectorSets.LantedorVideo, dcsName, Path.Combine(basePerfLogsPath, dcsName));
                SecurityCenterDataCollectorSets[dcsName] = dcsXml;
                dcsToDelete.Add(dcsName);

                dcsName = "Lantedor - Server - Access Control";
                dcsXml = string.Format(DataCollectorSets.LantedorAccessControl, dcsName, Path.Combine(basePerfLogsPath, dcsName));
                SecurityCenterDataCollectorSets[dcsName] = dcsXml;
                dcsToDelete.Add(dcsName);

                dcsName = "Lantedor - Server - Access Control Roles";
                dcsXml = string.Format(DataCollectorSets.LantedorAccessControlRoles, dcsName, Path.Combine(basePerfLogsPath, dcsName));
                SecurityCenterDataCollectorSets[dcsName] = dcsXml;
                dcsToDelete.Add(dcsName);

                dcsName = "Lantedor - Server";
                dcsXml = string.Format(DataCollectorSets.LantedorServer, dcsName, Path.Combine(basePerfLogsPath, dcsName));
                SecurityCenterDataCollectorSets[dcsName] = dcsXml;
                dcsToDelete.Add(dcsName);
            }
            else if (installationType == InstallationType.Client)
            {
                dcsName = "Lantedor - Client";
                dcsXml = string.Format(DataCollectorSets.LantedorClientApplications, dcsName, Path.Combine(basePerfLogsPath, dcsName));
                SecurityCenterDataCollectorSets[dcsName] = dcsXml;
                dcsToDelete.Add(dcsName);
            }
            else if (installationType == InstallationType.Common)
            {
                dcsName = "Lantedor - General";
                dcsXml = string.Format(DataCollectorSets.General, dcsName, Path.Combine(basePerfLogsPath, dcsName));
                SecurityCenterDataCollectorSets[dcsName] = dcsXml;
                dcsToDelete.Add(dcsName);
            }

            // Each name is deleted in order; a COM failure on one set is logged and the loop goes
            // on to the next.
            dcsToDelete.ForEach(p => Delete(p, basePerfLogsPath));
        }

        public static class PLA_HRESULT
        {
            /// <summary>
            /// The unchecked cast turns the unsigned 0x80300002 into the negative Int32 that
            /// COMException.HResult reports, so the equality test in CreateAsync can match.
            /// </summary>
            public const Int32 PLA_E_DCS_NOT_FOUND = unchecked((Int32)0x80300002);
        }

        /// <summary>
        /// COM errors from query, stop, commit or start are logged and swallowed; other exception
        /// types from SetXml or Commit reach the Wait in Create.
        /// </summary>
        private static async Task CreateAsync(string name, string xml, bool start)
        {
            Trace.TraceInformation($"DataCollectorSetManager.Create: Creating DataCollectorSet {name}.");
            var dataCollectorSet = new DataCollectorSetClass();

            var querySuccessful = true;
            try
            {
                dataCollectorSet.Query(name, null);
            }
            catch(COMException exception)
            {
                // Query data collector set throws exception when it does not exist, we can ignore the exception in this scenario
                // A missing set is expected on a first install, so it is not logged. Every
                // other query failure is logged too, and also skips the stop step below.
                if(exception.HResult != PLA_HRESULT.PLA_E_DCS_NOT_FOUND)
                {
                    Trace.TraceError($"DataCollectorSetManager.Create: **ERROR** Could not query DataCollectorSet {name}.");
                    Trace.TraceError($"DataCollectorSetManager.Create: Details: {exception}.");
                }

                // Set on every query failure, not only when the set is missing, so any failed
                // query also skips the stop step.
                querySuccessful = false;
            }

            // A failed stop is only logged; the code still goes on to SetXml and Commit.
            if(querySuccessful)
            {
                // Stop data collector set if already exist.
                try
                {
                    if(dataCollectorSet.Status != PlaDataCollectorSetStatus.eDataCollectorSetStopped)
                        dataCollectorSet.Stop(true);
                }
                catch(COMException exception)
                {
                    Trace.TraceError($"DataCollectorSetManager.Create: **ERROR** Could not stop DataCollectorSet {name}.");
                    Trace.TraceError($"DataCollectorSetManager.Create: Details: {exception}.");
                }
            }


            try
            {
                dataCollectorSet.SetXml(xml);
                // plaCreateOrModify creates the set, or overwrites an existing set of the same
                // name, in one call.
                dataCollectorSet.Commit(name, null, PlaLibrary.CommitMode.plaCreateOrModify);


                if(start)
                {
                    var attemptsRemaining = DataCollectorSetStartRetryCount;

                    Trace.TraceInformation($"DataCollectorSetManager.Create: Starting DataCollectorSet {name}...");
                    bool continueTryStartLoop;
                    do
                    {
                        try
                        {
                            // Start runs on a pool thread so its wait can be bounded. WhenAny
                            // returns the start task whether it ended normally or faulted, so only
                            // the timeout winning marks the attempt as failed.
                            var startTask = Task.Run(() => dataCollectorSet.start(true));
                            continueTryStartLoop = (await Task.WhenAny(startTask, Task.Delay(DataCollectorSetStartTimeout)) != startTask);
                        }
                        
                        catch(Exception exception)
                        {
                            Trace.TraceError($"DataCollectorSetManager.Create: Details: {exception.Message}");
                            continueTryStartLoop = true;
                        }

                        // Trace with a count of 2: the first timeout leaves 1, logs, waits one
                        // minute and retries; the second timeout leaves 0, logs the failure and
                        // ends the loop without throwing.
                        attemptsRemaining--;
                        
                        if(continueTryStartLoop)
                        {
                            if(attemptsRemaining <= 0)
                            {
                                Trace.TraceError($"DataCollectorSetManager.Create: Details: Starting DataCollectorSet timed out");
                                Trace.TraceError($"DataCollectorSetManager.Create: **ERROR** Could not create DataCollectorSet {name}.");
                                continueTryStartLoop = false;
                            }
                            else
                            {
                                Trace.TraceError($"DataCollectorSetManager.Create: Details: Starting DataCollectorSet timed out");
                                await Task.Delay(DataCollectorSetStartRetryDelay);
                                Trace.TraceInformation($"DataCollectorSetManager.Create: Retrying to Start DataCollectorSet {name}...");
                                // In a do-while, continue jumps to the condition, which is still
                                // true here, so the next attempt begins.
                                continue;
                            }
                        }
                        else
                        {
                            Trace.TraceInformation($"DataCollectorSetManager.Create: Started DataCollectorSet {name}...");
                        }

                        //only exit loop if start with success or re-attempt count has exceeded allowed value
                    } while(continueTryStartLoop);
                }
            }
            catch(COMException exception)
            {
                // Also covers failures of SetXml or Commit, so the set can be left with its
                // previous configuration.
                Trace.TraceError($"DataCollectorSetManager.Create: **ERROR** Could not create DataCollectorSet {name}.");
                Trace.TraceError($"DataCollectorSetManager.Create: Details: {exception}.");
            }
        }

        /// <summary>
        /// A missing set makes Query throw PLA_E_DCS_NOT_FOUND, which is logged here as an error
        /// like any other COM failure.
        /// </summary>
        private static void Delete(string name, string perfLogsPath)
        {
            Trace.TraceInformation("DataCollectorSetManager.Delete: Deleting DataCollectorSet \"{0}\".", name);

            try
            {
                var dataCollectorSet = new DataCollectorSetClass();
                dataCollectorSet.Query(name, null);
                // A set that is not stopped is stopped first, and only then deleted.
                if(dataCollectorSet.Status != PlaDataCollectorSetStatus.eDataCollectorSetStopped)
                    dataCollectorSet.Stop(true);
                dataCollectorSet.Delete();
            }
            catch(COMException exception)
            {
                Trace.TraceError("DataCollectorSetManager.Delete: **ERROR** Could not deleted DataCollectorSet \"{0}\".", name);
                Trace.TraceError("DataCollectorSetManager.Delete: Details: \"{0}\".", exception.Message);
            }
        }
    }

}
