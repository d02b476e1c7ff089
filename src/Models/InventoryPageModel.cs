/*
 * A row for one RFID tag read, with its EPC, two memory-bank strings, a read count and a signal
 * strength. Count and RSSI raise PropertyChanged when set, but EPC and the bank data do not.
 */
using CSLibrary;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MelvaRix.Models
{
    public class InventoryPageModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private float _RSSI;
        private int _count;


        public String EPC { get; set; }
        public String Bank1Data { get; set; }
        public String Bank2Data { get; set; }
      
        public int Count {

            get { return _count; }
            set
            {
                _count = value;
                OnPropertyChanged();
            }
        }
        public float RSSI
        {
            get
            {
               // The raw value is stored, and the global CSLibrary config flag is checked on every
               // read. With RFID_DBm on, a stored 180 reads as 73 (180 - 106.98 = 73.02, rounded);
               // with it off, the same value reads as 180. Math.Round on a double rounds .5 to the
               // even neighbour.
               if (Config.CSLConfig._config.RFID_DBm)
                {
                    return (float)Math.Round(_RSSI - 106.98);
                }
                return (float)Math.Round( _RSSI);
            }
            set
            {
                _RSSI = value;
                OnPropertyChanged();
            }
        }
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
