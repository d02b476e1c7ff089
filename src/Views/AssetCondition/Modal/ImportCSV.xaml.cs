/*
 * Code-behind for a CSV import modal bound to ImportCSVVM. It starts with an empty invalid-data
 * list and controls leaving the page while an import is running.
 */
using MelvaRix.Utilities;
using MelvaRix.ViewModels.AssetCondition.Modal;
using MelvaRix.Views.AssetList.Modal;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace MelvaRix.Views.AssetCondition.Modal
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
            _vm.InvalidDatas = new List<Models.ImportDataModel>();
        }


        protected override bool OnBackButtonPressed()
        {
            // ImportStatus must be non-null here. Both branches return true, so this page always
            // handles the system back action itself. During an import the user must confirm, and
            // the token source is cancelled before popping; otherwise the modal pops at once.
            if (_vm.ImportStatus.Contains("In Progress"))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var action = await DisplayAlert("Warning!", "Import currently in progress, exiting will disregard unsaved data.", "Confirm", "Cancel");
                    if (action)
                    {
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
