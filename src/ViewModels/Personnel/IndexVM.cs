/*
 * Drives a paged staff list: FilterProp holds the keyword, filters, page size and row offset, and
 * LoadRecords fetches one page with it while LoadPaginationComponents counts matches to build the
 * page list and the last page's offset. OnPullLoadRecords is the common reload path: it sets the
 * keyword or clears filters, goes back to page 1 and reloads both. Checkbox taps toggle person IDs
 * in SelectedPersonnels, which DeleteMultiRecord processes one by one. MsgCenter must be called to
 * receive reload requests from the register, import and filter modals, and UnSubMsgCenter removes
 * those subscriptions again.
 */
using MelvaRix.Abstract.VM;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.Personnel
{
    public class IndexVM : Ab_IndexVM
    {
        /// <summary>
        /// Resolved once per instance through the Xamarin.Forms DependencyService; every data call
        /// in this class goes through it.
        /// </summary>
        private ITblPersonnelDA _personnelDA = DependencyService.Get<ITblPersonnelDA>();
        /// <summary>
        /// The static list, selection, current item and filter are shared by every IndexVM
        /// instance, so a new instance starts with whatever the previous one left behind until
        /// LoadRecords or ResetStatics replaces it.
        /// </summary>
        private static ObservableCollection<TblPersonnel> _personnels;
        private ObservableCollection<int> _totalPages;
        private int _currentPage = 1;
        static List<int> _selectedPersonnels = new List<int>();

        private static TblPersonnel _currentSelectedData;
        private int _totalPersonnelCount;
        private static FilterModel _filt = new FilterModel();
        /// <summary>
        /// Row offset of the last page, used by PageNavigator to stop forward paging.
        /// </summary>
        private int _totalOffset;
        private bool _isCheckAllToggle;

        /// <summary>
        /// Setting this pushes the same IsCheckAll value onto every loaded row before notifying, so
        /// one toggle checks or unchecks the whole current page.
        /// </summary>
        public bool IsCheckAllToggle { get => _isCheckAllToggle; set { _isCheckAllToggle = value;
                if (Personnels != null)
                {
                    foreach(var x in Personnels)
                    {
                        x.IsCheckAll = value;
                    }
                }
                OnPropertyChanged(nameof(IsCheckAllToggle));
            } }
        public List<int> SelectedPersonnels { get => _selectedPersonnels; set { _selectedPersonnels = value; OnPropertyChanged(nameof(SelectedPersonnels)); } }
        public TblPersonnel CurrentSelectedData { get => _currentSelectedData; set { _currentSelectedData = value; OnPropertyChanged(nameof(CurrentSelectedData)); } }
        public ObservableCollection<TblPersonnel> Personnels { get => _personnels; set { _personnels = value; OnPropertyChanged(nameof(Personnels)); } }
        public int TotalPersonnelCount { get => _totalPersonnelCount; set { _totalPersonnelCount = value; OnPropertyChanged(nameof(TotalPersonnelCount)); } }
        public ObservableCollection<int> TotalPages { get => _totalPages; set { _totalPages = value; OnPropertyChanged(nameof(TotalPages)); } }
        public FilterModel FilterProp { get => _filt; set { _filt = value; OnPropertyChanged(nameof(FilterProp)); } }
        public int TotalOffsets { get => _totalOffset; set { _totalOffset = value; OnPropertyChanged(nameof(TotalOffsets)); } }
        public int CurrentPage { get => _currentPage; set { _currentPage = value; OnPropertyChanged(nameof(CurrentPage)); } }
        /// <summary>
        /// Each command getter builds a new Command on every read, so bindings get a fresh instance
        /// each time they query the property.
        /// </summary>
        public ICommand SearchCommand { get => new Command<object>(OnPullLoadRecords); }
        public ICommand OnPullRefreshCommand { get => new Command(PullToRefresh); }
        public ICommand ImportCommand { get => new Command(ImportModal); }
        public ICommand FilteringCommand { get => new Command(Filtering); }
        public ICommand RegisterOrEditCommand { get => new Command<object>(RegisterOrEdit); }
        public ICommand DeleteCommand { get => new Command(async () => await DeleteMultiRecord(SelectedPersonnels)); }
        public ICommand PageNavigatorCommand { get => new Command<object>(PageNavigator); }
        public ICommand TappedListViewItemCommand { get => new Command<object>(OnTappedListItem); }
        public ICommand CheckBoxCheckedCommand { get => new Command<object>(OnCheckBoxChecked); }
        /// <summary>
        /// Unsubscribes with the same sender types and message names that MsgCenter used, so the
        /// two must be changed together.
        /// </summary>
        public void UnSubMsgCenter()
        {
            MessagingCenter.Unsubscribe<Modal.RegisterVM>(this, "ReInitData");
            MessagingCenter.Unsubscribe<Modal.ImportCSVVM>(this, "ReInitData");
            MessagingCenter.Unsubscribe<Modal.FilterViewModel>(this, "FilterCollection");
            MessagingCenter.Unsubscribe<Modal.FilterViewModel>(this, "ClearFilter");
           
        }
        public void MsgCenter()
        {
            // Register and import results reload with the current filters but an empty keyword,
            // because OnPullLoadRecords with no argument clears only the keyword.
            MessagingCenter.Subscribe<Modal.RegisterVM>(this, "ReInitData", (sender) =>
            {
                OnPullLoadRecords();
            });
            MessagingCenter.Subscribe<Modal.ImportCSVVM>(this, "ReInitData", (sender) =>
            {
                OnPullLoadRecords();
            });
            MessagingCenter.Subscribe<Modal.FilterViewModel>(this, "FilterCollection", (sender) => {
                OnPullLoadRecords();
            });
            // Passing "Clear_Filter" makes OnPullLoadRecords replace FilterProp with a new
            // FilterModel instead of keeping the old filters.
            MessagingCenter.Subscribe<Modal.FilterViewModel>(this, "ClearFilter", (sender) => {
                OnPullLoadRecords("Clear_Filter");
            });
        }

        public async Task LoadPaginationComponents()
        {
            try
            {
                TotalPersonnelCount = await _personnelDA.CountPersonnelFiltered(FilterProp);
                FilterProp.OffSet = 0;
                // Rounds up so a partial last page counts: 23 matches with PageSize 10 give 3
                // pages and TotalOffsets 20; 0 matches give an empty page list and TotalOffsets 0.
                int totalPages = (int)Math.Ceiling((double)TotalPersonnelCount / FilterProp.PageSize);
                TotalPages = new ObservableCollection<int>(Enumerable.Range(1, totalPages));
                TotalOffsets = Math.Max(0, TotalPages.Count - 1) * FilterProp.PageSize;
                
                // The result count toast is shown only when a location filter is set.
                if(FilterProp.LocationID > 0)
                {
                    Toaster.ShowToast($"{TotalPersonnelCount} result(s) found.");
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
                // Selection is cleared before fetching because the IDs in it refer to rows of the
                // page being replaced.
                CurrentSelectedData = null;
                SelectedPersonnels = new List<int>();

                var data = await _personnelDA.GetPersonnelData(FilterProp);
                Personnels = new ObservableCollection<TblPersonnel>(data);
                // Reset after Personnels is replaced so the toggle setter unchecks the new rows,
                // not the old ones.
                IsCheckAllToggle = false;
            }
            catch (Exception ex)
            {
                FailedMsg("Failed to load data: " + ex.Message);
            }
        }

        private void PullToRefresh()
        {
            OnPullLoadRecords("Clear_Filter");
            // Sent after the clear-filter reload starts, so other subscribers to "ResetData" can
            // reset their own state.
            MessagingCenter.Send(this, "ResetData");
        }
        public async void OnPullLoadRecords(object obj = null)
        {
            try
            {
                IslistLoading = true;
                await Task.Delay(1000);

                // A non-null argument must be a string: "Clear_Filter" resets every filter, any
                // other text becomes the search keyword, and a non-string throws on the cast and
                // ends in FailedMsg.
                if (obj != null)
                {
                    if ((string)obj != "Clear_Filter")
                        FilterProp.WildCardKeyWord = (string)obj;
                    else
                        FilterProp = new FilterModel();
                }
                else
                {
                    FilterProp.WildCardKeyWord = string.Empty;
                }

                // Every reload starts again at page 1 with offset 0, whatever page was shown
                // before.
                CurrentPage = 1;
                FilterProp.OffSet = 0;
                await LoadRecords();
                await LoadPaginationComponents();

            }
            catch (Exception ex)
            {
                FailedMsg(this.GetType().Name + " : "+ex.Message);
            }
            // Sits outside the try so the loading indicator is turned off even when the reload
            // fails.
            IslistLoading = false;
        }

        /// <summary>
        /// The string "0" steps back one page; any other non-null string steps forward. Offsets
        /// move by PageSize, so with PageSize 10 and TotalOffsets 20, the forward limit is hit
        /// after two steps, at offset 20.
        /// </summary>
        async void PageNavigator(object obj)
        {
            if(obj != null)
            {
                if((string)obj == "0")
                {
                    if(FilterProp.OffSet != 0)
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

        public async void Filtering()
        {
            // ModalLimiter is checked first so that, when it returns false, no filter modal is
            // pushed.
            if (!await Toaster.ModalLimiter())
                return;

            
            await Application.Current.MainPage.Navigation.PushModalAsync(new Views.Personnel.Modal.FilterModal(), false);
        }

        /// <summary>
        /// Expects the tapped ViewCell and toggles its checkbox named "CheckerBx"; only the
        /// unchecking branch resets the row background to the default color.
        /// </summary>
        void OnTappedListItem(object sender)
        {
            try
            {
                ViewCell view = (ViewCell)sender; 
                if (view.View != null)
                {
                    var checkerBx = view.FindByName<CheckBox>("CheckerBx");
                    if (checkerBx != null)
                    {
                        if (checkerBx.IsChecked)
                        {
                            checkerBx.IsChecked = false;
                            view.View.BackgroundColor = Color.Default;
                        }
                        else
                        {
                            checkerBx.IsChecked = true;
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
        /// Expects a Tuple of the checkbox and its new state; any other argument does nothing. Both
        /// branches call the same toggle, so the selection follows the checkbox only while the two
        /// stay in step.
        /// </summary>
        void OnCheckBoxChecked(object sender)
        {
            try
            {
                var info = sender as Tuple<CheckBox, bool>;
                if (info != null)
                {
                    var checkBox = info.Item1;
                    var isChecked = info.Item2;

                    if (isChecked)
                    {
                        var personnel = checkBox.BindingContext as TblPersonnel;
                        if (personnel != null)
                        {
                            InvokeSelectedLocalID(personnel.PersonnelID);
                        }
                    }
                    else
                    {
                        var personnel = checkBox.BindingContext as TblPersonnel;
                        if (personnel != null)
                        {
                            InvokeSelectedLocalID(personnel.PersonnelID);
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
        /// Toggles membership so an ID never appears twice: with [3], calling with 3 gives [] and
        /// calling with 5 gives [5]. The list is changed in place, so no SelectedPersonnels change
        /// notification is raised.
        /// </summary>
        public void InvokeSelectedLocalID(int LocalID)
        {
            try
            {
                if (!SelectedPersonnels.Contains((LocalID)))
                {
                    SelectedPersonnels.Add(LocalID);
                }
                else
                {
                    SelectedPersonnels.Remove((LocalID));
                }
                Console.WriteLine("SelectedID's: "+SelectedPersonnels.Count.ToString());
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
                if (!await Toaster.ModalLimiter())
                    return;
                // Opens the CSV import modal without animation; the import view model reports
                // completion through the "ReInitData" message handled in MsgCenter.
                await Application.Current.MainPage.Navigation.PushModalAsync(new Views.Personnel.Modal.ImportCSV(), false);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// The argument "0" opens an empty register form, while any other string opens the edit
        /// form for CurrentSelectedData. A null argument does nothing.
        /// </summary>
        public async override void RegisterOrEdit(object obj)
        {
            try
            {
                if (!await Toaster.ModalLimiter())
                    return;

                if (obj != null)
                {
                    string segment = (string)obj;

                    // The filters are reset before either form opens, so the reload that follows a
                    // "ReInitData" message shows the unfiltered list.
                    FilterProp = new FilterModel();

                    if (segment == "0")
                    {
                        await Application.Current.MainPage.Navigation.PushModalAsync(new Views.Personnel.Modal.RegisterOrEdit(null), false);
                    }
                    else
                    {
                        if (CurrentSelectedData != null)
                        {
                            await Application.Current.MainPage.Navigation.PushModalAsync(new Views.Personnel.Modal.RegisterOrEdit(CurrentSelectedData), false);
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

        public async override Task<bool> DeleteMultiRecord(List<int> local_id)
        {
            try
            {
                // Works on SelectedPersonnels, the same list DeleteCommand passes in, and asks for
                // confirmation before touching any record.
                if (SelectedPersonnels.Count > 0)
                {
                    int success = 0;
                    int failed = 0;

                    bool confirm = await Application.Current.MainPage.DisplayAlert("Confirm Delete", $"Are you sure you want to delete selected {SelectedPersonnels.Count} item(s)?", "Yes", "No");
                    if (confirm)
                    {
                        // Filters are reset before deleting so the reload at the end shows the
                        // full list.
                        FilterProp = new FilterModel();

                        // Each ID is handled on its own, so one failure does not stop the rest.
                        // For example, with three IDs where one still has assets and one
                        // DeleteData returns false, the summary reads "Success: 1, failed: 2".
                        foreach (var personnelId in SelectedPersonnels)
                        {
                            // Check if the personnel has any active assigned assets
                            bool hasAssignedAssets = await _personnelDA.CheckActiveAssignedAssets(personnelId);
                            if (hasAssignedAssets)
                            {
                                failed++; // Can't delete due to active assigned assets
                                Toaster.ShowToast($"Personnel ID {personnelId} cannot be deleted. Assets are still assigned.");
                            }
                            else
                            {
                                // Proceed with deleting the personnel if no active assigned assets
                                bool deleted = await _personnelDA.DeleteData(personnelId);
                                if (deleted)
                                {
                                    success++;
                                }
                                else
                                {
                                    failed++; // Failed to delete for another reason
                                }
                            }
                        }

                        // Show a summary toast message
                        Toaster.ShowToast($"Finished! Success: {success}, failed: {failed}");
                        // This reload also clears SelectedPersonnels and CurrentSelectedData
                        // through LoadRecords.
                        OnPullLoadRecords();
                    }
                }
                else
                {
                    Toaster.ShowToast("No item(s) selected!");
                }
                // Returns true whenever no exception occurred, including when nothing was selected
                // or the user declined.
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                FailedMsg("Failed to launch remove page: " + ex.Message);
            }
            return await Task.FromResult(false);
        }

        /// <summary>
        /// Clears the shared static lists in place. If Personnels was never loaded, Clear throws,
        /// FailedMsg reports it and the method returns false.
        /// </summary>
        public override Task<bool> ResetStatics()
        {
            try
            {
                SelectedPersonnels.Clear();
                Personnels.Clear();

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
