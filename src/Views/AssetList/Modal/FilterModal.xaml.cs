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
			var picker = branchPicker.SelectedItem as TblBranch;
			if(picker != null)
            {
				_vm.SelectedBranchID = picker.BranchID;
            }
		}

        private void SelectedLocation(object sender, EventArgs e)
		{
			var picker = locationPicker.SelectedItem as TblLocation;
			if (picker != null)
			{
				_vm.SelectedLocationID = picker.LocationID;
			}
		}
	}
}
