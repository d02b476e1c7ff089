/*
 * Code-behind for the signed-in user's profile page, which reloads user data each time it appears.
 * One checkbox enables the password and confirm fields, and another switches them between masked
 * and plain text. Save sends the profile update alone, or, when password change is ticked, first
 * checks that both fields match and copies the password into the view model.
 */
using MelvaRix.Utilities;
using MelvaRix.ViewModels.UserControl;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.UserControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoggedUserProfile : ContentPage
    {
        private LoggedUserProfileVM _vm;

        public LoggedUserProfile()
        {
            InitializeComponent();
            // Assigns the field and the binding context in one expression, so both refer to the
            // same view model.
            BindingContext = _vm = new LoggedUserProfileVM();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // async void: the base call finishes first, and the load completes after the page is
            // already visible.
            await _vm.LoadUserData();
        }

        private void ChangePass_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Unticking disables the fields and clears their placeholders, but text already typed
            // stays in them.
            var checker = e.Value;
            if (checker == true)
            {
                EntPass.IsEnabled = true;
                EntPassConfirm.IsEnabled = true;
                EntPass.Placeholder = "Password required";
                EntPassConfirm.Placeholder = "Password required";
            }
            else
            {
                EntPass.IsEnabled = false;
                EntPassConfirm.IsEnabled = false;

                EntPass.Placeholder = string.Empty;
                EntPassConfirm.Placeholder = string.Empty;
            }
        }

        private void ChkPass_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var checker = e.Value;
            if (checker == true)
            {
                EntPass.IsPassword = false;
                EntPassConfirm.IsPassword = false;
            }
            else
            {
                EntPass.IsPassword = true;
                EntPassConfirm.IsPassword = true;
            }
        }

        private void Save_Btn(object sender, EventArgs e)
        {
            // If password change is ticked but the password is empty or whitespace, nothing is
            // saved and no message is shown.
            if (IsChangePass.IsChecked)
            {
                if (!string.IsNullOrWhiteSpace(EntPass.Text))
                {
                    if (EntPass.Text != EntPassConfirm.Text)
                    {
                        Toaster.ShowToast("The Passwords don't match!");
                        return;
                    }

                    _vm.GetLoggedData.Password = EntPass.Text;

                    // The command receives true on this path and null on the path without a
                    // password change.
                    _vm.UpdateCommand.Execute(true);

                    // Both fields are cleared as soon as Execute returns.
                    EntPass.Text = string.Empty;
                    EntPassConfirm.Text = string.Empty;
                }
            }
            else
            {
                _vm.UpdateCommand.Execute(null);
            }
        }
    }
}
