/*
 * Modal import page that binds an ImportCSVVM and starts it with an empty invalid-data list. The
 * back button checks the view model's ImportStatus. While an import is in progress, it asks for
 * confirmation, then cancels the import's token source and closes the modal.
 */
using CustomRenderer;
using MelvaRix.Models;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.Assignment.Modal.AssigneeTab;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.Assignment.Modal.AssigneeTab
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportCSV : ContentPage
    {

        ImportCSVVM _vm = new ImportCSVVM();

        public ImportCSV()
        {
            InitializeComponent();
            BindingContext = _vm;

            PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 42);
            // Starts with an empty list, so later additions of invalid rows need no null check.
            _vm.InvalidDatas = new List<ImportDataModel>();
        }



        protected override bool OnBackButtonPressed()
        {
            if (_vm.ImportStatus.Contains("In Progress"))
            {

                // The confirmation dialog is awaited inside a dispatched lambda because
                // OnBackButtonPressed must return at once.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var answer = await DisplayAlert("Warning!", "Import currently in progress, exiting will disregard unsaved data.", "Confirm", "Cancel");
                    if (answer == true)
                    {
                        // Cancels before popping, so the running import stops once the page is
                        // gone.
                        _vm._cancellationTokenSource.Cancel();
                        await Navigation.PopModalAsync();
                    }
                    return;
                });

            }
            else
            {
                Navigation.PopModalAsync();
            }
            // Returning true takes over the back press in both branches, since this method pops
            // the modal itself.
            return true;
        }

    }
}
