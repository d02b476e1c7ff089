/*
 * Acts on a batch of audit takers listed together. It can close the open ones with a chosen match
 * mode, or delete them by local ID. Both paths toast success and failure counts, send "ReInitData"
 * so that subscribers reload, and close the modal. Closing walks AuditTakers, while deleting walks
 * the separate AuditTakersID list that callers fill.
 */
using MelvaRix.Abstract;
using MelvaRix.Interface.DA;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.AssetAudit.Modal.AuditTakerTab
{
    public class ViewMultipleVM : Ab_Toaster
    {
        #region

        private ObservableCollection<TblAssetAudit> _auditTakers;
        public ObservableCollection<TblAssetAudit> AuditTakers
        {
            get => _auditTakers;
            set
            {
                _auditTakers = value;
                OnPropertyChanged("AuditTakers");
            }
        }

        private List<int> _auditTakersID;
        public List<int> AuditTakersID
        {
            get => _auditTakersID;
            set
            {
                _auditTakersID = value;
                OnPropertyChanged("AuditTakersID");
            }
        }

        #endregion DECLARATIONS

        #region

        private readonly ITblAssetAuditDA _tblauditDA = DependencyService.Get<ITblAssetAuditDA>();
        #endregion

        #region

        /// <summary>
        /// Managed list of records, added as collection
        /// </summary>
        public ViewMultipleVM()
        {
            // The field is always null here, so the list starts empty instead of null.
            if (_auditTakers == null)
            {
                _auditTakers = new ObservableCollection<TblAssetAudit>();

            }
        }

        public ICommand DeleteCommand => new Command(DeleteRecordWithLocalID);
        public ICommand CloseCommand => new Command(CloseRecords);

        #endregion CONSTRUCTOR

        #region

        //============COMMAND EXECUTION======
        /// <summary>
        /// Close selected audit taker
        /// </summary>
        public async void CloseRecords()
        {
            int act_no = 0;
            // Cancel, or any answer not listed, leaves act_no at 0 and nothing happens. The
            // choices map to 2 for location, 3 for branch, 4 for branch area and 1 for all, and
            // that number is passed to CreateOrUpdate.
            string action = await Application.Current.MainPage.DisplayActionSheet("Please select action", "Cancel", null, "Match Location", "Match Branch", "Match Branch Area", "Match All");
            switch (action)
            {
                case "Match Location":
                    act_no = 2;
                    break;

                case "Match Branch":
                    act_no = 3;
                    break;

                case "Match Branch Area":
                    act_no = 4;
                    break;

                case "Match All":
                    act_no = 1;
                    break;

            }
            if (act_no > 0)
            {
                Toaster.LoaderPop();

                int success = 0, failed = 0;
                foreach (var auditTaker in AuditTakers)
                {
                    // Takers that are already closed are skipped and not counted.
                    if (auditTaker.IsOpen)
                    {
                        // IsOpen is cleared on the object before the save, so the saved record
                        // carries the closed state.
                        auditTaker.IsOpen = false;
                        var (isSuccess, _) = await _tblauditDA.CreateOrUpdate(auditTaker, act_no); if (isSuccess == true)
                        {
                            success += 1;
                        }
                        else
                        {
                            failed += 1;
                        }
                    }
                }

                Toaster.ShowToast($"Finished! Success:{success}, failed:{failed}");
                // Sent once after the loop, followed by ModalPopper(2) rather than the single
                // PopModal used after deleting.
                MessagingCenter.Send<ViewMultipleVM>(this, "ReInitData");
                Toaster.ModalPopper(2);

            }
        }

        /// <summary>
        /// Delete Multiple Record
        /// </summary>
        public async void DeleteRecordWithLocalID()
        {

            // A null or empty AuditTakers does nothing. The confirmed delete then uses
            // AuditTakersID, not AuditTakers.
            if (AuditTakers?.Count > 0)
            {
                bool confirm = await Application.Current.MainPage.DisplayAlert("Confirm Delete", "Are you sure you want to delete listed item(s)?", "Ok", "Cancel");
                if (confirm)
                {
                    await DeleteMultiRecord(AuditTakersID);
                }
            }
        }

        public async Task<bool> DeleteMultiRecord(List<int> local_id)
        {
            int success = 0, failed = 0;
            // Each ID is deleted on its own, so one failure does not stop the rest; the method
            // returns true whatever the counts.
            foreach (var item in local_id)
            {
                bool isSuccess = await _tblauditDA.DeleteData(item);
                if (isSuccess)
                {
                    success += 1;
                }
                else
                {
                    failed += 1;
                }
            }

            Toaster.ShowToast($"Finished! Success: {success}, failed: {failed}");
            MessagingCenter.Send<ViewMultipleVM>(this, "ReInitData");
            Toaster.PopModal();
            return true;
        }

        #endregion COMMANDS


    }
}
