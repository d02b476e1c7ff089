/*
 * Backs the form that creates, edits or closes one asset audit record. LoadDefaults builds a new
 * open record at location 1, MsgCenter fills in the branch and branch area chosen in picker
 * modals, and SaveRecord checks the limit and the branch before calling CreateOrUpdate with an
 * action number. CloseRecord marks the record closed and saves it with the match option the user
 * picks. CurrentSelectedData is static, so every instance shares it, and ResetStatic unsubscribes
 * and clears it after a successful save.
 */
using MelvaRix.Abstract;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.Branch.Modal;
using MelvaRix.ViewModels.BranchArea.Modal;
using Newtonsoft.Json;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.AssetAudit.Modal.AuditTakerTab
{
    public class RegisterVM : Ab_Toaster
    {
        private ITblLocationDA _locationDA = DependencyService.Get<ITblLocationDA>();
        private ITblAssetAuditDA _tblaudittakerDA = DependencyService.Get<ITblAssetAuditDA>();
        /// <summary>
        /// Static, and ResetStatic sets it to null, so each form must set it or call LoadDefaults
        /// before SaveRecord reads BranchID.
        /// </summary>
        private static TblAssetAudit _currentSelectedData = new TblAssetAudit();
        private bool _is_element_enable ;
        private bool _is_closebtn_enabled ;
        public bool IsCloseBtnEnabled
        {
            get
            {
                return _is_closebtn_enabled;
            }
            set
            {
                _is_closebtn_enabled = value;
                OnPropertyChanged(nameof(IsCloseBtnEnabled));
            }
        }
        public bool IsElementEnable
        {
            get
            {
                return _is_element_enable;
            }
            set
            {
                _is_element_enable = value;
                OnPropertyChanged(nameof(IsElementEnable));
            }
        }
        public TblAssetAudit CurrentSelectedData
        {
            get { return _currentSelectedData; }
            set
            {
                _currentSelectedData = value;
                OnPropertyChanged(nameof(CurrentSelectedData));
            }
        }

        //COMMANDS
        public ICommand SaveDataCommand => new Command(SaveRecord);
        public ICommand CloseDataCommand => new Command(CloseRecord);


        public void UnSubMsgCenter()
        {
            MessagingCenter.Unsubscribe<BranchSelectVM, TblBranch>(this, "ReInitCurrentDataAudit");
            MessagingCenter.Unsubscribe<BranchAreaSelectVM, TblBranchArea>(this, "ReInitCurrentDataAudit");
        }
        public void MsgCenter()
        {
            // Copies the picked branch and its location into the record, then assigns the same
            // object again to raise PropertyChanged, because changing its fields alone raises
            // nothing from this view model.
            MessagingCenter.Subscribe<BranchSelectVM, TblBranch>(this, "ReInitCurrentDataAudit", (sender, arg) =>
            {
                CurrentSelectedData.LocationID = arg.LocationID;
                CurrentSelectedData.LocationName= arg.LocationName;
                CurrentSelectedData.BranchID = arg.BranchID;
                CurrentSelectedData.BranchName = arg.BranchName;
                CurrentSelectedData = CurrentSelectedData;
            });
            // Same pattern for the picked branch area: the two fields are copied, then the record
            // is reassigned so bindings refresh.
            MessagingCenter.Subscribe<BranchAreaSelectVM, TblBranchArea>(this, "ReInitCurrentDataAudit", (sender, arg) =>
            {
                CurrentSelectedData.BranchAreaID = arg.BranchAreaID;
                CurrentSelectedData.BranchAreaName = arg.BranchAreaName;
                CurrentSelectedData = CurrentSelectedData;
            });
        }
        public async void SaveRecord(object obj)
        {
            var isLimitReached = await _tblaudittakerDA.IsLimitReached();
            if (isLimitReached)
            {
                // The limit only blocks new records (AssetAuditID 0); edits to existing records
                // still go through.
                if (CurrentSelectedData?.AssetAuditID == 0)
                {
                    Toaster.LimitReached("");

                    return;
                }

            }
            // A BranchID of 0 means no branch was picked, and the record is not saved.
            if (CurrentSelectedData.BranchID == 0)
            {
                Toaster.ShowToast("Invalid Branch!");
            }
            else
            {
                // CloseRecord passes its action number as an int; SaveDataCommand without a
                // parameter gives 0.
                int _action_no = obj != null ? (int)obj : 0;
                var _result = await _tblaudittakerDA.CreateOrUpdate(CurrentSelectedData, _action_no);

                // Item1 is the success flag and Item2 the message shown in both cases; on success
                // the list reloads, then the statics reset and the modal closes, in that order.
                if (_result.Item1)
                {
                    Toaster.ShowToast(_result.Item2);
                    MessagingCenter.Send(this, "ReInitData");
                    ResetStatic();
                    Toaster.PopModal();
                }
                else
                {
                    Toaster.ShowToast(_result.Item2);
                }
            }
        }
       

       private async void CloseRecord()
        {
            int act_no = 0;
            // Option mapping: Match All gives 1, Match Location 2, Match Branch 3 and Match Branch
            // Area 4; Cancel or dismissing the sheet leaves 0, so nothing is saved.
            var actionSheet = await Application.Current.MainPage.DisplayActionSheet("Please select action", "Cancel", null, "Match Location", "Match Branch", "Match Branch Area", "Match All");

            switch (actionSheet)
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

            if(act_no >0)
            {
                // The record is marked closed before SaveRecord runs, so it is saved as closed
                // with the chosen action number.
                CurrentSelectedData.IsOpen = false;                
                SaveRecord(act_no);
            }

         


        }





        public async void LoadDefaults()
        {
        
            // The record with ID 1 supplies the default location; the new record starts open, with
            // user IDs 0 and both dates set to the local time.
            var rawData = await _locationDA.GetSingleData(1);
            CurrentSelectedData = new TblAssetAudit
            {
                //Default Required filter
                IsOpen = true,
                CreatedByUserAccID = 0,
                UpdatedByUserAccID = 0,
                CreatedByUserName = null,
                UpdatedByUserName = null,
                LocationID = rawData.LocationID,
                LocationName = rawData.LocationName,
                DC = DateTime.Now,
                DU = DateTime.Now,
            };
           
        }


        public void ResetStatic()
        {
      
            // Unsubscribes before clearing, so later picker messages no longer write into the
            // shared record.
            UnSubMsgCenter();
            CurrentSelectedData = null;
        }


    }
}
