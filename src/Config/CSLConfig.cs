/*
 * The CSL (CS108) reader of the app, one for all pages, with the reader settings the pages send
 * before an inventory: power, timing, Q parameters, session and profile, the pre- and post-filters
 * and the RSSI filter. DeviceListPageViewModel connects the reader to the chosen Bluetooth device.
 */
using CSLibrary.Constants;
using CSLibrary.Structures;

namespace MelvaRix.Config
{
    /// <summary>
    /// All members are public static fields with no locking, so every page reads and writes the
    /// same values. A change made by one page stays in effect for the next page until it is
    /// overwritten. Nothing here saves them, so they return to these initial values when the
    /// process restarts.
    /// </summary>
    public static class CSLConfig
    {
        /// <summary>
        /// Created once, when CSLConfig is first used. DeviceListPageViewModel connects this same
        /// instance, so every page that uses _reader talks to whichever device was connected last.
        /// </summary>
        public static CSLibrary.HighLevelInterface.Reader _reader = new CSLibrary.HighLevelInterface.Reader();
        public static ReaderSettings _config = new ReaderSettings();
        public static bool _batteryLow = false;

        /// <summary>
        /// The pre-filter starts disabled, with an empty EPC mask at offset 0. These fields are
        /// plain data and change nothing on the reader until other code copies them to it.
        /// </summary>
        public static bool _PREFILTER_Enable = false;
        public static int _PREFILTER_Bank = 1;
        public static string _PREFILTER_MASK_EPC = "";
        public static uint _PREFILTER_MASK_Offset = 0;

        public static bool _POSTFILTER_MASK_Enable = false;
        public static string _POSTFILTER_MASK_EPC = "";
        public static bool _POSTFILTER_MASK_MatchNot = false;
        public static uint _POSTFILTER_MASK_Offset = 0;

        public static RSSIFILTERTYPE _RSSIFILTER_Type = RSSIFILTERTYPE.DISABLE;
        public static RSSIFILTEROPTION _RSSIFILTER_Option = RSSIFILTEROPTION.DISABLE;
        public static double _RSSIFILTER_Threshold_dBV = 0;

        /// <summary>
        /// A plain holder made of public fields and their initializers; _config holds one instance,
        /// and replacing _config swaps every setting at once.
        /// </summary>
        public class ReaderSettings
        {
            public bool RFID_ToggleTarget = true;
            public bool RFID_Focus = false;
            public bool RFID_InventoryAlertSound = true;
            public bool RFID_Vibration = false;
            public bool RFID_VibrationTag = false;
            public bool RFID_NewTagLocation = false;
            public bool RFID_DBm = true;
            public int RFID_PowerSequencing_NumberofPower = 0;
            /// <summary>
            /// Two fixed arrays of 16 zero-filled entries. Any write at index 16 or above throws
            /// IndexOutOfRangeException.
            /// </summary>
            public uint[] RFID_PowerSequencing_Level = new uint[16];
            public uint[] RFID_PowerSequencing_DWell = new uint[16];
            /// <summary>
            /// Four entries, indices 0 to 3, each starting at 300.
            /// </summary>
            public uint[] RFID_Antenna_Power = { 300, 300, 300, 300 };
            public int RFID_TagDelayTime = 0;
            public uint RFID_Antenna_Dwell = 0;
            public uint RFID_Profile = 1;
            public uint RFID_VibrationTime = 300;
            public int BatteryLevelIndicatorFormat = 1;
            /// <summary>
            /// New DynamicQParms and FixedQParms objects with their library defaults;
            /// RFID_Algorithm below starts at DYNAMICQ.
            /// </summary>
            public DynamicQParms RFID_DynamicQParms = new DynamicQParms();
            public FixedQParms RFID_FixedQParms = new FixedQParms();
            public RadioOperationMode RFID_OperationMode = RadioOperationMode.CONTINUOUS;
            public Session RFID_TagGroup = Session.S1;
            public SingulationAlgorithm RFID_Algorithm = SingulationAlgorithm.DYNAMICQ;
        }
    }
}
