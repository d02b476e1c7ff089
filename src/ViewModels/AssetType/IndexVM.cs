/*
 * Drives a paged, filterable list of asset types. Commands and message-center events funnel into
 * OnPullLoadRecords, which resets the filter and page, then calls LoadRecords to fetch the current
 * page and LoadPaginationComponents to count matches and build the page list. The filter,
 * selection list, loaded collection and current selection are static, so every instance reads and
 * writes the same values. The filter modal relies on this by assigning FilterProp on its own
 * instance. MsgCenter must be called for reload events to arrive, and UnSubMsgCenter removes those
 * subscriptions.
 */
using MelvaRix.Abstract.VM;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.AssetType.Modal;
using MelvaRix.Views.AssetType.Modal;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.AssetType
{
    public class IndexVM : Ab_IndexVM
    {
        #region Utilities
        /// <summary>
        /// Static, so a FilterModel assigned through any instance's FilterProp is the one the next
        /// load uses; ResetData can set it to null until a Clear_Filter reload replaces it.
        /// </summary>
        private static FilterModel _filt = new FilterModel();
        #endregion
 
        #region Services
        private ITblAssetTypeDA _tblAssetTypeDA = DependencyService.Get<ITblAssetTypeDA>(DependencyFetchTarget.GlobalInstance);

        #endregion

        #region Permissions

        #endregion

        #region Fields
        private int _currentPage = 1;
        /// <summary>
        /// IDs of ticked rows, shared by all instances and emptied on every LoadRecords.
        /// </summary>
        private static List<int> _selectedAssetTypes = new List<int>();
        private static ObservableCollection<TblAssetType> _assetTypes;
        private ObservableCollection<int> _totalPages;
        private static TblAssetType _currentSelectedData;
        private int _totalAssetTypeCount;
        /// <summary>
        /// Offset of the last page, the value PageNavigator stops at when moving forward.
        /// </summary>
        private int _totalOffset;
        private bool _isCheckAllToggle;
        #endregion

        #region Properties
        /// <summary>
        /// Setting this pushes the same value to IsCheckAll on every loaded row; when AssetTypes is
        /// null only the flag changes.
        /// </summary>
        public bool IsCheckAllToggle
        {
            get => _isCheckAllToggle; set
            {
                _isCheckAllToggle = value;

                if (AssetTypes != null)
                    foreach (var x in AssetTypes)
                    {
                        x.IsCheckAll = value;
                    }

                OnPropertyChanged(nameof(IsCheckAllToggle));
            }
        }
        public List<int> SelectedAssetTypes
        {
            get => _selectedAssetTypes; set
            {
                _selectedAssetTypes = value;
                OnPropertyChanged(nameof(SelectedAssetTypes));
            }
        }
        public TblAssetType CurrentSelectedData
        {
            get => _currentSelectedData; set
            {
                _currentSelectedData = value;
                OnPropertyChanged(nameof(CurrentSelectedData));
            }
        }

        public ObservableCollection<TblAssetType> AssetTypes
        {
            get => _assetTypes; set
            {
                _assetTypes = value;
                OnPropertyChanged(nameof(AssetTypes));
            }
        }
        public int TotalAssetTypeCount
        {
            get => _totalAssetTypeCount;
            set
            {
                _totalAssetTypeCount = value;
                OnPropertyChanged(nameof(TotalAssetTypeCount));
            }
        }
        public ObservableCollection<int> TotalPages
        {
            get => _totalPages;
            set
            {
                _totalPages = value;
                OnPropertyChanged(nameof(TotalPages));
            }
        }

        public FilterModel FilterProp
        {
            get => _filt;
            set
            {
                _filt = value;
                OnPropertyChanged(nameof(FilterProp));
            }
        }
        public int TotalOffsets
        {
            get => _totalOffset;
            set
            {
                _totalOffset = value;
                OnPropertyChanged(nameof(TotalOffsets));
            }
        }

        public int CurrentPage
        {
            get => _currentPage;
            set
            {
                _currentPage = value;
                OnPropertyChanged(nameof(CurrentPage));
            }
        }


        #endregion

        #region Icommands
        /// <summary>
        /// Each getter returns a new Command; the search text passed as the parameter becomes the
        /// wildcard keyword in OnPullLoadRecords.
        /// </summary>
        public ICommand SearchCommand => new Command(OnPullLoadRecords);
        public ICommand OnPullRefreshCommand => new Command(PullToRefresh);
        public ICommand ImportCommand => new Command(ImportModal);
        public ICommand FilteringCommand => new Command(Filtering);
        public ICommand RegisterOrEditCommand => new Command(RegisterOrEdit);
        public ICommand DeleteCommand => new Command(async () => await DeleteMultiRecord(SelectedAssetTypes));
        public ICommand PageNavigatorCommand => new Command(PageNavigator);
        public ICommand TappedListViewItemCommand => new Command(OnTappedListItem);
        public ICommand CheckBoxCheckedCommand => new Command(OnCheckBoxChecked);
        #endregion

        #region Invokers
        /// <summary>
        /// Removes the subscriptions MsgCenter made for this instance so its reload handlers stop
        /// running.
        /// </summary>
        public void UnSubMsgCenter()
        {
            MessagingCenter.Unsubscribe<RegisterVM>(this, "ReInitData");
            MessagingCenter.Unsubscribe<ImportCSVVM>(this, "ReInitData");

            MessagingCenter.Unsubscribe<FilterViewModel>(this, "FilterCollection");
            MessagingCenter.Unsubscribe<FilterViewModel>(this, "ClearFilter");

        }

        public void MsgCenter()
        {

            // Saves from the register and CSV import modals and filter submission all reload with
            // a null argument, which keeps the filter fields but empties the wildcard keyword.
            MessagingCenter.Subscribe<RegisterVM>(this, "ReInitData", (sender) =>
            {
                OnPullLoadRecords();
            });

            MessagingCenter.Subscribe<ImportCSVVM>(this, "ReInitData", (sender) =>
            {
                OnPullLoadRecords();
            });

            MessagingCenter.Subscribe<FilterViewModel>(this, "FilterCollection", sender =>
            {
                OnPullLoadRecords();
            });

            // Passing Clear_Filter makes the reload replace FilterProp with a fresh FilterModel.
            MessagingCenter.Subscribe<FilterViewModel>(this, "ClearFilter", sender =>
            {       
                 OnPullLoadRecords("Clear_Filter");
            });

        }
        /// <summary>
        /// Counts matches for the current filter, then derives the page list. Example: 23 matches
        /// with PageSize 10 gives ceil(2.3) = 3 pages, TotalPages [1, 2, 3] and TotalOffsets (3 -
        /// 1) * 10 = 20; zero matches gives an empty page list and TotalOffsets 0.
        /// </summary>
        public async Task LoadPaginationComponents()
        {
            TotalAssetTypeCount = await _tblAssetTypeDA.CountAssetTypeFiltered(FilterProp);

            FilterProp.OffSet = 0;
            int totalPagess = (int)Math.Ceiling((double)this.TotalAssetTypeCount / FilterProp.PageSize);
            TotalPages = new ObservableCollection<int>(Enumerable.Range(1, totalPagess));
            TotalOffsets = TotalPages.Count > 0 ? (TotalPages.Count - 1) * FilterProp.PageSize : 0;

            // The result-count toast appears only when a date or description filter is set, not
            // for keyword-only searches.
            if (FilterProp.DateTimeFrom.HasValue || FilterProp.DateTimeTo.HasValue || FilterProp.Description?.Length > 0)
                Toaster.ShowToast($"{TotalAssetTypeCount} result(s) found.");

        }
        #endregion

        #region Utilities
        /// <summary>
        /// Loads one page at FilterProp's current offset and drops any selection, since selected
        /// IDs belong to the rows being replaced; if the fetch fails the previous collection stays
        /// and FailedMsg reports it.
        /// </summary>
        public override async Task LoadRecords(object obj = null)
        {

            try
            {
           
                Console.WriteLine("EXECUTED------------------------");
                CurrentSelectedData = null;

                SelectedAssetTypes = new List<int>();
                var resultsFiltered = await _tblAssetTypeDA.GetAssetTypeData(FilterProp);
                AssetTypes = new ObservableCollection<TblAssetType>(resultsFiltered);

                // Set after the new collection is assigned, so the false value also reaches
                // IsCheckAll on each new row.
                IsCheckAllToggle = false;
             

            }
            catch (Exception ex)
            {
                FailedMsg($"Failed to load data: {ex.Message}");
            }
        }
        /// <summary>
        /// OnPullLoadRecords returns at its first await, so ResetData goes out during the
        /// one-second delay; a subscribed filter modal then nulls the shared filter, and the
        /// reload, resuming afterwards, replaces it with a new FilterModel before loading.
        /// </summary>
        private void PullToRefresh()
        {
            OnPullLoadRecords("Clear_Filter");

            MessagingCenter.Send<IndexVM>(this, "ResetData");
        }
        /// <summary>
        /// Sets filter state from the argument, returns to page 1 and reloads the page and the
        /// pagination data. Null clears only the keyword, Clear_Filter replaces the whole
        /// FilterModel, and any other string becomes the keyword; a non-string argument fails the
        /// cast and is reported through FailedMsg. IslistLoading is cleared after either outcome.
        /// </summary>
        public async void OnPullLoadRecords(object obj = null)
        {
            try
            {
             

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

                CurrentPage = 1;
                FilterProp.OffSet = 0;
                await LoadRecords();

                // Runs after LoadRecords, so the list is filled before the count query finishes.
                await LoadPaginationComponents();
            }
            catch (Exception ex)
            {
                FailedMsg($"{GetType().Name} : {ex.Message}");
            }
            IslistLoading = false;
        }

        /// <summary>
        /// Argument "0" moves back one page and any other non-null value moves forward; each step
        /// shifts OffSet by PageSize and CurrentPage by one. Example with PageSize 10 and
        /// TotalOffsets 20: forward from offset 10 goes to 20, and another forward press at 20
        /// shows the last-page toast.
        /// </summary>
        private async void PageNavigator(object obj)
        {
            if (obj != null)
            {

                if ((string)obj == "0")
                {
                    if (FilterProp.OffSet != 0)
                    {
                        FilterProp.OffSet -= FilterProp.PageSize;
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
                    // Uses equality, so forward movement stops only when the offset lands exactly
                    // on TotalOffsets.
                    if (FilterProp.OffSet != TotalOffsets)
                    {
                        FilterProp.OffSet += FilterProp.PageSize;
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
        #endregion

        #region Functions
        /// <summary>
        /// Toggles the checkbox named CheckerBx inside the tapped cell; unchecking also restores
        /// the cell's default background. A sender that is not a ViewCell fails the cast and the
        /// message is toasted.
        /// </summary>
        private void OnTappedListItem(object sender)
        {
            try
            {
                var cell = (Xamarin.Forms.ViewCell)sender;
                if (cell.View != null)
                {
                    var checkbox = cell.FindByName<CheckBox>("CheckerBx");

                    if (checkbox != null)
                    {
                        if (checkbox.IsChecked)
                        {
                            checkbox.IsChecked = false;
                            cell.View.BackgroundColor = Color.Default;
                        }
                        else
                        {
                            checkbox.IsChecked = true;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
        }
        /// <summary>
        /// Expects a Tuple of the checkbox and its new state; both states toggle the bound row's
        /// ID, so each change event flips that ID's membership in SelectedAssetTypes once. Other
        /// sender or binding types are ignored.
        /// </summary>
        private void OnCheckBoxChecked(object sender)
        {
            try
            {

                if (sender is Tuple<CheckBox, bool> data)
                {
                    var checkBox = data.Item1;
                    var isChecked = data.Item2;

                    if (isChecked)
                    {
                        if (checkBox.BindingContext is TblAssetType assetType)
                        {
                            InvokeSelectedLocalID(assetType.AssetTypeID);
                        }
                    }
                    else
                    {
                        if (checkBox.BindingContext is TblAssetType assetType)
                        {
                            InvokeSelectedLocalID(assetType.AssetTypeID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Toaster.ShowToast($"{GetType().Name} VM Ex:{ex.Message}");
            }
        }

        /// <summary>
        /// Adds the ID if absent and removes it if present, so this path never stores duplicates.
        /// </summary>
        public void InvokeSelectedLocalID(int LocalID)
        {
            try
            {
                var isExist = SelectedAssetTypes.Contains(LocalID);

                if (!isExist)
                {
                    SelectedAssetTypes.Add(LocalID);
                }
                else
                {
                    SelectedAssetTypes.Remove(LocalID);
                }


                Console.WriteLine("SelectedID's: " + SelectedAssetTypes.Count.ToString());

            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
        }
        /// <summary>
        /// ModalLimiter(0) gates opening; when it returns false nothing is pushed, and errors are
        /// only written to the console.
        /// </summary>
        public override async void ImportModal()
        {

            try
            {
                bool AllowAccess = await Toaster.ModalLimiter(0);

                if (AllowAccess)
                    await Application.Current.MainPage.Navigation.PushModalAsync(new Views.AssetType.Modal.ImportCSV(), false);
            }
            catch (Exception ex)
            {

                Console.WriteLine(ex.Message);
            }
        }
        public async void Filtering()
        {
            bool AllowAccess = await Toaster.ModalLimiter(0);
            if (AllowAccess)
                await Application.Current.MainPage.Navigation.PushModalAsync(new FilterModal(), false);

        }

        /// <summary>
        /// Argument "0" opens the modal for a new record; any other string opens it for
        /// CurrentSelectedData, or toasts when nothing is selected. A null argument or a refused
        /// ModalLimiter does nothing.
        /// </summary>
        public override async void RegisterOrEdit(object obj)
        {
            try
            {
                bool AllowAccess = await Toaster.ModalLimiter(0); ;
                if (AllowAccess && obj != null)
                {
                    string addOrEdit = (string)obj;

                    // The shared filter is reset before the modal opens, so the ReInitData reload
                    // after saving runs unfiltered.
                    FilterProp = new FilterModel();
                    if (addOrEdit == "0")
                    {
                        await Application.Current.MainPage.Navigation.PushModalAsync(new RegisterOrEdit(null), false);
                    }
                    else if (CurrentSelectedData != null)
                    {
                        await Application.Current.MainPage.Navigation.PushModalAsync(new RegisterOrEdit(CurrentSelectedData), false);
                    }
                    else
                    {
                        Toaster.ShowToast("No item selected");
                    }
                }


            }

            catch (Exception ex)
            {

                Console.WriteLine(ex.Message);

            }
        }

        /// <summary>
        /// After confirmation deletes each ID in SelectedAssetTypes one at a time, counting
        /// successes and failures, then resets the filter and starts a reload without awaiting it.
        /// Returns true whenever no exception occurs, including when nothing is selected or the
        /// user answers No.
        /// </summary>
        public override async Task<bool> DeleteMultiRecord(List<int> local_id)
        {
            try
            {
                if (SelectedAssetTypes.Count > 0)
                {
                    int success = 0;
                    int failed = 0;

                    bool confirm_result = await Application.Current.MainPage.DisplayAlert("Confirm Delete",
                        $"Are you sure you want to delete selected {SelectedAssetTypes.Count} item(s)?", "Yes", "No");

                    if (confirm_result)
                    {
                        FilterProp = new FilterModel();
                        foreach (var id in SelectedAssetTypes)
                        {
                            bool isSuccess = await _tblAssetTypeDA.DeleteData(id);

                            if (isSuccess)
                            {
                                success += 1;
                            }
                            else
                            {
                                failed += 1;
                            }
                        }

                        Toaster.ShowToast($"Finished! Success: {success}, failed: {failed}");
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

        /// <summary>
        /// Empties the shared selection and loaded list in place; if AssetTypes is still null the
        /// clear throws and the method returns false.
        /// </summary>
        public override Task<bool> ResetStatics()
        {
            try
            {
                SelectedAssetTypes.Clear();
                AssetTypes.Clear();

                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                FailedMsg("Reset Failed: " + ex.Message);
            }
            return Task.FromResult(false);
        }
      
        #endregion
    }
}
