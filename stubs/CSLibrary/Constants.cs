// Stand-in for CSLibrary's constants (CSL CS108 reader library): the enums the app and its reader settings use.
namespace CSLibrary.Constants
{
    public enum RFState
    {
        IDLE,
        BUSY
    }

    // Ordered like Operation's inventory operations: each delivers tags with the callback type of its value.
    // The app's pages name the ranging (inventory) callback both TAG_RANGING and TYPE_TAG_INVENTORY.
    public enum CallbackType
    {
        TAG_RANGING,
        TAG_RANDOM,
        TAG_SEARCHING,
        TYPE_TAG_INVENTORY = TAG_RANGING
    }

    public enum Operation
    {
        TAG_RANGING,
        TAG_RANDOM,
        TAG_SEARCHING,
        TAG_SELECT
    }

    [System.Flags]
    public enum SelectFlags
    {
        ZERO = 0,
        SELECT = 1,
        POSTMATCH = 2
    }

    public enum SelectMaskFlags
    {
        ENABLE_NON_MATCH
    }

    public enum MemoryBank
    {
        RESERVED,
        EPC,
        TID,
        USER
    }

    public enum RadioOperationMode
    {
        CONTINUOUS,
        NONCONTINUOUS
    }

    public enum SingulationAlgorithm
    {
        FIXEDQ,
        DYNAMICQ
    }

    public enum Session
    {
        S0,
        S1,
        S2,
        S3
    }

    public enum RSSIFILTERTYPE
    {
        DISABLE,
        RSSI
    }

    public enum RSSIFILTEROPTION
    {
        DISABLE,
        EQUALORLARGE,
        EQUALORLESS
    }
}

namespace CSLibrary.BarcodeReader
{
    public enum VIBRATORMODE
    {
        INVENTORYON,
        TAGTRIGGER
    }
}
