/*
 * Backs a paged, searchable list of the asset-assignment detail rows for one selected assignment
 * record, and turns list, checkbox and button actions into modal pages. The selected
 * TblAssetAssign arrives over MessagingCenter from IndexAssigneeListVM. OnPullLoadRecords then
 * resets to the first page, LoadRecords fetches rows through ITblAssetAssignDetailsDA using
 * PageSize, Offset and SearchStr, and LoadPaginationComponents works out the page list and last
 * offset that PageNavigator steps between. Checkbox events collect row and asset IDs into
 * SelectedLocalID and SelectedAssetID, which ReplaceAsset verifies before opening its modal.
 * Several backing fields are static, so their values are shared by every instance.
 */
using MelvaRix.Abstract;
using MelvaRix.Interface.DA;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.Views.Assignment.Modal.AssignedItemTab;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.Assignment
{
    public class IndexAssignedItemListVM : Ab_Toaster
    {
        public IndexAssignedItemListVM()
        {
            // The list starts as an empty collection rather than null, so the bound list has a
            // collection before the first load.
            if (_assigneedetailsList == null)
            {
                _assigneedetailsList = new ObservableCollection<TblAssetAssignDetails>();
            }
            // Removing this instance's handler before subscribing keeps a single handler per
            // message for it.
            MessagingCenter.Unsubscribe<IndexAssigneeListVM>(this, "ClearCurrentAssignee");
            // When the assignee list clears its selection, both the selected assignment and the
            // shown rows are dropped; replacing the collection rather than clearing it raises
            // AssigneeDetailsList's change notification.
            MessagingCenter.Subscribe<IndexAssigneeListVM>(this, "ClearCurrentAssignee", (sender) =>
            {
                CurrentSelectedAssignee = null;
                AssigneeDetailsList = new ObservableCollection<TblAssetAssignDetails>();
            });

            MessagingCenter.Unsubscribe<IndexAssigneeListVM, TblAssetAssign>(this, "PassCurrentAssignee");
            // Only stores the incoming assignment; nothing in this handler loads rows, so a
            // refresh through OnPullLoadRecords is needed to show its details.
            MessagingCenter.Subscribe<IndexAssigneeListVM, TblAssetAssign>(this, "PassCurrentAssignee", (sender, message) =>
            {
                CurrentSelectedAssignee = message;
            });
        }

        /// <summary>
        /// Static, like the other fields down to _selectedAssetID: the value outlives this instance
        /// and is seen by every instance. PageNavigator sets it to 1 when a page move starts and
        /// back to 0 only when the move is refused at either end.
        /// </summary>
        private static int _isNavigated;
        public int IsNavigated
        {
            get
            {
                return _isNavigated;
            }
            set
            {
                _isNavigated = value;
                OnPropertyChanged(nameof(IsNavigated));
            }
        }
        private static int _selectedAssigneeID;
        public int SelectedAssigneeID
        {
            get
            {
                return _selectedAssigneeID;

            }
            set
            {
                _selectedAssigneeID = value;
                OnPropertyChanged(nameof(SelectedAssigneeID));
            }
        }
        private static bool _shouldReloadPage;
        public bool ShouldReloadPage
        {
            get
            {
                return _shouldReloadPage;

            }
            set
            {
                _shouldReloadPage = value;
                OnPropertyChanged(nameof(ShouldReloadPage));
            }
        }

        /// <summary>
        /// Detail-row IDs of the checked rows, toggled by InvokeSelectedLocalID; LoadRecords
        /// replaces it with a new empty list on every load, so selections never carry over between
        /// pages.
        /// </summary>
        private static List<int> _selectedLocalID = new List<int>();
        public List<int> SelectedLocalID
        {
            get
            {
                return _selectedLocalID;

            }
            set
            {
                _selectedLocalID = value;
                OnPropertyChanged(nameof(SelectedLocalID));
            }
        }
        /// <summary>
        /// Asset IDs of the checked rows, added and removed by OnCheckBoxChecked and filtered by
        /// ReplaceAsset; also reset by each LoadRecords.
        /// </summary>
        private static List<int> _selectedAssetID = new List<int>();
        public List<int> SelectedAssetID
        {
            get
            {
                return _selectedAssetID;

            }
            set
            {
                _selectedAssetID = value;
                OnPropertyChanged(nameof(SelectedAssetID));
            }
        }

        private TblAssetAssign _currentSelectedAssignee;
        public TblAssetAssign CurrentSelectedAssignee
        {
            get
            {
                return _currentSelectedAssignee;

            }
            set
            {
                _currentSelectedAssignee = value;
                OnPropertyChanged(nameof(CurrentSelectedAssignee));
            }
        }
        /// <summary>
        /// Set to null by each LoadRecords; ReturnSingleData refuses to open its modal while it is
        /// null.
        /// </summary>
        private TblAssetAssignDetails _currentSelectedData;
        public TblAssetAssignDetails CurrentSelectedData
        {
            get
            {
                return _currentSelectedData;

            }
            set
            {
                _currentSelectedData = value;
                OnPropertyChanged(nameof(CurrentSelectedData));
            }
        }
        private ObservableCollection<TblAssetAssignDetails> _assigneedetailsList;
        public ObservableCollection<TblAssetAssignDetails> AssigneeDetailsList
        {
            get
            {
                return _assigneedetailsList;

            }
            set
            {
                _assigneedetailsList = value;
                OnPropertyChanged(nameof(AssigneeDetailsList));
            }
        }
        private bool _isCheckAllToggle;
        public bool IsCheckAllToggle
        {
            get
            {
                return _isCheckAllToggle;

            }
            // Pushes the same value into IsCheckAll on every row currently in the list;
            // LoadRecords sets this back to false after each load, which also unticks the new
            // rows.
            set
            {
                _isCheckAllToggle = value;
                if (AssigneeDetailsList != null)
                {
                    foreach (var items in AssigneeDetailsList)
                    {
                        items.IsCheckAll = value;
                    }
                }
                OnPropertyChanged(nameof(IsCheckAllToggle));
            }
        }

        private string _searchstr;
        public string SearchStr
        {
            get => _searchstr;
            set
            {
                _searchstr = value;
                OnPropertyChanged(nameof(SearchStr));
            }
        }

        private int _totalAssigneeDetailsCount;
        public int TotalAssigneeDetailsCount
        {
            get
            {
                return _totalAssigneeDetailsCount;

            }
            set
            {
                _totalAssigneeDetailsCount = value;
                OnPropertyChanged(nameof(TotalAssigneeDetailsCount));
            }
        }

        private ObservableCollection<int> _totalPages;
        public ObservableCollection<int> TotalPages
        {
            get
            {
                return _totalPages;

            }
            set
            {
                _totalPages = value;
                OnPropertyChanged(nameof(TotalPages));
            }
        }

        /// <summary>
        /// Rows per page; used both for fetching and as the step between offsets in PageNavigator.
        /// </summary>
        private int _pageSize = 10;
        public int PageSize
        {
            get
            {
                return _pageSize;

            }
            set
            {
                _pageSize = value;
                OnPropertyChanged(nameof(PageSize));
            }
        }

        private int _offset;
        public int Offset
        {
            get
            {
                return _offset;

            }
            set
            {
                _offset = value;
                OnPropertyChanged(nameof(Offset));
            }
        }
        /// <summary>
        /// Offset of the last page; PageNavigator compares Offset against it to stop moving
        /// forward.
        /// </summary>
        private int _totalOffset;
        public int TotalOffsets
        {
            get
            {
                return _totalOffset;

            }
            set
            {
                _totalOffset = value;
                OnPropertyChanged(nameof(TotalOffsets));
            }
        }

        /// <summary>
        /// 1-based page number, kept in step with Offset by PageNavigator and reset to 1 by
        /// OnPullLoadRecords.
        /// </summary>
        private int _currentPage = 1;
        public int CurrentPage
        {
            get
            {
                return _currentPage;

            }
            set
            {
                _currentPage = value;
                OnPropertyChanged(nameof(CurrentPage));
            }
        }

        /// <summary>
        /// Search and pull-to-refresh share OnPullLoadRecords; the search text is the command
        /// parameter, and a null parameter clears the search.
        /// </summary>
        public ICommand SearchCommand => new Command(OnPullLoadRecords);
        public ICommand ImportExportCSVCommand => new Command(ExportImportCSV);
        public ICommand AddManuallyCommand => new Command(AddManually);
        public ICommand ReturnSingleCommand => new Command(ReturnSingleData);
        public ICommand AddWithReaderCommand => new Command(RegWithReader);
        public ICommand ReplaceAssetCommand => new Command(ReplaceAsset);
        public ICommand OnPullRefreshCommand => new Command(OnPullLoadRecords);
        public ICommand PageNavigatorCommand => new Command(PageNavigator);
        public ICommand TappedListViewItemCommand => new Command(OnTappedListItem);
        public ICommand CheckBoxCheckedCommand => new Command(OnCheckBoxChecked);

        private ITblAssetAssignDetailsDA _tblassigneeDetailsDA = DependencyService.Get<ITblAssetAssignDetailsDA>();

        /// <summary>
        /// Requires a non-null CurrentSelectedAssignee; OnPullLoadRecords checks this before
        /// calling it.
        /// </summary>
        public async Task LoadPaginationComponents()
        {
            TotalAssigneeDetailsCount = await _tblassigneeDetailsDA.GetTotalAssigneeDetailsCount(CurrentSelectedAssignee.AssetAssignID, SearchStr);

            // Resets to the first page's offset, matching the reset already done by
            // OnPullLoadRecords.
            Offset = 0;
            // Example: 23 matching rows with PageSize 10 give ceil(2.3) = 3 pages, so TotalPages
            // holds 1, 2, 3 and TotalOffsets is (3 - 1) * 10 = 20. With 0 rows,
            // Enumerable.Range(1, 0) is empty and TotalOffsets falls back to 0.
            int totalPages = (int)Math.Ceiling((double)TotalAssigneeDetailsCount / PageSize);
            TotalPages = new ObservableCollection<int>(Enumerable.Range(1, totalPages));
            TotalOffsets = TotalPages.Count > 0 ? (TotalPages.Count - 1) * PageSize : 0;
        }
        public async Task LoadRecords()
        {
            try
            {
                System.Console.WriteLine("EXECUTED------------------------");
                // Selection state is cleared before fetching because the checked IDs and selected
                // item refer to rows of the page being replaced.
                CurrentSelectedData = null;
                SelectedLocalID = new List<int>();
                SelectedAssetID = new List<int>();
                if (CurrentSelectedAssignee != null)
                {
                    // Fetches the rows for this assignment using PageSize, Offset and SearchStr,
                    // which may be null.
                    List<TblAssetAssignDetails> resultlist = await _tblassigneeDetailsDA.GetAssigneeDetails(CurrentSelectedAssignee.AssetAssignID, PageSize, Offset, SearchStr);
                    AssigneeDetailsList = new ObservableCollection<TblAssetAssignDetails>(resultlist);
                }
                else
                {
                    AssigneeDetailsList = new ObservableCollection<TblAssetAssignDetails>();
                }

                // Resets the check-all switch and, through its setter, IsCheckAll on every newly
                // loaded row.
                IsCheckAllToggle = false;
            }
            catch (Exception ex)
            {
                // Errors are reported with this class's name rather than rethrown, so callers
                // carry on after a failed load.
                FailedMsg(this.GetType().Name + " : " + ex.Message);
            }
        }
        /// <summary>
        /// async void so it can be bound as a command; exceptions are caught inside because none
        /// would reach the caller.
        /// </summary>
        public async void OnPullLoadRecords(object obj = null)
        {
            try
            {
                // Without an assignee the list is emptied through LoadRecords' null branch, and
                // the refresh indicator is stopped after the same 500 ms pause as the normal path.
                if (CurrentSelectedAssignee == null)
                {
                    Toaster.ShowToast("No assignee selected!");
                    await LoadRecords();
                    await Task.Delay(500);
                    IslistLoading = false;
                    return;
                }

                if (obj != null)
                {
                    // The parameter is cast directly, so a non-string parameter throws and ends in
                    // the catch below.
                    SearchStr = (string)obj;
                }
                else
                {
                    SearchStr = null;
                }

                // A new search or refresh always restarts from page 1, so the records loaded next
                // are the first page.
                CurrentPage = 1;
                Offset = 0;

                await LoadRecords();
                // Runs after LoadRecords, so the page count reflects the same SearchStr used for
                // the rows.
                await LoadPaginationComponents();
            }
            catch (Exception ex)
            {
                FailedMsg(this.GetType().Name + " : " + ex.Message);
            }
            // Runs after either the try or the catch completes, so the loading indicator is
            // cleared on success and on a caught failure.
            await Task.Delay(500);
            IslistLoading = false;
        }
        /// <summary>
        /// The parameter is a string: "0" steps back one page and any other value steps forward.
        /// </summary>
        private async void PageNavigator(object obj)
        {
            if (obj != null)
            {
                IsNavigated = 1;
                string btnpagenum = (string)obj;
                if (btnpagenum == "0")
                {
                    // Offset 0 is the first page. Example with PageSize 10: from Offset 20 and
                    // page 3 this moves to Offset 10 and page 2.
                    if (Offset != 0)
                    {
                        Offset -= PageSize;
                        CurrentPage -= 1;
                        await LoadRecords();
                    }
                    else
                    {
                        Toaster.ShowToast("First page reached!");
                        // IsNavigated returns to 0 only when no move happens; after a successful
                        // move it stays 1.
                        IsNavigated = 0;

                    }
                }
                else
                {
                    // An exact match with TotalOffsets marks the last page. Example: with 23 rows
                    // TotalOffsets is 20, so from Offset 10 the step goes to 20 (page 3) and a
                    // further step is refused. With no rows both are 0, so stepping forward shows
                    // the last-page message.
                    if (Offset != TotalOffsets)
                    {
                        Offset += PageSize;
                        CurrentPage += 1;
                        await LoadRecords();
                    }
                    else
                    {
                        Toaster.ShowToast("Last page reached!");
                        IsNavigated = 0;
                    }
                }
            }
        }
        private void ExportImportCSV()
        {
            Toaster.ShowToast("Coming Soon!");
        }
        /// <summary>
        /// Opens AssignManually with 0 and no ID list, whereas ReplaceAsset passes 1 and its
        /// verified asset IDs.
        /// </summary>
        private async void AddManually()
        {
            if (CurrentSelectedAssignee == null)
            {
                Toaster.ShowToast("No assignee selected!");
                return;
            }

            // The modal opens only for an assignment whose IsOpen is true; otherwise a toast is
            // shown.
            if (CurrentSelectedAssignee.IsOpen)
            {
                // The modal is pushed only when Toaster.ModalLimiter(0) returns true, and without
                // animation.
                if (await Toaster.ModalLimiter(0))
                    await Application.Current.MainPage.Navigation.PushModalAsync(new AssignManually(0, CurrentSelectedAssignee, null), false);
            }
            else
            {
                Toaster.ShowToast("Already closed!");
            }
        }

        private async void ReturnSingleData()
        {
            if (CurrentSelectedAssignee == null)
            {
                Toaster.ShowToast("No assignee selected!");
                return;
            }
            // CurrentSelectedData is cleared on every LoadRecords, so an item must be selected
            // again after each page load or refresh.
            if (CurrentSelectedData != null)
            {
                if (await Toaster.ModalLimiter(0))
                    await Application.Current.MainPage.Navigation.PushModalAsync(new ReturnSingle(CurrentSelectedData), false);
            }
            else
            {
                Toaster.ShowToast("No item selected!");
            }
        }

        private async void ReplaceAsset()
        {
            if (CurrentSelectedAssignee == null)
            {
                Toaster.ShowToast("No assignee selected!");
                return;
            }

            // Each checked asset ID is tested one at a time against this assignment with
            // AssetVerifier, and only IDs that pass go to the modal. Example: checked IDs 4 and 9
            // where only 9 passes give a list holding just 9.
            var filtered_id = new List<int>();

            foreach (var id in SelectedAssetID)
            {
                if (await _tblassigneeDetailsDA.AssetVerifier(CurrentSelectedAssignee.AssetAssignID,id))
                {
                    filtered_id.Add(id);
                }
            }

            // An empty result covers both no checked rows and checked rows that all fail
            // verification.
            if (filtered_id.Count > 0)
            {
                if(await Toaster.ModalLimiter(0))
                    await Application.Current.MainPage.Navigation.PushModalAsync(new AssignManually(1, CurrentSelectedAssignee, filtered_id), false);
            }
            else
            {
                Toaster.ShowToast("Invalid/No selected item(s)!");
            }
        }


        /// <summary>
        /// sender is expected to be the tapped ViewCell; any other type fails the cast and is
        /// reported as a toast by the catch.
        /// </summary>
        private void OnTappedListItem(object sender)
        {
            try
            {
                ViewCell cell = (ViewCell)sender;
                if (cell.View != null)
                {
                    CheckBox indicator = cell.FindByName<CheckBox>("CheckerBx");
                    if (indicator != null)
                    {
                        // Tapping a row flips its checkbox named CheckerBx; unchecking also resets
                        // the row background to Color.Default, while checking leaves the
                        // background unchanged here.
                        if (indicator.IsChecked)
                        {
                            indicator.IsChecked = false;
                            cell.View.BackgroundColor = Color.Default;
                        }
                        else
                        {
                            indicator.IsChecked = true;
                        }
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
                //GET THE CHECKBOX SENDER VALUES
                var senderValue = sender as Tuple<CheckBox, bool>;
                // The parameter is expected as a Tuple of the checkbox and its new checked state;
                // anything else makes the as-cast null and is ignored.
                if (senderValue != null)
                {
                    CheckBox _myCheckBox = senderValue.Item1;
                    bool _isChecked = senderValue.Item2;
                    if (_isChecked)
                    {
                        var _bindingContext = _myCheckBox.BindingContext as TblAssetAssignDetails;
                        if (_bindingContext != null)
                        {
                            // InvokeSelectedLocalID toggles membership rather than adding, so both
                            // the checked and unchecked branches call it and rely on check and
                            // uncheck events alternating for each row. Example: checking row 7
                            // gives [7]; unchecking it gives [].
                            InvokeSelectedLocalID(_bindingContext.AssetAssignDetailsID);
                            SelectedAssetID.Add(_bindingContext.AssetID);

                        }
                    }
                    else
                    {
                        var _bindingContext = _myCheckBox.BindingContext as TblAssetAssignDetails;
                        if (_bindingContext != null)
                        {
                            InvokeSelectedLocalID(_bindingContext.AssetAssignDetailsID);
                            // List.Remove drops one occurrence of the asset ID, so a row checked
                            // and then unchecked leaves SelectedAssetID as it was.
                            SelectedAssetID.Remove(_bindingContext.AssetID);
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
        /// Same assignee precondition and ModalLimiter gate as the other actions, but this push
        /// uses the default animation. Failures while creating or pushing the page are reported
        /// through FailedMsg.
        /// </summary>
        public async void RegWithReader(object obj)
        {
            try
            {
                if (CurrentSelectedAssignee == null)
                {
                    Toaster.ShowToast("No assignee selected!");
                    return;
                }
                if (await Toaster.ModalLimiter(0))
                    await Application.Current.MainPage.Navigation.PushModalAsync(new RegisterWithReader(CurrentSelectedAssignee));
            }
            catch (Exception e)
            {
                FailedMsg("Failed to load modal. Error: " + e.Message);
            }

        }

        /// <summary>
        /// Adds the ID when absent and removes it when present, so calling it twice with the same
        /// ID leaves the list unchanged.
        /// </summary>
        public void InvokeSelectedLocalID(int LocalID)
        {
            try
            {
                //CHECK IF ITEM ADDED OR REMOVE
                if (SelectedLocalID.Contains(LocalID) == false)
                {
                    SelectedLocalID.Add(LocalID);
                }
                else
                {
                    SelectedLocalID.Remove(LocalID);
                }
                System.Console.WriteLine("SelectedID's: " + SelectedLocalID.Count);
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
        }
    }
}
