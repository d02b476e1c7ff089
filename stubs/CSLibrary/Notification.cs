// Stand-in for CSLibrary's notifications and barcode messages (CSL CS108 reader library).
using System;

namespace CSLibrary.Notification
{
    // The CS108's one trigger; RegisterWithReaderVM names it F9.
    public enum Key
    {
        BUTTON,
        F9 = BUTTON
    }

    public class HotKeyEventArgs : EventArgs
    {
        public HotKeyEventArgs(Key keyCode, bool keyDown)
        {
            KeyCode = keyCode;
            KeyDown = keyDown;
        }

        public Key KeyCode { get; }
        public bool KeyDown { get; }
    }

    public class VoltageEventArgs : EventArgs
    {
        public VoltageEventArgs(uint voltage)
        {
            Voltage = voltage;
        }

        // Millivolts; 65535 reports a battery error.
        public uint Voltage { get; }
    }
}

namespace CSLibrary.Barcode.Constants
{
    // A decoded barcode; RegisterWithReaderVM names it Decode.
    public enum MessageType
    {
        DEC_MSG,
        Decode = DEC_MSG
    }
}

namespace CSLibrary.Barcode.Structures
{
    public class DecodeMessage
    {
        public string pchMessage;
    }
}

namespace CSLibrary.Barcode
{
    public class BarcodeEventArgs : EventArgs
    {
        public BarcodeEventArgs(Constants.MessageType messageType, object message)
        {
            MessageType = messageType;
            Message = message;
        }

        public Constants.MessageType MessageType { get; }
        public object Message { get; }
    }
}
