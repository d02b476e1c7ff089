/*
 * Backs the asset-list filter modal, where the user picks a location and optionally a branch.
 * Setting a location reloads that location's branches and tries to keep the current branch if it
 * is still in the new list. The selection lives in static fields, so reopening the modal and
 * calling FillLocation restores the earlier pick. Submit writes a FilterModel to FilterProp on an
 * IndexVM and sends "FilterCollection". Clear sends "ClearFilter", and a "ResetData" message from
 * IndexVM wipes the selection.
 */
using MelvaRix.Abstract;
using MelvaRix.DatabaseHelper;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.AssetList.Modal
{
    public class FilterViewModel : Ab_Toaster
    {
        /// <summary>
        /// This and the other selection backing fields are static, so every FilterViewModel
        /// instance shares one selection and it survives closing the modal.
        /// </summary>
        static private int _selectedBranchID;
        private ObservableCollection<TblBranch> _branches = new ObservableCollection<TblBranch>();
        public ObservableCollection<TblBranch> Branches
        {
            get { return _branches; }
            set { _branches = value;OnPropertyChanged("Branches"); }
        }

        private ObservableCollection<TblLocation> _locations = new ObservableCollection<TblLocation>();
        public ObservableCollection<TblLocation> Locations
        {
            get { return _locations; }
            set { _locations = value; OnPropertyChanged("Locations"); }
        }

        static private int _selectedLocationID;

        static private TblBranch _selectedBranch;
        /// <summary>
        /// Each FilterViewModel creates its own IndexVM. Submit and the ResetData handler write
        /// FilterProp on it.
        /// </summary>
        private IndexVM _indexInfo = new IndexVM();


        private TblBranchDA _branchDA = new TblBranchDA();
        private TblLocationDA _locationsDA = new TblLocationDA();
        public FilterViewModel()
        {
            MessagingCenter.Unsubscribe<IndexVM>(this, "ResetData");

            MessagingCenter.Subscribe<IndexVM>(this, "ResetData", (sender) =>
            {
                _indexInfo.FilterProp = null;
                // The order matters here. The branch ID is cleared before SelectedLocation is set,
                // because that setter calls FillBranch, which reads SelectedBranchID before its
                // await to decide whether to re-select a branch. Because the ID is already 0, no
                // branch is restored.
                this.SelectedBranchID = 0;
                this.SelectedLocationID = 0;

                this.SelectedLocation = new TblLocation();
                this.SelectedBranch = new TblBranch();
            });
        }

        public int SelectedBranchID
        {
            get { return _selectedBranchID; }
            set { _selectedBranchID = value;OnPropertyChanged("SelectedBranchID"); }
        }
        
        public TblBranch SelectedBranch
        {
            get { return _selectedBranch; }
            set
            {
                // Assigning the same object does nothing. A null branch sets SelectedBranchID to
                // 0.
                if (_selectedBranch != value)
                {
                    _selectedBranch = value;
                    SelectedBranchID = _selectedBranch?.BranchID ?? 0;
                    OnPropertyChanged(nameof(SelectedBranch));
                }
            }
        }

        static private TblLocation _selectedLocation;
        public TblLocation SelectedLocation
        {
            get { return _selectedLocation; }
            // There is no equality check, so every assignment, even of the same location, triggers
            // a branch reload. A null location gives ID 0.
            set { _selectedLocation = value;
                SelectedLocationID = _selectedLocation?.LocationID ?? 0;
                OnPropertyChanged("SelectedLocation");

                FillBranch(SelectedLocationID);
            }
        }

        public int SelectedLocationID
        {
            get { return _selectedLocationID; }
            set { _selectedLocationID = value; OnPropertyChanged("SelectedLocationID"); }
        }

        public ICommand SubmitCommand
        {
            get { return new Command(Submit); }
        }

        public ICommand ClearCommand
        {
            get { return new Command(Clear); }
        }

        public async void Clear()
        {
            MessagingCenter.Send(this, "ClearFilter");
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }

        public async void Submit()
        {
            try
            {
                // At least one of location or branch needs a positive ID. For example, location 5
                // with no branch gives a model with LocationID 5 and BranchID 0.
                if((SelectedLocation !=null && SelectedLocation.LocationID > 0) || (SelectedBranch != null && SelectedBranch.BranchID > 0))
                {
                    FilterModel model = new FilterModel
                    {
                        WildCardKeyWord = null,
                        BranchID = this.SelectedBranchID,
                        LocationID = SelectedLocation?.LocationID ?? 0
                    };
                    _indexInfo.FilterProp = model;
                    // FilterProp is set before the message is sent, so receivers can read it. The
                    // modal then closes without animation.
                    MessagingCenter.Send(this, "FilterCollection");
                    await Application.Current.MainPage.Navigation.PopModalAsync(false);
                    return;
                }


                Toaster.ShowToast("Invalid Fields");
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
        }

        public async void FillBranch(int locationID)
        {
            // The branch ID is captured before the await because the reload replaces Branches. The
            // branch is then re-selected by ID from the new list. If it is missing, FirstOrDefault
            // returns null and SelectedBranchID becomes 0. For example, branch 7 picked under
            // location 3 is cleared after switching to location 4 if location 4's list lacks
            // branch 7.
            int currentBranchID = this.SelectedBranchID;

            List<TblBranch> list = await _branchDA.GetAssetBranchesByLocation(locationID);
            Branches = new ObservableCollection<TblBranch>(list);

            if(currentBranchID > 0)
            {
                SelectedBranch = Branches.FirstOrDefault(b => b.BranchID == currentBranchID);
            }
        }

        public async void FillLocation()
        {
            // Restoring a stored location goes through the SelectedLocation setter, which calls
            // FillBranch, so that location's branch list is reloaded and its stored branch
            // restored as well.
            int currentLocationID = this.SelectedLocationID;

            List<TblLocation> list = await _locationsDA.GetAssetLocations();
            Locations = new ObservableCollection<TblLocation>(list);

            if(currentLocationID > 0)
            {
                SelectedLocation = Locations.FirstOrDefault(loc => loc.LocationID == currentLocationID);
            }
        }
    }
}
