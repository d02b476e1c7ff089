/*
 * Backs a filter dialog for choosing a branch and a branch area, copying the chosen IDs into the
 * bound FilterViewModel. Branches are refilled each time the page appears.
 */
using MelvaRix.Models.Tables;
using MelvaRix.ViewModels.BranchArea.Modal;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.BranchArea.Modal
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
            _vm.FillBranch();
        }

        void SelectedBranchArea(System.Object sender, System.EventArgs e)
        {
            // Pattern matching ignores a null or other-typed selection, so the previously stored
            // ID stays.
            if(branchAreaPicker.SelectedItem is TblBranchArea selecteddata)
            {
                _vm.SelectedBranchAreaID = selecteddata.BranchAreaID;
            }
        }

        void SelectedBranch(System.Object sender, System.EventArgs e)
        {
            if (branchPicker.SelectedItem is TblBranch selecteddata)
            {
                _vm.SelectedBranchID = selecteddata.BranchID;
            }
        }
    }
}
