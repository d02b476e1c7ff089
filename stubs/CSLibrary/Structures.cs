// Stand-in for CSLibrary's structures, events and tools (CSL CS108 reader library): what the app reads from tags and passes as settings.
using System;
using System.Linq;
using CSLibrary.Constants;
using CSLibrary.Structures;

namespace CSLibrary
{
    public static class ClassBattery
    {
        public enum BATTERYLEVELSTATUS
        {
            NORMAL,
            LOW
        }

        // The 20% alert the app shows for LOW.
        public static BATTERYLEVELSTATUS BatteryLow(double voltage)
        {
            return Voltage2Percent(voltage) <= 20 ? BATTERYLEVELSTATUS.LOW : BATTERYLEVELSTATUS.NORMAL;
        }

        // A Li-ion cell taken as linear from 3.4 V (empty) to 4.2 V (full).
        public static int Voltage2Percent(double voltage)
        {
            return (int)Math.Clamp((voltage - 3.4) / 0.8 * 100, 0, 100);
        }
    }
}

namespace CSLibrary.Structures
{
    public class S_EPC
    {
        private readonly string _hex;

        public S_EPC(string hex)
        {
            _hex = hex;
        }

        public override string ToString()
        {
            return _hex;
        }
    }

    public class S_MASK
    {
        internal readonly string Hex;

        public S_MASK(string hex)
        {
            Hex = hex;
        }

        public byte[] ToBytes()
        {
            return Tools.HexEncoding.ToBytes(Hex);
        }
    }

    public class TagCallbackInfo
    {
        public S_EPC epc;
        public float rssi;
        public ushort[] Bank1Data;
        public ushort[] Bank2Data;
    }

    public class SingulationMask
    {
        private readonly uint _offset;
        private readonly uint _count;
        private readonly byte[] _mask;

        public SingulationMask(uint offset, uint count, byte[] mask)
        {
            _offset = offset;
            _count = count;
            _mask = mask;
        }
    }

    public class SingulationCriterion
    {
        public uint match;
        public SingulationMask mask;
    }

    public class DynamicQParms
    {
        public uint toggleTarget;
    }

    public class FixedQParms
    {
        public uint toggleTarget;
    }
}

namespace CSLibrary.Events
{
    public class OnAsyncCallbackEventArgs : EventArgs
    {
        public OnAsyncCallbackEventArgs(CallbackType type, TagCallbackInfo info)
        {
            this.type = type;
            this.info = info;
        }

        public CallbackType type { get; }
        public TagCallbackInfo info { get; }
    }

    public class OnStateChangedEventArgs : EventArgs
    {
        public OnStateChangedEventArgs(RFState state)
        {
            this.state = state;
        }

        public RFState state { get; }
    }
}

namespace CSLibrary.Tools
{
    public static class HexEncoding
    {
        public static byte[] ToBytes(string hex)
        {
            return Convert.FromHexString(hex);
        }

        public static string ToString(ushort[] data)
        {
            return string.Concat(data.Select(word => word.ToString("X4")));
        }
    }
}
