/*
 * Saves one location record from a modal form: SaveRecord blocks new records (ID 0) once the limit
 * is reached, requires a name, calls CreateOrUpdate, and on success shows the returned message,
 * clears the form, broadcasts "ReInitData" and closes the modal.
 */
using MelvaRix.Abstract;
using MelvaRix.Interface.DA;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.Location.Modal
{
    public class RegisterVM : Ab_Toaster
    {
        private TblLocation _currentSelectedData;
        ITblLocationDA _locationDA = DependencyService.Get<ITblLocationDA>();
        public RegisterVM()
        {
            // The field has no initializer, so this check is always true and the form starts bound
            // to an empty TblLocation.
            if (_currentSelectedData == null)
            {
                _currentSelectedData = new TblLocation();
            }
        }
        public TblLocation CurrentSelectedData
        {
            get { return _currentSelectedData; }
            set
            {
                _currentSelectedData = value;
                OnPropertyChanged("CurrentSelectedData");
            }
        }
        #region Command
        public ICommand SaveCommand => new Command(SaveRecord);
        #endregion
        public async void SaveRecord()
        {
            try
            {
                if (await _locationDA.IsLimitReached())
                {
                    // The limit only blocks records with ID 0, so existing records can still be
                    // edited once it is reached.
                    if (CurrentSelectedData?.LocationID == 0)
                    {
                        Toaster.LimitReached();
                        return;
                    }
                }

                // LocationName is the only required field; if CurrentSelectedData is null here,
                // the resulting exception goes to the catch block.
                if (!String.IsNullOrEmpty(CurrentSelectedData.LocationName))
                {
                    var (success, msg) = await _locationDA.CreateOrUpdate(CurrentSelectedData);
                    if (success)
                    {
                        Toaster.ShowToast(msg);
                        ResetStatic();
                        MessagingCenter.Send(this, "ReInitData");
                        Toaster.PopModal();
                    }
                    else
                    {
                        // A null message from the data layer is shown as an empty toast.
                        Toaster.ShowToast(msg ?? "");
                    }
                }
                else
                {
                    FailedMsg("Please fill required fields!");
                }
            }
            catch (Exception ex)
            {
                FailedMsg($"Failed to save: {ex.Message}");
            }
        }
        public void ResetStatic()
        {
            // The record is set to null, not to a new empty object.
            CurrentSelectedData = default;
        }
    }
}
