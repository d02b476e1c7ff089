/*
 * Paged log viewer for one module. A page-size picker reloads from the start, and a page-number
 * picker turns the chosen page into a record offset. The nav buttons keep the picker in step with
 * the view model's current page.
 */
using MelvaRix.Utilities;
using MelvaRix.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Logs : ContentPage
    {
        private LogsVM _vm;

        public Logs(int moduleID, string title)
        {
            InitializeComponent();
            // ModuleID and ModalTitle are set before binding, so the first load already has them.
            _vm = new LogsVM { ModuleID = moduleID, ModalTitle = title };
            BindingContext = _vm;
        }

        protected override void OnAppearing()
        {
            // Reloads on every appearance, not just the first.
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
                    // For example, page 3 with PageSize 10 gives Offset 20.
                    _vm.Offset += (currentsel * _vm.PageSize);
                    _vm.CurrentPage = (int)PickerPageNumber.SelectedItem;
                    // A nonzero IsNavigated skips this load and resets the flag.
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

        private void NavButton_Clicked(object sender, EventArgs e)
        {
            // Syncs the picker to CurrentPage after a nav button changes it.
            PickerPageNumber.SelectedItem = _vm.CurrentPage;
        }
    }
}
