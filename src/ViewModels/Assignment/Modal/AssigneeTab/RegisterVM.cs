/*
 * Edits one assignee record for the register/edit modal and saves it through ITblAssetAssignDA.
 * The record is static, so it is shared by instances; the constructor fills it only when it is
 * null. After MsgCenter is called, a person picked in PersonnelSelectVM arrives through
 * "ReInitCurrentPersonnelAssign" and is copied into the record. A successful save clears the
 * record, unsubscribes, sends "ReInitData" so the list reloads, and closes the modal.
 */
using MelvaRix.Abstract;
using MelvaRix.Interface.DA;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.Assignment.Modal.AssigneeTab
{
    public class RegisterVM : Ab_Toaster
    {
        ITblAssetAssignDA _tblassigneeDA = DependencyService.Get<ITblAssetAssignDA>();
        static TblAssetAssign _currentSelectedData;
        bool _isPersonnelSelectEnable = true;

        public RegisterVM()
        {
            // A record left over from an earlier instance is kept; only after a successful save,
            // which sets it to null, does a new instance start blank.
            if(_currentSelectedData == null)
                _currentSelectedData = new TblAssetAssign();
        }

        public TblAssetAssign CurrentSelectedData
        {
            get { return _currentSelectedData; }
            set
            {
                _currentSelectedData = value;
                OnPropertyChanged("CurrentSelectedData");
            }
        }

        public bool IsPersonnelSelectEnable
        {
            get { return _isPersonnelSelectEnable; }
            set 
            {
                _isPersonnelSelectEnable = value;
                OnPropertyChanged("IsPersonnelSelectEnable");
            }
        }

        public ICommand SaveDataCommand
        {
            get { return new Command(SaveRecord); }
        }

        public ICommand CloseDataCommand
        {
            get { return new Command(CloseRecord); }
        }

        public void UnSubMsgCenter()
        {
            MessagingCenter.Unsubscribe<Personnel.Modal.PersonnelSelectVM, TblPersonnel>(this, "ReInitCurrentPersonnelAssign");
        }

        public void MsgCenter()
        {
            MessagingCenter.Subscribe<Personnel.Modal.PersonnelSelectVM, TblPersonnel>(this, "ReInitCurrentPersonnelAssign", (sender, arg) =>
            {
                CurrentSelectedData.PersonnelID = arg.PersonnelID;
                CurrentSelectedData.LocationID = arg.LocationID;
                CurrentSelectedData.EmployeeNo = arg.EmployeeNo;
                // Example: LastName "Last", FirstName "First" and LocationName "Site" give "Last,
                // First -- Location: Site".
                CurrentSelectedData.PersonnelDetails = (arg.LastName + ", " + arg.FirstName + " -- Location: " + arg.LocationName);
                // The fields above were changed on the same object, so assigning it to itself
                // raises PropertyChanged and bindings re-read them.
                CurrentSelectedData = CurrentSelectedData;
            });
        }

        public async void SaveRecord() 
        {
            // The limit blocks only new records, whose AssetAssignID is 0; edits of existing
            // records still save.
            if (await _tblassigneeDA.IsLimitReached())
                if (CurrentSelectedData?.AssetAssignID == 0)
                {
                    Toaster.LimitReached();
                    return;
                }

            // A PersonnelID of 0 means no person has been picked, so nothing is saved.
            if (CurrentSelectedData.PersonnelID == 0)
                Toaster.ShowToast("Invalid Personnel!");
            else
            {
                CurrentSelectedData.IsCheckAll = false;
                bool isSuccess = await _tblassigneeDA.CreateOrUpdate(CurrentSelectedData);
                if (isSuccess)
                {
                    Toaster.ShowToast("Success!");
                    // The record is cleared and the subscription removed before notifying and
                    // closing, so the next RegisterVM starts with a fresh record.
                    CurrentSelectedData = null;
                    UnSubMsgCenter();
                    MessagingCenter.Send(this, "ReInitData");
                    Toaster.PopModal();
                }
                else
                {
                    Toaster.ShowToast("Failed! Please try again.");
                }
            }
        }

        async void CloseRecord()
        {
            bool confirm = await App.Current.MainPage.DisplayAlert("Finish Transaction", $"Are you sure you want to finish this transaction?", "Yes", "No");
            if (confirm) 
            {
                // Finishing marks the record closed and saves it through the same checks as a
                // normal save; SaveRecord is not awaited.
                CurrentSelectedData.IsOpen = false;
                SaveRecord();
            }
        }
    }
}
