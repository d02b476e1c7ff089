/*
 * Code-behind for a modal that lists asset conditions page by page for selection, backed by
 * ConditionSelectVM, which is given the calling module's ID. Records load each time the page
 * appears and when a page size is picked. A page-number change converts the page into an Offset
 * and loads, unless the view model's IsNavigated flag is set. A tapped row goes to the
 * SelectedAssetCondition command, and the close button pops the modal.
 */
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.AssetCondition.Modal;
using MelvaRix.ViewModels.BranchArea.Modal;
using MelvaRix.Views.BranchArea.Modal;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.AssetCondition.Modal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConditionSelect : ContentPage
    {
        private ConditionSelectVM _vm;
        public ConditionSelect(int moduleID = 0)
        {
            InitializeComponent();
            // All-integer arguments, so the alpha is on the 0–255 scale, giving a mostly
            // transparent black backdrop.
            PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 42);
            _vm = new ConditionSelectVM { ModuleID = moduleID };
            BindingContext = _vm;
        }

        protected override void OnAppearing()
        {
            _vm.OnPullLoadRecords(null);
        }

        private void PickerPageSize_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (PickerPageSize.SelectedItem != null)
                {
                    _vm.OnPullLoadRecords(null);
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
                    // Same page-to-offset rule as the list page: page 2 with PageSize 10 gives x =
                    // 1 and Offset 10.
                    var x = (int)PickerPageNumber.SelectedItem;

                    if (x == 1) x = 0;
                    if (x != 0) x--;

                    _vm.Offset = 0;

                    _vm.Offset += x * _vm.PageSize;
                    _vm.CurrentPage = (int)PickerPageNumber.SelectedItem;

                    // A nonzero IsNavigated absorbs one picker change without loading and clears
                    // the flag, so the next change loads again.
                    if (_vm.IsNavigated == 0)
                    {
                        await _vm.LoadRecords(null);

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

        private void NavButton_Clicked(object sender, EventArgs e)
        {
            PickerPageNumber.SelectedItem = _vm.CurrentPage;
        }

        private void Closebtn_Clicked(object sender, EventArgs e)
        {
            // Pops without animation; the returned task is not awaited.
            Navigation.PopModalAsync(false);
        }

        private void OnTappedListItem(object sender, EventArgs e)
        {
            _vm.SelectedAssetCondition.Execute(sender);
        }
    }
}
