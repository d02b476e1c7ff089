/*
 * Code-behind for a Zebra reader selection page that hooks reader events and refreshes the reader
 * list on each appearance and sends tapped items to SelectedReaderItem.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using MelvaRix.ViewModels.Settings;
using MelvaRix.ViewModels.Zebra;

namespace MelvaRix.Views.Settings
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ZebraDevicePage : ContentPage
	{
		private ZebraDevicePageVM _vm = new ZebraDevicePageVM();

		public ZebraDevicePage()
		{
			this.InitializeComponent();
			this.PageBody.BackgroundColor = Color.FromRgba(0.0, 0.0, 0.0, 0.42);
			base.BindingContext = this._vm;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			this._vm.ZebraGunEvents();
			this._vm.UpdateReaderList();
		}

		private void DeviceLV(object sender, ItemTappedEventArgs e)
		{
			// The tapped item is passed on untyped; the view model decides what to select.
			this._vm.SelectedReaderItem(e.Item);
		}
	}
}
