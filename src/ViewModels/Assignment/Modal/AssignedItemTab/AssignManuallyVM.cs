/*
 * Lets the user pick unassigned assets at the current assignee's location, a page at a time with
 * an optional search, and then either create new assignment-detail rows for them or swap them
 * one-for-one for previously assigned assets. OnPullLoadRecords resets the search and paging,
 * loads one page through LoadRecords and then recomputes the page count through
 * LoadPaginationComponents. PageNavigator then steps Offset by PageSize. Checkbox and tap events
 * toggle assets in and out of SelectedAssets, which every page load empties. SaveOrReplace sends
 * the selection to SaveNew or Replace. CurrentAssignee must be set before any load, and it is held
 * in a static field along with ToReplaceAssetID and IsNavigated, so all instances share them.
 */
using MelvaRix.Abstract;
using MelvaRix.Interface.DA;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Linq;
using System.Windows.Input;

namespace MelvaRix.ViewModels.Assignment.Modal.AssignedItemTab
{
    public class AssignManuallyVM:Ab_Toaster
    {
        /// <summary>
        /// Both data-access objects are resolved through DependencyService when the instance is
        /// created; the paging, counting and saving queries below all go through the assign-details
        /// one.
        /// </summary>
        ITblAssetListDA _tblAssetListDA = DependencyService.Get<ITblAssetListDA>();
        ITblAssetAssignDetailsDA _tblAssigneeDetailsDA = DependencyService.Get<ITblAssetAssignDetailsDA>();

        #region "Properties"
        /// <summary>
        /// Static backing field, so every instance reads the same assignee, but only the instance
        /// whose setter runs raises PropertyChanged.
        /// </summary>
        private static TblAssetAssign _currentAssignee;
        public TblAssetAssign CurrentAssignee
        {
            get { return _currentAssignee; }
            set { _currentAssignee = value; OnPropertyChanged(nameof(CurrentAssignee)); }
        }

        private int _totalAssetCount = 0;
        /// <summary>
        /// Row offset of the page now shown; it starts at 0 and moves in steps of PageSize.
        /// </summary>
        private int _offset = 0;
        /// <summary>
        /// Offset of the last page, so that PageNavigator knows when to stop moving forward.
        /// </summary>
        private int _totalOffset = 0;
        private ObservableCollection<int> _totalPages;
        ObservableCollection<TblAsset> _assetList = new ObservableCollection<TblAsset>();
        List<TblAsset> _selectedAssets = new List<TblAsset>();

        /// <summary>
        /// Static list of asset IDs to be replaced; Replace pairs entry i with SelectedAssets[i] by
        /// position.
        /// </summary>
        static List<int> _toreplace_asset_id = new List<int>();

        private string _searchstr;
        private bool _isCheckAllToggle;
        private static int _isNavigated;

        /// <summary>
        /// Setting this writes the same IsCheckAll value onto every item of the current page only;
        /// LoadRecords sets it back to false after each load.
        /// </summary>
        public bool IsCheckAllToggle 
        {
            get { return _isCheckAllToggle; } 
            set 
            { 
                _isCheckAllToggle = value;
                if(AssetList != null)
                {
                    foreach(TblAsset item in AssetList)
                    {
                        item.IsCheckAll = value;
                    };
                }

                OnPropertyChanged(nameof(IsCheckAllToggle));
            } 
        }
        public List<int> ToReplaceAssetID 
        { 
            get { return _toreplace_asset_id; } 
            set { _toreplace_asset_id = value; OnPropertyChanged(nameof(ToReplaceAssetID)); }
        }
        public ObservableCollection<TblAsset> AssetList
        {
            get { return _assetList; }
            set { _assetList = value;OnPropertyChanged(nameof(AssetList)); }
        }
        public List<TblAsset> SelectedAssets
        {
            get { return _selectedAssets; }
            set { _selectedAssets = value;OnPropertyChanged(nameof(SelectedAssets)); }
        }
        public string SearchStr { 
            get { return _searchstr; } 
            set { _searchstr = value; OnPropertyChanged(nameof(SearchStr)); }
        }
        public int TotalAssetCount { 
            get { return _totalAssetCount; } 
            set { _totalAssetCount = value; OnPropertyChanged(nameof(TotalAssetCount)); }
        }

        public ObservableCollection<int> TotalPages { 
            get { return _totalPages; } 
            set { _totalPages = value; OnPropertyChanged(nameof(TotalPages)); } 
        }

        /// <summary>
        /// Rows per query; it sets both the page count and the step PageNavigator adds to or takes
        /// from Offset.
        /// </summary>
        private int _pageSize = 10;
        public int PageSize { 
            get { return _pageSize; } 
            set { _pageSize = value; OnPropertyChanged(nameof(PageSize)); } 
        }

        public int Offset { 
            get { return _offset; } 
            set { _offset = value; OnPropertyChanged(nameof(Offset)); }
        }

        /// <summary>
        /// Example: 23 assets with PageSize 10 gives 3 pages, so this is (3-1)*10 = 20.
        /// </summary>
        public int TotalOffsets 
        { 
            get { return _totalOffset; } 
            set { _totalOffset = value; OnPropertyChanged(nameof(TotalOffsets)); }
        }
        private int _currentPage = 1;
        public int CurrentPage { get { return _currentPage; } 
            set { _currentPage = value; OnPropertyChanged(nameof(CurrentPage)); }
        }

        /// <summary>
        /// Also backed by a static field, so its value is shared across instances.
        /// </summary>
        public int IsNavigated
        {
            get { return _isNavigated; } 
            set 
            { 
                _isNavigated = value; 
                OnPropertyChanged(nameof(IsNavigated));
            }
        }
        #endregion

        #region "Commands"
        /// <summary>
        /// Each read of these properties builds a new Command. Search and pull-to-refresh share one
        /// handler, whose parameter is the search text, or null to clear the search.
        /// </summary>
        public ICommand SearchCommand => new Command(OnPullLoadRecords);
        public ICommand OnPullRefreshCommand => new Command(OnPullLoadRecords);
        public ICommand PageNavigatorCommand => new Command(PageNavigator);
        public ICommand TappedListViewItemCommand => new Command(OnTappedListItem);
        public ICommand CheckBoxCheckedCommand => new Command(OnCheckBoxChecked);
        public ICommand SaveDataCommand => new Command(SaveOrReplace);

        /// <summary>
        /// Counts the matching unassigned assets, resets Offset and rebuilds the page list.
        /// Example: 23 assets / 10 = 2.3, rounded up to 3, gives pages 1,2,3 and TotalOffsets 20. A
        /// count of 0 gives an empty page list and TotalOffsets 0. CurrentPage is not touched here,
        /// and exceptions reach the caller.
        /// </summary>
        public async Task LoadPaginationComponents()
        {
            TotalAssetCount = await _tblAssigneeDetailsDA.GetTotalUnAssignedAssetsCount(CurrentAssignee.LocationID, SearchStr);
            Offset = 0;
            int totalpage = (int)Math.Ceiling(((double)TotalAssetCount / (double)PageSize));
            TotalPages = new ObservableCollection<int>(Enumerable.Range(1, totalpage));

            TotalOffsets = (TotalPages.Count > 0 ? (TotalPages.Count-1) * PageSize : 0);
        }
        public async Task LoadRecords(object obj = null)
        {
            try
            {
                // The selection is thrown away on every load, so checked assets do not carry over
                // when the page changes.
                SelectedAssets = new List<TblAsset>();
                // Fetches one page using the same location and search filter that the count uses;
                // a null CurrentAssignee throws here and ends in the catch below.
                List<TblAsset> assets = await _tblAssigneeDetailsDA.GetUnAssignedAssets(CurrentAssignee.LocationID, PageSize, Offset, SearchStr);
                AssetList = new ObservableCollection<TblAsset>(assets); ;

                // Clears check-all, which also resets IsCheckAll on the items just loaded.
                IsCheckAllToggle = false;
            }
            catch(Exception ex)
            {
                string ins_method = nameof(LoadRecords);
                FailedMsg($"{this.GetType().Name} VM in {ins_method} Ex: {ex.Message}");
            }   
        }

        /// <summary>
        /// The parameter must be a string or null; any other type throws an InvalidCastException,
        /// which the catch reports.
        /// </summary>
        public async void OnPullLoadRecords(object obj = null)
        {
            try
            {
                IslistLoading = true;
                // The loading flag stays on for at least half a second before the query starts.
                await Task.Delay(500);

                if (obj != null)
                {
                    SearchStr = (string)obj;
                }
                else
                {
                    SearchStr = null;
                }

                // Page 1 and offset 0 are set before the load, so the first page is fetched; the
                // counts are rebuilt afterwards.
                CurrentPage = 1;
                Offset = 0;
                await LoadRecords();

                await LoadPaginationComponents();
                
            }
            catch(Exception ex)
            {
                string ins_method = nameof(OnPullLoadRecords);
                FailedMsg($"{this.GetType().Name} VM in {ins_method} Ex: {ex.Message}");
            }
            // Sits outside the try, so the loading flag is cleared on failure too.
            IslistLoading = false;
        }

        /// <summary>
        /// A parameter of "0" moves back one page; any other non-null string moves forward one
        /// page.
        /// </summary>
        private async void PageNavigator(object obj)
        {
            if(obj != null)
            {
                if ((string)obj == "0")
                {
                    // Offset 0 means the first page. Example: Offset 20 with PageSize 10 becomes
                    // 10, and CurrentPage goes from 3 to 2.
                    if(Offset != 0)
                    {
                        Offset -= PageSize;
                        CurrentPage -= 1;
                        await LoadRecords();
                    }
                    else
                    {
                        Toaster.ShowToast("First page reached!");
                    }
                    
                }
                else
                {
                    // Moving forward uses exact equality with the last page's offset. With 23
                    // assets, Offset goes 0 to 10 to 20 and then stops.
                    if(Offset != TotalOffsets)
                    {
                        Offset += PageSize;
                        CurrentPage += 1;
                        await LoadRecords();
                    }
                    else
                    {
                        Toaster.ShowToast("Last page reached!");
                    }
                    
                }
            }
            
        }

        /// <summary>
        /// The sender must be a ViewCell holding a CheckBox named "CheckerBx". A tap flips that
        /// box, and unchecking also resets the cell's background; a cast failure is shown as a
        /// toast.
        /// </summary>
        private void OnTappedListItem(object sender)
        {
            try
            {
                var viewCell = (ViewCell)sender;
                if (viewCell.View != null)
                {
                    var s = viewCell.FindByName<CheckBox>("CheckerBx");
                    if(s != null)
                    {
                        if (s.IsChecked == true)
                        {
                            s.IsChecked = false;
                            viewCell.View.BackgroundColor = Color.Default;
                        }
                        else
                        {
                            s.IsChecked = true;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
        }

        /// <summary>
        /// Expects a Tuple of the CheckBox and its new state. Both branches toggle the asset the
        /// same way, so whether it is added or removed depends on SelectedAssets and not on the
        /// reported state.
        /// </summary>
        private void OnCheckBoxChecked(object sender)
        {
            try
            {
                Tuple<CheckBox, bool> checkbox_src = sender as Tuple<CheckBox, bool>;
                if (checkbox_src != null)
                {
                    var checkbox = checkbox_src.Item1;
                    var isChecked = checkbox_src.Item2;

                    if (isChecked == true)
                    {
                        TblAsset asset = checkbox.BindingContext as TblAsset;
                        if (asset != null)
                        {
                            InvokeSelectedAssetID(asset);
                        }
                    }
                    else
                    {
                        TblAsset asset = checkbox.BindingContext as TblAsset;
                        if (asset != null)
                        {
                            InvokeSelectedAssetID(asset);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Toaster.ShowToast($"{this.GetType().Name} VM Ex:{ex.Message}");
            }  
        }

        /// <summary>
        /// Adds the asset if List.Contains (which uses the type's Equals) does not find it, and
        /// removes it if it does, so two calls cancel out.
        /// </summary>
        public void InvokeSelectedAssetID(TblAsset asset)
        {
            try
            {
                bool isAlreadyExist = SelectedAssets.Contains(asset);
                if (!isAlreadyExist)
                {
                    SelectedAssets.Add(asset);
                }
                else
                {
                    SelectedAssets.Remove(asset);
                }
                System.Console.WriteLine("Selected Assets: " + SelectedAssets.Count);
            }
            catch(Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
        }

        /// <summary>
        /// The parameter is cast to int: 0 saves new assignments, and any other value runs Replace.
        /// </summary>
        private void SaveOrReplace(object obj)
        {
            if((int)obj == 0)
            {
                SaveNew();
            }
            else
            {
                Replace();
            }
        }

        /// <summary>
        /// Nothing happens, and no message is shown, when CurrentAssignee is null.
        /// </summary>
        private async void SaveNew()
        {
            try
            {
                int success = 0;
                // Starts at the full selection size, so failed - success counts every asset not
                // saved, including any skipped once the limit stops the loop.
                int failed = SelectedAssets.Count;

                if(CurrentAssignee != null)
                {
                    Toaster.LoaderPop();
                    foreach (var item in SelectedAssets)
                    {
                        // The limit is checked again before each insert, so rows added earlier in
                        // this loop count toward it. Example: 5 selected with the limit reached
                        // after 3 gives "Saved:3, failed:2".
                        if(await _tblAssigneeDetailsDA.IsLimitReached(CurrentAssignee?.AssetAssignID??0))
                        {
                            Toaster.LimitReached($"Remove some records of this assignee to assign again. Saved:{success}, failed:{failed - success}");
                            break;
                        }
                        else
                        {
                            // Each selected asset becomes one detail row with quantity 1, not
                            // returned, and with both timestamps set to local now.
                            TblAssetAssignDetails tbl = new TblAssetAssignDetails()
                            {
                                AssetAssignID = CurrentAssignee.AssetAssignID,
                                AssetID = item.AssetID,
                                TrackingID = item.TrackingID,
                                Quantity = 1,
                                IsReturn = false,
                                DC = DateTime.Now,
                                DU = DateTime.Now
                            };
                            // A false result from CreateOrUpdate leaves success unchanged, so that
                            // asset is counted as failed.
                            if (await _tblAssigneeDetailsDA.CreateOrUpdate(tbl))
                            {
                                success++;
                            }
                        }

                    }
                    Toaster.ModalPopper(2);

                    // Reports the totals after the loader modal has been closed.
                    TransEvaluator(success, failed - success);
                }
                
            }
            catch(Exception ex)
            {
                string ins_method = nameof(SaveNew);
                Toaster.PopModal();
                FailedMsg($"{this.GetType().Name} VM in {ins_method} Ex: {ex.Message}");
            }
            
        }

        /// <summary>
        /// The number of assets selected must equal the number of IDs to replace. Pairing is by
        /// position, so the order in which assets were checked decides which old asset each one
        /// replaces.
        /// </summary>
        private async void Replace()
        {
            try
            {
                int success = 0;
                int failed = 0;

                List<int> _uploadsuccessid = new List<int>();
                

                if (ToReplaceAssetID.Count == SelectedAssets.Count)
                {
                    Toaster.LoaderPop();
                    for (int i = 0; i < ToReplaceAssetID.Count; i++)
                    {
                        // Each pair is sent separately, so a failed pair does not stop the rest;
                        // success and failed add up to the list length.
                        bool res = await _tblAssigneeDetailsDA.ReplaceAssignedAsset(ToReplaceAssetID[i], SelectedAssets[i].AssetID);
                        if (!res)
                        {
                            failed++;
                        }
                        else
                        {
                            success++;
                            _uploadsuccessid.Add(SelectedAssets[i].AssetID);
                        }
                    }
                    Toaster.ModalPopper(2);
                    TransEvaluator(success, failed);
                }
                else if(ToReplaceAssetID.Count < SelectedAssets.Count)
                {
                    Toaster.ShowToast($"Selected asset(s) are greater than expected item(s)");
                }
                else
                {
                    // Example: 3 IDs to replace with 2 selected gives "Please select: 1 more
                    // asset(s) to proceed!".
                    int diff = ToReplaceAssetID.Count - SelectedAssets.Count;
                    Toaster.ShowToast($"Please select: {diff} more asset(s) to proceed!");
                }
                
            }
            catch (Exception ex)
            {
                string ins_method = nameof(Replace);
                // Closes the loader modal that may have been opened before the exception.
                Toaster.PopModal();
                FailedMsg($"{this.GetType().Name} VM in {ins_method} Ex: {ex.Message}");
            }
        }

        #endregion
    }
}
