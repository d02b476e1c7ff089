/*
 * Keeps the inventory list for a handheld reader and feeds it from reader events once SetEvent has
 * attached the RFID or barcode handlers. The trigger key starts and stops random tag inventory,
 * and each tag callback is marshalled to the main thread, where AddOrUpdateTagData either adds a
 * row or updates the existing row for that EPC. A sorted dictionary maps each raw EPC to the
 * position it was added at, so repeat reads skip a scan of the list. Barcode decodes go into the
 * same list through a linear search. Voltage and state events update the battery label and show
 * alerts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using MelvaRix.Config;
using MelvaRix.Interface;
using MelvaRix.Models;
using MelvaRix.Utilities;
using CSLibrary;
using CSLibrary.Barcode;
using CSLibrary.Barcode.Structures;
using CSLibrary.BarcodeReader;
using CSLibrary.Constants;
using CSLibrary.Events;
using CSLibrary.HighLevelInterface;
using CSLibrary.Notification;
using CSLibrary.Structures;
using CSLibrary.Tools;
using Xamarin.Essentials;
using Xamarin.Forms;
using Clipboard = Xamarin.Essentials.Clipboard;

namespace MelvaRix.ViewModels
{
    public class InventoryPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Maps the raw hex EPC string to the list position it was given when added. Add throws on
        /// a duplicate key, and AddOrUpdateTagData relies on that to tell a new tag from a repeat.
        /// Static, as the list it indexes is.
        /// </summary>
        private static SortedDictionary<string, int> TagInfoListSpeedup = new SortedDictionary<string, int>();
        /// <summary>
        /// Static, so every instance of this view model shares the same list until
        /// RefreshCollectionCommand or the setter replaces it.
        /// </summary>
        private static ObservableCollection<InventoryPageModel> _TagInfoList = new ObservableCollection<InventoryPageModel>();
        private bool _isListLoading;
        private bool _isrunning;

        /// <summary>
        /// These counters are raised per tag event or per new tag but are never reset here.
        /// </summary>
        private uint _tagCount4Display = 0;
        private uint _newtagCount4Vibration = 0;
        private uint _newTagPerSecond = 0;
        public InventoryPageViewModel()
        {
            InventorySetting();
        }

        public ObservableCollection<InventoryPageModel> TagInfoList
        {
            get => _TagInfoList;
            set
            {
                _TagInfoList = value;
                OnPropertyChanged("TagInfoList");
            }
        }

        public bool IsRunning
        {
            get => _isrunning;
            set
            {
                _isrunning = value;
                OnPropertyChanged("IsRunning");
            }
        }

        public bool IsListLoading
        {
            get => _isListLoading;

            set
            {
                _isListLoading = value;
                OnPropertyChanged("IsListLoading");
            }
        }

        /// <summary>
        /// A new command object is built on every get. Running it replaces both the list and the
        /// index dictionary together, so stored positions start again from zero with the empty
        /// list.
        /// </summary>
        public ICommand RefreshCollectionCommand
        {
            get
            {
                return new Xamarin.Forms.Command(() =>
                {
                    IsListLoading = true;

                    // Going through the property setter raises TagInfoList so bound views switch
                    // to the new empty collection.
                    TagInfoList = new ObservableCollection<InventoryPageModel>();
                    TagInfoListSpeedup = new SortedDictionary<string, int>();

                    IsListLoading = false;

                });
            }
        }

        /// <summary>
        /// async void, so callers cannot await it. Handlers are reattached only while the reader is
        /// not disconnected.
        /// </summary>
        public async void SetEvent(String signal)
        {
            if (CSLConfig._reader.Status != READERSTATE.DISCONNECT) {
                // Existing handlers are cleared first so a second call does not subscribe them
                // twice. The one-second delay then runs before new ones are attached.
                CSLClearEvents();
                Console.WriteLine("Please wait...");
                await Task.Delay(1000);
                // Only "RFID" or "Bcode" attach a reader-specific handler. Any other string still
                // attaches the device events.
                if (signal == "RFID")
                {
                    CSLRFID_IN();
                }
                else if (signal == "Bcode")
                {
                    CSLBarcode_IN();
                }
                DeviceEvents();
            } else {
                Console.WriteLine("Please connect");
            }
        }


        /// <summary>
        /// Applies configured output power. On a single-port reader, a power count of zero turns
        /// sequencing off and sets a fixed level on antenna 0. Otherwise the configured sequence of
        /// levels and dwell times is used. Errors are only logged.
        /// </summary>
        void SetConfigPower()
        {
            try
            {
                if (CSLConfig._reader.rfid.GetAntennaPort() == 1)
                {
                    if (CSLConfig._config.RFID_PowerSequencing_NumberofPower == 0)
                    {
                        CSLConfig._reader.rfid.SetPowerSequencing(0, null, null);

                        CSLConfig._reader.rfid.SetPowerLevel(CSLConfig._config.RFID_Antenna_Power[0], 0);
                    }
                    else
                    {
                        CSLConfig._reader.rfid.SetPowerSequencing(CSLConfig._config.RFID_PowerSequencing_NumberofPower, CSLConfig._config.RFID_PowerSequencing_Level, CSLConfig._config.RFID_PowerSequencing_DWell);
                    }
                }
                else
                {
                    uint antennaCount = CSLConfig._reader.rfid.GetAntennaPort();
                    // Sets power for each antenna index from 0 to count-1, so RFID_Antenna_Power
                    // needs at least as many entries as the reader reports ports.
                    for (uint antenna = 0; antenna < antennaCount; antenna++)
                    {
                        CSLConfig._reader.rfid.SetPowerLevel(CSLConfig._config.RFID_Antenna_Power[antenna], antenna);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public override void VoltageEvent(object sender, VoltageEventArgs e)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {

                // A reading of 65535 is shown as a battery error and skips the level logic.
                if (e.Voltage == 65535)
                {
                    _labelVoltage = "CS108 Bat. ERROR";
                }
                else
                {
                    // When the cancel flag is set, one reading is dropped and the flag is cleared,
                    // so the next reading is shown again.
                    if (_cancelVoltageValue)
                    {
                        _cancelVoltageValue = false;
                        return;
                    }

                    // The reported value is divided by 1000 for the label. For example, 3850
                    // becomes 3.850.
                    double v = e.Voltage / 1000.0;
                    ClassBattery.BATTERYLEVELSTATUS nBatteryStatus = ClassBattery.BatteryLow(v);

                    // The low flag gives hysteresis. It is set on the first non-normal reading and
                    // cleared only on a NORMAL one, so the alert is not repeated while the charge
                    // stays low. Only the LOW status shows the alert.
                    if (CSLConfig._batteryLow)
                    {
                        if (nBatteryStatus == ClassBattery.BATTERYLEVELSTATUS.NORMAL)
                        {
                            CSLConfig._batteryLow = false;
                        }
                    }
                    else
                    {
                        if (nBatteryStatus != ClassBattery.BATTERYLEVELSTATUS.NORMAL)
                        {
                            CSLConfig._batteryLow = true;

                            if (nBatteryStatus == ClassBattery.BATTERYLEVELSTATUS.LOW)
                            {
                                Xamarin.Forms.Application.Current.MainPage.DisplayAlert("20% Battery Life Left", "Please Recharge CS108 or Replace Freshly Charged CS108B", "Ok");
                            }
                        }
                    }

                    int nBatteryFormat = CSLConfig._config.BatteryLevelIndicatorFormat;

                    // Format 0 shows volts only. Any other value shows volts plus the percentage
                    // from Voltage2Percent.
                    if (nBatteryFormat == 0)
                    {
                        _labelVoltage = "CS108 Bat. " + v.ToString("0.000") + "v";
                    }
                    else
                    {
                        int p = ClassBattery.Voltage2Percent(v);

                        _labelVoltage = v.ToString("0.000") + "v " + p.ToString("0") + "%";
                    }
                }
                OnPropertyChanged("labelVoltage");
                System.Console.WriteLine(labelVoltage);

            });
        }


        public override void TagInventoryEvent(object sender, OnAsyncCallbackEventArgs e)
        {
            Console.WriteLine("Subscribe! Detector");
            // Only random-inventory tag callbacks are handled. Tags that arrive after
            // StopInventory but before the reader reports IDLE are dropped.
            if (e.type != CallbackType.TAG_RANDOM)
                return;

            if (_waitingRFIDIdle)
                return;

            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => 
            {
                ++_tagCount4Display;
                ++_tagCount4BeepSound;
                // A sound plays on the first event of each window of 40 events. At the 40th event
                // the counter resets, so the next event makes it 1 again: sounds on events 1, 41,
                // 81 and so on. Sound 3 plays if new tags were added since the last sound,
                // otherwise sound 2.
                if (_tagCount4BeepSound == 1)
                {
                    if (CSLConfig._config.RFID_InventoryAlertSound)
                    {
                        if (_newtagCount4BeepSound > 0)
                        {
                            DependencyService.Get<ISystemSound>().SystemSound(3);
                        }
                        else
                        {
                            DependencyService.Get<ISystemSound>().SystemSound(2);
                        }
                        _newtagCount4BeepSound = 0;
                    }
                }
                else if (_tagCount4BeepSound >= 40)
                {
                    _tagCount4BeepSound = 0;
                }

                AddOrUpdateTagData(e.info);
            });
        }



        public override void StateChangedEvent(object sender, OnStateChangedEventArgs e)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                switch (e.state)
                {
                    case RFState.IDLE:
                        // Clearing this flag lets TagInventoryEvent accept tags again after the
                        // stop requested by StopInventory has completed.
                        _waitingRFIDIdle = false;
                        uint macErrorCode = CSLConfig._reader.rfid.LastMacErrorCode;
                        if (macErrorCode > 0)
                        {
                            // Code 0x309 gets the near-metal warning. Any other nonzero code is
                            // shown as four hex digits.
                            if (macErrorCode == 0x309)
                            {
                                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Warning!", "Too near to metal, please move CS108 away from metal and start inventory again.", "Ok");
                            }
                            else
                            {
                                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "Mac error : 0x" + CSLConfig._reader.rfid.LastMacErrorCode.ToString("X4"), "Ok");
                            }
                        }
                        break;
                }
            });
        }

        public override void HotKeys_OnKeyEvent(object sender, HotKeyEventArgs e)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                Page pg = new Page();
                Console.WriteLine("Event Received!");
                pg.Title = "RFID Inventory";
                // The title is assigned just before the switch, so the RFID Inventory branch is
                // the one taken.
                switch (pg.Title)
                {
                    case "RFID Inventory":
                        if (e.KeyCode == Key.BUTTON)
                        {
                            // Trigger
                            if (e.KeyDown)
                            {
                                // _KeyDown makes repeated key-down reports start only one
                                // inventory, and key-up stop only once. IsRunning mirrors the key
                                // for the view.
                                if (!_KeyDown)
                                    StartInventory();
                                _KeyDown = true;
                                IsRunning = true;
                            }
                            else
                            {
                                if (_KeyDown)
                                    StopInventory();
                                _KeyDown = false;
                                IsRunning = false;
                            }
                        }
                        break;
                    case "Barcode Scan":
                        break;
                }
            });
        }

        private void StartInventory()
        {
            // The scanning flag makes repeated calls harmless. Vibration is requested only when
            // both vibration settings are on.
            if (_InventoryScanning)
                return;
            _InventoryScanning = true;
            if (CSLConfig._config.RFID_Vibration && CSLConfig._config.RFID_VibrationTag)
                CSLConfig._reader.barcode.VibratorOn(VIBRATORMODE.INVENTORYON, CSLConfig._config.RFID_VibrationTime);
            CSLConfig._reader.rfid.StartOperation(CSLibrary.Constants.Operation.TAG_RANDOM);
        }

        private void StopInventory()
        {
            if (!_InventoryScanning)
                return;
            CSLConfig._reader.rfid.StopOperation();
            // Set before the reader reaches IDLE so late callbacks are ignored. StateChangedEvent
            // clears it on IDLE.
            _waitingRFIDIdle = true;
            _InventoryScanning = false;
        }



        public override void Linkage_CaptureCompleted(object sender, BarcodeEventArgs e)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                switch (e.MessageType)
                {
                    // Only decoded messages are handled. Each one is added or counted, then sound
                    // 1 plays.
                    case CSLibrary.Barcode.Constants.MessageType.DEC_MSG:
                        AddOrUpdateBarcodeData((DecodeMessage)e.Message);
                        DependencyService.Get<ISystemSound>().SystemSound(1);
                        break;
                }
            });
        }

        private void AddOrUpdateTagData(TagCallbackInfo info)
        {
            // Callers are already on the main thread. This posts the update once more, so it runs
            // after the current main-thread work.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                lock (TagInfoList)
                {
                    string epc = info.epc.ToString();

                    try
                    {
                        // Stores the append order. A key already present makes Add throw, which
                        // sends control to the update branch below.
                        TagInfoListSpeedup.Add(epc, TagInfoList.Count);

                        var item = new InventoryPageModel()
                        {
                            EPC = HexAsciiConverter.HextoAscii(info.epc.ToString()),
                            Bank1Data = HexEncoding.ToString(info.Bank1Data),
                            Bank2Data = HexEncoding.ToString(info.Bank2Data),
                            RSSI = info.rssi,
                            Count = 1
                        };

                        // With RFID_NewTagLocation set, new rows go to the top. Positions then
                        // count from the end of the list, which the update branch reverses.
                        if (CSLConfig._config.RFID_NewTagLocation)
                        {
                            TagInfoList.Insert(0, item);
                        }
                        else
                        {
                            TagInfoList.Add(item);
                        }

                        ++_newtagCount4BeepSound;
                        ++_newtagCount4Vibration;
                        ++_newTagPerSecond;
                        Console.WriteLine("EPC Data: " + item.EPC);

                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine("Tag already in the list Exception: " + e.Message);
                        if (TagInfoListSpeedup.TryGetValue(epc, out int nPos))
                        {
                            if (CSLConfig._config.RFID_NewTagLocation)
                            {
                                // The stored position counts from the start of the list in append
                                // order. With top insertion, the row sits at Count - stored - 1.
                                // For example, after tags A, B and C the list reads C, B, A. A was
                                // stored as 0, so its row is 3 - 0 - 1 = 2.
                                nPos = TagInfoList.Count - nPos;
                                nPos--;
                            }
                            // A repeat read refreshes both data banks and the RSSI with the latest
                            // values and adds one to the count.
                            TagInfoList[nPos].Bank1Data = HexEncoding.ToString(info.Bank1Data);
                            TagInfoList[nPos].Bank2Data = HexEncoding.ToString(info.Bank2Data);
                            TagInfoList[nPos].RSSI = info.rssi;
                            TagInfoList[nPos].Count += 1;
                        }
                    }
                }
            });
        }
        /// <summary>
        /// Barcodes are matched by comparing the decoded text with each row's EPC text, stopping at
        /// the first match. New barcodes go where new tags go (to the top with RFID_NewTagLocation),
        /// which keeps the tag positions in the index dictionary right; barcodes are not entered in it.
        /// </summary>
        private void AddOrUpdateBarcodeData(DecodeMessage decodeInfo)
        {
            if (decodeInfo != null)
            {
                int x = 0;
                bool isEPCExist = false;
                for (; x < TagInfoList.Count; x++)
                {
                    if (TagInfoList[x].EPC == decodeInfo.pchMessage)
                    {
                        TagInfoList[x].Count++;
                        isEPCExist = true;
                        break;
                    }
                }

                if (!isEPCExist)
                {
                    var item = new InventoryPageModel()
                    {
                        EPC = decodeInfo.pchMessage,
                        Count = 1
                    };
                    TagInfoList.Insert(CSLConfig._config.RFID_NewTagLocation ? 0 : TagInfoList.Count, item);
                }
            }
        }
    }
}
