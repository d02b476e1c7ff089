/*
 * Code-behind for a device list page that starts device and Bluetooth event handling plus scanning
 * when shown, and clears the events and stops scanning when hidden.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.Settings
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CSLDevicePage : ContentPage
	{
		private ViewModels.DeviceListPageViewModel _vm = new ViewModels.DeviceListPageViewModel();
		public CSLDevicePage()
		{
			InitializeComponent();
			PageBody.BackgroundColor = Color.FromRgba(0.0, 0.0, 0.0, 0.42);
			BindingContext = _vm;
		}

		protected async override void OnAppearing()
		{
			base.OnAppearing();
			// The view model calls run on a thread-pool task rather than on the UI thread.
			await Task.Run(() =>
			{
				_vm.Device_AND_BluetoothEvents();
				_vm.StartScanningForDevices();
			});
		}

		protected async override void OnDisappearing()
		{
			base.OnDisappearing();
			await Task.Run(() =>
			{
				_vm.CSLClearEvents();
				_vm.StopScanningForDevices();
			});
		}
	}
}
