/*
 * Code-behind for a paged assignee list. It builds and binds its view model, subscribes that view
 * model to messages, and unsubscribes when the back button is pressed. Picker handlers compute the
 * record offset and either load a page or skip a load flagged by IsNavigated. Checkbox, tap and
 * check-all events are passed to view model commands or scroll the list.
 */
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.Assignment;
using MelvaRix.Views.Assignment.Modal.AssignedItemTab;
using MelvaRix.Views.Assignment.Modal.AssigneeTab;
using MelvaRix.Views.Personnel.Modal;
using CustomRenderer;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.Assignment
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IndexAssigneeList : ContentPage
    {
        IndexAssigneeListVM _vm;

        public IndexAssigneeList()
        {
            _vm = new IndexAssigneeListVM();
            InitializeComponent();
            BindingContext = _vm; // binding PickerPageSize loads the first page
            // Subscribes after binding. OnBackButtonPressed calls UnSubMsgCenter to undo this.
            _vm.MsgCenter();
        }

        protected override bool OnBackButtonPressed()
        {
            _vm.UnSubMsgCenter();
            // Returning false lets the default back navigation go ahead after unsubscribing.
            return false;
        }
        private void PickerPageSize_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Reloads only when a page size is actually selected.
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
                    // Maps the 1-based page to a zero-based index. Page 1 and page 2 both give 0
                    // and 1 in turn. With PageSize 25, page 4 gives an Offset of 75.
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

                    // A nonzero IsNavigated skips this load once, and resetting it to 0 restores
                    // normal loading.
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

                System.Console.WriteLine(ex.Message);
            }

        }

        private void CheckAll_Checked(object sender, CheckedChangedEventArgs e)
        {
            // Runs on the main thread and scrolls to the last assignee, which is null when the
            // list is empty.
            Device.BeginInvokeOnMainThread(() =>
            {
                var lastItem = _vm.AssigneeList.LastOrDefault();
                AssigneeList.ScrollTo(lastItem, ScrollToPosition.End, false);
            });
        }

        private void CheckerBx_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Packs the checkbox and its value into a tuple, the parameter the command receives.
            var param = Tuple.Create(sender as CheckBox, e.Value);
            _vm.CheckBoxCheckedCommand.Execute(param);
        }

        void OnTappedListItem(object sender, EventArgs e)
        {
            _vm.TappedListViewItemCommand.Execute(sender);
        }

        void NavButton_Clicked(object sender, EventArgs e)
        {
            // Syncs the page picker's selection with CurrentPage.
            PickerPageNumber.SelectedItem = _vm.CurrentPage;
        }


    }
}
