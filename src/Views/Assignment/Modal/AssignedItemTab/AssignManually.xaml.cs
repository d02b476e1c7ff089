/*
 * A modal for choosing assets either to assign to an assignee or to replace existing ones, driven
 * by an AssignManuallyVM. The constructor fills the view model's title, assignee and optional list
 * of IDs to replace from its arguments. It keeps the request type so the save command receives it
 * later. Records load on every appearance and after a page-size change, and a page-size change
 * first copies the picked size into PageSize. Page-number changes compute Offset from a one-based
 * page. Saving goes ahead only when at least one asset is selected.
 */
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.Assignment.Modal.AssignedItemTab;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.Assignment.Modal.AssignedItemTab
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssignManually : ContentPage
    {
        int _requestType;
        AssignManuallyVM _vm;
        /// <summary>
        /// requestType 0 gives the title Assign Assets and any other value gives Replace Assets;
        /// the same number is later passed unchanged to SaveDataCommand.
        /// </summary>
        public AssignManually(int requestType, TblAssetAssign assignee, List<int> toReplaceIds)
        {
            _requestType = requestType;
            _vm = new AssignManuallyVM();
            _vm.ModalTitle = requestType == 0 ? "Assign Assets" : "Replace Assets";
            _vm.CurrentAssignee = assignee;
            // A null list leaves ToReplaceAssetID at whatever value the view model starts with.
            if (toReplaceIds != null)
            {
                _vm.ToReplaceAssetID = toReplaceIds;
            }
            InitializeComponent();
            BindingContext = _vm;
        }
        void Runnable()
        {
            _vm.OnPullLoadRecords();
            System.Console.WriteLine(_vm.AssetList);
        }
        void ProcessRequest_Clicked(object sender, EventArgs e)
        {
            // Guards the save: with an empty selection only a toast is shown and the command does
            // not run.
            if (_vm.SelectedAssets.Count > 0)
            {
                _vm.SaveDataCommand.Execute(_requestType);
            }
            else
            {
                Toaster.ShowToast("No item(s) selected.");
            }
        }
        protected override void OnAppearing()
        {
            _vm.OnPullLoadRecords();
        }
        private void PickerPageSize_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (PickerPageSize.SelectedItem != null)
                {
                    // This is an unboxing cast, so a selected item that is not an int throws, and
                    // the catch below only logs the message.
                    _vm.PageSize = (int)PickerPageSize.SelectedItem;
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
                    // Page 2 gives index 1, so with PageSize 20 Offset is 20; page 1 gives Offset
                    // 0.
                    int selectedPageNumber = (int)PickerPageNumber.SelectedItem;

                    if (selectedPageNumber == 1)
                    {
                        selectedPageNumber = 0;
                    }

                    if (selectedPageNumber != 0)
                    {
                        selectedPageNumber--;
                    }

                    _vm.Offset = 0;
                    _vm.Offset = _vm.Offset + (selectedPageNumber * _vm.PageSize);
                    _vm.CurrentPage = (int)PickerPageNumber.SelectedItem;
                    // A nonzero IsNavigated skips exactly one reload and then resets itself to 0.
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
                Console.WriteLine(ex.Message);
            }
        }

        private void OnTappedListItem(object sender, EventArgs e)
        {
            _vm.TappedListViewItemCommand.Execute(sender);
        }

        private void CheckAll_Checked(object sender, CheckedChangedEventArgs e)
        {
            // Marshalled to the main thread for the ScrollTo call, which targets the last loaded
            // asset without animation.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                var lastItem = _vm.AssetList.LastOrDefault();
                AssetList.ScrollTo(lastItem, ScrollToPosition.End, false);
            });
        }
        private void CheckerBx_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var gridData = Tuple.Create(sender as CheckBox, e.Value);
            _vm.CheckBoxCheckedCommand.Execute(gridData);
        }
        void NavButton_Clicked(Object sender, EventArgs e)
        {
            PickerPageNumber.SelectedItem = _vm.CurrentPage;
        }
    }
}
