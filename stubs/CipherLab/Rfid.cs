// Stand-in for the CipherLab RFID SDK (Com.Cipherlab.Rfidapi, Com.Cipherlab.Rfid): one attached UHF gun whose service broadcasts the Host's tags.
using System;
using Android.Content;
using Com.Cipherlab.Rfid;
using Stubs;
using Xamarin.Forms;

namespace Com.Cipherlab.Rfidapi
{
    public class RfidManager
    {
        private const string Service = "com.cipherlab.rfidservice.";
        private const double Rssi = -50d;
        private const int BatteryPercent = 80;
        private static RfidManager _instance;
        private readonly Context _context;
        private RfidEpcFilter _filter;

        private RfidManager(Context context)
        {
            _context = context;
            HostLink.Rfid += OnTags;
        }

        /// <summary>Binds the service; like Android it announces itself on the main thread, after the caller registers its receivers.</summary>
        public static RfidManager InitInstance(Context context)
        {
            _instance ??= new RfidManager(context);
            Device.BeginInvokeOnMainThread(() =>
            {
                context.SendBroadcast(new Intent(Service + "SERVICE_CONNECTED"));
                context.SendBroadcast(new Intent(Service + "GUN_Power").PutExtra("GUN_ACPower", false).PutExtra("GUN_Connected", true));
            });
            return _instance;
        }

        /// <summary>The stand-in gun stays attached once the service is bound.</summary>
        public bool ConnectionStatus => true;

        /// <summary>
        /// These values are fixed here, while the SDK reads them from the attached gun.
        /// </summary>
        public DeviceInfo DeviceInfo { get; } = new DeviceInfo
        {
            SerialNumber = "RF0000001",
            Region = "FCC",
            KernelVersion = "1.0.0",
            UserVersion = "1.0.0",
            RFIDModuleVersion = "1.0.0"
        };

        public WorkMode WorkMode { get; private set; }

        /// <summary>
        /// The stub always reports 80 percent and returns 0, while the SDK reads the gun's battery.
        /// </summary>
        public int GetBatteryLifePercent(DeviceVoltageInfo info)
        {
            info.Percentage = BatteryPercent;
            return 0;
        }

        // Trigger, switch mode and power change nothing that the stand-in delivers.
        public void EnableDeviceTrigger(bool enable)
        {
        }

        public void SetTriggerSwitchMode(bool enable)
        {
        }

        public void SetSwitchMode(SwitchMode mode)
        {
        }

        public void SetTxPower(int power)
        {
        }

        public void SetWorkMode(WorkMode mode)
        {
            WorkMode = mode;
        }

        public void SetIncludedEPCFilter(RfidEpcFilter filter)
        {
            _filter = filter;
        }

        /// <summary>The app releases on every page exit and reuses the manager without InitInstance, so the service stays.</summary>
        public void Release()
        {
        }

        private void OnTags(string[] epcs)
        {
            var filter = _filter;
            foreach (var epc in epcs)
            {
                // The filter is matched as a case-insensitive prefix of the EPC and
                // PatternLengthLSB is ignored, while the gun compares the pattern over the length
                // it is given; each tag that passes is broadcast with the same RSSI.
                if (filter != null && filter.Enable == 1 && !epc.StartsWith(filter.EPCPattern1, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                var intent = new Intent(Service + "SERVICE_TAG_DATA")
                    .PutExtra("EPC", epc)
                    .PutExtra("EPC_length", epc.Length)
                    .PutExtra("PC", (epc.Length / 4 << 11).ToString("X4"))
                    .PutExtra("rssi", Rssi);
                Device.BeginInvokeOnMainThread(() => _context.SendBroadcast(intent));
            }
        }
    }
}

namespace Com.Cipherlab.Rfid
{
    public class DeviceInfo
    {
        public string SerialNumber { get; set; }
        public string Region { get; set; }
        public string KernelVersion { get; set; }
        public string UserVersion { get; set; }
        public string RFIDModuleVersion { get; set; }
    }

    public class DeviceVoltageInfo
    {
        public int Percentage { get; set; }
    }

    public enum SwitchMode
    {
        UHFRFIDReader,
        BarcodeReader
    }

    public enum WorkMode
    {
        ComprehensiveMode
    }

    public class RfidEpcFilter
    {
        public sbyte Enable { get; set; }
        public sbyte PatternLengthLSB { get; set; }
        public string EPCPattern1 { get; set; }
    }
}
