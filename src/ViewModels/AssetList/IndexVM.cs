/*
 * Drives a paged, filterable asset list screen. Search, refresh, filter messages and the modals'
 * reload messages all go through OnPullLoadRecords, which resets paging, loads one page through
 * LoadRecords and then recomputes page counts in LoadPaginationComponents. PageNavigator moves
 * between pages by shifting FilterProp.OffSet by PageSize and reloading only the page. Row
 * selection is a list of AssetIDs that checkbox events toggle and DeleteMultiRecord consumes. The
 * asset list, filter, selection and current item live in static fields, so every IndexVM instance
 * shares them, and MsgCenter and UnSubMsgCenter attach and detach the reload handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;
using MelvaRix.Interface.DA;
using MelvaRix.Abstract.VM;
using MelvaRix.Models.Tables;
using MelvaRix.Abstract;
using System.Collections.ObjectModel;
using MelvaRix.Utilities;
using MelvaRix.Models;
using System.Threading.Tasks;
using MelvaRix.Views.AssetList.Modal;
using CSLibrary;
using System.Linq;
using MelvaRix.ViewModels.AssetList.Modal;
using Xamarin.Forms.Internals;

namespace MelvaRix.ViewModels.AssetList
{
    public class IndexVM : Ab_IndexVM
    {


        #region FIELDS
        /// <summary>
        /// Data access service resolved once per instance from the Xamarin.Forms DependencyService.
        /// </summary>
        private ITblAssetListDA _tblAssetListDA = DependencyService.Get<ITblAssetListDA>();


        /// <summary>
        /// Static, like the list, filter and selection below: every instance shares these, and they
        /// outlive any one page, which is why ResetStatics exists.
        /// </summary>
        private static TblAsset _currentSelectedData;
        private static ObservableCollection<TblAsset> _assetList;
        private int _totalAssetCount;
        /// <summary>
        /// Offset of the last page, (page count - 1) * PageSize; PageNavigator compares
        /// FilterProp.OffSet with it to stop moving forward.
        /// </summary>
        private int _totalOffset;
        /// <summary>
        /// 1-based page number shown to the user, kept in step with FilterProp.OffSet by
        /// PageNavigator and reset to 1 on every full reload.
        /// </summary>
        private int _currentPage = 1;
        private bool _isCheckAllToggle;
        private ObservableCollection<int> _totalPages;
        private static FilterModel _filt = new FilterModel();
        private static List<int> _selectedAssets = new List<int>();
        #endregion

        public IndexVM()
        {
            // Only the first instance creates the shared list; later instances reuse whatever the
            // static field already holds.
            if (_assetList == null)
            {
                _assetList = new ObservableCollection<TblAsset>();
            }
        }

        public bool IsCheckAllToggle
        {
            get { return _isCheckAllToggle; }
            set
            {
                _isCheckAllToggle = value;

                // Pushes the new value to IsCheckAll on every loaded asset; SelectedAssets is not
                // changed here.
                if (this.AssetList != null)
                {
                    foreach (var asset in this.AssetList)
                    {
                        asset.IsCheckAll = value;
                    }
                }
                OnPropertyChanged("IsCheckAllToggle");
            }
        }
        public List<int> SelectedAssets
        {
            get { return _selectedAssets; }
            set
            {
                _selectedAssets = value;
                OnPropertyChanged("SelectedAssets");
            }
        }
        public TblAsset CurrentSelectedData
        {
            get { return _currentSelectedData; }
            set
            {
                _currentSelectedData = value;
                OnPropertyChanged("CurrentSelectedData");
            }
        }
        public ObservableCollection<TblAsset> AssetList
        {
            get { return _assetList; }
            set
            {
                _assetList = value;
                OnPropertyChanged("AssetList");
            }
        }
        public int TotalAssetCount
        {
            get { return _totalAssetCount; }
            set
            {
                _totalAssetCount = value;
                OnPropertyChanged("TotalAssetCount");
            }
        }
        public ObservableCollection<int> TotalPages
        {
            get { return _totalPages; }
            set
            {
                _totalPages = value;
                OnPropertyChanged("TotalPages");
            }
        }
        public FilterModel FilterProp
        {
            get { return _filt; }
            set
            {
                _filt = value;
                OnPropertyChanged("FilterProp");
            }
        }

        public int TotalOffsets
        {
            get { return _totalOffset; }
            set
            {
                _totalOffset = value;
                OnPropertyChanged("TotalOffsets");
            }
        }
        public int CurrentPage
        {
            get { return _currentPage; }
            set
            {
                _currentPage = value;
                OnPropertyChanged("CurrentPage");
            }
        }


        #region COMMANDS
        /// <summary>
        /// Submit Search Filter Command
        /// </summary>
        public ICommand SearchCommand
        {
            get
            {
                // Each getter call builds a new Command; the command parameter reaches
                // OnPullLoadRecords as the search keyword.
                return new Command(OnPullLoadRecords);
            }
        }

        public ICommand RegisterWithReaderCommand
        {
            get
            {
                return new Command(RegisterWithReader);
            }
        }

        public ICommand ImportCommand
        {
            get
            {
                return new Command(ImportModal);
            }
        }

        public ICommand RegisterOrEditCommand
        {
            get
            {
                return new Command(RegisterOrEdit);
            }
        }

        public ICommand ViewMultipleCommand
        {
            get
            {
                return new Command(ViewMultiple);
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                return new Command(
                    async () =>
                    {
                        // Passes the shared selection; DeleteMultiRecord asks for confirmation and
                        // reloads the list itself.
                        await DeleteMultiRecord(SelectedAssets);
                    });
            }
        }

        public ICommand OnPullRefreshCommand
        {
            get
            {
                return new Command(PullToRefresh);
            }
        }

        public ICommand PageNavigatorCommand
        {
            get
            {
                return new Command(PageNavigator);
            }
        }

        public ICommand AboutCommand
        {
            get
            {
                return new Command(AboutAsset);
            }
        }

        public ICommand InfoCommand
        {
            get
            {
                return new Command(AssetInfo);
            }
        }

        public ICommand FilteringCommand
        {
            get
            {
                return new Command(Filtering);
            }
        }

        public ICommand TappedListViewItemCommand
        {
            get
            {
                return new Command(OnTappedListItem);
            }
        }

        public ICommand CheckBoxCheckedCommand
        {
            get
            {
                return new Command(OnCheckBoxChecked);
            }
        }


        #endregion

        #region MODALS ACTION
        /// <summary>
        /// Removes exactly the five subscriptions that MsgCenter adds, so any message name or
        /// sender type added there needs a matching line here.
        /// </summary>
        public void UnSubMsgCenter()
        {
            MessagingCenter.Unsubscribe<RegisterVM>(this, "ReInitData");
            MessagingCenter.Unsubscribe<RegisterWithReaderVM>(this, "ReInitData");
            MessagingCenter.Unsubscribe<ImportCSVVM>(this, "ReInitData");
            MessagingCenter.Unsubscribe<FilterViewModel>(this, "FilterCollection");
            MessagingCenter.Unsubscribe<FilterViewModel>(this, "ClearFilter");
        }
        public void MsgCenter()
        {
            // This will get triggered once collection made CRUD operation.
            MessagingCenter.Subscribe<RegisterVM>(this, "ReInitData", sender =>
            {
                OnPullLoadRecords();
            });

            MessagingCenter.Subscribe<RegisterWithReaderVM>(this, "ReInitData", sender =>
            {
                OnPullLoadRecords();
            });

            MessagingCenter.Subscribe<ImportCSVVM>(this, "ReInitData", sender =>
            {
                OnPullLoadRecords();
            });
            // This will get triggered once collection made some filtering and clear filter.
            MessagingCenter.Subscribe<FilterViewModel>(this, "FilterCollection", sender =>
            {
                OnPullLoadRecords();
            });
            // A cleared filter replaces FilterProp with a fresh FilterModel instead of only
            // blanking the keyword.
            MessagingCenter.Subscribe<FilterViewModel>(this, "ClearFilter", sender =>
            {
                OnPullLoadRecords("Clear_Filter");
            });
        }
        #endregion

        #region METHODS
        public async Task LoadPaginationComponents()
        {
            try
            {

                // Counts with the same FilterProp used for the page query, so the page count
                // matches what LoadRecords can return.
                TotalAssetCount = await _tblAssetListDA.CountAssetsFiltered(FilterProp);
                FilterProp.OffSet = 0;
                //Round up any decimal
                var totalPageCount = (int)Math.Ceiling((double)TotalAssetCount / FilterProp.PageSize);

                // Example: 45 matches with PageSize 20 give ceil(2.25) = 3, so TotalPages is [1,
                // 2, 3]; zero matches give an empty list.
                TotalPages = new ObservableCollection<int>(Enumerable.Range(1, totalPageCount));

                // For the 3-page example this is 2 * 20 = 40, the offset of the last page.
                TotalOffsets = (TotalPages.Count - 1) * FilterProp.PageSize;

                // The result count is announced only when a branch or location filter is set.
                if (FilterProp.BranchID > 0 || FilterProp.LocationID > 0)
                {
                    Toaster.ShowToast($"{TotalAssetCount} result(s) found.");
                }
            }
            catch (Exception ex)
            {

                Toaster.ShowToast(ex.Message);
            }

        }
        public override async Task LoadRecords(object obj = null)
        {
            try
            {


                // Current item and selection are cleared before fetching, so IDs picked on the
                // previous page do not carry over.
                CurrentSelectedData = null;
                SelectedAssets = new List<int>();

                // PageNavigator only changes FilterProp.OffSet before calling this, so the page to
                // load is taken from FilterProp.
                var assetList = await _tblAssetListDA.GetData(FilterProp);
                this.AssetList = new ObservableCollection<TblAsset>(assetList);
                System.Console.WriteLine("Assets Loaded: " + AssetList.Count.ToString());
                // Set after the new list is assigned so the setter clears IsCheckAll on the
                // freshly loaded rows.
                IsCheckAllToggle = false;

            }
            catch (Exception ex)
            {

                FailedMsg(GetType().Name + " : " + ex.Message);
            }

        }

        //refresh list
        private void PullToRefresh()
        {
            // OnPullLoadRecords is async void and returns at its first await, so ResetData is sent
            // while the reload is still running.
            OnPullLoadRecords("Clear_Filter");
            MessagingCenter.Send<IndexVM>(this, "ResetData");

        }

        /// <summary>
        /// async void: callers cannot await it, and exceptions are handled inside. obj is read as a
        /// string: null blanks the keyword, "Clear_Filter" replaces the whole filter, and any other
        /// string becomes the wildcard keyword; a non-string parameter throws on the cast and ends
        /// in FailedMsg.
        /// </summary>
        public async void OnPullLoadRecords(object obj = null)
        {
            try
            {
                // IslistLoading is set back to false after the catch, so it is cleared on failure
                // as well.
                IslistLoading = true;
                await Task.Delay(1000);

                if (obj != null)
                {
                    if ((string)obj != "Clear_Filter")
                    {
                        FilterProp.WildCardKeyWord = (string)obj;
                    }
                    else
                    {
                        FilterProp = new FilterModel();
                    }
                }
                else
                {
                    FilterProp.WildCardKeyWord = string.Empty;
                }


                // Any new keyword or filter starts again from the first page.
                CurrentPage = 1;
                FilterProp.OffSet = 0;

                // Records load before pagination is recomputed; LoadPaginationComponents also sets
                // OffSet to 0 again.
                await LoadRecords();


                await LoadPaginationComponents();



            }
            catch (Exception ex)
            {

                FailedMsg(GetType().Name + " : " + ex.Message);
            }

            IslistLoading = false;

            return;
        }
        /// <summary>
        /// "0" steps back one page and any other string steps forward. Example with PageSize 20 and
        /// TotalOffsets 40: back from offset 20 gives offset 0 and page 1; forward from 20 gives
        /// offset 40 and page 3, after which forward only shows the last-page toast. Only
        /// LoadRecords runs, so page counts are not recomputed.
        /// </summary>
        async void PageNavigator(object obj)
        {
            //page 0 is to go back
            if (obj != null)
            {
                if ((string)obj == "0")
                {
                    if (FilterProp.OffSet != 0)
                    {
                        FilterProp.OffSet = FilterProp.OffSet - FilterProp.PageSize;
                        CurrentPage = CurrentPage - 1;
                        await LoadRecords();
                    }
                    else
                    {
                        Toaster.ShowToast("First page reached!");
                    }
                }
                else
                {
                    if (FilterProp.OffSet != TotalOffsets)
                    {
                        FilterProp.OffSet = FilterProp.OffSet + FilterProp.PageSize;
                        CurrentPage = CurrentPage + 1;
                        await LoadRecords();
                    }
                    else
                    {
                        Toaster.ShowToast("Last page reached!");
                    }
                }
            }
        }

        void OnTappedListItem(object sender)
        {
            try
            {
                // The command parameter must be the tapped ViewCell; anything else throws on the
                // cast and is shown as a toast.
                ViewCell selected_cell = (ViewCell)sender;
                var SelectedView = selected_cell.View;

                if (SelectedView != null)
                {
                    // The checkbox is looked up by name, so the cell template must name it
                    // CheckerBx.
                    var chb = selected_cell.FindByName<CheckBox>("CheckerBx");

                    if (chb != null)
                    {
                        if (chb.IsChecked)
                        {
                            chb.IsChecked = false;
                            // Only unchecking resets the background here; checking leaves the
                            // color unchanged.
                            SelectedView.BackgroundColor = Xamarin.Forms.Color.Default;
                        }
                        else
                        {
                            chb.IsChecked = true;
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }

        }
        void OnCheckBoxChecked(object sender)
        {
            try
            {
                // Expects a (CheckBox, checked) tuple; any other parameter is ignored.
                if (sender is Tuple<CheckBox, bool> data)
                {
                    var chb = data.Item1;
                    var isChecked = data.Item2;

                    // Both branches do the same thing. InvokeSelectedLocalID toggles membership,
                    // so the checked flag is not consulted, and a check followed by an uncheck of
                    // the same row cancel out.
                    if (isChecked)
                    {

                        var selectedAsset = (chb.BindingContext as TblAsset);

                        if (selectedAsset != null)
                        {
                            InvokeSelectedLocalID(selectedAsset.AssetID);
                        }
                    }
                    else
                    {
                        var selectedAsset = (chb.BindingContext as TblAsset);

                        if (selectedAsset != null)
                        {
                            InvokeSelectedLocalID(selectedAsset.AssetID);
                        }
                    }
                }



            }
            catch (Exception ex)
            {
                Toaster.ShowToast(GetType().Name + " VM Ex:" + ex.Message);
            }
        }
        /// <summary>
        /// Toggles LocalID in the shared selection. Example: with [3], a call with 3 gives [], and
        /// a later call with 5 gives [5]. The list is changed in place, so no SelectedAssets change
        /// notification is raised.
        /// </summary>
        public void InvokeSelectedLocalID(int LocalID)
        {
            try
            {
                bool ListContainsLocalID = SelectedAssets.Contains(LocalID);

                if (!ListContainsLocalID)
                {
                    SelectedAssets.Add(LocalID);
                }
                else
                {
                    SelectedAssets.Remove(LocalID);
                }
                System.Console.WriteLine("SelectedID's: " + SelectedAssets.Count.ToString());
            }
            catch (Exception ex)
            {

                Toaster.ShowToast(ex.Message);
            }
        }
        async public override void ImportModal()
        {
            try
            {
                #region modal limiter
                // ModalLimiter decides whether another modal may open; when it returns false
                // nothing is pushed, and the other modal commands use the same gate.
                bool isAllowed = await Toaster.ModalLimiter(0);
                if (isAllowed)
                {
                    await Application.Current.MainPage.Navigation.PushModalAsync(new ImportCSV(), false);
                }
                #endregion

            }
            catch (Exception ex)
            {

                Console.WriteLine(ex.Message);
            }
        }

        async public void Filtering()
        {
            #region modal limiter
            bool isAllowed = await Toaster.ModalLimiter(0);
            if (isAllowed)
            {
                /*FILTERING*/
                await Application.Current.MainPage.Navigation.PushModalAsync(new FilterModal(), false);
            }
            #endregion
        }
        async public override void RegisterOrEdit(object obj)
        {
            try
            {
                #region modal limiter
                bool isAllowed = await Toaster.ModalLimiter(0);
                if (isAllowed && obj != null)
                {
                    // The filter is reset before the editor opens, so the reload after saving
                    // starts unfiltered.
                    FilterProp = new FilterModel();
                    // "0" opens an empty form for a new asset; any other value edits
                    // CurrentSelectedData and needs it to be set.
                    if ((string)obj == "0")
                    {
                        await Application.Current.MainPage.Navigation.PushModalAsync(new RegisterOrEdit(null), false);
                    }
                    else
                    {
                        if (CurrentSelectedData != null)
                        {
                            await Application.Current.MainPage.Navigation.PushModalAsync(new RegisterOrEdit(CurrentSelectedData), false);

                        }
                        else
                        {
                            Toaster.ShowToast("No item selected");
                        }

                    }
                }
                #endregion


            }
            catch (Exception ex)
            {

                FailedMsg("Failed to load modal. Error: " + ex.Message);
            }

        }

        async public override void RegisterWithReader(object obj)
        {
            try
            {
                #region modal limiter
                bool isAllowed = await Toaster.ModalLimiter(0);
                if (isAllowed)
                {
                    // Unlike the other modals, this one is pushed with the default animation
                    // setting.
                    await Application.Current.MainPage.Navigation.PushModalAsync(new RegisterWithReader());

                }
                #endregion
            }
            catch (Exception ex)
            {

                FailedMsg("Failed to load modal. Error: " + ex.Message);
            }
        }
        async public void AboutAsset(object obj)
        {
            try
            {
                // Total and assigned counts come from two separate queries, and unassigned is
                // their difference. Example: 1200 total and 950 assigned show 1,200 / 950 / 250
                // with N0 group separators, which depend on the culture.
                var tot_asset = await _tblAssetListDA.GetTotalAssetCount(null);
                var tot_assigned_asset = await _tblAssetListDA.GetTotalAssignedAssetCount();

                var displayMsg = $"Total: {tot_asset:N0}\nAssigned: {tot_assigned_asset:N0}\nUnassigned: {tot_asset - tot_assigned_asset:N0}";
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Asset Info", displayMsg, "OK");


            }
            catch (Exception ex)
            {

                Toaster.ShowToast(ex.Message);
            }
        }
        async public void AssetInfo(object obj)
        {
            try
            {
                // Opened without the ModalLimiter check that the other modals use.
                await Application.Current.MainPage.Navigation.PushModalAsync(new Assetlist_about());


            }
            catch (Exception ex)
            {

                Toaster.ShowToast(ex.Message);
            }
        }
        private async void ViewMultiple()
        {

            var assets = await _tblAssetListDA.GetFilteredAssets(SelectedAssets);

        }
        /// <summary>
        /// Works on SelectedAssets rather than local_id. Returns true when nothing is selected or
        /// the user declines as well; returns false only after an exception.
        /// </summary>
        public async override Task<bool> DeleteMultiRecord(List<int> local_id)
        {
            try
            {
                if (SelectedAssets.Count > 0)
                {
                    var success = 0;
                    var failed = 0;


                    var userConfirmation = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Confirm Delete", $"Are you sure you want to delete selected {SelectedAssets.Count} item(s)?", "Yes", "No");
                    if (userConfirmation)
                    {
                        // The filter is reset so the reload after deleting shows the whole list
                        // from page 1.
                        FilterProp = new FilterModel();
                        // Deletes one ID at a time and keeps going after a failed delete, counting
                        // both outcomes.
                        foreach (var data in SelectedAssets)
                        {
                            var check = await _tblAssetListDA.DeleteData(data);
                            if (check)
                            {
                                success++;
                            }
                            else
                            {
                                failed++;
                            }
                        }
                        Toaster.ShowToast($"Finished! Success: {success}, failed: {failed}");
                        // Not awaited, because it is async void, so this method returns before the
                        // list is reloaded; the reload also replaces SelectedAssets with an empty
                        // list.
                        OnPullLoadRecords();
                    }
                }
                else
                {
                    Toaster.ShowToast("No item(s) selected!");
                }





                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                FailedMsg("Failed to launch remove page: " + ex.Message);
            }

            return await Task.FromResult(false);
        }

        #endregion



        /// <summary>
        /// Clears the shared selection and asset list in place, so the same collection instances
        /// stay bound; FilterProp and CurrentSelectedData are left as they are.
        /// </summary>
        public override Task<bool> ResetStatics()
        {
            try
            {
                SelectedAssets.Clear();
                AssetList.Clear();
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                FailedMsg("Reset Failed: " + ex.Message);
            }

            return Task.FromResult(false);
        }
    }
}
