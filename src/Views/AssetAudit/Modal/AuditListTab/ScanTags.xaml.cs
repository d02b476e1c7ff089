/*
 * Modal page for scanning asset tags against an audit record, where the user chooses RFID, barcode
 * or camera input. Choosing a mode calls the reader-specific setup on the view model according to
 * DeviceConnected, and camera mode pushes the Camera modal. The list highlights the last tapped
 * row and restores the color of the one tapped before it. Leaving the page stops the view model's
 * page handling and clears reader events, and the back button pops the modal.
 */
using System;
using Xamarin.Forms;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.AssetAudit.Modal.AuditListTab;

namespace MelvaRix.Views.AssetAudit.Modal.AuditListTab;
public partial class ScanTags : ContentPage
{
    private ScanTagsVM _vm = new ScanTagsVM();

    public ScanTags(TblAssetAudit obj)
    {
        InitializeComponent();
        PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 0.42);
        BindingContext = _vm;

        // Default
        _vm.ClearCollection("False");

        // DI
        _vm.CurrentTaker = obj;
    }
    private async void RbtMode_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        // Acts only when the radio button becomes checked, not unchecked, and only when
        // ModalLimiter(2) returns false.
        if (!await Toaster.ModalLimiter(2) && e.Value)
        {
            /* RFID */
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
                        Toaster.ShowToast("No connected reader!");
                        break;
                }
            }
            /* Barcode */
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
                    default:
                        break;
                }
                // Runs after the switch for every DeviceConnected value, including no reader.
                _vm.CplBarcode_IN();

                // Filter manually from OnAppearing
                _vm.OnpageAppear();
            }
            /* Camera */
            else if (sender == Option3)
            {
                // Unchecked at once so the camera option can be picked again after the modal
                // closes.
                Option3.IsChecked = false;
                await Application.Current.MainPage.Navigation.PushModalAsync(new Camera(), false);
            }
        }
    }
    /// <summary>
    /// These fields remember the last highlighted cell and its original color so the next tap can
    /// restore it.
    /// </summary>
    private ViewCell lastCell;
    private Color prev_color;

    private void OnTappedListItem(object sender, EventArgs e)
    {
        if (lastCell != null)
            lastCell.View.BackgroundColor = prev_color;
        var viewCell = (ViewCell)sender;
        if (viewCell.View != null)
        {
            prev_color = viewCell.View.BackgroundColor;
            viewCell.View.BackgroundColor = Color.FromHex("#686D76");
            lastCell = viewCell;
        }
    }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        _vm.OnPageDisappear();
        // CipherLab events are cleared for every device, and with a CipherLab reader the switch
        // clears them a second time.
        _vm.CplClearEvents();
        switch (_vm.DeviceConnected)
        {
            case "Zebra":
                _vm.ZebraClearEvents();
                return;
            case "CipherLab":
                _vm.CplClearEvents();
                return;
            case "CSL":
                _vm.CSLClearEvents();
                break;
        }
    }
    protected override bool OnBackButtonPressed()
    {
        // Returning true stops the default back navigation, because the modal is popped here
        // instead.
        Toaster.PopModal();
        return true;
    }
}
