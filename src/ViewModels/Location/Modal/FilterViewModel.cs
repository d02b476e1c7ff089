/*
 * Backs the location filter modal. The user picks a location from the list FillLocation loads
 * and/or enters a description, and Submit writes a new FilterModel into the static filter shared
 * by IndexVM, then sends FilterCollection so the list page reloads with it. Clear sends
 * ClearFilter instead, which makes the page drop the whole filter. The picked location, its ID and
 * the description are static, so they persist between openings of the modal until IndexVM sends
 * ResetData.
 */
using MelvaRix.Abstract;
using MelvaRix.DatabaseHelper;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.Location.Modal
{
    public class FilterViewModel : Ab_Toaster
    {
        /// <summary>
        /// Unsubscribing before subscribing leaves one ResetData handler for this instance; the
        /// handler nulls the shared filter and clears the static field values.
        /// </summary>
        public FilterViewModel()
        {
            Xamarin.Forms.MessagingCenter.Unsubscribe<IndexVM>(this, "ResetData");
            Xamarin.Forms.MessagingCenter.Subscribe<IndexVM>(this, "ResetData", sender =>
            {
                _indexInfo.FilterProp = null;
                this.SelectedLocationID = 0;
                this.SelectedLocation = new TblLocation();
                this.Description = null;
            });
        }
        public ObservableCollection<TblLocation> Locations
        {
            get => _locations;
            set
            {
                _locations = value;
                OnPropertyChanged(nameof(Locations));
            }
        }

        public TblLocation SelectedLocation
        {
            get => _selectedLocation;
            set
            {
                _selectedLocation = value;
                // A null location sets the ID to 0.
                SelectedLocationID = _selectedLocation?.LocationID ?? 0;
                OnPropertyChanged(nameof(SelectedLocation));
            }
        }

        static int _selectedLocationID;
        public int SelectedLocationID
        {
            get => _selectedLocationID;
            set
            {
                _selectedLocationID = value;
                OnPropertyChanged(nameof(SelectedLocationID));
            }
        }

        static TblLocation _selectedLocation;
        static string _description;
        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public ICommand SubmitCommand => new Xamarin.Forms.Command(Submit);
        public ICommand ClearCommand => new Xamarin.Forms.Command(Clear);
        public async void Clear()
        {
            Xamarin.Forms.MessagingCenter.Send<FilterViewModel>(this, "ClearFilter");
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
        }
        public async void Submit()
        {
            try
            {
                // Accepted when a location with a positive ID is chosen or the description is
                // non-null; an empty string counts as set.
                if ((SelectedLocation != null && SelectedLocation.LocationID > 0) || Description != null)
                {
                    var filter_Prop = new FilterModel
                    {
                        WildCardKeyWord = null,
                        Description = this.Description,
                        LocationID = SelectedLocation?.LocationID ?? 0
                    };
                    // Assigned through this class's own IndexVM, which reaches the list page
                    // because IndexVM keeps its filter in a static field; the keyword is left null
                    // here and the page's reload then sets it to empty.
                    _indexInfo.FilterProp = filter_Prop;
                    Xamarin.Forms.MessagingCenter.Send<FilterViewModel>(this, "FilterCollection");
                    await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync(false);
                }
                else
                    Toaster.ShowToast("Invalid Fields");
            }
            catch (Exception ex) { Toaster.ShowToast($"{ex.Message}"); }
        }

        #region Locations
        ObservableCollection<TblLocation> _locations = new ObservableCollection<TblLocation>();
        private IndexVM _indexInfo = new IndexVM();
        private TblLocationDA _locationsDA = new TblLocationDA();
        /// <summary>
        /// The ID is read before Locations is replaced, and the item with the same ID is taken from
        /// the new list, so SelectedLocation points into the current collection; if no item
        /// matches, it becomes null and the ID becomes 0.
        /// </summary>
        public async void FillLocation()
        {
            int currentLocationID = SelectedLocationID; // store value to not lost.
            var locations = await _locationsDA.GetAssetLocations();
            Locations = new ObservableCollection<TblLocation>(locations);
            if (currentLocationID > 0)
            {
                SelectedLocation = Locations.FirstOrDefault(loc => loc.LocationID == currentLocationID);
            }
        }
        #endregion
    }
}
