/*
 * Modal that loads the asset-list column settings into GridEditVM each time it appears.
 */
using System;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.ViewModels.AssetList.Modal;
using MelvaRix.Views.Location.Modal;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.AssetList.Modal
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GridEdit : ContentPage
	{
		private GridEditVM _vm = new GridEditVM();
		public GridEdit()
		{
			InitializeComponent();
			PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 42);
			BindingContext = _vm;
		}

		protected override void OnAppearing()
        {
            base.OnAppearing();
			// Reloading on every appearance refreshes the columns whenever the modal is shown
			// again.
			_vm.GetAssetListColumn();
		}

		private void OnTappedListItem(object sender, EventArgs e)
		{

		}
	}
}
