/*
 * Collects assets scanned by barcode reader, RFID reader or camera into AssetCollection for the
 * current assignee, then inserts them all in one batch. Every read goes through TagsEvaluator.
 * IsExists uses TagDictionary of lower-cased tracking IDs to tell a repeat (SeenCount is
 * increased) from a new tag. A new tag is looked up at CurrentAssigneeLocID and added, or reported
 * as not found. FindAssigneeLocationID has to finish before scanning so lookups use the right
 * location. The dictionary, collection, assignee and location ID are static and shared by all
 * instances, and the clear and remove paths keep the dictionary in step with the collection.
 */
using MelvaRix.Config.CPL.Events;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MelvaRix.ViewModels.Assignment.Modal.AssignedItemTab
{
    public class RegisterWithReaderVM:BaseViewModel
    {
        ITblAssetAssignDetailsDA _tblAssignDetailsDA = DependencyService.Get<ITblAssetAssignDetailsDA>();

        /// <summary>
        /// Keys are lower-cased tracking IDs; a key is added before the asset lookup and removed
        /// again if the lookup finds nothing.
        /// </summary>
        static SortedDictionary<string, int> TagDictionary = new SortedDictionary<string, int>();

        static TblAssetAssign _currentAssignee;
        public TblAssetAssign CurrentAssignee
        {
            get { return _currentAssignee; }
            set { _currentAssignee = value; OnPropertyChanged(nameof(CurrentAssignee)); }
        }

        static int _currentAssigneeLocID;
        public int CurrentAssigneeLocID
        {
            get { return _currentAssigneeLocID; }
            set { _currentAssigneeLocID = value; OnPropertyChanged(nameof(CurrentAssigneeLocID)); }
        }

        /// <summary>
        /// Static, so scanned items stay in place across instances until cleared.
        /// </summary>
        static ObservableCollection<TblAssetAssignDetails> _assetCollection = new ObservableCollection<TblAssetAssignDetails>();
        public ObservableCollection<TblAssetAssignDetails> AssetCollection 
        { 
            get { return _assetCollection; } 
            set { _assetCollection = value; OnPropertyChanged(nameof(AssetCollection)); } 
        }

        public RegisterWithReaderVM()
        {
            
        }

        public ICommand ClearCollectionCommand => new Command(ClearCollection);
        public ICommand EditCollectionCommand => new Command(RemoveFromCollection);
        public ICommand SubmitFromReaderCommand => new Command(SubmitReads);

        /// <summary>
        /// Async void, so callers cannot wait for it; until it finishes, lookups use the previous
        /// static value, which is 0 at first.
        /// </summary>
        public async void FindAssigneeLocationID()
        {
            CurrentAssigneeLocID = await _tblAssignDetailsDA.GetAssigneeLocationID(CurrentAssignee.PersonnelID);
        }
        /// <summary>
        /// Builds new rows stamped with the current assignee's ID and the current time, copying
        /// only AssetID and Quantity from each scanned entry. It inserts them as one list, tells
        /// subscribers to reload with "ReInitData", and clears without asking, because a null
        /// confirm is not "True".
        /// </summary>
        private async void SubmitReads(object obj)
        {
            try
            {
                Toaster.LoaderPop();
                List<TblAssetAssignDetails> _lists = new List<TblAssetAssignDetails>();
                foreach(TblAssetAssignDetails source in AssetCollection)
                {
                    _lists.Add(new TblAssetAssignDetails()
                    {
                        AssetAssignID = CurrentAssignee.AssetAssignID,
                        AssetID = source.AssetID,
                        Quantity = source.Quantity,
                        DC = DateTime.Now,
                        DU = DateTime.Now
                    });
                }

                await _tblAssignDetailsDA.InsertListData(_lists);
                MessagingCenter.Send(this, "ReInitData");
                ClearCollection(null);
                Toaster.ModalPopper(2);
            }
            catch(Exception ex)
            {
                Toaster.ShowToast($"{this.GetType().Name} VM Ex: {ex.Message}");
            }
        }

        /// <summary>
        /// A confirm value of "True" shows a confirmation dialog first; any other value clears at
        /// once, and an empty collection is left as it is. Both structures are cleared together so
        /// old keys cannot mark new reads as repeats.
        /// </summary>
        public async void ClearCollection(object confirm)
        {
            try
            {
                if (AssetCollection.Count > 0)
                {
                    bool proceed = true;
                    if((string)confirm == "True")
                    {
                        proceed = await Application.Current.MainPage.DisplayAlert("Confirm action", "Clear current list?", "Yes", "Cancel");
                    }
                    if (proceed)
                    {
                        AssetCollection.Clear();
                        TagDictionary.Clear();
                    }

                }
            }
            catch(Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
        }

        /// <summary>
        /// Returns false for an unseen tag and registers it; returns true for a repeat and
        /// increases SeenCount on the matching entries. If an exception occurs, it logs it and
        /// returns true, so the tag is treated as already seen and is not looked up.
        /// </summary>
        private Task<bool> IsExists(string ascii_format)
        {
            try
            {
                bool havedata = TagDictionary.ContainsKey(ascii_format.ToLower());
                if (havedata == true)
                {

                    foreach (TblAssetAssignDetails item in AssetCollection)
                    {
                        if (item.TrackingID.ToLower() == ascii_format.ToLower())
                        {
                            //Repeated scan
                            item.SeenCount++;
                        }
                    }
                }
                else
                {
                    // The key is registered before the lookup awaits, so a second read of the same
                    // tag during the lookup counts as a repeat and is not added twice.
                    TagDictionary.Add(ascii_format.ToLower(), AssetCollection.Count);
                    return Task.FromResult(false);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Something wen't wrong: " + ex.Message);
            }
            return Task.FromResult(true);
        }
       
        /// <summary>
        /// TAG Evaluator - This method wil evaluate the tag and append into the collection
        /// </summary>
        /// <param name="ascii_format"></param>
        /// <returns></returns>
        public async Task<string> TagsEvaluator(string ascii_format)
        {
            try
            {
                // Reads can end with a newline; "ABC\n" becomes "ABC".
                string clean_tag = ascii_format.Replace("\n", "");

                if(!await IsExists(clean_tag))
                {
                    TblAsset asset = await _tblAssignDetailsDA.FindAssetByTrackingID(clean_tag, CurrentAssigneeLocID);

                    if (asset != null)
                    {
                        // Locks on the collection object while adding.
                        lock (AssetCollection)
                        {
                            AssetCollection.Add(new TblAssetAssignDetails()
                            {
                                TrackingID = asset.TrackingID,
                                AssetID = asset.AssetID,
                                AssetName = asset.AssetName,

                                SeenCount = 1,
                            });
                        }
                        
                    }
                    else
                    {
                        
                        // Removing the key lets a later read of the same tag try the lookup again.
                        if(TagDictionary.ContainsKey(clean_tag.ToLower()))
                        {
                            TagDictionary.Remove(clean_tag.ToLower());
                        }
                        return $"Not found! Barcode: {clean_tag}";
                    }
                }
                // An empty string means nothing to report; the barcode and camera paths show a
                // toast only for non-empty results.
                return "";
            }
            catch (Exception ex)
            {
                return (ex.Message);
            }
        }

        internal async void BarcodeReadsEvaluator(string barcode)
        {
            try
            {
                string res = await TagsEvaluator(barcode);
                if (res != "")
                {
                    Toaster.ShowToast(res);
                }
            }
            catch(Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

        }

        /// <summary>
        /// The entry is removed first; the toast depends only on whether its lower-cased tracking
        /// ID was still a key.
        /// </summary>
        private void RemoveFromCollection(object obj)
        {
            try
            {
                var tag = obj as TblAssetAssignDetails;
                if (tag != null)
                {
                    AssetCollection.Remove(tag);

                    if (TagDictionary.ContainsKey(tag.TrackingID.ToLower()))
                    {
                        TagDictionary.Remove(tag.TrackingID.ToLower());
                        Toaster.ShowToast("Remove success!");
                    }
                    else
                    {
                        Toaster.ShowToast("No item selected!");
                    }
                }
            }
            catch(Exception ex)
            {
                Toaster.ShowToast($"{this.GetType().Name} : " + ex.Message);
            }
        }

        /// <summary>
        /// Camera reads follow the same path as barcode reads, including the not-found toast.
        /// </summary>
        public async void CameraEvaluator(string ascii_format)
        {
            string res = await TagsEvaluator(ascii_format);
            if (res != "")
            {
                Toaster.ShowToast(res);
            }
        }

        #region RFID and Barcode Scanner

        /// <summary>
        /// BarcodeReadsEvaluator is async void, so this method carries on at its first await and
        /// clears the loading flag before the lookup completes.
        /// </summary>
        public override void BcodeScan(object sender, DataOutputEvents bcode)
        {
            BarcodeModel barcode = new BarcodeModel()
            {
                Barcode = bcode.Data
            };
            IslistLoading = true;
            BarcodeReadsEvaluator(barcode.Barcode);
            System.Console.WriteLine("Barcode: " + barcode.Barcode);
            IslistLoading = false;
        }

        /// <summary>
        /// The hex payload is converted to ASCII before it is checked. The result text is thrown
        /// away, so an unknown RFID tag shows no toast, and because the call is awaited the loading
        /// flag covers the lookup.
        /// </summary>
        public async override void RFIDScan(object sender, DataOutputEvents c_status)
        {
            IslistLoading = true;
            RFIDModel rfid = new RFIDModel()
            {
                Data = c_status.Data,
                Length = c_status.Length,
                RSSI = c_status.RSSI
            };
            try
            {
                string ascii_tag = HexAsciiConverter.HextoAscii(rfid.Data);
                await TagsEvaluator(ascii_tag);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
            IslistLoading = false;
        }
        #endregion
    }
}
