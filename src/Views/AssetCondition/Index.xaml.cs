/*
 * Code-behind for a paged list of asset conditions that hands most work to IndexVM, which is the
 * binding context. Once the page has a positive size, it syncs the page picker, loads records and
 * subscribes to messages, and the back button unsubscribes. A page-number change turns the chosen
 * page into a record offset in FilterProp before loading. Checkbox and tap events go to view-model
 * commands.
 */
using MelvaRix.Models.Tables;
using MelvaRix.ViewModels.AssetCondition;
using MelvaRix.Views.AssetCondition.Modal;
using MelvaRix.Views.AssetList.Modal;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Picker = Xamarin.Forms.Picker;

namespace MelvaRix.Views.AssetCondition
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
        /// Width and Height are not positive until layout has run, so loading waits for a real
        /// size. MsgCenter is called each time this handler passes that check.
        /// </summary>
        private void MainPage_SizeChanged(object sender, EventArgs e)
        {
            var w = this.Width;
            var h = this.Height;

            if (h > 0 && w > 0)
            {
                PickerPageNumber.SelectedItem = _vm.CurrentPage;
                _vm.OnPullLoadRecords(null);
                _vm.MsgCenter();
            }
        }

        /// <summary>
        /// Unsubscribes first, then returns false so the platform's default back navigation still
        /// runs.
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
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Turns the 1-based page into a zero-based offset: page 1 or 0 gives offset 0, and page 3
        /// with PageSize 20 gives x = 2 and OffSet 40.
        /// </summary>
        private async void PickerPageNumber_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (PickerPageNumber.SelectedItem != null)
                {
                    var x = (int)PickerPageNumber.SelectedItem;

                    if (x == 1) x= 0;
                    if (x != 0) x--;

                    // Reset first, because the next line adds to OffSet instead of assigning it.
                    _vm.FilterProp.OffSet = 0;

                    _vm.FilterProp.OffSet += x * _vm.FilterProp.PageSize;
                    _vm.CurrentPage = (int)PickerPageNumber.SelectedItem;
                    await _vm.LoadRecords(null);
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
                // Runs on the main thread so the list scroll happens on the UI thread; with an
                // empty collection lastItem is null.
                var lastItem = _vm.AssetConditions.LastOrDefault();
                AssetConditionList.ScrollTo(lastItem, ScrollToPosition.End, false);
            });
        }

        private void CheckerBx_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // The command receives the checkbox itself and its new checked state together as one
            // tuple.
            var parms = new Tuple<Xamarin.Forms.CheckBox, bool>(sender as Xamarin.Forms.CheckBox, e.Value);
            _vm.CheckBoxCheckedCommand.Execute(parms);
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
