/*
 * Drives a paged, searchable list of assignee records with multi-select delete and the register,
 * edit and import modals. OnPullLoadRecords is the main entry point: it sets the search text,
 * returns to page 1, loads one page of PageSize rows from ITblAssetAssignDA filtered by the
 * open/closed flag, then recomputes the page count. The record list, the selection, the current
 * item, the open filter and the navigation flag are static, so every instance shares them and
 * ResetStatics empties them. Check-box events fill SelectedAssignees, which DeleteMultiRecord
 * consumes. Once MsgCenter is called, a "ReInitData" message from the register or import view
 * models triggers a reload.
 */
using MelvaRix.Abstract.VM;
using MelvaRix.Interface.DA;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.Assignment.Modal.AssigneeTab;
using MelvaRix.Views.Assignment.Modal.AssigneeTab;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.Assignment
{
    public class IndexAssigneeListVM : Ab_IndexVM
    {
        /// <summary>
        /// Static, so every instance shares one list; the constructor creates it only the first
        /// time.
        /// </summary>
        static ObservableCollection<TblAssetAssign> _assigneeList;
        static TblAssetAssign _currentSelectedData;
        string _searchstr;
        int _totalAssigneeCount;
        int _offset;
        int _totalOffset;
        bool _isCheckAllToggle;
        ObservableCollection<int> _totalPages;
        /// <summary>
        /// Used as a 0/1 flag: PageNavigator sets it to 1 for each navigation request and back to 0
        /// only when the first or last page stops the move.
        /// </summary>
        static int _isNavigated;
        ITblAssetAssignDA _tblassigneeDA = DependencyService.Get<ITblAssetAssignDA>();
        string _shownRecordText = "Open";
        int _pageSize = 10;
        int _currentPage = 1;
        /// <summary>
        /// Static, so the open/closed filter survives across instances; true (the default) requests
        /// open records.
        /// </summary>
        static bool _showOpenRecords = true;
        /// <summary>
        /// Static list of AssetAssignID values picked in the list; LoadRecords replaces it with an
        /// empty list on every load.
        /// </summary>
        static List<int> _selectedAssignees = new List<int>();

        public IndexAssigneeListVM()
        {
            // A later instance reuses the list an earlier one already filled instead of starting
            // empty.
            if (_assigneeList == null)
                _assigneeList = new ObservableCollection<TblAssetAssign>();
        }

        public int IsNavigated
        {
            get { return _isNavigated; }
            set
            {
                _isNavigated = value;
                OnPropertyChanged("IsNavigated");
            }
        }

        public bool ShowOpenRecords
        {
            get { return _showOpenRecords; }
            set
            {
                // Besides updating the label, every set (even to the same value) reloads through
                // OnPullRefreshCommand with a null argument, which clears SearchStr and returns to
                // page 1.
                if (!value)
                    ShownRecordText = "Closed";
                else
                    ShownRecordText = "Open";

                _showOpenRecords = value;
                OnPropertyChanged("ShowOpenRecords");
                OnPullRefreshCommand.Execute(null);
            }
        }

        public string ShownRecordText
        {
            get { return _shownRecordText; }
            set
            {
                _shownRecordText = value;
                OnPropertyChanged("ShownRecordText");
            }
        }

        public bool IsCheckAllToggle
        {
            get { return _isCheckAllToggle; }
            set
            {
                _isCheckAllToggle = value;
                if (AssigneeList != null)
                {
                    // Reaches only the rows of the page now loaded; SelectedAssignees is not
                    // touched here.
                    foreach (TblAssetAssign assignee in AssigneeList)
                        assignee.IsCheckAll = value;
                }
                OnPropertyChanged("IsCheckAllToggle");
            }
        }

        public string SearchStr
        {
            get { return _searchstr; }
            set
            {
                _searchstr = value;
                OnPropertyChanged("SearchStr");
            }
        }

        public List<int> SelectedAssignees
        {
            get { return _selectedAssignees; }
            set
            {
                _selectedAssignees = value;
                OnPropertyChanged("SelectedAssignees");
            }
        }

        public TblAssetAssign CurrentSelectedData
        {
            get { return _currentSelectedData; }
            set
            {
                _currentSelectedData = value;
                OnPropertyChanged("CurrentSelectedData");
            }
        }

        public ObservableCollection<TblAssetAssign> AssigneeList
        {
            get { return _assigneeList; }
            set
            {
                _assigneeList = value;
                OnPropertyChanged("AssigneeList");
            }
        }

        public int TotalAssigneeCount
        {
            get { return _totalAssigneeCount; }
            set
            {
                _totalAssigneeCount = value;
                OnPropertyChanged("TotalAssigneeCount");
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

        public int PageSize
        {
            get { return _pageSize; }
            set
            {
                _pageSize = value;
                OnPropertyChanged("PageSize");
            }
        }

        public int Offset
        {
            get { return _offset; }
            set
            {
                _offset = value;
                OnPropertyChanged("Offset");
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

        /// <summary>
        /// Each read builds a new Command; SearchCommand and OnPullRefreshCommand both run
        /// OnPullLoadRecords, where a string parameter becomes the search text and null clears it.
        /// </summary>
        public ICommand SearchCommand
        {
            get { return new Command(OnPullLoadRecords); }
        }

        public ICommand ImportCommand
        {
            get { return new Command(ImportModal); }
        }

        public ICommand RegisterOrEditCommand
        {
            get { return new Command(RegisterOrEdit); }
        }

        public ICommand DeleteCommand
        {
            // Always deletes the current SelectedAssignees list; the async lambda lets the command
            // run the Task-returning method.
            get { return new Command(async () => await DeleteMultiRecord(SelectedAssignees)); }
        }

        public ICommand OnPullRefreshCommand
        {
            get { return new Command(OnPullLoadRecords); }
        }

        public ICommand PageNavigatorCommand
        {
            get { return new Command(PageNavigator); }
        }

        public ICommand TappedListViewItemCommand
        {
            get { return new Command(OnTappedListItem); }
        }

        public ICommand CheckBoxCheckedCommand
        {
            get { return new Command(OnCheckBoxChecked); }
        }

        public void UnSubMsgCenter()
        {
            // Removes exactly the two subscriptions that MsgCenter adds.
            MessagingCenter.Unsubscribe<RegisterVM>(this, "ReInitData");
            MessagingCenter.Unsubscribe<ImportCSVVM>(this, "ReInitData");
        }

        public void MsgCenter()
        {
            // After a register save or a CSV import sends "ReInitData", the list reloads from page
            // 1 with the search cleared.
            MessagingCenter.Subscribe<RegisterVM>(this, "ReInitData", (sender) =>
            {
                OnPullLoadRecords(null);
            });
            MessagingCenter.Subscribe<ImportCSVVM>(this, "ReInitData", (sender) =>
            {
                OnPullLoadRecords(null);
            });
        }

        public async Task LoadPaginationComponents()
        {
            // The count uses the same open flag and search text as GetData, so the page count
            // matches the rows being paged.
            TotalAssigneeCount = await _tblassigneeDA.GetTotalAssigneeCount(ShowOpenRecords, SearchStr);
            Offset = 0;
            // Example: 23 records with PageSize 10 give Ceiling(2.3) = 3 pages, TotalPages {1, 2,
            // 3} and TotalOffsets (3 - 1) * 10 = 20, the offset of the last page.
            int pageCount = (int)Math.Ceiling((double)TotalAssigneeCount / PageSize);
            TotalPages = new ObservableCollection<int>(Enumerable.Range(1, pageCount));
            TotalOffsets = (TotalPages.Count - 1) * PageSize;
            // With 0 records the page list is empty and (0 - 1) * 10 gives -10, so it is clamped
            // to 0 and PageNavigator treats page 1 as the last page.
            if (TotalOffsets < 0)
                TotalOffsets = 0;
        }

        public override async Task LoadRecords(object obj = null)
        {
            try
            {
                Console.WriteLine("EXECUTED------------------------");
                // The current item and the selection are cleared before the new page arrives, so
                // IDs picked on a previous page or filter don't carry into DeleteMultiRecord.
                CurrentSelectedData = null;
                SelectedAssignees = new List<int>();
                List<TblAssetAssign> records = await _tblassigneeDA.GetData(ShowOpenRecords, PageSize, Offset, SearchStr);
                AssigneeList = new ObservableCollection<TblAssetAssign>(records);
                // This runs after AssigneeList is replaced, so the IsCheckAll reset reaches the
                // new rows.
                IsCheckAllToggle = false;
                MessagingCenter.Send(this, "ClearCurrentAssignee");
            }
            catch (Exception ex)
            {
                FailedMsg(GetType().Name + " : " + ex.Message);
            }
        }

        public async void OnPullLoadRecords(object obj = null)
        {
            try
            {
                // The loading flag is turned off after the try/catch, so it clears even when the
                // load throws.
                IslistLoading = true;
                await Task.Delay(500);
                // A non-string argument makes this cast throw; the catch below reports it.
                if (obj != null)
                    SearchStr = (string)obj;
                else
                    SearchStr = null;

                // Offset must be reset before LoadRecords reads it; LoadPaginationComponents then
                // sets Offset to 0 again and recomputes TotalOffsets for the new count.
                CurrentPage = 1;
                Offset = 0;
                await LoadRecords(null);
                await LoadPaginationComponents();
            }
            catch (Exception ex)
            {
                FailedMsg(GetType().Name + " : " + ex.Message);
            }
            IslistLoading = false;
        }

        /// <summary>
        /// A parameter of "0" moves back one page and any other string moves forward, each by
        /// PageSize. Example with PageSize 10 and TotalOffsets 20: "next" from Offset 0 gives 10
        /// (page 2), then 20 (page 3), and a further "next" only shows the last-page toast.
        /// </summary>
        async void PageNavigator(object obj)
        {
            if (obj != null)
            {
                IsNavigated = 1;
                if ((string)obj == "0")
                {
                    if (Offset != 0)
                    {
                        Offset -= PageSize;
                        CurrentPage -= 1;
                        await LoadRecords(null);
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
                    CurrentPage += 1;
                    await LoadRecords(null);
                }
                else
                {
                    Toaster.ShowToast("Last page reached!");
                    IsNavigated = 0;
                }
            }
        }

        /// <summary>
        /// The tap parameter is cast to ViewCell and its check box is found by the name
        /// "CheckerBx"; only unchecking resets the row background to Color.Default.
        /// </summary>
        void OnTappedListItem(object sender)
        {
            try
            {
                ViewCell cell = (ViewCell)sender;
                if (cell.View != null)
                {
                    CheckBox checkBox = cell.FindByName<CheckBox>("CheckerBx");
                    if (checkBox != null)
                    {
                        if (checkBox.IsChecked)
                        {
                            checkBox.IsChecked = false;
                            cell.View.BackgroundColor = Color.Default;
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
        /// The parameter is a tuple of the check box and its new state. Both branches call
        /// InvokeSelectedLocalID, which toggles membership, so the ID's presence in
        /// SelectedAssignees flips on every event whatever the state value is.
        /// </summary>
        void OnCheckBoxChecked(object sender)
        {
            try
            {
                if (sender is Tuple<CheckBox, bool> args)
                {
                    CheckBox checkBox = args.Item1;
                    bool isChecked = args.Item2;
                    if (isChecked)
                    {
                        if (checkBox.BindingContext is TblAssetAssign checkedItem)
                            InvokeSelectedLocalID(checkedItem.AssetAssignID);
                    }
                    else
                    {
                        if (checkBox.BindingContext is TblAssetAssign uncheckedItem)
                            InvokeSelectedLocalID(uncheckedItem.AssetAssignID);
                    }

                    // Forwards the current record to subscribers only when one is set.
                    if (CurrentSelectedData != null)
                        MessagingCenter.Send(this, "PassCurrentAssignee", CurrentSelectedData);
                }
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(GetType().Name + " VM Ex:" + ex.Message);
            }
        }

        /// <summary>
        /// Toggles the ID, so it never appears twice. Example: the list [3] becomes [3, 5] for ID
        /// 5, then [5] for ID 3.
        /// </summary>
        public void InvokeSelectedLocalID(int LocalID)
        {
            try
            {
                if (!SelectedAssignees.Contains(LocalID))
                    SelectedAssignees.Add(LocalID);
                else
                    SelectedAssignees.Remove(LocalID);

                Console.WriteLine("SelectedID's: " + SelectedAssignees.Count.ToString());
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
        }

        /// <summary>
        /// Opens the import modal only when Toaster.ModalLimiter(0) returns true; errors are only
        /// written to the console.
        /// </summary>
        public override async void ImportModal()
        {
            try
            {
                if (await Toaster.ModalLimiter(0))
                    await Application.Current.MainPage.Navigation.PushModalAsync(new ImportCSV(), false);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// A parameter of "0" opens an empty form for a new record; any other string edits
        /// CurrentSelectedData, or shows a toast when nothing is set. A null parameter does
        /// nothing.
        /// </summary>
        public override async void RegisterOrEdit(object obj)
        {
            try
            {
                if (await Toaster.ModalLimiter(0) && obj != null)
                {
                    if ((string)obj == "0")
                    {
                        await Application.Current.MainPage.Navigation.PushModalAsync(new Views.Assignment.Modal.AssigneeTab.RegisterOrEdit(null), false);
                        return;
                    }

                    if (CurrentSelectedData != null)
                    {
                        await Application.Current.MainPage.Navigation.PushModalAsync(new Views.Assignment.Modal.AssigneeTab.RegisterOrEdit(CurrentSelectedData), false);
                        return;
                    }

                    Toaster.ShowToast("No item selected");
                }
            }
            catch (Exception ex)
            {
                FailedMsg("Failed to load modal. Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes the entries of SelectedAssignees after a confirmation. Example: 3 selected,
        /// where one still has assets, one deletes and one fails in DeleteData, gives "Success: 1,
        /// failed: 2".
        /// </summary>
        public override async Task<bool> DeleteMultiRecord(List<int> local_id)
        {
            try
            {
                if (SelectedAssignees.Count > 0)
                {
                    int success = 0;
                    int failed = 0;
                    bool confirm = await Application.Current.MainPage.DisplayAlert("Confirm Delete", $"Are you sure you want to delete selected {SelectedAssignees.Count} item(s)?", "Yes", "No");
                    if (confirm)
                    {
                        foreach (int item in SelectedAssignees)
                        {
                            // The asset check comes first, so an assignee that still holds assets
                            // never reaches DeleteData.
                            if (await _tblassigneeDA.CheckAssignedAssets(item))
                            {
                                failed += 1;
                                Toaster.ShowToast($"Assignee ID {item} cannot be deleted. Asset(s) are still assigned.");
                            }
                            else if (await _tblassigneeDA.DeleteData(item))
                            {
                                success += 1;
                            }
                            else
                            {
                                failed += 1;
                            }
                        }
                        Toaster.ShowToast($"Finished! Success: {success}, failed: {failed}");
                        // The reload is not awaited; through LoadRecords it also resets the
                        // selection that was just deleted.
                        OnPullLoadRecords(null);
                    }
                }
                else
                {
                    Toaster.ShowToast("No item(s) selected!");
                }
                // Returns true also when nothing was selected or the user declined; false comes
                // only from an exception.
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                FailedMsg("Failed to launch remove page: " + ex.Message);
                return await Task.FromResult(false);
            }
        }

        public override Task<bool> ResetStatics()
        {
            try
            {
                // Both static collections are emptied in place rather than replaced, so they stay
                // the same instances; a null AssigneeList throws here and the method returns
                // false.
                SelectedAssignees.Clear();
                AssigneeList.Clear();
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
