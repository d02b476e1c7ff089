/*
 * Loads and saves the logged-in user's account, looked up by CurrentUser._CurrentUser.LoggedUserID
 * through the ITblUserAccountDA service from DependencyService. LoadUserData must run first to
 * fill GetLoggedData, which the view edits. UpdateAccount then writes it back with CreateOrUpdate,
 * hashing the password with BCrypt only when the command parameter is non-null.
 */
using MelvaRix.Interface.DA;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using BCrypt.Net;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.UserControl
{
    public class LoggedUserProfileVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        TblUserAccount _loggedData = new TblUserAccount();

        public TblUserAccount GetLoggedData { get => _loggedData; set { _loggedData = value;OnPropertyChanged("GetLoggedData"); } }

        public ICommand UpdateCommand => new Command(UpdateAccount);

        /// <summary>
        /// Returns true once the record is loaded and false after a toasted error; on failure
        /// GetLoggedData keeps its previous value.
        /// </summary>
        public async Task<bool> LoadUserData()
        {
            try
            {
                var _userAccountDA = DependencyService.Get<ITblUserAccountDA>();

                GetLoggedData = await _userAccountDA.GetSingleData(CurrentUser._CurrentUser.LoggedUserID);


                return true;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast($"Error: {ex.Message}");
            }
            return false;
        }

        private async void UpdateAccount(object obj)
        {
            try
            {
                var _userAccountDA = DependencyService.Get<ITblUserAccountDA>();

                // The loader opened here is closed by Toaster.PopModal on both the success and the
                // exception path.
                Toaster.LoaderPop();

                //This condition is when they sent password value
                if (obj != null)
                {
                    //Hash password
                    await Task.Run(()
                        =>
                    {
                        // Replaces the plain password on the model with its BCrypt hash, off the
                        // UI thread; a null parameter saves Password as it already is.
                        GetLoggedData.Password = BCrypt.Net.BCrypt.HashPassword(GetLoggedData.Password);
                    });


                }
                
               

                //save record
                if (await _userAccountDA.CreateOrUpdate(GetLoggedData))
                {
                    Toaster.ShowToast("Success!");


                }
                else
                {
                    Toaster.ShowToast("Failed!");
                }

                Toaster.PopModal();
            }
            catch (Exception ex)
            {
                Toaster.ShowToast($"Error: {ex.Message}");
                Toaster.PopModal();
            }
        }
    }
}
