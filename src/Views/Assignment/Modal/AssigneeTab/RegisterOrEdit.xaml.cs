/*
 * Modal form for registering or editing an asset assignment (TblAssetAssign). With no argument,
 * the constructor prepares new data stamped with the current user and the present time. With an
 * argument, it loads that record for editing and locks personnel selection. Tapping a field opens
 * either a date picker or a personnel-selection modal, and closing the picker writes the date into
 * the view model. The constructor subscribes the view model to messages, and the back button
 * unsubscribes, clears the data and pops the modal.
 */
using CustomRenderer;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.Assignment.Modal.AssigneeTab;
using MelvaRix.Views.Personnel.Modal;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.Assignment.Modal.AssigneeTab
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterOrEdit : ContentPage
    {

        RegisterVM _vm = new RegisterVM();

        public RegisterOrEdit(object obj = null)
        {
            InitializeComponent();
            BindingContext = _vm;

            // Set Modal BG opacity
            PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 42);

            if (obj != null)
            {
                _vm.IsPersonnelSelectEnable = false;

                // The cast throws InvalidCastException if obj is not a TblAssetAssign.
                var paramObj = (TblAssetAssign)obj;
                _vm.CurrentSelectedData = paramObj;

                // Builds a display string in the form "Last, First -- Location: Name" from the
                // record's own fields.
                _vm.CurrentSelectedData.PersonnelDetails = $"{paramObj.LastName}, {paramObj.FirstName} -- Location: {paramObj.LocationName}";

                // Assigning the same object again runs the property setter once more after
                // PersonnelDetails has changed.
                _vm.CurrentSelectedData = _vm.CurrentSelectedData;

                // Open records get both the save colour and a red close button. Other edited
                // records keep the colours defined in the XAML.
                if (paramObj.IsOpen)
                {
                    BtnSave.BackgroundColor = Color.FromHex("#7E8EF1");
                    BtnClose.BackgroundColor = Color.Red;
                }

            }
            else
            {

                AssignDateEntry.IsEnabled = true;

                // New records are stamped with the logged-in user as both creator and updater.
                _vm.CurrentSelectedData.CreatedByID = CurrentUser._CurrentUser.LoggedUserID;
                _vm.CurrentSelectedData.UpdatedByID = CurrentUser._CurrentUser.LoggedUserID;
                _vm.CurrentSelectedData.UpdatedByUserName = CurrentUser._CurrentUser.LoggedUserName;

                _vm.CurrentSelectedData.AssignDate = DateTime.Now;

                _vm.CurrentSelectedData.DC = DateTime.Now;
                _vm.CurrentSelectedData.DU = DateTime.Now;
                _vm.CurrentSelectedData = _vm.CurrentSelectedData;


                BtnSave.BackgroundColor = Color.FromHex("#7E8EF1");

            }
            _vm.MsgCenter();
        }

        private async void Field_Focused(object sender, FocusEventArgs e)
        {
            var elem = (CustomEntry)sender;
            // Unfocuses first so the entry itself is never edited and only opens its picker or
            // modal.
            elem.Unfocus(); // => visual element method

            // Acts only while this form is the single modal, so repeated focus events cannot stack
            // another PersonnelSelect on top.
            if (Application.Current.MainPage.Navigation.ModalStack.Count == 1)
            {
                switch (elem.StyleId)
                {



                    case "AssignDateEntry":

                        AssignDatePicker.IsVisible = true;

                        AssignDatePicker.Focus(); // => VisualElement Method
                        break;


                    case "PersonnelEntry":

                        await Navigation.PushModalAsync(new PersonnelSelect(4), false);

                        break;




                }
            }
        }


        private void DatePickerUnfocused(object sender, FocusEventArgs e)
        {
            var assignedSelectedDat = AssignDatePicker.Date;

            // Formats the date as year, month and day separated by " - " for display only, while
            // the DateTime itself goes to AssignDate.
            string dateOnly = AssignDatePicker.Date.ToString("yyyy - MM - dd");

            AssignDateEntry.Text = dateOnly;
            AssignDatePicker.IsVisible = false;


            _vm.CurrentSelectedData.AssignDate = assignedSelectedDat;

        }


        protected override bool OnBackButtonPressed()
        {
            // Clears the selected data and unsubscribes before closing, and returning true stops
            // the default back handling.
            _vm.CurrentSelectedData = null;
            _vm.UnSubMsgCenter();
            Toaster.PopModal();
            return true;
        }

    }
}
