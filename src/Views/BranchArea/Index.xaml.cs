/*
 * Lists branch areas in pages with checkboxes, bound to IndexVM, whose FilterProp holds the offset
 * and page size. Loading and message subscription start once the page has a real size, and a back
 * press removes the subscriptions. Page-size changes reload through OnPullLoadRecords, and
 * page-number picks set the offset and load. Checkbox changes, row taps and check-all scrolling go
 * to view model commands on the main thread.
 */
using MelvaRix.ViewModels.BranchArea;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.BranchArea
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Index : ContentPage
    {
        IndexVM _vm;
        public Index()
        {
            InitializeComponent();
            _vm = new IndexVM();
            BindingContext = _vm;
        }
        private void MainPage_SizeChanged(object sender, EventArgs e)
        {
            var deviceWidth = Width;
            var deviceHeight = Height;



            // Size events can arrive with zero or negative dimensions before layout, and the work
            // waits for a real size. It runs again on each later size change.
            if (deviceHeight > 0 && deviceWidth > 0)
            {
                PickerPageNumber.SelectedItem = _vm.CurrentPage;
                _vm.OnPullLoadRecords();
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
                    // Converts the 1-based page to an offset, for example page 4 with PageSize 25
                    // gives 3 * 25 = 75. Unlike the select modals, every page choice reloads.
                    var selectedvalue = (int)PickerPageNumber.SelectedItem;
                    if (selectedvalue == 1)
                    {
                        selectedvalue = 0;
                    }
                    if (selectedvalue != 0)
                    {
                        selectedvalue = selectedvalue - 1;
                    }
                    // Resetting to 0 before adding means the result is only the new offset, not
                    // the old one plus it.
                    _vm.FilterProp.OffSet = 0;
                    _vm.FilterProp.OffSet += (selectedvalue * _vm.FilterProp.PageSize);
                    _vm.CurrentPage = (int)PickerPageNumber.SelectedItem;
                    await _vm.LoadRecords();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }
        private void CheckAll_Checked(object sender, CheckedChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // On an empty list lastItem is null.
                var lastItem = _vm.BranchAreas.LastOrDefault();
                BranchArea.ScrollTo(lastItem, ScrollToPosition.End, false);
            });
        }


        private void CheckerBx_CheckChanged(object sender, CheckedChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The command gets the checkbox together with its new checked state as one Tuple.
                var unit = Tuple.Create(sender as CheckBox, e.Value);
                _vm.CheckBoxCheckedCommand.Execute(unit);

            });
        }

        void OnTappedListItem(System.Object sender, System.EventArgs e)
        {
            _vm.TappedListViewItemCommand.Execute(sender);
        }

        /// <summary>
        /// Sets the picker to the view model's current page, which can raise
        /// PickerPageNumber_Clicked and so load that page.
        /// </summary>
        void NavButton_Clicked(System.Object sender, System.EventArgs e)
        {
            PickerPageNumber.SelectedItem = _vm.CurrentPage;
        }
    }
}
