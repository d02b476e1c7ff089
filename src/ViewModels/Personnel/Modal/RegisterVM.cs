/*
 * Edits or creates one personnel record in a modal. MsgCenter subscribes to a location choice from
 * LocationSelectVM and copies that location onto the record. SaveRecord checks the personnel limit
 * and the required fields, then saves through the personnel data access service. On success it
 * unsubscribes, clears the record, sends "ReInitData" and closes the modal. Callers pair MsgCenter
 * with UnSubMsgCenter or ResetStatic, so that no stale handler keeps changing the record.
 */
using System;
using MelvaRix.Abstract;
using MelvaRix.Models.Tables;
using MelvaRix.Interface.DA;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.Location.Modal;

using Xamarin.Forms;
using System.Windows.Input;

namespace MelvaRix.ViewModels.Personnel.Modal
{
    public class RegisterVM : Ab_Toaster
    {
        #region Local Variable
        private TblPersonnel _currentSelectedData;
        private ITblPersonnelDA _personnelDA = DependencyService.Get<ITblPersonnelDA>();
        #endregion

        public RegisterVM()
        {
            if (_currentSelectedData == null)
            {
                _currentSelectedData = new TblPersonnel();
            }
        }

        #region Page Variable
        public TblPersonnel CurrentSelectedData
        {
            get
            {
                return _currentSelectedData;
            }
            set
            {
                _currentSelectedData = value;
                OnPropertyChanged(nameof(CurrentSelectedData));
            }
        }
        #endregion

        #region Buttons
        public ICommand SaveCommand => new Command(SaveRecord);
        #endregion

        #region Default Methods
        public void UnSubMsgCenter()
        {
            MessagingCenter.Unsubscribe<LocationSelectVM, TblLocation>(this, "ReInitCurrentDataPersonnel");
        }

        public void MsgCenter()
        {
            MessagingCenter.Subscribe<LocationSelectVM, TblLocation>(this, "ReInitCurrentDataPersonnel", (sender, arg) =>
            {
                CurrentSelectedData.LocationID = arg.LocationID;
                CurrentSelectedData.LocationName = arg.LocationName;
                // Assigning the same object back raises PropertyChanged, so bindings on the nested
                // LocationID and LocationName refresh.
                CurrentSelectedData = CurrentSelectedData;
            });
        }

        public async void SaveRecord()
        {
            try
            {
                bool limitReached = await _personnelDA.IsLimitReached();
                if (limitReached)
                {
                    // The limit blocks only new records (PersonnelID 0). Existing records can
                    // still be edited once the limit is reached.
                    if (CurrentSelectedData?.PersonnelID == 0)
                    {
                        Toaster.LimitReached();
                        return;
                    }
                }

                // EmployeeNo and LastName are the only required fields; an empty or null value
                // stops the save before any database call.
                if (string.IsNullOrEmpty(CurrentSelectedData.EmployeeNo) ||
                    string.IsNullOrEmpty(CurrentSelectedData.LastName))
                {
                    FailedMsg("Please fill required fields!");
                    return;
                }

                (bool result, string msg) = await _personnelDA.CreateOrUpdate(CurrentSelectedData);
                if (result)
                {
                    Toaster.ShowToast(msg);
                    // This runs before "ReInitData" is sent, so the subscription is gone and the
                    // record is null when listeners react.
                    ResetStatic();
                    MessagingCenter.Send(this, "ReInitData");
                    Toaster.PopModal();
                }
                else
                {
                    // A failed save keeps the modal open with the current input, so the user can
                    // correct it and try again.
                    Toaster.ShowToast(msg ?? "");
                }
            }
            catch (Exception ex)
            {
                FailedMsg("Failed to save: " + ex.Message);
            }
        }

        public void ResetStatic()
        {
            UnSubMsgCenter();
            CurrentSelectedData = null;
        }
        #endregion
    }
}
