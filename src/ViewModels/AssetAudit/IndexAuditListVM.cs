/*
 * Pages through the asset audit detail records of one selected audit taker, with search,
 * multi-select delete and modal screens for scanning, missing assets and record info. The current
 * taker arrives through MessagingCenter from IndexAuditTakerVM once MsgCenter has subscribed.
 * OnPullLoadRecords resets to page one, then LoadRecords fetches one page using PageSize, Offset
 * and SearchStr, and LoadPaginationComponents recomputes the page list and last offset.
 * PageNavigator moves Offset by PageSize between 0 and TotalOffsets. The list, the taker, the
 * selected record, the selected ids and the navigation flag are static, so every instance of this
 * class shares them.
 */
using MelvaRix.Abstract;
using MelvaRix.Interface.DA;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.AssetAudit;
using MelvaRix.Views.AssetAudit.Modal.AuditListTab;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.AssetAudit
{
    /// <summary>
    /// View model for the audit list tab. Toaster, FailedMsg and IslistLoading are used here but
    /// not declared in this class, so they come from Ab_Toaster or its bases.
    /// </summary>
    public class IndexAuditListVM : Ab_Toaster
    {
        #region Variables

        #region Interfaces
        /// <summary>
        /// Resolved from DependencyService when the instance is built, so each view model holds its
        /// own reference to whatever implementation is registered.
        /// </summary>
        private ITblAssetAuditDetailsDA _tbltakerdetailsDA = DependencyService.Get<ITblAssetAuditDetailsDA>();
        #endregion

        #region Ints
        /// <summary>
        /// Serves as both the number of rows per page and the step by which Offset moves.
        /// </summary>
        private int _pageSize = 10;
        /// <summary>
        /// One-based page number, kept in step with Offset: it changes by one whenever Offset
        /// changes by PageSize.
        /// </summary>
        private int _currentPage = 1;
        #endregion

        #region Models
        /// <summary>
        /// Static, so records loaded by one instance remain visible to a new one until LoadRecords
        /// replaces the collection.
        /// </summary>
        private static ObservableCollection<TblAssetAuditDetails> _takerDetailslist;
        private static TblAssetAuditDetails _currenSelectedData;
        private static TblAssetAudit _currentSelectedTakerData;
        #endregion

        #region Object
        private string _searchstr;
        private int _totalAuditorCount;
        private int _offset;
        private int _totalOffset;
        private ObservableCollection<int> _totalPages;
        private bool _isCheckAllToggle;
        /// <summary>
        /// Set to 1 when a page move starts and back to 0 only when a boundary is hit. A successful
        /// move leaves it at 1.
        /// </summary>
        private static int _isNavigated;
        /// <summary>
        /// Holds AssetAuditDetailsID values toggled through the check boxes. It is replaced by an
        /// empty list on every LoadRecords, so selections never carry across pages or searches.
        /// </summary>
        private static List<int> _selectedAssets = new List<int>();
        /// <summary>
        /// lastCell and prev_color let the next tap restore the previously highlighted cell to its
        /// own colour.
        /// </summary>
        private ViewCell lastCell;
        private Color prev_color;
        #endregion

        #endregion

        public IndexAuditListVM()
        {
            // Creates the list only when it is still null, so records already loaded by another
            // instance are not wiped.
            if (_takerDetailslist == null)
            {
                _takerDetailslist = new ObservableCollection<TblAssetAuditDetails>();
            }
        }

        #region Properties
        public TblAssetAudit CurrentSelectedTakerData
        {
            get => _currentSelectedTakerData;
            set
            {
                _currentSelectedTakerData = value;
                OnPropertyChanged("CurrentSelectedTakerData");
            }
        }

        /// <summary>
        /// Setting this pushes the same value into IsCheckAll on every item of the current list. It
        /// does not touch SelectedAssets.
        /// </summary>
        public bool IsCheckAllToggle
        {
            get => _isCheckAllToggle;
            set
            {
                _isCheckAllToggle = value;
                if (TakerDetailsList != null)
                {
                    foreach (var item in TakerDetailsList)
                    {
                        item.IsCheckAll = value;
                    }
                }
                OnPropertyChanged("IsCheckAllToggle");
            }
        }

        public int IsNavigated
        {
            get => _isNavigated;
            set
            {
                _isNavigated = value;
                OnPropertyChanged("IsNavigated");
            }
        }

        public ObservableCollection<TblAssetAuditDetails> TakerDetailsList
        {
            get => _takerDetailslist;
            set
            {
                _takerDetailslist = value;
                OnPropertyChanged("TakerDetailsList");
            }
        }

        public TblAssetAuditDetails CurrentSelectedData
        {
            get => _currenSelectedData;
            set
            {
                _currenSelectedData = value;
                OnPropertyChanged("CurrentSelectedData");
            }
        }

        public string SearchStr
        {
            get => _searchstr;
            set
            {
                _searchstr = value;
                OnPropertyChanged("SearchStr");
            }
        }

        public List<int> SelectedAssets
        {
            get => _selectedAssets;
            set
            {
                _selectedAssets = value;
                OnPropertyChanged("SelectedAssets");
            }
        }

        public int TotalAuditorCount
        {
            get => _totalAuditorCount;
            set
            {
                _totalAuditorCount = value;
                OnPropertyChanged("TotalAuditorCount");
            }
        }

        public ObservableCollection<int> TotalPages
        {
            get => _totalPages;
            set
            {
                _totalPages = value;
                OnPropertyChanged("TotalPages");
            }
        }

        public int PageSize
        {
            get => _pageSize;
            set
            {
                _pageSize = value;
                OnPropertyChanged("PageSize");
            }
        }

        public int Offset
        {
            get => _offset;
            set
            {
                _offset = value;
                OnPropertyChanged("Offset");
            }
        }

        public int TotalOffsets
        {
            get => _totalOffset;
            set
            {
                _totalOffset = value;
                OnPropertyChanged("TotalOffsets");
            }
        }

        public int CurrentPage
        {
            get => _currentPage;
            set
            {
                _currentPage = value;
                OnPropertyChanged("CurrentPage");
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Each getter builds a new Command on every read. SearchCommand and OnPullRefreshCommand
        /// both run OnPullLoadRecords, with the command parameter used as the search text, and
        /// ViewMultipleCommand runs DeleteSelected.
        /// </summary>
        public ICommand SearchCommand => new Command(OnPullLoadRecords);
        public ICommand ScanTagsCommand => new Command(RegisterOrEdit);
        public ICommand ViewMissingCommand => new Command(MissingAssets);
        public ICommand ViewMultipleCommand => new Command(DeleteSelected);
        public ICommand ViewInfoCommand => new Command(ViewInfo);
        public ICommand OnPullRefreshCommand => new Command(OnPullLoadRecords);
        public ICommand PageNavigatorCommand => new Command(PageNavigator);
        public ICommand TappedListViewItemCommand => new Command(OnTappedListItem);
        public ICommand CheckBoxCheckedCommand => new Command(OnCheckBoxChecked);
        #endregion

        #region Messaging
        /// <summary>
        /// Removes the two subscriptions made by MsgCenter. Calling MsgCenter again without this
        /// first would register the handlers twice for the same instance.
        /// </summary>
        public void UnSubMsgCenter()
        {
            MessagingCenter.Unsubscribe<IndexAuditTakerVM>(this, "ClearCurrentTaker");
            MessagingCenter.Unsubscribe<IndexAuditTakerVM, TblAssetAudit>(this, "PassCurrentTaker");
        }

        public void MsgCenter()
        {
            // Neither handler reloads records. They only set or clear the taker, and a later
            // refresh or search uses it.
            MessagingCenter.Subscribe<IndexAuditTakerVM>(this, "ClearCurrentTaker", (sender) =>
            {
                CurrentSelectedTakerData = null;
            });
            MessagingCenter.Subscribe<IndexAuditTakerVM, TblAssetAudit>(this, "PassCurrentTaker", (sender, message) =>
            {
                CurrentSelectedTakerData = message;
            });
        }
        #endregion

        #region Loading
        /// <summary>
        /// Does nothing when no taker is selected, leaving the previous counts in place.
        /// </summary>
        public async Task LoadPaginationComponents()
        {
            if (CurrentSelectedTakerData != null)
            {
                TotalAuditorCount = await _tbltakerdetailsDA.GetTotalAuditorDetailsCount(CurrentSelectedTakerData.AssetAuditID, SearchStr);
                // Resets Offset because the total may have changed with the search text.
                Offset = 0;
                // Example: 23 records with PageSize 10 gives 2.3, rounded up to 3 pages, so
                // TotalPages is 1, 2, 3 and TotalOffsets is 20. With 0 records the range is empty
                // and TotalOffsets falls back to 0.
                int pageCount = (int)Math.Ceiling((double)TotalAuditorCount / PageSize);
                TotalPages = new ObservableCollection<int>(Enumerable.Range(1, pageCount));
                TotalOffsets = TotalPages.Count > 0 ? (TotalPages.Count - 1) * PageSize : 0;
            }
        }

        /// <summary>
        /// Loads a single page for the current taker. It clears the selected record and the
        /// selected ids first, empties the list when there is no taker, and resets IsCheckAllToggle
        /// so the new items start unchecked. Errors are reported through FailedMsg.
        /// </summary>
        public async Task LoadRecords(object obj = null)
        {
            try
            {
                Console.WriteLine("EXECUTED------------------------");
                CurrentSelectedData = null;
                SelectedAssets = new List<int>();
                if (CurrentSelectedTakerData != null)
                {
                    var records = await _tbltakerdetailsDA.GetData(CurrentSelectedTakerData.AssetAuditID, PageSize, Offset, SearchStr);
                    TakerDetailsList = new ObservableCollection<TblAssetAuditDetails>(records);
                }
                else
                {
                    TakerDetailsList = new ObservableCollection<TblAssetAuditDetails>();
                }
                IsCheckAllToggle = false;
            }
            catch (Exception ex)
            {
                FailedMsg(GetType().Name + " : " + ex.Message);
            }
        }

        /// <summary>
        /// Async void handler for refresh and search. Failures are caught here, and the loading
        /// indicator is cleared after a 500 ms delay on every path.
        /// </summary>
        public async void OnPullLoadRecords(object obj = null)
        {
            try
            {
                if (CurrentSelectedTakerData == null)
                {
                    // With no taker, LoadRecords only empties the list, and paging is left as it
                    // was.
                    Toaster.ShowToast("No auditor selected!");
                    await LoadRecords();
                    await Task.Delay(500);
                    IslistLoading = false;
                    return;
                }

                // The parameter is cast to string, so any other non-null type throws and is
                // reported by the catch. A null parameter clears the search.
                SearchStr = obj != null ? (string)obj : null;
                CurrentPage = 1;
                Offset = 0;
                // Records load before pagination is recomputed, both using the Offset of 0 set
                // just above.
                await LoadRecords();
                await LoadPaginationComponents();
            }
            catch (Exception ex)
            {
                FailedMsg(GetType().Name + " : " + ex.Message);
            }
            await Task.Delay(500);
            IslistLoading = false;
        }

        /// <summary>
        /// A parameter of "0" moves back one page, and any other string moves forward. A null
        /// parameter is ignored.
        /// </summary>
        private async void PageNavigator(object obj)
        {
            if (obj == null)
            {
                return;
            }

            IsNavigated = 1;
            if ((string)obj == "0")
            {
                // Example with PageSize 10 and TotalOffsets 20: the valid offsets are 0, 10 and
                // 20, and going back from 0 only shows the first-page toast.
                if (Offset != 0)
                {
                    Offset -= PageSize;
                    CurrentPage--;
                    await LoadRecords();
                }
                else
                {
                    Toaster.ShowToast("First page reached!");
                    IsNavigated = 0;
                }
            }
            else if (Offset != TotalOffsets)
            {
                Offset += PageSize;
                CurrentPage++;
                await LoadRecords();
            }
            else
            {
                Toaster.ShowToast("Last page reached!");
                IsNavigated = 0;
            }
        }
        #endregion

        #region Selection
        /// <summary>
        /// Highlights the tapped cell and flips its check box named CheckerBx. A sender that is not
        /// a ViewCell throws on the cast and ends up as a toast.
        /// </summary>
        private void OnTappedListItem(object sender)
        {
            try
            {
                // Restores the colour of the previously tapped cell before the new one is
                // highlighted, so only one cell stays highlighted.
                if (lastCell != null)
                {
                    lastCell.View.BackgroundColor = prev_color;
                }

                var cell = (ViewCell)sender;
                if (cell.View != null)
                {
                    prev_color = cell.View.BackgroundColor;
                    cell.View.BackgroundColor = Color.FromHex("#2C4E80");
                    lastCell = cell;

                    var checkBox = cell.FindByName<CheckBox>("CheckerBx");
                    if (checkBox != null)
                    {
                        checkBox.IsChecked = !checkBox.IsChecked;
                    }
                }
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
        }

        private void OnCheckBoxChecked(object sender)
        {
            try
            {
                // Only a Tuple of CheckBox and bool is handled. The bool is never read, so each
                // call toggles membership whatever the checked state.
                if (sender is Tuple<CheckBox, bool> args)
                {
                    if (args.Item1.BindingContext is TblAssetAuditDetails details)
                    {
                        InvokeSelectedLocalID(details.AssetAuditDetailsID);
                    }
                }
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(GetType().Name + " VM Ex:" + ex.Message);
            }
        }

        /// <summary>
        /// Toggles an id: the first call adds it and a second call removes it. SelectedAssets stays
        /// in step with the check boxes only if each check change produces exactly one call.
        /// </summary>
        public void InvokeSelectedLocalID(int LocalID)
        {
            try
            {
                if (!SelectedAssets.Contains(LocalID))
                {
                    SelectedAssets.Add(LocalID);
                }
                else
                {
                    SelectedAssets.Remove(LocalID);
                }
                Console.WriteLine("SelectedID's: " + SelectedAssets.Count.ToString());
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
        }
        #endregion

        #region Navigation
        public async void RegisterOrEdit(object obj)
        {
            try
            {
                // ModalLimiter gates whether a modal may open at all. The taker checks run only
                // after it allows one.
                bool canOpen = await Toaster.ModalLimiter(0);
                if (canOpen)
                {
                    if (CurrentSelectedTakerData != null)
                    {
                        // Scanning opens only for an open audit. A closed one just shows a toast.
                        if (CurrentSelectedTakerData.IsOpen)
                        {
                            await Application.Current.MainPage.Navigation.PushModalAsync(new ScanTags(CurrentSelectedTakerData));
                            return;
                        }
                        Toaster.ShowToast("Already closed!");
                        return;
                    }
                    Toaster.ShowToast("Please select audit taker first!");
                }
            }
            catch (Exception ex)
            {
                FailedMsg("Failed to load modal. Error: " + ex.Message);
            }
        }

        private async void MissingAssets()
        {
            // Unlike RegisterOrEdit, the taker is checked before the modal limiter. The page is
            // then pushed without animation.
            if (CurrentSelectedTakerData != null)
            {
                bool canOpen = await Toaster.ModalLimiter(0);
                if (canOpen)
                {
                    await Application.Current.MainPage.Navigation.PushModalAsync(new MelvaRix.Views.AssetAudit.Modal.AuditListTab.MissingAssets(CurrentSelectedTakerData), false);
                }
            }
            else
            {
                Toaster.ShowToast("No auditor selected!");
            }
        }

        /// <summary>
        /// Asks for confirmation, then deletes the selected ids one at a time, counting successes
        /// and failures.
        /// </summary>
        private async void DeleteSelected()
        {
            if (SelectedAssets.Count > 0)
            {
                int success = 0;
                int failed = 0;
                bool confirmed = await Application.Current.MainPage.DisplayAlert("Confirm Delete", $"Are you sure you want to delete selected {SelectedAssets.Count} item(s)?", "Yes", "No");
                if (confirmed)
                {
                    foreach (int id in SelectedAssets)
                    {
                        bool deleted = await _tbltakerdetailsDA.DeleteData(id);
                        if (deleted)
                        {
                            success++;
                        }
                        else
                        {
                            failed++;
                        }
                    }
                    Toaster.ShowToast($"Finished! Success: {success}, failed: {failed}");
                    // Not awaited. It reloads page one with the search cleared, because it is
                    // called with no parameter, and that reload also clears SelectedAssets.
                    OnPullLoadRecords();
                }
            }
            else
            {
                Toaster.ShowToast("No item(s) selected!");
            }
        }

        private async void ViewInfo()
        {
            try
            {
                // CurrentSelectedData is cleared by every LoadRecords, so info opens only after a
                // record is picked on the current page.
                if (CurrentSelectedData != null)
                {
                    await Application.Current.MainPage.Navigation.PushModalAsync(new AuditInfo(CurrentSelectedData));
                    return;
                }
                Toaster.ShowToast("No item selected!");
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(GetType().Name + " : " + ex.Message);
            }
        }
        #endregion
    }
}
