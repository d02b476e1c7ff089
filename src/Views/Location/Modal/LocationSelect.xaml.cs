/*
 * Modal picker for a location, whose LocationSelectVM is given a ModuleID and loads records each
 * time the page appears. It has page-size and page-number pickers like the list pages, a close
 * button and a tap that selects a location through a view-model command.
 */
using MelvaRix.ViewModels.Location.Modal;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.Location.Modal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationSelect : ContentPage
    {
        private LocationSelectVM _vm;
        /// <summary>
        /// moduleID defaults to 0 and is set on the view model before it becomes the binding
        /// context.
        /// </summary>
        public LocationSelect(int moduleID = 0)
        {
            InitializeComponent();
            PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 42);
            _vm = new LocationSelectVM { ModuleID = moduleID };
            BindingContext = _vm;
        }
        protected override void OnAppearing()
        {
            _vm.OnPullLoadRecords(null);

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
        /// Same 1-based-to-offset conversion as the list pages, but the offset is multiplied by the
        /// view model's own PageSize rather than FilterProp.PageSize. For example, page 2 with
        /// PageSize 25 gives an offset of 25.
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

                    _vm.FilterProp.OffSet += (recordIndex * _vm.PageSize);

                    _vm.CurrentPage = (int)PickerPageNumber.SelectedItem;
                    await _vm.LoadRecords(null);
                }
            }
            catch (System.Exception s)
            {
                Console.WriteLine(s.Message);
            }
        }

        private void NavButton_Clicked(object sender, EventArgs e)
        {
            PickerPageNumber.SelectedItem = _vm.CurrentPage;
        }

        /// <summary>
        /// Closes the modal without animation and does not await the result.
        /// </summary>
        private void Closebtn_Clicked(object sender, EventArgs e)
        {
            this.Navigation.PopModalAsync(false);
        }

        /// <summary>
        /// The tapped element itself becomes the command parameter.
        /// </summary>
        private void OnTappedListItem(object sender, EventArgs e)
        {
            _vm.SelectedLocation.Execute(sender);
        }
    }
}
