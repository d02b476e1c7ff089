/*
 * Backs the modal for creating or editing one branch area. The record being edited is held in a
 * static field, so it carries over between instances until ResetStatic clears it after a
 * successful save. While MsgCenter's subscription is active, a branch chosen in BranchSelectVM is
 * copied into that record. SaveRecord checks the record, enforces the record limit for new
 * entries, saves it and then tells listeners to reload.
 */
using MelvaRix.Abstract;
using MelvaRix.Interface.DA;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.Branch.Modal;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.BranchArea.Modal
{
    public class RegisterVM : Ab_Toaster
    {
        ITblBranchAreaDA _branchAreaDA = DependencyService.Get<ITblBranchAreaDA>();

        public RegisterVM()
        {
            // Creates an empty record only when none is held, so a record assigned earlier is
            // kept.
            if (_currentSelectedData == null) { _currentSelectedData = new Models.Tables.TblBranchArea(); }
        }
        static TblBranchArea _currentSelectedData;
        public TblBranchArea CurrentSelectedData
        {
            get { return _currentSelectedData; }
            set
            {
                _currentSelectedData = value;
                OnPropertyChanged("CurrentSelectedData");
            }
        }
        public ICommand SaveCommand => new Command(SaveRecord);
        public void UnSubMsgCenter()
        {
            MessagingCenter.Unsubscribe<BranchSelectVM, TblBranch>(this, "ReInitCurrentData");
        }
        public void MsgCenter()
        {
            MessagingCenter.Subscribe<BranchSelectVM, TblBranch>(this, "ReInitCurrentData", (sender, arg) =>
            {
                CurrentSelectedData.BranchID = arg.BranchID;
                CurrentSelectedData.BranchName = arg.BranchName;
                // Reassigning the same object raises the property change, because the setter
                // notifies without comparing, so bindings pick up the new branch fields.
                CurrentSelectedData = CurrentSelectedData;
            });

        }
        public async void SaveRecord()
        {
            try
            {
                var isFull = await _branchAreaDA.IsLimitReached();
                if (isFull)
                {
                    // The limit blocks only new records (ID 0); an existing record can still be
                    // updated when the limit is reached.
                    if (CurrentSelectedData?.BranchAreaID == 0 )
                    {
                        Toaster.LimitReached("");
                        return;
                    }
                }
                // A record needs a non-empty area name and a nonzero branch ID.
                if (!string.IsNullOrEmpty(CurrentSelectedData.BranchAreaName) && CurrentSelectedData.BranchID != 0)
                {
                    var result = await _branchAreaDA.CreateOrUpdate(CurrentSelectedData);
                    // Item1 is the success flag and Item2 the message shown in either case.
                    if (result.Item1)
                    {
                        Toaster.ShowToast(result.Item2);
                        // Cleared before ReInitData is sent, so the next modal instance starts
                        // with a fresh record.
                        ResetStatic();
                        MessagingCenter.Send(this, "ReInitData");// to refresh BranchArea page
                        Toaster.PopModal();
                    }
                    else
                    {
                        Toaster.ShowToast(result.Item2 ?? "");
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
            // Also drops the branch-selection subscription, so MsgCenter has to be called again
            // for a later edit.
            UnSubMsgCenter();
            CurrentSelectedData = null;
        }
    }
}
