/*
 * Code-behind for a date-range filter modal bound to FilterViewModel. Both pickers start at the
 * view model's dates and cannot go past today, and the chosen dates are written back to the view
 * model.
 */
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels;
using MelvaRix.ViewModels.AssetCondition.Modal;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.AssetCondition.Modal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilterModal : ContentPage
    {
        private FilterViewModel _vm = new FilterViewModel();

        public FilterModal()
        {
            InitializeComponent();

            this.BackgroundColor = Color.FromRgba(0, 0, 0, 0.42);
            BindingContext = _vm;

            toDatePicker.Date = _vm.ToDate;
            toDatePicker.MaximumDate = DateTime.Today;

            fromDatePicker.Date = _vm.FromDate;
            fromDatePicker.MaximumDate = DateTime.Today;
        }

        public void FromDateSelected(object sender, DateChangedEventArgs e)
        {
            // A from-date later than today is rejected: the picker and view model keep the old
            // date, the to-date is disabled and a toast is shown. A valid date enables the
            // to-date.
            if (e.NewDate <= DateTime.Today)
            {
                _vm.FromDate = e.NewDate.Date;
                _vm.IsDateToEnabled = true;
            }
            else
            {
                fromDatePicker.Date = e.OldDate.Date;
                _vm.FromDate = e.OldDate.Date;
                _vm.IsDateToEnabled = false;
                Toaster.ShowToast("Invalid Date!");
            }
        }

        public void ToDateSelected(object sender, DateChangedEventArgs e)
        {
            _vm.ToDate = e.NewDate.Date;
        }
    }
}
