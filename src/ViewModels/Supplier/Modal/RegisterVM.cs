/*
 * Backs the supplier register/edit form. SaveRecord checks the supplier limit and the required
 * company name, then saves through ITblSupplierDA.CreateOrUpdate. On success it sends ReInitData
 * so IndexVM reloads, and closes the modal.
 */
using MelvaRix.Abstract;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.Supplier.Modal
{
    public class RegisterVM : Ab_Toaster
    {
        public RegisterVM()
        {
            // Starts the form with an empty supplier so the bindings have an object. Callers can
            // replace it through CurrentSelectedData.
            if (_currentSelectedData == null)
            {
                _currentSelectedData = new TblSupplier() { };
            }
        }

        private TblSupplier _currentSelectedData;
        readonly ITblSupplierDA _supplierDA = DependencyService.Get<ITblSupplierDA>();

        public TblSupplier CurrentSelectedData
        {
            get { return _currentSelectedData; }
            set { _currentSelectedData = value; OnPropertyChanged(nameof(CurrentSelectedData)); }
        }
        public ICommand SaveCommand => new Xamarin.Forms.Command(SaveRecord);
        public async void SaveRecord()
        {
            try
            {
                
                var isLimitReached = await _supplierDA.IsLimitReached();
                if (isLimitReached)
                {
                    // The limit blocks only new records, those with SupplierID 0, so edits of
                    // existing suppliers still save.
                    if (CurrentSelectedData?.SupplierID == 0) {  Utilities.Toaster.LimitReached(""); return; }
                }
                
                if (string.IsNullOrEmpty(CurrentSelectedData.CompanyName))
                {
                    FailedMsg("Please fill required fields!");
                }
                else
                {
                    var response = await _supplierDA.CreateOrUpdate(CurrentSelectedData);
                    // Item1 is the success flag and Item2 the message shown on failure. On success
                    // the form data is cleared before the list reload and the modal close.
                    if (response.Item1)
                    {
                        Utilities.Toaster.ShowToast("Success");
                        CurrentSelectedData = null;
                        MessagingCenter.Send(this, "ReInitData");
                        Utilities.Toaster.PopModal();
                    }
                    else
                    {
                        Utilities.Toaster.ShowToast($"Failed! {response.Item2}");
                    }
                }
            }
            catch (Exception ex)
            {
                FailedMsg("Failed to save: " + ex.Message);
            }
        }
    }
}
