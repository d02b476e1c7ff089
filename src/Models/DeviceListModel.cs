/*
 * Wraps a Plugin.BLE device for display in a list, reading its ID, name, signal strength and
 * connection state from the wrapped IDevice on every access. Update can swap in a newer device
 * object and then raises change notices for IsConnected and Rssi only. Bound rows therefore
 * refresh those two values but not Name or Id.
 */
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace MelvaRix.Models
{
    public class DeviceListModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public IDevice Device { get; private set; }

        public Guid Id
        {
            get { return Device.Id; }
        }

        public bool IsConnected
        {
            // True only in the Connected state; every other state counts as not connected.
            get { return Device.State == Plugin.BLE.Abstractions.DeviceState.Connected; }
        }

        public int Rssi
        {
            get { return Device.Rssi; }
        }

        public string Name
        {
            get { return Device.Name; }
        }

        public DeviceListModel(IDevice device)
        {
            this.Device = device;
        }

        public void Update(IDevice? newDevice = null)
        {
            if (newDevice != null) { this.Device = newDevice; }

            OnPropertyChanged("IsConnected");
            OnPropertyChanged("Rssi");
        }

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
