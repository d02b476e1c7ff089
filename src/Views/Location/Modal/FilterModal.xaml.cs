/*
 * Filter dialog drawn over a black background at 0.42 opacity, whose FilterViewModel refills the
 * location list each time the page appears. Choosing a location copies its LocationID into the
 * view model. A null selection, or one that is not a TblLocation, leaves the previous ID as it
 * was.
 */
using MelvaRix.Models.Tables;
using MelvaRix.ViewModels.Location.Modal;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.Location.Modal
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


        private void SelectedLocation(object sender, EventArgs e)
        {
            var selectedLoc = locationPicker.SelectedItem as TblLocation;
            if (selectedLoc != null)
            {
                _vm.SelectedLocationID = selectedLoc.LocationID;
            }
        }
    }
}
