/*
 * Backs a supplier picker. The search, refresh and paging commands change SearchStr, Offset and
 * CurrentPage, then call LoadRecords, which fetches one page of PageSize rows from the supplier
 * data service. LoadPaginationComponents counts the rows that match the same SearchStr to build
 * the page-number list and TotalOffsets, the offset of the last page. PageNavigator compares
 * against TotalOffsets to stop at either end. Tapping a row sends the bound supplier through
 * MessagingCenter under a message name chosen by ModuleID, then pops the modal through Toaster.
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

namespace MelvaRix.ViewModels.Supplier.Modal
{
    public class SupplierSelectVM : Ab_Toaster
    {
        /// <summary>
        /// Resolved once, when the view model is created; every page fetch and every count goes
        /// through this instance.
        /// </summary>
        ITblSupplierDA _tblsupplierDA = DependencyService.Get<ITblSupplierDA>();

        private ObservableCollection<TblSupplier> _suppliers;
        private string _searchStr;


        private ObservableCollection<int> _totalPages;

        private int _pageSize = 10;
        private int _totalSupplierCount;



        /// <summary>
        /// Number of rows skipped for the current page (0, 10, 20…); the shown code only resets it
        /// to 0 or moves it by PageSize.
        /// </summary>
        private int _offset = 0;
        /// <summary>
        /// Offset of the last page; PageNavigator stops moving forward when Offset equals this
        /// value.
        /// </summary>
        private int _totalOffset = 0;
        private int _currentPage = 1;

        /// <summary>
        /// Static, so the value is shared by every instance and carries over between dialog
        /// openings.
        /// </summary>
        private static int _isNavigated = 0;

        public SupplierSelectVM()
        {
            // Starts with an empty collection so bindings have a non-null list before the first
            // load.
            if (_suppliers is null) { _suppliers = new ObservableCollection<TblSupplier>(); }
        }
        public ObservableCollection<TblSupplier> Suppliers
        {
            get
            {
                return _suppliers;
            }
            set
            {
                _suppliers = value;
                OnPropertyChanged(nameof(Suppliers));
            }
        }
        public string SearchStr
        {
            get
            {
                return _searchStr;
            }
            set
            {
                _searchStr = value;
                OnPropertyChanged(nameof(SearchStr));
            }
        }

        public int IsNavigated
        {
            get
            {
                return _isNavigated;
            }
            set
            {
                _isNavigated = value;
                OnPropertyChanged(nameof(IsNavigated));
            }
        }
        public int TotalSupplierCount
        {
            get
            {
                return _totalSupplierCount;
            }
            set
            {
                _totalSupplierCount = value;
                OnPropertyChanged(nameof(TotalSupplierCount));
            }
        }
        public ObservableCollection<int> TotalPages
        {
            get
            {
                return _totalPages;
            }
            set
            {
                _totalPages = value;
                OnPropertyChanged(nameof(TotalPages));
            }
        }
        public int PageSize
        {
            get
            {
                return _pageSize;
            }
            set
            {
                _pageSize = value;
                OnPropertyChanged(nameof(PageSize));
            }
        }
        public int Offset
        {
            get
            {
                return _offset;
            }
            set
            {
                _offset = value;
                OnPropertyChanged(nameof(Offset));
            }
        }
        public int TotalOffsets
        {
            get
            {
                return _totalOffset;
            }
            set
            {
                _totalOffset = value;
                OnPropertyChanged(nameof(TotalOffsets));
            }
        }
        public int CurrentPage
        {
            get
            {
                return _currentPage;
            }
            set
            {
                _currentPage = value;
                OnPropertyChanged(nameof(CurrentPage));
            }
        }
        public ICommand SearchCommand
        {
            get
            {
                // Search and refresh share OnPullLoadRecords: the command parameter becomes the
                // search text, and a null parameter clears the filter.
                return new Command(OnPullLoadRecords);
            }
        }
        public ICommand SelectedSupplier
        {
            get
            {
                return new Command(SelectedSupplierAction);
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
        public async Task LoadPaginationComponents()
        {

            // Counts with the same SearchStr that LoadRecords uses, so the number of pages matches
            // the filtered list.
            TotalSupplierCount = await _tblsupplierDA.GetTotalSupplierCount(SearchStr);

            // Reset offset
            this.Offset = 0; // 0 10 20 30
            // Example: 24 suppliers / 10 = 2.4, rounded up to 3 pages, giving TotalOffsets (3 - 1)
            // * 10 = 20; with 0 suppliers the range is empty and TotalOffsets stays 0.
            int totalPages = (int)Math.Ceiling((double)(this.TotalSupplierCount) / (double)this.PageSize); //ROUND FORM 2.4 => 3

            // Generate the page numbers (1,2,3..etc)
            this.TotalPages = new ObservableCollection<int>(Enumerable.Range(1, totalPages));

            // Reinit Total Offsets
            if (this.TotalPages.Count > 0)
                this.TotalOffsets = ((this.TotalPages.Count - 1) * this.PageSize);
            else
                this.TotalOffsets = 0;
        }
        /// <summary>
        /// Replaces the whole collection with just the requested page rather than appending to it;
        /// on failure, Suppliers keeps its previous contents and FailedMsg reports the error.
        /// </summary>
        public async Task LoadRecords(object obj = null)
        {
            try
            {
                Console.WriteLine($"EXECUTED------------------------");

                List<TblSupplier> suppliers = await _tblsupplierDA.GetData(PageSize, Offset, SearchStr);
                Suppliers = new ObservableCollection<TblSupplier>(suppliers);

            }
            catch (Exception ex)
            {
                FailedMsg($"Failed to load data: {ex.Message}");
            }

        }
        /// <summary>
        /// Entry point for search and pull-to-refresh: it always returns to page 1 and clears
        /// IslistLoading after the catch, so the flag is also cleared when an error occurs.
        /// </summary>
        public async void OnPullLoadRecords(object obj = null)
        {
            try
            {
                IslistLoading = true;
                await Task.Delay(500);
                if (obj != null)
                {
                    // A parameter that is not a string throws InvalidCastException here, and the
                    // catch below reports it.
                    SearchStr = (string)obj;
                }
                else
                {
                    SearchStr = null;
                }

                this.CurrentPage = 1;
                this.Offset = 0;

                // The page fetch runs after Offset is reset to 0, so the list always shows the
                // first page of the new filter.
                await this.LoadRecords();
                // TotalPages and TotalOffsets are set before this method returns.
                await this.LoadPaginationComponents();
            }
            catch (Exception err)
            {
                FailedMsg($"{GetType().Name} : {err.Message}");
            }
            IslistLoading = false;
        }
        /// <summary>
        /// The parameter "0" moves back one page; any other non-null value moves forward.
        /// IsNavigated is reset to 0 only when a boundary stops the move, and stays 1 after a
        /// successful move.
        /// </summary>
        private async void PageNavigator(object obj)
        {
            if (obj != null)
            {
                IsNavigated = 1;

                if ((string)obj == "0")
                {
                    if (this.Offset != 0)
                    {

                        this.Offset = this.Offset - this.PageSize;
                        this.CurrentPage = this.CurrentPage - 1;
                        await this.LoadRecords();

                    }
                    else//if Min offset
                    {
                        Toaster.ShowToast("First page reached!");
                        IsNavigated = 0;
                    }

                }
                else
                {
                    // Uses an exact comparison, so paging depends on Offset landing on
                    // TotalOffsets. Example: with TotalOffsets 20, offset 20 shows the toast
                    // instead of loading offset 30.
                    if (this.Offset != this.TotalOffsets)
                    {
                        this.Offset = this.Offset + this.PageSize;
                        this.CurrentPage = this.CurrentPage + 1;
                        await this.LoadRecords();
                    }
                    else//if Max offset
                    {
                        Toaster.ShowToast("Last page reached!");
                        IsNavigated = 0;
                    }
                }
            }
        }
        private void SelectedSupplierAction(object obj)
        {
            // Expects the tapped ViewCell; the supplier row is its BindingContext, and any other
            // parameter type throws on this cast.
            ViewCell vCell = (ViewCell)obj;

            if (vCell.View != null)
            {
                TblSupplier tblSupplier = vCell.BindingContext as TblSupplier;
                if (tblSupplier != null)
                {
                    // ModuleID 1 sends "ReInitCurrentDataInfo" and any other value sends
                    // "ReInitCurrentData"; subscribers must use the SupplierSelectVM sender type
                    // and a TblSupplier argument to receive it.
                    switch(ModuleID)
                    {
                        case (int)CurrentModuleEnum.AssetRegForm:
                            MessagingCenter.Send<SupplierSelectVM, TblSupplier>(this, "ReInitCurrentDataInfo", tblSupplier);
                            break;
                        default:
                            MessagingCenter.Send<SupplierSelectVM, TblSupplier>(this, "ReInitCurrentData", tblSupplier);
                            break;
                    }
                    
                    // Reached only when a supplier was found, so tapping an empty cell leaves the
                    // dialog open.
                    Toaster.PopModal();
                }

            }
        }
    }
}
