/*
 * Code-behind for a modal supplier picker whose module ID is set once, when the view model is
 * created. Records reload each time the page appears and whenever a page size is chosen. The
 * page-number picker converts the 1-based page into Offset before loading. IsNavigated lets one
 * page-number change skip loading: while it is non-zero, the handler only resets it to 0.
 */
using MelvaRix.ViewModels.Supplier.Modal;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.Supplier.Modal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupplierSelect : ContentPage
    {
        private SupplierSelectVM _vm;
        public SupplierSelect(int moduleID = 0)
        {
            InitializeComponent();
            PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 42);
            _vm = new SupplierSelectVM { ModuleID = moduleID };
            BindingContext = _vm;
        }

        protected override void OnAppearing()
        {
            // Runs each time the modal appears, so returning to it reloads the records.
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
            catch (Exception x)
            {
                System.Console.WriteLine(x.Message);
            }
        }

        private async void PickerPageNumber_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (PickerPageNumber.SelectedItem != null)
                {
                    // Same mapping as the list page: page 1 gives offset 0, and page 4 with
                    // PageSize 10 gives offset 30.
                    var i = (int)PickerPageNumber.SelectedItem;

                    if (i == 1)
                    {
                        i = 0;
                    }

                    if (i != 0)
                    {
                        i = i - 1;
                    }
                    _vm.Offset = 0;
                    _vm.Offset += (i * _vm.PageSize);
                    _vm.CurrentPage = (int)PickerPageNumber.SelectedItem;
                    // The flag is cleared after one skipped load, so the next page change loads
                    // normally.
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
            catch (Exception x)
            {
                System.Console.WriteLine(x.Message);
            }
        }

        private void NavButton_Clicked(object sender, EventArgs e)
        {
            PickerPageNumber.SelectedItem = _vm.CurrentPage;
        }

        private void Closebtn_Clicked(object sender, EventArgs e)
        {
            // Passing false closes the modal without animation.
            this.Navigation.PopModalAsync(false);
        }

        private void OnTappedListItem(object sender, EventArgs e)
        {
            // The tapped element is passed to the SelectedSupplier command as its parameter.
            _vm.SelectedSupplier.Execute(sender);
        }
    }
}
