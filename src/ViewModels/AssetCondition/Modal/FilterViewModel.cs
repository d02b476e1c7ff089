/*
 * Backs the asset-condition filter modal. It holds a description and a From/To date range, and on
 * submit it writes them as a new FilterModel into the filter IndexVM keeps in a static field, then
 * sends IndexVM a MessagingCenter message to reload. The description and dates are static, so they
 * carry over to the next time the modal opens. A ResetData message from IndexVM's pull-to-refresh
 * clears them and the shared filter.
 */
using MelvaRix.Abstract;
using MelvaRix.Models;
using MelvaRix.Utilities;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.AssetCondition.Modal
{
    class FilterViewModel : Ab_Toaster
    {
        #region Bindables
        /// <summary>
        /// Used only to write FilterProp; since that filter is static, the write reaches the list
        /// page's IndexVM too.
        /// </summary>
        private IndexVM _indexInfo = new IndexVM();
        private static DateTime _fromDate = DateTime.Now;
        private static DateTime _toDate = DateTime.Now;
        private bool _isDateToEnabled;
        private static string _description;
        #endregion

        public FilterViewModel()
        {
            MessagingCenter.Unsubscribe<IndexVM>(this, "ResetData");
            // On ResetData the shared filter is set to null, the description is cleared and both
            // dates go back to now.
            MessagingCenter.Subscribe<IndexVM>(this, "ResetData", (sender) =>
            {
                _indexInfo.FilterProp = null;
                _description = string.Empty;
                _fromDate = DateTime.Now;
                _toDate = DateTime.Now;
            });

        }

        #region Bindables
        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }
        public DateTime FromDate
        {
            get => _fromDate;
            set
            {
                _fromDate = value;
                OnPropertyChanged(nameof(FromDate));
            }
        }
        public DateTime ToDate
        {
            get => _toDate;
            set
            {
                _toDate = value;
                OnPropertyChanged(nameof(ToDate));
            }
        }
        public bool IsDateToEnabled
        {
            get => _isDateToEnabled;
            set
            {
                _isDateToEnabled = value;
                OnPropertyChanged(nameof(IsDateToEnabled));
            }
        }
        #endregion

        #region
        public ICommand SubmitCommand => new Xamarin.Forms.Command(Submit);
        public ICommand ClearCommand => new Xamarin.Forms.Command(Clear);
        #endregion

        #region Candy Things
        /// <summary>
        /// ClearFilter makes IndexVM reload with a new FilterModel. The description and dates held
        /// here are left as they are.
        /// </summary>
        public async void Clear()
        {
            MessagingCenter.Send(this, "ClearFilter");
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }
        public async void Submit()
        {
            try
            {
                // Equal dates pass; only a To date earlier than From is rejected.
                if (ToDate < FromDate)
                {
                    Toaster.ShowToast("'From' date must be lower than 'To' date.");
                    return;
                }

                // WildCardKeyWord is null here; IndexVM's FilterCollection handler sets it to an
                // empty string before loading.
                FilterModel filter = new FilterModel()
                {
                    WildCardKeyWord = null,
                    Description = Description,
                    DateTimeFrom = FromDate,
                    DateTimeTo = ToDate
                };
                // Must be set before the message below, because IndexVM reads FilterProp when its
                // reload runs.
                _indexInfo.FilterProp = filter;
                MessagingCenter.Send(this, "FilterCollection");
                await Application.Current.MainPage.Navigation.PopModalAsync(false);
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
        }
        #endregion
    }

}
