/*
 * Backs a modal that narrows a list by branch and branch area. FillBranch loads the branch list.
 * Picking a branch through SelectedBranch stores its ID and reloads that branch's areas through
 * FillBranchArea, which picks the earlier area again when it is still in the list. Selections live
 * in static fields, so they carry over from one instance of the modal to the next until a
 * "ResetData" message from IndexVM clears them. Submit puts the chosen IDs into a FilterModel and
 * sends "FilterCollection", Clear sends "ClearFilter", and both then close the modal.
 */
using MelvaRix.Abstract;
using MelvaRix.DatabaseHelper;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using Xamarin.Forms;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace MelvaRix.ViewModels.BranchArea.Modal
{
    class FilterViewModel : Ab_Toaster
    {
        private ObservableCollection<TblBranch> _branches = new();
        private ObservableCollection<TblBranchArea> _branchAreas = new();
        /// <summary>
        /// Static, so every FilterViewModel instance reads and writes the same selection; this is
        /// what lets FillBranch and FillBranchArea restore an earlier choice in a new instance.
        /// </summary>
        private static int _selectedBranchID;
        private static int _selectedBranchAreaID;
        /// <summary>
        /// A fresh IndexVM held by this view model; Submit stores the built filter in its
        /// FilterProp and the reset handler sets that back to null.
        /// </summary>
        private IndexVM _indexInfo = new();
        private static TblBranch _selectedBranch = null;
        private static TblBranchArea _selectedBranchArea = null;

        TblBranchDA _branchDA = new();
        TblBranchAreaDA _branchAreaDA = new();
        public FilterViewModel()
        {

            // Removing this instance's earlier registration first keeps the reset handler from
            // being attached twice to the same object.
            MessagingCenter.Unsubscribe<IndexVM>(this, "ResetData");
            MessagingCenter.Subscribe<IndexVM>(this, "ResetData", (sender) =>
            {
                _indexInfo.FilterProp = null;
                SelectedBranchID = 0;
                SelectedBranchAreaID = 0;
                // Assigning new objects rather than null still differs from the stored selection,
                // so the setters run, take their IDs from the new objects and, for the branch,
                // reload the area list.
                SelectedBranch = new();
                SelectedBranchArea = new();
            });
        }

        public ObservableCollection<TblBranch> Branches
        {
            get { return _branches; }
            set
            {
                _branches = value;
                OnPropertyChanged("Branches");
            }
        }
        public ObservableCollection<TblBranchArea> BranchAreas
        {
            get { return _branchAreas; }
            set
            {
                _branchAreas = value;
                OnPropertyChanged("BranchAreas");
            }
        }
        public int SelectedBranchID
        {
            get { return _selectedBranchID; }
            set
            {
                _selectedBranchID = value;
                OnPropertyChanged("SelectedBranchID");
            }
        }
        public int SelectedBranchAreaID
        {
            get { return _selectedBranchAreaID; }
            set
            {
                _selectedBranchAreaID = value;
                OnPropertyChanged("SelectedBranchAreaID");
            }
        }
        public TblBranch SelectedBranch
        {
            get { return _selectedBranch; }
            set
            {
                // The guard stops a repeated assignment of the same item from reloading branch
                // areas. The ID is set before FillBranchArea so the reload uses the new branch; a
                // null branch maps to ID 0.
                if (_selectedBranch != value)
                {
                    _selectedBranch = value;
                    SelectedBranchID = _selectedBranch?.BranchID ?? 0;
                    OnPropertyChanged("SelectedBranch");

                    this.FillBranchArea(SelectedBranchID);
                }
            }
        }
        public TblBranchArea SelectedBranchArea
        {
            get { return _selectedBranchArea; }
            set
            {
                if (_selectedBranchArea != value)
                {
                    _selectedBranchArea = value;
                    SelectedBranchAreaID = _selectedBranchArea?.BranchAreaID ?? 0;
                    OnPropertyChanged("SelectedBranchArea");
                }
            }
        }
        /// <summary>
        /// Each read of these properties builds a new Command.
        /// </summary>
        public ICommand SubmitCommand => new Command(Submit);
        public ICommand ClearCommand => new Command(Clear);
        public async void Clear()
        {
            MessagingCenter.Send(this, "ClearFilter");
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }
        public async void Submit()
        {
            try
            { 
                
                    // A filter needs a positive branch ID or a positive area ID; e.g. no branch
                    // but area 4 is accepted, while neither set shows the toast.
                    if ((SelectedBranch != null && SelectedBranch.BranchID > 0) ||
                        (SelectedBranchArea != null && SelectedBranchArea.BranchAreaID > 0))
                    {

                        // The keyword is left null, so the filter carries only the two IDs; an
                        // absent branch becomes 0.
                        var filterModel = new FilterModel
                        {
                            WildCardKeyWord = null,
                            BranchAreaID = SelectedBranchAreaID,
                     
                            BranchID = SelectedBranch?.BranchID ?? 0,
                        };
                    _indexInfo.FilterProp = filterModel;
                        MessagingCenter.Send(this, "FilterCollection");
                    // The message goes out before the modal is closed, and the pop is not
                    // animated.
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
        public async void FillBranchArea(int branchID)
        {
            // The area ID is captured before the await so the lookup uses the area chosen when the
            // reload began. If that area is not in the new list, FirstOrDefault yields null and
            // the selection drops to ID 0; e.g. area 7 selected and the new branch lists only 3
            // and 5 gives ID 0.
            int currentBranchAreaID = SelectedBranchAreaID;
            var _branchAreaList = await _branchAreaDA.GetAssetBranchAreasByBranch(branchID);
            BranchAreas = new ObservableCollection<TblBranchArea>(_branchAreaList);
            if (currentBranchAreaID > 0)
            {
                SelectedBranchArea = BranchAreas.FirstOrDefault(b => b.BranchAreaID == currentBranchAreaID);
            }

        }

        public async void FillBranch()
        {
            // Restores the branch whose ID is held in the static field; the SelectedBranch
            // assignment then loads that branch's areas through FillBranchArea. With no earlier
            // choice (ID 0) the list is only filled.
            int currentBranchID = SelectedBranchID;
            var _branchList = await _branchDA.GetAssetBranches();
            Branches = new ObservableCollection<TblBranch>(_branchList);

            if (currentBranchID > 0)
            {
                SelectedBranch = Branches.FirstOrDefault(b => b.BranchID == currentBranchID);
            }

        }
    }
}
