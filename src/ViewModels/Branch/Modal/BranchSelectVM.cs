/*
 * Backs a modal branch picker. It loads one page of branches for LocationID from the branch data
 * service, filtered by SearchStr, and rebuilds the page numbers from the matching total. Search
 * and refresh both reset to the first page, reload the list and then recount pages. The page
 * navigator moves Offset and CurrentPage by PageSize between zero and TotalOffsets and reloads
 * that page. Selecting a row sends the bound branch through MessagingCenter under a message name
 * chosen by ModuleID, then closes the modal.
 */
using MelvaRix.Abstract;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.ViewModels.Branch.Modal
{
    public class BranchSelectVM : Ab_Toaster
    {
        /// <summary>
        /// Resolved once when the view model is created; both the count query and the page query go
        /// through it.
        /// </summary>
        ITblBranchDA _tblBranchDA = DependencyService.Get<ITblBranchDA>();

        int _locationID;
        /// <summary>
        /// Scopes both the count query and the page query, so it must be set before the first
        /// search or refresh.
        /// </summary>
        public int LocationID
        {
            get { return _locationID; }
            set { _locationID = value; OnPropertyChanged(nameof(LocationID)); }
        }

        /// <summary>
        /// LoadRecords replaces the whole collection rather than editing it in place, so the
        /// setter's change notification is what refreshes a bound list.
        /// </summary>
        ObservableCollection<TblBranch> _branches = new ObservableCollection<TblBranch>();
        public ObservableCollection<TblBranch> Branches
        {
            get { return _branches; }
            set { _branches = value; OnPropertyChanged(nameof(Branches)); }
        }

        string _searchStr;

        public string SearchStr
        {
            get { return _searchStr; }
            set
            {
                _searchStr = value;
                OnPropertyChanged(nameof(SearchStr));
            }
        }


        /// <summary>
        /// Static, so one value is shared by every instance of this view model. PageNavigator sets
        /// it to 1 when a step starts and back to 0 when a step is refused at either end.
        /// </summary>
        static int _isNavigated;

        public int IsNavigated
        {
            get { return _isNavigated; }
            set
            {
                _isNavigated = value;
                OnPropertyChanged(nameof(IsNavigated));
            }
        }

        #region [PAGINATION]

        private int _totalBranchCount;

        public int TotalBranchCount
        {
            get { return _totalBranchCount; }
            set { _totalBranchCount = value; OnPropertyChanged(nameof(TotalBranchCount)); }
        }

        /// <summary>
        /// Holds page numbers 1 to n. It stays empty when no branch matches.
        /// </summary>
        ObservableCollection<int> _totalPages;

        public ObservableCollection<int> TotalPages
        {
            get { return _totalPages; }
            set { _totalPages = value; OnPropertyChanged(nameof(TotalPages)); }
        }

        private int _pageSize = 10;
        public int PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; OnPropertyChanged(nameof(PageSize)); }
        }

        private int _offset;

        public int Offset
        {
            get { return _offset; }
            set
            {
                _offset = value;
                OnPropertyChanged(nameof(Offset));
            }
        }

        /// <summary>
        /// Offset of the last page; PageNavigator stops stepping forward once Offset equals it.
        /// </summary>
        int _totalOffset;
        public int TotalOffsets
        {
            get { return _totalOffset; }
            set { _totalOffset = value; OnPropertyChanged(nameof(TotalOffsets)); }
        }

        int _currentPage = 1;
        public int CurrentPage
        {
            get { return _currentPage; }
            set
            {
                _currentPage = value;
                OnPropertyChanged(nameof(CurrentPage));
            }
        }

        #endregion


        #region [COMMANDS]



        /// <summary>
        /// Search and refresh bind the same handler. A search passes its text as the command
        /// parameter, while a refresh passes none and so clears the filter. Each getter builds a
        /// new Command on every read.
        /// </summary>
        public ICommand SearchCommand
        {
            get
            {
                return new Command(OnPullLoadRecords);
            }
        }

        public ICommand SelectedBranch
        {
            get
            {
                return new Command(SelectedBranchAction);
            }
        }

        public ICommand PageNavigatorCommand
        {
            get
            {
                return new Command(PageNavigator);
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                return new Command(OnPullLoadRecords);
            }
        }

        #endregion


        public BranchSelectVM()
        {
        }

        #region [PROCEDURE]


        public async Task LoadPaginationComponents()
        {

            // Counting with the same LocationID and SearchStr as LoadRecords keeps the page count
            // in line with the filtered list.
            TotalBranchCount = await _tblBranchDA.GetTotalBranchCount(LocationID,SearchStr);
            Offset = 0;
            // For 23 matching branches with PageSize 10, 23 / 10 = 2.3 rounds up to 3 pages; for 0
            // branches it gives 0, and Enumerable.Range(1, 0) is empty.
            int pageCount = (int)Math.Ceiling((double)TotalBranchCount / (double)PageSize);
            TotalPages = new ObservableCollection<int>(Enumerable.Range(1, (pageCount)));
            // For 3 pages the last offset is (3 - 1) * 10 = 20; with no pages it falls back to 0.
            TotalOffsets = TotalPages.Count > 0 ? (TotalPages.Count - 1) * PageSize : 0;

        }

        public async Task LoadRecords(object obj = null)
        {
            try
            {
                Console.WriteLine("EXECUTED------------------------");
                // The current PageSize, Offset, LocationID and SearchStr together select the page
                // that replaces Branches.
                List<TblBranch> data = await _tblBranchDA.GetData(PageSize, Offset, LocationID,SearchStr);
                Branches = new ObservableCollection<TblBranch>(data);
            }
            catch (Exception ex)
            {
                // On failure Branches keeps whatever page it held before.
                FailedMsg($"Failed to load data: {ex.Message}");
            }
        }

        public async void OnPullLoadRecords(object obj = null)
        {
            try
            {
                // The catch does not rethrow, so the flag is also cleared when loading fails.
                IslistLoading = true;
               
                await Task.Delay(500);
                if (obj != null)
                {
                    SearchStr = (string)obj;
                }
                else
                {
                    SearchStr = null;

                }
                // Resets paging so a new search or a refresh always starts from the first page.
                CurrentPage = 1;
                Offset = 0;
                await LoadRecords();
                // Page numbers are rebuilt only after the first page has loaded, and this await
                // waits for the count to finish.
                await LoadPaginationComponents();
            }
            catch (Exception ex)
            {

                FailedMsg($"{this.GetType().Name} : {ex.Message}");
            }
            IslistLoading = false;
        }

        private async void PageNavigator(object obj)
        {
            if (obj != null)
            {
                IsNavigated = 1;
                // The string "0" means previous page; any other string means next page.
                if ((string)obj == "0")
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
                else
                {
                    // With 23 branches the valid offsets are 0, 10 and 20; at 20 the step is
                    // refused and the last-page toast shows.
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


        private void SelectedBranchAction(object obj)
        {
            // The parameter is the tapped ViewCell, and the branch is taken from its
            // BindingContext.
            ViewCell content = (ViewCell)obj;
            if (content.View != null)
            {
                TblBranch d = (content.BindingContext) as TblBranch;
                if (d != null)
                {
                    // ModuleID selects which message name is sent, so only the screen subscribed
                    // to that name receives the branch. IDs other than 1, 11 and 2 fall back to
                    // "ReInitCurrentData".
                    switch (ModuleID)
                    {
                        case (int)CurrentModuleEnum.AssetRegForm:
                            MessagingCenter.Send(this, "ReInitCurrentDataInfo", d);
                            break;
                        case (int)CurrentModuleEnum.ProfileForm:
                            MessagingCenter.Send(this, "ReInitCurrentBranchInfo", d);
                            break;
                        case (int)CurrentModuleEnum.Audit:
                            MessagingCenter.Send(this, "ReInitCurrentDataAudit", d);
                            break;
                        default:
                            MessagingCenter.Send(this, "ReInitCurrentData", d);
                            break;
                    }

                    // The modal closes only after a branch has been sent; a cell whose context is
                    // not a TblBranch leaves it open.
                    Toaster.PopModal();
                }
            }
        }

        #endregion
    }
}
