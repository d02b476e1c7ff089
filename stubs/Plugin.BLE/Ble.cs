// Stand-in for Plugin.BLE: a Bluetooth LE adapter whose scans find the one stand-in CSL reader.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new BluetoothLE();
    }

    internal class BluetoothLE : IBluetoothLE
    {
        /// <summary>
        /// This stub never raises StateChanged, whereas Plugin.BLE raises it when the phone's
        /// Bluetooth state changes.
        /// </summary>
        public event EventHandler<BluetoothStateChangedArgs> StateChanged;

        public IAdapter Adapter { get; } = new Adapter();
    }

    internal class Adapter : IAdapter
    {
        // Plugin.BLE's default scan time-out.
        private const int ScanTimeout = 10000;

        // Android gives a BLE device's Id from its MAC address; the CS108 names itself after the MAC's last digits.
        private readonly Device _reader = new Device(new Guid("00000000-0000-0000-0000-6c79b8123456"), "CS108Reader123456", -60);
        private CancellationTokenSource _scan;

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceConnected;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        public event EventHandler ScanTimeoutElapsed;

        public async Task StartScanningForDevicesAsync()
        {
            var scan = new CancellationTokenSource();
            _scan = scan;
            await Task.Yield();
            DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = _reader });
            try
            {
                await Task.Delay(ScanTimeout, scan.Token);
            }
            catch (TaskCanceledException)
            {
                return;
            }
            ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty);
        }

        public Task StopScanningForDevicesAsync()
        {
            _scan?.Cancel();
            return Task.CompletedTask;
        }

        /// <summary>
        /// This stub always connects at once with no Bluetooth link, whereas Plugin.BLE can fail to
        /// connect; a device of any other class fails the cast.
        /// </summary>
        public Task ConnectToDeviceAsync(IDevice device)
        {
            ((Device)device).State = DeviceState.Connected;
            DeviceConnected?.Invoke(this, new DeviceEventArgs { Device = device });
            return Task.CompletedTask;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            ((Device)device).State = DeviceState.Disconnected;
            DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = device });
            return Task.CompletedTask;
        }

        public IReadOnlyList<IDevice> GetSystemConnectedOrPairedDevices(Guid[] services = null)
        {
            // The services filter is ignored, and paired devices are never listed, only the reader
            // while it is connected.
            return _reader.State == DeviceState.Connected ? new IDevice[] { _reader } : new IDevice[0];
        }
    }

    internal class Device : IDevice
    {
        public Device(Guid id, string name, int rssi)
        {
            Id = id;
            Name = name;
            Rssi = rssi;
        }

        public Guid Id { get; }
        public string Name { get; }
        public int Rssi { get; }
        public DeviceState State { get; set; }
    }
}

namespace Plugin.BLE.Abstractions
{
    public enum DeviceState
    {
        Disconnected,
        Connected
    }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    public interface IBluetoothLE
    {
        event EventHandler<BluetoothStateChangedArgs> StateChanged;
        IAdapter Adapter { get; }
    }

    public interface IAdapter
    {
        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        event EventHandler<DeviceEventArgs> DeviceConnected;
        event EventHandler<DeviceEventArgs> DeviceDisconnected;
        event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        event EventHandler ScanTimeoutElapsed;
        Task StartScanningForDevicesAsync();
        Task StopScanningForDevicesAsync();
        Task ConnectToDeviceAsync(IDevice device);
        Task DisconnectDeviceAsync(IDevice device);
        IReadOnlyList<IDevice> GetSystemConnectedOrPairedDevices(Guid[] services = null);
    }

    public interface IDevice
    {
        Guid Id { get; }
        string Name { get; }
        int Rssi { get; }
        DeviceState State { get; }
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device { get; set; }
    }

    public class DeviceErrorEventArgs : DeviceEventArgs
    {
    }

    public class BluetoothStateChangedArgs : System.EventArgs
    {
    }
}
