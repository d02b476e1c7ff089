/*
 * Carries one tag read from RFID_Receiver: the EPC string, its length and the raw RSSI, all fixed
 * at construction and read-only afterwards.
 */
using System;

namespace MelvaRix.Config.CPL.Events
{
    public class DataOutputEvents : EventArgs
    {
        private string _data;
        private double _RSSI;
        private int _Length;
        public DataOutputEvents(string dataIn, int length, double rssi)
        {
            _data = dataIn;
            _Length = length;
            _RSSI = rssi;
        }

        public String Data
        {
            get { return _data; }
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
