/*
 * Modal for creating or editing an asset type. A null argument means new; otherwise the argument
 * is cast to TblAssetType, loaded into the view model, and the title changes.
 */
using System;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.AssetType.Modal;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.AssetType.Modal
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RegisterOrEdit : ContentPage
	{
		private RegisterVM _vm = new RegisterVM();
		public RegisterOrEdit(object obj = null)
		{
			InitializeComponent();
			PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 42);
			BindingContext = _vm;
			_vm.ModalTitle = "New Asset Type";
			if (obj != null)
			{
				_vm.ModalTitle = "Edit Asset Type";
				// The cast throws InvalidCastException if a non-null argument is not a
				// TblAssetType.
				_vm.CurrentSelectedData = (TblAssetType)obj;
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}
	}
}
