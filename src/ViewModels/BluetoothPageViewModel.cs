/*
 * Keeps a bindable list of Bluetooth LE devices. Construction starts a scan, adds the devices the
 * system reports as paired or connected, and then appends each newly discovered device that is not
 * already listed. A private flag records whether a scan is running, so scans do not overlap and a
 * stop is only sent during a scan. ConnectDevice runs a rescan, then connects to the first listed
 * device and disconnects from it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using System.Runtime.CompilerServices;

namespace MelvaRix.ViewModels
{
    public class BluetoothPageViewModel : INotifyPropertyChanged
    {
        public ObservableCollection<IDevice> _devices;
        private IAdapter _adapter;
        private bool _isScanning;


        public BluetoothPageViewModel()
        {
            _devices = new ObservableCollection<IDevice>();
            _adapter = Plugin.BLE.CrossBluetoothLE.Current.Adapter;
            // This call is not awaited. It runs up to its first await, clearing Devices before
            // GetPairedDevices fills it, so the paired entries are not wiped.
            ScanForDevices();
            GetPairedDevices();


            _adapter.DeviceDiscovered += (s, a) =>
            {
                // The Contains check keeps a device that is reported again, or was already added
                // as paired, from appearing twice.
                if (!Devices.Contains(a.Device))
                {
                    Devices.Add(a.Device);
                }
            };
        }

        public ObservableCollection<IDevice> Devices
        {
            get => _devices;
            set
            {
                _devices = value;
                OnPropertyChanged("Devices");
            }
        }

        public async Task ScanForDevices()
        {
            // A call made while a scan is running returns at once without clearing the list.
            if (!_isScanning)
            {
                _isScanning = true;
                Devices.Clear();
                await _adapter.StartScanningForDevicesAsync();
                // The flag is reset only after the adapter's scan task completes, or after
                // StopScan.
                _isScanning = false;
            }
        }

        public async Task StopScan()
        {
            if (_isScanning)
            {
                await _adapter.StopScanningForDevicesAsync();
                _isScanning = false;
            }
        }

        public async Task ConnectToDevice(IDevice device)
        {
            if (device != null)
            {
                // Any running scan is stopped before connecting. Connection errors are only
                // logged, so callers cannot tell whether the connect failed.
                await StopScan();

                try
                {
                    await _adapter.ConnectToDeviceAsync(device);
                    Console.WriteLine("Connected to device: " + device.Name);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error connecting to device: " + e.Message);
                }
            }
        }

        public async Task DisconnectDevice(IDevice device)
        {
            if (device != null && device.State == Plugin.BLE.Abstractions.DeviceState.Connected)
            {
                await _adapter.DisconnectDeviceAsync(device);
                Console.WriteLine("Disconnected from device: " + device.Name);
            }
        }

        public async void ConnectDevice()
        {
            Console.WriteLine("Scanning for Bluetooth devices...");
            await ScanForDevices();
            Console.WriteLine("Available devices:");

            foreach (var device in Devices)
            {
                Console.WriteLine($"{device.Name} ({device.Id})");
            }

            // This picks whichever device was added first after the rescan cleared the list, or
            // does nothing if the list is empty.
            var selectedDevice = Devices.FirstOrDefault();
            if (selectedDevice != null)
            {
                await ConnectToDevice(selectedDevice);
                await DisconnectDevice(selectedDevice);
            }
        }

        public void GetPairedDevices()
        {
            var devices = _adapter.GetSystemConnectedOrPairedDevices();

            Console.WriteLine("Paired devices:");

            foreach (var device in devices)
            {
                Devices.Add(device);
                Console.WriteLine($"{device.Name} ({device.Id})");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member's name when no name is passed. The Devices
        /// setter passes its name explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
