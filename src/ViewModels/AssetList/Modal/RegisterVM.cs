/*
 * Edit model for the asset register modal, which creates or updates one TblAsset. MsgCenter
 * subscribes to six selection modals, and each handler copies the picked ID and name into
 * CurrentSelectedData. A location pick clears branch and area, and a branch pick clears area.
 * SaveRecord checks the asset limit for new records, then the required fields and serial
 * uniqueness, before calling CreateOrUpdate. On success it unsubscribes, clears the record, sends
 * "ReInitData" and closes the modal.
 */
using MelvaRix.Abstract;
using MelvaRix.DatabaseHelper;
using MelvaRix.Interface.DA;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.AssetCondition.Modal;
using MelvaRix.ViewModels.AssetType.Modal;
using MelvaRix.ViewModels.Branch.Modal;
using MelvaRix.ViewModels.BranchArea.Modal;
using MelvaRix.ViewModels.Location.Modal;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.AssetList.Modal
{
    public class RegisterVM : Ab_Toaster
    {

        /// <summary>
        /// An instance field that the constructor sets to a new TblAsset, so the handlers can write
        /// members straight away.
        /// </summary>
        private TblAsset _currentSelectedData;

        ITblAssetListDA _tblAssetListDA = DependencyService.Get<ITblAssetListDA>();


        public RegisterVM()
        {
            if(_currentSelectedData == null)
            {
                _currentSelectedData = new TblAsset();
            }
        }
        public TblAsset CurrentSelectedData
        {
            get { return _currentSelectedData; }
            set { _currentSelectedData = value; OnPropertyChanged("CurrentSelectedData"); }
        }

        /// <summary>
        /// Removes all six subscriptions. The condition modal uses the name "ReInitCurrentData",
        /// which matches its subscription in MsgCenter.
        /// </summary>
        public void UnSubMsgCenter()
        {
            MessagingCenter.Unsubscribe<LocationSelectVM, TblLocation>(this, "ReInitCurrentDataInfo");
            MessagingCenter.Unsubscribe<BranchSelectVM, TblBranch>(this, "ReInitCurrentDataInfo");
            MessagingCenter.Unsubscribe<BranchAreaSelectVM, TblBranchArea>(this, "ReInitCurrentDataInfo");
            MessagingCenter.Unsubscribe<Supplier.Modal.SupplierSelectVM, TblSupplier>(this, "ReInitCurrentDataInfo");
            MessagingCenter.Unsubscribe<AssetType.Modal.AssetTypeSelectVM, TblAssetType>(this, "ReInitCurrentDataInfo");
            MessagingCenter.Unsubscribe<ConditionSelectVM, TblAssetCondition>(this, "ReInitCurrentData");
        }
        public void MsgCenter()
        {
            MessagingCenter.Subscribe<LocationSelectVM, TblLocation>(this, "ReInitCurrentDataInfo", (sender, arg) =>
            {
                this.CurrentSelectedData.LocationID = arg.LocationID;
                this.CurrentSelectedData.LocationName = arg.LocationName;

                // A new location invalidates the branch and area, so both are reset.
                this.CurrentSelectedData.BranchID = 0;
                this.CurrentSelectedData.BranchName = string.Empty;
                // Assigning the object to itself raises PropertyChanged for CurrentSelectedData,
                // so bindings re-read members that changed underneath it.
                this.CurrentSelectedData = this.CurrentSelectedData;

                this.CurrentSelectedData.BranchAreaID = 0;
                this.CurrentSelectedData.BranchAreaName = string.Empty;
                this.CurrentSelectedData = this.CurrentSelectedData;

            });

            MessagingCenter.Subscribe<BranchSelectVM, TblBranch>(this, "ReInitCurrentDataInfo", (sender, arg) =>
            {
                this.CurrentSelectedData.BranchID = arg.BranchID;
                this.CurrentSelectedData.BranchName = arg.BranchName;

                this.CurrentSelectedData.BranchAreaID = 0;
                this.CurrentSelectedData.BranchAreaName = string.Empty;
                this.CurrentSelectedData = this.CurrentSelectedData;
            });

            MessagingCenter.Subscribe<BranchAreaSelectVM, TblBranchArea>(this, "ReInitCurrentDataInfo", (sender, arg) =>
            {
                this.CurrentSelectedData.BranchAreaID = arg.BranchAreaID;
                this.CurrentSelectedData.BranchAreaName = arg.BranchAreaName;
                this.CurrentSelectedData = this.CurrentSelectedData;
            });

            MessagingCenter.Subscribe<Supplier.Modal.SupplierSelectVM, TblSupplier>(this, "ReInitCurrentDataInfo", (sender, arg) =>
            {
                this.CurrentSelectedData.SupplierID = arg.SupplierID;
                this.CurrentSelectedData.SupplierName = arg.CompanyName;
                this.CurrentSelectedData = this.CurrentSelectedData;
            });

            MessagingCenter.Subscribe<AssetType.Modal.AssetTypeSelectVM, TblAssetType>(this, "ReInitCurrentDataInfo", (sender, arg) =>
            {
                this.CurrentSelectedData.AssetTypeID = arg.AssetTypeID;
                this.CurrentSelectedData.AssetTypeName = arg.AssetTypeName;
                this.CurrentSelectedData = this.CurrentSelectedData;
            });

            MessagingCenter.Subscribe<ConditionSelectVM, TblAssetCondition>(this, "ReInitCurrentData", (sender, arg) =>
            {
                this.CurrentSelectedData.AssetConditionID = arg.AssetConditionID;
                this.CurrentSelectedData.AssetConditionName = arg.AssetConditionName;
                this.CurrentSelectedData = this.CurrentSelectedData;
            });
        }

        public ICommand SaveDataCommand
        {
            get { return new Command(SaveRecord); }
        }

        public async void SaveRecord()
        {
            // The limit only blocks records whose AssetID is 0. Existing records can still be
            // updated after the limit is reached.
            bool limitReached = await _tblAssetListDA.IsLimitReached();
            if (limitReached)
            {
                if(CurrentSelectedData?.AssetID == 0)
                {
                    Toaster.LimitReached("");
                    return;
                }
            }


            // Checks run in order and stop at the first failure. Each toast names the tab and
            // field to fill.
            if (string.IsNullOrWhiteSpace(CurrentSelectedData.TrackingID))
            {
                Toaster.ShowToast("TrackingID required, Basic > TrackingID");
                return;
            }

            if (string.IsNullOrWhiteSpace(CurrentSelectedData.AssetName))
            {
                Toaster.ShowToast("AssetName required, Basic > AssetName");
                return;
            }

            if (CurrentSelectedData.LocationID == 0)
            {
                Toaster.ShowToast("Location required, Basic > Location");
                return;
            }

            if (CurrentSelectedData.BranchID == 0)
            {
                Toaster.ShowToast("Branch required, Basic > Branch");
                return;
            }

            if (string.IsNullOrWhiteSpace(CurrentSelectedData.SerialNo))
            {
                Toaster.ShowToast("Serial number required, Advance > Serial.");
                return;
            }

            // The record's own AssetID is passed along with the serial number.
            bool serialExist = await _tblAssetListDA.IsSerialExist(CurrentSelectedData.SerialNo,CurrentSelectedData.AssetID);
            if (serialExist)
            {
                Toaster.ShowToast("Serial number already exist!");
                return;
            }

            // Item1 reports success and Item2 carries the message, which is toasted in both cases.
            var resp = await _tblAssetListDA.CreateOrUpdate(CurrentSelectedData);
            if (resp.Item1)
            {
                Toaster.ShowToast(resp.Item2);
                // ResetStatic unsubscribes and sets CurrentSelectedData to null before the list is
                // told to reload and the modal is popped.
                ResetStatic();
                MessagingCenter.Send(this, "ReInitData");
                Toaster.PopModal();
                return;
            }

            Toaster.ShowToast(resp.Item2);
        }

        public void ResetStatic()
        {
            UnSubMsgCenter();
            CurrentSelectedData = null;
        }
    }
}
