/*
 * Runs the paged branch-area list: it loads a filtered page, builds the page list, and handles
 * paging, selection, deletion and the register, filter and import modals. The filter, the item
 * collection and the selected item are static, so every instance shares them and they persist
 * across navigation. OnPullLoadRecords is the main reload path: it adjusts the filter, resets to
 * page 1, loads records, then rebuilds pagination. MessagingCenter messages from the modals and
 * the filter view trigger that reload. Selection is a list of BranchAreaIDs that checkbox events
 * toggle and DeleteMultiRecord consumes.
 */
using MelvaRix.Abstract.VM;
using MelvaRix.Interface.DA;
using MelvaRix.Utilities;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.ViewModels.BranchArea.Modal;
using MelvaRix.Views.BranchArea.Modal;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Windows.Input;

namespace MelvaRix.ViewModels.BranchArea
{
    public class IndexVM : Ab_IndexVM
    {
        ITblBranchAreaDA _branchAreaDA = DependencyService.Get<ITblBranchAreaDA>();
        List<int> _selectedBranchAreas = new List<int>();
        /// <summary>
        /// Static, so it is shared with other instances; ResetStatics clears it in place.
        /// </summary>
        static ObservableCollection<TblBranchArea> _tblbranchAreas = new();
        /// <summary>
        /// Static filter carrying the keyword, IDs, PageSize and OffSet. Replacing it with a new
        /// FilterModel clears every filter at once.
        /// </summary>
        static FilterModel _filt = new FilterModel();
        static TblBranchArea _currentSelectedData;

        /// <summary>
        /// Page numbers 1..N, bound to the page picker.
        /// </summary>
        private ObservableCollection<int> _totalPages;

        private int _totalBranchAreaCount;

        /// <summary>
        /// 1-based page number, kept in step with FilterProp.OffSet by PageNavigator.
        /// </summary>
        private int _currentPage = 1;

        /// <summary>
        /// OffSet of the last page, which PageNavigator uses as its forward stop value.
        /// </summary>
        private int _totalOffset;

        private bool _isCheckAllToggle;

        public TblBranchArea CurrentSelectedData
        {
            get => _currentSelectedData;
            set
            {
                _currentSelectedData = value;
                OnPropertyChanged(nameof(CurrentSelectedData));
            }
        }

        public ObservableCollection<TblBranchArea> BranchAreas
        {
            get => _tblbranchAreas;
            set
            {
                _tblbranchAreas = value;
                OnPropertyChanged(nameof(BranchAreas));
            }
        }

        /// <summary>
        /// Setting the toggle pushes the same value into every loaded item's IsCheckAll, so the
        /// checkboxes on the page follow it.
        /// </summary>
        public bool IsCheckAllToggle
        {
            get => _isCheckAllToggle;
            set
            {
                _isCheckAllToggle = value;

                if (BranchAreas != null)
                {
                    foreach (var item in BranchAreas)
                    {
                        item.IsCheckAll = value;
                    }
                }

                OnPropertyChanged(nameof(IsCheckAllToggle));
            }
        }

        /// <summary>
        /// BranchAreaIDs currently checked. LoadRecords replaces this with an empty list, so
        /// selection does not survive a reload or a page change.
        /// </summary>
        public List<int> SelectedBranchAreas
        {
            get => _selectedBranchAreas;
            set
            {
                _selectedBranchAreas = value;
                OnPropertyChanged(nameof(SelectedBranchAreas));
            }
        }


        public int TotalBranchAreaCount
        {
            get => _totalBranchAreaCount;
            set
            {
                _totalBranchAreaCount = value;
                OnPropertyChanged(nameof(TotalBranchAreaCount));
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
            get => _filt; set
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

        public ICommand OnPullRefreshCommand => new Command(PullToRefresh);

        public ICommand SearchCommand => new Command(OnPullLoadRecords);

        public ICommand PageNavigatorCommand => new Command(PageNavigator);

        public ICommand CheckBoxCheckedCommand => new Command(OnCheckBoxChecked);

        public ICommand TappedListViewItemCommand => new Command(OnTappedListItem);

        /// <summary>
        /// The command hands SelectedBranchAreas to DeleteMultiRecord, which reads the same list
        /// again through the property.
        /// </summary>
        public ICommand DeleteCommand => new Command(async () => await DeleteMultiRecord(SelectedBranchAreas));

        public ICommand FilteringCommand => new Command(Filtering);

        public ICommand RegisterOrEditCommand => new Command(RegisterOrEdit);

        public ICommand ImportCommand => new Command(ImportModal);


        public void UnSubMsgCenter()
        {
            MessagingCenter.Unsubscribe<RegisterVM>(this, "ReInitData");
            MessagingCenter.Unsubscribe<ImportCSVVM>(this, "ReInitData");
            MessagingCenter.Unsubscribe<FilterViewModel>(this, "FilterCollection");
            MessagingCenter.Unsubscribe<FilterViewModel>(this, "ClearFilter");
        }
        /// <summary>
        /// Each subscription reloads from page 1, and "ClearFilter" also swaps in a blank filter.
        /// UnSubMsgCenter removes exactly these four subscriptions.
        /// </summary>
        public void MsgCenter()
        {
            MessagingCenter.Subscribe<RegisterVM>(this, "ReInitData", (sender) =>
            {
                OnPullLoadRecords();
            });
            MessagingCenter.Subscribe<ImportCSVVM>(this, "ReInitData", (sender) =>
            {
                OnPullLoadRecords();
            });
            MessagingCenter.Subscribe<FilterViewModel>(this, "FilterCollection", (sender) =>
            {
                OnPullLoadRecords();
            });
            MessagingCenter.Subscribe<FilterViewModel>(this, "ClearFilter", (sender) =>
            {
                OnPullLoadRecords("Clear_Filter");
            });
        }

        public async Task LoadPaginationComponents()
        {
            try
            {

                // Counts with the current filter, so the page totals match the filtered list.
                TotalBranchAreaCount = await _branchAreaDA.CountBranchAreasFiltered(FilterProp);

                // Pagination always rebuilds from the first page's offset.
                FilterProp.OffSet = 0;

                // Example: 23 matching areas with PageSize 10 gives Ceiling(2.3) = 3 pages,
                // TotalPages [1, 2, 3] and TotalOffsets 2 * 10 = 20. With 0 matches there are no
                // pages, and Max keeps TotalOffsets at 0.
                var TotalPaginationCntr = (int)Math.Ceiling((double)TotalBranchAreaCount / FilterProp.PageSize);

                TotalPages = new ObservableCollection<int>(Enumerable.Range(1, TotalPaginationCntr));

                TotalOffsets = Math.Max(TotalPages.Count - 1, 0) * FilterProp.PageSize;

                // The count toast appears only when filtering by branch or branch-area ID, not for
                // keyword searches.
                if (FilterProp.BranchID > 0 || FilterProp.BranchAreaID > 0)
                {
                    Toaster.ShowToast($"{TotalBranchAreaCount} result(s) found.");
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
                Console.WriteLine("EXECUTED------------------------");

                // Clears the selected item and the checked IDs, since they may refer to rows that
                // are no longer shown.
                CurrentSelectedData = null;
                SelectedBranchAreas = new();

                var records = await _branchAreaDA.GetBranchAreaData(FilterProp);

                BranchAreas = new ObservableCollection<TblBranchArea>(records);

                // Resets check-all after the new items are in place, which sets IsCheckAll to
                // false on each of them.
                IsCheckAllToggle = false;
            }
            catch (Exception ex)
            {
                FailedMsg(ex.Message);
            }
        }
        void PullToRefresh()
        {
            // Pull-to-refresh drops all filters, then sends "ResetData" for other listeners.
            OnPullLoadRecords("Clear_Filter");
            MessagingCenter.Send(this, "ResetData");
        }

        public async void OnPullLoadRecords(object obj = null)
        {
            try
            {
                IslistLoading = true;
                // The one-second delay keeps the loading indicator visible before the reload.
                await Task.Delay(1000);

                // obj selects the filter change. Null clears only the keyword, "Clear_Filter"
                // replaces the whole filter, and any other string becomes the search keyword. A
                // non-string argument fails the cast and lands in the catch.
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
                // Every reload starts at page 1 with offset 0.
                CurrentPage = 1;
                FilterProp.OffSet = 0;
                // this will load records to the list
                await LoadRecords();
                // then this will automatic load the page component
                await LoadPaginationComponents();
            }
            catch (Exception ex)
            {
                FailedMsg(GetType().Name + " : " + ex.Message);
            }

            // Runs after the catch as well, so the indicator is hidden whether the reload
            // succeeded or failed.
            IslistLoading = false;
        }

        async void PageNavigator(object obj)
        {
            if (obj != null)
            {
                // "0" moves back one page; any other non-null value moves forward.
                if ((string)obj == "0")
                {
                    // Offset 0 is the first page; otherwise the offset steps back by PageSize and
                    // the page reloads.
                    if (FilterProp.OffSet != 0)
                    {
                        FilterProp.OffSet -= FilterProp.PageSize;
                        CurrentPage -= 1;
                        await LoadRecords();
                    }
                    else
                    {
                        Toaster.ShowToast($"First page reached!");
                    }
                }
                else
                {
                    // Forward paging stops when OffSet equals TotalOffsets. With TotalOffsets 20
                    // and PageSize 10, offsets go 0, 10, 20, and the next tap shows the last-page
                    // toast. With zero or one page, TotalOffsets is 0, so forward immediately
                    // reports the last page.
                    if (FilterProp.OffSet != TotalOffsets)
                    {
                        FilterProp.OffSet += FilterProp.PageSize;
                        CurrentPage += 1;
                        await LoadRecords();
                    }
                    else
                    {
                        Toaster.ShowToast($"Last page reached!");
                    }
                }
            }
        }


        void OnTappedListItem(object sender)
        {
            try
            {
                // The command parameter is the tapped ViewCell; any other type throws and is shown
                // as a toast.
                ViewCell viewCell = (ViewCell)sender;

                if (viewCell.View != null)
                {

                    // Finds the checkbox named "CheckerBx" in the cell and flips it; unchecking
                    // also restores the cell's default background.
                    CheckBox checkBox = viewCell.FindByName<CheckBox>("CheckerBx");
                    if (checkBox != null)
                    {
                        if (checkBox.IsChecked)
                        {
                            checkBox.IsChecked = false;
                            viewCell.View.BackgroundColor = Color.Default;
                        }
                        else
                        {
                            checkBox.IsChecked = true;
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
                // Expects a Tuple of the CheckBox and its new checked state; any other parameter
                // is ignored.
                var tupleParam = sender as Tuple<CheckBox, bool>;

                if (tupleParam != null)
                {
                    var checkBox = tupleParam.Item1;                    // The CheckBox passed as the first element of the Tuple
                    bool isChecked = tupleParam.Item2;

                    // Both branches call InvokeSelectedLocalID, which toggles. Membership
                    // therefore follows the number of events, not isChecked: checking item 5 adds
                    // ID 5, and the next uncheck removes it.
                    if (isChecked)
                    {
                        var data = checkBox.BindingContext as TblBranchArea;
                        if (data != null)
                        {
                            InvokeSelectedLocalID(data.BranchAreaID);
                        }
                    }
                    else
                    {
                        var data = checkBox.BindingContext as TblBranchArea;
                        if (data != null)
                        {
                            InvokeSelectedLocalID(data.BranchAreaID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(GetType().Name + @"VM Ex:" + ex.Message);
            }
        }

        /// <summary>
        /// Toggles the ID in SelectedBranchAreas, adding it if absent and removing it if present,
        /// so the list holds no duplicates.
        /// </summary>
        public void InvokeSelectedLocalID(int LocalID)
        {
            try
            {
                var exist = SelectedBranchAreas.Contains(LocalID);
                if (!exist)
                {
                    SelectedBranchAreas.Add(LocalID);
                }
                else
                {
                    SelectedBranchAreas.Remove(LocalID);
                }
                Console.WriteLine("SelectedID's: " + SelectedBranchAreas.Count.ToString());
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }

        }
        public async override void ImportModal()
        {
            try
            {
                // Opens the import modal, without animation, only when ModalLimiter returns true
                // for the ImportCSV modal value.
                if (await Toaster.ModalLimiter((int)Toaster.Modals.ImportCSV))
                { 
                    await Application.Current.MainPage.Navigation.PushModalAsync(new ImportCSV(), false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        public async void Filtering()
        {
            // Uses the same ModalLimiter gate with the ImportCSV value, then opens the filter
            // modal.
            if (await Toaster.ModalLimiter((int)Toaster.Modals.ImportCSV))
            { 
                await Application.Current.MainPage.Navigation.PushModalAsync(new FilterModal(), false);
            }
        }
        public override async void RegisterOrEdit(object obj)
        {
            try
            {
                // obj "0" opens an empty register form. Any other value edits CurrentSelectedData,
                // and a "No item selected" toast appears when that is null. The filter is reset
                // before either case.
                if (await Toaster.ModalLimiter((int)Toaster.Modals.ImportCSV))
                { 
                    if (obj != null)
                    {
                        FilterProp = new FilterModel();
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
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// After confirmation, deletes the IDs in SelectedBranchAreas one by one, counting
        /// successes and failures. Returns true when nothing is selected or the user declines, and
        /// false only when an exception is caught.
        /// </summary>
        public async override Task<bool> DeleteMultiRecord(List<int> local_id)
        {
            try
            {
                if (SelectedBranchAreas.Count > 0)
                {
                    int success = 0, failed = 0;
                    if (await Application.Current.MainPage.DisplayAlert("Confirm Delete", $"Are you sure you want to delete selected {SelectedBranchAreas.Count} item(s)?", "Yes", "No"))
                    {
                        // The filter is cleared so the reload after deletion shows the full list
                        // from page 1.
                        FilterProp = new FilterModel();
                        foreach (var id in SelectedBranchAreas)
                        {
                            if (await _branchAreaDA.DeleteData(id))
                            {
                                success++;
                            }
                            else
                            {
                                failed++;
                            }
                        }

                        Toaster.ShowToast($"Finished! Success: {success}, failed: {failed}");

                        // Not awaited. The reload also empties SelectedBranchAreas through
                        // LoadRecords.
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
        /// Clears both lists in place; since BranchAreas is static, other instances see it empty
        /// too.
        /// </summary>
        public override Task<bool> ResetStatics()
        {
            try
            {
                SelectedBranchAreas.Clear();
                BranchAreas.Clear();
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
