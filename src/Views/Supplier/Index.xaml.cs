/*
 * Code-behind for the supplier list page, which hands user actions to IndexVM. Records load once
 * the page has a positive size; that step also syncs the page-number picker and calls MsgCenter,
 * and the back button undoes the latter with UnSubMsgCenter. The page-number picker turns the
 * chosen 1-based page into an offset in FilterProp before reloading. Row taps and checkbox changes
 * go through the view model's commands.
 */
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.Supplier;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.Supplier
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Index : ContentPage
    {
        private IndexVM _vm;
        public Index()
        {
            InitializeComponent();
            _vm = new IndexVM();
            BindingContext = _vm;
        }

        private void MainPage_SizeChanged(object sender, EventArgs e)
        {
            var width = this.Width;
            var height = this.Height;

            // SizeChanged can report zero sizes before layout, so loading waits until both sides
            // are positive. Nothing stops it from running again on later size changes, and each
            // run reloads and calls MsgCenter again.
            if ((height > 0) && (width > 0))
            {
                PickerPageNumber.SelectedItem = _vm.CurrentPage;
                _vm.OnPullLoadRecords(null);
                _vm.MsgCenter();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            _vm.UnSubMsgCenter();
            // Returning false lets the default back navigation go ahead after the unsubscribe.
            return false;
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
                    // Turns the 1-based page into a 0-based index: page 1 becomes 0 and page 3
                    // becomes 2, so with PageSize 20 the offset is 2 × 20 = 40.
                    var i = (int)PickerPageNumber.SelectedItem;

                    if (i == 1)
                    {
                        i = 0;
                    }

                    if (i != 0)
                    {
                        i = i - 1;
                    }
                    _vm.FilterProp.OffSet = 0;
                    _vm.FilterProp.OffSet += (i * _vm.FilterProp.PageSize);
                    // CurrentPage keeps the 1-based value as picked, while OffSet holds the
                    // 0-based record position.
                    _vm.CurrentPage = (int)PickerPageNumber.SelectedItem;
                    await _vm.LoadRecords(null);
                }
            }
            catch (Exception x)
            {
                System.Console.WriteLine(x.Message);
            }
        }

        private void CheckAll_Checked(object sender, CheckedChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Runs on the main thread and scrolls to the last supplier. With an empty list,
                // LastOrDefault gives null.
                var x = _vm.Suppliers.LastOrDefault();

                SupplierList.ScrollTo(x, ScrollToPosition.End, false);
            });
        }

        private void CheckerBx_CheckedChanged(Object sender, CheckedChangedEventArgs e)
        {
            // The command takes one parameter, so the checkbox and its new state are packed into
            // one tuple.
            var tuple = Tuple.Create(sender as CheckBox, e.Value);

            _vm.CheckBoxCheckedCommand.Execute(tuple);
        }

        private void OnTappedListItem(object sender, EventArgs e)
        {
            _vm.TappedListViewItemCommand.Execute(sender);
        }

        private void NavButton_Clicked(object sender, EventArgs e)
        {
            // Puts the page-number picker back in line with CurrentPage after a navigation button
            // is used.
            PickerPageNumber.SelectedItem = _vm.CurrentPage;
        }
    }
}
