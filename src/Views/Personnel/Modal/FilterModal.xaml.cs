/*
 * Code-behind for a semi-transparent personnel filter modal bound to FilterViewModel, which
 * refills its location list each time the modal appears.
 */
using System.Runtime.CompilerServices;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelvaRix.ViewModels.Personnel.Modal;
using MelvaRix.Models.Tables;

namespace MelvaRix.Views.Personnel.Modal
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FilterModal : ContentPage
	{
		private FilterViewModel _vm = new FilterViewModel();

		public FilterModal()
		{
			this.InitializeComponent();
			base.BackgroundColor = Color.FromRgba(0.0, 0.0, 0.0, 0.42);
			this.BindingContext = this._vm;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			this._vm.FillLocation();
		}

		private void SelectedLocation(object sender, EventArgs e)
		{
			TblLocation tblLocation = this.locationPicker.SelectedItem as TblLocation;
			// Only a picked TblLocation updates SelectedLocationID; a null or other item keeps the
			// previous value.
			if (tblLocation != null)
			{
				this._vm.SelectedLocationID = tblLocation.LocationID;
			}
		}
	}
}
