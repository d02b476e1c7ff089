/*
 * A modal that shows one assignment detail and lets the user pick its return date. Focusing the
 * date entry drops its focus and opens a hidden DatePicker instead. When that picker loses focus,
 * its date is written back to the entry text and to the view model, and the picker is hidden
 * again.
 */
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.Assignment.Modal.AssignedItemTab;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.Assignment.Modal.AssignedItemTab
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReturnSingle : ContentPage
    {
        ReturnSingleVM _vm = new ReturnSingleVM();

        public ReturnSingle(object obj)
        {
            InitializeComponent();
            BindingContext = _vm;
            PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 0.42);
            // The argument must be a TblAssetAssignDetails or this cast throws. A null ReturnDate
            // shows the text Select Date, and any other value is shown as yyyy-MM-dd.
            _vm.CurrentSelectedData = (TblAssetAssignDetails)obj;
            _vm.ModalTitle = "Assign Details";
            _vm.ReturnedDateText = _vm.CurrentSelectedData.ReturnDate?.ToString("yyyy-MM-dd") ?? "Select Date";
        }
        private void ReturnDateEnt_Focused(object sender, EventArgs e)
        {
            ReturnDateEnt.Unfocus();
            ReturnDate.IsVisible = true;
            ReturnDate.Focus();
        }
        private void DatePickerUnfocused(object sender, FocusEventArgs e)
        {
            DateTime selectedDate = this.ReturnDate.Date;
            this.ReturnDateEnt.Text = selectedDate.ToString("yyyy-MM-dd");
            ReturnDate.IsVisible = false;
            _vm.ReturnedDate = selectedDate;
        }
    }
}
