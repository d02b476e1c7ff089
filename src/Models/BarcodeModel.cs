/*
 * A scan record holding a barcode, its format, its creation time and a seen counter. Only
 * SeenCount raises PropertyChanged, so bound views refresh when the count is set but not when the
 * other properties change.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MelvaRix.Models
{
    public class BarcodeModel : INotifyPropertyChanged
    {

        private int _seenCount;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Barcode { get; set; }
        public string Format { get; set; }
        public DateTime Created { get; set; }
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
