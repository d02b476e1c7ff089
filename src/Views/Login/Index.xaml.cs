/*
 * Login page bound to GeneralVM. It can show the password in plain text, offers a confirmed reset
 * to default data through RestoreDefaultDA, and blocks the hardware back button.
 */
using MelvaRix.DatabaseHelper;
using MelvaRix.ViewModels.Login;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Index : ContentPage
    {
        private GeneralVM _vm = new GeneralVM();
        private RestoreDefaultDA _restoreDA;
        public Index()
        {
            InitializeComponent();
            BindingContext = _vm;
        }

        /// <summary>
        /// A ticked box shows the password in plain text, and clearing it masks the password again.
        /// </summary>
        private void ChkPass_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var value = e.Value;
            if (value)
            {
                EntPass.IsPassword = false;
            }
            else
            {
                EntPass.IsPassword = true;
            }
        }

        /// <summary>
        /// Does nothing unless the user answers Yes. A loader is shown, and after a successful
        /// RestoreDefaults only the loader is closed. On a false result or an exception, a toast is
        /// shown first and then the loader is closed.
        /// </summary>
        private async void Restore_Defaults(object sender, EventArgs e)
        {
            if(await DisplayAlert("Restore defaults?", "Current data will be replaced by default settings. Proceed?", "Yes", "No"))
            {
                Utilities.Toaster.LoaderPop();
                _restoreDA = new RestoreDefaultDA();
                try
                {
                    if(await _restoreDA.RestoreDefaults())
                    {
                        Utilities.Toaster.PopModal();
                    }
                    else
                    {
                        Utilities.Toaster.ShowToast("Failed!");
                        Utilities.Toaster.PopModal();
                    }
                }
                catch (Exception ex)
                {
                    Utilities.Toaster.ShowToast($"Error: {ex.Message}");
                    Utilities.Toaster.PopModal();
                }
            }
        }

        /// <summary>
        /// Returning true swallows the back press, so the user cannot leave the login page this
        /// way.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
