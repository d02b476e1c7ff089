/*
 * The CSL device page: scans Bluetooth for readers, lists them, connects the CSL reader to the one
 * picked, shows its battery and hands its name to the settings page as the reader's serial.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CSLibrary;
using CSLibrary.Notification;
using MelvaRix.Config;
using MelvaRix.Models;
using MelvaRix.Utilities;
using Plugin.BLE.Abstractions.EventArgs;
using Xamarin.Forms;

namespace MelvaRix.ViewModels
{
    public class DeviceListPageViewModel : BaseViewModel
    {
        private DeviceListModel _selectedDevice;
        private string _batteryLevel = "";

        /// <summary>
        /// Filled only through OnDeviceDiscovered, which skips devices whose Id is already listed.
        /// </summary>
        public ObservableCollection<DeviceListModel> DeviceList { get; } = new ObservableCollection<DeviceListModel>();

        /// <summary>
        /// Choosing a device connects to it at once; setting the selection to null only raises the
        /// change notification.
        /// </summary>
        public DeviceListModel SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                _selectedDevice = value;
                OnPropertyChanged();
                if (value != null)
                {
                    ConnectDevice(value);
                }
            }
        }

        public string BatteryLevel
        {
            get => _batteryLevel;
            set { _batteryLevel = value; OnPropertyChanged(); }
        }

        public async void StartScanningForDevices()
        {
            await Adapter.StartScanningForDevicesAsync();
        }

        public async void StopScanningForDevices()
        {
            await Adapter.StopScanningForDevicesAsync();
        }

        /// <summary>
        /// The Id check and the Add both run on the main thread. The bound collection is only
        /// touched there, and two discoveries of one device cannot both pass the check.
        /// </summary>
        public override void OnDeviceDiscovered(object sender, DeviceEventArgs args)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!DeviceList.Any(d => d.Id == args.Device.Id))
                {
                    DeviceList.Add(new DeviceListModel(args.Device));
                }
            });
        }

        /// <summary>
        /// Scanning stops before connecting, and DeviceEvents is called only after ConnectAsync
        /// completes. The item is updated before the name is broadcast.
        /// </summary>
        private async void ConnectDevice(DeviceListModel item)
        {
            await Adapter.StopScanningForDevicesAsync();
            await CSLConfig._reader.ConnectAsync(Adapter, item.Device);
            item.Update();
            DeviceEvents();
            MessagingCenter.Send(this, "ReInitData", item.Name);
            Toaster.ShowToast($"Connected to {item.Name}");
        }

        public override void VoltageEvent(object sender, VoltageEventArgs e)
        {
            // e.Voltage is divided by 1000.0 before the conversion, so 3900 becomes 3.9 for
            // ClassBattery.Voltage2Percent, and the percentage gets a "%" suffix.
            BatteryLevel = ClassBattery.Voltage2Percent(e.Voltage / 1000.0) + "%";
        }
    }
}
