/*
 * Drives a modal picker of one branch's areas, ten rows per page by default. OnPullLoadRecords,
 * run by both search and refresh, goes back to page one, fetches that page through
 * ITblBranchAreaDA and then works out the page count and the last page's offset. PageNavigator
 * moves Offset by PageSize between 0 and TotalOffsets and reloads, keeping CurrentPage in step.
 * Every query reads BranchID, SearchStr, PageSize and Offset, so BranchID is set before loading. A
 * tapped row is sent through MessagingCenter under a name picked by ModuleID, and the modal is
 * popped.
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

namespace MelvaRix.ViewModels.BranchArea.Modal
{
    public class BranchAreaSelectVM : Ab_Toaster
    {
        #region Properties
        private int _branchID;
        public int BranchID
        {
            get { return _branchID; }
            set
            {
                _branchID = value;
                OnPropertyChanged("BranchID");
            }
        }
        /// <summary>
        /// Resolved once per instance, and every count and page query goes through it.
        /// </summary>
        private ITblBranchAreaDA _tblBranchAreaDA = DependencyService.Get<ITblBranchAreaDA>();
        private ObservableCollection<TblBranchArea> _tblBranchAreas = new ObservableCollection<TblBranchArea>();
        public ObservableCollection<TblBranchArea> BranchAreas
        {
            get { return _tblBranchAreas; }
            set
            {
                _tblBranchAreas = value;
                OnPropertyChanged("BranchAreas");
            }
        }
        /// <summary>
        /// Serves as both the page length and the step by which Offset moves.
        /// </summary>
        private int _pageSize = 10;
        private string _searchStr;
        public string SearchStr
        {
            get { return _searchStr; }
            set
            {
                _searchStr = value;
                OnPropertyChanged("SearchStr");
            }
        }
        /// <summary>
        /// Static, so every instance of this view model shares one flag, and the getter reads it
        /// directly.
        /// </summary>
        private static int _isNavigated = 0;
        public int IsNavigated
        {
            get { return BranchAreaSelectVM._isNavigated; }
            set
            {
                _isNavigated = value;
                OnPropertyChanged("IsNavigated");
            }
        }
        private int _currentPage = 1;
        private int _totalBranchAreaCount;
        public int TotalBranchAreaCount
        {
            get { return _totalBranchAreaCount; }
            set
            {
                _totalBranchAreaCount = value;
                OnPropertyChanged("TotalBranchAreaCount");
            }
        }
        private ObservableCollection<int> _totalPages = new ObservableCollection<int>();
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
        private int _offset;
        public int Offset
        {
            get { return _offset; }
            set
            {
                _offset = value;
                OnPropertyChanged("Offset");
            }
        }
        /// <summary>
        /// Offset of the first row on the last page, which is the upper bound for the next-page
        /// step.
        /// </summary>
        private int _totalOffset;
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
        #endregion

        #region commands
        /// <summary>
        /// Each get builds a new Command. Search passes the typed text, while refresh passes no
        /// parameter and so clears the search.
        /// </summary>
        public ICommand SearchCommand { get
            {
                return new Command(OnPullLoadRecords);
            }
        }
        public ICommand SelectedBranchArea
        {
            get
            {
                return new Command(SelectedBranchAreaAction);
            }
        }
        public ICommand PageNavigatorCommand { get
            {
                return new Command(PageNavigator);
            }
        }
        public ICommand RefreshCommand { get
            {
                return new Command(OnPullLoadRecords);
            }
        }
        #endregion

        #region methods
        public async Task LoadPaginationComponents()
        {
            TotalBranchAreaCount = await _tblBranchAreaDA.GetTotalBranchAreaCount(BranchID, SearchStr);
            Offset = 0;
            // Rounds up so a partial last page still counts, e.g. 23 areas with PageSize 10 give 3
            // pages. With 0 areas the range is empty.
            int totalPages = (int)Math.Ceiling((double)TotalBranchAreaCount / PageSize);
            TotalPages = new ObservableCollection<int>(Enumerable.Range(1, totalPages));
            // For 3 pages this is (3 - 1) * 10 = 20. With no pages it stays 0, so next-page is
            // refused at once.
            TotalOffsets = TotalPages.Count > 0 ? (TotalPages.Count - 1) * PageSize : 0;
        }
        public async Task LoadRecords(object obj = null)
        {
            try
            {
                Console.WriteLine("EXECUTED------------------------");
                List<TblBranchArea> list = await _tblBranchAreaDA.GetData(PageSize, Offset, BranchID, SearchStr);
                // A new collection replaces the old one so the list binding is notified through
                // BranchAreas.
                BranchAreas = new ObservableCollection<TblBranchArea>(list);
            }
            catch (Exception ex)
            {
                // A failed fetch leaves the previous rows on screen and only shows the message.
                FailedMsg("Failed to load data: " + ex.Message);
            }
        }
        public async void OnPullLoadRecords(object obj = null)
        {
            try
            {
                IslistLoading = true;
                // Lets the loading indicator appear before the query starts.
                await Task.Delay(500);
                if (obj != null)
                {
                    // A non-string parameter throws here and is reported by the catch below.
                    SearchStr = (string)obj;
                }
                else
                {
                    SearchStr = null;
                }
                // Any new search or refresh restarts at the first page.
                CurrentPage = 1;
                Offset = 0;
                await LoadRecords();
                // find pages
                await LoadPaginationComponents();
            }
            catch (Exception et)
            {
                FailedMsg(GetType().Name + " : " + et.Message);
            }
            // Runs after the catch as well, so the indicator is also cleared after a failure.
            IslistLoading = false;
        }
        private async void PageNavigator(object obj)
        {
            if (obj != null)
            {
                // Set before the bounds checks and reset to 0 only when a bound is hit.
                IsNavigated = 1;
                string id = (string)obj;
                // The string "0" means previous, and any other string means next.
                if (id == "0") //previous
                {
                    if (Offset != 0)
                    {
                        Offset -= PageSize;
                        CurrentPage -= 1;
                        await LoadRecords();
                    }
                    else
                    {
                        Toaster.ShowToast("First page reached!");
                        IsNavigated = 0;
                    }
                }
                else //next
                {
                    // With TotalOffsets 20 and Offset 10, next goes to Offset 20, page 3. A
                    // further next shows the last-page toast.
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
        /// <summary>
        /// Receives the tapped cell, and the area comes from its BindingContext.
        /// </summary>
        private void SelectedBranchAreaAction(object obj)
        {
            ViewCell viewCell = (ViewCell)obj;
            if (viewCell.View != null)
            {
                TblBranchArea selecteditem = viewCell.BindingContext as TblBranchArea;
                if (selecteditem != null)
                {
                    // ModuleID picks the message name: 1 gives ReInitCurrentDataInfo, 11 gives
                    // ReInitCurrentAreaInfo, 2 gives ReInitCurrentDataAudit, and anything else
                    // gives ReInitCurrentData.
                    switch (ModuleID)
                    {
                        case (int)CurrentModuleEnum.AssetRegForm:
                            MessagingCenter.Send<BranchAreaSelectVM, TblBranchArea>(this, "ReInitCurrentDataInfo", selecteditem);
                            break;
                        case (int)CurrentModuleEnum.ProfileForm:
                            MessagingCenter.Send<BranchAreaSelectVM, TblBranchArea>(this, "ReInitCurrentAreaInfo", selecteditem);
                            break;
                        case (int)CurrentModuleEnum.Audit:
                            MessagingCenter.Send<BranchAreaSelectVM, TblBranchArea>(this, "ReInitCurrentDataAudit", selecteditem);
                            break;
                        default:
                            MessagingCenter.Send<BranchAreaSelectVM, TblBranchArea>(this, "ReInitCurrentData", selecteditem);
                            break;
                    }
                    // Runs only after a message is sent. A cell with no View, or one whose context
                    // is not a TblBranchArea, leaves the dialog open.
                    Toaster.PopModal();
                }
            }
        }
        #endregion
    }
}
