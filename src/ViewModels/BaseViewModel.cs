using CSLibrary;
using CSLibrary.Notification;
using Com.Zebra.Rfid.Api3;
using MelvaRix.Utilities;
using static MelvaRix.Utilities.CurrentDevice;
using CSLibrary.Barcode;
using Plugin.BLE.Abstractions.Contracts;
using HighLevelInterface = CSLibrary.HighLevelInterface;
using Plugin.BLE;
using MelvaRix;
using System;
using Plugin.BLE.Abstractions.EventArgs;
using MelvaRix.ViewModels.Zebra;
using MelvaRix.ViewModels.Settings;
using MelvaRix.Config;
using Xamarin.Forms;
using MelvaRix.Interface.Config;
using MelvaRix.Config.CPL.Events;
using System.Runtime.InteropServices;
using MelvaRix.Config.CPL;

namespace MelvaRix.ViewModels
{
    /// <summary>
    /// This is the base view model class that hold the common 
    /// functionalities shared to other view models 
    /// in the Android and iOS devices
    /// </summary>
    /// <see cref="MelvaRix.Abstract.Ab_Toaster"/>
    public class BaseViewModel : Abstract.Ab_Toaster
    {
        // BLE Variables
        protected readonly IAdapter Adapter;
        protected readonly IBluetoothLE BluetoothLE;
        public bool _InventoryScanning = false;  // Inventory State
        public bool _isswmode = false;
        public bool _cancelVoltageValue, _KeyDown;
        public bool _waitingRFIDIdle = false;
        public uint _tagCount4BeepSound = 0;
        public uint _newtagCount4BeepSound = 0;
        public static IndexVM indexVM = IndexVM.SettingsIndexVM;
        public static ReaderVM rfidModel = ReaderVM.readerVM;
        public static ZebraScannerGeneralVM barcodeModel = ZebraScannerGeneralVM._ZebraScannerGeneralVM;

        //CPL
        ICipherLab _cipherLabConfigs = DependencyService.Get<ICipherLab>();
        public IDWScanner scanner = DependencyService.Get<IDWScanner>();
        // Values
        public bool _isProceedEnable = true;
        public string _labelVoltage = "";
        public string labelVoltage
        {
            get { return _labelVoltage; }
        }
        
        private static bool is_connected = false;
        private static string _device_connected;

        public BaseViewModel()
        {
            Adapter = CrossBluetoothLE.Current.Adapter;
            BluetoothLE = CrossBluetoothLE.Current;
            DeviceConnected = indexVM.SelectedReader;
        }

        public string DeviceConnected
        {
            get { return _device_connected; }
            set { _device_connected = value; OnPropertyChanged("DeviceConnected"); }
        }
        public void OnResume()
        {
            rfidModel?.SetTriggerMode();
        } 
        public bool isConnected
        {
            get { return is_connected; }
            set { is_connected = value; OnPropertyChanged("isConnected"); }
        }

        /// <summary>
        /// This method clear all of the zebra reader events
        /// </summary>
        internal void ZebraClearGunEvents()
        {
            rfidModel.ReaderConnectionEvent -= ReaderConnectionEvent;
            rfidModel.ReaderAppearanceEvent -= ReaderAppearanceEvent;
        }
        internal void ZebraGunEvents()
        {
            ZebraClearGunEvents();
            rfidModel.ReaderConnectionEvent += ReaderConnectionEvent;
            rfidModel.ReaderAppearanceEvent += ReaderAppearanceEvent;
        }




        /// <summary>
        /// This method clear all of the zebra events
        /// </summary>
        internal void ZebraClearEvents()
        {
            try
            {
                rfidModel.TagRead -= TagReadEvent;
                rfidModel.TriggerEvent -= HHTriggerEvent;
                rfidModel.StatusEvent -= StatusEvent;

                barcodeModel.BarcodeEvent -= BarcodeEvent;
                barcodeModel.ScannerConnectionEvent -= ScannerConnectionEvent;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        // Device INVENTORY
        public void ZebraRFID_IN()
        {
            OnResume();

            ZebraClearEvents();

            rfidModel.TagRead += TagReadEvent;
            rfidModel.TriggerEvent += HHTriggerEvent;
            rfidModel.StatusEvent += StatusEvent;
        }

        /// <summary>
        /// This method is for listening the current barcode events
        /// </summary>
        public void ZebraBarcode_IN()
        {
            OnResume();

            ZebraClearEvents();

            barcodeModel.BarcodeEvent += BarcodeEvent;
            barcodeModel.ScannerConnectionEvent += ScannerConnectionEvent;
        }

        /// <summary>
        /// This is virtual method for the zebra RFID reader trigger event
        /// </summary>
        /// <param name="pressed"></param>
        public virtual void HHTriggerEvent(bool pressed) { }

        /// <summary>
        /// This is virtual method for the zebra RFID reader tag read event
        /// </summary>
        /// <param name="tags">array of tags</param>
        public virtual void TagReadEvent(TagData[] tags) { }

        /// <summary>
        /// This is virtual method for the zebra RFID reader status event
        /// </summary>
        /// <param name="statusEvent">status event data</param>
        public virtual void StatusEvent(Com.Zebra.Rfid.Api3.Events.StatusEventData statusEvent) { }

        /// <summary>
        /// This is virtual method for the zebra RFID reader appearance event
        /// </summary>
        /// <param name="appeared"></param>
        public virtual void ReaderAppearanceEvent(bool appeared) { }

        /// <summary>
        /// This is virtual method for the zebra RFID reader connection event
        /// </summary>
        /// <param name="connection"></param>
        public virtual void ReaderConnectionEvent(bool connection) { }
        public bool scannerConnected
        {
            get { return barcodeModel.IsConnected; }
            set { OnPropertyChanged("scannerConnected"); }
        }

        public string devicName
        {
            get { return barcodeModel.DeviceName; }
            set { OnPropertyChanged("devicName"); }
        }
        public string sFWVersion
        {
            get { return barcodeModel.getFWVersion; }
            set { OnPropertyChanged("sFWVersion"); }
        }

        /// <summary>
        /// This is virtual method for scanned barcode event
        /// </summary>
        /// <param name="barcode">barcode value</param>
        /// <param name="barcodeType">barcode type</param>
        public virtual void BarcodeEvent(string barcode, string barcodeType) { }


        /// <summary>
        /// This is virtual method for zebra scan event
        /// </summary>
        /// <param name="barcode"></param>
        /// <param name="barcodeType"></param>
        public virtual void ZebraBarcodeEvent(string barcode, string barcodeType) { }

        /// <summary>
        /// This is virtual method for scanner connection event
        /// </summary>
        /// <param name="deviceName">Device Name</param>
        public virtual void ScannerConnectionEvent(string deviceName) { }

        /// <summary>
        /// This is virtual method for current progress update
        /// </summary>
        /// <param name="currentProgress"></param>
        public virtual void CurrentProgressUpdate(int currentProgress) { }

        /// <summary>
        /// This is virtual method for scanner fw version
        /// </summary>
        /// <param name="scannerFWVersion">FW Version</param>
        public virtual void FWVersion(string scannerFWVersion) { }



        #region "CSL"

        /// <summary>
        /// Device and bluetooth events subscription
        /// </summary>
        public void Device_AND_BluetoothEvents()
        {
            BluetoothLE.StateChanged += OnStateChanged;
            Adapter.DeviceDiscovered += OnDeviceDiscovered;
            Adapter.ScanTimeoutElapsed += Adapter_ScanTimeoutElapsed;
            Adapter.DeviceDisconnected += OnDeviceDisconnected;
            Adapter.DeviceConnectionLost += OnDeviceConnectionLost;
            Adapter.DeviceConnected += OnDeviceConnected;
        }

        private void SetConfigPower()
        {
            try
            {
                if (CSLConfig._reader.rfid.GetAntennaPort() == 1)
                {
                    if (CSLConfig._config.RFID_PowerSequencing_NumberofPower == 0)
                    {
                        CSLConfig._reader.rfid.SetPowerSequencing(0, null, null);
                        CSLConfig._reader.rfid.SetPowerLevel(CurrentDeviceSet.AntennaPower, 0);
                    }
                    else
                    {
                        CSLConfig._reader.rfid.SetPowerSequencing(
                      CSLConfig._config.RFID_PowerSequencing_NumberofPower,
                     CSLConfig._config.RFID_PowerSequencing_Level,
                     CSLConfig._config.RFID_PowerSequencing_DWell);
                    }
                }
                else
                {
                    for (uint port = CSLConfig._reader.rfid.GetAntennaPort(), i = 0; i < port; i++)
                    {
                        CSLConfig._reader.rfid.SetPowerLevel(CSLConfig._config.RFID_Antenna_Power[i], i);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("CSL Error: " + ex.Message);

            }
        }


        /// <summary>
        /// This method is for passing confuguration parameters of the CSL device
        /// </summary>
        public void InventorySetting()
        {
            try
            {
                if (CSLConfig._reader.Status != HighLevelInterface.READERSTATE.DISCONNECT)
                {
                    CSLConfig._reader.rfid.CancelAllSelectCriteria();
                    //disable asyc option for tag locating
                    CSLConfig._reader.rfid.Options.TagRanging.flags = CSLibrary.Constants.SelectFlags.ZERO;


                    // for CS203 and CS463 setting
                    CSLConfig._reader.rfid.SetTagDelayTime((uint)CSLConfig._config.RFID_TagDelayTime);
                    CSLConfig._reader.rfid.SetInventoryDuration(CSLConfig._config.RFID_Antenna_Dwell); //Dwell CS463 only
                    SetConfigPower();
                    CSLConfig._config.RFID_DynamicQParms.toggleTarget = (uint)(CSLConfig._config.RFID_ToggleTarget == true ? 1 : 0);
                    CSLConfig._reader.rfid.SetDynamicQParms(CSLConfig._config.RFID_DynamicQParms);
                    CSLConfig._config.RFID_FixedQParms.toggleTarget = (uint)(CSLConfig._config.RFID_ToggleTarget == true ? 1 : 0);
                    CSLConfig._reader.rfid.SetFixedQParms(CSLConfig._config.RFID_FixedQParms);
                    CSLConfig._reader.rfid.SetOperationMode(CSLConfig._config.RFID_OperationMode);
                    CSLConfig._reader.rfid.SetTagGroup(CSLConfig._config.RFID_TagGroup);
                    CSLConfig._reader.rfid.SetCurrentSingulationAlgorithm(CSLConfig._config.RFID_Algorithm);
                    CSLConfig._reader.rfid.SetCurrentLinkProfile(CSLConfig._config.RFID_Profile);
                    // for CS203 and CS463 setting

                    //prefilter setting
                    if (CSLConfig._PREFILTER_Enable)
                    {
                        CSLConfig._reader.rfid.Options.TagSelected.flags = CSLibrary.Constants.SelectMaskFlags.ENABLE_NON_MATCH;

                        if (CSLConfig._PREFILTER_Bank == 1)
                        {  //epc bank 
                            CSLConfig._reader.rfid.Options.TagSelected.bank = CSLibrary.Constants.MemoryBank.EPC;
                            CSLConfig._reader.rfid.Options.TagSelected.epcMask = new CSLibrary.Structures.S_MASK(CSLConfig._PREFILTER_MASK_EPC);
                            CSLConfig._reader.rfid.Options.TagSelected.epcMaskOffset = CSLConfig._PREFILTER_MASK_Offset;
                            CSLConfig._reader.rfid.Options.TagSelected.epcMaskLength = (uint)(CSLConfig._PREFILTER_MASK_EPC.Length * 4);
                        }
                        else
                        {
                            CSLConfig._reader.rfid.Options.TagSelected.bank = (CSLibrary.Constants.MemoryBank)(CSLConfig._PREFILTER_Bank);
                            CSLConfig._reader.rfid.Options.TagSelected.Mask = CSLibrary.Tools.HexEncoding.ToBytes(CSLConfig._PREFILTER_MASK_EPC);
                            CSLConfig._reader.rfid.Options.TagSelected.MaskOffset = CSLConfig._PREFILTER_MASK_Offset;
                            CSLConfig._reader.rfid.Options.TagSelected.MaskLength = (uint)(CSLConfig._PREFILTER_MASK_EPC.Length * 4);
                        }
                        CSLConfig._reader.rfid.StartOperation(CSLibrary.Constants.Operation.TAG_SELECT);
                        //prefilter setting
                        CSLConfig._reader.rfid.Options.TagRanging.flags |= CSLibrary.Constants.SelectFlags.SELECT;
                    }

                    //postfilter setting
                    if (CSLConfig._POSTFILTER_MASK_Enable)
                    {
                        CSLConfig._reader.rfid.Options.TagSelected.epcMask = new CSLibrary.Structures.S_MASK(CSLConfig._POSTFILTER_MASK_EPC);
                        CSLibrary.Structures.SingulationCriterion[] criterion = new CSLibrary.Structures.SingulationCriterion[1];
                        criterion[0] = new CSLibrary.Structures.SingulationCriterion();
                        criterion[0].match = (uint)(CSLConfig._POSTFILTER_MASK_MatchNot == true ? 0 : 1);
                        criterion[0].mask = new CSLibrary.Structures.SingulationMask(CSLConfig._POSTFILTER_MASK_Offset, (uint)(CSLConfig._POSTFILTER_MASK_EPC.Length * 4), CSLConfig._reader.rfid.Options.TagSelected.epcMask.ToBytes());
                        CSLConfig._reader.rfid.SetPostMatchCriteria(criterion);
                        //postfilter setting
                        CSLConfig._reader.rfid.Options.TagRanging.flags |= CSLibrary.Constants.SelectFlags.POSTMATCH;
                    }

                    //rssi filter setting	
                    CSLConfig._reader.rfid.SetRSSIFilter(CSLConfig._RSSIFILTER_Type, CSLConfig._RSSIFILTER_Option, CSLConfig._RSSIFILTER_Threshold_dBV);
                    //start operation
                    CSLConfig._reader.rfid.Options.TagRanging.multibanks = 0;

                    CSLConfig._reader.rfid.Options.TagRanging.compactmode = true;
                    CSLConfig._reader.rfid.Options.TagRanging.focus = CSLConfig._config.RFID_Focus;
                    CSLConfig._reader.rfid.StartOperation(CSLibrary.Constants.Operation.TAG_RANGING);
                }
                else
                {
                    Console.WriteLine("Please connect");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// This method clear all of the CSL reader events
        /// </summary>
        public void CSLClearEvents()
        {
            CSLConfig._reader.barcode.ClearEventHandler();
            CSLConfig._reader.rfid.ClearEventHandler();
            CSLConfig._reader.notification.ClearEventHandler();
            this.BluetoothLE.StateChanged -= OnStateChanged;
            this.Adapter.DeviceDiscovered -= OnDeviceDiscovered;
            this.Adapter.ScanTimeoutElapsed -= Adapter_ScanTimeoutElapsed;
            this.Adapter.DeviceDisconnected -= OnDeviceDisconnected;
            this.Adapter.DeviceConnectionLost -= OnDeviceConnectionLost;
            this.Adapter.DeviceConnected -= OnDeviceConnected;

        }



        /// <summary>
        /// This method is for listening the current CSL events
        /// </summary>
        public void DeviceEvents()
        {
            CSLConfig._reader.notification.OnKeyEvent += HotKeys_OnKeyEvent;
            CSLConfig._reader.notification.OnVoltageEvent += VoltageEvent;
        }

        /// <summary>
        /// This method event is for listening the current CSL events for CSL RFID
        /// </summary>
        public void CSLRFID_IN()
        {
            CSLClearEvents();
            DeviceEvents();
            CSLConfig._reader.rfid.OnAsyncCallback += TagInventoryEvent;
            CSLConfig._reader.rfid.OnStateChanged += StateChangedEvent;
            CSLConfig._reader.barcode.FastBarcodeMode(false);
        }


        public void CSLRFID_OUT()
        {
            CSLConfig._reader.rfid.ClearEventHandler();
        }


        /// <summary>
        /// This method event is for listening the current CSL events for CSL BARCODE
        /// </summary>
        public void CSLBarcode_IN()
        {
            CSLClearEvents();
            DeviceEvents();
            CSLConfig._reader.barcode.OnCapturedNotify += Linkage_CaptureCompleted;
            CSLConfig._reader.barcode.FastBarcodeMode(true);
        }

        public void CSLBarcode_OUT()
        {
            CSLConfig._reader.barcode.ClearEventHandler();
        }
        /// <summary>
        /// This method event is for listening the current CSL events for CSL Tag Locate
        /// </summary>
        public void TagLocateEvent()
        {
            CSLConfig._reader.rfid.OnAsyncCallback += TagSearchOneEvent;
        }
        #endregion

        #region "Device_AND_BLUETOOTH EVENTS"

        /// <summary>
        /// On Bluetooth connection status changed
        /// </summary>
        /// <param name="sender">Device</param>
        /// <param name="e">Bluetooth connection args</param>
        public virtual void OnStateChanged(object sender, BluetoothStateChangedArgs e) { }

        /// <summary>
        /// Event for scanning bluetooth
        /// </summary>
        /// <param name="sender">Bluetooth availble devices</param>
        /// <param name="args">Bluetooth args</param>
        public virtual void OnDeviceDiscovered(object sender, DeviceEventArgs args) { }


        /// <summary>
        /// On Time Out
        /// </summary>
        /// <param name="sender">Bluetooth devices</param>
        /// <param name="e">Event args</param>
        public virtual void Adapter_ScanTimeoutElapsed(object sender, EventArgs e) { }

        /// <summary>
        /// Checking once the device is connected
        /// </summary>
        /// <param name="sender">Device</param>
        /// <param name="e">Device event args</param>
        public virtual void OnDeviceConnected(object sender, DeviceEventArgs e) { }

        /// <summary>
        /// Checking once the device is disconnected
        /// </summary>
        /// <param name="sender">Device</param>
        /// <param name="e">Device event args</param>
        public virtual void OnDeviceDisconnected(object sender, DeviceEventArgs e) { }

        /// <summary>
        /// Device connection lost event
        /// </summary>
        /// <param name="sender">Device Lost Connection</param>
        /// <param name="e">Event Args</param>
        public virtual void OnDeviceConnectionLost(object sender, DeviceErrorEventArgs e) { }
        #endregion


        #region "CSL EVENTS"
        public virtual void HotKeys_OnKeyEvent(object sender, HotKeyEventArgs e) { }
        public virtual void VoltageEvent(object sender, VoltageEventArgs e) { }
        public virtual void TagInventoryEvent(object sender, CSLibrary.Events.OnAsyncCallbackEventArgs e) { }
        public virtual void StateChangedEvent(object sender, CSLibrary.Events.OnStateChangedEventArgs e) { }
        public virtual void Linkage_CaptureCompleted(object sender, BarcodeEventArgs e) { }
        public virtual void TagSearchOneEvent(object sender, CSLibrary.Events.OnAsyncCallbackEventArgs e) { }
        #endregion

        #region "CPL EVENTS"

        public virtual void CipherLabGunInfo(object sender, GunInfo c) { }
        public virtual void CipherLabGunStatus(object sender, GunEvents c_status) { }
        public virtual void CipherLabCharging(object sender, CipherLabChargingEvents c) { }
        public virtual void CipherLabBatteryPercentage(object sender, CipherLabBatteryEvents c) { }
        public virtual void CipherLabBatteryCodeMessage(object sender, CipherLabBatteryCodeEvents c) { }

        public virtual void BcodeScan(object sender, DataOutputEvents bcode) { }

        public virtual void RFIDScan(object sender, DataOutputEvents c_status) { }
        internal void CplClearEvents()
        {
            //Clearing RFID and Barcode flag
            _cipherLabConfigs.RFIDMode(false);
            _cipherLabConfigs.BarcodeMode(false);
            _cipherLabConfigs.OnDataOutputEvent -= BcodeScan;
            _cipherLabConfigs.OnDataOutputEvent -= RFIDScan;
        }

        internal void CplClearGunEvent()
        {

            //CPL device
            _cipherLabConfigs.OnCipherLabGunInfo -= CipherLabGunInfo;
            _cipherLabConfigs.OnCipherLabGunEvents -= CipherLabGunStatus;
            _cipherLabConfigs.OncipherLabChargingStatus -= CipherLabCharging;
            _cipherLabConfigs.OncipherLabBatteryStatus -= CipherLabBatteryPercentage;
            _cipherLabConfigs.OncipherLabBatteryCode -= CipherLabBatteryCodeMessage;

        }

        public void CplGunEvent()
        {
            CplClearGunEvent();
            //CPL Device Connection
            _cipherLabConfigs.GunConnection();
            //CPL Device
            _cipherLabConfigs.OnCipherLabGunInfo += CipherLabGunInfo;
            _cipherLabConfigs.OnCipherLabGunEvents += CipherLabGunStatus;
            _cipherLabConfigs.OncipherLabChargingStatus += CipherLabCharging;
            _cipherLabConfigs.OncipherLabBatteryStatus += CipherLabBatteryPercentage;
            _cipherLabConfigs.OncipherLabBatteryCode += CipherLabBatteryCodeMessage;

        }

        /// <summary>
        /// CIPHERLAB BARCODE READER 
        /// </summary>
        public void CplBarcode_IN()
        {
            try
            {
                CplClearEvents();
                _cipherLabConfigs.OnDataOutputEvent += BcodeScan;
                _cipherLabConfigs.BarcodeMode(true);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// CIPHERLAB RFID READER 
        /// </summary>
        public void CplRFID_IN()
        {
            try
            {
                CplClearEvents();
                _cipherLabConfigs.OnDataOutputEvent += RFIDScan;
                _cipherLabConfigs.RFIDMode(true);
            }
            catch (Exception ex)
            {
                Console.WriteLine(this.GetType().Name + ": " + ex.Message);
            }
        }

        public void CplEPC_Filter(string ascii, int stat)
        {
            try
            {
                _cipherLabConfigs.EnableEPCFilter(HexAsciiConverter.AsciiToHex(ascii), stat);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        #endregion
    }
}
