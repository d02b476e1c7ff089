// Stand-in for CSLibrary's HighLevelInterface (CSL CS108 reader library): the reader, connected over the BLE stand-in, fed by the Host.
using System;
using System.Threading.Tasks;
using CSLibrary.Barcode;
using CSLibrary.Barcode.Structures;
using CSLibrary.BarcodeReader;
using CSLibrary.Constants;
using CSLibrary.Events;
using CSLibrary.Notification;
using CSLibrary.Structures;
using Plugin.BLE.Abstractions.Contracts;
using Stubs;

namespace CSLibrary.HighLevelInterface
{
    public enum READERSTATE
    {
        IDLE,
        BUSY,
        DISCONNECT
    }

    public class Reader
    {
        private IAdapter _adapter;
        private IDevice _device;

        public RfidUnit rfid { get; } = new RfidUnit();
        public BarcodeUnit barcode { get; } = new BarcodeUnit();
        public NotificationUnit notification { get; } = new NotificationUnit();

        public event EventHandler OnReaderStateChanged;

        public READERSTATE Status
        {
            get { return _device == null ? READERSTATE.DISCONNECT : rfid.Running ? READERSTATE.BUSY : READERSTATE.IDLE; }
        }

        public async Task ConnectAsync(IAdapter adapter, IDevice device)
        {
            await adapter.ConnectToDeviceAsync(device);
            _adapter = adapter;
            _device = device;
            HostLink.Rfid -= rfid.Read;
            HostLink.Barcode -= barcode.Decode;
            HostLink.Trigger -= notification.Press;
            HostLink.Rfid += rfid.Read;
            HostLink.Barcode += barcode.Decode;
            HostLink.Trigger += notification.Press;
            notification.Connected = true;
            OnReaderStateChanged?.Invoke(this, EventArgs.Empty);
        }

        public async Task DisconnectAsync()
        {
            HostLink.Rfid -= rfid.Read;
            HostLink.Barcode -= barcode.Decode;
            HostLink.Trigger -= notification.Press;
            notification.Connected = false;
            rfid.StopOperation();
            await _adapter.DisconnectDeviceAsync(_device);
            _device = null;
            OnReaderStateChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class RfidUnit
    {
        // In dBuV, as the CS108 reports it (about -60 dBm).
        private const float Rssi = 47;

        private Operation? _operation;
        private readonly long[] _power = new long[1];
        private int _powerSequencing;
        private uint[] _sequenceLevels;
        private uint[] _sequenceDwells;
        private uint _tagDelay;
        private uint _inventoryDuration;
        private DynamicQParms _dynamicQ;
        private FixedQParms _fixedQ;
        private RadioOperationMode _operationMode;
        private Session _session;
        private SingulationAlgorithm _algorithm;
        private uint _linkProfile;
        private SingulationCriterion[] _postMatch;
        private RSSIFILTERTYPE _rssiFilterType;
        private RSSIFILTEROPTION _rssiFilterOption;
        private double _rssiFilterThreshold;

        public event EventHandler<OnAsyncCallbackEventArgs> OnAsyncCallback;
        public event EventHandler<OnStateChangedEventArgs> OnStateChanged;

        public RfidOptions Options { get; } = new RfidOptions();
        public uint LastMacErrorCode { get; private set; }

        internal bool Running
        {
            get { return _operation != null; }
        }

        public uint GetAntennaPort()
        {
            return (uint)_power.Length;
        }

        public void SetPowerLevel(long power, uint port)
        {
            _power[port] = power;
        }

        public void SetPowerSequencing(int numberOfPower, uint[] levels, uint[] dwells)
        {
            _powerSequencing = numberOfPower;
            _sequenceLevels = levels;
            _sequenceDwells = dwells;
        }

        public void CancelAllSelectCriteria()
        {
            _postMatch = null;
        }

        /// <summary>
        /// Like SetPowerLevel, SetPowerSequencing and SetRSSIFilter, these setters only store their
        /// values. Read uses none of them, so delay, duration, Q, session, link profile, post-match
        /// criteria and the RSSI filter never change which tags the stub reports, while the reader
        /// applies them to its inventory.
        /// </summary>
        public void SetTagDelayTime(uint delay) => _tagDelay = delay;
        public void SetInventoryDuration(uint duration) => _inventoryDuration = duration;
        public void SetDynamicQParms(DynamicQParms parms) => _dynamicQ = parms;
        public void SetFixedQParms(FixedQParms parms) => _fixedQ = parms;
        public void SetOperationMode(RadioOperationMode mode) => _operationMode = mode;
        public void SetTagGroup(Session session) => _session = session;
        public void SetCurrentSingulationAlgorithm(SingulationAlgorithm algorithm) => _algorithm = algorithm;
        public void SetCurrentLinkProfile(uint profile) => _linkProfile = profile;
        public void SetPostMatchCriteria(SingulationCriterion[] criteria) => _postMatch = criteria;

        public void SetRSSIFilter(RSSIFILTERTYPE type, RSSIFILTEROPTION option, double threshold)
        {
            _rssiFilterType = type;
            _rssiFilterOption = option;
            _rssiFilterThreshold = threshold;
        }

        // TAG_SELECT only applies Options.TagSelected; the others run until StopOperation.
        public void StartOperation(Operation operation)
        {
            if (operation == Operation.TAG_SELECT)
            {
                return;
            }
            _operation = operation;
            LastMacErrorCode = 0;
            Report(RFState.BUSY);
        }

        public void StopOperation()
        {
            _operation = null;
            Report(RFState.IDLE);
        }

        public void ClearEventHandler()
        {
            OnAsyncCallback = null;
            OnStateChanged = null;
        }

        // The reader reports its state from its own thread, after the call that changed it has returned.
        private void Report(RFState state)
        {
            Task.Run(() => OnStateChanged?.Invoke(this, new OnStateChangedEventArgs(state)));
        }

        // A tag search reports only the tags that match the selected EPC mask.
        internal void Read(string[] epcs)
        {
            var operation = _operation;
            if (operation == null)
            {
                return;
            }
            foreach (var epc in epcs)
            {
                // The mask is matched as a case-insensitive hex prefix of the EPC, and
                // epcMaskOffset, epcMaskLength and flags go unused, while the reader compares the
                // mask at the given offset and length.
                if (operation == Operation.TAG_SEARCHING && Options.TagSelected.epcMask != null
                    && !epc.StartsWith(Options.TagSelected.epcMask.Hex, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                // Every tag gets the same RSSI and empty bank data, whatever TagRanging asks for,
                // while the reader measures each tag and fills the banks that multibank ranging
                // reads.
                var info = new TagCallbackInfo { epc = new S_EPC(epc), rssi = Rssi, Bank1Data = new ushort[0], Bank2Data = new ushort[0] };
                OnAsyncCallback?.Invoke(this, new OnAsyncCallbackEventArgs((CallbackType)operation.Value, info));
            }
        }
    }

    public class RfidOptions
    {
        public TagRangingParms TagRanging { get; } = new TagRangingParms();
        public TagSelectedParms TagSelected { get; } = new TagSelectedParms();
    }

    public class TagRangingParms
    {
        public SelectFlags flags;
        public uint multibanks;
        public bool compactmode;
        public bool focus;
    }

    public class TagSelectedParms
    {
        public SelectMaskFlags flags;
        public MemoryBank bank;
        public S_MASK epcMask;
        public uint epcMaskOffset;
        public uint epcMaskLength;
        public byte[] Mask;
        public uint MaskOffset;
        public uint MaskLength;
    }

    public class BarcodeUnit
    {
        private bool _fastBarcodeMode;

        public event EventHandler<BarcodeEventArgs> OnCapturedNotify;

        public void FastBarcodeMode(bool enable)
        {
            _fastBarcodeMode = enable;
        }

        // The Host shows no vibration.
        public void VibratorOn(VIBRATORMODE mode, uint time)
        {
        }

        public void ClearEventHandler()
        {
            OnCapturedNotify = null;
        }

        internal void Decode(string data)
        {
            var message = new DecodeMessage { pchMessage = data };
            OnCapturedNotify?.Invoke(this, new BarcodeEventArgs(Barcode.Constants.MessageType.DEC_MSG, message));
        }
    }

    public class NotificationUnit
    {
        // A charged CS108 battery, in millivolts.
        private const uint Voltage = 4000;

        public event EventHandler<HotKeyEventArgs> OnKeyEvent;

        // The reader reports its battery once to each listener it gets while connected.
        public event EventHandler<VoltageEventArgs> OnVoltageEvent
        {
            add
            {
                if (Connected)
                {
                    Task.Run(() => value(this, new VoltageEventArgs(Voltage)));
                }
            }
            remove
            {
            }
        }

        internal bool Connected { get; set; }

        public void ClearEventHandler()
        {
            OnKeyEvent = null;
        }

        internal void Press(bool pressed)
        {
            OnKeyEvent?.Invoke(this, new HotKeyEventArgs(Key.BUTTON, pressed));
        }
    }
}
