/*
 * Pages through the assets missing from the currently selected audit, as reported by the audit
 * details data access. LoadPaginationComponents fetches the total count, builds the list of page
 * numbers and works out the offset of the last page. LoadRecords fetches the one page at the
 * current PageSize and Offset. The pull-refresh command goes back to page one and runs both, and
 * the navigator command moves Offset by PageSize within 0..TotalOffsets. CurrentSelectedTakerData
 * and IsNavigated have static backing fields, so every instance shares them.
 */
using MelvaRix.Abstract;
using MelvaRix.Interface.DA;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.AssetAudit.Modal.AuditListTab
{
    public partial class MissingAssetsVM : Ab_Toaster
    {
        #region

        private ObservableCollection<TblAsset> _missing_assets;
        private int _totalMissing;
        private int _offset;
        private int _totalOffset;
        private ObservableCollection<int> _totalPages;
        private static int _isNavigated;

        private string _missing_description;
        public string MissingDescription
        {
            get => _missing_description;
            set
            {
                _missing_description = value;
                OnPropertyChanged("MissingDescription");
            }
        }

        /// <summary>
        /// The current data open, mainly focuses on Auditor tab
        /// </summary>
        private static TblAssetAudit _currentSelectedTakerData = new TblAssetAudit();
        public TblAssetAudit CurrentSelectedTakerData
        {
            get => _currentSelectedTakerData;
            set
            {
                _currentSelectedTakerData = value;
                OnPropertyChanged("CurrentSelectedTakerData");
            }
        }

        /// <summary>
        /// hold the state if navigation operation is executing
        ///  0, not navigating
        ///  1, is navigating
        /// </summary>
        public int IsNavigated
        {
            get => _isNavigated;
            set
            {
                _isNavigated = value;
                OnPropertyChanged("IsNavigated");
            }
        }

        public ObservableCollection<TblAsset> MissingAssets
        {
            get => _missing_assets;
            set
            {
                _missing_assets = value;
                OnPropertyChanged("MissingAssets");
            }
        }

        public int TotalMissing
        {
            get => _totalMissing;
            set
            {
                _totalMissing = value;
                OnPropertyChanged("TotalMissing");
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

        /// <summary>
        /// Used both as the page length sent to the data access and as the step for Offset.
        /// TotalOffsets is derived from it, so after changing it LoadPaginationComponents must run
        /// again.
        /// </summary>
        private int _pageSize = 10;
        public int PageSize
        {
            get => _pageSize;
            set
            {
                _pageSize = value;
                OnPropertyChanged("PageSize");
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

        /// <summary>
        /// A display counter kept in step with Offset by the navigator: page = Offset / PageSize +
        /// 1, so Offset 20 with PageSize 10 is page 3.
        /// </summary>
        private int _currentPage = 1;
        public int CurrentPage
        {
            get => _currentPage;
            set
            {
                _currentPage = value;
                OnPropertyChanged("CurrentPage");
            }
        }
        #endregion DECLARATIONS

        #region

        private ITblAssetAuditDetailsDA _tbltakerDetailsDA = DependencyService.Get<ITblAssetAuditDetailsDA>();

        #endregion

        #region

        public MissingAssetsVM()
        {
            // The field is always null at this point, so a new instance starts with an empty list
            // for bindings instead of null.
            if (_missing_assets == null)
            {
                _missing_assets = new ObservableCollection<TblAsset>();
            }
        }

        public ICommand DetailsCommand => new Command(Details);

        /// <summary>
        /// Anything other than a TblAsset is ignored. The alert is titled with the tracking ID and
        /// lists the asset's name, location, branch and area.
        /// </summary>
        private async void Details(object obj)
        {
            if (obj is TblAsset asset)
            {
                await Application.Current.MainPage.DisplayAlert(asset.TrackingID,
                    $"{asset.AssetName}\nLocation: {asset.LocationName}\nBranch: {asset.BranchName}\nArea: {asset.BranchAreaName}", "Ok");
            }
        }
        public ICommand OnPullRefreshCommand => new Command(OnPullLoadRecords);
        public ICommand PageNavigatorCommand => new Command(PageNavigator);
        #endregion CONSTRUCTOR

        #region

        //============COMMAND EXECUTION======

        public async Task<bool> LoadRecords()
        {
            Console.WriteLine("EXECUTED------------------------");
            // The result replaces the collection instead of being appended to it, so the view only
            // ever holds the current page.
            var list = await _tbltakerDetailsDA.GetMissingAssets(CurrentSelectedTakerData.AssetAuditID, CurrentSelectedTakerData.LocationID, CurrentSelectedTakerData.BranchID, CurrentSelectedTakerData.BranchAreaID, PageSize, Offset);
            MissingAssets = new ObservableCollection<TblAsset>(list);
            return true;
        }

        public async Task LoadPaginationComponents()
        {
            TotalMissing = await _tbltakerDetailsDA.GetMissingAssetsTotal(CurrentSelectedTakerData.AssetAuditID, CurrentSelectedTakerData.LocationID, CurrentSelectedTakerData.BranchID, CurrentSelectedTakerData.BranchAreaID);
            MissingDescription = $"Missing: {TotalMissing:N0}";
            // Rounds up so a partial last page still counts: 23 missing with PageSize 10 gives
            // 2.3, which becomes 3 pages.
            double totalIterations = Math.Ceiling((double)TotalMissing / PageSize);
            // Only Offset is reset here. CurrentPage is left alone, so callers reset it
            // themselves, as OnPullLoadRecords does.
            Offset = 0;

            TotalPages = new ObservableCollection<int>(Enumerable.Range(1, (int)totalIterations)); //  Obtain total pages based on the assigned range
            // TotalOffsets is the offset of the last page: 3 pages of 10 give (3 - 1) * 10 = 20,
            // so the valid offsets are 0, 10 and 20.
            TotalOffsets = (TotalPages.Count - 1) * PageSize;
        }
        
        public async void OnPullLoadRecords(object obj = null)
        {
            try
            {
                IslistLoading = true;
                // Keeps the loading indicator up for at least a second before the fetch starts.
                await Task.Delay(1000);
                CurrentPage = 1;
                Offset = 0;
                // Offset must be 0 before LoadRecords so the first page is fetched. The totals are
                // recomputed afterwards, and that step sets Offset to 0 again.
                await LoadRecords();   //offset should also be reset first
                await LoadPaginationComponents();
            }
            catch (Exception ex)
            {
                FailedMsg($"{this.GetType().Name} : {ex.Message}");
            }
            // Runs on both the success and the failure path, so the loading indicator is always
            // cleared.
            IslistLoading = false;
        }

        private async void PageNavigator(object obj)
        {
            if (obj != null)
            {
                // Set before any load. It is put back to 0 only when a boundary is hit, so after a
                // successful page change this method leaves it at 1.
                IsNavigated = 1;
                // The string "0" means previous page; any other non-null string means next page.
                if ((string)obj == "0")
                {
                    // Offset 0 is the first page. Otherwise, for example, Offset 20 and page 3
                    // become Offset 10 and page 2 before the reload.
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
                    // The comparison is exact equality with the last page's offset, so with
                    // TotalOffsets 20 the steps go 0, 10, 20 and then stop with a toast.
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
        #endregion COMMANDS
    }
}
