/*
 * Collects a default location, branch and branch area from the selection modals and hands them to
 * a RegisterWithReaderVM when the user saves. MsgCenter wires three MessagingCenter handlers that
 * fill the ID and name properties as each modal reports a pick. The handlers keep the hierarchy
 * consistent: picking a location clears branch and area, and picking a branch clears area.
 * SubmitDefaults then requires a location and a branch before it passes the three IDs to
 * RealSubmitReads.
 */
using MelvaRix.Abstract;
using MelvaRix.DatabaseHelper;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.AssetList.Modal;
using MelvaRix.ViewModels.Location.Modal;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.AssetList.Modal
{
    public class DefaultSelectVM : Ab_Toaster
    {  
        /// <summary>
        /// Replaced with a new instance on every submit that passes validation, and used only
        /// inside SubmitDefaults.
        /// </summary>
        private RegisterWithReaderVM registerWithReaderVM;

        private int _locationID;
        public int SelectedLocationID
        {
            get { return _locationID; }
            set { _locationID = value; OnPropertyChanged("SelectedLocationID"); }
        }

        private string _locationName;

        public string LocationName
        {
            get { return _locationName; }
            set { _locationName = value; OnPropertyChanged("LocationName"); }
        }

        private int _branchID;

        public int SelectedBranchID
        {
            get { return _branchID; }
            set { _branchID = value; OnPropertyChanged("SelectedBranchID"); }
        }

        private string _branchName;

        public string BranchName
        {
            get { return _branchName; }
            set { _branchName = value; OnPropertyChanged("BranchName"); }
        }

        private int? _branchAreaID;

        /// <summary>
        /// Nullable, but the handlers reset it to 0 rather than null, and it is passed unchanged to
        /// RealSubmitReads.
        /// </summary>
        public int? SelectedBranchAreaID
        {
            get { return _branchAreaID; }
            set { _branchAreaID = value.Value;OnPropertyChanged("SelectedBranchAreaID"); }
        }

        private string _branchAreaName;

        public string BranchAreaName
        {
            get { return _branchAreaName; }
            set { _branchAreaName = value; OnPropertyChanged("BranchAreaName"); }
        }


        /// <summary>
        /// Each read of this property builds a new Command that wraps SubmitDefaults.
        /// </summary>
        public ICommand SaveCommand
        {
            get { return new Command(SubmitDefaults); }
        }

        /// <summary>
        /// Each message is unsubscribed before it is subscribed, so calling MsgCenter again on the
        /// same instance keeps a single handler per message instead of stacking duplicate updates.
        /// </summary>
        public void MsgCenter()
        {
            MessagingCenter.Unsubscribe<LocationSelectVM, TblLocation>(this, "ReInitCurrentLocInfo");

            MessagingCenter.Subscribe<LocationSelectVM, TblLocation>(this, "ReInitCurrentLocInfo", (sender, arg) =>
            {
                this.SelectedLocationID = arg.LocationID;
                this.LocationName = arg.LocationName;

                // A new location makes the branch and area below it invalid, so both are reset to
                // 0 and an empty name and must be picked again.
                this.SelectedBranchID = 0;
                this.BranchName = string.Empty;

                this.SelectedBranchAreaID = 0;
                this.BranchAreaName = string.Empty;



            });

            MessagingCenter.Unsubscribe<MelvaRix.ViewModels.Branch.Modal.BranchSelectVM, TblBranch>(this, "ReInitCurrentBranchInfo");

            MessagingCenter.Subscribe<MelvaRix.ViewModels.Branch.Modal.BranchSelectVM, TblBranch>(this, "ReInitCurrentBranchInfo", (sender, arg) =>
            {
                this.SelectedBranchID = arg.BranchID;
                this.BranchName = arg.BranchName;

                // A new branch likewise invalidates only the area, so the location stays as it
                // was.
                this.SelectedBranchAreaID = 0;
                this.BranchAreaName = string.Empty;
            });

            MessagingCenter.Unsubscribe<MelvaRix.ViewModels.BranchArea.Modal.BranchAreaSelectVM, TblBranchArea>(this, "ReInitCurrentAreaInfo");

            MessagingCenter.Subscribe<MelvaRix.ViewModels.BranchArea.Modal.BranchAreaSelectVM, TblBranchArea>(this, "ReInitCurrentAreaInfo", (sender, arg) =>
            {
                this.SelectedBranchAreaID = arg.BranchAreaID;
                this.BranchAreaName = arg.BranchAreaName;
            });
        }

        private async void SubmitDefaults(object obj)
        {
            
            // 0 means nothing has been picked. Location and branch are required, but area is not
            // checked, so it may reach RealSubmitReads as 0.
            if(SelectedLocationID == 0)
            {
                Toaster.ShowToast("Invalid Location!");
                return;
            }

            if(SelectedBranchID == 0)
            {
                Toaster.ShowToast("Invalid Branch!");
                return;
            }

            registerWithReaderVM = new RegisterWithReaderVM();
            await registerWithReaderVM.RealSubmitReads(SelectedLocationID,SelectedBranchID,SelectedBranchAreaID);
        }
    }
}
