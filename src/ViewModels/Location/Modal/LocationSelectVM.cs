/*
 * Provides the state and commands for a location picker that pages through locations held in a
 * local store and hands the chosen one back to the screen that opened it. A search, refresh or
 * initial load goes through OnPullLoadRecords, which updates the shared filter, resets to page
 * one, fetches one page with LoadRecords and then recomputes the page count and last offset in
 * LoadPaginationComponents. PageNavigator moves the filter offset one page at a time and reloads.
 * Selecting a cell sends the location through MessagingCenter under a key chosen by ModuleID and
 * then pops the modal.
 */
using MelvaRix.Abstract;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.Location.Modal
{
    public class LocationSelectVM : Ab_Toaster
    {
        ITblLocationDA _tblLocationDA = DependencyService.Get<ITblLocationDA>();

        ObservableCollection<TblLocation> _locations = new ObservableCollection<TblLocation>();
        public ObservableCollection<TblLocation> Locations { get { return _locations; } set { _locations = value; OnPropertyChanged("Locations"); } }

        private string _searchStr;
        public string SearchStr { get { return _searchStr; } set { _searchStr = value; OnPropertyChanged("SearchStr"); } }

        /// <summary>
        /// Static, so every instance of this view model reads and writes the same value.
        /// </summary>
        private static int _isNavigated;
        public int IsNavigated { get { return _isNavigated; } set { _isNavigated = value; OnPropertyChanged("IsNavigated"); } }

        private int _pageSize = 10;

        private ObservableCollection<int> _totalPages;
        public int TotalLocationCount { get { return _totalLocationCount; } set { _totalLocationCount = value; OnPropertyChanged("TotalLocationCount"); } }
        public ObservableCollection<int> TotalPages { get { return _totalPages; } set { _totalPages = value; OnPropertyChanged("TotalPages"); } }
        public FilterModel FilterProp { get { return _filt; } set { _filt = value; OnPropertyChanged("FilterProp"); } }

        public int PageSize { get { return _pageSize; } set { _pageSize = value; OnPropertyChanged("PageSize"); } }

        private int _offset;
        public int Offset { get { return _offset; } set { _offset = value; OnPropertyChanged("Offset"); } }
        private int _totalLocationCount;
        private int _totalOffset;
        private int _currentPage = 1;
        public int TotalOffsets { get { return _totalOffset; } set { _totalOffset = value; OnPropertyChanged("TotalOffsets"); } }
        public int CurrentPage { get { return _currentPage; } set { _currentPage = value; OnPropertyChanged("CurrentPage"); } }

        /// <summary>
        /// Static backing for FilterProp, so the keyword and offset carry over between picker
        /// instances until a Clear_Filter refresh replaces the model.
        /// </summary>
        static FilterModel _filt = new FilterModel();   

        /// <summary>
        /// Each read of these properties builds a new Command around the same handler.
        /// </summary>
        public ICommand SearchCommand => new Command(OnPullLoadRecords);
        public ICommand SelectedLocation => new Command(SelectedLocationAction);
        public ICommand PageNavigatorCommand => new Command(PageNavigator);
        public ICommand RefreshCommand => new Command(PullToRefresh);

        /// <summary>
        /// Counts the rows that match the current filter and derives the page list and the offset
        /// of the last page, which PageNavigator compares against before paging forward. It also
        /// sets the offset back to zero.
        /// </summary>
        public async Task LoadPaginationComponents()
        {
            TotalLocationCount = await _tblLocationDA.CountLocationsFiltered(FilterProp);
            FilterProp.OffSet = 0;
            // For example, 23 matches with a page size of 10 give Ceiling(2.3) = 3 pages, so
            // TotalPages holds 1, 2, 3 and TotalOffsets is (3 - 1) * 10 = 20.
            int pageCount = (int)Math.Ceiling((double)TotalLocationCount / PageSize);
            TotalPages = new ObservableCollection<int>(Enumerable.Range(1, pageCount));
            // With no matches, Range(1, 0) is empty and the last offset falls back to 0.
            TotalOffsets = TotalPages.Count > 0 ? (TotalPages.Count - 1) * PageSize : 0;
        }
        public async Task LoadRecords(object obj = null)
        {
            try
            {
                Console.WriteLine("EXECUTED------------------------");
                // Sends a fresh filter that copies only the page size, offset and keyword; the
                // page size is PageSize, the one the picker sets.
                var filter = new FilterModel
                {
                    PageSize = PageSize,
                    OffSet = FilterProp.OffSet,
                    WildCardKeyWord = FilterProp.WildCardKeyWord
                };

                var loadData = await _tblLocationDA.GetLocationData(filter);
                // Replaces the whole collection rather than editing it, so the setter raises the
                // Locations change for the bound list.
                Locations = new ObservableCollection<TblLocation>(loadData);
            }
            catch (Exception ex)
            {
                FailedMsg("Failed to load data: " + ex.Message);
            }
        }
        private void PullToRefresh()
        {
            OnPullLoadRecords("Clear_Filter");
        }
        /// <summary>
        /// A null argument clears the keyword, the string Clear_Filter swaps in a new default
        /// filter, and any other string becomes the search keyword. A non-string argument fails the
        /// cast and ends in the error message.
        /// </summary>
        public async void OnPullLoadRecords(object obj = null)
        {
            try
            {
                IslistLoading = true;
                await Task.Delay(500);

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

                // Every search or refresh restarts at the first page.
                CurrentPage = 1;
                FilterProp.OffSet = 0;

                await LoadRecords();
                // Runs after the page load, because LoadPaginationComponents sets the offset back
                // to zero itself.
                await LoadPaginationComponents();
            }
            catch (Exception ex)
            {
                FailedMsg(GetType().Name + " : " + ex.Message);
            }

            IslistLoading = false;
        }

        /// <summary>
        /// The argument "0" means one page back. Any other non-null string means one page forward.
        /// </summary>
        async void PageNavigator(object obj)
        {
            if (obj is not null)
            {
                IsNavigated = 1;
                if (((string)obj) == "0")
                {
                    // At offset 0 the user is already on page one, so there is no reload.
                    if (FilterProp.OffSet != 0)
                    {
                        FilterProp.OffSet -= PageSize;
                        CurrentPage -= 1;
                        await LoadRecords();
                    }
                    else
                    {
                        Toaster.ShowToast("First page reached!");
                        IsNavigated = 0;
                    }
                }
                else
                {
                    // Paging forward stops when the offset equals TotalOffsets. With 23 rows, the
                    // offsets run 0, 10, 20, and from 20 the toast is shown.
                    if (FilterProp.OffSet != TotalOffsets)
                    {
                        FilterProp.OffSet += PageSize;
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
        void SelectedLocationAction(object obj)
        {
            // Expects the tapped ViewCell. Its BindingContext holds the row, and a context that is
            // not a TblLocation leaves the picker open.
            var arg = (ViewCell)obj;

            if (arg.View is not null)
            {
                var Data = arg.BindingContext as TblLocation;
                if (Data != null)
                {
                    // The message key tells each opening form apart. Modules without their own
                    // case receive the general ReInitCurrentData key.
                    switch (ModuleID)
                    {
                        case (int)CurrentModuleEnum.AssetRegForm:
                        MessagingCenter.Send(this, "ReInitCurrentDataInfo", Data);
                        break;
                        case (int)CurrentModuleEnum.ProfileForm:
                        MessagingCenter.Send(this, "ReInitCurrentLocInfo", Data);
                        break;
                        case (int)CurrentModuleEnum.Audit:
                        MessagingCenter.Send(this, "ReInitCurrentDataAudit", Data);
                        break;
                        case (int)CurrentModuleEnum.PersonnelProfile:
                        MessagingCenter.Send(this, "ReInitCurrentDataPersonnel", Data);
                        break;
                        default:
                        MessagingCenter.Send(this, "ReInitCurrentData", Data);
                        break;
                    }
                    // Closes the picker only after the message has been sent.
                    Toaster.PopModal();
                }
            }
        }
    }
}
