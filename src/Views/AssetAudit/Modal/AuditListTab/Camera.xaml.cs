/*
 * Modal camera page that keeps the ZXing scanner and the view model's IsAnalyzing flag on only
 * while the page is visible. Each scan result plays a system sound and hands the text to the view
 * model. The modal closes when the view model accepts the data and the exit checkbox is ticked.
 */
using System;
using Xamarin.Forms;
using MelvaRix.Interface;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.AssetAudit.Modal.AuditListTab;

namespace MelvaRix.Views.AssetAudit.Modal.AuditListTab;


public partial class Camera : ContentPage
{
    private CameraVM _vm = new CameraVM();

    public Camera()
    {
        InitializeComponent();
        // Black at alpha 0.42, so whatever lies beneath the modal shows through.
        PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 0.42);
        BindingContext = _vm;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        ScannerX.IsScanning = true;
        _vm.IsAnalyzing = true;
    }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ScannerX.IsScanning = false;
        _vm.IsAnalyzing = false;
    }
    private void ScannerX_OnScanResult(ZXing.Result result)
    {
        // The scan callback may arrive off the UI thread, so the sound, view model and UI work run
        // on the main thread.
        Device.BeginInvokeOnMainThread(async () =>
        {
            Console.WriteLine(result.Text);
            // Play ding sound
            DependencyService.Get<ISystemSound>().SystemSound(1);

            // Populate data
            if (await _vm.PassData(result.Text))
            {
                if (CheckBoxExit.IsChecked)
                {
                    Toaster.PopModal();
                }
            }
        });
    }
}
