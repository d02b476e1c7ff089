/*
 * The Zebra RFID sled, one for the app: lists the available readers, connects one, keeps the
 * trigger in RFID mode, runs and stops the inventory, and passes the sled's tag reads, trigger
 * presses and status to whichever view model listens.
 */
using System;
using System.Collections.Generic;
using Com.Zebra.Rfid.Api3;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.Zebra
{
    /// <summary>
    /// One shared instance is the sled's event listener and fans reads, trigger state, status and
    /// connection changes out through plain events. It lives in a static field, so subscribers stay
    /// attached until they remove themselves.
    /// </summary>
    public class ReaderVM : IRfidEventsListener
    {
        private static ReaderVM _readerVM;
        private Readers _readers;
        public RFIDReader rfidReader;

        /// <summary>
        /// Built on first access and reused by every later caller.
        /// </summary>
        public static ReaderVM readerVM => _readerVM ??= new ReaderVM();

        public event Action<bool> ReaderConnectionEvent;
        public event Action<bool> ReaderAppearanceEvent;
        public event Action<TagData[]> TagRead;
        public event Action<bool> TriggerEvent;
        public event Action<Events.StatusEventData> StatusEvent;

        public IList<ReaderDevice> GetAvailableReaders()
        {
            // The reader list object is made once, for Bluetooth transport, and reused by later
            // calls.
            _readers ??= new Readers(Android.App.Application.Context, ENUM_TRANSPORT.Bluetooth);
            return _readers.GetAvailableRFIDReaderList();
        }

        public void Connect(ReaderDevice device)
        {
            // Any reader still connected is released first, so only one reader reports to this
            // listener.
            Disconnect();
            rfidReader = device.RFIDReader;
            rfidReader.Connect();
            // The listener is attached after Connect and before tag-read, trigger and battery
            // notices are switched on.
            rfidReader.Events.AddEventsListener(this);
            rfidReader.Events.SetTagReadEvent(true);
            rfidReader.Events.SetHandheldEventNotification(true);
            rfidReader.Events.SetBatteryEvent(true);
            // Runs after Connect, because SetTriggerMode does nothing unless the reader is
            // connected.
            SetTriggerMode();
            ReaderConnectionEvent?.Invoke(true);
        }

        public void Disconnect()
        {
            // With no reader, or one already disconnected, nothing happens: no events and no
            // ReInitData message.
            if (rfidReader != null && rfidReader.IsConnected)
            {
                rfidReader.Events.RemoveEventsListener(this);
                rfidReader.Disconnect();
                ReaderConnectionEvent?.Invoke(false);
                MessagingCenter.Send<ReaderVM>(this, "ReInitData");
            }
        }

        public void SetTriggerMode()
        {
            if (rfidReader != null && rfidReader.IsConnected)
            {
                rfidReader.Config.SetTriggerMode(ENUM_TRIGGER_MODE.RfidMode);
            }
        }

        public void PerformInventory()
        {
            // With no reader ever connected this does nothing.
            rfidReader?.Actions.Inventory.Perform();
        }

        public void StopInventory()
        {
            rfidReader?.Actions.Inventory.Stop();
        }

        public void EventReadNotify(RfidReadEvents e)
        {
            // Takes up to 100 buffered reads per notice; a null result passes nothing on.
            var tags = rfidReader.Actions.GetReadTags(100);
            if (tags != null)
            {
                TagRead?.Invoke(tags);
            }
        }

        public void EventStatusNotify(RfidStatusEvents rfidStatusEvents)
        {
            var data = rfidStatusEvents.StatusEventData;
            // The trigger becomes a bool: true for pressed, false for any other handheld event.
            // Every status, trigger or not, also goes to StatusEvent.
            if (data.StatusEventType == STATUS_EVENT_TYPE.HandheldTriggerEvent)
            {
                TriggerEvent?.Invoke(data.HandheldTriggerEventData.HandheldEvent == HANDHELD_TRIGGER_EVENT_TYPE.HandheldTriggerPressed);
            }
            StatusEvent?.Invoke(data);
        }
    }
}
