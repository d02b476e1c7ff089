/*
 * CSV import modal for asset lists. It starts with an empty invalid-row list and guards the back
 * button while an import is running.
 */
using System;
using System.Collections.Generic;
using MelvaRix.Models;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.AssetList.Modal;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.AssetList.Modal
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
			// While the status contains "In Progress", the user must confirm before the import's
			// cancellation token is cancelled and the modal is closed.
			if (_vm.ImportStatus.Contains("In Progress"))
			{
				Device.BeginInvokeOnMainThread(async () => {
					var response = await DisplayAlert("Warning!", "Import currently in progress, exiting will disregard unsaved data.", "Confirm", "Cancel");
					if (response)
					{
						_vm._cancellationTokenSource.Cancel();
						await Navigation.PopModalAsync();
					}
				});
				// Both branches return true because the modal is popped here rather than by the
				// default back handling; in this branch the pop happens only after the user
				// confirms.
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
