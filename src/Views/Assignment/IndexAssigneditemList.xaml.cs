/*
 * Code-behind for a paged assigned-item list. It creates its view model before
 * InitializeComponent, binds it, and passes picker changes, checkbox changes and taps to the view
 * model's load methods and commands. The paging state (Offset, PageSize, CurrentPage and
 * IsNavigated) lives in the view model and is written here before each load. Appearing reloads the
 * records. Disappearing flags a reload and resets to page 1, so each visit starts from the first
 * page.
 */
using MelvaRix.ViewModels.Assignment;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.Views.Assignment.Modal.AssignedItemTab;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CustomRenderer;
using Newtonsoft.Json;
using System.IO;

namespace MelvaRix.Views.Assignment
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IndexAssigneditemList : ContentPage
    {
        /// <summary>
        /// Created in the constructor before the XAML loads, and used by every handler below.
        /// </summary>
        IndexAssignedItemListVM _vm;

        public IndexAssigneditemList()
        {
            _vm = new IndexAssignedItemListVM();
            InitializeComponent();
            BindingContext = _vm;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _vm.OnPullLoadRecords(null);

        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Rewinds to page 1 so that the next OnAppearing load starts at the first page.
            _vm.ShouldReloadPage = true;
            _vm.CurrentPage = 1;
        }

        private void PickerPageSize_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A null selection means nothing is picked yet, so no reload runs.
                if (PickerPageSize.SelectedItem != null)
                {
                    _vm.OnPullLoadRecords(null);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        private async void PickerPageNumber_Clicked(object sender, EventArgs e)
        {

            try
            {
                if (PickerPageNumber.SelectedItem != null)
                {
                    // Turns the 1-based page into a zero-based index: page 1 becomes 0, and page n
                    // becomes n - 1. With PageSize 10, page 3 gives an Offset of 20.
                    int n = (int)PickerPageNumber.SelectedItem;

                    if (n == 1)
                    {
                        n = 0;
                    }

                    if (n != 0)
                    {
                        n -= 1;
                    }

                    _vm.Offset = 0;
                    _vm.Offset += (n * _vm.PageSize);
                    _vm.CurrentPage = (int)PickerPageNumber.SelectedItem;

                    // A nonzero IsNavigated skips this fetch. It is then cleared so that the next
                    // change loads normally.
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
                System.Console.WriteLine(ex.Message);
            }

        }

        private void CheckAll_Checked(object sender, CheckedChangedEventArgs e)
        {
            // Scrolls to the last row on the main thread after a check-all. On an empty list,
            // lastItem is null.
            Device.BeginInvokeOnMainThread(() =>
            {
                var lastItem = _vm.AssigneeDetailsList.LastOrDefault();
                AssigneeDetailsList.ScrollTo(lastItem, ScrollToPosition.End, false);
            });
        }

        private void CheckerBx_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // The checkbox and its new state travel to the command as one tuple.
            var param = Tuple.Create(sender as CheckBox, e.Value);
            _vm.CheckBoxCheckedCommand.Execute(param);
        }

        void OnTappedListItem(object sender, EventArgs e)
        {
            _vm.TappedListViewItemCommand.Execute(sender);
        }

        void NavButton_Clicked(object sender, EventArgs e)
        {
            // Copies the view model's CurrentPage back into the page picker's selection.
            PickerPageNumber.SelectedItem = _vm.CurrentPage;
        }

    }
}
