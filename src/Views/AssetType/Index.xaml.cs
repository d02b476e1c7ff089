/*
 * Shows a paged list of asset types bound to an IndexVM created in the constructor, with pickers
 * for page size and page number. Loading starts in MainPage_SizeChanged once the page has a
 * positive width and height, and that handler also calls MsgCenter. The back button calls
 * UnSubMsgCenter on the same view model. A page-number change turns the chosen page into
 * FilterProp.OffSet before reloading, and checkbox and list-tap events are handed to view model
 * commands.
 */
using MelvaRix.Models.Tables;
using MelvaRix.ViewModels.AssetType;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.AssetType
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Index : ContentPage
    {
        /// <summary>
        /// The same instance is the BindingContext, so the XAML bindings and these handlers share
        /// one view model.
        /// </summary>
        private IndexVM _vm;
        public Index()
        {
            InitializeComponent();
            _vm = new IndexVM();
            BindingContext = _vm;
        }

        private void MainPage_SizeChanged(object sender, EventArgs e)
        {
            double width = this.Width;
            double height = this.Height;
            // Size events where either dimension is not yet positive are skipped, so the picker is
            // seeded and records load only once the page has real dimensions.
            if (height > 0 && width > 0)
            {
                PickerPageNumber.SelectedItem = _vm.CurrentPage;
                _vm.OnPullLoadRecords();
                _vm.MsgCenter();
            }

        }
        protected override bool OnBackButtonPressed()
        {
            _vm.UnSubMsgCenter();
            // Returning false leaves the back press unhandled here, so normal back navigation
            // still happens after the unsubscribe.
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
                    // Maps the one-based page to a zero-based index: page 1 becomes 0 and page 3
                    // becomes 2, so with PageSize 10 the offset below is 20.
                    int selectedPageNumber = (int)PickerPageNumber.SelectedItem;
                    if (selectedPageNumber == 1)
                    {
                        selectedPageNumber = 0;
                    }
                    if (selectedPageNumber != 0)
                    {
                        selectedPageNumber--;
                    }
                    _vm.FilterProp.OffSet = 0;
                    _vm.FilterProp.OffSet = _vm.FilterProp.OffSet + (selectedPageNumber * _vm.FilterProp.PageSize);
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
            // Marshalled to the main thread because ScrollTo works on the list view; it jumps
            // without animation, and lastItem is null when AssetTypes is empty.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                var lastItem = _vm.AssetTypes.LastOrDefault();
                AssetTypeList.ScrollTo(lastItem, ScrollToPosition.End, false);
            });
        }

        private void CheckerBx_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Packs the checkbox and its new checked value into one Tuple, which is the single
            // parameter the command takes.
            var gridData = Tuple.Create(sender as CheckBox, e.Value);
            _vm.CheckBoxCheckedCommand.Execute(gridData);
        }

        private void OnTappedListItem(object sender, EventArgs e)
        {
            _vm.TappedListViewItemCommand.Execute(sender);
        }
        private void NavButton_Clicked(Object sender, EventArgs e)
        {
            PickerPageNumber.SelectedItem = _vm.CurrentPage;
        }
    }
}
