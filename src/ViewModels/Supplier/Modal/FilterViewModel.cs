/*
 * Backs the supplier filter modal. Submit checks the date range, writes a new FilterModel with
 * those dates into the filter that all IndexVM instances share, and sends FilterCollection so the
 * list reloads. Clear sends ClearFilter so the list drops its filter. Both then close the modal.
 */
using MelvaRix.Abstract;
using MelvaRix.Models;
using MelvaRix.Views.Supplier.Modal;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.Supplier.Modal
{
    class FilterViewModel : Ab_Toaster
    {
        /// <summary>
        /// These are static, so the chosen dates persist across openings of the modal until a
        /// ResetData message sets them back to now.
        /// </summary>
        private static DateTime _fromDate = DateTime.Now;
        private static DateTime _toDate = DateTime.Now;
        private bool _isDateToEnabled;
        /// <summary>
        /// This is a separate IndexVM, but its FilterProp writes go to the static filter field, so
        /// they reach the list screen's instance.
        /// </summary>
        private IndexVM _indexInfo = new IndexVM();
        public FilterViewModel()
        {
            MessagingCenter.Unsubscribe<IndexVM>(this, "ResetData");
            MessagingCenter.Subscribe<IndexVM>(this, "ResetData", (sender) =>
            {
                _indexInfo.FilterProp = null;
                _fromDate = DateTime.Now;
                _toDate = DateTime.Now;
            });

        }

        public DateTime FromDate
        {
            get { return _fromDate; }
            set { _fromDate = value; OnPropertyChanged(nameof(FromDate)); }
        }
        public DateTime ToDate
        {
            get { return _toDate; }
            set { _toDate = value; OnPropertyChanged(nameof(ToDate)); }
        }

        public bool IsDateToEnabled
        {
            get { return _isDateToEnabled; }
            set { _isDateToEnabled = value; OnPropertyChanged(nameof(IsDateToEnabled)); }
        }


        public ICommand SubmitCommand => new Xamarin.Forms.Command(Submit);
        public ICommand ClearCommand => new Xamarin.Forms.Command(Clear);

        public async void Clear()
        {
            MessagingCenter.Send(this, "ClearFilter");
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }
        public async void Submit()
        {
            try
            {
                // Equal dates pass. Only a To date earlier than From is rejected, and the modal
                // then stays open.
                if (ToDate < FromDate)
                {
                    Utilities.Toaster.ShowToast("'From' date must be lower than 'To' date.");
                    return;
                }
                // WildCardKeyWord is null here, and the FilterCollection reload in IndexVM then
                // sets it to an empty string.
                var prop = new FilterModel()
                {
                    WildCardKeyWord = null,
                    DateTimeFrom = FromDate,
                    DateTimeTo = ToDate
                };
                _indexInfo.FilterProp = prop;
                MessagingCenter.Send(this, "FilterCollection");
                await Application.Current.MainPage.Navigation.PopModalAsync(false);
            }
            catch (Exception ex)
            {
                Utilities.Toaster.ShowToast(ex.Message);
            }
        }
    }
}
