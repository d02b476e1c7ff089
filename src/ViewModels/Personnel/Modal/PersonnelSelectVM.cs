/*
 * Drives a searchable list of personnel records, ten per page, fetched through a data-access
 * service. Search and refresh both run OnPullLoadRecords, which resets to page one, loads that
 * page via LoadRecords, then recomputes the page count and last offset in
 * LoadPaginationComponents. PageNavigator moves Offset by PageSize in either direction and
 * reloads, relying on the TotalOffsets from the last pagination pass. ModuleID chooses both which
 * query LoadRecords runs and which message SelectedPersonnelAction sends, so the list shown and
 * the screen receiving the choice always match.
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

namespace MelvaRix.ViewModels.Personnel.Modal
{
    public class PersonnelSelectVM : Ab_Toaster
    {
        #region Constructor
        public PersonnelSelectVM()
        {
            // The field has no initializer, so this always creates an empty collection, giving the
            // bound list a non-null source before the first load.
            if (this._tblpersonnels is null)
            {
                this._tblpersonnels = new ObservableCollection<TblPersonnel>();
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Resolved once per instance when it is constructed; every count and page query goes
        /// through this one service.
        /// </summary>
        ITblPersonnelDA _tblpersonnelDA = DependencyService.Get<ITblPersonnelDA>();

        private ObservableCollection<TblPersonnel> _tblpersonnels;
        public ObservableCollection<TblPersonnel> Personnels
        {
            get { return _tblpersonnels; }
            set { _tblpersonnels = value; OnPropertyChanged(nameof(this.Personnels)); }
        }
        private string _searchStr;
        public string SearchStr
        {
            get { return _searchStr; }
            set { _searchStr = value; OnPropertyChanged(nameof(SearchStr)); }
        }

        /// <summary>
        /// Static, so the value is shared by all instances and kept between openings of the picker.
        /// </summary>
        private static int _isNavigated;
        public int IsNavigated
        {
            get { return _isNavigated; }
            set { _isNavigated = value; OnPropertyChanged(nameof(IsNavigated)); }
        }

        //--- pagination section
        private int _pageSize = 10;
        private int _totalPersonnelCount;
        public int TotalPersonnelCount
        {
            get { return _totalPersonnelCount; }
            set { _totalPersonnelCount = value; OnPropertyChanged(nameof(TotalPersonnelCount)); }
        }
        private ObservableCollection<int> _totalPages;
        public ObservableCollection<int> TotalPages
        {
            get { return _totalPages; }
            set { _totalPages = value; OnPropertyChanged(nameof(TotalPages)); }
        }
        public int PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; OnPropertyChanged(nameof(PageSize)); }
        }

        private int _offset;
        public int Offset
        {
            get { return _offset; }
            set { _offset = value; OnPropertyChanged(nameof(Offset)); }
        }

        private int _totalOffset;
        public int TotalOffsets
        {
            get { return _totalOffset; }
            set { _totalOffset = value; OnPropertyChanged(nameof(TotalOffsets)); }
        }

        private int _currentPage = 1;
        public int CurrentPage
        {
            get { return _currentPage; }
            set { _currentPage = value; OnPropertyChanged(nameof(CurrentPage)); }
        }
        #endregion

        #region Commands
        public ICommand SearchCommand => new Command(OnPullLoadRecords);
        public ICommand SelectedPersonnel => new Command(SelectedPersonnelAction);
        public ICommand PageNavigatorCommand => new Command(PageNavigator);
        public ICommand RefreshCommand => new Command(OnPullLoadRecords);
        #endregion

        #region Paginator
        /// <summary>
        /// Counts the staff that the list of ModuleID shows. It also puts Offset back to zero.
        /// </summary>
        public async Task LoadPaginationComponents()
        {
            // ModuleID 4 and 5 count the same rows that LoadRecords shows them (a page size of -1
            // has no limit); any other value counts all staff.
            switch (ModuleID)
            {
                case 4:
                    TotalPersonnelCount = (await _tblpersonnelDA.GetUnAssignPersonnels(-1, 0, SearchStr)).Count;
                    break;
                case 5:
                    TotalPersonnelCount = (await _tblpersonnelDA.GetNoAccountPersonnels(-1, 0, SearchStr)).Count;
                    break;
                default:
                    TotalPersonnelCount = await this._tblpersonnelDA.GetTotalPersonnelCount(this.SearchStr);
                    break;
            }
            this.Offset = 0;
            // For example, 23 matches give 2.3, rounded up to 3 pages, and TotalOffsets becomes (3
            // - 1) * 10 = 20. With no matches the range is empty and TotalOffsets is 0.
            var totalPages = (int)Math.Ceiling((double)TotalPersonnelCount / PageSize);
            this.TotalPages = new ObservableCollection<int>(Enumerable.Range(1, totalPages));
            this.TotalOffsets = this.TotalPages.Count > 0 ? (this.TotalPages.Count - 1) * PageSize : 0;
        }
        #endregion

        #region Methods
        /// <summary>
        /// ModuleID 4 queries unassigned staff, 5 queries staff without an account, and any other
        /// value queries all staff. Each pass replaces the whole collection rather than changing
        /// it. Errors are shown as a message and not rethrown.
        /// </summary>
        public async Task LoadRecords(object obj = null)
        {
            try
            {
                Console.WriteLine("EXECUTED------------------------");
                switch (ModuleID)
                {
                    case 4:
                        var unassigned = await _tblpersonnelDA.GetUnAssignPersonnels(this.PageSize, this.Offset, SearchStr);
                        this.Personnels = new ObservableCollection<TblPersonnel>(unassigned);
                        break;
                    case 5:
                        var noAccount = await _tblpersonnelDA.GetNoAccountPersonnels(this.PageSize, this.Offset, SearchStr);
                        this.Personnels = new ObservableCollection<TblPersonnel>(noAccount);
                        break;
                    default:
                        var personnels = await this._tblpersonnelDA.GetData(this.PageSize, this.Offset, this.SearchStr);
                        this.Personnels = new ObservableCollection<TblPersonnel>(personnels);
                    break;
                }
            }
            catch (Exception e)
            {
                this.FailedMsg($"Failed to load data: {e.Message}");
            }
        }
        public async void OnPullLoadRecords(object obj = null)
        {
            try
            {
                IslistLoading = true;

                // Waits half a second before querying, so the loading indicator is visible first.
                await Task.Delay(500);
                // SearchCommand passes the search text as the parameter. A null parameter, as from
                // a refresh, clears the search.
                if (obj is not null)
                {
                    SearchStr = (string)obj;
                }
                else
                {
                    SearchStr = null;
                }
                this.CurrentPage = 1;
                this.Offset = 0;
                await LoadRecords();
                // The page count is set before IslistLoading is cleared.
                await LoadPaginationComponents();
            }
            catch (Exception e)
            {
                this.FailedMsg($"{this.GetType().Name} : {e.Message}");
            }
            // Placed after the catch, so the loading flag is cleared whether or not the load
            // failed.
            IslistLoading = false;
        }
        private async void PageNavigator(object obj)
        {
            if (obj is not null)
            {
                IsNavigated = 1;
                // The string "0" means the previous page. Any other string means the next page.
                if ((string)obj == "0")
                {
                    if (this.Offset != 0)
                    {
                        this.Offset -= this.PageSize;
                        this.CurrentPage -= 1;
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
                    // Forward moves stop when Offset equals TotalOffsets. With TotalOffsets at 20,
                    // the offset goes 0, 10, 20, and the next press shows the last-page toast.
                    if (this.Offset != this.TotalOffsets)
                    {
                        this.Offset += this.PageSize;
                        this.CurrentPage += 1;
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
        private void SelectedPersonnelAction(object obj)
        {
            // The command parameter is expected to be the tapped ViewCell. Its binding context is
            // the personnel record it displays.
            ViewCell viewCell = (ViewCell)obj;
            if (viewCell.View != null)
            {
                if (viewCell.BindingContext is TblPersonnel selectedpersonnel)
                {
                    switch (ModuleID)
                    {
                        case 4:
                            MessagingCenter.Send(this, "ReInitCurrentPersonnelAssign", selectedpersonnel);
                            break;
                        case 5:
                            MessagingCenter.Send(this, "ReInitCurrentDataUserControl", selectedpersonnel);
                            break;
                        default:
                            MessagingCenter.Send(this, "ReInitCurrentData", selectedpersonnel);
                            break;
                    }
                    // The modal closes only after a record was found and sent. A cell without a
                    // view or a record leaves the picker open.
                    Toaster.PopModal();
                }
            }

        }
        #endregion

    }
}
