/*
 * A modal tied to one assignee that switches the view model to RFID or barcode input, or opens a
 * camera modal, depending on which option becomes checked. The constructor sets the assignee
 * before looking up its location. The view model's events are cleared when the page disappears.
 */
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.Assignment.Modal.AssignedItemTab;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.Assignment.Modal.AssignedItemTab
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterWithReader : ContentPage
    {

        RegisterWithReaderVM _vm = new RegisterWithReaderVM();
        public RegisterWithReader(TblAssetAssign obj)
        {
            InitializeComponent();
            PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 0.42);
            BindingContext = _vm;
            _vm.CurrentAssignee = obj;
            _vm.FindAssigneeLocationID();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _vm.CplClearEvents();
        }
        private async void RbtMode_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Nothing happens when ModalLimiter(2) reports a pop, and unchecking an option is
            // ignored; only a newly checked option starts a mode.
            bool isPopped = await Toaster.ModalLimiter(2);
            if (!isPopped && e.Value == true)
            {
                if (sender == Option1)
                {
                    _vm.CplRFID_IN();
                }
                else if (sender == Option2)
                {
                    _vm.CplBarcode_IN();
                }
                else if (sender == Option3)
                {
                    // Option3 is unchecked before the camera opens, so choosing it again later
                    // raises a fresh checked change.
                    Option3.IsChecked = false;
                    await Application.Current.MainPage.Navigation.PushModalAsync(new Camera(), false);
                }
            }
        }

    }
}
