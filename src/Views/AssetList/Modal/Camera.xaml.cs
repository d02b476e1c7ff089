/*
 * Modal barcode scanner that runs only while the page is visible and hands each decoded text to
 * CameraVM. Scanning and the view model's IsAnalyzing flag are switched on in OnAppearing and off
 * in OnDisappearing. After a scan is accepted, the modal closes if the exit checkbox is ticked.
 */
using System;
using MelvaRix.Interface;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.AssetList.Modal;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;

namespace MelvaRix.Views.AssetList.Modal
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Camera : ContentPage
	{
		private CameraVM _vm = new CameraVM();

		public Camera()
		{
			InitializeComponent();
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
		
		private void ScannerX_OnScanResult(Result result)
		{
			// The scan callback is marshalled to the main thread before it plays a sound, awaits
			// PassData and may pop the modal.
			Device.BeginInvokeOnMainThread(async () => {
				Console.WriteLine(result.Text);
				DependencyService.Get<ISystemSound>().SystemSound(1);
				var response = await _vm.PassData(result.Text);
				// The modal is closed only when PassData reports true and CheckBoxExit is ticked.
				if (response)
				{
					if (CheckBoxExit.IsChecked)
					{
						Toaster.PopModal();
					}
				}
			});
		}
	}
}
