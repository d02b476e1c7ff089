/*
 * Hosts a CSV import dialog for branch areas, bound to ImportCSVVM with an empty invalid-row list.
 * Back presses are always handled here. An import whose status contains "In Progress" closes only
 * after the user confirms, which cancels it first, and otherwise the page closes at once.
 */
using MelvaRix.ViewModels.BranchArea.Modal;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.BranchArea.Modal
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
            _vm.InvalidDatas = new List<Models.ImportDataModel>();
        }


        protected override bool OnBackButtonPressed()
        {
            // Returning true right away stops the default back navigation, and the closing then
            // depends only on the answer in the alert.
            if (_vm.ImportStatus.Contains("In Progress"))
            {
                //InProgress
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var result = await DisplayAlert("Warning!", "Import currently in progress, exiting will disregard unsaved data.", "Confirm", "Cancel");
                    if (result)
                    {
                        //Stop the import if theres an import process
                        _vm._cancellationTokenSource.Cancel();
                        await Navigation.PopModalAsync();
                    }

                });

                return true;
            }
            else
            {
                Navigation.PopModalAsync();
                return true;
            }
        }
    }
}
