/*
 * Scanner overlay page for the assigned-item tab. It turns scanning and analysis on when it
 * appears and off when it disappears. Each scanned text is handed on the main thread to a new
 * RegisterWithReaderVM's CameraEvaluator.
 */
using CustomRenderer;
using MelvaRix.ViewModels.Assignment.Modal.AssignedItemTab;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace MelvaRix.Views.Assignment.Modal.AssignedItemTab
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Camera : ContentPage
    {


        CameraVM _vm = new CameraVM();
        public Camera()
        {
            InitializeComponent();

            // Black with 0.42 alpha, so the page underneath stays partly visible.
            PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 0.42);

            BindingContext = _vm;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Booting Up Camera App
            ScannerX.IsScanning = true;
            _vm.IsAnalyzing = true;
        }
        protected override void OnDisappearing()
        {
            // Exiting camera app
            base.OnDisappearing();

            // Stops the scanner and analysis together so that nothing keeps running after the page
            // leaves.
            ScannerX.IsScanning = false;
            _vm.IsAnalyzing = false;
        }

        private void ScannerX_OnScanResult(ZXing.Result result)
        {
            // Moves the work to the main thread, so CameraEvaluator runs there whatever thread
            // raised the scan result.
            Device.BeginInvokeOnMainThread(() => new RegisterWithReaderVM().CameraEvaluator(result.Text));
        }
    }
}
