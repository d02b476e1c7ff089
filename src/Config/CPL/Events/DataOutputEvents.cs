using System;

namespace MelvaRix.Config.CPL.Events
{
    public class DataOutputEvents : EventArgs
    {
        private string barcodeData;
        private double _RSSI;
        private int _Length;
        public DataOutputEvents(string dataIn, int length, double rssi)
        {
            barcodeData = dataIn;
            _Length = length;
            _RSSI = rssi;
        }

        public String Data
        {
            get { return barcodeData; }
        }

        public int Length
        {
            get { return _Length; }
        }
        public double RSSI
        {
            get { return _RSSI; }
        }
    }
}
