/*
 * Edits or creates one branch record held in a static field, so the record being edited survives
 * when this view model is recreated. MsgCenter lets the location picker fill in the location.
 * SaveRecord validates the record and saves it through ITblBranchDA. On success, ResetStatic
 * unsubscribes and clears the shared record before the modal closes.
 */
using MelvaRix.Abstract;
using MelvaRix.Interface.DA;
using MelvaRix.Utilities;
using MelvaRix.Models.Tables;
using MelvaRix.ViewModels.Location.Modal;
using MelvaRix.Views.Location.Modal;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Windows.Input;

namespace MelvaRix.ViewModels.Branch.Modal
{
    public class RegisterVM : Ab_Toaster
    {
        ITblBranchDA _branchDA = DependencyService.Get<ITblBranchDA>();

        /// <summary>
        /// Shared by all instances. The constructor creates a blank record only when this is null,
        /// so a new instance keeps whatever record was already set or partly edited.
        /// </summary>
        static TblBranch _currentSelectedData;

        public RegisterVM()
        {
            if (_currentSelectedData == null)
            {
                _currentSelectedData = new();
            }
        }

        public TblBranch CurrentSelectedData
        {
            get => _currentSelectedData;
            set
            {
                _currentSelectedData = value;
                OnPropertyChanged(nameof(CurrentSelectedData));
            }
        }
        public ICommand SaveCommand => new Command(SaveRecord);
        public void UnSubMsgCenter()
        {
            MessagingCenter.Unsubscribe<LocationSelectVM, TblLocation>(this, "ReInitCurrentData");
        }
        public void MsgCenter()
        {
            // Copies the picked location's ID and name into the current record in place.
            MessagingCenter.Subscribe<LocationSelectVM, TblLocation>(this, "ReInitCurrentData", (sender, arg) =>
            {
                CurrentSelectedData.LocationID = arg.LocationID;
                CurrentSelectedData.LocationName = arg.LocationName;

                // Self-assignment raises PropertyChanged, so bindings refresh after the in-place
                // changes.
                CurrentSelectedData = CurrentSelectedData;
            });
        }
        public async void SaveRecord()
        {
            try
            {
                var limitReached = await _branchDA.IsLimitReached();

                // When the limit is reached, only new records (BranchID 0) are blocked; edits of
                // existing records still save.
                if (limitReached)
                {
                    if (CurrentSelectedData?.BranchID == 0)
                    {
                        // show limit reached but will only allow save for editing records.
                        Toaster.LimitReached();
                        return;
                    }
                }

                // The required fields are a non-empty BranchName and a non-zero LocationID.
                if (!string.IsNullOrEmpty(CurrentSelectedData.BranchName) && CurrentSelectedData.LocationID != 0)
                {
                    var (success, message) = await _branchDA.CreateOrUpdate(CurrentSelectedData);

                    if (success)
                    {
                        Toaster.ShowToast(message);
                        // Clearing the static record before sending "ReInitData" and closing means
                        // the next constructor starts from a new blank record.
                        ResetStatic();

                        MessagingCenter.Send(this, "ReInitData");
                        Toaster.PopModal();
                    }
                    else
                    {
                        Toaster.ShowToast(message ?? "");
                    }
                }
                else
                {
                    FailedMsg("Please fill required fields!");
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
    }
}
