/*
 * Shows asset audit records one page at a time, filtered by open or closed status and by optional
 * search text, and tracks a multi-selection as a list of AssetAuditIDs. A reload resets to page
 * one: OnPullLoadRecords clears or sets the search text, LoadRecords fetches the first page, and
 * LoadPaginationComponents then recounts the records and rebuilds the page bounds. PageNavigator
 * moves Offset by PageSize between 0 and TotalOffsets and fetches that page. The list, selection,
 * current item, open/closed flag and navigation flag sit in static fields, so every instance of
 * this view model shares them. MsgCenter subscribes to "ReInitData" from the register,
 * view-multiple and import modals so this list reloads after they save, and UnSubMsgCenter removes
 * those same subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MelvaRix.Abstract.VM;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.AssetAudit.Modal.AuditTakerTab;
using MelvaRix.Views.AssetAudit;
using MelvaRix.Views.AssetAudit.Modal.AuditTakerTab;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.AssetAudit
{
    public class IndexAuditTakerVM : Ab_IndexVM
    {
       
        /// <summary>
        /// Resolved through DependencyService when the instance is created; every count, page and
        /// filter query in this class goes through it.
        /// </summary>
        private ITblAssetAuditDA _tblauditDA = DependencyService.Get<ITblAssetAuditDA>();
        /// <summary>
        /// Static, so it outlives the instance; the constructor only creates an empty collection
        /// while it is still null, which means a new instance starts out showing the list the
        /// previous one loaded.
        /// </summary>
        private static ObservableCollection<TblAssetAudit> _takerlist;
        private static TblAssetAudit _currenSelectedData;
        private string _searchstr;
        /// <summary>
        /// Static and true by default, so open records are listed first and the last chosen filter
        /// carries over to new instances.
        /// </summary>
        private static bool _showOpenRecords = true;
        private string _shownRecordText = "Open";
        private int _totalAuditorCount;
        /// <summary>
        /// Number of rows skipped by GetAuditTakers; PageNavigator only changes it in steps of
        /// PageSize, so it stays a multiple of PageSize (0, 10, 20 with the default size).
        /// </summary>
        private int _offset;
        /// <summary>
        /// Offset of the last page, used as the upper stop in PageNavigator; for example, 23
        /// records with PageSize 10 give 3 pages and a value of 20.
        /// </summary>
        private int _totalOffset;
        private bool _isCheckAllToggle;
        private ObservableCollection<int> _totalPages;
        private int _pageSize = 10;
        private int _currentPage = 1;
        
        /// <summary>
        /// Static flag that PageNavigator sets to 1 before a move and back to 0 when a first or
        /// last page bound stops it.
        /// </summary>
        private static int _isNavigated;
        /// <summary>
        /// Static list of selected AssetAuditIDs; LoadRecords swaps in a new empty list on every
        /// load, so a selection never carries over to another page or filter.
        /// </summary>
        private static List<int> _selectedAuditors = new List<int>();
        #region public properties
        public IndexAuditTakerVM()
        {
            
            if (_takerlist == null)
            {
                _takerlist = new ObservableCollection<TblAssetAudit>();
            }

        }

        public int IsNavigated
        {
            get { return _isNavigated; }
            set
            {
                _isNavigated = value;
                OnPropertyChanged(nameof(IsNavigated));
            }
        }
        public bool ShowOpenRecords
        {
            get
            {
                return _showOpenRecords;
            }
            set
            {
                // Besides switching the label, every set (even to the same value) reloads through
                // OnPullRefreshCommand with no parameter, which also clears the search text and
                // returns to page 1.
                if (value == false)
                {
                    ShownRecordText = "Closed";
                }
                else
                {
                    ShownRecordText = "Open";
                }
                _showOpenRecords = value;
                OnPropertyChanged(nameof(ShowOpenRecords));
                OnPullRefreshCommand.Execute(null);  //reload records

            }
        }
        public string ShownRecordText
        {
            get
            {
                return _shownRecordText;
            }
            set
            {
                _shownRecordText = value;
                OnPropertyChanged(nameof(ShownRecordText));

            }
        }
        public bool IsCheckAllToggle
        {
            get { return _isCheckAllToggle; }
            set
            {
                _isCheckAllToggle = value;
                // Pushes the toggle into each row of the current list; LoadRecords sets it back to
                // false after replacing the list, which unticks the rows it just loaded.
                if (AuditTakerList != null)
                {
                    foreach (var auditTaker in AuditTakerList)
                    {
                        auditTaker.IsCheckAll = value;
                    }
                }

                OnPropertyChanged(nameof(IsCheckAllToggle));

            }
        }
        public ObservableCollection<TblAssetAudit> AuditTakerList
        {
            get { return _takerlist; }
            set
            {
                _takerlist = value;

                OnPropertyChanged(nameof(AuditTakerList));
            }
        }
        public TblAssetAudit CurrentSelectedData
        {
            get { return _currenSelectedData; }
            set
            {
                _currenSelectedData = value;
                OnPropertyChanged(nameof(CurrentSelectedData));
            }
        }
        public string SearchStr
        {
            get { return _searchstr; }
            set
            {
                _searchstr = value;
                OnPropertyChanged(nameof(SearchStr));
            }
        }
        public List<int> SelectedAuditors
        {
            get { return _selectedAuditors; }
            set
            {
                _selectedAuditors = value;

                OnPropertyChanged(nameof(SelectedAuditors));
            }
        }
        public int TotalAuditorCount
        {
            get
            {
                return _totalAuditorCount;
            }
            set
            {
                _totalAuditorCount = value;
                OnPropertyChanged(nameof(TotalAuditorCount));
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


        //COMMANDS
        public ICommand SearchCommand => new Command(OnPullLoadRecords);
        public ICommand RegisterOrEditCommand => new Command(RegisterOrEdit);
        public ICommand ImportCommand => new Command(ImportModal);
        public ICommand ViewMultipleCommand => new Command(ViewMulti);
        /// <summary>
        /// Also used by SearchCommand: both run OnPullLoadRecords, and only the parameter differs
        /// (the search text, or null to load everything).
        /// </summary>
        public ICommand OnPullRefreshCommand => new Command(OnPullLoadRecords);
        public ICommand PageNavigatorCommand => new Command(PageNavigator);
        public ICommand TappedListViewItemCommand => new Command(OnTappedListItem);
        public ICommand CheckBoxCheckedCommand => new Command(OnCheckBoxChecked);
        #endregion

        public void UnSubMsgCenter()
        {
           // Removes the same three sender types and the same "ReInitData" message that MsgCenter
           // registers for this instance.
           MessagingCenter.Unsubscribe<RegisterVM>(this, "ReInitData");
           MessagingCenter.Unsubscribe<ViewMultipleVM>(this, "ReInitData");
           MessagingCenter.Unsubscribe<ImportCSVVM>(this, "ReInitData");

        }


        public void MsgCenter()
        {
            // Each handler passes no argument, so a save or import in a modal reloads from page 1
            // with any search text cleared.
            MessagingCenter.Subscribe<RegisterVM>(this, "ReInitData", (sender) =>
            {
                OnPullLoadRecords();
                               
            });
             MessagingCenter.Subscribe<ViewMultipleVM>(this, "ReInitData", (sender) =>
             {
                 OnPullLoadRecords();

             });
             MessagingCenter.Subscribe<ImportCSVVM>(this, "ReInitData", (sender) =>
             {
                 OnPullLoadRecords();

             });
            
        }
        public async Task LoadPaginationComponents()
        {
            // Uses the same status and search filter as GetAuditTakers, so the page count matches
            // the records that can be listed.
            TotalAuditorCount = await _tblauditDA.GetTotalAuditorCount(ShowOpenRecords, SearchStr);
            // Reset to 0 to match the first page, which OnPullLoadRecords has already loaded
            // before calling this method.
            Offset = 0;
            // For example, a count of 23 with PageSize 10 gives Ceiling(2.3) = 3, pages 1 to 3,
            // and TotalOffsets 20; a count of 0 gives an empty page list, and the guarded line
            // below then sets TotalOffsets to 0.
            int _totalPage = (int)Math.Ceiling((double)TotalAuditorCount / PageSize);
            TotalPages = new ObservableCollection<int>(Enumerable.Range(1, _totalPage));
            TotalOffsets = (TotalPages.Count - 1) * PageSize;
            TotalOffsets = TotalPages.Count > 0 ? (TotalPages.Count - 1) * PageSize : 0;
        }
        public async override Task LoadRecords(object obj = null)
        {
            try
            {
                System.Console.WriteLine("EXECUTED------------------------");
                // Clears the current item and the selection before the query, so IDs picked on the
                // previous page are not sent to ViewMultiple.
                CurrentSelectedData = null;
                SelectedAuditors = new List<int>();

                List<TblAssetAudit> _data = await _tblauditDA.GetAuditTakers(ShowOpenRecords, PageSize, Offset, SearchStr);

                AuditTakerList = new ObservableCollection<TblAssetAudit>(_data);

                IsCheckAllToggle = false;
                // Tells subscribers to drop any current item they hold, because the list it came
                // from has just been replaced.
                MessagingCenter.Send(this, "ClearCurrentTaker");

            }
            catch (Exception ex)
            {

                // On failure the previous list stays on screen, and the error is reported with the
                // class name as a prefix.
                FailedMsg(GetType().Name + " : " + ex.Message);
            }


        }
        public async void OnPullLoadRecords(object obj = null)
        {
            try
            {
                // The loading indicator stays on for the one-second delay and the reload, and it
                // is switched off after the catch, so an exception still clears it.
                IslistLoading = true;
                await Task.Delay(1000);
                // A non-null parameter is cast to string; a parameter of any other type throws
                // here and is reported by the catch below.
                if (obj != null)
                {
                    SearchStr = (string)obj; //if searched

                }
                else
                {
                    //Load All
                    SearchStr = null;
                }
                CurrentPage = 1;
                Offset = 0;
                // Order matters: the first page loads with Offset 0, then the count and page
                // bounds are rebuilt for the same filter.
                await LoadRecords();
                await LoadPaginationComponents();


            }
            catch (Exception ex)
            {

                FailedMsg(GetType().Name + " : " + ex.Message);
            }

            IslistLoading = false;
        }
       private async void PageNavigator(object obj)
        {
            if (obj != null)
            {
                // The parameter "0" means previous page and any other string means next page; a
                // null parameter does nothing.
                IsNavigated = 1; //in tab page, disable pagination
                if ((string)obj == "0")//Previous
                {
                    // For example, going from Offset 10 with PageSize 10 gives Offset 0 and
                    // CurrentPage 1; at Offset 0 only the toast is shown.
                    if (Offset != 0)
                    {
                        Offset -= PageSize;
                        CurrentPage = CurrentPage - 1;
                        await LoadRecords();
                    }
                    else
                    {
                        Toaster.ShowToast("First page reached!");
                        IsNavigated = 0; //in tab page, disable pagination
                    }

                }
                else //Next
                {
                    // Relies on TotalOffsets from LoadPaginationComponents; with 3 pages, Offset
                    // moves 0 to 10 to 20 and then stops because it equals TotalOffsets.
                    if (Offset != TotalOffsets)
                    {
                        Offset += PageSize;
                        CurrentPage = CurrentPage + 1;

                        await LoadRecords();
                    }
                    else
                    {
                        Toaster.ShowToast("Last page reached!");
                        IsNavigated = 0; //in tab page, disable pagination
                    }

                }
            }
        }

        void OnTappedListItem(object sender)
        {
            try
            {
                // The command parameter must be the tapped ViewCell; a failed cast lands in the
                // catch as a toast. The cell's "CheckerBx" checkbox is flipped, and unticking also
                // resets the row background.
                ViewCell x = (ViewCell)sender;
                if (x.View != null)
                {
                    var checker = x.FindByName<CheckBox>("CheckerBx");

                    if (checker != null)
                    {
                        if (checker.IsChecked)
                        {
                            checker.IsChecked = false;
                            x.View.BackgroundColor = Color.Default;
                        }
                        else
                        {
                            checker.IsChecked = true;
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }

        }

        void OnCheckBoxChecked(object sender)
        {
            try
            {
            //Maintains Multiple Selected and Current Selected 
                var tpl = sender as Tuple<CheckBox, bool>; //2 data from multiple comando
                if (tpl != null)
                {
                    var chx = tpl.Item1;
                    var is_checked = tpl.Item2;

                    // Both branches pass the row's AssetAuditID to InvokeSelectedLocalID, which
                    // adds or removes the ID depending on whether it is already in the list, not
                    // on is_checked.
                    if (is_checked) //checked
                    {
                        var fil = chx.BindingContext as TblAssetAudit;
                        if (fil != null)
                        {
                            InvokeSelectedLocalID(fil.AssetAuditID);
                        }

                    }
                    else //not
                    {
                        var fil = chx.BindingContext as TblAssetAudit;
                        if (fil != null)
                        {
                            InvokeSelectedLocalID(fil.AssetAuditID);
                        }
                    }
                    // "PassCurrentTaker" is only sent when a current item is set, and it carries
                    // that item.
                    if (CurrentSelectedData != null)
                    {
                        MessagingCenter.Send(this, "PassCurrentTaker", CurrentSelectedData);

                    }

                }


            }
            catch (Exception ex)
            {

                Toaster.ShowToast(GetType().Name + " VM Ex:" + ex.Message);
            }




        }

        public void InvokeSelectedLocalID(int LocalID)
        {
            try
            {
                // Toggles membership: with [4, 7], ID 7 gives [4] and ID 9 gives [4, 7, 9]; the
                // list is static, so every instance sees the change.
                bool f_found = SelectedAuditors.Contains(LocalID);
                if (!f_found)
                {
                    SelectedAuditors.Add(LocalID);
                }
                else
                {
                    SelectedAuditors.Remove(LocalID);
                }

                Console.WriteLine("SelectedID's: " + SelectedAuditors.Count());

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
                // The modal opens only when ModalLimiter(0) allows it; otherwise nothing happens.
                bool isAllowed = await Toaster.ModalLimiter(0);
                if (isAllowed)
                {
                    await Application.Current.MainPage.Navigation.PushModalAsync(new ImportCSV(), false);


                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);

            }
        }
        public async override void RegisterOrEdit(object obj) //0 - Creation , 1 - Edit
        {
            try
            {
                bool isAllowed = await Toaster.ModalLimiter(0);

                if (isAllowed && obj != null)
                {
                    // The parameter "0" opens an empty form; any other string edits
                    // CurrentSelectedData, or shows a toast when nothing is selected.
                    if ((string)obj == "0") //0 - Creation
                    {
                        await Application.Current.MainPage.Navigation.PushModalAsync(new RegisterOrEdit(null), false);
                    }
                    else  //1 - Edit
                    {
                        if (CurrentSelectedData != null)
                        {

                            await Application.Current.MainPage.Navigation.PushModalAsync(new RegisterOrEdit(CurrentSelectedData), false);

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
                FailedMsg("Failed to load modal. Error: " + ex.Message);
            }
        }
        async void ViewMulti()
        {

            if (SelectedAuditors.Count() > 0)
            {
                // The selected IDs are queried before the limiter is checked, and both the fetched
                // records and the ID list are handed to the modal.
                var lst = await _tblauditDA.GetFilteredAuditTakers(SelectedAuditors);
                bool isAllowed = await Toaster.ModalLimiter(0);

                if (isAllowed)
                {
                    await Application.Current.MainPage.Navigation.PushModalAsync(new ViewMultiple(lst, SelectedAuditors), false);
                }

            }
            else
            {
                Toaster.ShowToast("No item(s) selected!");
            }

        }
        public override Task<bool> DeleteMultiRecord(List<int> local_id)
        {
            return Task.FromResult(true);
        }

        public override Task<bool> ResetStatics()
        {
            return Task.FromResult(false);
        }


    }
}
