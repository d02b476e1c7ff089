/*
 * Marks one assignment detail as returned on a chosen date after the user confirms, saves it
 * through CreateOrUpdate, closes the modal and sends "LoadCollection" so subscribers reload. A
 * date counts as chosen only when ReturnedDateText is no longer "Select Date".
 */
using MelvaRix.Abstract;
using MelvaRix.Interface.DA;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace MelvaRix.ViewModels.Assignment.Modal.AssignedItemTab
{
    public class ReturnSingleVM:Ab_Toaster
    {

        ITblAssetAssignDetailsDA _tblassigneeDetailsDA = DependencyService.Get<ITblAssetAssignDetailsDA>();

        /// <summary>
        /// Starts as an empty record rather than null.
        /// </summary>
        private TblAssetAssignDetails _currentSelectedData = new TblAssetAssignDetails();
        public TblAssetAssignDetails CurrentSelectedData 
        { 
            get { return _currentSelectedData; } 
            set { _currentSelectedData = value; OnPropertyChanged(nameof(CurrentSelectedData)); } 
        }

        /// <summary>
        /// The text decides whether a date was picked, but the value saved is ReturnedDate.
        /// </summary>
        private string _returnedDateText;
        private DateTime _returnedDate;

        public DateTime ReturnedDate 
        { 
            get { return _returnedDate; } 
            set { _returnedDate = value; OnPropertyChanged(nameof(ReturnedDate)); }
        }
        public string ReturnedDateText
        {
            get { return _returnedDateText; }
            set { _returnedDateText = value;OnPropertyChanged(nameof(ReturnedDateText)); }
        }


        #region Property: Commands

        public ICommand ReturnDataCommand => new Command(ReturnRecord);
        #endregion


        private async void ReturnRecord(object obj)
        {
            try
            {
                List<int> _uploadsuccessid = new List<int>();
                if (ReturnedDateText != "Select Date")
                {
                    if (await Application.Current.MainPage.DisplayAlert("Return this asset?",
                    "This action cannot be undone. Are you sure?", "Yes", "No"))
                    {
                        // The bound record is changed before saving, so if the save fails the
                        // object in memory still shows it as returned.
                        CurrentSelectedData.IsReturn = true;
                        CurrentSelectedData.ReturnDate = ReturnedDate;
                        if (await _tblassigneeDetailsDA.CreateOrUpdate(CurrentSelectedData))
                        {
                            SuccessMsg("Success!");
                        }
                        else
                        {
                            Toaster.ShowToast("Failed! Please check logs.");
                        }

                        // The modal closes and the reload message goes out whether the save worked
                        // or not; saying No to the dialog leaves everything open.
                        Toaster.PopModal();

                        MessagingCenter.Send(this, "LoadCollection");
                    }
                }
                else
                {
                    Toaster.ShowToast("Please select a valid return date.");
                }
                
            }
            catch(Exception ex)
            {
                string ins_method = nameof(ReturnRecord);
                FailedMsg($"{this.GetType().Name} VM in {ins_method} Ex: {ex.Message}");
            }
        }

        private void SaveRecord(object obj)
        {
            
        }
    }
}
