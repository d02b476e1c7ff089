/*
 * Shows asset conditions one page at a time in a modal picker. Search and refresh both go through
 * OnPullLoadRecords, which resets to page one, loads that page with LoadRecords and then
 * recomputes the page list and last-page offset in LoadPaginationComponents. PageNavigator shifts
 * Offset by PageSize in either direction and reloads, stopping at zero or at TotalOffsets.
 * Choosing a row sends its condition through MessagingCenter and closes the modal. Every load
 * reads the shared Offset, PageSize and SearchStr.
 */
using MelvaRix.Abstract;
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
	
namespace MelvaRix.ViewModels.AssetCondition.Modal
{
    public class ConditionSelectVM : Ab_Toaster
    {
        private ObservableCollection<TblAssetCondition> _assetconditions;
        private string _searchStr;
        private ObservableCollection<int> _totalPages;
        private int _totalAssetConditionCount;
        /// <summary>
        /// Zero-based record offset of the first row on the current page, always a multiple of
        /// PageSize.
        /// </summary>
        private int _offset;
        /// <summary>
        /// Offset of the last page, which PageNavigator compares against to stop moving forward.
        /// </summary>
        private int _totalOffset;

        private readonly ITblAssetConditionDA _tblassetConditionDA = DependencyService.Get<ITblAssetConditionDA>();

        private int _pageSize = 10;
        private int _currentPage = 1;
        /// <summary>
        /// Static, so every instance shares this value and it persists from one opening of the
        /// picker to the next.
        /// </summary>
        private static int _isNavigated;
        public ConditionSelectVM()
        {
            if (_assetconditions == null)
            {
                _assetconditions = new ObservableCollection<TblAssetCondition>();
            }
        }
        public ObservableCollection<TblAssetCondition> AssetConditions
        {
            get => _assetconditions;
            set
            {
                _assetconditions = value;
                OnPropertyChanged("AssetConditions");
            }
        }
        public string SearchStr
        {
            get => _searchStr;
            set
            {
                _searchStr = value;
                OnPropertyChanged("SearchStr");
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
        public int TotalAssetConditionCount
        {
            get => _totalAssetConditionCount;
            set
            {
                _totalAssetConditionCount = value;
                OnPropertyChanged("TotalAssetConditionCount");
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
                OnPropertyChanged(nameof(PageSize));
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
                OnPropertyChanged(nameof(CurrentPage));
            }
        }

        // HANDLE ACTIVATED SEARCH ACTION
        public ICommand SearchCommand => new Command(OnPullLoadRecords);

        public ICommand SelectedAssetCondition => new Command(SelectedAssetConditionAction);

        public ICommand PageNavigatorCommand => new Command(PageNavigator);

        public ICommand RefreshCommand => new Command(OnPullLoadRecords);

        /// <summary>
        /// Callers await it, so TotalPages and TotalOffsets are set before the caller moves on.
        /// </summary>
        public async Task LoadPaginationComponents()
        {
            TotalAssetConditionCount = await _tblassetConditionDA.GetTotalAssetConditionCount(SearchStr);
            Offset = 0;
            // With 23 matches and PageSize 10, 2.3 rounds up to 3, giving pages 1 to 3 and
            // TotalOffsets 20. With 0 matches the range is empty and TotalOffsets falls back to 0.
            var pageCount = (int)Math.Ceiling((double)TotalAssetConditionCount / PageSize);
            TotalPages = new ObservableCollection<int>(Enumerable.Range(1, pageCount));
            TotalOffsets = (TotalPages.Count > 0) ? (TotalPages.Count - 1) * PageSize : 0;
        }

        public async Task LoadRecords(object obj = null)
        {
            try
            {
                Console.WriteLine("EXECUTED------------------------");
                // Requests PageSize rows starting at Offset, using SearchStr, which is null when
                // no search is active.
                List<TblAssetCondition> assetconditionData = await _tblassetConditionDA.GetData(PageSize, Offset, SearchStr);
                // Replacing the whole collection raises one AssetConditions change, so the list
                // rebinds once instead of once per row.
                AssetConditions = new ObservableCollection<TblAssetCondition>(assetconditionData);
            }
            catch (Exception ex)
            {
                FailedMsg("Failed to load data: " + ex.Message);
            }
        }

        public async void OnPullLoadRecords(object obj = null)
        {
            try
            {
                IslistLoading = true;
                // The delay runs after IslistLoading is set and before SearchStr is read.
                await Task.Delay(500);
                // A non-null parameter is cast and used as the search text. A null parameter
                // clears the filter so that all conditions load.
                if (obj != null)
                {
                    SearchStr = (string)obj;
                }
                else
                {
                    SearchStr = null;
                }
                // Resets to the first page because the old offset could lie beyond the end of the
                // new result set.
                CurrentPage = 1;
                Offset = 0;
                await LoadRecords();
                // Awaited on this context, so the counts are set before loading ends.
                await LoadPaginationComponents();
            }
            catch (Exception ex)
            {
                FailedMsg(GetType().Name + " : " + ex.Message);
            }
            // Placed after the catch, so the loading flag is also cleared when loading fails.
            IslistLoading = false;
        }
        private async void PageNavigator(object obj)
        {
            if (obj != null)
            {
                // Set before the move and reset to 0 only when a boundary stops it, so it stays 1
                // after a successful page change.
                IsNavigated = 1;
                // The string "0" means previous page. Any other non-null value means next page.
                if ((string)obj == "0")
                {
                    if (Offset != 0)
                    {
                        // From Offset 10 with PageSize 10 this goes to Offset 0 and moves from
                        // page 2 to page 1.
                        Offset = Offset - PageSize;
                        CurrentPage = CurrentPage - 1;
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
                    // Uses an equality test, so with TotalOffsets 20 the offsets 0 and 10 can
                    // advance and 20 shows the last-page toast.
                    if (Offset != TotalOffsets)
                    {
                        Offset = Offset + PageSize;
                        CurrentPage = CurrentPage + 1;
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
        
        private void SelectedAssetConditionAction(object obj)
        {
            // The command parameter must be the tapped ViewCell, because the row's condition is
            // read from its BindingContext.
            ViewCell viewCell = (ViewCell)obj;
            if(viewCell.View != null)
            {
                TblAssetCondition data = viewCell.BindingContext as TblAssetCondition;
                if (data != null)
                {
                    // The message name depends on ModuleID. Subscribers must register with sender
                    // type ConditionSelectVM and the exact name.
                    if (ModuleID == (int)CurrentModuleEnum.AssetRegForm)
                    {
                        MessagingCenter.Send<ConditionSelectVM, TblAssetCondition>(this, "ReInitCurrentDataInfo", data);
                    }
                    else
                    {
                        MessagingCenter.Send<ConditionSelectVM, TblAssetCondition>(this, "ReInitCurrentData", data);
                    }
                    // The modal closes only after a condition has been sent. A cell with no bound
                    // condition leaves it open.
                    Toaster.PopModal();
                }
            }
        }
    }
}
