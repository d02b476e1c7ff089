/*
 * Holds reader settings behind a lazily created shared instance whose properties read and write
 * Xamarin.Essentials Preferences on every access, so values survive restarts and no field caches
 * them. Each setter stores first and then raises PropertyChanged with its own property name, so
 * bound views refresh.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;

namespace MelvaRix.Utilities
{
    public class CurrentDevice : INotifyPropertyChanged
    {
        private static CurrentDevice? _currentDevice;
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Built on first access and reused after that; any instance reads the same preference
        /// keys, so values agree across instances.
        /// </summary>
        public static CurrentDevice CurrentDeviceSet =>
                    _currentDevice ?? (_currentDevice = new CurrentDevice());

        public int AntennaPower
        {
            // Returns 0 until a power value has been stored.
            get=>Preferences.Get("AntennaPower", 0);
            set
            {
                Preferences.Set("AntennaPower", value);
                OnPropertyChanged();
            }
        }

        public Boolean IsRFID
        {
            get => Preferences.Get("IsRFID", false);
            set
            {
                Preferences.Set("IsRFID", value);
                OnPropertyChanged();
            }
        }
        public Boolean IsBarcode
        {
            get => Preferences.Get("IsBarcode", false);
            set
            {
                Preferences.Set("IsBarcode", value);
                OnPropertyChanged();
            }
        }
    }
}
