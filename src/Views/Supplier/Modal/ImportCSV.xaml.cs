/*
 * Code-behind for the supplier CSV import dialog. It binds ImportCSVVM, starts it with an empty
 * invalid-row list, and takes over the back button. While the status text contains "In Progress",
 * it asks for confirmation and, if the user confirms, cancels the import through the view model's
 * token source and then closes. Otherwise it closes the modal at once.
 */
using MelvaRix.Models;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.Supplier.Modal;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.Supplier.Modal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportCSV : ContentPage
    {
        private ImportCSVVM _vm = new ImportCSVVM();

        public ImportCSV()
        {
            InitializeComponent();

            BindingContext = _vm;

            PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 42);
            _vm.InvalidDatas = new List<ImportDataModel>();
        }

        protected override bool OnBackButtonPressed()
        {
            if (_vm.ImportStatus.Contains("In Progress"))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var result = await DisplayAlert("Warning!", "Import currently in progress, exiting will disregard unsaved data.", "Confirm", "Cancel");

                    if (result)
                    {
                        _vm._cancellationTokenSource.Cancel();
                        await Navigation.PopModalAsync();
                        return;
                    }
                });

                // Returns true right away, before the user answers, so the default back handling
                // never runs; the alert callback decides whether to close.
                return true;
            }
            else
            {
                this.Navigation.PopModalAsync();
                // The page closes itself here, and true stops the default back handling.
                return true;
            }
        }
    }
}
