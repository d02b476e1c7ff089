/*
 * A record for one RFID read that holds the tag data, its length, its signal strength and a seen
 * counter. Data, Length and RSSI are plain stored values with no change notice. Only SeenCount
 * raises PropertyChanged, with its own name, so bindings to the other three do not refresh when
 * those values are set.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MelvaRix.Models
{
    public class RFIDModel : INotifyPropertyChanged
    {

        private int _seenCount;

        private string data;
        private double rssi;
        private int length;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Data
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
            }
        }

        public int Length
        {
            get
            {
                return length;
            }
            set
            {
                length = value;
            }
        }

        public double RSSI
        {
            get
            {
                return rssi;
            }
            set
            {
                rssi = value;
            }
        }
        public int SeenCount
        {
            get { return _seenCount; }
            set {
                _seenCount = value;
                OnPropertyChanged();
            }
        }
    }
}
