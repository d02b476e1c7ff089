/*
 * Collects asset IDs from camera messages, barcode scanners and RFID readers into a shared list of
 * new assets, then inserts them with a chosen location and branch. Every scan source ends in
 * TagsEvaluator, which uses IsExists and a static dictionary of lowercase IDs to drop repeats and
 * count how often each was seen. It then asks the data layer for a new asset and adds it to the
 * list. SubmitReads only opens the DefaultSelect page, and RealSubmitReads does the validated
 * inserts, reports counts and broadcasts "ReInitData". The list and dictionary are static, so all
 * instances share them and must keep them in step. Page appear/disappear and hardware trigger
 * events attach scan handlers and start or stop RFID inventory.
 */
using MelvaRix.Config;
using MelvaRix.Config.CPL.Events;
using MelvaRix.Interface;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.Views.AssetList;
using MelvaRix.Views.AssetList.Modal;
using CSLibrary;
using CSLibrary.Barcode;
using CSLibrary.Barcode.Structures;
using CSLibrary.BarcodeReader;
using CSLibrary.Constants;
using CSLibrary.Events;
using CSLibrary.Notification;
using CSLibrary.Structures;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.AssetList.Modal
{
    public class RegisterWithReaderVM : BaseViewModel
    {
        /// <summary>
        /// Resolved once per instance when it is constructed, and used for the limit check, the
        /// inserts and the new-asset lookups.
        /// </summary>
        ITblAssetListDA _tblAssetListDA = DependencyService.Get<ITblAssetListDA>();

        public RegisterWithReaderVM()
        {
            MessagingCenter.Unsubscribe<CameraVM, string>(this, "AddToCollection");
           
            // Camera decodes arrive as messages and go through the same dedupe path as hardware
            // scans; the result string is discarded, so nothing is shown to the user here.
            MessagingCenter.Subscribe<CameraVM, string>(this, "AddToCollection", async (sender, arg) =>
            {
                await TagsEvaluator(arg);
            });
        }

        /// <summary>
        /// Keys are lowercase tracking IDs and each value is the list count when the key was added.
        /// The field is static, and ClearCollection and RemoveFromCollection must update it
        /// together with AssetCollection, or a removed code would still count as a repeat.
        /// </summary>
        static SortedDictionary<string, int> TagDictionary = new SortedDictionary<string, int>();

        /// <summary>
        /// Static backing field, so a value assigned through the setter replaces the list for every
        /// instance, not only this one.
        /// </summary>
        static ObservableCollection<TblAsset> _assetCollection = new();
        public ObservableCollection<TblAsset> AssetCollection
        {
            get { return _assetCollection; }
            set { _assetCollection = value; OnPropertyChanged(nameof(AssetCollection)); }
        }

        /// <summary>
        /// Each read of the property builds a new Command; the command parameter is passed to
        /// ClearCollection as its confirm flag.
        /// </summary>
        public ICommand ClearCollectionCommand
        {
            get
            {
                return new Command(ClearCollection);
            }
        }

        public ICommand EditCollectionCommand
        { 
            get
            {
                return new Command(RemoveFromCollection);
            }           
        }

        public ICommand SubmitFromReaderCommand
        {
            get
            {
                return new Command(SubmitReads);
            }
        }

        /// <summary>
        /// Does nothing on an empty list. The inserts happen in RealSubmitReads, which takes
        /// location and branch IDs that this method does not gather.
        /// </summary>
        async void SubmitReads(object obj)
        {
            if (AssetCollection.Count > 0)
            {
                await Application.Current.MainPage.Navigation.PushModalAsync(new DefaultSelect(), false);
            }
        }

        public async Task<bool> RealSubmitReads(int loc_id, int branch_id, int? branchArea_id = null)
        {

            try
            {
                Toaster.LoaderPop();
                int success = 0;
                // failed starts at the total and the summary subtracts successes. Invalid IDs,
                // failed inserts and assets left unvisited after the limit break all count as
                // failed: 5 assets with 3 inserted give "Success:3, failed:2".
                int failed = AssetCollection.Count;

                // Anchored at both ends and using +, so the whole ID must be one or more letters,
                // digits or hyphens; an empty string fails.
                var validTrackingIDRegex = new Regex(@"^[a-zA-Z0-9-]+$");

                foreach (TblAsset asset in AssetCollection)
                {
                    // Strips NUL characters and surrounding whitespace, so "AB-12\0\0 " becomes
                    // "AB-12". A null ID gives null here, but the null check on the next line
                    // short-circuits before the regex sees it.
                    var trimmedTrackingID = asset.TrackingID?.Replace("\0", "").Trim();

                    if (string.IsNullOrWhiteSpace(asset.TrackingID) || !validTrackingIDRegex.IsMatch(trimmedTrackingID))
                    {
                        TblLogs logs = new TblLogs
                        {
                            ModuleID = 1,
                            ModuleName = "AssetList",
                            Error_Level = 1,
                            Message = $"Not inserted contains invalid characters. TrackingID:{asset.TrackingID}."
                        };
                        await _logger.CreateLog(logs);
                        continue;
                    }
                     
                    // Checked before every insert rather than once, so the loop stops the moment
                    // the limit is reached and the rest of the list is not tried.
                    bool limit = await _tblAssetListDA.IsLimitReached();
                    if (limit) { Toaster.LimitReached(""); break; };

                    // The cleaned ID and the location fields are written back onto the object in
                    // the list itself, so the list items change even when the insert fails.
                    asset.TrackingID = trimmedTrackingID;
                    asset.LocationID = loc_id;
                    asset.BranchID = branch_id;
                    asset.BranchAreaID = branchArea_id;

                    var result = await _tblAssetListDA.InsertDataFromReader(asset);
                    if (result)
                    {
                        success += 1;
                    }
                }

                // Returns true whenever the loop finishes, even if nothing was inserted; false
                // comes only from an exception. The list is not cleared here.
                Toaster.ShowToast($"Finished! Success:{success}, failed:{failed-success}. Check logs for more info.");
                Toaster.ModalPopper(3);
                MessagingCenter.Send<RegisterWithReaderVM>(this, "ReInitData");
                return true;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(this.GetType().Name + " VM Ex: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// confirm comes from the command parameter: only the string "True" asks the user first,
        /// any other string or null clears at once, and a non-string parameter throws on the cast
        /// and is shown as a toast.
        /// </summary>
        public async void ClearCollection(object confirm)
        {
            try
            {
                if (AssetCollection.Count > 0)
                {
                    if ((string)confirm == "True")
                    {
                        var res = await Application.Current.MainPage.DisplayAlert("Confirm action", "Clear current list?", "Yes", "Cancel");
                        if (res == false) { return; }
                    }
                    AssetCollection.Clear();
                    TagDictionary.Clear();
                }             
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
        }

        /// <summary>
        /// Runs synchronously and wraps its bool in a Task. A known key raises SeenCount on each
        /// list asset whose ID matches case-insensitively and returns true. An unknown key is
        /// reserved with the current count before anyone knows the asset is new, and false is
        /// returned. On an exception it returns true, so the caller treats the code as a repeat and
        /// does nothing.
        /// </summary>
        private Task<bool> IsExists(string ascii_format)
        {
            try
            {
                if (TagDictionary.ContainsKey(ascii_format.ToLower()))
                {
                    foreach (TblAsset asset in AssetCollection)
                    {
                        if (asset.TrackingID.ToLower() == ascii_format.ToLower())
                        {
                            asset.SeenCount++;
                        }
                    }
                    return Task.FromResult(true);
                }

                TagDictionary.Add(ascii_format.ToLower(), AssetCollection.Count);

                return Task.FromResult(false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Something wen't wrong: " + ex.Message);
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Only "\n" is removed before matching. An empty result means the code was added or
        /// counted again, while a non-empty one is a message: "Already exist!" or an exception
        /// text, returned rather than thrown. Scanning "abc" and then "ABC" adds one asset and then
        /// raises its SeenCount to 2.
        /// </summary>
        public async Task<string> TagsEvaluator(string ascii_format)
        {
            try
            {

                string clean = ascii_format.Replace("\n", "");

                bool exists = await IsExists(clean);

                if (!exists)
                {
                    // A null result is treated as an asset that is already registered, and is
                    // handled in the else branch.
                    TblAsset a = await _tblAssetListDA.NewAssetIfUnregistered(clean);
                    if (a != null)
                    {
                        // Locks the list object while filling in default names, timestamps,
                        // creator and a first SeenCount of 1, then adds the asset.
                        lock (AssetCollection)
                        {
                            a.AssetName = "New Asset";
                            a.AssetDescription = "New Asset";
                            a.DC = DateTime.Now;
                            a.DU = DateTime.Now;
                            a.CreatedByID = _currentUser.LoggedUserID;
                            a.SeenCount = 1;
                            AssetCollection.Add(a);
                        }
                    }
                    else
                    {
                        // Drops the key that IsExists reserved, so a later scan of the same
                        // registered code is looked up and reported again instead of being counted
                        // silently as a repeat.
                        if (TagDictionary.ContainsKey(clean.ToLower()))
                        {
                            TagDictionary.Remove(clean.ToLower());
                        }

                        return "Already exist! Barcode: " + clean;
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Shows a toast only when TagsEvaluator returns text, so new assets and repeats are
        /// silent. Being async void, it returns to its caller at the first await.
        /// </summary>
        internal async void BarcodeReadsEvaluator(string barcode)
        {
            try
            {
                var res = await TagsEvaluator(barcode);
                if (res != "")
                {
                    Toaster.ShowToast(res);
                }
            }
            catch (Exception e )
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Removes the asset from the list first, then its key; the success toast appears only when
        /// the key was present. A null TrackingID throws on ToLower and is shown as an error toast.
        /// </summary>
        void RemoveFromCollection(object obj)
        {
            try
            {
                if (obj is TblAsset t)
                {
                    AssetCollection.Remove(t);
                    if (TagDictionary.ContainsKey(t.TrackingID.ToLower()))
                    {
                        TagDictionary.Remove(t.TrackingID.ToLower());
                        Toaster.ShowToast("Remove success!");
                    }
                }
                else
                {
                    Toaster.ShowToast("No item selected!");
                }
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(this.GetType().Name + " : " + ex.Message);
            }
        }

        /// <summary>
        /// Shows "Success!" for any empty result, which includes a repeat scan that only raised
        /// SeenCount.
        /// </summary>
        public async void CameraEvaluator(string ascii_format)
        {
            string res = await TagsEvaluator(ascii_format);
            if (res != "")
            {
                Toaster.ShowToast(res);
            }
            else
            {
                Toaster.ShowToast("Success!");
            }
        }

        /// <summary>
        /// Enables the scanner, attaches ScannedDataCollected and switches off UPC-E0 and UPC-E1
        /// decoding. Each call must be paired with OnPageDisappear, since += attaches the handler
        /// again on every call.
        /// </summary>
        public void OnpageAppear()
        {
            try
            {
                scanner.Enable();
                scanner.OnScanDataCollected += ScannedDataCollected;
                MelvaRix.DWModels.DWScannerConfig setting = new MelvaRix.DWModels.DWScannerConfig
                {
                    IsUPCE0 = false,
                    IsUPCE1 = false,

                };
                scanner.SetConfig(setting);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        public void OnPageDisappear()
        {
            try
            {
                // Detaches the same handler that OnpageAppear attached; the null check lets this
                // run safely when the scanner was never set.
                if (scanner != null)
                {
                    scanner.Disable();
                    scanner.OnScanDataCollected -= ScannedDataCollected;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        public void ScannedDataCollected(object sender, MelvaRix.DWModels.StatusEventArgs a_status)
        {
            MelvaRix.DWModels.Barcode barcode = new MelvaRix.DWModels.Barcode()
            {
                Data = a_status.Data,
                Type = a_status.BarcodeType,
            };
            // Only the data string goes on; the barcode type is stored in the model but not used
            // for evaluation.
            BarcodeReadsEvaluator(barcode.Data);

            Console.WriteLine("Barcode: " + barcode.Data.ToString());
        }

        public void ScannedStatusChanged(object sender, string a_message)
        {
            try
            {
                string message = a_message;
                
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// BarcodeReadsEvaluator is async void, so it returns at its first await and IslistLoading
        /// is reset before the evaluation has finished.
        /// </summary>
        public override void BcodeScan(object sender, DataOutputEvents bcode)
        {
            
            BarcodeModel barcodeModel = new BarcodeModel
            {
                Barcode = bcode.Data,
            };

            IslistLoading = true;
            BarcodeReadsEvaluator(barcodeModel.Barcode);
            Console.WriteLine("Barcode: " + barcodeModel.Barcode.ToString());
            IslistLoading = false;
        }

        public override async void RFIDScan(object sender, DataOutputEvents c_status)
        {
            RFIDModel rfid = new RFIDModel
            {
                Data = c_status.Data,
                Length = c_status.Length,
                RSSI = c_status.RSSI
            };

            try
            {
                // RFID reads arrive as hex and are converted to ASCII so they match tracking IDs
                // from barcodes and the camera.
                string ascii = HexAsciiConverter.HextoAscii(rfid.Data);

                await TagsEvaluator(ascii);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Moves to the main thread before converting the EPC's hex text and evaluating it, so
        /// changes to the list happen on the UI thread.
        /// </summary>
        void AddOrUpdateTagData(TagCallbackInfo info)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                string hex_epc = (info.epc).ToString();
                try
                {
                    string ascii = HexAsciiConverter.HextoAscii(hex_epc);

                    await TagsEvaluator(ascii);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            });
        }

        /// <summary>
        /// On IDLE, clears _waitingRFIDIdle so TagInventoryEvent accepts tags again, then reports
        /// any non-zero last MAC error. 0x0309 gets the metal warning, and any other code is shown
        /// as four hex digits, e.g. 0x1A as "Mac error : 0x001A".
        /// </summary>
        public override void StateChangedEvent(object sender, OnStateChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                switch (e.state)
                {
                    case RFState.IDLE:
                        {
                            _waitingRFIDIdle = false;
                            uint mac_errorcode = CSLConfig._reader.rfid.LastMacErrorCode;
                            if (mac_errorcode != 0)
                            {
                                if (mac_errorcode == 0x0309)
                                {
                                    await Application.Current.MainPage.DisplayAlert("Warning!", "Too near to metal, please move CS108 away from metal and start inventory again.", "Ok");
                                }
                                else
                                {
                                    await Application.Current.MainPage.DisplayAlert("Error", "Mac error : 0x" + CSLConfig._reader.rfid.LastMacErrorCode.ToString("X4"), "Ok");
                                }
                            }
                            break;
                        }
                }
            });
        }

        /// <summary>
        /// Only TAG_RANGING callbacks are handled, and they are dropped between StopCSLInventory
        /// and the IDLE state so late reads after a stop are ignored.
        /// </summary>
        public override void TagInventoryEvent(object sender, OnAsyncCallbackEventArgs e)
        {
            Console.WriteLine("Subscribe! Detector");
            if (e.type != CallbackType.TAG_RANGING)
            {
                return;
            }

            if (_waitingRFIDIdle)
            {
                return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                // The counter beeps on the first tag of each 40-tag cycle and goes back to 0 at
                // 40, so tags 1, 41, 81 and so on trigger a sound. Sound 3 or 2 depends on
                // _newtagCount4BeepSound, which is then reset.
                _tagCount4BeepSound += 1;
            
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
                else
                {
                    if (_tagCount4BeepSound >= 40)
                    {
                        _tagCount4BeepSound = 0;
                    }
                }

                // Every ranging tag is still evaluated, whatever happens to the beep counter;
                // AddOrUpdateTagData posts to the main thread again.
                AddOrUpdateTagData(e.info);
            });
        }

        /// <summary>
        /// The title is set just before the switch, so the "RFID Inventory" case always matches. F9
        /// press starts inventory only when the key was not already down, and release stops it only
        /// when it was, so auto-repeat key-down events start it just once.
        /// </summary>
        public override void HotKeys_OnKeyEvent(object sender, HotKeyEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => {
                Page p = new Page();

                Console.WriteLine("KeyDown Detected");
                p.Title = "RFID Inventory";
                switch (p.Title)
                {
                    case "RFID Inventory":
                        if (e.KeyCode == Key.F9)
                        {
                            if (e.KeyDown)
                            {
                                if (!_KeyDown)
                                    StartCSLInventory();

                                _KeyDown = true;
                                IslistLoading = true;
                                IsTogglerEnable = false;
                            }
                            else
                            {
                                if (_KeyDown)
                                    StopCSLInventory();

                                _KeyDown = false;
                                IslistLoading = false;
                                IsTogglerEnable = true;
                            }
                        }
                        break;
                }
            });
        }

        /// <summary>
        /// _InventoryScanning makes repeated starts no-ops; vibration is armed only when both
        /// vibration settings are on.
        /// </summary>
        void StartCSLInventory()
        {
            if (_InventoryScanning)
                return;
            _InventoryScanning = true;

            if (CSLConfig._config.RFID_Vibration && CSLConfig._config.RFID_VibrationTag)
            {
                CSLConfig._reader.barcode.VibratorOn(VIBRATORMODE.TAGTRIGGER, CSLConfig._config.RFID_VibrationTime);
            }

            CSLConfig._reader.rfid.StartOperation(CSLibrary.Constants.Operation.TAG_RANGING);
        }

        /// <summary>
        /// Setting _waitingRFIDIdle here, after the stop request, makes tag callbacks be ignored
        /// until StateChangedEvent sees IDLE.
        /// </summary>
        void StopCSLInventory()
        {
            if (!_InventoryScanning)
                return;

            CSLConfig._reader.rfid.StopOperation();
            _waitingRFIDIdle = true;
            _InventoryScanning = false;
        }
        /// <summary>
        /// Only Decode messages are handled: the decoded text is evaluated on the main thread and
        /// sound 1 plays after it is passed on.
        /// </summary>
        public override void Linkage_CaptureCompleted(object sender, BarcodeEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => {
                switch (e.MessageType)
                {
                    case CSLibrary.Barcode.Constants.MessageType.Decode:
                        AddOrUpdateBarcodeData((DecodeMessage)e.Message);
                        DependencyService.Get<ISystemSound>().SystemSound(1);
                        break;
                }
            });
        }
        
        /// <summary>
        /// A null decode is ignored. IslistLoading is set true here and is not reset in this
        /// method.
        /// </summary>
        private void AddOrUpdateBarcodeData(DecodeMessage decodeInfo)
        {
            if (decodeInfo != null)
            {
                IslistLoading = true;
                BarcodeReadsEvaluator(decodeInfo.pchMessage);
            }
        }

        /// <summary>
        /// Same flow as BcodeScan: the format is kept in the model, but only the barcode text is
        /// evaluated.
        /// </summary>
        public override void BarcodeEvent(string barcode_data, string barcodeType)
        {
          
            BarcodeModel barcodeModel = new BarcodeModel
            {
                Barcode = barcode_data,
                Format = barcodeType
            };

            IslistLoading = true;
            BarcodeReadsEvaluator(barcodeModel.Barcode);
            Console.WriteLine("Barcode: " + barcodeModel.Barcode.ToString());
            IslistLoading = false;
        }

        /// <summary>
        /// A null array is treated as empty. Each tag ID is converted from hex and awaited in turn,
        /// so tags are evaluated one at a time in array order. Memory bank data is only logged, and
        /// only for a successful read access.
        /// </summary>
        public override async void TagReadEvent(Com.Zebra.Rfid.Api3.TagData[] myTags)
        {
            foreach (var myTag in myTags ?? new Com.Zebra.Rfid.Api3.TagData[0])
            {
                Console.WriteLine("TagData: " + myTag.TagID);
                if (myTag.TagID != null)
                {
                    try
                    {
                        string ascii = HexAsciiConverter.HextoAscii(myTag.TagID);

                        await TagsEvaluator(ascii);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
                if (myTag.OpCode == Com.Zebra.Rfid.Api3.ACCESS_OPERATION_CODE.AccessOperationRead &&
                myTag.OpStatus == Com.Zebra.Rfid.Api3.ACCESS_OPERATION_STATUS.AccessSuccess)
                {
                    if (myTag.MemoryBankData.Length > 0)
                    {
                        Console.Out.WriteLine(" Mem Bank Data " + myTag.MemoryBankData);
                    }
                }
            }
        }

        /// <summary>
        /// Trigger press starts inventory through rfidModel and release stops it; the loading flag
        /// follows the trigger state.
        /// </summary>
        public override void HHTriggerEvent(bool pressed)
        {
            try
            {
                if (pressed)
                {
                    IslistLoading = true;
                    PerformInventory();
                    
                }
                else
                {
                    IslistLoading = false;
                    StopInventory();
                    

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Synchronized locks on this instance, so StopInventory and PerformInventory never run at
        /// the same time for one view model.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void StopInventory()
        {
            try
            {
                // stop inventory
                rfidModel.StopInventory();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void PerformInventory()
        {
            try
            {
                // RFID scan - Perform inventory
                rfidModel.PerformInventory();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
            }
        }
    }
}
