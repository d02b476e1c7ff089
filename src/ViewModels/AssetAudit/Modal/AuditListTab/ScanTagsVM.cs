/*
 * Collects scanned asset tags for the current audit into a pending list and saves them to the
 * audit details store. Reads come from several sources: "AddToCollection" messages sent by
 * CameraVM, camera strings, the scanner object's data events, barcode callbacks, CSLibrary RFID
 * inventory callbacks and Zebra tag reads. Every one of them ends in TagsEvaluator. It cleans the
 * text, drops repeats through TagDictionary, looks the tracking ID up against the current taker's
 * location, branch and area, and adds a row carrying a remark. The pending list, the dictionary
 * and CurrentTaker are static, so every instance shares them. SubmitReads saves the rows in order
 * until the auditor's limit is reached, then takes the saved ones off the list.
 */
using MelvaRix.Config.CPL.Events;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using CSLibrary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using CSLibrary.Constants;

namespace MelvaRix.ViewModels.AssetAudit.Modal.AuditListTab
{
    public class ScanTagsVM : BaseViewModel
    {
        #region

        #region

        private static ObservableCollection<TblAssetAuditDetails> _scannedTags = new ObservableCollection<TblAssetAuditDetails>();
        /// <summary>
        /// Keys are lower-cased tracking IDs, added before the lookup runs, so a tag that is still
        /// being looked up already counts as seen. Every path that removes rows from ScannedTags
        /// also removes their keys.
        /// </summary>
        private static SortedDictionary<string, int> TagDictionary = new SortedDictionary<string, int>();
        /// <summary>
        /// TagsEvaluator reads its location, branch, area and audit IDs. While it is null, each
        /// read returns the exception text instead of being evaluated.
        /// </summary>
        private static TblAssetAudit _currentTaker;

        public ObservableCollection<TblAssetAuditDetails> ScannedTags
        {
            get => _scannedTags;
            set
            {
                _scannedTags = value;
                OnPropertyChanged("ScannedTags");
            }
        }

        public TblAssetAudit CurrentTaker
        {
            get => _currentTaker;
            set
            {
                _currentTaker = value;
                OnPropertyChanged("CurrentTaker");
            }
        }
        #endregion

        #region commands

        public ICommand ClearCollectionCommand => new Command(ClearCollection);
        public ICommand EditCollectionCommand => new Command(RemoveFromCollection);   //Remove the data from the list via selected data
        public ICommand SubmitFromReaderCommand => new Command(SubmitReads);            //Submit readed tags

        #endregion commands

        #endregion DECLARATIONS

        #region

        private readonly ITblAssetAuditDetailsDA _auditDetailsDA = DependencyService.Get<ITblAssetAuditDetailsDA>();

        #endregion

        #region

        public ScanTagsVM()
        {
            MessagingCenter.Unsubscribe<CameraVM, string>(this, "AddToCollection");
            // The evaluator's message is discarded on this path, so camera reads arriving as
            // messages show no toast.
            MessagingCenter.Subscribe<CameraVM, string>(this, "AddToCollection", async (sender, arg) =>
            {
                await TagsEvaluator(arg);
            });


        }

        #endregion CONSTRUCTOR

        #region

        /// <summary>
        /// State shared between RemarksValidator and TagsEvaluator; the value "Not Found" is what
        /// keeps a row from being added.
        /// </summary>
        private string _remarks { get; set; } = "Not Found";
        private async void SubmitReads(object obj)
        {
            try
            {
                // failed starts at the pending count, so failed - success is the number not saved.
                // With 5 pending and the limit hit after 3, the toast reads "Saved:3, failed: 2".
                int success = 0, failed = ScannedTags.Count;
                Toaster.LoaderPop();
                TblAssetAuditDetails model = new TblAssetAuditDetails();
                foreach (var asset in ScannedTags)
                {
                    // The limit is checked again before every insert, using the current taker's
                    // audit ID, or 0 when there is no taker.
                    bool isLimitReached = await _auditDetailsDA.IsLimitReached (CurrentTaker?.AssetAuditID ?? 0);
                    if (isLimitReached)
                    {
                        Toaster.LimitReached($"Remove some records of this auditor to add more. Saved:{success}, failed: {failed - success}");
                        break;
                    }

                    // The pending row object itself is what gets saved.
                    model = asset;
                    await _auditDetailsDA.CreateData(model);
                    success += 1;
                }

                if (success < ScannedTags.Count)
                {
                    // The limit stopped the loop: the saved tags leave the list, the unsaved stay on this page.
                    for (int i = 0; i < success; i++)
                    {
                        // Rows are saved in list order, so removing index 0 success times drops
                        // exactly the saved rows, and their keys with them, so those tags can be
                        // read again.
                        TagDictionary.Remove(ScannedTags[0].TrackingID.ToLower());
                        ScannedTags.RemoveAt(0);
                    }
                    Toaster.PopModal();
                    return;
                }

                // Both collections are cleared together, so later reads of the same tags are
                // evaluated afresh.
                ScannedTags.Clear();
                TagDictionary.Clear();
                Toaster.ModalPopper(2);
            }
            catch (Exception ex)
            {
                Toaster.ShowToast($"{this.GetType().Name} VM Ex: {ex.Message}");
                Toaster.PopModal();
            }
        }

        /// <summary>
        /// Only the string "True" shows the confirmation dialog; any other string clears at once. A
        /// non-string argument fails the cast, and the failure is shown as a toast.
        /// </summary>
        public async void ClearCollection(object confirm)
        {
            try
            {
                if (ScannedTags.Count > 0)
                {
                    bool confirmed = true;
                    if ((string)confirm == "True")
                    {
                        confirmed = await Application.Current.MainPage.DisplayAlert("Confirm action", "Clear current list?", "Yes", "Cancel");
                    }
                    if (confirmed)
                    {
                        ScannedTags.Clear();
                        TagDictionary.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
        }

        /// <summary>
        /// To Prevent Duplication along ranger sledge-hammer!!
        /// </summary>
        /// <param name="ascii_format"></param>
        /// <returns></returns>
        private Task<bool> IsExists(string ascii_format)
        {
            try
            {
                // The check ignores case. On a repeat, every row with that tracking ID gets its
                // SeenCount raised, and the method returns true.
                if (TagDictionary.ContainsKey(ascii_format.ToLower()))
                {
                    foreach (var item in ScannedTags)
                    {
                        if (item.TrackingID.ToLower() == ascii_format.ToLower())
                        {
                            // A repeat whose first read is still being looked up matches no row
                            // yet, so no count changes.
                            item.SeenCount += 1;
                        }
                    }
                }
                else
                {
                    // A new tag is registered here and false is returned, which tells the caller
                    // to look it up.
                    TagDictionary.Add(ascii_format.ToLower(), ScannedTags.Count);
                    return Task.FromResult(false);
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("Something wen't wrong: " + e.Message);
            }
            // An exception also ends here, so the read is treated as a duplicate and skipped.
            return Task.FromResult(true);
        }

        /// <summary>
        /// Evaluate the tags via active selected
        /// </summary>
        /// <param name="ascii_format"></param>
        /// <returns></returns>
        public async Task<string> TagsEvaluator(string ascii_format)
        {
            try
            {
                // Removes line feeds and NUL characters, then trims, so "AB12\0\n" becomes "AB12".
                string clean = ascii_format.Replace("\n", "").Replace("\0", "").Trim();
                bool Exist = await IsExists(clean);
                if (!Exist)
                {
                    var (type, asset) = await _auditDetailsDA.FindAssetByTrackingID(CurrentTaker.LocationID, CurrentTaker.BranchID, CurrentTaker.BranchAreaID, clean);
                    // Sets _remarks from the match type returned by the lookup.
                    await RemarksValidator(type);
                    if (asset != null)
                    {
                        // A row is added only when an asset came back and the remark is not "Not
                        // Found".
                        if (_remarks != "Not Found")
                        {
                            lock (ScannedTags)
                            {
                                ScannedTags.Add(new TblAssetAuditDetails()
                                {
                                    AssetAuditID = CurrentTaker.AssetAuditID,
                                    AssetID = asset.AssetID,
                                    TrackingID = asset.TrackingID,
                                    AssetName = asset.AssetName,
                                    AssetDescription = asset.AssetDescription,
                                    MatchSorter = type,
                                    Remarks = _remarks,
                                    DC = DateTime.Now,
                                    DU = DateTime.Now,
                                    SeenCount = 1
                                });
                            }
                            return $"Barcode Data: {clean}\nRemarks: {_remarks}";
                        }
                    }
                    // When nothing was added, the key is removed so that a later read of the same
                    // tag is looked up again.
                    if (TagDictionary.ContainsKey(clean.ToLower()))
                    {
                        TagDictionary.Remove(clean.ToLower());
                    }
                    return $"Not found! Barcode: {clean}";
                }

                // An empty string marks a duplicate; the toasting callers show nothing for it.
                return "";
            }
            catch (Exception ex)
            {
                // Errors come back as message text, so callers toast them like any other result.
                return ex.Message;
            }
        }

        /// <summary>
        /// Shows the evaluator's message as a toast unless it is empty.
        /// </summary>
        internal async void BarcodeReadsEvaluator(string barcode)
        {
            try
            {
                string mssg = await TagsEvaluator(barcode);
                if (mssg != "")
                {
                    Toaster.ShowToast(mssg);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Types 1 to 4 map to the four remarks. Any other type leaves _remarks as it was, and that
        /// value is returned.
        /// </summary>
        private Task<string> RemarksValidator(int type)
        {
            switch (type)
            {
                case 1:
                    _remarks = "Matched";
                    break;
                case 2:
                    _remarks = "Wrong Location";
                    break;
                case 3:
                    _remarks = "Wrong Branch";
                    break;
                case 4:
                    _remarks = "Wrong Branch Area";
                    break;
            }
            return Task.FromResult(_remarks);
        }

        private void RemoveFromCollection(object obj)
        {
            try
            {
                TblAssetAuditDetails _model = obj as TblAssetAuditDetails;
                if (_model != null)
                {
                    // The row is removed first. The success toast shows only when its key was also
                    // present in the dictionary.
                    ScannedTags.Remove(_model);

                    if (TagDictionary.ContainsKey(_model.TrackingID.ToLower()))
                    {
                        TagDictionary.Remove(_model.TrackingID.ToLower());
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
                Toaster.ShowToast($"{this.GetType().Name} : {ex.Message}");
            }

        }

        public async void CameraEvaluator(string ascii_format)
        {
            // Same flow as BarcodeReadsEvaluator, but without a try block of its own.
            string mssg = await TagsEvaluator(ascii_format); if (mssg != "")
            {
                Toaster.ShowToast(mssg);
            }
        }

        public void OnpageAppear()
        {
            try
            {
                // Enables the scanner and subscribes the handler, with the UPC-E0 and UPC-E1
                // options turned off. OnPageDisappear undoes both, so the two calls should be
                // paired once per appearance; a second subscription would handle each read twice.
                scanner.Enable();
                scanner.OnScanDataCollected += ScannedDataCollected;

                DWModels.DWScannerConfig config = new DWModels.DWScannerConfig
                {
                    IsUPCE0 = false,
                    IsUPCE1 = false
                };

                scanner.SetConfig(config);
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

        public void ScannedDataCollected(object sender, DWModels.StatusEventArgs a_status)
        {
            DWModels.Barcode _model = new DWModels.Barcode
            {
                Data = a_status.Data,
                Type = a_status.BarcodeType
            };

            // Only the data part of the read is evaluated; the barcode type is not used.
            BarcodeReadsEvaluator(_model.Data);

            Console.WriteLine("Barcode: " + _model.Data);
        }

        public void ScannedStatusChanged(object sender, string a_message)
        {
            try
            {
                string mssg = a_message;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public override void BcodeScan(object sender, DataOutputEvents bcode)
        {
            BarcodeModel _model = new BarcodeModel
            {
                Barcode = bcode.Data
            };

            // BarcodeReadsEvaluator is async void and returns at its first await, so the flag is
            // cleared before the lookup completes.
            this.IslistLoading = true;

            BarcodeReadsEvaluator(_model.Barcode);

            Console.WriteLine("Barcode: " + _model.Barcode);

            this.IslistLoading = false;
        }

        public override async void RFIDScan(object sender, DataOutputEvents c_status)
        {
            this.IslistLoading = true;

            RFIDModel _model = new RFIDModel
            {
                Data = c_status.Data,
                Length = c_status.Length,
                RSSI = c_status.RSSI
            };

            try
            {
                // Tag data is hex, so it is converted to ASCII text before matching against
                // tracking IDs.
                string ascii = HexAsciiConverter.HextoAscii(_model.Data);
                await TagsEvaluator(ascii);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            this.IslistLoading = false;
        }

        void AddOrUpdateTagData(CSLibrary.Structures.TagCallbackInfo info)
        {
            // Marshals the work to the UI thread, where the shared list is changed.
            Device.BeginInvokeOnMainThread(async () =>
            {
                string _epc = info.epc.ToString();
                try
                {
                    string ascii = HexAsciiConverter.HextoAscii(_epc);
                    await TagsEvaluator(ascii);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            });
        }

        public override void StateChangedEvent(object sender, CSLibrary.Events.OnStateChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                RFState _state = e.state;
                switch (_state)
                {
                    case RFState.IDLE:
                        // IDLE ends the wait that StopCSLInventory started, so TagInventoryEvent
                        // accepts tags again.
                        _waitingRFIDIdle = false;
                        uint ulMacError = Config.CSLConfig._reader.rfid.LastMacErrorCode;
                        // A zero code means no error. 0x309 gets its own warning, and any other
                        // code is shown as four hex digits.
                        if (ulMacError != 0)
                        {
                            if (ulMacError == 0x309) // 777 decimal
                            {
                                await Application.Current.MainPage.DisplayAlert("Warning!", "Too near to metal, please move CS108 away from metal and start inventory again.", "Ok");
                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert("Error", "Mac error : 0x" + Config.CSLConfig._reader.rfid.LastMacErrorCode.ToString("X4"), "Ok");
                            }
                        }
                        break;
                }
            });
        }

        public override void TagInventoryEvent(object sender, CSLibrary.Events.OnAsyncCallbackEventArgs e)
        {
            Console.WriteLine("Subscribe! Detector");
            // Only inventory callbacks are handled, and they are dropped after a stop until the
            // reader reports IDLE.
            if (e.type != CallbackType.TYPE_TAG_INVENTORY)
            {
                return;
            }

            if (_waitingRFIDIdle)
            {
                return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                // The counter cycles from 1 to 40 and then resets to 0, so the alert sound plays
                // on tags 1, 41, 81 and so on, and only when inventory sounds are enabled.
                _tagCount4BeepSound++;

                if (_tagCount4BeepSound == 1)
                {
                    if (Config.CSLConfig._config.RFID_InventoryAlertSound)
                    {
                        if (_newtagCount4BeepSound > 0)
                        {
                            DependencyService.Get<MelvaRix.Interface.ISystemSound>().SystemSound(3);
                        }
                        else
                        {
                            DependencyService.Get<MelvaRix.Interface.ISystemSound>().SystemSound(2);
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

        public override void HotKeys_OnKeyEvent(object sender, CSLibrary.Notification.HotKeyEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Page _page = new Page();
                Console.WriteLine("KeyDown Detected");
                // The title is set just above, so the switch always takes the "RFID Inventory"
                // case.
                _page.Title = "RFID Inventory";
                switch (_page.Title)
                {
                    case "RFID Inventory":
                        if (e.KeyCode == CSLibrary.Notification.Key.BUTTON)
                        {
                            if (e.KeyDown)
                            {
                                // _KeyDown makes repeated key-down events start the inventory only
                                // once, and the release stop it only once; the toggler stays
                                // disabled while the key is held.
                                if (!_KeyDown)
                                {
                                    StartCSLInventory();
                                }
                                _KeyDown = true;
                                this.IslistLoading = true;
                                this.IsTogglerEnable = false;
                            }
                            else
                            {
                                if (_KeyDown)
                                {
                                    StopCSLInventory();
                                }
                                _KeyDown = false;
                                this.IslistLoading = false;
                                this.IsTogglerEnable = true;
                            }
                        }
                        break;
                }
            });
        }

        void StartCSLInventory()
        {
            // _InventoryScanning makes a second start a no-op. Vibration needs both config flags
            // to be set.
            if (_InventoryScanning) { return; }

            _InventoryScanning = true;
            if (Config.CSLConfig._config.RFID_Vibration &&
                Config.CSLConfig._config.RFID_VibrationTag)
            {
                Config.CSLConfig._reader.barcode.VibratorOn(CSLibrary.BarcodeReader.VIBRATORMODE.INVENTORYON, Config.CSLConfig._config.RFID_VibrationTime);
            }
            Config.CSLConfig._reader.rfid.StartOperation(CSLibrary.Constants.Operation.TAG_RANGING);
        }

        void StopCSLInventory()
        {
            if (!_InventoryScanning) { return; }

            Config.CSLConfig._reader.rfid.StopOperation();
            // Set after the stop request so that tag callbacks still arriving are ignored until
            // the IDLE state event clears it.
            _waitingRFIDIdle = true;

            _InventoryScanning = false;
        }

        public override void Linkage_CaptureCompleted(object sender, CSLibrary.Barcode.BarcodeEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                switch (e.MessageType)
                {
                    // Only decoded barcode messages are handled; each one is evaluated and
                    // followed by a system sound.
                    case CSLibrary.Barcode.Constants.MessageType.DEC_MSG:
                        AddOrUpdateBarcodeData((CSLibrary.Barcode.Structures.DecodeMessage)e.Message);
                        DependencyService.Get<MelvaRix.Interface.ISystemSound>().SystemSound(1);
                        break;
                }
            });
        }

        void AddOrUpdateBarcodeData(CSLibrary.Barcode.Structures.DecodeMessage decodeInfo)
        {
            if (decodeInfo != null)
            {
                this.IslistLoading = true;
                BarcodeReadsEvaluator(decodeInfo.pchMessage);
            }
        }

        public override void BarcodeEvent(string barcode_data, string barcodeType)
        {
            BarcodeModel _model = new BarcodeModel
            {
                Barcode = barcode_data,
                Format = barcodeType
            };

            this.IslistLoading = true;

            BarcodeReadsEvaluator(_model.Barcode);

            Console.WriteLine("Barcode: " + _model.Barcode);

            this.IslistLoading = false;
        }

        public override async void TagReadEvent(Com.Zebra.Rfid.Api3.TagData[] myTags)
        {
            // A null array is treated as empty.
            foreach (var myTag in myTags ?? new Com.Zebra.Rfid.Api3.TagData[0])
            {
                Console.WriteLine("TagData: " + myTag.TagID);

                string tagid = myTag.TagID;
                if (tagid != null)
                {
                    try
                    {
                        // Zebra tag IDs are hex and are converted to ASCII text before evaluation,
                        // as in the other RFID paths.
                        string ascii = HexAsciiConverter.HextoAscii(tagid);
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
                    // Memory bank data from successful read operations is only written to the
                    // console.
                    if (myTag.MemoryBankData.Length > 0)
                    {
                        Console.Out.WriteLine(" Mem Bank Data " + myTag.MemoryBankData);
                    }
                }
            }
        }

        public override void HHTriggerEvent(bool pressed)
        {
            try
            {
                // Pressing the trigger starts the inventory and shows the loader; releasing it
                // stops both.
                if (pressed == true)
                {
                    this.IslistLoading = true; //Perform Loader
                    PerformInventory();
                }
                else
                {
                    this.IslistLoading = false;
                    StopInventory();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }

        /// <summary>
        /// Synchronized locks this instance, so a start and a stop on the same instance cannot run
        /// at the same time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void StopInventory()
        {
            try
            {
                BaseViewModel.rfidModel.StopInventory();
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
                BaseViewModel.rfidModel.PerformInventory();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
            }
        }
        #endregion
    }
}
