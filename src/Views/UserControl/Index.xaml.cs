/*
 * Paged list of user accounts with checkboxes. The first real layout loads records and subscribes
 * to messages, and Back unsubscribes. Picker handlers turn the chosen page into an offset, and
 * checkbox and tap events are forwarded to view-model commands.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelvaRix.Models.Tables;
using MelvaRix.Models;
using MelvaRix.ViewModels.UserControl;


namespace MelvaRix.Views.UserControl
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
            double width = Width;
            double height = Height;
            // SizeChanged can fire before layout with zero or negative size. Work waits for a
            // positive size. It runs again on every later size change, including the MsgCenter
            // subscription.
            if (height > 0 && width > 0)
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
            catch (Exception es)
            {
                Console.WriteLine(es.Message);
            }
        }

        private async void PickerPageNumber_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (PickerPageNumber.SelectedItem != null)
                {
                    var currentsel = (int)PickerPageNumber.SelectedItem;
                    // Pages are 1-based. Page 1 maps to 0, and page n maps to n − 1.
                    if (currentsel == 1) { currentsel = 0; }
                    if (currentsel != 0) { currentsel = (currentsel - 1); }

                    _vm.Offset = 0;
                    // For example, page 4 with PageSize 25 gives Offset 75.
                    _vm.Offset += (currentsel * _vm.PageSize);
                    _vm.CurrentPage = (int)PickerPageNumber.SelectedItem;
                    // A nonzero IsNavigated marks a navigation that has already been handled. The
                    // load is skipped and the flag cleared.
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

        private void CheckAll_Checked(object sender, CheckedChangedEventArgs e)
        {
            // Queued on the main thread so the scroll happens after the checkbox change has been
            // processed.
            Device.BeginInvokeOnMainThread(() =>
            {
                // On an empty Users list this is null, and ScrollTo receives null.
                TblUserAccount last = _vm.Users.LastOrDefault();
                UsersList.ScrollTo(last, ScrollToPosition.End, false);
            });
        }

        private void CheckerBx_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // The command gets both the CheckBox and its new state. A non-CheckBox sender gives a
            // null first item.
            Tuple<CheckBox, bool> data = Tuple.Create(sender as CheckBox, e.Value);
            _vm.CheckBoxCheckedCommand.Execute(data);
        }

        private void OnTappedListItem(object sender, EventArgs e)
        {
            // Passes the tapped view itself, not its item.
            _vm.TappedListViewItemCommand.Execute(sender);
        }

        private void NavButton_Clicked(object sender, EventArgs e)
        {
            PickerPageNumber.SelectedItem = _vm.CurrentPage;
        }

    }
}
