/*
 * Drives a paged, filterable list of asset-condition records. It asks the ITblAssetConditionDA
 * data-access service for one page of rows and for the filtered total, and it tracks which rows
 * are ticked for bulk delete. Every reload goes through OnPullLoadRecords: it sets the filter,
 * goes back to page 1, calls LoadRecords for the rows and then LoadPaginationComponents for the
 * page list. The list, the selection, the selected item and the filter are kept in static fields,
 * so all IndexVM instances share them, and FilterViewModel relies on this when it writes
 * FilterProp through its own instance. MessagingCenter messages from the register, import and
 * filter view models start reloads once MsgCenter has run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MelvaRix.Abstract.VM;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.AssetCondition.Modal;
using MelvaRix.Views.AssetCondition.Modal;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.AssetCondition
{
    public class IndexVM : Ab_IndexVM
    {
        private ITblAssetConditionDA _tblAssetConditionDA = Xamarin.Forms.DependencyService.Get<ITblAssetConditionDA>();
        /// <summary>
        /// Static, like the selection, selected item and filter below, so these values outlive a
        /// single IndexVM and any instance reads and writes the same ones.
        /// </summary>
        private static ObservableCollection<TblAssetCondition> _assetConditions;
        private ObservableCollection<int> _totalPages;
        private static List<int> _selectedAssetConditions = new List<int>();
        private static TblAssetCondition _currentSelectedData;
        private int _totalAssetConditionCount;
        /// <summary>
        /// Holds the OffSet value of the last page; PageNavigator compares against it to stop
        /// paging forward.
        /// </summary>
        private int _totalOffset;
        private bool _isCheckAllToggle;
        /// <summary>
        /// Because _filt is static, the IndexVM that FilterViewModel creates for itself sets the
        /// same filter that this page then loads with.
        /// </summary>
        private static FilterModel _filt = new FilterModel();
        /// <summary>
        /// CurrentPage is 1-based and only shown to the user; PageNavigator moves it in step with
        /// FilterProp.OffSet.
        /// </summary>
        private int _currentPage = 1;

        #region
        public bool IsCheckAllToggle
        {
            get => _isCheckAllToggle;

            // Pushes the value onto the IsCheckAll of each loaded row; it does not add ids to or
            // remove ids from SelectedAssetConditions.
            set
            {
                _isCheckAllToggle = value;
                if (AssetConditions != null)
                {
                    foreach (var item in AssetConditions)
                    {
                        item.IsCheckAll = value;
                    }
                }
                OnPropertyChanged(nameof(IsCheckAllToggle));
            }
        }
        #endregion

        public List<int> SelectedAssetConditions
        {
            get => _selectedAssetConditions;
            set
            {
                _selectedAssetConditions = value;
                OnPropertyChanged(nameof(SelectedAssetConditions));
            }
        }
        public TblAssetCondition CurrentSelectedData
        {
            get => _currentSelectedData;
            set
            {
                _currentSelectedData = value;
                OnPropertyChanged(nameof(CurrentSelectedData));
            }
        }
        public ObservableCollection<TblAssetCondition> AssetConditions
        {
            get => _assetConditions;
            set
            {
                _assetConditions = value;
                OnPropertyChanged(nameof(AssetConditions));
            }
        }
        public int TotalAssetConditionCount
        {
            get => _totalAssetConditionCount;
            set
            {
                _totalAssetConditionCount = value;
                OnPropertyChanged(nameof(TotalAssetConditionCount));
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

        #region Commands
        /// <summary>
        /// Each getter builds a new Command, so the view gets a fresh instance each time it reads
        /// one.
        /// </summary>
        public ICommand SearchCommand => new Xamarin.Forms.Command(OnPullLoadRecords);
        public ICommand OnPullRefreshCommand => new Xamarin.Forms.Command(PullToRefresh);
        public ICommand ImportCommand => new Xamarin.Forms.Command(ImportModal);
        public ICommand FilteringCommand => new Xamarin.Forms.Command(Filtering);
        public ICommand RegisterOrEditCommand => new Xamarin.Forms.Command(RegisterOrEdit);
        public ICommand DeleteCommand => new Xamarin.Forms.Command(async () => await DeleteMultiRecord(SelectedAssetConditions));
        public ICommand PageNavigatorCommand => new Xamarin.Forms.Command(PageNavigator);
        public ICommand TappedListViewItemCommand => new Xamarin.Forms.Command(OnTappedListItem);
        public ICommand CheckBoxCheckedCommand => new Xamarin.Forms.Command(OnCheckBoxChecked);
        #endregion

        /// <summary>
        /// Removes the four subscriptions that MsgCenter adds.
        /// </summary>
        public void UnSubMsgCenter()
        {
            MessagingCenter.Unsubscribe<RegisterVM>(this, "ReInitData");
            MessagingCenter.Unsubscribe<ImportCSVVM>(this, "ReInitData");
            MessagingCenter.Unsubscribe<FilterViewModel>(this, "FilterCollection");
            MessagingCenter.Unsubscribe<FilterViewModel>(this, "ClearFilter");
        }

        /// <summary>
        /// ReInitData (after a register or import) and FilterCollection reload with the current
        /// filter and an empty keyword. ClearFilter reloads with a brand-new FilterModel.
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
            // The total is counted with the same filter as the rows, so the page list matches the
            // filtered set.
            TotalAssetConditionCount = await _tblAssetConditionDA.CountAssetConditionsFiltered(FilterProp);
            FilterProp.OffSet = 0;
            // For example, 45 rows with PageSize 10 gives 4.5, which is rounded up to 5 pages.
            int _totalPage = (int)Math.Ceiling((double)TotalAssetConditionCount / FilterProp.PageSize);

            TotalPages = new ObservableCollection<int>(Enumerable.Range(1, _totalPage));
            // With 5 pages and PageSize 10, the last page starts at offset 40. With zero rows the
            // page list is empty and TotalOffsets is 0.
            TotalOffsets = TotalPages.Count > 0 ? (TotalPages.Count - 1) * FilterProp.PageSize : 0;

            // Shows the result count only when a date or description filter is set, not for a
            // keyword search alone.
            if (FilterProp.DateTimeFrom != null || FilterProp.DateTimeTo != null || FilterProp.Description?.Length > 0)
            {
                Toaster.ShowToast($"{TotalAssetConditionCount} result(s) found.");
            }
        }
        /// <summary>
        /// Loads the page that FilterProp describes; callers set FilterProp.OffSet beforehand. Each
        /// load clears the selected item and the ticked ids, so a selection never carries over to
        /// another page.
        /// </summary>
        public override async Task LoadRecords(object obj = null)
        {
            try
            {
                Console.WriteLine("EXECUTED------------------------");
                CurrentSelectedData = null;
                this.SelectedAssetConditions = new List<int>();
                var result = await this._tblAssetConditionDA.GetAssetConditionData(FilterProp);

                AssetConditions = new ObservableCollection<TblAssetCondition>(result);
                // Runs after the new collection is set, so the setter clears IsCheckAll on the new
                // rows.
                this.IsCheckAllToggle = false;
            }
            catch (Exception ex)
            {
                // On failure the selection has already been cleared, but AssetConditions keeps its
                // previous rows.
                FailedMsg("Failed to load data: " + ex.Message);
            }
        }

        //Call back commands
        private void PullToRefresh()
        {
            // OnPullLoadRecords waits one second before it touches FilterProp. So ResetData is
            // sent and handled first, and the Clear_Filter branch then replaces the null that
            // FilterViewModel's handler writes into the shared filter.
            OnPullLoadRecords("Clear_Filter");
            MessagingCenter.Send(this, "ResetData");
        }

        /// <summary>
        /// obj is a search keyword, the "Clear_Filter" sentinel, or null. Because the method is
        /// async void, callers cannot await it. Exceptions are caught, and IslistLoading is cleared
        /// afterwards in either case.
        /// </summary>
        public async void OnPullLoadRecords(object obj = null)
        {
            try
            {
                this.IslistLoading = true;
                await Task.Delay(1000);
                if (obj != null)
                {
                    // A non-string obj makes this cast throw; the exception is reported by the
                    // catch below.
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
                    // The null path empties only the keyword and keeps any date or description
                    // filter; FilterCollection relies on this.
                    FilterProp.WildCardKeyWord = string.Empty;
                }

                // The offset goes back to 0 before LoadRecords, so a reload always shows the first
                // page.
                this.CurrentPage = 1;
                this.FilterProp.OffSet = 0;
                await this.LoadRecords();

                await LoadPaginationComponents();

            }

            catch (Exception ex)
            {
                FailedMsg(this.GetType().Name + " : " + ex.Message);
            }

            this.IslistLoading = false;
        }

        /// <summary>
        /// "0" means previous page and any other string means next page. With PageSize 10 and
        /// TotalOffsets 40, the valid offsets are 0, 10, 20, 30 and 40; Next at 40 shows a toast
        /// instead. The equality test depends on OffSet staying a multiple of PageSize counted from
        /// 0.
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
                    }
                    else
                    {
                        Toaster.ShowToast("First page reached!");
                        return;
                    }
                }
                else
                {
                    // With no rows TotalOffsets is 0, so Next reports the last page straight away.
                    if (FilterProp.OffSet != TotalOffsets)
                    {
                        FilterProp.OffSet += FilterProp.PageSize;
                        CurrentPage += 1;
                    }
                    else
                    {
                        Toaster.ShowToast("Last page reached!");
                        return;
                    }
                }

                // Changing page reloads through LoadRecords, which also clears the ticked ids.
                await this.LoadRecords();
            }
        }
        /// <summary>
        /// sender must be a ViewCell; any other type fails the cast, and the catch shows the error
        /// as a toast. A tap toggles the row's checkbox named CheckerBx, and only unchecking resets
        /// the row background.
        /// </summary>
        private void OnTappedListItem(object sender)
        {
            try
            {
                //Get value is the reason for this operation.
                //If you do DataBinding to IsChecked, it'll change the state of checkbox temporarily.
                Xamarin.Forms.ViewCell view = (Xamarin.Forms.ViewCell)sender;
                if (view.View != null)
                {
                    var checkBox = view.FindByName<CheckBox>("CheckerBx");
                    if (checkBox != null)
                    {
                        if (checkBox.IsChecked)
                        {
                            checkBox.IsChecked = false;
                            view.View.BackgroundColor = Color.Default;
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
        /// <summary>
        /// Expects a Tuple of the checkbox and its new state. Both branches toggle the row's id, so
        /// the id's membership flips on every event whatever the flag says. It stays in step only
        /// if this runs once per real change of the box.
        /// </summary>
        private void OnCheckBoxChecked(object sender)
        {
            try
            {
                if (sender is Tuple<Xamarin.Forms.CheckBox, bool> senderCheckBox)
                {
                    var currentCheckBox = senderCheckBox.Item1;
                    bool senderChecked = senderCheckBox.Item2;
                    if (senderChecked == true)
                    {
                        if (currentCheckBox.BindingContext is TblAssetCondition assetCondition)
                        {
                            this.InvokeSelectedLocalID(assetCondition.AssetConditionID);
                        }
                    }
                    else
                    {
                        if (currentCheckBox.BindingContext is TblAssetCondition assetCondition)
                        {
                            this.InvokeSelectedLocalID(assetCondition.AssetConditionID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(this.GetType().Name + " VM Ex:" + ex.Message);
            }
        }
        /// <summary>
        /// Toggles membership, so the list never holds duplicates. For example, with [3, 7], id 7
        /// gives [3], and id 5 then gives [3, 5].
        /// </summary>
        public void InvokeSelectedLocalID(int LocalID)
        {
            try
            {
                bool isFound = this.SelectedAssetConditions.Contains(LocalID);

                if (!isFound)
                {
                    this.SelectedAssetConditions.Add(LocalID);
                }
                else
                {
                    this.SelectedAssetConditions.Remove(LocalID);
                }

                Console.WriteLine("SelectedID's: " + this.SelectedAssetConditions.Count.ToString());
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
        }

        // Modal
        public override async void ImportModal()
        {
            try
            {
                // Each modal opener first asks Toaster.ModalLimiter and opens nothing when it
                // returns false.
                bool IsAllowed = await Toaster.ModalLimiter();
                if (IsAllowed)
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
            bool IsAllowed = await Toaster.ModalLimiter();
            if (IsAllowed)
            {
                await Application.Current.MainPage.Navigation.PushModalAsync(new FilterModal(), false);
            }
        }
        /// <summary>
        /// "0" opens an empty form for a new record, and any other string edits
        /// CurrentSelectedData. A non-string obj throws on the cast, and the exception is written
        /// to the console.
        /// </summary>
        public override async void RegisterOrEdit(object obj)
        {
            try
            {
                bool IsAllowed = await Toaster.ModalLimiter();
                if (IsAllowed && obj != null)
                {
                    string operation = (string)obj;
                    // The shared filter is reset before the form opens, so the reload sent as
                    // ReInitData after a save shows the unfiltered list.
                    FilterProp = new FilterModel();
                    if (operation == "0")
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
            catch (Exception ex)
            {

                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Works on SelectedAssetConditions. After confirmation it deletes one id at a time and
        /// counts how many deletes succeed and how many fail. It returns true even when nothing is
        /// selected or the user cancels, and false only when an exception is caught.
        /// </summary>
        public override async Task<bool> DeleteMultiRecord(List<int> local_id)
        {
            try
            {
                if (this.SelectedAssetConditions.Count > 0)
                {
                    int success = 0, failed = 0;
                    bool confirm = await Application.Current.MainPage.DisplayAlert("Confirm Delete", $"Are you sure you want to delete selected {this.SelectedAssetConditions.Count} item(s)?", "Yes", "No");
                    if (confirm)
                    {
                        // Resetting the filter before deleting makes the reload that follows show
                        // the full list.
                        FilterProp = new FilterModel();
                        foreach (var data in SelectedAssetConditions)
                        {
                            var result = await _tblAssetConditionDA.DeleteData(data);
                            if (result)
                            {
                                success++;
                            }
                            else
                            {
                                failed++;
                            }
                        }
                        Toaster.ShowToast($"Finished! Success: {success}, failed: {failed}");
                        // Not awaited, because OnPullLoadRecords is async void, so this method
                        // returns before the reload finishes; the reload then replaces the
                        // selection list.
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
        /// Clears the shared collections in place. If AssetConditions is null, the exception is
        /// caught and the method returns false.
        /// </summary>
        public override Task<bool> ResetStatics()
        {
            try
            {
                this.SelectedAssetConditions.Clear();
                this.AssetConditions.Clear();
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
