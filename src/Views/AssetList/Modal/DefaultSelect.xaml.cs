/*
 * Modal for choosing a default location, branch and area. Its entry fields act as buttons that
 * open selector modals instead of taking text. Branch needs a selected location and area needs a
 * selected branch, with the IDs held in DefaultSelectVM. Back press closes the modal through
 * Toaster.
 */
using CustomRenderer;
using MelvaRix.ViewModels.AssetList.Modal;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using MelvaRix.Utilities;
using MelvaRix.Views.Location.Modal;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Views.Branch.Modal;
using MelvaRix.Views.BranchArea.Modal;
using Xamarin.Essentials;

namespace MelvaRix.Views.AssetList.Modal
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DefaultSelect : ContentPage
	{
		private DefaultSelectVM _vm = new DefaultSelectVM();
		public DefaultSelect()
		{
			InitializeComponent();
			PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 0.42);
			BindingContext = _vm;	
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// MsgCenter runs on every appearance, including when a pushed selector modal closes.
			_vm.MsgCenter();
		}

		private async void Field_Focused(object sender, FocusEventArgs e)
		{
			var field = (CustomEntry)sender;
			// Unfocusing at once keeps the entry from taking input; the focus serves only as a
			// tap.
			field.Unfocus();
			System.Console.WriteLine(field.StyleId);
			// A selector opens only when exactly two modals are stacked, so a focus event while
			// another modal is on top does nothing.
			if(Application.Current.MainPage.Navigation.ModalStack.Count == 2)
			{
				switch (field.StyleId)
				{
					case "Location":
						await Navigation.PushModalAsync(new LocationSelect((int)CurrentModuleEnum.ProfileForm), false);
						break;
					case "Branch":
						// An ID of 0 or less counts as no location chosen, so a toast is shown
						// instead of opening the branch selector.
						if (_vm.SelectedLocationID > 0)
						{
							await Navigation.PushModalAsync(new BranchSelect((int)CurrentModuleEnum.ProfileForm, _vm.SelectedLocationID), false);
						}
						else
						{
							Toaster.ShowToast("Select location first!");
						}
						break;
					case "Area":
						if (_vm.SelectedBranchID > 0)
						{
							await Navigation.PushModalAsync(new BranchAreaSelect((int)CurrentModuleEnum.ProfileForm, _vm.SelectedBranchID), false);
						}
						else
						{
							Toaster.ShowToast("Select Branch first!");
						}
						break;
				}
			}
		}

		protected override bool OnBackButtonPressed()
        {
			Toaster.PopModal();
			// Returning true suppresses the default back handling, since the modal is already
			// popped through Toaster.
			return true;
        }
    }
}
