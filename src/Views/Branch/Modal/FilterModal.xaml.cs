/*
 * Backs a filter dialog where the user picks a location and a branch, and copies the chosen IDs
 * into the bound FilterViewModel. Locations are filled each time the page appears.
 */
using MelvaRix.Models.Tables;
using MelvaRix.ViewModels.Branch.Modal;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.Branch.Modal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilterModal : ContentPage
    {
        FilterViewModel _vm = new FilterViewModel();
        public FilterModal()
        {
            InitializeComponent();
            BackgroundColor = Color.FromRgba(0, 0, 0, .42);
            BindingContext = _vm;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.FillLocation();
        }

        void SelectedBranch(System.Object sender, System.EventArgs e)
        {
            // The type check also skips a null selection, so a cleared picker keeps the last
            // chosen branch ID.
            if(branchPicker.SelectedItem is TblBranch selecteddata)
            {
                _vm.SelectedBranchID = selecteddata.BranchID;
            }
        }
        void SelectedLocation(System.Object sender, System.EventArgs e)
        {
            if (locationPicker.SelectedItem is TblLocation selecteddata)
            {
                _vm.SelectedLocationID = selecteddata.LocationID;
            }
        }
    }
}
