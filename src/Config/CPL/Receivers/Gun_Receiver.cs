/*
 * Android broadcast receiver that turns reader service intents into .NET events: attach and
 * detach, charging state, battery percentage, battery-related service messages and device details.
 * OnReceive tests each known action in turn and raises the matching event. A power intent also
 * sets a counter that triggers a battery percentage query before the method returns. Device
 * details are gathered by DeviceInformations on a background task and published both as an event
 * and through MessagingCenter under ReInitData, using the static reader manager held by
 * CipherLabImp.
 */
using System;
using System.Threading.Tasks;
using MelvaRix.Config.CPL.Events;
using MelvaRix.Models.CipherLab;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.Util;
using Com.Cipherlab.Rfid;

namespace MelvaRix.Config.CPL.Receivers
{
    [BroadcastReceiver]
    public class Gun_Receiver : BroadcastReceiver
    {
        /// <summary>
        /// 0 Power Saving Mode
        /// 1 Low Battery
        /// 2 Scanner Failure
        /// 3 Battery Lose
        /// 4 Over Temperature
        /// 5 Battery Re-Plug
        /// </summary>
        enum BatteryMessage
        {
            PowerSavingMode,
            LowBattery,
            ScannerFailure,
            BatteryLose,
            OverTemperature,
            Battery_Re_Plug
        }
        /// <summary>
        /// Nonzero only between a power intent and the battery query later in the same OnReceive
        /// call, which resets it to 0.
        /// </summary>
        int executed_count = 0;
        public event EventHandler<GunInfo> cipherLabGunInfo;
        public event EventHandler<GunEvents> GunEvents;
        public event EventHandler<CipherLabChargingEvents> cipherLabChargingStatus;
        public event EventHandler<CipherLabBatteryEvents> cipherLabBatteryStatus;
        public event EventHandler<CipherLabBatteryCodeEvents> cipherLabBatteryCode;
        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                // Each action has its own if, and an intent carries one action, so at most one of
                // these blocks runs per call.
                if (intent.Action == "com.cipherlab.rfidservice.GUN_Attached")
                {
                    // DeviceInformations is async void, so GunEvents is raised without waiting,
                    // and the device details event may arrive after it.
                    DeviceInformations();
                    GunEvents?.Invoke(this, new GunEvents(true));
                    Utilities.Toaster.ShowToast("UHF Connected");
                }

                if (intent.Action == "com.cipherlab.rfidservice.GUN_Unattached")
                {
                    DeviceInformations();
                    GunEvents?.Invoke(this, new GunEvents(false));
                    Utilities.Toaster.ShowToast("UHF Disconnected!");
                }

                //Check charging status
                if (intent.Action == "com.cipherlab.rfidservice.GUN_Power")
                {
                    // Charging is reported false only when both extras are false, and a missing
                    // extra counts as false; either one being true reports charging.
                    bool ac_power = intent.GetBooleanExtra("GUN_ACPower", false);
                    bool gun_connected = intent.GetBooleanExtra("GUN_Connected", false);
                    if (!ac_power && !gun_connected)
                    {
                        cipherLabChargingStatus?.Invoke(this, new CipherLabChargingEvents(false));
                    }
                    else
                    {
                        cipherLabChargingStatus?.Invoke(this, new CipherLabChargingEvents(true));
                    }
                    executed_count++;
                }

                if (intent.Action == "com.cipherlab.rfidservice.SERVICE_EVENT")
                {
                    // A missing mask gives -1 and falls to default. The cases match exact values
                    // only, so a mask that combines two of these values raises nothing.
                    int event_mask = intent.GetIntExtra("mask", -1);
                    switch (event_mask)
                    {
                        case 1:
                            cipherLabBatteryCode?.Invoke(this, new CipherLabBatteryCodeEvents($"{BatteryMessage.PowerSavingMode.ToString()}"));
                            break;
                        case 16:
                            cipherLabBatteryCode?.Invoke(this, new CipherLabBatteryCodeEvents($"{BatteryMessage.LowBattery.ToString()}"));
                            break;
                        case 64:
                            cipherLabBatteryCode?.Invoke(this, new CipherLabBatteryCodeEvents($"{BatteryMessage.ScannerFailure.ToString()}"));
                            break;
                        case 8192:
                            cipherLabBatteryCode?.Invoke(this, new CipherLabBatteryCodeEvents($"{BatteryMessage.BatteryLose.ToString()}"));
                            break;
                        case 16384:
                            cipherLabBatteryCode?.Invoke(this, new CipherLabBatteryCodeEvents($"{BatteryMessage.OverTemperature.ToString()}"));
                            break;
                        case 32768:
                            cipherLabBatteryCode?.Invoke(this, new CipherLabBatteryCodeEvents($"{BatteryMessage.Battery_Re_Plug.ToString()}"));
                            break;
                        default: break;
                    }
                }

                // GetBatteryLifePercent fills the passed object, and its percentage is then raised
                // as a battery event.
                if (executed_count > 0)
                {
                    DeviceVoltageInfo voltageInfo = new DeviceVoltageInfo();
                    CipherLabImp._rfid_manager.GetBatteryLifePercent(voltageInfo);
                    cipherLabBatteryStatus?.Invoke(this, new CipherLabBatteryEvents(voltageInfo.Percentage));
                    executed_count = 0;
                }

                //service connected
                if (intent.Action == "com.cipherlab.rfidservice.SERVICE_CONNECTED")
                {
                    // Unlike the attach case, the connected event is raised before device details
                    // are requested.
                    GunEvents?.Invoke(this, new GunEvents(true));
                    DeviceInformations();
                }

            }
            catch (Exception e)
            {
                // Any failure is logged with the receiver's type name and swallowed, so a bad
                // broadcast does not crash the app.
                System.Console.WriteLine($"{GetType().Name}: {e.Message}");
            }
        }

        private async void DeviceInformations()
        {
            CipherLabGunInfo gunInfo;
            try
            {
                gunInfo = new CipherLabGunInfo();
                // On the connected path the reader's details are read on a thread-pool task, so
                // cipherLabGunInfo handlers run off the UI thread and must marshal any UI updates
                // themselves.
                if (CipherLabImp._rfid_manager.ConnectionStatus)
                {
                    await Task.Run(() =>
                    {
                        DeviceInfo deviceInfo = CipherLabImp._rfid_manager.DeviceInfo;
                        // Manufacturer and Name come from the Android device through
                        // Xamarin.Essentials, and the other fields come from the reader.
                        // Reassigning the captured local lets the MessagingCenter send below carry
                        // this filled object.
                        gunInfo = new CipherLabGunInfo
                        {
                            Manufacturer = Xamarin.Essentials.DeviceInfo.Manufacturer,
                            Name = Xamarin.Essentials.DeviceInfo.Name,
                            SerialNumber = deviceInfo.SerialNumber,
                            Region = deviceInfo.Region,
                            KernelVersion = deviceInfo.KernelVersion,
                            UserVersion = deviceInfo.UserVersion,
                            RFIDModuleVersion = deviceInfo.RFIDModuleVersion
                        };
                        cipherLabGunInfo?.Invoke(this, new GunInfo(gunInfo));
                });
                }
                else
                {
                    // The disconnected path fills only three fields with N/A and leaves the rest
                    // at their defaults.
                    gunInfo.Manufacturer = "N/A";
                    gunInfo.SerialNumber = "N/A";
                    gunInfo.Name = "N/A";
                    cipherLabGunInfo?.Invoke(this, new GunInfo(gunInfo));
                }
                // Sent on both paths; on the connected path it is sent after the task finishes.
                Xamarin.Forms.MessagingCenter.Send<Gun_Receiver, CipherLabGunInfo>(this, "ReInitData", gunInfo);

            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }
    }
}
