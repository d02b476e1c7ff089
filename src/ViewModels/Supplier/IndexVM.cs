/*
 * Drives the supplier list screen. It loads a page of suppliers through the ITblSupplierDA service
 * using a shared FilterModel, works out page numbers and offsets, tracks which rows are ticked,
 * and opens the import, filter and register/edit modals. Reloads go through OnPullLoadRecords,
 * which sets the keyword or resets the filter, returns to page 1, and then calls LoadRecords and
 * LoadPaginationComponents in that order. The modal view models report back over MessagingCenter,
 * so their messages trigger a reload only after MsgCenter has been called. The list, selection,
 * selected row and filter live in static fields, so every IndexVM instance reads and writes the
 * same values.
 */
using MelvaRix.Abstract.VM;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.Supplier.Modal;
using MelvaRix.Views.Supplier.Modal;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.Supplier
{
    public class IndexVM : Ab_IndexVM
    {
        readonly ITblSupplierDA _supplierDA = DependencyService.Get<ITblSupplierDA>();

        /// <summary>
        /// This field is static, like _selectedSuppliers, _currentSelectedData and _filt, so the
        /// state outlives any single view model instance. That is how FilterViewModel's own IndexVM
        /// can change the filter this screen reads.
        /// </summary>
        private static ObservableCollection<Models.Tables.TblSupplier> _suppliers;
        private static List<int> _selectedSuppliers = new List<int>();
        /// <summary>
        /// The page number shown to the user starts at 1. PageNavigator keeps it in step with
        /// FilterProp.OffSet, and every reload sets it back to 1.
        /// </summary>
        private int _currentPage = 1;
        private ObservableCollection<int> _totalPages;
        private static Models.Tables.TblSupplier _currentSelectedData;
        private int _totalSupplierCount;
        private static FilterModel _filt = new FilterModel();
        /// <summary>
        /// Holds the offset of the first row on the last page, set by LoadPaginationComponents.
        /// PageNavigator will not move forward once FilterProp.OffSet equals it.
        /// </summary>
        private int _totalOffset;
        private bool _isCheckAllToggle;
        public IndexVM()
        {
        }
        public bool IsCheckAllToggle
        {
            get { return _isCheckAllToggle; }
            // Copies the value onto every loaded row's IsCheckAll. When no list is loaded, only
            // the flag itself changes.
            set
            {
                _isCheckAllToggle = value;
                if (Suppliers != null)
                {
                    foreach (var item in Suppliers)
                    {
                        item.IsCheckAll = value;
                    }
                }
                OnPropertyChanged(nameof(IsCheckAllToggle));
            }
        }
        /// <summary>
        /// Holds the IDs of ticked rows. InvokeSelectedLocalID adds and removes IDs in place, which
        /// raises no change notification, and LoadRecords replaces the list with an empty one.
        /// </summary>
        public List<int> SelectedSuppliers
        {
            get { return _selectedSuppliers; }
            set
            {
                _selectedSuppliers = value;
                OnPropertyChanged(nameof(SelectedSuppliers));
            }
        }
        public Models.Tables.TblSupplier CurrentSelectedData
        {
            get { return _currentSelectedData; }
            set { _currentSelectedData = value; OnPropertyChanged(nameof(CurrentSelectedData)); }
        }
        public ObservableCollection<Models.Tables.TblSupplier> Suppliers
        {
            get { return _suppliers; }
            set { _suppliers = value; OnPropertyChanged(nameof(Suppliers)); }
        }
        public int TotalSupplierCount
        {
            get { return _totalSupplierCount; }
            set { _totalSupplierCount = value; OnPropertyChanged(nameof(TotalSupplierCount)); }
        }
        public ObservableCollection<int> TotalPages
        {
            get { return _totalPages; }
            set { _totalPages = value; OnPropertyChanged(nameof(TotalPages)); }
        }
        public FilterModel FilterProp
        {
            get { return _filt; }
            set
            {
                _filt = value;
                OnPropertyChanged(nameof(FilterProp));
            }
        }
        public int TotalOffsets
        {
            get { return _totalOffset; }
            set { _totalOffset = value; OnPropertyChanged(nameof(TotalOffsets)); }
        }
        public int CurrentPage
        {
            get { return _currentPage; }
            set
            {
                _currentPage = value;
                OnPropertyChanged(nameof(CurrentPage));
            }
        }

        #region Commands
        /// <summary>
        /// Each getter builds a new Command every time it is read. SearchCommand passes its
        /// parameter to OnPullLoadRecords as the keyword.
        /// </summary>
        public ICommand SearchCommand => new Xamarin.Forms.Command(OnPullLoadRecords);
        public ICommand OnPullRefreshCommand => new Xamarin.Forms.Command(PullToRefresh);
        public ICommand ImportCommand => new Xamarin.Forms.Command(ImportModal);
        public ICommand FilteringCommand => new Xamarin.Forms.Command(Filtering);
        public ICommand RegisterOrEditCommand => new Xamarin.Forms.Command(RegisterOrEdit);
        /// <summary>
        /// Deletes whatever SelectedSuppliers holds at the moment the command runs.
        /// </summary>
        public ICommand DeleteCommand => new Xamarin.Forms.Command(async () => await DeleteMultiRecord(SelectedSuppliers));
        public ICommand PageNavigatorCommand => new Xamarin.Forms.Command(PageNavigator);
        public ICommand TappedListViewItemCommand => new Xamarin.Forms.Command(OnTappedListItem);
        public ICommand CheckBoxCheckedCommand => new Xamarin.Forms.Command(OnCheckBoxChecked);
        #endregion

        #region SubscribedModal
        /// <summary>
        /// Detaches the four handlers that MsgCenter attaches for this instance.
        /// </summary>
        public void UnSubMsgCenter()
        {
            MessagingCenter.Unsubscribe<RegisterVM>(this, "ReInitData");
            MessagingCenter.Unsubscribe<ImportCSVVM>(this, "ReInitData");
            MessagingCenter.Unsubscribe<FilterViewModel>(this, "FilterCollection");
            MessagingCenter.Unsubscribe<FilterViewModel>(this, "ClearFilter");
        }
        /// <summary>
        /// A save from registration or import, or an applied filter, reloads with the current
        /// filter and an empty keyword. ClearFilter reloads with a fresh FilterModel.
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
        #endregion
        /// <summary>
        /// Counts the matching suppliers and rebuilds the page list. Example: 23 suppliers with
        /// PageSize 10 gives ceil(2.3) = 3 pages, TotalPages {1,2,3} and TotalOffsets 20. With 0
        /// matches the range is empty and TotalOffsets is 0, so PageNavigator reports both the
        /// first and the last page as reached.
        /// </summary>
        public async System.Threading.Tasks.Task LoadPaginationComponents()
        {
            TotalSupplierCount = await _supplierDA.CountSuppliersFiltered(FilterProp);
            // Resets the offset to the first page. This matches the page LoadRecords has just
            // loaded, because OnPullLoadRecords already set the offset to 0 before that call.
            FilterProp.OffSet = 0;
            int noOfPages = (int)Math.Ceiling((double)TotalSupplierCount / (double)FilterProp.PageSize);
            TotalPages = new ObservableCollection<int>(Enumerable.Range(1, noOfPages));
            TotalOffsets = TotalPages.Count > 0 ? (TotalPages.Count - 1) * FilterProp.PageSize : 0;
            // The result-count toast appears only when a date bound is set, which is after
            // FilterViewModel.Submit.
            if (FilterProp.DateTimeFrom != null || FilterProp.DateTimeTo != null)
            {
                Toaster.ShowToast($"{TotalSupplierCount} result(s) found.");
            }
        }
        /// <summary>
        /// Clears the selected row and the tick list before fetching, because those IDs would refer
        /// to rows no longer shown. Errors go to FailedMsg and leave the previous Suppliers in
        /// place.
        /// </summary>
        public override async System.Threading.Tasks.Task LoadRecords(object obj = null)
        {
            try
            {
                System.Console.WriteLine("EXECUTED------------------------");
                CurrentSelectedData = null;
                SelectedSuppliers = new List<int>();
                var response = await _supplierDA.GetSupplierData(FilterProp);
                Suppliers = new ObservableCollection<Models.Tables.TblSupplier>(response);
                // This is set after the new collection is assigned, so the reset unticks the fresh
                // rows.
                IsCheckAllToggle = false;
            }
            catch (Exception ex)
            {
                FailedMsg("Failed to load data: " + ex.Message);
            }
        }
        /// <summary>
        /// OnPullLoadRecords is async void and yields at its one-second delay, so ResetData is sent
        /// before the reload continues. A ResetData subscriber such as FilterViewModel nulls the
        /// shared filter and resets its dates, and then the Clear_Filter branch installs a new
        /// FilterModel.
        /// </summary>
        private void PullToRefresh()
        {
            OnPullLoadRecords("Clear_Filter");
            MessagingCenter.Send(this, "ResetData");
        }
        /// <summary>
        /// obj decides how the filter changes. Null clears only the keyword, the text Clear_Filter
        /// replaces the whole filter, and any other string becomes the keyword. A non-string
        /// argument fails the cast and is reported by the catch.
        /// </summary>
        public async void OnPullLoadRecords(object obj = null)
        {
            try
            {
                IslistLoading = true;
                await System.Threading.Tasks.Task.Delay(1000);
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
                else { FilterProp.WildCardKeyWord = string.Empty; }
                // Every reload returns to page 1 so that CurrentPage and OffSet agree.
                CurrentPage = 1;
                FilterProp.OffSet = 0;
                // Records are loaded first and the count second. LoadPaginationComponents sets
                // OffSet to 0 again, which still matches the page that was just loaded.
                await LoadRecords();
                await LoadPaginationComponents();
            }
            catch (Exception ex)
            {
                FailedMsg($"{GetType().Name} : {ex.Message}");
            }
            // This sits outside the try, so the loading indicator is also cleared after a failure.
            IslistLoading = false;
        }
        /// <summary>
        /// A parameter of "0" moves back one page, and any other string moves forward. Example with
        /// PageSize 10 and TotalOffsets 20: from offset 10, moving forward gives offset 20 and page
        /// 3, and moving forward again shows the last-page toast. A null parameter does nothing.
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
        /// <summary>
        /// sender must be the tapped ViewCell; otherwise the cast throws and the message is
        /// toasted. Tapping flips the cell's CheckerBx check box, and only unticking also resets
        /// the cell background to Default.
        /// </summary>
        private void OnTappedListItem(object sender)
        {
            try
            {
                var param = (ViewCell)sender;
                if (param.View != null)
                {
                    var checkBox = param.FindByName<CheckBox>("CheckerBx");
                    if (checkBox != null)
                    {
                        if (checkBox.IsChecked)
                        {
                            checkBox.IsChecked = false;
                            param.View.BackgroundColor = Xamarin.Forms.Color.Default;
                        }
                        else
                        {
                            checkBox.IsChecked = true;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
        }
        /// <summary>
        /// Expects a Tuple of the check box and its new state. Both branches make the same call,
        /// and InvokeSelectedLocalID flips membership. A tick therefore adds the bound supplier's
        /// ID, and the matching untick removes it.
        /// </summary>
        private void OnCheckBoxChecked(object sender)
        {
            try
            {
                if (sender is Tuple<CheckBox, bool> tupleData)
                {
                    var checkox = tupleData.Item1;
                    var val = tupleData.Item2;
                    if (val)
                    {
                        if (checkox.BindingContext is TblSupplier item)
                        {
                            InvokeSelectedLocalID(item.SupplierID);
                        }
                    }
                    else
                    {
                        if (checkox.BindingContext is TblSupplier item)
                        {
                            InvokeSelectedLocalID(item.SupplierID);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Toaster.ShowToast($"{GetType().Name} VM Ex:{ex.Message}");
            }
        }
        /// <summary>
        /// Toggles membership: for ID 5, the first call adds it and a second call removes it. The
        /// list changes in place, so no SelectedSuppliers change notification is raised.
        /// </summary>
        public void InvokeSelectedLocalID(int LocalID)
        {
            try
            {
                bool isExist = SelectedSuppliers.Contains(LocalID);
                if (!isExist)
                {
                    SelectedSuppliers.Add(LocalID);
                }
                else
                {
                    SelectedSuppliers.Remove(LocalID);
                }

                System.Console.WriteLine("SelectedID's: " + SelectedSuppliers.Count.ToString());
            }
            catch (System.Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
        }
        /// <summary>
        /// Toaster.ModalLimiter gates each modal push, and the import modal is shown only when it
        /// returns true.
        /// </summary>
        public async override void ImportModal()
        {
            try
            {
                if (await Toaster.ModalLimiter())
                {
                    await Application.Current.MainPage.Navigation.PushModalAsync(new ImportCSV(), false);
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }
        public async void Filtering()
        {
            if (await Toaster.ModalLimiter())
            {
                await Application.Current.MainPage.Navigation.PushModalAsync(new FilterModal(), false);
            }
        }
        /// <summary>
        /// "0" opens an empty registration form, and any other string edits CurrentSelectedData, or
        /// toasts if no row is selected. The shared filter is replaced with a fresh FilterModel
        /// before either modal opens, and a null parameter does nothing.
        /// </summary>
        public override async void RegisterOrEdit(object obj)
        {
            try
            {
                if (await Toaster.ModalLimiter())
                {
                    if (obj != null)
                    {
                        var command = (string)obj;
                        FilterProp = new FilterModel();
                        if (command == "0")
                        {
                            await Application.Current.MainPage.Navigation.PushModalAsync(new RegisterOrEdit(), false);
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
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Works from SelectedSuppliers: it asks for confirmation, deletes the IDs one at a time
        /// while counting results, and then reloads. Example: with 3 ticked and one delete
        /// returning false, the toast shows Success: 2, failed: 1. It returns true even when
        /// nothing is selected or the user declines, and false only after an exception.
        /// </summary>
        public async override System.Threading.Tasks.Task<bool> DeleteMultiRecord(List<int> local_id)
        {
            try
            {
                if (SelectedSuppliers.Count > 0)
                {
                    int success = 0;
                    int failed = 0;
                    bool isConfirmed = await Application.Current.MainPage.DisplayAlert("Confirm Delete", $"Are you sure you want to delete selected {SelectedSuppliers.Count} item(s)?", "Yes", "No");
                    if (isConfirmed)
                    {
                        // The filter is reset so that the reload after deleting shows the whole
                        // list from page 1.
                        FilterProp = new FilterModel();
                        foreach (var id in SelectedSuppliers)
                        {
                            var checker = await _supplierDA.DeleteData(id);
                            if (checker)
                            {
                                success += 1;
                            }
                            else { failed += 1; }
                        }
                        Toaster.ShowToast($"Finished! Success: {success}, failed: {failed}");
                        OnPullLoadRecords();
                    }
                }
                else
                {
                    Toaster.ShowToast("No item(s) selected!");
                }
                return await System.Threading.Tasks.Task.FromResult(true);
            }
            catch (Exception ex)
            {
                FailedMsg("Failed to launch remove page: " + ex.Message);
            }
            return await System.Threading.Tasks.Task.FromResult(false);
        }
        /// <summary>
        /// Empties the shared selection and list in place. If Suppliers was never loaded, Clear
        /// throws after the selection is already cleared, and the method returns false.
        /// </summary>
        public async override System.Threading.Tasks.Task<bool> ResetStatics()
        {
            try
            {
                SelectedSuppliers.Clear();
                Suppliers.Clear();
                return await System.Threading.Tasks.Task.FromResult(true);
            }
            catch (System.Exception ex)
            {
                FailedMsg("Reset Failed: " + ex.Message);
            }
            return await System.Threading.Tasks.Task.FromResult(false);
        }
    }
}
