/*
 * Drives a pop-up list of asset types that is searched and paged ten records at a time. A search
 * or refresh sets the search text and goes back to page one, loads that page, then recounts the
 * matches to rebuild the page numbers and the offset of the last page. The previous and next
 * commands move Offset by PageSize and reload, but stop at offset 0 and at TotalOffsets. Choosing
 * a row sends the chosen TblAssetType through MessagingCenter, with the message key picked by
 * ModuleID, and then closes the modal.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.Interface.DA;
using MelvaRix.Abstract;

namespace MelvaRix.ViewModels.AssetType.Modal
{
    public class AssetTypeSelectVM : Ab_Toaster
    {
        private ObservableCollection<TblAssetType> _assettypes;
        private string _searchStr;
        private ObservableCollection<int> _totalPages;
        private int _totalAssetTypeCount;
        private int _offset;
        private int _totalOffset;
        /// <summary>
        /// Static, so this flag is shared by every instance of this view model. Paging sets it to 1
        /// and puts it back to 0 when a bound is hit.
        /// </summary>
        private static int _isNavigated;
        /// <summary>
        /// Offset always moves by this step, so Offset stays a multiple of PageSize, starting from
        /// 0.
        /// </summary>
        int _pageSize = 10;
        int _currentPage = 1;


        #region Definition
        ITblAssetTypeDA _tblassettypeDA = DependencyService.Get<ITblAssetTypeDA>();

        #endregion

        #region Properties

        /// <summary>
        /// The list starts as an empty collection, so the bound list has something to show before
        /// the first load.
        /// </summary>
        public AssetTypeSelectVM()
        {
            if (_assettypes == null)
            {
                _assettypes = new ObservableCollection<TblAssetType>();
            }
        }

        public ObservableCollection<TblAssetType> AssetTypes
        {
            get
            {
                return _assettypes;
            }
            set
            {
                _assettypes = value;
                OnPropertyChanged(nameof(AssetTypes));
            }
        }

        public string SearchStr
        {
            get { return _searchStr; }
            set
            {
                _searchStr = value;
                OnPropertyChanged("SearchStr");
            }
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

        public int TotalAssetTypeCount
        {
            get { return _totalAssetTypeCount; }

            set
            {
                _totalAssetTypeCount = value;
                OnPropertyChanged("TotalAssetTypeCount");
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
            set { _pageSize = value; OnPropertyChanged(nameof(PageSize)); }
        }

        public int Offset
        {
            get { return _offset; }
            set { _offset = value; OnPropertyChanged(nameof(Offset)); }
        }

        public int TotalOffsets
        {
            get { return _totalOffset; }
            set { _totalOffset = value; OnPropertyChanged(nameof(TotalOffsets)); }
        }

        public int CurrentPage
        {
            get { return _currentPage; }
            set { _currentPage = value; OnPropertyChanged(nameof(CurrentPage)); }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each read builds a new Command. The search and refresh commands share one handler and
        /// differ only in the parameter they pass.
        /// </summary>
        public ICommand SearchCommand => new Command(OnPullLoadRecords);

        public ICommand SelectedAssetType => new Command(SelectedAssetTypeAction);

        public ICommand PageNavigatorCommand => new Command(PageNavigator);

        public ICommand RefreshCommand => new Command(OnPullLoadRecords);

        #endregion

        #region Methods

        /// <summary>
        /// Counts the matches for the current SearchStr and resets Offset to 0. Both paging bounds
        /// come from this count.
        /// </summary>
        public async Task LoadPaginationComponents()
        {
            TotalAssetTypeCount = await _tblassettypeDA.GetTotalAssetTypeCount(SearchStr);
            Offset = 0;
            // For example, 23 matches with PageSize 10 gives Ceiling(2.3) = 3, so TotalPages is
            // [1, 2, 3].
            var total = (int)Math.Ceiling((double)TotalAssetTypeCount / (double)PageSize);
            TotalPages = new ObservableCollection<int>(Enumerable.Range(1, total));
            // This is the offset of the last page: (3 - 1) * 10 = 20 for the example above. With
            // zero matches the page list is empty and the value is 0, so the next command always
            // reports the last page.
            TotalOffsets = TotalPages.Count > 0 ? (TotalPages.Count - 1) * PageSize : 0;
        }

        public async Task LoadRecords(object obj = null)
        {
            try
            {
                Console.WriteLine("EXECUTED------------------------");
                // Gets the window of PageSize rows that starts at Offset and matches SearchStr. It
                // replaces the whole collection, so the property change notice tells the view to
                // redraw.
                var model = await _tblassettypeDA.GetData(PageSize, Offset, SearchStr);
                AssetTypes = new ObservableCollection<TblAssetType>(model);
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

                await Task.Delay(500);

                // A null parameter clears the search, so a refresh lists every asset type.
                if (obj != null)
                {
                    SearchStr = (string)obj;
                }
                else
                {
                    SearchStr = null;
                }

                // The page goes back to the start before loading, so a new search never keeps an
                // offset from an earlier result.
                CurrentPage = 1;
                Offset = 0;
                await LoadRecords();
                // The count is rebuilt after the first page is requested, so TotalOffsets matches
                // the new SearchStr.
                await LoadPaginationComponents();
            }
            catch (Exception ex)
            {
                FailedMsg(this.GetType().Name + " : " + ex.Message);
            }

            // This runs after the catch too, so the loading indicator is cleared even when loading
            // fails.
            IslistLoading = false;
        }

        private async void PageNavigator(object obj)
        {
            if (obj != null)
            {
                IsNavigated = 1;
                var param = (string)obj;

                // A parameter of "0" means previous page; any other string means next page.
                if (param == "0")
                {
                    // For example, going back from Offset 10 gives Offset 0 and moves CurrentPage
                    // from 2 to 1.
                    if (Offset != 0)
                    {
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

                    // Moving forward is allowed only while Offset has not reached the last page's
                    // offset. For example, 20 matches with 23 rows blocks a further step.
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

        private void SelectedAssetTypeAction(object obj)
        {
            // The parameter must be the tapped ViewCell. Its BindingContext holds the row's
            // TblAssetType.
            var viewCell = (ViewCell)obj;
            if(viewCell.View != null)
            {
                var model = viewCell.BindingContext as TblAssetType;
                if (model != null)
                {
                    // A ModuleID of 1 sends a different message key. Subscribers must register for
                    // AssetTypeSelectVM as sender with a TblAssetType argument.
                    switch (this.ModuleID)
                    {
                        case (int)CurrentModuleEnum.AssetRegForm:
                            {
                                MessagingCenter.Send(this, "ReInitCurrentDataInfo", model);
                                break;
                            }

                        default:
                            {
                                MessagingCenter.Send(this, "ReInitCurrentData", model);
                                break;
                            }
                    }
   
                    // The modal closes only after a valid model has been sent, so a tap that
                    // cannot be resolved leaves the pop-up open.
                    Toaster.PopModal();
                }
            }
        }
        #endregion



    }
}
