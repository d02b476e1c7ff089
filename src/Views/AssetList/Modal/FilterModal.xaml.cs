/*
 * Filter modal for the asset list. Location choices are filled each time it appears, and the
 * picker handlers copy the chosen location and branch IDs into FilterViewModel.
 */
using System;
using System.CodeDom.Compiler;
using MelvaRix.Models.Tables;
using MelvaRix.ViewModels.AssetList.Modal;
using CustomRenderer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.AssetList.Modal
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FilterModal : ContentPage
	{
		private FilterViewModel _vm = new FilterViewModel();
		public FilterModal()
		{
			InitializeComponent();
			BackgroundColor = Color.FromRgba(0, 0, 0, 0.42);
			BindingContext = _vm;

		}

		protected override void OnAppearing()
        {
            base.OnAppearing();
			_vm.FillLocation();
		}

        private void SelectedBranch(object sender, EventArgs e)
		{
			var branch = branchPicker.SelectedItem as TblBranch;
			// A null or non-branch selection leaves the previously stored SelectedBranchID
			// unchanged.
			if(branch != null)
            {
				_vm.SelectedBranchID = branch.BranchID;
            }
		}

        private void SelectedLocation(object sender, EventArgs e)
		{
			var location = locationPicker.SelectedItem as TblLocation;
			if (location != null)
			{
				// As with branches, the ID is updated only when the picker holds a TblLocation.
				_vm.SelectedLocationID = location.LocationID;
			}
		}
	}
}
