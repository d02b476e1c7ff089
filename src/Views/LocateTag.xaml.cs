/*
 * Page for locating one tag. It loads the tag's info, then wires reader events while visible and
 * unwires them on leaving, branching on which reader family the view model reports as connected.
 */
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels;
using System.Runtime.ExceptionServices;
using Xamarin.Forms;

namespace MelvaRix.Views
{
    public partial class LocateTag : ContentPage
    {
        private readonly LocateTagVM _vm = new LocateTagVM();
        public LocateTag(string tagID)
        {
            InitializeComponent();
            this.BindingContext = _vm;
            // TagPattern must be set before LoadTagInfo, which works from it. The CipherLab filter
            // below also reuses it.
            _vm.TagPattern = tagID;
            _vm.LoadTagInfo();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // DeviceConnected is matched against the exact strings "Zebra", "CipherLab" and "CSL".
            // Any other value only shows a toast, and no events are wired.
            switch (_vm.DeviceConnected)
            {
                case "Zebra":
                    _vm.ZebraGunEvents();
                    _vm.ZebraRFID_IN();
                    break;

                case "CipherLab":
                    _vm.CplRFID_IN();
                    // Filters reads to this tag's pattern. OnDisappearing clears it with an empty
                    // pattern and 0.
                    _vm.CplEPC_Filter(_vm.TagPattern, 1);
                    break;

                case "CSL":
                    _vm.CSLLocateSetup();
                    _vm.DeviceEvents();
                    _vm.TagLocateEvent();
                    break;

                default:
                    Toaster.ShowToast("Please connect your reader!");
                    break;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Each case mirrors its OnAppearing setup so reader events stop when the page is
            // hidden. An unmatched device needs no cleanup.
            switch (_vm.DeviceConnected)
            {
                case "Zebra":
                    _vm.ZebraClearGunEvents();
                    _vm.ZebraClearEvents();
                    break;

                case "CipherLab":
                    _vm.CplClearGunEvent();
                    _vm.CplClearEvents();
                    _vm.CplEPC_Filter("", 0);
                    break;

                case "CSL":
                    _vm.CSLClearEvents();
                    break;
            }
        }

    }
}
