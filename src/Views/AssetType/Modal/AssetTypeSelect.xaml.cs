/*
 * A modal picker of asset types for one module, backed by an AssetTypeSelectVM created along with
 * the page. Records load each time the page appears and again when the page size changes. A
 * page-number change turns the chosen page into Offset and CurrentPage, then loads unless the view
 * model's IsNavigated flag asks to skip one reload. Tapping a row runs the SelectedAssetType
 * command, and the close button pops the modal.
 */
using MelvaRix.Models.Tables;
using MelvaRix.ViewModels.AssetType.Modal;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.AssetType.Modal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssetTypeSelect : ContentPage
    {
        AssetTypeSelectVM _vm = new AssetTypeSelectVM();

        /// <summary>
        /// moduleID defaults to 0 and is stored on the view model before BindingContext is set.
        /// </summary>
        public AssetTypeSelect(int moduleID = 0)
        {
            InitializeComponent();
            PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 42);
            _vm.ModuleID = moduleID;
            BindingContext = _vm;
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
                    // Page 1 yields index 0 and page 4 yields 3, so with PageSize 25 Offset
                    // becomes 75.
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
                    // IsNavigated works as a one-shot flag: when it is nonzero, this change skips
                    // LoadRecords and clears the flag back to 0, so only a later change reloads.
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
        void NavButton_Clicked(Object sender, EventArgs e)
        {
            PickerPageNumber.SelectedItem = _vm.CurrentPage;
        }

        void Closebtn_Clicked(System.Object sender, System.EventArgs e)
        {
            // Pops without animation and does not await the returned task.
            Navigation.PopModalAsync(false);
        }
        private void OnTappedListItem(object sender, EventArgs e)
        {
            _vm.SelectedAssetType.Execute(sender);
        }
    }
}
