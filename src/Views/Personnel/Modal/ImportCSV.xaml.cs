/*
 * Code-behind for the personnel import modal, binding ImportCSVVM with an empty invalid-data list
 * and handling the back button itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.Personnel.Modal
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ImportCSV : ContentPage
	{
		private ViewModels.Personnel.Modal.ImportCSVVM _vm = new ViewModels.Personnel.Modal.ImportCSVVM();
		public ImportCSV()
		{
			InitializeComponent();
			BindingContext = _vm;
			PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 42);
			_vm.InvalidDatas = new List<Models.ImportDataModel>();
		}

		protected override bool OnBackButtonPressed()
		{
			// During an import the modal closes only after the user confirms, which cancels the
			// token first; unlike the management import page, no toast is shown.
			if (_vm.ImportStatus.Contains("In Progress"))
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					if (await DisplayAlert("Warning!", "Import currently in progress, exiting will disregard unsaved data.", "Confirm", "Cancel"))
					{
						_vm._cancellationTokenSource.Cancel();
						await Navigation.PopModalAsync();
					}
				});
				return true;
			}
			Navigation.PopModalAsync();
			return true;
		}
	}
}
