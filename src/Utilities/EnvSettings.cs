/*
 * Stores a single device-type number in Xamarin.Essentials Preferences. It has no shared instance,
 * so each consumer creates its own, but all of them read the same key.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;

namespace MelvaRix.Utilities
{
    public class EnvSettings : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public int DeviceType
        {
            // Returns 0 when nothing is stored.
            get => Preferences.Get("DeviceType", 0);
            set
            {
                Preferences.Set("DeviceType", value);
                OnPropertyChanged();
            }
        }
    }
}
