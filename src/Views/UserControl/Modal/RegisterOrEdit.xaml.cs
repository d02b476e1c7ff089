/*
 * Code-behind for the user account add/edit dialog. In edit mode it loads the TblUserAccount into
 * the view model, locks the username and personnel fields, and blanks the password entry. It maps
 * UserTypeID 1 to "Admin" and 2 to "User"; any other ID leaves SelectedAccountType unchanged.
 * Focusing the personnel field opens PersonnelSelect, and the back button clears the selection and
 * calls UnSubMsgCenter before Toaster.PopModal.
 */
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.Views.Personnel.Modal;
using MelvaRix.ViewModels.UserControl.Modal;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.UserControl.Modal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterOrEdit : ContentPage
    {
        private RegisterVM _vm = new RegisterVM();

        public RegisterOrEdit(object obj = null)
        {
            InitializeComponent();

            PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 42);
            BindingContext = _vm;

            _vm.ModalTitle = "New User";

            if (obj != null)
            {
                _vm.ModalTitle = "Edit User";
                // The argument must be a TblUserAccount; any other non-null type makes this cast
                // throw.
                _vm.CurrentSelectedData = (TblUserAccount)obj;

                unameEntry.IsEnabled = false;
                personnelEntry.IsEnabled = false;

                passEntry.Text = "";
                passEntry.Placeholder = "Change Password";

                switch (_vm.CurrentSelectedData.UserTypeID)
                {
                    case 1:
                        _vm.SelectedAccountType = "Admin";
                        break;
                    case 2:
                        _vm.SelectedAccountType = "User";
                        break;
                }
            }

            // Called in both new and edit mode; OnBackButtonPressed calls UnSubMsgCenter to match
            // it.
            _vm.MsgCenter();
        }

        private async void Field_Focused(object sender, FocusEventArgs e)
        {
            // The cast requires the sender to be a CustomRenderer.CustomEntry. Unfocusing at once
            // means a later tap raises Focused again.
            var obj = (CustomRenderer.CustomEntry)sender;
            obj.Unfocus();
            Console.WriteLine(obj.StyleId);

            // Pushes the picker only while the app's modal stack holds exactly one page, so a
            // focus event raised while PersonnelSelect is already open does not push another one.
            if (Application.Current.MainPage.Navigation.ModalStack.Count == 1)
            {
                switch (obj.StyleId)
                {
                    case "personnelEntry":
                        // The StyleId is matched as a string, so renaming the entry in XAML would
                        // silently stop the picker from opening.
                        await Navigation.PushModalAsync(new PersonnelSelect(5), false);
                        break;
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            _vm.CurrentSelectedData = null;
            _vm.UnSubMsgCenter();
            Toaster.PopModal();
            // Returns true so the default back navigation does not run; closing is left to
            // Toaster.PopModal.
            return true;
        }
    }
}
