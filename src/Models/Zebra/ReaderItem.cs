/*
 * Keeps one reader entry for a pick list and raises PropertyChanged on every property set, so
 * bound views redraw when the device text or the selection flag changes. Index is a plain field
 * and never notifies.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MelvaRix.Models.Zebra
{
    public class ReaderItem : INotifyPropertyChanged
    {
        private string _deviceNumber;
        private string _deviceModel;
        private string _deviceSerialNumber;
        private bool _isSelected;

        #region Properties

        /// <summary>
        /// A field, not a property, so changing it raises no PropertyChanged and bindings cannot
        /// track it.
        /// </summary>
        internal int Index;

        public ReaderItem() { }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Virtual, so a subclass can add work per change. The setters below pass nameof
        /// explicitly, so CallerMemberName only matters for callers that omit the name.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); 
        }


        public string DeviceNumber
        {
            get { return _deviceNumber; }
            set { _deviceNumber = value; OnPropertyChanged(nameof(DeviceNumber)); }
        }

        public string DeviceModel
        {
            get { return _deviceModel; }
            set { _deviceModel = value; OnPropertyChanged(nameof(DeviceModel)); }
        }

        public string DeviceSerialNumber
        {
            get { return _deviceSerialNumber; }
            set { _deviceSerialNumber = value; OnPropertyChanged(nameof(DeviceSerialNumber)); }
        }

        /// <summary>
        /// Each set raises PropertyChanged even when the value is the same, so toggling a selection
        /// always notifies.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }

        #endregion
    }
}
