/*
 * Code-behind for a modal import page that sets up its Excel_ImportVM from a module number given
 * to the constructor and guards the back button while an import runs. The constructor binds the
 * view model, gives it an empty invalid-data list, then sets the title and whether the
 * transaction-type choice is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelvaRix.ViewModels.Management.Modal;
using MelvaRix.Models;

namespace MelvaRix.Views.Management.Modal
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ImportCSV : ContentPage
	{
		private Excel_ImportVM _vm = new Excel_ImportVM();

		public ImportCSV(int moduleID = 0)
		{
			InitializeComponent();
			BindingContext = _vm;
			PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 42);
			_vm.InvalidDatas = new List<ImportDataModel>();
			Runnable(moduleID);
		}

		private void Runnable(int moduleID)
		{
			_vm.ModuleID = moduleID;
			// Only module numbers 2 and 4 show the transaction-type choice; for example, moduleID
			// 1 hides it and moduleID 4 shows it.
			_vm.ShowTransactionType = (moduleID == 2 || moduleID == 4);
			switch (moduleID)
			{
			case 1:
				_vm.ModalTitle = $"Import {Utilities.Toaster.ModuleLists.AssetList}";
				break;
			case 2:
				_vm.ModalTitle = $"Import {Utilities.Toaster.ModuleLists.Audits}";
				break;
			case 4:
				_vm.ModalTitle = $"Import {Utilities.Toaster.ModuleLists.Assignments}";
				break;
			default:
				_vm.ModalTitle = "NotSet";
				break;
			// Module 6 leaves ModalTitle unchanged, while unknown numbers such as 0 fall to the
			// default and get "NotSet".
			case 6:
				break;
			}
		}

		private void OnTransactionTypeChanged(object sender, CheckedChangedEventArgs e)
		{
			_vm.IsTransactionTypeSelected = (_vm.IsSingle || _vm.IsMultiple);
		}

		protected override bool OnBackButtonPressed()
		{
			// While the status contains "In Progress", the page stays open until the user
			// confirms; confirming cancels the import token and shows a toast before the modal is
			// popped. Both paths return true, so the default back handling never runs.
			if (_vm.ImportStatus.Contains("In Progress"))
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					if (await DisplayAlert("Warning!", "Import currently in progress, exiting will disregard unsaved data.", "Confirm", "Cancel"))
					{
						_vm._cancellationTokenSource.Cancel();
						Utilities.Toaster.ShowToast("Transaction was unfinished.");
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
