/*
 * Drives the branch filter modal. The user picks a location, which loads that location's branches,
 * and optionally a branch. Submit writes the choice into the branch list's shared filter and sends
 * FilterCollection so IndexVM reloads, while Clear sends ClearFilter instead. The selection fields
 * are static, so picks survive between openings of the modal until IndexVM sends ResetData.
 * FillLocation loads the location list and restores a remembered location, which in turn reloads
 * that location's branches.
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

namespace MelvaRix.ViewModels.Branch.Modal
{
    class FilterViewModel : Ab_Toaster
    {
        private ObservableCollection<TblBranch> _branches = new ObservableCollection<TblBranch>();
        private ObservableCollection<TblLocation> _locations = new ObservableCollection<TblLocation>();
        /// <summary>
        /// A separate IndexVM used here only to reach the static filter behind FilterProp, which
        /// the branch list screen shares.
        /// </summary>
        private IndexVM _indexInfo = new IndexVM();
        TblBranchDA _branchDA = new TblBranchDA();
        TblLocationDA _locationsDA = new TblLocationDA();

        private static int _selectedBranchID;
        private static int _selectedLocationID;
        private static TblBranch _selectedBranch;
        private static TblLocation _selectedLocation;

        public FilterViewModel()
        {
            MessagingCenter.Unsubscribe<IndexVM>(this, "ResetData");
            // On ResetData the shared filter is set to null and the picks are cleared.
            // SelectedBranchID is zeroed before SelectedLocation is assigned, so the FillBranch
            // started by the location setter has no branch to restore.
            MessagingCenter.Subscribe<IndexVM>(this, "ResetData", (sender) =>
            {
                _indexInfo.FilterProp = null;
                SelectedBranchID = 0;
                SelectedLocationID = 0;
                SelectedLocation = new TblLocation();
                SelectedBranch = new TblBranch();
            });
        }

        public ObservableCollection<TblBranch> Branches
        {
            get => _branches;
            set
            {
                _branches = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<TblLocation> Locations
        {
            get => _locations;
            set
            {
                _locations = value;
                OnPropertyChanged();
            }
        }

        public int SelectedBranchID
        {
            get { return _selectedBranchID; }
            set
            {
                _selectedBranchID = value;
                OnPropertyChanged();
            }
        }

        public int SelectedLocationID
        {
            get { return _selectedLocationID; }
            set
            {
                _selectedLocationID = value;
                OnPropertyChanged();
            }
        }


        public TblBranch SelectedBranch
        {
            get => _selectedBranch;
            set
            {
                // Skips repeated assignments of the same object; a null branch sets
                // SelectedBranchID to 0.
                if (_selectedBranch != value)
                {
                    _selectedBranch = value;
                    SelectedBranchID = _selectedBranch?.BranchID ?? 0;
                    OnPropertyChanged();
                }

            }
        }

        public TblLocation SelectedLocation
        {
            get => _selectedLocation;
            set
            {
                // No equality check here: every assignment, including null (ID 0), starts
                // FillBranch for the new location.
                _selectedLocation = value;
                SelectedLocationID = _selectedLocation?.LocationID ?? 0;
                OnPropertyChanged();
                FillBranch(SelectedLocationID);
            }
        }

        public ICommand SubmitCommand => new Command(Submit);
        public ICommand ClearCommand => new Command(Clear);

        public async void Clear()
        {
            MessagingCenter.Send(this, "ClearFilter");
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
        }

        public async void Submit()
        {
            try
            {
                // Requires a location or a branch with a positive ID; otherwise nothing is sent
                // and the modal stays open.
                if ((SelectedLocation != null && SelectedLocation.LocationID > 0) ||
                     SelectedBranch != null && SelectedBranch.BranchID > 0)
                {
                    FilterModel filter = new FilterModel
                    {
                        WildCardKeyWord = null,
                        BranchID = SelectedBranchID,
                        LocationID = SelectedLocation?.LocationID ?? 0

                    };

                    // The filter is stored before the message is sent because IndexVM's handler
                    // reloads from FilterProp; that handler also turns the null keyword into an
                    // empty string.
                    _indexInfo.FilterProp = filter;
                    MessagingCenter.Send(this, "FilterCollection");
                    await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync(false);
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

        /// <summary>
        /// The branch ID is read before the await so the previous pick can be found in the new
        /// list. If branch 7 was chosen and the new location has no branch 7, FirstOrDefault yields
        /// null and SelectedBranchID becomes 0.
        /// </summary>
        public async void FillBranch(int locationID)
        {
            int currentBranchID = SelectedBranchID;
            var branches = await _branchDA.GetAssetBranchesByLocation(locationID);
            Branches = new ObservableCollection<TblBranch>(branches);

            if (currentBranchID > 0)
            {
                SelectedBranch = Branches.FirstOrDefault(b => b.BranchID == currentBranchID);
            }
        }

        /// <summary>
        /// Restores the remembered location after loading; assigning SelectedLocation also reloads
        /// the branches for it.
        /// </summary>
        public async void FillLocation()
        {
            int currentLocationID = SelectedLocationID;
            var locations = await _locationsDA.GetAssetLocations();
            Locations = new ObservableCollection<TblLocation>(locations);

            if (currentLocationID > 0)
            {
                SelectedLocation = Locations.FirstOrDefault(loc => loc.LocationID == currentLocationID);
            }
        }
    }
}
