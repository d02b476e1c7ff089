/*
 * Backs the asset type form. SaveRecord applies the insert limit to new records, requires a name
 * and saves through CreateOrUpdate. On success it clears the form, broadcasts "ReInitData" with
 * this view model as sender and closes the modal.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using MelvaRix.Models.Tables;
using MelvaRix.Interface.DA;
using MelvaRix.Abstract;
using MelvaRix.Models;
using MelvaRix.Utilities;

namespace MelvaRix.ViewModels.AssetType.Modal
{
    public class RegisterVM : Ab_Toaster
    {
        private TblAssetType _currentSelectedData;
        private ITblAssetTypeDA _tblAssetTypeDA = DependencyService.Get<ITblAssetTypeDA>();
        public RegisterVM()
        {
            // A new instance has no value here yet, so the form always starts with an empty
            // TblAssetType.
            if (_currentSelectedData == null)
            {
                _currentSelectedData = new TblAssetType();
            }

        }

        public TblAssetType CurrentSelectedData
        {
            get { return _currentSelectedData; }
            set
            {
                _currentSelectedData = value;
                OnPropertyChanged("CurrentSelectedData");
            }
        }
        public ICommand SaveCommand
        {
            get
            {
                return new Command(SaveRecord);
            }
        }



        /// <summary>
        /// Save record to Database
        /// </summary>
        public async void SaveRecord()
        {
            try
            {
#pragma warning disable CA1416 // Validate platform compatibility

                #region limit reached
                var limitReached = await _tblAssetTypeDA.IsLimitReached();
                if (limitReached)
                {
                    // The limit only blocks new records, those with AssetTypeID 0, so editing an
                    // existing record is still allowed. With a null CurrentSelectedData this
                    // comparison is false, and the name access below throws a
                    // NullReferenceException, which the catch reports.
                    if (CurrentSelectedData?.AssetTypeID == 0)
                    {

                        Toaster.LimitReached();
                        return;
                    }
                }
                #endregion

                #region Basic Validation
                // IsNullOrEmpty lets a whitespace-only name through.
                if (!string.IsNullOrEmpty(CurrentSelectedData.AssetTypeName))        //if user left empty fields, this will detect empty data
                {
                    var response = await _tblAssetTypeDA.CreateOrUpdate(CurrentSelectedData);
                    if (response.success)
                    {
                        Toaster.ShowToast(response.message);
                        // The form is cleared before listeners are notified and the modal is
                        // closed.
                        ResetStatic();
                        MessagingCenter.Send(this, "ReInitData");
                        Toaster.PopModal();
                    }
                    else
                    {
                        // A null message becomes an empty toast text.
                        Toaster.ShowToast(response.message ?? "");
                    }
                }
                else
                {
                    FailedMsg("Please fill required fields!");
                }
                #endregion

            }
            catch (Exception ex)
            {
                FailedMsg("Failed to save: " + ex.Message);
            }
        }

        public void ResetStatic()
        {
            CurrentSelectedData = null;
        }
    }

}
