/*
 * Backs the modal form that creates or edits one user account. MsgCenter listens for a personnel
 * pick from PersonnelSelectVM and copies it onto CurrentSelectedData. SaveRecord validates the
 * form, hashes the password, maps the account type and saves through ITblUserAccountDA. A
 * successful save unsubscribes, clears the current data and sends "ReInitData", which IndexVM uses
 * to reload its list.
 */
using MelvaRix.Abstract;
using MelvaRix.Interface.DA;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.Personnel.Modal;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.UserControl.Modal
{
    public class RegisterVM : Ab_Toaster
    {
        private TblUserAccount _currentSelectedData;
        private string _selectedType;
        private ITblUserAccountDA _userAccDA = DependencyService.Get<ITblUserAccountDA>();

        /// <summary>
        /// At construction the field is always null, so the form always starts with an empty
        /// account for its bindings to write into.
        /// </summary>
        public RegisterVM()
        {
            if (_currentSelectedData == null)
            {
                _currentSelectedData = new TblUserAccount();
            }
        }

        public TblUserAccount CurrentSelectedData { get => _currentSelectedData; set { _currentSelectedData = value; OnPropertyChanged("CurrentSelectedData"); } }

        /// <summary>
        /// Only the text "Admin" maps to user type 1; any other value, including null, maps to 2.
        /// </summary>
        public string SelectedAccountType { get => _selectedType; set { _selectedType = value; OnPropertyChanged("SelectedAccountType"); } }

        public ICommand SaveCommand => new Command(SaveRecord);

        public void UnSubMsgCenter()
        {
            MessagingCenter.Unsubscribe<PersonnelSelectVM, TblPersonnel>(this, "ReInitCurrentDataUserControl");
        }
        public void MsgCenter()
        {

            MessagingCenter.Subscribe<PersonnelSelectVM, TblPersonnel>(this, "ReInitCurrentDataUserControl", (sender, arg) =>
            {
                //Assign the selected personnel
                CurrentSelectedData.PersonnelID = arg.PersonnelID;
                // The display text is the last name, a space, then the first name.
                CurrentSelectedData.PersonnelDetails = arg.LastName + " " + arg.FirstName;
                //Reassign so the bound view is notified
                CurrentSelectedData = CurrentSelectedData;
            });
        }



        /// <summary>
        /// Checks run in order: personnel, username and password are required; the confirmation
        /// must match; then the username must be unique, which is enforced only for new accounts
        /// where UserAccID is 0. A failed check returns before the loader opens and before
        /// ModalPopper runs.
        /// </summary>
        public async void SaveRecord()
        {
            // Passed to Toaster.ModalPopper: 2 once the save path reaches its end, whatever the
            // save result, and 1 if an exception was thrown.
            int _popmodal = 1;
            try
            {

                if (CurrentSelectedData.PersonnelID <= 0 || string.IsNullOrEmpty(CurrentSelectedData.Username) || string.IsNullOrEmpty(CurrentSelectedData.Password))
                {
                    FailedMsg("Please fill required fields!");
                    return;
                }

                if (CurrentSelectedData.Password != CurrentSelectedData.Confirm_Password)
                {
                    Toaster.ShowToast("The Passwords don't match!");
                    return;
                }

                // Validate if username was existing
                if (await _userAccDA.IsUserNameExist(CurrentSelectedData.Username) && CurrentSelectedData.UserAccID == 0)
                {
                    Toaster.ShowToast("Username already exist!");
                    return;
                }

                Toaster.LoaderPop();


                //Hash password
                await Task.Run(()
                    =>
                {
                    // The stored password becomes its BCrypt hash, computed off the UI thread;
                    // Confirm_Password is left as typed.
                    CurrentSelectedData.Password = BCrypt.Net.BCrypt.HashPassword(CurrentSelectedData.Password);
                });

                //Select account type
                if(SelectedAccountType == "Admin")
                    CurrentSelectedData.UserTypeID = 1;
                else 
                    CurrentSelectedData.UserTypeID = 2;

                //save record
                if (await _userAccDA.CreateOrUpdate(CurrentSelectedData))
                {
                    Toaster.ShowToast("Success");
                    // Unsubscribes from personnel picks and drops the saved account before IndexVM
                    // is told to reload.
                    ResetStatic();
                    MessagingCenter.Send(this, "ReInitData"); //Reload data
                }
                else
                {
                    Toaster.ShowToast("Failed! Please check logs");
                }



                _popmodal += 1;
            }
            catch (Exception ex)
            {
                FailedMsg("Failed to save: " + ex.Message);
            }

            Toaster.ModalPopper(_popmodal);



        }



        public void ResetStatic()
        {
            UnSubMsgCenter();
            CurrentSelectedData = null;
        }
    }
}
