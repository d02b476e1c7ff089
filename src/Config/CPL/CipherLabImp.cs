/*
 * Connects the app to the scanner gun through the RFID and barcode managers, and re-raises the
 * events of three broadcast receivers as this class's own events. GunConnection must run first,
 * because it sets the context, both managers and the receivers that the other methods use. One
 * IntentFilter is shared, and every call adds actions to it, so each later receiver registration
 * also carries the actions added before it. BarcodeMode and RFIDMode register or unregister their
 * receiver and release the matching manager. Flags record what is registered so that unregistering
 * happens only once.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using MelvaRix.Config.CPL;
using MelvaRix.Config.CPL.Events;
using MelvaRix.Config.CPL.Receivers;
using MelvaRix.Interface;
using MelvaRix.Interface.Config;
using MelvaRix.Utilities;
using Com.Cipherlab.Barcode;
using Com.Cipherlab.Barcode.Decoderparams;
using Com.Cipherlab.Rfid;
using Com.Cipherlab.Rfidapi;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using EventHandler = System.EventHandler;

namespace MelvaRix.Config.CPL
{
    public class CipherLabImp : ICipherLab
    {
        public event EventHandler<DataOutputEvents> OnDataOutputEvent;
        public event EventHandler<GunInfo> OnCipherLabGunInfo;
        public event EventHandler<GunEvents> OnCipherLabGunEvents;
        public event EventHandler<CipherLabChargingEvents> OncipherLabChargingStatus;
        public event EventHandler<CipherLabBatteryEvents> OncipherLabBatteryStatus;
        public event EventHandler<CipherLabBatteryCodeEvents> OncipherLabBatteryCode;

        /// <summary>
        /// These flags gate UnregisterReceiver, so turning a mode off twice, or before it was
        /// turned on, does nothing.
        /// </summary>
        bool _is_rfid_receiver_registered;
        bool _is_barcode_receiver_registered;
        Context _context;

        /// <summary>
        /// This is static, so every instance shares the manager that the latest GunConnection call
        /// created, or that a mode took again after RFIDMode(false) released it (null between).
        /// </summary>
        public static RfidManager _rfid_manager { get; private set; }
        static ReaderManager _barcode_manager;
        string TAG = "Info";
        Gun_Receiver _gun_receiver;
        RFID_Receiver _rfid_receiver;
        Barcode_Receiver _barcode_receiver;
        /// <summary>
        /// This single filter gains actions on every call. After GunConnection (5 actions) and
        /// SetBarcode (2 more), the barcode receiver is registered with all 7 actions.
        /// </summary>
        readonly IntentFilter filter = new IntentFilter();

        public CipherLabImp()
        {

        }

        /// <summary>
        /// This is async void, so callers cannot await it, and its errors are only logged. It waits
        /// 1.5 s, then on a thread-pool thread it turns on the device trigger and trigger switch
        /// mode and reads the battery once.
        /// </summary>
        public async void Condition()
        {
            try
            {
                await Task.Delay(1500);
                await Task.Run(() =>
                {
                    _rfid_manager.EnableDeviceTrigger(true);
                    _rfid_manager.SetTriggerSwitchMode(true);

                    Battery();
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }


        /// <summary>
        /// GetBatteryLifePercent fills voltageInfo. The event reports that object's Percentage.
        /// When called from Condition, handlers run on a thread-pool thread.
        /// </summary>
        public void Battery()
        {
            try
            {
                Com.Cipherlab.Rfid.DeviceVoltageInfo voltageInfo = new Com.Cipherlab.Rfid.DeviceVoltageInfo();
                _rfid_manager.GetBatteryLifePercent(voltageInfo);
                OncipherLabBatteryStatus?.Invoke(this, new CipherLabBatteryEvents(voltageInfo.Percentage));
                Console.WriteLine("Battery Percentage in CipherLabImp: " + voltageInfo.Percentage);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }



        /// <summary>
        /// This must be called before the mode methods, which use _context, the managers and the
        /// receivers set here. Without it they hit null references, and the exception is only
        /// logged.
        /// </summary>
        public void GunConnection()
        {
            try
            {
                _context = Android.App.Application.Context;
                _rfid_manager = RfidManager.InitInstance(_context);
                _barcode_manager = ReaderManager.InitInstance(_context);

                _gun_receiver = new Gun_Receiver();
                // Gun events are forwarded with the receiver as sender, while scan data events
                // below use this class as sender.
                _gun_receiver.cipherLabGunInfo += (c, deviceinfo) =>
                {
                    OnCipherLabGunInfo?.Invoke(c, deviceinfo);
                };

                _gun_receiver.GunEvents += (c, deviceStatus) =>
                {
                    OnCipherLabGunEvents?.Invoke(c, deviceStatus);
                };

                _gun_receiver.cipherLabChargingStatus += (c, chargeStatus) =>
                {
                    OncipherLabChargingStatus?.Invoke(c, chargeStatus);
                };

                _gun_receiver.cipherLabBatteryStatus += (c, batteryStatus) =>
                {
                    OncipherLabBatteryStatus?.Invoke(c, batteryStatus);
                };

                _gun_receiver.cipherLabBatteryCode += (c, batteryCode) =>
                {
                    OncipherLabBatteryCode?.Invoke(c, batteryCode);
                };

                _barcode_receiver = new Barcode_Receiver();
                _barcode_receiver.BarcodeData += (c, scannedData) =>
                {
                    OnDataOutputEvent?.Invoke(this, scannedData); 
                };

                _rfid_receiver = new RFID_Receiver();
                _rfid_receiver.RFID_Data += (c, scannedData) =>
                {
                    OnDataOutputEvent?.Invoke(this, scannedData);
                };

                if (_gun_receiver != null && _context != null)
                {
                    filter.AddAction("com.cipherlab.rfidservice.SERVICE_CONNECTED");
                    filter.AddAction("com.cipherlab.rfidservice.GUN_Attached");
                    filter.AddAction("com.cipherlab.rfidservice.GUN_Unattached");
                    filter.AddAction("com.cipherlab.rfidservice.GUN_Power");
                    filter.AddAction("com.cipherlab.rfidservice.SERVICE_EVENT");
                    _context.RegisterReceiver(_gun_receiver, filter);

                    // The receiver stays registered whether or not the gun is connected. The
                    // trigger setup and battery read happen only when it is connected.
                    if (_rfid_manager.ConnectionStatus)
                    {
                        Condition();
                    }
                    else
                    {
                        Toaster.ShowToast("Device not connected");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Turning the mode off releases the barcode manager only if this class registered the
        /// receiver. If enabling throws, SetBarcode is called a second time.
        /// </summary>
        public void BarcodeMode(bool isEnable)
        {
            try
            {
                if (isEnable)
                {
                    SetBarcode();
                }
                else
                {
                    if (_is_barcode_receiver_registered)
                    {
                        _context.UnregisterReceiver(_barcode_receiver);
                        _is_barcode_receiver_registered = false;
                        _barcode_manager.Release();
                        _barcode_manager = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{GetType().Name}: {ex.Message}");
                if (isEnable)
                {
                    SetBarcode();
                }
            }
        }

        /// <summary>
        /// This is async void, so BarcodeMode returns at the first await, before the output
        /// settings and barcode switch mode take effect about 1.5 s later. The receiver is
        /// registered before the delay. Keyboard emulation is off and previous data is cleared, so
        /// scans reach the app only through the PASS_DATA_2_APP broadcast.
        /// </summary>
        private async void SetBarcode()
        {
            try
            {
                filter.AddAction("com.cipherlab.barcodebaseapi.SERVICE_CONNECTED");
                filter.AddAction("com.cipherlab.barcodebaseapi.PASS_DATA_2_APP");
                _context.RegisterReceiver(_barcode_receiver, filter);
                _is_barcode_receiver_registered = true;
                // A manager released by turning its mode off is taken again.
                _barcode_manager ??= ReaderManager.InitInstance(_context);
                _rfid_manager ??= RfidManager.InitInstance(_context);

                await Task.Delay(1500);

                await Task.Run(() =>
                {
                    ReaderOutputConfiguration r_conf = new ReaderOutputConfiguration
                    {
                        EnableKeyboardEmulation = Decoder.KeyboardEmulationType.None,
                        ClearPreviousData = Decoder.Enable_State.True,
                    };

                    _barcode_manager.Set_ReaderOutputConfiguration(r_conf);
                    _rfid_manager.SetSwitchMode(SwitchMode.BarcodeReader);
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{GetType().Name} : {ex.Message} cipherlab service might not available on this device.");
            }
        }

        /// <summary>
        /// Turning the mode off unregisters the RFID receiver and releases the RFID manager, but
        /// only if SetRFID registered it.
        /// </summary>
        public void RFIDMode(bool isEnable)
        {
            try
            {
                if (isEnable)
                {
                    SetRFID();
                }
                else
                {
                    if (_is_rfid_receiver_registered)
                    {
                        _context.UnregisterReceiver(_rfid_receiver);
                        _is_rfid_receiver_registered = false;
                        _rfid_manager.Release();
                        _rfid_manager = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{GetType().Name}: {ex.Message}");
            }
        }

        /// <summary>
        /// The gun is switched to UHF RFID before the receiver is registered. Power, filter and
        /// work mode are set only when the manager reports a connection. If _rfid_receiver or the
        /// context is null, nothing happens.
        /// </summary>
        private void SetRFID()
        {
            _context = Android.App.Application.Context;

            if (_rfid_receiver != null && _context != null)
            {
                try
                {
                    // A manager released by turning RFID mode off is taken again.
                    _rfid_manager ??= RfidManager.InitInstance(_context);
                    // Set the switch mode to UHFRFIDReader
                    _rfid_manager.SetSwitchMode(SwitchMode.UHFRFIDReader);

                    // Register intents for RFID events
                    filter.AddAction("com.cipherlab.rfidservice.SERVICE_CONNECTED");
                    filter.AddAction("com.cipherlab.rfidservice.SERVICE_TAG_DATA");
                    _context.RegisterReceiver(_rfid_receiver, filter);

                    _is_rfid_receiver_registered = true;
                    if (_rfid_manager.ConnectionStatus)
                    {
                        // Device is connected
                        DeviceInfo deviceInfo = _rfid_manager.DeviceInfo;
                        Android.Util.Log.Debug(TAG, "deviceInfo.SerialNumber = " + deviceInfo.SerialNumber);
                        Android.Util.Log.Debug(TAG, "deviceInfo.Region = " + deviceInfo.Region);
                        Android.Util.Log.Debug(TAG, "deviceInfo.KernelVersion = " + deviceInfo.KernelVersion);
                        Android.Util.Log.Debug(TAG, "deviceInfo.UserVersion = " + deviceInfo.UserVersion);
                        Android.Util.Log.Debug(TAG, "deviceInfo.RFIDModuleVersion = " + deviceInfo.RFIDModuleVersion);

                        // The antenna power comes from the current device settings and is passed
                        // to SetTxPower unchanged.
                        _rfid_manager.SetTxPower(CurrentDevice.CurrentDeviceSet.AntennaPower);
                        // An empty pattern with stat 0 gives a pattern length of 0 and Enable 0,
                        // which sends a filter with no pattern and enable off.
                        EnableEPCFilter("", 0);
                        _rfid_manager.SetWorkMode(WorkMode.ComprehensiveMode);
                        WorkMode mode = _rfid_manager.WorkMode;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Each EPC character counts as 4 bits, so "3000" gives a 16-bit pattern. The length is
        /// cast to sbyte unchecked: 32 characters make 128, which wraps to -128. A null epc throws
        /// on Length, and the exception is caught and logged without setting a filter.
        /// </summary>
        public void EnableEPCFilter(string epc, int stat)
        {
            try
            {
                int patternLength = 0;
                if (epc.Length > 0)
                {
                    patternLength = epc.Length * 4;
                }
                RfidEpcFilter epcFilter = new RfidEpcFilter
                {
                    Enable = (SByte)stat,
                    PatternLengthLSB = (sbyte)patternLength,
                    EPCPattern1 = epc
                };
                _rfid_manager.SetIncludedEPCFilter(epcFilter);
                Console.WriteLine("Filtering: " + epcFilter.EPCPattern1);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
