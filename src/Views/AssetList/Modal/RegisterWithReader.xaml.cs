/*
 * Code-behind for registering assets with a connected reader, bound to RegisterWithReaderVM, whose
 * collection is cleared when the page is created. Three radio options choose RFID, barcode or
 * camera input, and the first two start the input routine for the device named by DeviceConnected.
 * When the page disappears, the same device name picks which event handlers to clear.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelvaRix.Utilities;
using ZXing;
using MelvaRix.ViewModels.AssetList.Modal;
using MelvaRix.Models.Tables;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace MelvaRix.Views.AssetList.Modal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterWithReader : ContentPage
    {
        private RegisterWithReaderVM _vm = new RegisterWithReaderVM();

        public RegisterWithReader()
        {
            InitializeComponent();
            // All-double arguments, so 0.42 is an alpha on the 0–1 scale.
            PageBody.BackgroundColor = Color.FromRgba(0.0, 0.0, 0.0, 0.42);
            
            _vm.ClearCollection("False");

            BindingContext = _vm;
        }

        private async void RbtMode_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            bool proceed = await Toaster.ModalLimiter(2);
            // Acts only when ModalLimiter returns false and the option is being checked;
            // unchecking an option does nothing.
            if (!proceed && e.Value)
            {
                if (sender == Option1)
                {
                    switch (_vm.DeviceConnected)
                    {
                        case "Zebra":
                            _vm.ZebraRFID_IN();
                            break;
                        case "CipherLab":
                            _vm.CplRFID_IN();
                            break;
                        case "CSL":
                            _vm.InventorySetting();
                            _vm.CSLRFID_IN();
                            break;
                        default:
                            // A device name that matches no case only shows a toast.
                            Toaster.ShowToast("No connected reader!");
                            break;

                    }
                }
                else if (sender == Option2)
                {
                    switch (_vm.DeviceConnected)
                    {
                        case "Zebra":
                            _vm.ZebraBarcode_IN();
                            break;
                        case "CipherLab":
                            _vm.CplRFID_IN();
                            break;
                        case "CSL":
                            _vm.InventorySetting();
                            _vm.CSLBarcode_IN();
                            break;
                    }
                    // These two calls run for every DeviceConnected value, including values that
                    // no case matched.
                    _vm.CplBarcode_IN();
                    _vm.OnpageAppear();
                }
                else if (sender == Option3)
                {
                    // Clears the camera option right away so it works like a button and can be
                    // chosen again.
                    Option3.IsChecked = false;

                    await Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(new Camera(), false);
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _vm.OnPageDisappear();
            // CplClearEvents runs before the switch for any device, and runs again for CipherLab.
            _vm.CplClearEvents();
            switch (_vm.DeviceConnected)
            {
                case "Zebra":
                    _vm.ZebraClearEvents();
                    break;
                case "CipherLab":
                    _vm.CplClearEvents();
                    break;
                case "CSL":
                    _vm.CSLClearEvents();
                    break;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Consumes the back press and closes the page through Toaster.PopModal instead.
            Toaster.PopModal();
            return true;
        }
    }
}
