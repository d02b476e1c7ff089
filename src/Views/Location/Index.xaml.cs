/*
 * Code-behind for the paged location list, bound to an IndexVM that holds the locations, the
 * paging filter and the commands. A positive page size triggers the picker sync, the first load
 * and the message subscription, and the back button undoes the subscription. Page-size and
 * page-number pickers reload records, checkbox changes and taps go to view-model commands, and
 * "check all" scrolls the list to its last item.
 */
using MelvaRix.Models.Tables;
using MelvaRix.ViewModels.Location;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.Location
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
        /// <summary>
        /// Any size change with a positive width and height runs all three steps again, not just
        /// the first one.
        /// </summary>
        private void MainPage_SizeChanged(object sender, EventArgs e)
        {
            var width = Width;
            var height = Height;

            if (height > 0 && width > 0)
            {
                PickerPageNumber.SelectedItem = _vm.CurrentPage;
                _vm.OnPullLoadRecords(null);
                _vm.MsgCenter();
            }
                
        }
        /// <summary>
        /// Unsubscribes before returning false, so the default back navigation still happens.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            _vm.UnSubMsgCenter();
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
            catch (System.Exception s)
            {
                Console.WriteLine(s.Message);
            }
        }

        /// <summary>
        /// Offset is (page - 1) * FilterProp.PageSize, with page 1 giving 0. For example, page 4
        /// with PageSize 10 gives an offset of 30. Exceptions are only written to the console.
        /// </summary>
        private async void PickerPageNumber_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (PickerPageNumber.SelectedItem != null)
                {
                    var recordIndex = (int)PickerPageNumber.SelectedItem;
                    if (recordIndex == 1)
                        recordIndex = 0;

                    if (recordIndex != 0)
                        recordIndex = recordIndex - 1;

                    _vm.FilterProp.OffSet = 0;

                    _vm.FilterProp.OffSet += (recordIndex * _vm.FilterProp.PageSize);

                    _vm.CurrentPage = (int)PickerPageNumber.SelectedItem;
                    await _vm.LoadRecords(null);
                }
            }
            catch (System.Exception s)
            {
                Console.WriteLine(s.Message);
            }
        }

        /// <summary>
        /// Runs on the main thread and scrolls to the last location without animation. The target
        /// is null when Locations is empty.
        /// </summary>
        private void CheckAll_Checked(object sender, CheckedChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var LastItm = _vm.Locations.LastOrDefault();
                LocationList.ScrollTo(LastItm, ScrollToPosition.MakeVisible, false);
            });
            
        }

        /// <summary>
        /// Unlike the checkbox handler in the branch list, this one runs the command at once on the
        /// calling thread and does not queue it through the main thread.
        /// </summary>
        private void CheckerBx_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var param = Tuple.Create(sender as CheckBox, e.Value);
            _vm.CheckBoxCheckedCommand.Execute(param);
        }

        private void OnTappedListItem(object sender, EventArgs e)
        {
            _vm.TappedListViewItemCommand.Execute(sender);
        }

        private void NavButton_Clicked(object sender, EventArgs e)
        {
            PickerPageNumber.SelectedItem = _vm.CurrentPage;
        }
    }
}
