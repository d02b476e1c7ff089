/*
 * Backs a paged list of locations. It loads one page of TblLocation records through ITblLocationDA
 * using a shared FilterModel, tracks which rows are checked and moves between pages. It also opens
 * modals for import, filtering and register/edit, and deletes checked rows after confirmation. A
 * full reload goes through OnPullLoadRecords: it resets the page to 1, fetches the rows with
 * LoadRecords, then recomputes the count, page list and last offset in LoadPaginationComponents.
 * PageNavigator later only shifts the offset within those bounds. The list, the selection and the
 * filter live in static fields, so every IndexVM instance reads and writes the same ones, and
 * MessagingCenter messages from the modal view models trigger reloads once MsgCenter has been
 * called.
 */
using MelvaRix.Abstract.VM;
using MelvaRix.Views.Location.Modal;
using MelvaRix.ViewModels.Location.Modal;
using MelvaRix.Utilities;
using MelvaRix.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using MelvaRix.Models.Tables;
using MelvaRix.Interface.DA;
using MelvaRix.DatabaseHelper;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.Location
{
    public class IndexVM : Ab_IndexVM
    {
        #region NORMAL DATA BINDING
        private ObservableCollection<int> _totalPages;
        private int _totalLocationCount = 0;
        /// <summary>
        /// Holds the OffSet of the last page; PageNavigator stops moving forward once
        /// FilterProp.OffSet equals it.
        /// </summary>
        private int _totalOffset = 0;
        private bool _isCheckAllToggle;

        public ObservableCollection<TblLocation> Locations
        {
            get => _locations;
            set
            {
                _locations = value;
                OnPropertyChanged(nameof(Locations));
            }
        }

        /// <summary>
        /// Setting this writes the same value to IsCheckAll on every currently loaded location;
        /// LoadRecords sets it to false after each load, so the rows of a new page start with
        /// IsCheckAll false.
        /// </summary>
        public bool IsCheckAllToggle
        {
            get => _isCheckAllToggle;
            set
            {
                _isCheckAllToggle = value;
                if (Locations != null)
                    foreach (var itm in Locations) { itm.IsCheckAll = value; }
                OnPropertyChanged(nameof(IsCheckAllToggle));
            }
        }
        /// <summary>
        /// Row that the edit path of RegisterOrEdit opens; LoadRecords sets it to null, so an edit
        /// needs a row chosen after the latest load.
        /// </summary>
        public TblLocation CurrentSelectedData
        {
            get => _currentSelectedData;
            set
            {
                _currentSelectedData = value;
                OnPropertyChanged(nameof(CurrentSelectedData));
            }
        }

        /// <summary>
        /// IDs of checked rows, toggled by InvokeSelectedLocalID and read by DeleteMultiRecord;
        /// LoadRecords replaces it with an empty list.
        /// </summary>
        public List<int> SelectedLocations
        {
            get => _selectedLocations;
            set
            {
                _selectedLocations = value;
                OnPropertyChanged(nameof(SelectedLocations));
            }
        }

        public int TotalLocationCount
        {
            get => _totalLocationCount;
            set
            {
                _totalLocationCount = value;
                OnPropertyChanged(nameof(TotalLocationCount));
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

        /// <summary>
        /// Backed by a static field, so an IndexVM created elsewhere, as FilterViewModel does, sets
        /// the filter this page uses on its next reload; the ResetData handler in FilterViewModel
        /// can set it to null.
        /// </summary>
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
        #region Commands
        /// <summary>
        /// Commands are expression-bodied, so each read builds a new Command; SearchCommand passes
        /// its parameter to OnPullLoadRecords as the search keyword.
        /// </summary>
        public ICommand SearchCommand => new Xamarin.Forms.Command<object>(OnPullLoadRecords);
        public ICommand OnPullRefreshCommand => new Xamarin.Forms.Command(PullToRefresh);
        public ICommand ImportCommand => new Xamarin.Forms.Command(ImportModal);
        public ICommand FilteringCommand => new Xamarin.Forms.Command(Filtering);
        public ICommand RegisterOrEditCommand => new Xamarin.Forms.Command(RegisterOrEdit);
        /// <summary>
        /// Deletes whatever is in SelectedLocations at the moment the command runs.
        /// </summary>
        public ICommand DeleteCommand => new Xamarin.Forms.Command(async () => await DeleteMultiRecord(SelectedLocations));
        public ICommand PageNavigatorCommand => new Xamarin.Forms.Command<object>(PageNavigator);

        public ICommand TappedListViewItemCommand => new Xamarin.Forms.Command<object>(OnTappedListItem); //Added for LIstViewItmTapped
        public ICommand CheckBoxCheckedCommand => new Xamarin.Forms.Command<object>(OnCheckBoxChecked); //Added for Checkbox EventClicked

        #endregion
        #region Virtual Initialization
        /// <summary>
        /// Removes the four subscriptions that MsgCenter adds.
        /// </summary>
        public void UnSubMsgCenter()
        {
            Xamarin.Forms.MessagingCenter.Unsubscribe<RegisterVM>(this, "ReInitData");
            Xamarin.Forms.MessagingCenter.Unsubscribe<ImportCSVVM>(this, "ReInitData");
            Xamarin.Forms.MessagingCenter.Unsubscribe<FilterViewModel>(this, "FilterCollection");
            Xamarin.Forms.MessagingCenter.Unsubscribe<FilterViewModel>(this, "ClearFilter");
        }
        /// <summary>
        /// Register and import completions and filter submission reload with the current filter,
        /// since a null argument keeps everything but the keyword; ClearFilter passes Clear_Filter
        /// so the filter is replaced by a new FilterModel.
        /// </summary>
        public void MsgCenter()
        {
            Xamarin.Forms.MessagingCenter.Subscribe<RegisterVM>(this, "ReInitData", sender => OnPullLoadRecords());
            Xamarin.Forms.MessagingCenter.Subscribe<ImportCSVVM>(this, "ReInitData", sender => OnPullLoadRecords());
            Xamarin.Forms.MessagingCenter.Subscribe<FilterViewModel>(this, "FilterCollection", sender => OnPullLoadRecords());
            Xamarin.Forms.MessagingCenter.Subscribe<FilterViewModel>(this, "ClearFilter", sender => OnPullLoadRecords("Clear_Filter"));
        }
        /// <summary>
        /// Counts matching rows with the current filter, then derives the pages; it also resets
        /// OffSet to 0, so it belongs only at the end of a full reload.
        /// </summary>
        public async System.Threading.Tasks.Task LoadPaginationComponents()
        {
            try
            {
                TotalLocationCount = await _locationDA.CountLocationsFiltered(FilterProp);
                FilterProp.OffSet = 0;
                // Example: 45 rows with PageSize 20 gives Ceiling(2.25) = 3 pages, numbered 1 to
                // 3, and TotalOffsets = 2 * 20 = 40; with 0 rows the list is empty and Math.Max
                // keeps TotalOffsets at 0.
                var count = (int)Math.Ceiling(TotalLocationCount / (double)FilterProp.PageSize);
                TotalPages = new ObservableCollection<int>(Enumerable.Range(1, count));
                TotalOffsets = Math.Max(TotalPages.Count - 1, 0) * FilterProp.PageSize;

                // The result toast appears only when the location or description filter is set,
                // not for a keyword search alone.
                if (FilterProp.LocationID > 0 || FilterProp.Description?.Length > 0)
                {
                    Toaster.ShowToast($"{TotalLocationCount} result(s) found.");
                }
            }
            catch (Exception ex)
            {
                Toaster.ShowToast($"{ex.Message}");
            }
        }
        /// <summary>
        /// Resolved once per instance from the Xamarin.Forms DependencyService.
        /// </summary>
        private readonly ITblLocationDA _locationDA = Xamarin.Forms.DependencyService.Get<ITblLocationDA>();
        private TblLocation _currentSelectedData = new TblLocation();
        /// <summary>
        /// Fetches only the rows. Clearing the selection first keeps SelectedLocations and
        /// CurrentSelectedData from pointing at rows of an older page. An exception is reported
        /// through FailedMsg and leaves the previous list in place.
        /// </summary>
        public override async System.Threading.Tasks.Task LoadRecords(object obj = null)
        {
            try
            {
                Console.WriteLine("EXECUTED------------------------");
                CurrentSelectedData = null;
                SelectedLocations = new List<int>();
                var recordsGrid = await _locationDA.GetLocationData(FilterProp);
                Locations = new ObservableCollection<TblLocation>(recordsGrid);
                IsCheckAllToggle = false;
            }
            catch (Exception ex) { FailedMsg($"Failed to load data: {ex.Message}"); }
        }
        /// <summary>
        /// OnPullLoadRecords returns at its first await, so the ResetData message, which
        /// FilterViewModel answers by nulling the shared filter and clearing its fields, is handled
        /// before the delayed reload replaces the filter with a new FilterModel.
        /// </summary>
        private void PullToRefresh()
        {
            OnPullLoadRecords("Clear_Filter");
            Xamarin.Forms.MessagingCenter.Send<IndexVM>(this, "ResetData");
        }
        /// <summary>
        /// Being async void, it cannot be awaited by callers and its exceptions are caught here.
        /// The argument must be a string or null: null clears only the keyword and keeps the
        /// location and description filter, Clear_Filter replaces the whole filter, and any other
        /// string becomes the keyword; another type fails the cast and is reported by FailedMsg.
        /// </summary>
        public async void OnPullLoadRecords(object obj = null)
        {
            try
            {
                IslistLoading = true;
                // The one-second wait keeps the loading indicator visible and delays the filter
                // changes below.
                await System.Threading.Tasks.Task.Delay(1000);
                if (obj != null)
                {
                    if (((string)obj) != "Clear_Filter")
                        FilterProp.WildCardKeyWord = (string)obj;
                    else
                        FilterProp = new FilterModel();
                }
                else
                {
                    FilterProp.WildCardKeyWord = string.Empty;
                }
                CurrentPage = 1;
                FilterProp.OffSet = 0;
                // Rows load before the pagination data, and both read the same FilterProp.
                await LoadRecords();
                await LoadPaginationComponents();
            }
            catch (Exception ex) { FailedMsg($"{this.GetType().Name} : {ex.Message}"); }
            // Placed outside the try so the indicator is turned off even after a failure.
            IslistLoading = false;
        }
        /// <summary>
        /// Parameter 0 moves back one page, any other string moves forward. Neither direction
        /// recounts pages; both rely on TotalOffsets from the last full reload. Example with
        /// PageSize 20 and TotalOffsets 40: forward goes from offset 0 to 20 to 40, then reports
        /// the last page; back from 40 returns to 20, then 0.
        /// </summary>
        private async void PageNavigator(object obj)
        {
            if (obj != null)
            {
                if (((string)obj) == "0")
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
        /// Toggles the checkbox named CheckerBx inside the tapped cell; unchecking also resets the
        /// cell background. SelectedLocations is not touched here, only through OnCheckBoxChecked.
        /// </summary>
        private void OnTappedListItem(object sender)
        {
            try
            {
                var viewCell = (Xamarin.Forms.ViewCell)sender;
                if (viewCell.View != null)
                {
                    var checkbox = viewCell.FindByName<Xamarin.Forms.CheckBox>("CheckerBx");

                    if (checkbox != null)
                    {
                        if (checkbox.IsChecked)
                        {
                            checkbox.IsChecked = false;
                            viewCell.View.BackgroundColor = Xamarin.Forms.Color.Default;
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
                Toaster.ShowToast($"{ex.Message}");
            }
        }

        /// <summary>
        /// Expects a Tuple of the checkbox and its new state; other parameter types are ignored.
        /// Both branches call the same toggle, so whether the row's ID is added or removed depends
        /// on its current membership in SelectedLocations, not on the bool.
        /// </summary>
        private void OnCheckBoxChecked(object sender)
        {
            try
            {
                if (sender is Tuple<Xamarin.Forms.CheckBox, bool> eventArgs)
                {
                    var checkbox = eventArgs.Item1;
                    var isChecked = eventArgs.Item2;
                    if (isChecked) //Add Value
                    {
                        if (checkbox.BindingContext is TblLocation item)
                        {
                            InvokeSelectedLocalID(item.LocationID);
                        }
                    }
                    else//Remove Value
                    {
                        if (checkbox.BindingContext is TblLocation item)
                        {
                            InvokeSelectedLocalID(item.LocationID);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Toaster.ShowToast($"{this.GetType().Name} VM Ex:{e.Message}");
            }
        }

        /// <summary>
        /// Adds the ID when absent and removes it when present, so the list never holds an ID
        /// twice.
        /// </summary>
        public void InvokeSelectedLocalID(int LocalID)
        {
            try
            {
                var res = SelectedLocations.Contains(LocalID);
                if (!res)
                {
                    this.SelectedLocations.Add(LocalID);
                }
                else
                {
                    this.SelectedLocations.Remove(LocalID);
                }
                Console.WriteLine($"SelectedID's: {SelectedLocations.Count}");
            }
            catch (Exception ex)
            {
                Toaster.ShowToast($"{ex.Message}");
            }
        }
        #endregion

        #region Core Logic
        /// <summary>
        /// Opens the import modal only when Toaster.ModalLimiter allows it; the ReInitData
        /// subscription in MsgCenter reloads the list when an ImportCSVVM sends that message.
        /// </summary>
        public override async void ImportModal()
        {
            try
            {
                if (await Toaster.ModalLimiter())
                {
                    await Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(new ImportCSV(), false);
                }
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
        }
        public async void Filtering()
        {
            if (await Toaster.ModalLimiter())
            {
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(new FilterModal(), false);
            }
        }
        /// <summary>
        /// Parameter 0 opens the form empty for a new location; any other string opens it for
        /// CurrentSelectedData. The shared filter is reset before either, so the reload that
        /// follows ReInitData shows unfiltered data.
        /// </summary>
        public override async void RegisterOrEdit(object obj)
        {
            try
            {
                if (await Toaster.ModalLimiter() && obj != null)
                {
                    var result_val = (string)obj;
                    FilterProp = new FilterModel();
                    if (result_val == "0")
                    {
                        await Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(new RegisterOrEdit(null), false);
                    }
                    else
                    {
                        if (CurrentSelectedData != null)
                        {
                            await Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(new RegisterOrEdit(CurrentSelectedData), false);
                        }
                        else
                            Toaster.ShowToast("No item selected");
                    }
                }
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
        }
        /// <summary>
        /// Works over SelectedLocations and asks for confirmation first. The location the current
        /// user is logged into is never deleted: it is logged as an information entry and counted
        /// as failed. Example: with 3, 7 and 9 selected, 7 logged in, 3 deleted and 9 refused by
        /// DeleteData, the toast reads Success: 1, failed: 2. Returns true when no exception
        /// occurs, also when nothing is selected or the user answers No.
        /// </summary>
        public override async System.Threading.Tasks.Task<bool> DeleteMultiRecord(List<int> local_id)
        {
            try
            {
                if (SelectedLocations.Count > 0)
                {
                    int success = 0;
                    int failed = 0;
                    var result = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Confirm Delete", $"Are you sure you want to delete selected {SelectedLocations.Count} item(s)?", "Yes", "No");

                    if (result)
                    {
                        // The filter is reset so the reload afterwards shows all locations.
                        FilterProp = new FilterModel();
                        foreach (var id in SelectedLocations)
                        {
                            if(id != CurrentUser._CurrentUser.LoggedLocationID)
                            {
                                var removed = await _locationDA.DeleteData(id);
                                if (removed)
                                {
                                    success += 1;
                                }
                                else
                                {
                                    failed += 1;
                                }
                            }
                            else
                            {
                                var log = new TblLogs();
                                log.ModuleID = (int)ModuleDescription.Location;
                                log.ModuleName = "Location";
                                log.Error_Level = (int)MessageLevel.Information;
                                log.Message = $"Cannot delete currently in-used location RecordID:{id}";
                                log.CreatedByID = Utilities.CurrentUser._CurrentUser.LoggedUserID;
                                await _logger.CreateLog(log);
                                failed += 1;
                            }
                        }
                        Toaster.ShowToast($"Finished! Success: {success}, failed: {failed}");
                        // Not awaited; the reload also clears the selection through LoadRecords.
                        OnPullLoadRecords();
                    }

                }
                else
                    Toaster.ShowToast("No item(s) selected!");

                return await System.Threading.Tasks.Task.FromResult(true);

            }
            catch (Exception ex) { FailedMsg($"Failed to launch remove page: {ex.Message}"); }
            return await System.Threading.Tasks.Task.FromResult(false);
        }

        #endregion


        /// <summary>
        /// Clears the shared static collections in place, so every IndexVM and any view bound to
        /// them see them empty.
        /// </summary>
        public override async System.Threading.Tasks.Task<bool> ResetStatics()
        {
            try
            {
                SelectedLocations.Clear();
                Locations.Clear();
                return await System.Threading.Tasks.Task.FromResult(true);
            }catch(Exception ex) { FailedMsg($"Reset Failed: {ex.Message}"); }
            return await System.Threading.Tasks.Task.FromResult(false);
        }

        int _currentPage = 1;
        /// <summary>
        /// Static, so shared by all IndexVM instances; this is how another view model's IndexVM
        /// changes this page's filter, rows and selection.
        /// </summary>
        static ObservableCollection<TblLocation> _locations = new ObservableCollection<TblLocation>();
        static List<int> _selectedLocations = new List<int>();
        static FilterModel _filt = new FilterModel();
    }
}
