/*
 * Backs the branch list screen. It loads one page of branches at a time through ITblBranchDA using
 * a shared FilterModel, tracks which rows are ticked, and opens modals for import, filtering,
 * register/edit and delete. Reload requests come from commands or from MessagingCenter messages
 * sent by the register, import and filter view models. All of them go through OnPullLoadRecords,
 * which resets paging, calls LoadRecords for the rows and then LoadPaginationComponents for the
 * counts. The branch list, selection list and filter are static, so every instance of this class
 * reads and writes the same state, including instances created by other view models.
 */
using MelvaRix.DatabaseHelper;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.Branch.Modal;
using MelvaRix.Views.Branch;
using MelvaRix.Views.Branch.Modal;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using MelvaRix.Abstract.VM;

namespace MelvaRix.ViewModels.Branch
{
    public class IndexVM : Ab_IndexVM
    {
        /// <summary>
        /// Resolved through Xamarin.Forms DependencyService when the instance is created; every
        /// database read, count and delete in this class goes through it.
        /// </summary>
        ITblBranchDA _tblbranchDA = DependencyService.Get<ITblBranchDA>();

        /// <summary>
        /// Static, so every IndexVM instance shares one branch list, one selection list and one
        /// filter. FilterViewModel sets the filter through its own IndexVM, and this screen sees
        /// the change.
        /// </summary>
        private static ObservableCollection<TblBranch> _tblbranches = new ObservableCollection<TblBranch>();
        private static List<int> _selectedBranches = new List<int>();
        private static FilterModel _filt = new FilterModel();
        /// <summary>
        /// Page numbers 1..n, rebuilt by LoadPaginationComponents; TotalOffsets holds the OffSet of
        /// the last page, which PageNavigator uses as its upper stop.
        /// </summary>
        private ObservableCollection<int> _totalPages;
        private int _totalBranchCount;
        private int _totalOffset;
        private TblBranch _currentSelectedData = new TblBranch();
        /// <summary>
        /// One-based page number shown to the user; it moves in step with FilterProp.OffSet in
        /// PageNavigator and goes back to 1 on every reload.
        /// </summary>
        int _currentPage = 1;


        bool _isCheckAllToggle = false;
        public bool IsCheckAllToggle
        {
            get { return _isCheckAllToggle; }
            // Pushes the value onto each loaded row's IsCheckAll flag; this setter does not change
            // SelectedBranches.
            set
            {
                _isCheckAllToggle = value;

                if (Branches != null)
                {
                    foreach (TblBranch branch in Branches)
                    {
                        branch.IsCheckAll = value;
                    }
                }

                OnPropertyChanged();
            }
        }

        public List<int> SelectedBranches
        {
            get { return _selectedBranches; }
            set
            {
                _selectedBranches = value;
                OnPropertyChanged();
            }
        }

        public TblBranch CurrentSelectedData
        {
            get { return _currentSelectedData; }
            set
            {
                _currentSelectedData = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<TblBranch> Branches
        {
            get { return _tblbranches; }
            set
            {
                _tblbranches = value;
                OnPropertyChanged();
            }
        }

        public int TotalBranchCount
        {
            get { return _totalBranchCount; }
            set
            {
                _totalBranchCount = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<int> TotalPages
        {
            get { return _totalPages; }
            set
            {
                _totalPages = value;
                OnPropertyChanged();
            }
        }

        public FilterModel FilterProp
        {
            get { return _filt; }
            set
            {
                _filt = value;
                OnPropertyChanged();
            }
        }

        public int TotalOffsets
        {
            get { return _totalOffset; }
            set
            {
                _totalOffset = value;
                OnPropertyChanged();
            }
        }


        public int CurrentPage
        {
            get { return _currentPage; }
            set
            {
                _currentPage = value;
                OnPropertyChanged();
            }
        }

        public ICommand OnPullRefreshCommand => new Command(PullToRefresh);
        public ICommand SearchCommand => new Command(OnPullLoadRecords);
        public ICommand PageNavigatorCommand => new Command(PageNavigator);
        public ICommand CheckBoxCheckedCommand => new Command(OnCheckBoxChecked);
        public ICommand TappedListViewItemCommand => new Command(OnTappedListItem);
        public ICommand ImportCommand => new Command(ImportModal);
        public ICommand FilteringCommand => new Command(Filtering);
        public ICommand RegisterOrEditCommand => new Command(RegisterOrEdit);
        /// <summary>
        /// Deletes whatever is in SelectedBranches at the moment the command runs.
        /// </summary>
        public ICommand DeleteCommand => new Command(async () => await DeleteMultiRecord(SelectedBranches));
        public ICommand AboutCommand => new Command(AboutBranch);

        /// <summary>
        /// Mirrors MsgCenter, removing the same four subscriptions for this instance.
        /// </summary>
        public void UnSubMsgCenter()
        {
            MessagingCenter.Unsubscribe<RegisterVM>(this, "ReInitData");
            MessagingCenter.Unsubscribe<ImportCSVVM>(this, "ReInitData");
            MessagingCenter.Unsubscribe<FilterViewModel>(this, "FilterCollection");
            MessagingCenter.Unsubscribe<FilterViewModel>(this, "ClearFilter");
        }

        /// <summary>
        /// Every message leads to a full reload through OnPullLoadRecords. ReInitData from the
        /// register and import view models and FilterCollection from the filter modal pass no
        /// argument, which keeps the branch and location IDs already in FilterProp but clears the
        /// keyword. ClearFilter replaces the whole filter.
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

        /// <summary>
        /// Counts matching rows for the current filter and derives the page list from that count.
        /// For example, 25 rows with PageSize 10 give ceil(2.5) = 3 pages, TotalPages 1,2,3 and
        /// TotalOffsets 20. With 0 rows the page list is empty, and Math.Max keeps TotalOffsets at
        /// 0 instead of -10.
        /// </summary>
        public async Task LoadPaginationComponents()
        {
            try
            {
                TotalBranchCount = await _tblbranchDA.CountBranchesFiltered(FilterProp);
                // In this class it runs only after LoadRecords, so the rows on screen are already
                // the first page when the offset is zeroed.
                FilterProp.OffSet = 0;
                int pageCount = (int)Math.Ceiling((double)TotalBranchCount / FilterProp.PageSize);
                TotalPages = new ObservableCollection<int>(Enumerable.Range(1, pageCount));
                TotalOffsets = Math.Max(TotalPages.Count - 1, 0) * FilterProp.PageSize;

                // The result toast appears only when a branch or location filter is set, not for
                // plain keyword searches.
                if (FilterProp.BranchID > 0 || FilterProp.LocationID > 0)
                {
                    Toaster.ShowToast($"{TotalBranchCount} result(s) found.");
                }

            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
        }


        /// <summary>
        /// Fetches the page of rows described by FilterProp (keyword, IDs, OffSet, PageSize) and
        /// replaces Branches with it. Selection is reset first because the IDs in SelectedBranches
        /// refer to the rows being replaced. IsCheckAllToggle is set false after the new collection
        /// is in place, so the flag is pushed onto the new rows.
        /// </summary>
        public async override Task LoadRecords(object obj = null)
        {
            try
            {
                System.Console.WriteLine("EXECUTED------------------------");
                CurrentSelectedData = null;
                SelectedBranches = new List<int>();

                var list = await _tblbranchDA.GetBranchData(FilterProp);
                Branches = new ObservableCollection<TblBranch>(list);
                IsCheckAllToggle = false;
            }
            catch (Exception ex)
            {
                FailedMsg(ex.Message);
            }
        }

        /// <summary>
        /// OnPullLoadRecords is async void and waits one second before reading FilterProp, so the
        /// ResetData message sent next reaches any subscribed FilterViewModel first. Its handler
        /// nulls the shared filter, and the Clear_Filter path then replaces it with a new
        /// FilterModel.
        /// </summary>
        void PullToRefresh()
        {
            OnPullLoadRecords("Clear_Filter");
            MessagingCenter.Send(this, "ResetData");
        }

        /// <summary>
        /// A null argument keeps the current branch and location filter but empties the keyword.
        /// The string Clear_Filter swaps in a fresh FilterModel, and any other string becomes the
        /// search keyword. A non-string argument fails the cast and ends in the catch. Paging
        /// always restarts at page 1, offset 0.
        /// </summary>
        public async void OnPullLoadRecords(object obj = null)
        {
            try
            {
                IslistLoading = true;
                await Task.Delay(1000);
                if (obj != null)
                {
                    var param = (string)obj;

                    if (param != "Clear_Filter")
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

                await LoadPaginationComponents();
            }
            catch (Exception ex)
            {
                FailedMsg($"{GetType().Name} : {ex.Message}");
            }

            // Placed after the try/catch so the loading indicator is cleared whether or not the
            // reload failed.
            IslistLoading = false;
        }

        /// <summary>
        /// The parameter "0" steps back one page and any other string steps forward. With PageSize
        /// 10 and TotalOffsets 20, starting at offset 0: next gives offset 10 and page 2, next
        /// again gives offset 20 and page 3, and a further next only shows the last-page toast. The
        /// stops compare for equality, so they depend on OffSet stepping from 0 in multiples of
        /// PageSize.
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
                        await this.LoadRecords();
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
                        FilterProp.OffSet += FilterProp.PageSize;
                        CurrentPage += 1;
                        await this.LoadRecords();

                    }
                    else
                    {
                        Toaster.ShowToast("Last page reached!");
                    }
                }
            }
        }


        /// <summary>
        /// Expects the tapped ViewCell and flips its checkbox named CheckerBx. Unchecking also sets
        /// the row background back to the default colour, while checking leaves the background as
        /// it is. A sender of another type fails the cast and is reported by toast.
        /// </summary>
        private void OnTappedListItem(object sender)
        {
            try
            {
                var v = ((ViewCell)sender);

                if (v.View != null)
                {
                    var checkBox = v.FindByName<CheckBox>("CheckerBx");

                    if (checkBox != null)
                    {
                        if (checkBox.IsChecked)
                        {
                            checkBox.IsChecked = false;
                            v.View.BackgroundColor = Color.Default;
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
        /// The command parameter is a tuple of the checkbox and its new state. Both the checked and
        /// unchecked paths call InvokeSelectedLocalID with the row's BranchID, which toggles
        /// membership rather than setting it from the state.
        /// </summary>
        private void OnCheckBoxChecked(object sender)
        {
            try
            {
                if (sender is Tuple<CheckBox, bool> checkBoxParam)
                {
                    CheckBox checkBox = checkBoxParam.Item1;
                    bool? isChecked = checkBoxParam.Item2;
                    if (isChecked == true)
                    {
                        if(checkBox.BindingContext is TblBranch tblBranch)
                        {
                            InvokeSelectedLocalID(tblBranch.BranchID);
                        }

                    }
                    else
                    {
                        if (checkBox.BindingContext is TblBranch tblBranch)
                        {
                            InvokeSelectedLocalID(tblBranch.BranchID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Toaster.ShowToast($"{GetType().Name}" +
                                            $"VM Ex:{ex.Message}");
            }
        }

        /// <summary>
        /// Toggles the ID in SelectedBranches: starting from [3], passing 5 gives [3, 5], and
        /// passing 3 then gives [5]. The list is the shared static one, so every instance sees the
        /// change.
        /// </summary>
        public void InvokeSelectedLocalID(int LocalID)
        {
            try
            {
                bool exists = SelectedBranches.Contains(LocalID);

                if (exists == false)
                {
                    SelectedBranches.Add(LocalID);
                }
                else
                {
                    SelectedBranches.Remove(LocalID);
                }

                Console.WriteLine($"SelectedID's: " + SelectedBranches.Count);
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
        }

        /// <summary>
        /// Opens the CSV import modal only when Toaster.ModalLimiter(0) returns true; a ReInitData
        /// message from ImportCSVVM reloads the list through the subscription set up in MsgCenter.
        /// </summary>
        public async override void ImportModal()
        {
            try
            {
                if (await Toaster.ModalLimiter(0))
                    await Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(new ImportCSV(), false);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }

        public async void Filtering()
        {
            if (await Toaster.ModalLimiter(0))
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(new FilterModal(), false);
        }

        /// <summary>
        /// "0" opens an empty register form, any other string opens the edit form for
        /// CurrentSelectedData, and a null parameter does nothing. The shared filter is replaced
        /// with a fresh FilterModel before either form opens. CurrentSelectedData is null after
        /// each LoadRecords, so editing needs a row chosen since the last reload; otherwise a toast
        /// is shown.
        /// </summary>
        public async override void RegisterOrEdit(object obj)
        {
            try
            {
                if (await Toaster.ModalLimiter(0))
                {
                    if (obj != null)
                    {
                        FilterProp = new FilterModel();
                        if ((string)obj == "0")
                        {
                            await Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(new RegisterOrEdit(null), false);
                            return;
                        }
                        else
                        {
                            if (CurrentSelectedData != null)
                            {
                                await Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(new RegisterOrEdit(CurrentSelectedData), false);
                                return;
                            }

                            Toaster.ShowToast($"No item selected");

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
        /// Works on SelectedBranches after a Yes/No confirmation, deleting each ID separately and
        /// counting results, so one failed delete does not stop the rest. For example, 3 selected
        /// with one failure reports Success: 2, failed: 1. The filter is then reset and
        /// OnPullLoadRecords reloads without being awaited; that reload clears the selection.
        /// Returns true when nothing is selected or the user answers No, and false only when an
        /// exception is caught.
        /// </summary>
        public async override Task<bool> DeleteMultiRecord(List<int> local_id)
        {
            try
            {
                if (SelectedBranches.Count > 0)
                {
                    int success = 0;
                    int failed = 0;

                    bool result = await Xamarin.Forms.Application.Current.MainPage
                    .DisplayAlert("Confirm Delete", $"Are you sure you want to delete selected {SelectedBranches.Count} item(s)?", "Yes", "No");

                    if (result)
                    {
                        FilterProp = new FilterModel();
                        foreach (int local in SelectedBranches)
                        {
                            bool isSuccess = await _tblbranchDA.DeleteData(local);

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
        /// Clears the shared static lists in place rather than replacing them, so every instance
        /// holding the same collections sees them empty; returns false if clearing throws.
        /// </summary>
        public override Task<bool> ResetStatics()
        {
            try
            {
                SelectedBranches.Clear();
                Branches.Clear();
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                FailedMsg("Reset Failed: " + ex.Message);
            }

            return Task.FromResult(false);
        }

        public async void AboutBranch(object sender)
        {
            try
            {
                // The total comes from GetTotalBranchCount, a separate call from the filtered
                // count used for paging.
                int TotalBranch = await _tblbranchDA.GetTotalBranchCount();
                string message = $"Total: {TotalBranch}\n" +
                                 $"Assigned: \n" +
                                 $"Unassigned: ";

                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Branch Info", message, "Ok");
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
        }
    }
}
