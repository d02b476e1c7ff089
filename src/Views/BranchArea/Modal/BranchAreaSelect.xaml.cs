/*
 * Shows a paged, selectable list of branch areas for one module and branch as a modal, bound to
 * BranchAreaSelectVM. Each appearance and each page-size change reload from the start. A
 * page-number pick sets Offset and CurrentPage and then loads, unless the one-shot IsNavigated
 * flag is set. A tapped row goes to the SelectedBranchArea command, and the close button pops the
 * modal.
 */
using MelvaRix.ViewModels.BranchArea.Modal;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.BranchArea.Modal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BranchAreaSelect : ContentPage
    {
        BranchAreaSelectVM _vm;
        public BranchAreaSelect(int moduleID, int branchID)
        {
            InitializeComponent();
            PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 42);
            // Both IDs are set on the view model before the first load in OnAppearing, which uses
            // them.
            _vm = new BranchAreaSelectVM { ModuleID = moduleID, BranchID = branchID };
            BindingContext = _vm;
        }
        protected override void OnAppearing()
        {
            _vm.OnPullLoadRecords();
        }
        private void PickerPageSize_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (PickerPageSize.SelectedItem != null)
                {
                    _vm.OnPullLoadRecords();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        private async void PickerPageNumber_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (PickerPageNumber.SelectedItem != null)
                {
                    // A 1-based page becomes an offset, for example page 2 with PageSize 20 gives
                    // 1 * 20 = 20, and page 1 gives 0.
                    var selectedvalue = (int)PickerPageNumber.SelectedItem;
                    if (selectedvalue == 1)
                    {
                        selectedvalue = 0;
                    }
                    if (selectedvalue != 0)
                    {
                        selectedvalue = selectedvalue - 1;
                    }
                    _vm.Offset = 0;
                    _vm.Offset = (selectedvalue * _vm.PageSize);
                    _vm.CurrentPage = (int)PickerPageNumber.SelectedItem;
                    // When IsNavigated is nonzero the page number is stored but the reload is
                    // skipped once, and resetting it to 0 makes the next pick load.
                    if (_vm.IsNavigated == 0)
                    {
                        await _vm.LoadRecords();
                    }
                    else
                    {
                        _vm.IsNavigated = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        void NavButton_Clicked(System.Object sender, System.EventArgs e)
        {
            PickerPageNumber.SelectedItem = _vm.CurrentPage;
        }
        private void Closebtn_Clicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync(false);
        }
        void OnTappedListItem(System.Object sender, System.EventArgs e)
        {
            _vm.SelectedBranchArea.Execute(sender);
        }
    }
}
