/*
 * Backs a location filter dialog whose chosen location is kept in static fields, so it survives
 * when a new instance of the view model is created. FillLocation loads the locations and
 * re-selects the remembered one by ID. Submit stores the chosen ID as a FilterModel and sends
 * "FilterCollection". Clear sends "ClearFilter". Both then close the modal. A "ResetData" message
 * from IndexVM clears the stored filter and the selection.
 */
using System;
using System.Linq;
using MelvaRix.Abstract;
using MelvaRix.DatabaseHelper;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using System.Collections.ObjectModel;

using Xamarin.Essentials;
using Xamarin.Forms;
using System.Windows.Input;

namespace MelvaRix.ViewModels.Personnel.Modal
{
    class FilterViewModel : Ab_Toaster
    {
        public FilterViewModel()
        {
            // Unsubscribing first means this instance holds at most one "ResetData" handler.
            MessagingCenter.Unsubscribe<IndexVM>(this, "ResetData");
            MessagingCenter.Subscribe<IndexVM>(this, "ResetData", sender =>
            {
                _indexInfo.FilterProp = null;
                // Assigning through the property keeps SelectedLocationID in step with the new
                // location's LocationID.
                SelectedLocation = new TblLocation();
            });
        }

        #region Local Variables
        /// <summary>
        /// Both static fields are shared by every instance, so a selection made in one dialog is
        /// still there the next time the dialog is opened.
        /// </summary>
        private static int _selectedLocationID = 0;
        private static TblLocation _selectedLocation;
        private ObservableCollection<TblLocation> _locations = new ObservableCollection<TblLocation>();
        private IndexVM _indexInfo = new IndexVM();
        private TblLocationDA _locationsDA = new TblLocationDA();
        #endregion

        #region Public Variables
        public ObservableCollection<TblLocation> Locations
        {
            get
            {
                return _locations;
            }
            set
            {
                _locations = value;
                OnPropertyChanged(nameof(Locations));
            }
        }

        public TblLocation SelectedLocation
        {
            get { return _selectedLocation; }
            set
            {
                _selectedLocation = value;
                // A null location maps to ID 0, which Submit treats as "nothing chosen".
                SelectedLocationID = _selectedLocation != null ? _selectedLocation.LocationID : 0;
                OnPropertyChanged(nameof(SelectedLocation));
            }
        }

        public int SelectedLocationID
        {
            get
            {
                return _selectedLocationID;
            }

            set
            {
                _selectedLocationID = value;
                OnPropertyChanged(nameof(SelectedLocationID));
            }
        }
        #endregion

        #region Buttons
        public ICommand SubmitCommand => new Command(Submit);

        public ICommand ClearCommand => new Command(Clear);
        #endregion

        #region Default methods
        public async void Clear()
        {
            MessagingCenter.Send(this, "ClearFilter");
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }

        public async void Submit()
        {
            try
            {
                // Only a location with a positive ID can be submitted; anything else shows
                // "Invalid Fields" and leaves the modal open.
                if (SelectedLocation != null && SelectedLocation.LocationID > 0)
                {
                    var filterInfo = new FilterModel()
                    {
                        LocationID = SelectedLocation != null ? SelectedLocation.LocationID : 0
                    };
                    _indexInfo.FilterProp = filterInfo;
                    MessagingCenter.Send(this, "FilterCollection");
                    // The modal closes without animation, unlike Clear, which uses the default
                    // close.
                    await Application.Current.MainPage.Navigation.PopModalAsync(false);
                }
                else
                {
                    Toaster.ShowToast("Invalid Fields");
                }
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
        }

        public async void FillLocation()
        {
            // The ID is read before Locations is replaced because the reloaded list holds new
            // objects, so the old selection must be matched again by ID.
            var currentLocationID = SelectedLocationID;
            var locations = await _locationsDA.GetAssetLocations();
            Locations = new ObservableCollection<TblLocation>(locations);
            if (currentLocationID > 0)
            {
                // If no reloaded location has the remembered ID, FirstOrDefault returns null and
                // the selection drops back to ID 0.
                SelectedLocation = Locations.FirstOrDefault(loc => loc.LocationID == currentLocationID);
            }
        }
        #endregion
    }
}
