/*
 * Reads a JSON list of parcels from the suite's support directory and checks each parcel that is
 * not in action state "5" for missing cached MSI files, using its upgrade code. Each missing
 * product becomes one localized line. If any parcel reports missing files, the text is logged,
 * stored in MISSINGMSIFILES and appended to a timestamped file whose path goes into
 * MISSINGMSIFILESPATH, and the method returns 1603. All host access goes through the
 * ISuiteExtension cast from the COM dispatch object passed in. Exceptions are logged when that
 * extension exists, and the method then returns 0.
 */
#region Using directives

using Lantedor.InstallTroubleShooting.InstallerCacheHelper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

#endregion

namespace Lantedor.InstallTroubleShooting.SuiteActions
{
    /// <summary>
    /// Root shape of the JSON file. If the ParcelsToTreat key is absent, the list stays null, and
    /// TreatParcels then has nothing to check.
    /// </summary>
    public class Parcels
    {
        public List<UpgradeCodeParcelCodeAndName> ParcelsToTreat { get; set; }
    }

    /// <summary>
    /// One JSON entry. ParcelCode builds the action-state query and UpgradeCode goes to the cache
    /// helper, while Name is not read here.
    /// </summary>
    public class UpgradeCodeParcelCodeAndName
    {
        public string Name { get; set; }

        public string ParcelCode { get; set; }

        public string UpgradeCode { get; set; }
    }

    public class SuiteActions
    {
        /// <summary>
        /// Returns 1603 only when missing MSI files were reported, and 0 in every other case,
        /// including unreadable JSON and caught exceptions.
        /// </summary>
        public UInt32 TreatParcels(Object pDispatch)
        {
            ISuiteExtension suiteExtension = null;
            // Set by any non-null list from the helper, even an empty one, so 1603 can be returned
            // with empty text.
            Boolean msiFilesMissing = false;
            string treatParcelMessage = null;
            try
            {
                suiteExtension = this.GetExtensionFromDispatch(pDispatch);

                String setupSDir = suiteExtension.get_Property("SETUPSUPPORTDIR");

                suiteExtension.LogInfo(setupSDir);

                // Deserialize to object
                Parcels jsonObject;
                try
                {
                    using (TextReader tr = new StreamReader(Path.Combine(setupSDir, "UpgradeAndParcelCodes.json")))
                    {
                        jsonObject = DeserializeJson<Parcels>(tr.ReadToEnd());
                    }
                }
                catch (Exception e)
                {
                    suiteExtension.LogInfo("Could not deserialize UpgradeAndParcelCodes.json. Exception message: " + e.Message);
                    // A missing or malformed file ends the check here with 0 and sets no
                    // properties.
                    return 0;
                }

                StringBuilder arrayBuilder = new StringBuilder();
                // Covers a file containing just null as well as a file without the ParcelsToTreat
                // key.
                if (jsonObject?.ParcelsToTreat != null)
                {
                    foreach (var parcel in jsonObject.ParcelsToTreat)
                    {
                        // The host expands the bracketed expression, and the result is compared as
                        // a string.
                        var actionstate = suiteExtension.FormatProperty("[@Parcel(" + parcel.ParcelCode + ").ActionState]");
                        suiteExtension.LogInfo("action state for " + parcel.ParcelCode + " : " + actionstate);
                        if (actionstate != "5")
                        {
                            // A null list means nothing to report for this parcel. The message is
                            // logged either way.
                            List<MissingMsiDetails> returnedList = WinInstallCacheHelperInternals.TreatUpgradeCode(parcel.UpgradeCode, out treatParcelMessage);

                            suiteExtension.LogInfo(treatParcelMessage);

                            if (returnedList != null)
                            {
                                msiFilesMissing = true;
                                foreach (MissingMsiDetails msi in returnedList)
                                {
                                    var missingMsiString1 = suiteExtension.ResolveString("ID_STRING_MISSINGMSI_1");
                                    var missingMsiString2 = suiteExtension.ResolveString("ID_STRING_MISSINGMSI_2");
                                    var missingMsiString3 = suiteExtension.ResolveString("ID_STRING_MISSINGMSI_3");

                                    // Each line reads string 1, product name, string 2, version,
                                    // string 3 and a full stop, e.g. "S1 Foo S2 1.0 S3.".
                                    arrayBuilder.AppendLine($"{missingMsiString1} {msi.ProductName} {missingMsiString2} {msi.ProductVersion} {missingMsiString3}.");
                                }
                            }
                        }
                    }

                }

                if (msiFilesMissing)
                {
                    suiteExtension.LogInfo("Some msi files are missing:");
                    suiteExtension.LogInfo(arrayBuilder.ToString());
                    suiteExtension.set_Property("MISSINGMSIFILES", arrayBuilder.ToString());

                    // Date parts are padded, so 3 Jan 2024 at 04:05:06 gives "20240103040506"; the
                    // writer appends rather than overwrites.
                    string filename = "MissingMsiFilesInfo_" + DateTime.Now.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture) + ".txt";
                    // Falls back to the temp path when the host gives an empty or whitespace-only
                    // value.
                    string? isLogDir = suiteExtension.get_Property("ISLogDir");

                    if (String.IsNullOrWhiteSpace(isLogDir))
                    {
                        isLogDir = Path.GetTempPath();
                    }

                    string missingMsiFilePath = Path.Combine(isLogDir, filename);

                    // The result is ignored, so if the write fails, 1603 is still returned but
                    // MISSINGMSIFILESPATH stays unset.
                    WriteMissingMsiInfoToFile(suiteExtension, missingMsiFilePath, arrayBuilder.ToString());

                    return 1603;
                }
            }

            catch (Exception error)
            {
                // Null when the dispatch cast failed, so that error cannot be logged.
                if (suiteExtension != null)
                {
                    suiteExtension.LogInfo(error.Message);
                }
            }

            return 0;
        }

        private ISuiteExtension GetExtensionFromDispatch(object pDispatch)
        {
            // We've got a dispatch from native code so let's do a trivial IsComObject
            // check first before trying to cast it to our interface type...

            if (!(Marshal.IsComObject(pDispatch)))
            {
                throw new ContextMarshalException("Invalid dispatch object passed to CLR method");
            }

            // Throws InvalidCastException if the COM object lacks this interface. TreatParcels
            // catches it.
            return (ISuiteExtension)pDispatch;
        }

        private static string SerializeJson<T>(T obj)
        {
            var serializer = new JsonSerializer() { Formatting = Formatting.Indented };
            using var ms = new MemoryStream();
            using (TextWriter tw = new StreamWriter(ms, System.Text.Encoding.UTF8))
            {
                serializer.Serialize(tw, obj);
                tw.Flush();

                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        private static T DeserializeJson<T>(string json)
        {
            // Formatting only affects output, so it has no effect on reading.
            var serializer = new JsonSerializer() { Formatting = Formatting.Indented };
            using (var sr = new StringReader(json))
            using (JsonReader jr = new JsonTextReader(sr))
                return serializer.Deserialize<T>(jr);
        }

        private static Boolean WriteMissingMsiInfoToFile(ISuiteExtension suiteExtension, string logFilePath, string message)
        {
            StreamWriter writer = null;
            try
            {
                // Opens in append mode, creating the file if needed.
                writer = new StreamWriter(logFilePath, true);
                writer.WriteLine(message);

                // Set only after the text is written, so the property never points at a file this
                // call failed to write.
                suiteExtension.set_Property("MISSINGMSIFILESPATH", logFilePath);

                return true;
            }
            catch (Exception ex)
            {
                suiteExtension.LogInfo("WriteMissingMsiInfoToFile exception: " + ex.Message);
            }
            finally
            {
                // Closes the writer on both the success and the exception path.
                if (writer != null)
                {
                    writer.Close();
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Dispatch identifiers bind these members to the host's automation interface. get_Property and
    /// set_Property share DispId 3, so they form the get and put of one property. As a dual
    /// interface, member order also defines the vtable layout and must not change.
    /// </summary>
    [ComImport]
    [Guid("BAFAEAED-08C6-4679-B94E-487A4D89DE63")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface ISuiteExtension
    {
        [DispId(1)]
        String get_Attribute(String bstrName);

        [DispId(2)]
        void LogInfo(String bstr);

        [DispId(3)]
        String get_Property(String bstrName);

        [DispId(3)]
        void set_Property(String bstrName, String bstrValue);

        [DispId(4)]
        String FormatProperty(String bstrValue);

        [DispId(5)]
        String ResolveString(String bstrStringId);
    }
}
