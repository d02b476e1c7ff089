/*
 * Backs a login form with two bound text properties and a command that checks them through the
 * user-account data-access service, which is resolved from Xamarin.Forms DependencyService. When
 * both fields are non-blank, the command shows a loader and verifies the credentials. It then
 * loads the matched account by the returned ID and copies its user and location fields into the
 * CurrentUser held in _currentUser. Every outcome is reported with a toast, and the loader is
 * closed on failure or on an exception.
 */
using MelvaRix.Interface.DA;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.Login
{
    public class GeneralVM : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Filled only after a successful login whose account row could be loaded; each view model
        /// gets its own instance.
        /// </summary>
        public CurrentUser _currentUser = new CurrentUser();
        readonly ITblUserAccountDA _userAccountDA = DependencyService.Get<ITblUserAccountDA>();
        private string _username = string.Empty;
        private string _password = string.Empty;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the caller's name when no argument is given, though both
        /// setters here pass their names explicitly.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public string Username
        {
            get { return _username; }
            set { _username = value; OnPropertyChanged("Username"); }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; OnPropertyChanged("Password"); }
        }

        /// <summary>
        /// The getter builds a new Command on every access, each bound to LoginUser.
        /// </summary>
        public ICommand LoginCommand => new Command(LoginUser);



        private async void LoginUser(object obj)
        {
            // Records whether the loader was opened, so the catch block closes it only in that
            // case.
            bool loaderShown = false;
            try
            {
                // Only spaces are stripped before the length test, so "   " counts as empty but a
                // tab-only entry does not.
                if (Username.Replace(" ", "").Length > 0 && Password.Replace(" ", "").Length > 0)
                {
                    Toaster.LoaderPop();
                    loaderShown = true;

                    // Returns a success flag plus the matched account's ID, which is then used to
                    // load the full account row.
                    var (isSuccess, primaryID) = await _userAccountDA.CheckCredentials(Username, Password);

                    if (isSuccess)
                    {
                        var data = await _userAccountDA.GetSingleData(primaryID);
                        // If no row comes back, _currentUser keeps its previous values while the
                        // success toast is still shown.
                        if (data != null)
                        {
                            _currentUser.LoggedUserID = data.UserAccID;
                            _currentUser.LoggedLocationID = data.LocationID;
                            _currentUser.LoggedUserName = data.Username;
                            _currentUser.LoggedLocationName = data.LocationName;
                            _currentUser.LoggedUserTypeID = data.UserTypeID;
                        }
                        Toaster.ShowToast("Login success!");
                        Toaster.ModalPopper(2);
                    }
                    else
                    {
                        // The failure path closes the loader with PopModal, whereas the success
                        // path closes it through ModalPopper(2).
                        Toaster.ShowToast("Invalid credentials!");
                        Toaster.PopModal();
                    }
                }
                else
                {
                    Toaster.ShowToast("Please fill required fields!");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Toaster.ShowToast($"Error: {ex.Message}");
                if (loaderShown)
                {
                    Toaster.PopModal();
                }
            }
        }



        private void SyncData()
        {


        }
    }
}
