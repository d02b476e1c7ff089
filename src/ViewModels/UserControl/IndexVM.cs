/*
 * Drives a paged, searchable list of user accounts with multi-select delete and a modal for
 * registering or editing. A reload through OnPullLoadRecords sets the search text and returns to
 * page one. It then fetches one page with LoadRecords through TblUserAccountDA and recomputes the
 * page counts with LoadPaginationComponents. PageNavigator moves Offset by PageSize between 0 and
 * TotalOffsets, and row taps and checkbox events toggle account IDs in SelectedUsers, which
 * DeleteMultiRecord deletes after confirmation. The user list, the selection, the search text and
 * the navigation flag are static, so every instance shares them, and while subscribed a
 * "ReInitData" message from RegisterVM triggers a reload.
 */
using MelvaRix.Abstract.VM;
using MelvaRix.DatabaseHelper;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.UserControl.Modal;
using MelvaRix.Views.UserControl.Modal;
using BCrypt.Net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.UserControl
{
    public class IndexVM : Ab_IndexVM
    {
        public IndexVM()
        {
            // _users already has an initial value, so this only builds a list if Users was set to
            // null earlier; being static, the check spans all instances.
            if (_users == null)
            {
                _users = new ObservableCollection<TblUserAccount>();
            }
            
        }
        /// <summary>
        /// Static, so every IndexVM reads and replaces the same collection, selection list and
        /// search text.
        /// </summary>
        static ObservableCollection<TblUserAccount> _users = new ObservableCollection<TblUserAccount>();
        static List<int> _selectedUsers = new List<int>();
        static string _searchstr = null;

        TblUserAccountDA _userAccDA = new TblUserAccountDA();
        TblUserAccount _currentSelectedData = new TblUserAccount();
        ObservableCollection<int> _totalPages;
        int _totalUsersCount;
        /// <summary>
        /// Rows per page: both the fetch size and the step by which Offset moves.
        /// </summary>
        int _pageSize=10;
        int _offset;
        /// <summary>
        /// Offset of the last page, e.g. 25 users at 10 per page give 20.
        /// </summary>
        int _totalOffset;
        int _currentPage = 1;
        bool _isCheckAllToggle = false;
        /// <summary>
        /// Set to 1 when a page move starts and reset to 0 only when a boundary toast is shown;
        /// static like the list.
        /// </summary>
        static int _isNavigated = 0;

        public ObservableCollection<TblUserAccount> Users { 
            get => _users; 
            set 
            { 
                _users = value; OnPropertyChanged("Users");
            } 
        }

        /// <summary>
        /// Setting it pushes the same value to IsCheckAll on every loaded row, so it checks or
        /// unchecks all rows on the current page.
        /// </summary>
        public bool IsCheckAllToggle
        {
            get => _isCheckAllToggle;
            set
            {
                _isCheckAllToggle = value;
                if (Users != null)
                {
                    foreach (TblUserAccount item in Users)
                    {
                        item.IsCheckAll = value;
                    }
                }
                OnPropertyChanged("IsCheckAllToggle");
            }
        }

        public int IsNavigated { get => _isNavigated; set { _isNavigated=value;OnPropertyChanged("IsNavigated"); } }

        public TblUserAccount CurrentSelectedData { get => _currentSelectedData; set { _currentSelectedData = value;OnPropertyChanged("CurrentSelectedData"); } }
        public List<int> SelectedUsers { get => _selectedUsers; set { _selectedUsers = value;OnPropertyChanged("SelectedUsers"); } }
        public string  SearchStr { get => _searchstr; set { _searchstr = value;OnPropertyChanged("SearchStr"); } }
        public int TotalUsersCount { get => _totalUsersCount; set { _totalUsersCount = value;OnPropertyChanged("TotalUsersCount"); } }

        public ObservableCollection<int> TotalPages { get => _totalPages; set { _totalPages = value; OnPropertyChanged("TotalPages"); } }

        public int PageSize { get => _pageSize; set { _pageSize=value;OnPropertyChanged("PageSize"); } }
        public int Offset { get => _offset; set { _offset=value;OnPropertyChanged("Offset"); } }
        public int TotalOffsets { get => _totalOffset; set { _totalOffset=value;OnPropertyChanged("TotalOffsets"); } }
        public int CurrentPage { get => _currentPage; set { _currentPage=value; OnPropertyChanged("CurrentPage"); } }



        /// <summary>
        /// Each read of these command properties builds a new Command. Search and pull-to-refresh
        /// share OnPullLoadRecords, where the parameter becomes the search text and null clears it.
        /// </summary>
        public ICommand SearchCommand => new Command(OnPullLoadRecords);

        public ICommand OnPullRefreshCommand => new Command(OnPullLoadRecords);

        public ICommand RegisterOrEditCommand => new Command(RegisterOrEdit);

        /// <summary>
        /// Deletion works on SelectedUsers, which is also the list passed in here.
        /// </summary>
        public ICommand DeleteCommand => new Command(async () => await DeleteMultiRecord(SelectedUsers));

        public ICommand PageNavigatorCommand => new Command(PageNavigator);

        public ICommand TappedListViewItemCommand => new Command(OnTappedListItem);

        public ICommand CheckBoxCheckedCommand => new Command(OnCheckBoxChecked);

        /// <summary>
        /// Pairs with MsgCenter; while subscribed, a "ReInitData" message from RegisterVM reloads
        /// from page one with no search.
        /// </summary>
        public void UnSubMsgCenter()
        {
            MessagingCenter.Unsubscribe<RegisterVM>(this, "ReInitData");
        }
        public void MsgCenter()
        {
            MessagingCenter.Subscribe<RegisterVM>(this, "ReInitData", (sender) =>
            {
                OnPullLoadRecords(null);
            });
        }

        /// <summary>
        /// Parameter "0" steps back a page, any other string steps forward, and null does nothing.
        /// Example: 25 users at PageSize 10 give TotalOffsets 20, so Offset goes 0, 10, 20 and a
        /// further forward step only shows a toast.
        /// </summary>
        private async void PageNavigator(object obj)
        {
            if (obj != null)
            {
                IsNavigated = 1;
                if ((string)obj == "0")
                {
                    if(Offset != 0)
                    {
                        Offset -= PageSize;
                        CurrentPage -= 1;

                        await LoadRecords();
                    }
                    else
                    {
                        Toaster.ShowToast("First page reached!");
                        IsNavigated=0;
                    }
                }
                else
                {
                    // An equality test, so it relies on Offset moving only in PageSize steps from
                    // 0.
                    if (Offset != TotalOffsets)
                    {
                        Offset += PageSize;
                        CurrentPage += 1;
                        await LoadRecords(null);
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
        /// Expects the tapped ViewCell and flips its checkbox named "CheckerBx"; a failed cast
        /// lands in the catch and is shown as a toast.
        /// </summary>
        private void OnTappedListItem(object sender)
        {
            try
            {
                ViewCell viewCell = (ViewCell)sender;

                if (viewCell.View != null)
                {
                    var _checkBx = viewCell.FindByName<CheckBox>("CheckerBx");
                    if (_checkBx != null)
                    {
                        if (_checkBx.IsChecked)
                        {
                            _checkBx.IsChecked = false;
                            // Only the uncheck path resets the row background to the default
                            // color.
                            viewCell.View.BackgroundColor = Color.Default;
                        }
                        else
                        {
                            _checkBx.IsChecked = true;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
        }

        /// <summary>
        /// Expects a Tuple of the CheckBox and its new state; anything else fails the as-cast and
        /// is ignored.
        /// </summary>
        private void OnCheckBoxChecked(object sender)
        {
            try
            {
                var _senderInfo = (sender as Tuple<CheckBox, bool>);
                if (_senderInfo != null)
                {
                    var _check = _senderInfo.Item1;
                    var _isCheck = _senderInfo.Item2;

                    // Both branches call the same toggle, so whether an ID is added or removed
                    // depends on whether it is already in SelectedUsers, not on the reported
                    // state.
                    if (_isCheck)
                    {
                        if (_check.BindingContext is TblUserAccount _data)
                        {
                            InvokeSelectedLocalID(_data.UserAccID);
                        }
                    }
                    else
                    {
                        if (_check.BindingContext is TblUserAccount _data)
                        {
                            InvokeSelectedLocalID(_data.UserAccID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(this.GetType().Name + " VM Ex:" + ex.Message);
            }
        }

        



        /// <summary>
        /// Recounts users matching the current search and derives the pages. Example: 25 users at
        /// PageSize 10 give Ceiling(2.5) = 3 pages [1, 2, 3] and TotalOffsets (3 - 1) * 10 = 20.
        /// Zero users give an empty page list and TotalOffsets 0. It also resets Offset to 0.
        /// </summary>
        public async Task LoadPaginationComponents()
        {
            TotalUsersCount = await _userAccDA.GetTotalUsersCount(SearchStr);
            Offset = 0;

            var _totalPage = (int)Math.Ceiling((double)TotalUsersCount / PageSize);

            TotalPages = new ObservableCollection<int>(Enumerable.Range(1, _totalPage));
            TotalOffsets = (TotalPages.Count > 0) ? (TotalPages.Count - 1) * PageSize : 0;
        }

        /// <summary>
        /// Works as a toggle: adds the ID when absent and removes it when present, so a repeated
        /// call undoes the first.
        /// </summary>
        public void InvokeSelectedLocalID(int LocalID)
        {
            try
            {
                var ifExist = SelectedUsers.Contains(LocalID);

                if (!ifExist)
                {
                    SelectedUsers.Add(LocalID);
                }
                else
                {
                    SelectedUsers.Remove(LocalID);
                }


                Console.WriteLine("SelectedID's: " + SelectedUsers.Count.ToString());

            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
        }

        /// <summary>
        /// Clears the single selection and starts a fresh SelectedUsers list, since both refer to
        /// rows about to be replaced. It then fetches PageSize rows starting at Offset, filtered by
        /// SearchStr.
        /// </summary>
        public override async Task LoadRecords(object obj = null)
        {
            try
            {
                Console.WriteLine("EXECUTED------------------------");
                CurrentSelectedData = null; //reset the selected data
                SelectedUsers = new List<int>();

                
                var _list = await _userAccDA.GetData(PageSize, Offset, SearchStr);
                

                Users = new ObservableCollection<TblUserAccount>(_list);

                // Set after Users is replaced, so the unchecking loop runs over the new rows.
                IsCheckAllToggle = false;

            }
            catch (Exception ex)
            {
                this.FailedMsg("Failed to load data: " + ex.Message);
            }
        }

        

        /// <summary>
        /// Declared async void, so callers cannot await it; errors are reported through FailedMsg
        /// instead.
        /// </summary>
        public async void OnPullLoadRecords(object obj= null)
        {
            try
            {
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

                // Any reload returns to the first page.
                CurrentPage = 1;
                Offset = 0;

                await LoadRecords();

                // Runs after the page fetch; it counts with the same SearchStr and sets Offset to
                // 0 again.
                await LoadPaginationComponents();



            }
            catch (Exception ex)
            {
                this.FailedMsg(GetType().Name + " : " + ex.Message);
            }
            // Placed outside the try, so the loading flag also clears after a failure.
            IslistLoading = false;
        }

        public override void ImportModal()
        {
                       


        }

        /// <summary>
        /// Opens only when Toaster.ModalLimiter(0) returns true. Parameter "0" opens an empty
        /// registration form, any other string edits CurrentSelectedData, and null does nothing.
        /// Failures are written only to the console.
        /// </summary>
        public override async void RegisterOrEdit(object obj)
        {
            try
            {
                if (await Toaster.ModalLimiter(0) == true)
                {
                    if (obj != null)
                    {
                        string _selected = (string)obj;
                        if (_selected == "0")
                        {
                            await Application.Current.MainPage.Navigation.PushModalAsync(new RegisterOrEdit(null));
                        }
                        else
                        {
                            if (CurrentSelectedData != null)
                            {
                                await Application.Current.MainPage.Navigation.PushModalAsync(new RegisterOrEdit(CurrentSelectedData));
                            }
                            else
                            {
                                Toaster.ShowToast("No item selected");
                            }
                        }
                    }
                }


            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Returns true when nothing was selected or the user declined, as well as after deleting;
        /// it returns false only when an exception was caught.
        /// </summary>
        public override async Task<bool> DeleteMultiRecord(List<int> local_id)
        {
            try
            {

                if (SelectedUsers.Count > 0)
                {
                    int _success = 0;
                    int _failed = 0;

                    var _action = await Application.Current.MainPage.DisplayAlert("Confirm Delete", $"Are you sure you want to delete selected {SelectedUsers.Count} users?", "Yes", "No");
                    if (_action)
                    {

                        foreach (int _id in SelectedUsers)
                        {
                            //validate if the logged in user id is in the current selected local_ID

                            if (_id != CurrentUser._CurrentUser.LoggedUserID)
                            {
                                var _result = await _userAccDA.DeleteData(_id);

                                if (_result)
                                {
                                    _success += 1;
                                }
                                else
                                {
                                    _failed += 1;
                                }
                            }
                            else
                            {
                                // The logged-in account is never deleted and counts as a failure.
                                // For example, 3 selected IDs that include the current user give
                                // "Success: 2, failed: 1" when the other two deletes succeed.
                                _failed += 1;
                            }
                            
                        }

                        Toaster.ShowToast(string.Format("Finished! Success: {0}, failed: {1}",_success,_failed));//display message

                        // The reload also clears the search text and the selection.
                        OnPullLoadRecords();// reload


                    }

                }
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                FailedMsg("Failed to launch remove page: " + ex.Message);
            }
            return await Task.FromResult(false);
        }

        /// <summary>
        /// Clears the shared static lists in place, so every IndexVM instance sees them empty.
        /// </summary>
        public override Task<bool> ResetStatics()
        {
            try
            {
                SelectedUsers.Clear();
                Users.Clear();

                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                this.FailedMsg("Reset Failed: " + ex.Message);
            }
            return Task.FromResult(false);


            
        }
    }
}
