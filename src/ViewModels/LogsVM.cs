/*
 * Backs a paged log list for one module, identified by ModuleID, and exposes commands to page
 * through it, pull to refresh, export and clear it. Log rows and counts come from the ILogsDA
 * service resolved through DependencyService. LoadRecords fetches one page using PageSize and
 * Offset, and LoadPaginationComponents derives the page list and last offset from the total count.
 * A refresh resets to page 1, reloads, and then rebuilds pagination. PageNavigator moves Offset
 * and CurrentPage together by one page and reloads, so the two must stay in step.
 */
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MelvaRix.ViewModels
{
    public class LogsVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the handler to a local first, so an unsubscribe between the null check and the
        /// call cannot leave it null.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] String propertyName = null)
        {

            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// INJECTED DA SERVICES
        /// </summary>
        private ILogsDA _logDA = DependencyService.Get<ILogsDA>();

        private ObservableCollection<TblLogs> _logs = new ObservableCollection<TblLogs>();
        /// <summary>
        /// Every setter stores the value and then raises PropertyChanged with its own name, so
        /// bound views refresh.
        /// </summary>
        public int ModuleID { get { return _moduleID; } set { _moduleID = value; OnPropertyChanged("ModuleID"); } }
        public string ModalTitle { get { return _modal_Title; } set { _modal_Title = value; OnPropertyChanged("ModalTitle"); } }
        public ObservableCollection<TblLogs> Logs { get { return _logs; } set { _logs = value; OnPropertyChanged("Logs"); } }
        public bool IslistLoading { get { return _isListLoading; } set { _isListLoading = value; OnPropertyChanged("IslistLoading"); } }
        public int IsNavigated { get { return _isNavigated; } set { _isNavigated = value; OnPropertyChanged("IsNavigated"); } }
        public int TotalLogsCount { get { return _totalLogsCount; } set { _totalLogsCount = value; OnPropertyChanged("TotalLogsCount"); } }
        public ObservableCollection<int> TotalPages { get { return _totalPages; } set { _totalPages = value; OnPropertyChanged("TotalPages"); } }
        public int PageSize { get { return _pageSize; } set { _pageSize = value; OnPropertyChanged("PageSize"); } }
        public int Offset { get { return _offset; } set { _offset = value; OnPropertyChanged("Offset"); } }
        public int TotalOffsets { get { return _totalOffset; } set { _totalOffset = value; OnPropertyChanged("TotalOffsets"); } }
        public int CurrentPage { get { return _currentPage; } set { _currentPage = value; OnPropertyChanged("CurrentPage"); } }
        private ObservableCollection<int> _totalPages; // To store the total pages
        private int _pageSize = 10;
        private int _moduleID;
        private int _totalLogsCount;
        private int _offset;
        private int _totalOffset;
        private int _currentPage = 1;
        private bool _isListLoading = false;
        /// <summary>
        /// Static, so this value is shared by all LogsVM instances, though the IsNavigated setter
        /// still notifies only the instance it is called on.
        /// </summary>
        private static int _isNavigated = 0;
        private string _modal_Title = "";
        /// <summary>
        /// Each expression-bodied getter builds a new Command on every read.
        /// </summary>
        public ICommand PageNavigatorCommand => new Command(PageNavigator);
        public ICommand OnPullRefreshCommand => new Command(OnPullLoadRecords);
        public ICommand ExportLogsCommand => new Command(ExportLogs);
        public ICommand ClearLogsCommand => new Command(ClearLogs);
        /// <summary>
        /// Resets Offset to 0, so it should run after any load that depends on a nonzero Offset.
        /// </summary>
        public async Task LoadPaginationComponents()
        {

            //Get the Total Record Count
            TotalLogsCount = await _logDA.GetTotalLogCount(ModuleID);

            //--------------> INIT START
            {
                //sets offset to 0
                Offset = 0;

                //get total pages
                int pageCount = (int)Math.Ceiling(TotalLogsCount / (double)PageSize);
                // With 23 logs and PageSize 10, pageCount is ceil(2.3) = 3, giving pages 1, 2 and
                // 3 and TotalOffsets (3 - 1) * 10 = 20. With no logs, the range is empty and
                // TotalOffsets is 0.
                TotalPages = new ObservableCollection<int>(Enumerable.Range(1, pageCount));

                //calculate total offsets
                TotalOffsets = (TotalPages.Count > 0) ? (TotalPages.Count - 1) * PageSize : 0;
            }
            //--------------> INIT END

        }
        public async Task LoadRecords(object obj = null)
        {
            try
            {
                Console.WriteLine("EXECUTED------------------------");
                // Fetches the PageSize rows that start at Offset for the current module.
                var ls = await _logDA.GetData(ModuleID, PageSize, Offset);
                // Replaces the whole collection rather than editing it, so the Logs setter raises
                // a change for the new list.
                Logs = new ObservableCollection<TblLogs>(ls);

            }
            catch (Exception ex)
            {
                // Any failure is shown as a toast and not rethrown, so Logs keeps its previous
                // contents.
                Toaster.ShowToast(("Failed to load data: " + ex.Message));
            }
        }
        public async void OnPullLoadRecords(object obj = null)
        {
            try
            {
                IslistLoading = true;
                // The half-second pause happens while IslistLoading is true, before any data is
                // read.
                await Task.Delay(500);
                //when pull refreshing, automatically go back to page 1
                CurrentPage = 1;
                // Offset is reset before LoadRecords so that page 1 is fetched.
                // LoadPaginationComponents then sets it to 0 again after recounting.
                Offset = 0;

                await LoadRecords();

                //--------------------> FOR PAGE COUNTERS / OFFSETS - Start
                await LoadPaginationComponents();
                //--------------------> FOR PAGE COUNTERS / OFFSETS - End

            }
            catch (Exception ex)
            {
                Toaster.ShowToast(this.GetType().Name + " : " + ex.Message);
            }
            // Sits after the try/catch, so the loading flag is cleared on success and on a caught
            // failure.
            IslistLoading = false;
        }
        /// <summary>
        /// A non-null argument must be a string: "0" steps back, and any other value steps forward.
        /// IsNavigated is set to 1 and goes back to 0 when a boundary stops the move.
        /// </summary>
        private async void PageNavigator(object obj)
        {
            if (obj != null)
            {
                IsNavigated = 1;
                if (((String)obj) == "0") //back
                {
                    // Offset 0 is the first page, so going back from there only shows a toast.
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
                    // Forward moves stop once Offset equals TotalOffsets. With 23 logs and
                    // PageSize 10, Offset goes 0, then 10, then 20, and stops.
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
        /// Export data is requested by ModuleID only, so the current page and Offset do not limit
        /// it.
        /// </summary>
        private async void ExportLogs()
        {
            Toaster.LoaderPop();
            Excel_ExportVM _exportVM = new Excel_ExportVM();
            var logs = await _logDA.GetDataForExport(ModuleID);
            if (logs.Count > 0)
            {
                // A null ModalTitle becomes an empty string, and the second type argument gets an
                // empty list.
                _exportVM.GenerateReport<TblLogs, object>(ModalTitle ?? "", logs, new List<object>());
            }
            else
            {
                Toaster.ShowToast("No record found!");
            }
            Toaster.PopModal();
        }

        private async void ClearLogs()
        {
            // Deletion happens only when the user answers "Yes"; otherwise nothing is changed.
            if(await Application.Current.MainPage.DisplayAlert("Notice", "Are you sure you want to permanently clear this module's logs?","Yes","No"))
            {
                Toaster.LoaderPop();
                int deleted = await _logDA.ClearLogs(ModuleID);
                // Reports how many rows the data service says it removed.
                Toaster.ShowToast($"Finished! deleted:{deleted}.");
                Toaster.ModalPopper(2);
            }
        }


    }
}
