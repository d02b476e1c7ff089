// Stand-in for the Zebra RFID SDK (Com.Zebra.Rfid.Api3): one Bluetooth sled that connects, inventories the Host's tags and reports trigger and battery.
using System.Collections.Generic;
using Android.Content;
using Stubs;

namespace Com.Zebra.Rfid.Api3
{
    /// <summary>
    /// Connect subscribes the reader to the Host's tag and trigger events and tells the scanner SDK
    /// that the sled is connected; Disconnect undoes both and stops inventory. Host tags are kept
    /// only between Inventory.Perform and Stop: each is queued in Actions and, if tag-read events
    /// are on, raises one read event. A trigger press becomes a status event only in RFID trigger
    /// mode with handheld notification on. Raise calls a copy of the listener list taken under the
    /// lock.
    /// </summary>
    public enum ENUM_TRANSPORT
    {
        Bluetooth
    }

    public enum ENUM_TRIGGER_MODE
    {
        RfidMode,
        BarcodeMode
    }

    public enum STATUS_EVENT_TYPE
    {
        HandheldTriggerEvent,
        BatteryEvent
    }

    public enum HANDHELD_TRIGGER_EVENT_TYPE
    {
        HandheldTriggerPressed,
        HandheldTriggerReleased
    }

    public enum ACCESS_OPERATION_CODE
    {
        AccessOperationNone,
        AccessOperationRead
    }

    public enum ACCESS_OPERATION_STATUS
    {
        AccessSuccess
    }

    public class Readers
    {
        private static readonly ReaderDevice Sled = new ReaderDevice("RFD8500-0001");

        /// <summary>
        /// Context and transport are ignored here; the list always holds the one fixed sled, where
        /// the real SDK looks for paired readers over the given transport.
        /// </summary>
        public Readers(Context context, ENUM_TRANSPORT transport)
        {
        }

        public IList<ReaderDevice> GetAvailableRFIDReaderList()
        {
            return new List<ReaderDevice> { Sled };
        }
    }

    public class ReaderDevice
    {
        internal ReaderDevice(string name)
        {
            Name = name;
            RFIDReader = new RFIDReader(name);
        }

        public string Name { get; }
        public RFIDReader RFIDReader { get; }
    }

    public class ReaderCapabilities
    {
        public string ModelName { get; internal set; }
        public string SerialNumber { get; internal set; }
    }

    public class RFIDReader
    {
        internal RFIDReader(string hostName)
        {
            HostName = hostName;
            Config = new ReaderConfig(this);
        }

        public string HostName { get; }
        public bool IsConnected { get; private set; }
        public ReaderCapabilities ReaderCapabilities { get; } = new ReaderCapabilities();
        public Events Events { get; } = new Events();
        public ReaderActions Actions { get; } = new ReaderActions();
        public ReaderConfig Config { get; }

        public void Connect()
        {
            // Model and serial are fixed strings set on Connect here, not values read from a
            // device.
            ReaderCapabilities.ModelName = "RFD8500";
            ReaderCapabilities.SerialNumber = "S0001";
            HostLink.Rfid -= OnTags;
            HostLink.Trigger -= OnTrigger;
            HostLink.Rfid += OnTags;
            HostLink.Trigger += OnTrigger;
            Com.Zebra.Scannercontrol.SDKHandler.SledConnected(true);
            IsConnected = true;
        }

        public void Disconnect()
        {
            HostLink.Rfid -= OnTags;
            HostLink.Trigger -= OnTrigger;
            Com.Zebra.Scannercontrol.SDKHandler.SledConnected(false);
            Actions.Inventory.Stop();
            IsConnected = false;
        }

        private void OnTags(string[] epcs)
        {
            if (!Actions.Inventory.Running)
            {
                return;
            }
            // One read event per tag, as the sled reports them one by one.
            foreach (var epc in epcs)
            {
                Actions.Add(epc);
                if (Events.TagReadEnabled)
                {
                    Events.Raise(l => l.EventReadNotify(new RfidReadEvents()));
                }
            }
        }

        private void OnTrigger(bool pressed)
        {
            if (Config.TriggerMode == ENUM_TRIGGER_MODE.RfidMode && Events.HandheldEnabled)
            {
                var data = new Events.StatusEventData
                {
                    StatusEventType = STATUS_EVENT_TYPE.HandheldTriggerEvent,
                    HandheldTriggerEventData = new Events.HandheldTriggerEventData
                    {
                        HandheldEvent = pressed ? HANDHELD_TRIGGER_EVENT_TYPE.HandheldTriggerPressed : HANDHELD_TRIGGER_EVENT_TYPE.HandheldTriggerReleased
                    }
                };
                Events.Raise(l => l.EventStatusNotify(new RfidStatusEvents(data)));
            }
        }
    }

    public class ReaderConfig
    {
        private readonly RFIDReader _reader;

        internal ReaderConfig(RFIDReader reader)
        {
            _reader = reader;
        }

        internal ENUM_TRIGGER_MODE TriggerMode { get; private set; }

        public void SetTriggerMode(ENUM_TRIGGER_MODE mode)
        {
            TriggerMode = mode;
        }

        /// <summary>Answers with a battery status event (80 %, not charging) when battery events are on.</summary>
        public void GetDeviceStatus(bool battery, bool power, bool temperature)
        {
            if (battery && _reader.Events.BatteryEnabled)
            {
                var data = new Events.StatusEventData
                {
                    StatusEventType = STATUS_EVENT_TYPE.BatteryEvent,
                    BatteryData = new Events.BatteryData { Level = 80, Charging = false }
                };
                _reader.Events.Raise(l => l.EventStatusNotify(new RfidStatusEvents(data)));
            }
        }
    }

    public class ReaderActions
    {
        private readonly Queue<TagData> _tags = new Queue<TagData>();

        public ReaderInventory Inventory { get; } = new ReaderInventory();

        /// <summary>The tags read since the last call, at most maxCount; null when there are none.</summary>
        public TagData[] GetReadTags(int maxCount)
        {
            lock (_tags)
            {
                var tags = new List<TagData>();
                while (tags.Count < maxCount && _tags.Count > 0)
                {
                    tags.Add(_tags.Dequeue());
                }
                return tags.Count == 0 ? null : tags.ToArray();
            }
        }

        internal void Add(string epc)
        {
            lock (_tags)
            {
                // Every tag gets a fixed peak RSSI of -50 and no memory bank data in this stub,
                // where a real sled reports the signal strength it measured.
                _tags.Enqueue(new TagData { TagID = epc, PeakRSSI = -50 });
            }
        }
    }

    public class ReaderInventory
    {
        internal bool Running { get; private set; }

        public void Perform()
        {
            Running = true;
        }

        public void Stop()
        {
            Running = false;
        }
    }

    public class TagData
    {
        public string TagID { get; internal set; }
        public short PeakRSSI { get; internal set; }
        public ACCESS_OPERATION_CODE OpCode { get; internal set; }
        public ACCESS_OPERATION_STATUS OpStatus { get; internal set; }
        public string MemoryBankData { get; internal set; }
    }

    public interface IRfidEventsListener
    {
        void EventReadNotify(RfidReadEvents e);
        void EventStatusNotify(RfidStatusEvents rfidStatusEvents);
    }

    /// <summary>Says tags are waiting; the listener takes them with Actions.GetReadTags.</summary>
    public class RfidReadEvents
    {
    }

    public class RfidStatusEvents
    {
        internal RfidStatusEvents(Events.StatusEventData data)
        {
            StatusEventData = data;
        }

        public Events.StatusEventData StatusEventData { get; }
    }

    public class Events
    {
        private readonly List<IRfidEventsListener> _listeners = new List<IRfidEventsListener>();

        internal bool TagReadEnabled { get; private set; }
        internal bool HandheldEnabled { get; private set; }
        internal bool BatteryEnabled { get; private set; }

        public void AddEventsListener(IRfidEventsListener listener)
        {
            lock (_listeners)
            {
                _listeners.Add(listener);
            }
        }

        public void RemoveEventsListener(IRfidEventsListener listener)
        {
            lock (_listeners)
            {
                _listeners.Remove(listener);
            }
        }

        public void SetTagReadEvent(bool enable)
        {
            TagReadEnabled = enable;
        }

        public void SetHandheldEventNotification(bool enable)
        {
            HandheldEnabled = enable;
        }

        public void SetBatteryEvent(bool enable)
        {
            BatteryEnabled = enable;
        }

        internal void Raise(System.Action<IRfidEventsListener> notify)
        {
            IRfidEventsListener[] listeners;
            lock (_listeners)
            {
                listeners = _listeners.ToArray();
            }
            foreach (var listener in listeners)
            {
                notify(listener);
            }
        }

        public class StatusEventData
        {
            public STATUS_EVENT_TYPE StatusEventType { get; internal set; }
            public HandheldTriggerEventData HandheldTriggerEventData { get; internal set; }
            public BatteryData BatteryData { get; internal set; }
        }

        public class HandheldTriggerEventData
        {
            public HANDHELD_TRIGGER_EVENT_TYPE HandheldEvent { get; internal set; }
        }

        public class BatteryData
        {
            public int Level { get; internal set; }
            public bool Charging { get; internal set; }
        }
    }
}
