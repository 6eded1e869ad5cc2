/*
 * Copies option files from isolated-storage folders into new per-machine and per-user destination
 * folders during an installation upgrade, and rewrites the event codes in one events file while
 * doing so. Execute runs the machine pass first and then the per-user pass. Each pass collects the
 * files that match the subclass's FilesSource patterns, keeps only the newest copy of each file
 * name by creation time, and hands that list to CopyFiles. CopyFiles copies only files whose
 * target does not yet exist; for a freshly copied EventsOptionsExtension.xml, it regenerates each
 * event-type line from the source through ConvertTypeToCurrent, which maps an old code onto a
 * current code plus a subtype. Failures are logged rather than thrown, at the level of a file, a
 * profile or a whole pass, so one failure does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Lantedor.Installation.Upgrades
{

    /// <summary>
    /// Base class for moving  .opt files to 52. 
    /// </summary>
    public abstract class OptionsFilesUpgradeTo52 : ConfigurationFileUpgradeItem
    {
        /// <summary>
        /// Folder name searched for old files: under common application data in the machine pass,
        /// and under each profile's local application data folder in the per-user pass.
        /// </summary>
        private const string IsolatedStorage = "IsolatedStorage";

        /// <summary>
        /// The path to the options files.
        /// </summary>
        public abstract IList<string> FilesSource { get; }


        /// <summary>
        /// Declares the shell folder lookup that UpgradeLocalPersistence calls with a folder id;
        /// the path is written into the StringBuilder passed as the last argument, which must
        /// already have room for it.
        /// </summary>
        [DllImport("shfolder.dll", CharSet = CharSet.Auto)]
        private static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, int dwFlags,
                                                  StringBuilder lpszPath);




        /// <summary>
        /// Event code table that ConvertTypeToCurrent reads the incoming codes against. Codes are
        /// grouped by category, and each category starts at a multiple of 256 (User at 256,
        /// AccessPoint at 512, Door at 1024 and so on), with FIRST and LAST markers around most
        /// groups. In this class the enum is only used as the cast target of that switch, so
        /// members matter here only where a case names them.
        /// </summary>
        public enum PreviousEventType
        {
            EVENT_NONE = 0,
            EVENT_ENTITY_UID = 1,
            EVENT_MANUALACTIONEXECUTE = 4,
            EVENT_AUTOACTIONEXECUTE = 5,
            EVENT_CUSTOMEVENT = 6,
            EVENT_ENTITY_WARNING = 7,
            #region User

            EVENT_USER_FIRST = 256,
            EVENT_USERLOGIN = 257,
            EVENT_USERLOGOUT = 258,
            EVENT_USER_LAST = 259,

            #endregion

            #region AccessPoint

            EVENT_ACCESSPOINT_FIRST = 512,
            /// <summary>
            /// These per-reason access point codes (513, 514 and 517 to 521) have no counterpart in
            /// CurrentEventType; ConvertTypeToCurrent folds each of them into EVENT_AP_ACCESSDENIED
            /// with its own subtype.
            /// </summary>
            EVENT_AP_UNKNOWNCREDENTIAL = 513,
            EVENT_AP_UNASSIGNEDCREDENTIAL = 514,
            EVENT_AP_ACCESSGRANTED = 515,
            EVENT_AP_ACCESSDENIED = 516,
            EVENT_AP_EXPIREDCREDENTIAL = 517,
            EVENT_AP_STOLENCREDENTIAL = 518,
            EVENT_AP_LOSTCREDENTIAL = 519,
            EVENT_AP_INACTIVECREDENTIAL = 520,
            EVENT_AP_INACTIVECARDHOLDER = 521,
            EVENT_AP_TAMPER = 522,
            EVENT_AP_AREA_ANTIPASSBACK = 523,
            EVENT_AP_AREA_ANTIPASSBACK_FORGIVEN = 524,
            EVENT_AP_INPUT_TROUBLE_SHORT = 525,
            EVENT_AP_INPUT_TROUBLE_OPEN = 526,
            EVENT_AP_FLOOR_ACCESS = 527,
            EVENT_ACCESSPOINT_LAST = 528,

            #endregion

            #region Alarm

            EVENT_ALARM_FIRST = 768,
            EVENT_ALARMTRIGGERED = 769,
            EVENT_ALARMACK = 770,
            EVENT_ALARMNACK = 771,
            EVENT_ALARM_LAST = 772,

            #endregion

            #region Door

            EVENT_DOOR_FIRST = 1024,
            EVENT_REX_ON = 1025,
            EVENT_OPENEDFORTOOLONG = 1026,
            EVENT_PULLSTATION_ACTIVATED = 1027,
            EVENT_PULLSTATION_NORMAL = 1028,
            EVENT_DOOROPEN = 1029,
            EVENT_DOORCLOSE = 1030,
            EVENT_DOORFORCEOPEN = 1031,
            EVENT_LOCK_NORMALSTATE = 1032,
            EVENT_LOCK_ACTIVESTATE = 1033,
            EVENT_DOOROPENED_WHEN_LOCKED = 1034,
            EVENT_DOOR_SCHEDULED_UNLOCK = 1035,
            EVENT_DOOR_SCHEDULED_LOCK = 1036,
            EVENT_DOOR_MAINTENANCE_ON = 1037,
            EVENT_DOOR_MAINTENANCE_OFF = 1038,
            EVENT_DOOR_WARNING_UNITOFFLINE = 1039,
            EVENT_REX_OFF = 1040,
            EVENT_DOOR_LAST = 1041,

            #endregion

            #region Area

            EVENT_AREA_FIRST = 1280,
            EVENT_AREA_FIRSTMANIN = 1281,
            EVENT_AREA_LASTMANOUT = 1282,
            EVENT_AREA_ANTIPASSBACK_DISABLED_MIXEDMODE = 1283,
            EVENT_AREA_ANTIPASSBACK_DISABLED_UNITOFFLINE = 1284,
            EVENT_AREA_PEOPLECOUNT_DISABLED_UNITOFFLINE = 1285,
            EVENT_AREA_ANTIPASSBACK_DISABLED_PERIMETERONELEVATOR = 1286,
            EVENT_AREA_SAS_OVERRIDE_ON = 1287,
            EVENT_AREA_SAS_OVERRIDE_OFF = 1288,
            EVENT_AREA_SAS_LOCKDOWN_ON = 1289,
            EVENT_AREA_SAS_LOCKDOWN_OFF = 1290,
            EVENT_AREA_SAS_MULTIPLE_UNIT_WARNING = 1291,
            EVENT_AREA_SAS_UNSUPPORTED_WARNING = 1292,
            EVENT_AREA_SAS_MAINTENANCE_MODE_WARNING = 1293,
            EVENT_AREA_SAS_FREE_ACCESS_WARNING = 1294,
            EVENT_AREA_SAS_ANTIPASSBACK_WARNING = 1295,
            EVENT_AREA_SAS_FLOOR_WARNING = 1296,
            EVENT_AREA_PEOPLE_COUNT_RESET = 1297,
            EVENT_AREA_ANTIPASSBACK_DISABLED_INVALIDSETTINGS = 1298,
            EVENT_AREA_LAST = 1299,

            #endregion

            #region Unit

            EVENT_UNIT_FIRST = 1536,
            EVENT_UNIT_CONNECTED = 1537,
            EVENT_UNIT_LOST = 1538,
            EVENT_UNIT_OFFLINESYNC_STARTED = 1539,
            EVENT_UNIT_OFFLINESYNC_SUCCESS = 1540,
            EVENT_UNIT_OFFLINESYNC_FAILURE = 1541,
            EVENT_UNIT_FIRMWARE_UPGRADE_STARTED  = 1542,
            EVENT_UNIT_FIRMWARE_UPGRADE_SUCCESS = 1543,
            EVENT_UNIT_FIRMWARE_UPGRADE_FAILURE = 1544,
            EVENT_UNIT_ACFAIL   = 1545,
            EVENT_UNIT_BATFAIL = 1546,
            EVENT_UNIT_INVALIDCONFIG = 1547,
            EVENT_UNIT_LAST = 1548,

            #endregion

            #region Credential

            EVENT_CREDENTIAL_FIRST = 1792,
            /// <summary>
            /// Codes 1793 to 1797 are separate credential reasons. In CurrentEventType only 1793
            /// remains, as EVENT_CREDENTIAL_ACCESSDENIED, and ConvertTypeToCurrent turns all five
            /// reasons into subtypes of it.
            /// </summary>
            EVENT_CREDENTIAL_UNASSIGNED = 1793,
            EVENT_CREDENTIAL_EXPIRED = 1794,
            EVENT_CREDENTIAL_STOLEN = 1795,
            EVENT_CREDENTIAL_LOST = 1796,
            EVENT_CREDENTIAL_INACTIVE = 1797,
            EVENT_CREDENTIAL_HASEXPIRED = 1798,
            EVENT_CREDENTIAL_ISEXPIRING = 1799,
            EVENT_CREDENTIAL_LAST = 1800,

            #endregion

            #region Cardholder

            EVENT_CARDHOLDER_FIRST = 2048,
            EVENT_CARDHOLDER_ACCESSGRANTED = 2049,
            EVENT_CARDHOLDER_ACCESSREFUSED = 2050,
            EVENT_CARDHOLDER_WALKTHROUGH = 2051,
            /// <summary>
            /// 2052 is absent from the current table; ConvertTypeToCurrent maps it to
            /// EVENT_CARDHOLDER_ACCESSREFUSED with subtype 1.
            /// </summary>
            EVENT_CARDHOLDER_INACTIVE = 2052,
            EVENT_CARDHOLDER_ANTIPASSBACK = 2053,
            EVENT_CARDHOLDER_LAST = 2054,

            #endregion

            #region Application

            EVENT_APPLICATION_FIRST = 2304,
            EVENT_APPLICATION_CONNECTED = 2305,
            EVENT_APPLICATION_LOST = 2306,
            EVENT_APPLICATION_LAST = 2307,

            #endregion

            #region Camera

            EVENT_CAMERA_FIRST = 4096,
            EVENT_CAMERA_LIVEBOOKMARK = 4097,
            EVENT_CAMERA_PLAYBACKBOOKMARK = 4098,
            EVENT_CAMERA_MOTIONON = 4099,
            EVENT_CAMERA_MOTIONOFF = 4100,
            EVENT_CAMERA_MOTION = 4101,
            EVENT_CAMERA_STARTARCHIVING_AUTOMATIC = 4102,
            EVENT_CAMERA_STOPARCHIVING_AUTOMATIC = 4103,
            EVENT_CAMERA_STARTARCHIVING_MANUAL = 4104,
            EVENT_CAMERA_STOPARCHIVING_MANUAL = 4105,
            EVENT_CAMERA_STARTARCHIVING_MOTION = 4106,
            EVENT_CAMERA_STOPARCHIVING_MOTION = 4107,
            EVENT_CAMERA_STARTARCHIVING_EXTERNAL = 4108,
            EVENT_CAMERA_STOPARCHIVING_EXTERNAL = 4109,
            EVENT_CAMERA_STARTARCHIVING_ALARM = 4110,
            EVENT_CAMERA_STOPARCHIVING_ALARM = 4111,
            EVENT_CAMERA_ARCHIVEFILEDELETED = 4112,
            EVENT_CAMERA_SIGNAL_LOST = 4113,
            EVENT_CAMERA_SIGNAL_RECOVERED = 4114,
            EVENT_CAMERA_PTZACTIVATED = 4115,
            EVENT_CAMERA_PTZSTOPPED = 4116,
            EVENT_CAMERA_PTZZOOMBYUSER = 4117,
            EVENT_CAMERA_PTZZOOMBYUSERSTOPPED = 4118,
            EVENT_CAMERA_PTZLOCKEDEVENT = 4119,
            EVENT_CAMERA_ARCHIVINGQUEUEFULL = 4120,
            EVENT_CAMERA_NOTARCHIVING = 4121,
            EVENT_CAMERA_TRANSMISSIONLOST = 4122,
            EVENT_CAMERA_RTPPACKETLOST = 4123,
            EVENT_CAMERA_MULTIPLESOURCE = 4124,
            EVENT_CAMERA_TRANSMISSIONRECOVERED = 4125,
            EVENT_CAMERA_RTPPACKETLOST_RECOVERY = 4126,
            EVENT_CAMERA_LAST = 4127,

            #endregion

            #region ExternalSystem

            EVENT_EXTERNALSYSTEM_FIRST = 4352,
            EVENT_EXTERNALSYSTEM_ALARMTRIGGERED = 4353,
            EVENT_EXTERNALSYSTEM_SYNCHRONIZATION_STARTED = 4354,
            EVENT_EXTERNALSYSTEM_SYNCHRONIZATION_COMPLETED = 4355,
            EVENT_EXTERNALSYSTEM_SYNCHRONIZATION_ERROR = 4356,
            EVENT_EXTERNALSYSTEM_LAST = 4357,

            #endregion

            #region Zone

            EVENT_ZONE_FIRST = 4608,
            EVENT_ZONE_GLASSBREAK = 4609,
            EVENT_ZONE_WINDOWOPENED = 4610,
            EVENT_ZONE_WINDOWCLOSED = 4611,
            EVENT_ZONE_DEADBOLTLOCKED = 4612,
            EVENT_ZONE_DEADBOLTUNLOCKED = 4613,
            EVENT_ZONE_KNOBINPLACE = 4614,
            EVENT_ZONE_KNOBROTATED = 4615,
            EVENT_ZONE_LOCKSECURED = 4616,
            EVENT_ZONE_LOCKRELEASED = 4617,
            EVENT_ZONE_ARMED = 4618,
            EVENT_ZONE_DISARMED = 4619,
            EVENT_ZONE_LAST = 4620,

            #endregion

            #region Elevator

            EVENT_ELEVATOR_FIRST = 4864,
            EVENT_ELEVATOR_SECURED_ON_SCHEDULE = 4865,
            EVENT_ELEVATOR_FREEACCESS_ON_SCHEDULE = 4866,
            EVENT_ELEVATOR_WARNING_UNITOFFLINE = 4867,
            EVENT_ELEVATOR_LAST = 4868,

            #endregion

            #region Macro

            EVENT_MACRO_FIRST = 5120,
            EVENT_MACRO_STARTED = 5121,
            EVENT_MACRO_COMPLETED = 5122,
            EVENT_MACRO_ABORTED = 5123,
            EVENT_MACRO_LAST = 5124,

            #endregion

            #region LPR
            // LPR
            LprRead = 5376,
            LprHit = 5377,
            LprLast = 5378,

            LprUpdateInstalled = 5379,
            LprUpdateUninstalled = 5380,
            LprUpdatePublished = 5381,
            LprUpdateError = 5382,
            LprUpdateInstalling = 5383,
            LprUpdateUninstalling = 5384,
            #endregion

            #region MLPI

            ProcessMlpiResultsResultEvent = 5632,
            InvalidatePatrollerMlpiReadsResultEvent = 5633,
            MlpiLast = 5634,

            #endregion

            #region Intrusion Area

            IntrusionAreaFirst = 5888,
            IntrusionAreaDuress = 5889,
            IntrusionAreaEntryDelay = 5890,
            IntrusionAreaAlarmActivated = 5891,
            IntrusionAreaArming = 5892,
            IntrusionAreaArmingPostponed = 5893,
            IntrusionAreaMasterArmed = 5894,
            IntrusionAreaPerimeterArmed = 5895,
            IntrusionAreaDisarmed = 5896,
            IntrusionAreaInputTrouble = 5897,
            IntrusionAreaInputBypassActivated = 5898,
            IntrusionAreaInputBypassDeactivated = 5899,
            IntrusionAreaCanceledAlarm = 5901,
            IntrusionAreaMasterArmRequest = 5902,
            IntrusionAreaPerimeterArmRequest = 5903,
            IntrusionAreaDisarmRequest = 5904,
            IntrusionAreaArmingPostponedRequest = 5905,
            IntrusionAreaCanceledAlarmRequest = 5906,
            IntrusionAreaForcedArming = 5907,
            IntrusionAreaLast = 5908,

            #endregion

            #region Intrusion Unit Input

            IntrusionUnitInputFirst = 6144,
            IntrusionUnitInputTrouble = 6145,
            IntrusionUnitInputBypassActivated = 6146,
            IntrusionUnitInputBypassDeactivated = 6147,
            IntrusionUnitInputLast = 6148,

            #endregion

            #region Archiver Events

            ArchiverEventsFirst = 6400,
            ArchiverCanWrite = 6401,
            ArchiverDatabaseLost = 6402,
            ArchiverDatabaseRecovered = 6403,
            ArchiverDiskChanged = 6404,
            ArchiverDiskFull = 6405,
            ArchiverDiskLoad = 6406,
            ArchiverInvalidCustomEncryption = 6407,
            ArchiverNoWrite = 6408,
            ArchiverNoWriteOnSpecifiedDisk = 6409,
            ArchiverArchivingStopped = 6410,
            ArchiverBackupStarted = 6411,
            ArchiverBackupSucceeded = 6412,
            ArchiverBackupFailed = 6413,
            ArchiverProtectionThresholdExceeded = 6414,
            ArchiverVrmConnectionAttempt = 6415,
            ArchiverVrmConnectionFailure = 6416,
            ArchiverEventsLast = 6417,
            
            #endregion

            #region VideoAnalytics

            VideoAnalyticsFirst = 8192,
            VideoAnalyticsLicensePlateInSight = 8193,
            VideoAnalyticsLicensePlateOutofSight = 8194,
            VideoAnalyticsLicensePlateReading = 8195,
            VideoAnalyticsObjectConditionChange = 8196,
            VideoAnalyticsObjectCrossedLine = 8197,
            VideoAnalyticsObjectEntered = 8198,
            VideoAnalyticsObjectExited = 8199,
            VideoAnalyticsObjectFall = 8200,
            VideoAnalyticsObjectFollowingRoute = 8201,
            VideoAnalyticsObjectInField = 8202,
            VideoAnalyticsObjectLeft = 8203,
            VideoAnalyticsObjectLoitering = 8204,
            VideoAnalyticsObjectMerged = 8205,
            VideoAnalyticsObjectRemoved = 8206,
            VideoAnalyticsObjectRun = 8207,
            VideoAnalyticsObjectSlide = 8208,
            VideoAnalyticsObjectSplit = 8209,
            VideoAnalyticsObjectStopped = 8210,
            VideoAnalyticsTailgating = 8211,
            VideoAnalyticsTampering = 8212,
            VideoAnalyticsUndefined = 8213,
            VideoAnalyticsAudioAlarm = 8214,
            VideoAnalyticsLast = 8215,

            #endregion

            #region Asset

            AssetFirst = 8448,
            AssetOnline = 8449,
            AssetOffline = 8450,
            AssetMoved = 8451,
            AssetLowBattery = 8452,
            AssetLast = 8453,

            #endregion

            #region Health Monitoring

            HealthMonitoringFirst = 8704,
            HealthMonitoringEvent = 8705,
            HealthMonitoringLast = 8706,

            #endregion

            #region Intrusion Unit

            IntrusionUnitFirst = 8960,
            IntrusionUnitTamper = 8961,
            IntrusionUnitLast = 8962,

            #endregion
        }

        /// <summary>
        /// Event code table for the values written out. It keeps the category bases of
        /// PreviousEventType but drops the per-reason access point, credential and cardholder
        /// codes. It adds access point entry codes, alarm, camera, cardholder and LPR codes, and a
        /// threat level group at 9216. Every name found in both tables has the same number except
        /// the ACCESSPOINT, ALARM and CAMERA LAST markers; this is what lets the default branch of
        /// ConvertTypeToCurrent pass a code through unchanged.
        /// </summary>
        public enum CurrentEventType
        {
            EVENT_NONE = 0,
            EVENT_ENTITY_UID = 1,
            EVENT_MANUALACTIONEXECUTE = 4,
            EVENT_AUTOACTIONEXECUTE = 5,
            EVENT_CUSTOMEVENT = 6,
            EVENT_ENTITY_WARNING = 7,

            #region User

            EVENT_USER_FIRST = 256,
            EVENT_USERLOGIN = 257,
            EVENT_USERLOGOUT = 258,
            EVENT_USER_LAST = 259,

            #endregion

            #region AccessPoint

            EVENT_ACCESSPOINT_FIRST = 512,
            /// <summary>
            /// Target of all seven access point reasons folded by ConvertTypeToCurrent; the subtype
            /// carries which reason it was.
            /// </summary>
            EVENT_AP_ACCESSGRANTED = 515,
            EVENT_AP_ACCESSDENIED = 516,
            EVENT_AP_TAMPER = 522,
            EVENT_AP_AREA_ANTIPASSBACK = 523,
            EVENT_AP_AREA_ANTIPASSBACK_FORGIVEN = 524,
            EVENT_AP_INPUT_TROUBLE_SHORT = 525,
            EVENT_AP_INPUT_TROUBLE_OPEN = 526,
            EVENT_AP_FLOOR_ACCESS = 527,

            // In 5.12, the AP is linked to a Door. A user can enter the door from the other side using the REX.
            // When this happens, the access point will emit an event to represent a move based on the REX or based
            // on the door movements.
            EVENT_AP_ENTRYDETECTED = 528,
            EVENT_AP_NOENTRYDETECTED = 529,
            EVENT_AP_ENTRYASSUMED = 530,

            EVENT_ACCESSPOINT_LAST = 665,

            #endregion

            #region Alarm

            EVENT_ALARM_FIRST = 768,
            EVENT_ALARMTRIGGERED = 769,
            EVENT_ALARMACK = 770,
            EVENT_ALARMNACK = 771,
            EVENT_ALARM_CONDITION_CLEARED = 772,
            EVENT_ALARM_INVESTIGATING = 773,
            EVENT_ALARM_FORCIBLY_ACKED = 774,
            EVENT_ALARM_LAST = 775,

            #endregion

            #region Door

            EVENT_DOOR_FIRST = 1024,
            EVENT_REX_ON = 1025,
            EVENT_OPENEDFORTOOLONG = 1026,
            EVENT_PULLSTATION_ACTIVATED = 1027,
            EVENT_PULLSTATION_NORMAL = 1028,
            EVENT_DOOROPEN = 1029,
            EVENT_DOORCLOSE = 1030,
            EVENT_DOORFORCEOPEN = 1031,
            EVENT_LOCK_NORMALSTATE = 1032,
            EVENT_LOCK_ACTIVESTATE = 1033,
            EVENT_DOOROPENED_WHEN_LOCKED = 1034,
            EVENT_DOOR_SCHEDULED_UNLOCK = 1035,
            EVENT_DOOR_SCHEDULED_LOCK = 1036,
            EVENT_DOOR_MAINTENANCE_ON = 1037,
            EVENT_DOOR_MAINTENANCE_OFF = 1038,
            EVENT_DOOR_WARNING_UNITOFFLINE = 1039,
            EVENT_REX_OFF = 1040,
            EVENT_DOOR_LAST = 1041,

            #endregion

            #region Area

            EVENT_AREA_FIRST = 1280,
            EVENT_AREA_FIRSTMANIN = 1281,
            EVENT_AREA_LASTMANOUT = 1282,
            EVENT_AREA_ANTIPASSBACK_DISABLED_MIXEDMODE = 1283,
            EVENT_AREA_ANTIPASSBACK_DISABLED_UNITOFFLINE = 1284,
            EVENT_AREA_PEOPLECOUNT_DISABLED_UNITOFFLINE = 1285,
            EVENT_AREA_ANTIPASSBACK_DISABLED_PERIMETERONELEVATOR = 1286,
            EVENT_AREA_SAS_OVERRIDE_ON = 1287,
            EVENT_AREA_SAS_OVERRIDE_OFF = 1288,
            EVENT_AREA_SAS_LOCKDOWN_ON = 1289,
            EVENT_AREA_SAS_LOCKDOWN_OFF = 1290,
            EVENT_AREA_SAS_MULTIPLE_UNIT_WARNING = 1291,
            EVENT_AREA_SAS_UNSUPPORTED_WARNING = 1292,
            EVENT_AREA_SAS_MAINTENANCE_MODE_WARNING = 1293,
            EVENT_AREA_SAS_FREE_ACCESS_WARNING = 1294,
            EVENT_AREA_SAS_ANTIPASSBACK_WARNING = 1295,
            EVENT_AREA_SAS_FLOOR_WARNING = 1296,
            EVENT_AREA_PEOPLE_COUNT_RESET = 1297,
            EVENT_AREA_ANTIPASSBACK_DISABLED_INVALIDSETTINGS = 1298,
            EVENT_AREA_LAST = 1299,

            #endregion

            #region Unit

            EVENT_UNIT_FIRST = 1536,
            EVENT_UNIT_CONNECTED = 1537,
            EVENT_UNIT_LOST = 1538,
            EVENT_UNIT_OFFLINESYNC_STARTED = 1539,
            EVENT_UNIT_OFFLINESYNC_SUCCESS = 1540,
            EVENT_UNIT_OFFLINESYNC_FAILURE = 1541,
            EVENT_UNIT_FIRMWARE_UPGRADE_STARTED  = 1542,
            EVENT_UNIT_FIRMWARE_UPGRADE_SUCCESS = 1543,
            EVENT_UNIT_FIRMWARE_UPGRADE_FAILURE = 1544,
            EVENT_UNIT_ACFAIL   = 1545,
            EVENT_UNIT_BATFAIL = 1546,
            EVENT_UNIT_INVALIDCONFIG = 1547,
            EVENT_UNIT_LAST = 1548,

            #endregion

            #region Credential

            EVENT_CREDENTIAL_FIRST = 1792,
            /// <summary>
            /// Has the number 1793, the same as the old EVENT_CREDENTIAL_UNASSIGNED, and is the
            /// code that the five old credential reasons are mapped onto.
            /// </summary>
            EVENT_CREDENTIAL_ACCESSDENIED = 1793,
            EVENT_CREDENTIAL_HASEXPIRED = 1798,
            EVENT_CREDENTIAL_ISEXPIRING = 1799,
            EVENT_CREDENTIAL_LAST = 1800,

            #endregion

            #region Cardholder

            EVENT_CARDHOLDER_FIRST = 2048,
            EVENT_CARDHOLDER_ACCESSGRANTED = 2049,
            /// <summary>
            /// Target of the old EVENT_CARDHOLDER_INACTIVE, which arrives here with subtype 1.
            /// </summary>
            EVENT_CARDHOLDER_ACCESSREFUSED = 2050,
            EVENT_CARDHOLDER_WALKTHROUGH = 2051,

            // 2052 replaced by another event on the credential
            EVENT_CARDHOLDER_ANTIPASSBACK = 2053,
            EVENT_CARDHOLDER_LAST = 2054,
            EVENT_CARDHOLDER_CREDENTIALREQUESTED = 2055,
            EVENT_CARDHOLDER_CREDENTIALREQUESTCOMPLETE = 2056,
            EVENT_CARDHOLDER_CREDENTIALREQUESTCANCELLED = 2057,

            // In 5.12, the AP is linked to a Door. A user can enter the door from the other side using the REX.
            // When this happens, the cardholder will emit an event to represent a move based on the REX or based
            // based on the door movements.
            EVENT_CARDHOLDER_ENTRYDETECTED = 2058,
            EVENT_CARDHOLDER_NOENTRYDETECTED = 2059,
            EVENT_CARDHOLDER_ENTRYASSUMED = 2060,

            #endregion

            #region Application

            EVENT_APPLICATION_FIRST = 2304,
            EVENT_APPLICATION_CONNECTED = 2305,
            EVENT_APPLICATION_LOST = 2306,
            EVENT_APPLICATION_LAST = 2307,

            #endregion

            #region Camera

            EVENT_CAMERA_FIRST = 4096,
            EVENT_CAMERA_LIVEBOOKMARK = 4097,
            EVENT_CAMERA_PLAYBACKBOOKMARK = 4098,
            EVENT_CAMERA_MOTIONON = 4099,
            EVENT_CAMERA_MOTIONOFF = 4100,
            EVENT_CAMERA_MOTION = 4101,
            EVENT_CAMERA_STARTARCHIVING_AUTOMATIC = 4102,
            EVENT_CAMERA_STOPARCHIVING_AUTOMATIC = 4103,
            EVENT_CAMERA_STARTARCHIVING_MANUAL = 4104,
            EVENT_CAMERA_STOPARCHIVING_MANUAL = 4105,
            EVENT_CAMERA_STARTARCHIVING_MOTION = 4106,
            EVENT_CAMERA_STOPARCHIVING_MOTION = 4107,
            EVENT_CAMERA_STARTARCHIVING_EXTERNAL = 4108,
            EVENT_CAMERA_STOPARCHIVING_EXTERNAL = 4109,
            EVENT_CAMERA_STARTARCHIVING_ALARM = 4110,
            EVENT_CAMERA_STOPARCHIVING_ALARM = 4111,
            EVENT_CAMERA_ARCHIVEFILEDELETED = 4112,
            EVENT_CAMERA_SIGNAL_LOST = 4113,
            EVENT_CAMERA_SIGNAL_RECOVERED = 4114,
            EVENT_CAMERA_PTZACTIVATED = 4115,
            EVENT_CAMERA_PTZSTOPPED = 4116,
            EVENT_CAMERA_PTZZOOMBYUSER = 4117,
            EVENT_CAMERA_PTZZOOMBYUSERSTOPPED = 4118,
            EVENT_CAMERA_PTZLOCKEDEVENT = 4119,
            EVENT_CAMERA_ARCHIVINGQUEUEFULL = 4120,
            EVENT_CAMERA_NOTARCHIVING = 4121,
            EVENT_CAMERA_TRANSMISSIONLOST = 4122,
            EVENT_CAMERA_RTPPACKETLOST = 4123,
            EVENT_CAMERA_MULTIPLESOURCE = 4124,
            EVENT_CAMERA_TRANSMISSIONRECOVERED = 4125,
            EVENT_CAMERA_RTPPACKETLOST_RECOVERY = 4126,
            EVENT_CAMERA_STARTBLOCK = 4127,
            EVENT_CAMERA_STOPBLOCK = 4128,
            EVENT_CAMERA_EDGERECORDING_COMMAND_TIMEOUT = 4129,
            EVENT_CAMERA_EDGESTORAGE_FAILURE = 4130,
            EVENT_CAMERA_LAST = 4131,

            #endregion

            #region ExternalSystem

            EVENT_EXTERNALSYSTEM_FIRST = 4352,
            EVENT_EXTERNALSYSTEM_ALARMTRIGGERED = 4353,
            EVENT_EXTERNALSYSTEM_SYNCHRONIZATION_STARTED = 4354,
            EVENT_EXTERNALSYSTEM_SYNCHRONIZATION_COMPLETED = 4355,
            EVENT_EXTERNALSYSTEM_SYNCHRONIZATION_ERROR = 4356,
            EVENT_EXTERNALSYSTEM_LAST = 4357,

            #endregion

            #region Zone

            EVENT_ZONE_FIRST = 4608,
            EVENT_ZONE_GLASSBREAK = 4609,
            EVENT_ZONE_WINDOWOPENED = 4610,
            EVENT_ZONE_WINDOWCLOSED = 4611,
            EVENT_ZONE_DEADBOLTLOCKED = 4612,
            EVENT_ZONE_DEADBOLTUNLOCKED = 4613,
            EVENT_ZONE_KNOBINPLACE = 4614,
            EVENT_ZONE_KNOBROTATED = 4615,
            EVENT_ZONE_LOCKSECURED = 4616,
            EVENT_ZONE_LOCKRELEASED = 4617,
            EVENT_ZONE_ARMED = 4618,
            EVENT_ZONE_DISARMED = 4619,
            EVENT_ZONE_LAST = 4620,
            #endregion

            #region Elevator

            EVENT_ELEVATOR_FIRST = 4864,
            EVENT_ELEVATOR_SECURED_ON_SCHEDULE = 4865,
            EVENT_ELEVATOR_FREEACCESS_ON_SCHEDULE = 4866,
            EVENT_ELEVATOR_WARNING_UNITOFFLINE = 4867,
            EVENT_ELEVATOR_LAST = 4868,

            #endregion

            #region Macro

            EVENT_MACRO_FIRST = 5120,
            EVENT_MACRO_STARTED = 5121,
            EVENT_MACRO_COMPLETED = 5122,
            EVENT_MACRO_ABORTED = 5123,
            EVENT_MACRO_LAST = 5124,

            #endregion

            #region LPR


            LprRead = 5376,
            LprHit = 5377,
            LprLast = 5378,

            LprUpdateInstalled = 5379,
            LprUpdateUninstalled = 5380,
            LprUpdatePublished = 5381,
            LprUpdateError = 5382,
            LprUpdateInstalling = 5383,
            LprUpdateUninstalling = 5384,
            LprOffloadSucceeded = 5385,
            LprOffloadFailed = 5386,
            LprNoMatch = 5387,

            #endregion

            #region MLPI

            ProcessMlpiResultsResultEvent = 5632,
            InvalidatePatrollerMlpiReadsResultEvent = 5633,
            MlpiLast = 5634,

            #endregion

            #region Intrusion Area

            IntrusionAreaFirst = 5888,
            IntrusionAreaDuress = 5889,
            IntrusionAreaEntryDelay = 5890,
            IntrusionAreaAlarmActivated = 5891,
            IntrusionAreaArming = 5892,
            IntrusionAreaArmingPostponed = 5893,
            IntrusionAreaMasterArmed = 5894,
            IntrusionAreaPerimeterArmed = 5895,
            IntrusionAreaDisarmed = 5896,
            IntrusionAreaInputTrouble = 5897,
            IntrusionAreaInputBypassActivated = 5898,
            IntrusionAreaInputBypassDeactivated = 5899,
            IntrusionAreaCanceledAlarm = 5901,
            IntrusionAreaMasterArmRequest = 5902,
            IntrusionAreaPerimeterArmRequest = 5903,
            IntrusionAreaDisarmRequest = 5904,
            IntrusionAreaArmingPostponedRequest = 5905,
            IntrusionAreaCanceledAlarmRequest = 5906,
            IntrusionAreaForcedArming = 5907,
            IntrusionAreaLast = 5908,

            #endregion

            #region Intrusion Unit Input

            IntrusionUnitInputFirst = 6144,
            IntrusionUnitInputTrouble = 6145,
            IntrusionUnitInputBypassActivated = 6146,
            IntrusionUnitInputBypassDeactivated = 6147,
            IntrusionUnitInputLast = 6148,

            #endregion

            #region Archiver Events

            ArchiverEventsFirst = 6400,
            ArchiverCanWrite = 6401,
            ArchiverDatabaseLost = 6402,
            ArchiverDatabaseRecovered = 6403,
            ArchiverDiskChanged = 6404,
            ArchiverDiskFull = 6405,
            ArchiverDiskLoad = 6406,
            ArchiverInvalidCustomEncryption = 6407,
            ArchiverNoWrite = 6408,
            ArchiverNoWriteOnSpecifiedDisk = 6409,
            ArchiverArchivingStopped = 6410,
            ArchiverBackupStarted = 6411,
            ArchiverBackupSucceeded = 6412,
            ArchiverBackupFailed = 6413,
            ArchiverProtectionThresholdExceeded = 6414,
            ArchiverVrmConnectionAttempt = 6415,
            ArchiverVrmConnectionFailure = 6416,
            ArchiverEventsLast = 6417,

            #endregion

            #region VideoAnalytics

            VideoAnalyticsFirst = 8192,
            VideoAnalyticsLicensePlateInSight = 8193,
            VideoAnalyticsLicensePlateOutofSight = 8194,
            VideoAnalyticsLicensePlateReading = 8195,
            VideoAnalyticsObjectConditionChange = 8196,
            VideoAnalyticsObjectCrossedLine = 8197,
            VideoAnalyticsObjectEntered = 8198,
            VideoAnalyticsObjectExited = 8199,
            VideoAnalyticsObjectFall = 8200,
            VideoAnalyticsObjectFollowingRoute = 8201,
            VideoAnalyticsObjectInField = 8202,
            VideoAnalyticsObjectLeft = 8203,
            VideoAnalyticsObjectLoitering = 8204,
            VideoAnalyticsObjectMerged = 8205,
            VideoAnalyticsObjectRemoved = 8206,
            VideoAnalyticsObjectRun = 8207,
            VideoAnalyticsObjectSlide = 8208,
            VideoAnalyticsObjectSplit = 8209,
            VideoAnalyticsObjectStopped = 8210,
            VideoAnalyticsTailgating = 8211,
            VideoAnalyticsTampering = 8212,
            VideoAnalyticsUndefined = 8213,
            VideoAnalyticsAudioAlarm = 8214,
            VideoAnalyticsLast = 8215,

            #endregion

            #region Asset

            AssetFirst = 8448,
            AssetOnline = 8449,
            AssetOffline = 8450,
            AssetMoved = 8451,
            AssetLowBattery = 8452,
            AssetLast = 8453,

            #endregion

            #region Health Monitoring

            HealthMonitoringFirst = 8704,

            HealthMonitoringEvent = 8705,

            HealthMonitoringLast = 8706,

            #endregion

            #region Intrusion Unit

            IntrusionUnitFirst = 8960,
            IntrusionUnitTamper = 8961,
            IntrusionUnitLast = 8962,

            #endregion

            #region Threat level

            /// <summary>
            /// Group with no counterpart in PreviousEventType, so no old code is remapped into it.
            /// </summary>
            ThreatLevelFirst = 9216,

            ThreatLevelActivated = 9217,

            ThreatLevelDeactivated = 9218,

            ThreatLevelLast = 9219,

            #endregion
        }

        /// <summary>
        /// Maps an old event code to a current code plus a subtype. Only the thirteen per-reason
        /// access point, credential and cardholder codes are remapped: each becomes a generic
        /// denied or refused code, and the subtype records the reason. Every other value, including
        /// numbers that match no member of either enum, falls to the default branch and comes back
        /// unchanged with subtype 0. Both out values are assigned on every path.
        /// </summary>
        public static void ConvertTypeToCurrent(int previousType, out int currentType, out int subType)
        {
            // Casting an int to an enum does not throw in C#, so an unknown code reaches the
            // default branch instead of failing.
            switch ((PreviousEventType)previousType)
            {
                // Example: 513 comes back as 516 with subtype 7, and 514 as 516 with subtype 6.
                // Within the access point group the subtypes run from 1 to 7, one per reason, with
                // no repeats.
                case PreviousEventType.EVENT_AP_UNKNOWNCREDENTIAL:
                    currentType = (int)CurrentEventType.EVENT_AP_ACCESSDENIED;
                    subType = 7;
                    break;
                case PreviousEventType.EVENT_AP_UNASSIGNEDCREDENTIAL:
                    currentType = (int)CurrentEventType.EVENT_AP_ACCESSDENIED;
                    subType = 6;
                    break;
                case PreviousEventType.EVENT_AP_EXPIREDCREDENTIAL:
                    currentType = (int)CurrentEventType.EVENT_AP_ACCESSDENIED;
                    subType = 2;
                    break;
                case PreviousEventType.EVENT_AP_STOLENCREDENTIAL:
                    currentType = (int)CurrentEventType.EVENT_AP_ACCESSDENIED;
                    subType = 5;
                    break;
                case PreviousEventType.EVENT_AP_LOSTCREDENTIAL:
                    currentType = (int)CurrentEventType.EVENT_AP_ACCESSDENIED;
                    subType = 4;
                    break;
                case PreviousEventType.EVENT_AP_INACTIVECREDENTIAL:
                    currentType = (int)CurrentEventType.EVENT_AP_ACCESSDENIED;
                    subType = 3;
                    break;
                case PreviousEventType.EVENT_AP_INACTIVECARDHOLDER:
                    currentType = (int)CurrentEventType.EVENT_AP_ACCESSDENIED;
                    subType = 1;
                    break;
                // Credential reasons map to 1793 with subtypes 1 to 5, again one per reason; for
                // instance 1794 becomes 1793 with subtype 1, and 1793 itself becomes 1793 with
                // subtype 5.
                case PreviousEventType.EVENT_CREDENTIAL_UNASSIGNED:
                    currentType = (int)CurrentEventType.EVENT_CREDENTIAL_ACCESSDENIED;
                    subType = 5;
                    break;
                case PreviousEventType.EVENT_CREDENTIAL_EXPIRED:
                    currentType = (int)CurrentEventType.EVENT_CREDENTIAL_ACCESSDENIED;
                    subType = 1;
                    break;
                case PreviousEventType.EVENT_CREDENTIAL_STOLEN:
                    currentType = (int)CurrentEventType.EVENT_CREDENTIAL_ACCESSDENIED;
                    subType = 4;
                    break;
                case PreviousEventType.EVENT_CREDENTIAL_LOST:
                    currentType = (int)CurrentEventType.EVENT_CREDENTIAL_ACCESSDENIED;
                    subType = 3;
                    break;
                case PreviousEventType.EVENT_CREDENTIAL_INACTIVE:
                    currentType = (int)CurrentEventType.EVENT_CREDENTIAL_ACCESSDENIED;
                    subType = 2;
                    break;
                case PreviousEventType.EVENT_CARDHOLDER_INACTIVE:
                    currentType = (int)CurrentEventType.EVENT_CARDHOLDER_ACCESSREFUSED;
                    subType = 1;
                    break;
                // Example: 1029 returns 1029 with subtype 0. Subtype 0 marks every code that
                // passes through unchanged.
                default:
                    currentType = previousType;
                    subType = 0;
                    break;
            }
        }

        /// <summary>
        /// Runs the machine pass before the per-user pass. Each pass catches and logs its own
        /// exceptions, so a failure in the machine pass does not prevent the per-user pass. The
        /// installationType argument is not read by either pass.
        /// </summary>
        public override void Execute(InstallationType installationType)
        {
            UpgradeMachinePersistence();
            UpgradeLocalPersistence();
        }

        /// <summary>
        /// Copies each listed file into newPath under its own file name, which flattens any folder
        /// structure the sources had. Targets that already exist are left untouched, so running the
        /// upgrade again does not overwrite files already in place. Two sources with the same name
        /// would land on one target, and the callers reduce the list with GetLatestConfigFiles
        /// before calling this.
        /// </summary>
        private void CopyFiles(IEnumerable<string> filePaths, string newPath)
        {
            // With an empty list nothing happens, and the destination directory is not created.
            if (filePaths.Any())
            {
                // Directory.CreateDirectory also creates any missing parent folders of newPath.
                if (!Directory.Exists(newPath))
                {
                    Directory.CreateDirectory(newPath);
                }

                foreach (string filePath in filePaths)
                {
                    // Each file has its own try, so a failing copy is logged and the loop moves on
                    // to the next file.
                    try
                    {
                        string fileName = Path.GetFileName(filePath);
                        // A path that ends in a separator has an empty file name and is skipped
                        // without a log entry.
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            var targetFilePath = Path.Combine(newPath, fileName);
                            // Recorded before the copy, so the rewrite step below can tell a file
                            // created now from one that was already there.
                            bool targetWasMissing = !File.Exists(targetFilePath);
                            if (targetWasMissing)
                            {
                                // The overwrite flag is looked up in UserConfigToOverride by file
                                // name; the copy itself only runs when the target does not exist
                                // yet.
                                File.Copy(filePath, targetFilePath, UserConfigToOverride.Contains(fileName));
                            }

                            // Separate try: a failed rewrite is logged but does not count as a
                            // failed copy, and the target keeps whatever the copy step put there.
                            try
                            {
                                // Both names are lowercased before the comparison, so the file is
                                // recognised whatever its casing on disk.
                                if (targetWasMissing && new FileInfo(targetFilePath).Name.ToLower() == "EventsOptionsExtension.xml".ToLower())
                                {
                                    Log("Fixing EventsOptionsExtension.xml file");
                                    StringBuilder sb = new StringBuilder();
                                    // Only a target just copied is rebuilt, from the lines of its
                                    // source file; a target that already existed is kept.
                                    string[] lines = File.ReadAllLines(filePath);
                                    // Every line that contains EventType is replaced by a
                                    // four-line EventTypeData block, and every other line is
                                    // copied unchanged, so the output keeps the source's other
                                    // lines in their original order.
                                    foreach (var line in lines)
                                    {
                                        if (line.Contains("EventType"))
                                        {
                                            // If either marker below is missing, eventType stays
                                            // empty and int.Parse throws. Nothing is written until
                                            // the loop ends, so the catch below then leaves the
                                            // target as the unmodified copy.
                                            var eventType = string.Empty;
                                            int offset;

                                            // Entries may be stored escaped (&gt; ... &lt;/) or as
                                            // raw markup (> ... </). The escaped form is checked
                                            // first. Its offset of 4 skips the length of "&gt;",
                                            // while a raw ">" uses offset 1.
                                            int startIndex = line.IndexOf("&gt;");
                                            if (startIndex == -1)
                                            {
                                                startIndex = line.IndexOf(">");
                                                offset = 1;
                                            }
                                            else
                                            {
                                                offset = 4;
                                            }

                                            // The closing marker is looked up the same way,
                                            // escaped form first. Both lookups take the first
                                            // match on the line.
                                            var endIndex = line.IndexOf("&lt;/");
                                            if (endIndex == -1)
                                            {
                                                endIndex = line.IndexOf("</");
                                            }

                                            if (startIndex != -1 && endIndex != -1)
                                            {
                                                // The start index points at the opening bracket
                                                // itself. For "&gt;1514&lt;/" the start is 0 with
                                                // offset 4, and the end is 8, so the substring
                                                // starts at 4 with length 8-0-4 = 4, giving "1514".
                                                eventType = line.Substring(startIndex + offset, endIndex - startIndex - offset);
                                            }

                                            // Parses the text between the markers. int.Parse
                                            // accepts leading and trailing spaces, but any
                                            // non-numeric text throws into the catch below.
                                            int type = int.Parse(eventType);

                                            int newSubType;
                                            int newType;

                                            // Example: for the line
                                            // &lt;EventType&gt;513&lt;/EventType&gt; the start is
                                            // 13 and the end is 20, which gives 513. The mapping
                                            // returns 516 with subtype 7, so the block below holds
                                            // SubType 7 and Type 516.
                                            ConvertTypeToCurrent(type, out newType, out newSubType);

                                            // The block is always written in escaped form with
                                            // fixed indentation, whatever form or indentation the
                                            // source line had, with SubType before Type.
                                            sb.AppendLine("    &lt;EventTypeData&gt;");
                                            sb.AppendLine("      &lt;SubType&gt;" + newSubType + "&lt;/SubType&gt;");
                                            sb.AppendLine("      &lt;Type&gt;" + newType + "&lt;/Type&gt;");
                                            sb.AppendLine("    &lt;/EventTypeData&gt;");
                                            
                                        }
                                        else
                                        {
                                            sb.AppendLine(line);
                                        }
                                    }
                                    
                                    // Overwrites the plain copy made above with the rebuilt text.
                                    // This is reached only after every line has been converted.
                                    File.WriteAllText(targetFilePath, sb.ToString());
                                }
                            }
                            catch (Exception ex)
                            {
                                Log("Unable to upgrade EventsOptionsExtension.xml. Exception: " + ex.Message);
                            }
                            // Logged for every source with a file name, including those whose
                            // target already existed and so were not copied.
                            Log(string.Format("Copied '{0}' to '{1}'", filePath, targetFilePath));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reached when the copy itself fails, for example when a source cannot be
                        // read; the remaining files are still processed.
                        Log("Exception while copying {0}: {1}", filePath, ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Lists the files that match pattern in path and in every folder below it. A missing or
        /// unreadable folder makes Directory.GetFiles throw: the per-user pass ignores that for
        /// each pattern, while the machine pass lets it end the whole pass.
        /// </summary>
        private IEnumerable<string> GetFiles(string path, string pattern)
        {
            return new List<string>(Directory.GetFiles(path, pattern, SearchOption.AllDirectories));
        }

        /// <summary>
        /// Only keep the latest config files.
        /// </summary>
        /// <param name="files">The files.</param>
        private IEnumerable<string> GetLatestConfigFiles(IEnumerable<string> files)
        {
            // Keyed by file name only, with the default case-sensitive comparer. Files with the
            // same name in different folders compete for one entry, while names that differ only
            // in case are kept apart.
            Dictionary<string, FileItem> dict = new Dictionary<string, FileItem>();
            foreach (string file in files)
            {
                string fileName = Path.GetFileName(file);
                if (!string.IsNullOrEmpty(fileName))
                {
                    // The creation time is read here, once per file, and is used for the
                    // comparison below.
                    FileItem newItem = new FileItem(file);
                    FileItem existingItem;
                    // Only keep the latest file
                    if (dict.TryGetValue(fileName, out existingItem))
                    {
                        // Ties go to the file seen later, because the test is >=. Example: copies
                        // of one name created at times 2 and 1 keep the time-2 copy in either
                        // order; two copies with equal times keep the one listed last.
                        if (newItem.Time >= existingItem.Time)
                        {
                            dict[fileName] = newItem;
                        }
                    }
                    else
                    {
                        dict.Add(fileName, newItem);
                    }
                }
            }

            // Collects only the winning paths, one per file name, so the list is sized to the
            // number of names.
            List<string> finalFiles = new List<string>(dict.Count);
            foreach (var kvp in dict)
            {
                finalFiles.Add(kvp.Value.FilePath);
            }

            return finalFiles;
        }

        /// <summary>
        /// Upgrades the local persistence.
        /// </summary>
        private void UpgradeLocalPersistence()
        {
            // Treats every folder beside the current user's profile folder as a profile, and
            // copies each profile's files into a destination inside that same profile. The outer
            // try means a failure to find or list the profiles is logged instead of thrown.
            try
            {
                // Local application data path of the user running the upgrade; only its part below
                // the profile folder is reused for the other profiles.
                string localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                var userPathBuilder = new StringBuilder(260);
                // Writes the path that the code then treats as the current profile folder into the
                // builder, which was given room for 260 characters.
                SHGetFolderPath(IntPtr.Zero, 0x0028, IntPtr.Zero, 0, userPathBuilder);
                string profilePath = userPathBuilder.ToString();
                // The parent of that folder is taken as the folder holding all profiles.
                // GetDirectoryName returns null for a root path, and in that case the method does
                // nothing.
                string profilesPath = Path.GetDirectoryName(profilePath);
                if (profilesPath != null)
                {
                    // Every subfolder is treated as a profile whether or not it holds the expected
                    // data; a folder without the files simply yields an empty list.
                    string[] usersFolders = Directory.GetDirectories(profilesPath);
                    foreach (var userFolder in usersFolders)
                    {
                        // Strips the current profile prefix to get the relative part. Example:
                        // with profile P and local data P\AppData\Local, the relative part is
                        // AppData\Local, so for a sibling folder Q the search root becomes
                        // Q\AppData\Local\IsolatedStorage.
                        string basePath = localAppDataPath.Replace($@"{profilePath}\", "");
                        string finalUserPath = Path.Combine(userFolder, basePath);
                        string oldPath = Path.Combine(finalUserPath, IsolatedStorage);

                        // A fresh list for each profile, so the files of different profiles are
                        // never compared with each other.
                        List<string> files = new List<string>();
                        // Each FilesSource pattern is searched separately; a file that matches
                        // several patterns is listed more than once, and GetLatestConfigFiles
                        // later collapses the repeats.
                        foreach (var filePattern in FilesSource)
                        {
                            // Errors are ignored here, so a profile without the folder, or one
                            // that cannot be read, just contributes no files for that pattern.
                            try
                            {
                                var requestedFiles = GetFiles(oldPath, filePattern);
                                if (requestedFiles != null)
                                {
                                    files.AddRange(requestedFiles);
                                }
                            }
                            catch
                            {
                            }
                        }

                        // Copy errors for one profile are logged, and the remaining profiles are
                        // still processed.
                        try
                        {
                            IEnumerable<string> finalFiles = GetLatestConfigFiles(files);
                            
                            // The destination is a fixed folder name inside the same profile's
                            // local data folder, so each profile's files stay within that profile.
                            string finalPath = Path.Combine(finalUserPath, "Lantedor Security Center 5.2");
                            CopyFiles(finalFiles, finalPath);
                        }
                        catch (Exception ex)
                        {
                            Log("Exception while copying the options files of {0}: {1}", userFolder, ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log($"Exception in UpgradeLocalPersistence: {ex.Message}");
            }
        }

        /// <summary>
        /// Upgrades the machine persistence.
        /// </summary>
        private void UpgradeMachinePersistence()
        {
            // Gathers files from every folder below the common IsolatedStorage folder and copies
            // the newest copy of each name into one shared destination. Any exception, including a
            // missing IsolatedStorage folder, ends the pass and is logged.
            try
            {
                List<string> files = new List<string>();
                var commonPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                commonPath = Path.Combine(commonPath, IsolatedStorage);
                // Only subfolders are listed, at every depth; files that sit directly in
                // IsolatedStorage itself are never searched.
                string[] dirs = Directory.GetDirectories(commonPath, "*", SearchOption.AllDirectories);

                // GetFiles also searches recursively, so a file several levels down is found once
                // from each folder above it. These duplicates have the same name and path and
                // collapse into one entry in GetLatestConfigFiles.
                foreach (var dir in dirs)
                {
                    foreach (var filePattern in FilesSource)
                    {
                        var requestedFiles = GetFiles(dir, filePattern);
                        if (requestedFiles != null)
                        {
                            files.AddRange(requestedFiles);
                        }
                    }
                }

                // Same reduction as in the per-user pass: one file per name, the newest by
                // creation time.
                IEnumerable<string> finalFiles = GetLatestConfigFiles(files);
                // The destination folder, named by the product name constant, sits under common
                // application data beside IsolatedStorage.
                string finalPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Lantedor.Synergis.Common.Config.Define.Product.ProductNameWithStreamingVersion);
                CopyFiles(finalFiles, finalPath);
            }
            catch (Exception ex)
            {
                Log($"Exception in UpgradeMachinePersistence: {ex.Message}");
            }
        }

        #region Nested type: FileItem

        /// <summary>
        /// Pairs a file path with the creation time read when the item is built, for
        /// GetLatestConfigFiles to compare. The time is captured once, so later changes to the file
        /// do not affect the choice.
        /// </summary>
        private sealed class FileItem
        {
            /// <summary>
            /// Gets the file path.
            /// </summary>
            /// <value>
            /// The file path.
            /// </value>
            public string FilePath { get; private set; }

            /// <summary>
            /// Gets the time.
            /// </summary>
            /// <value>
            /// The time.
            /// </value>
            public DateTime Time { get; private set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="FileItem" /> class.
            /// </summary>
            /// <param name="filePath">The file path.</param>
            public FileItem(string filePath)
            {
                FilePath = filePath;
                // Creation time, not last write time, decides which copy counts as newest; the
                // value is in local time.
                Time = File.GetCreationTime(filePath);
            }

            /// <summary>
            /// Returns a <see cref="System.String"/> that represents this instance.
            /// </summary>
            /// <returns>
            /// A <see cref="System.String"/> that represents this instance.
            /// </returns>
            public override string ToString()
            {
                // Returns the path, so an item shows as its file when it is printed or inspected.
                return FilePath;
            }
        }

        #endregion
    }
}
