/*
 * Code-behind for the settings page; each appearance sets the page title, refreshes reader
 * properties, selects the current reader, subscribes to messages and loads limits.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using MelvaRix.ViewModels;
using MelvaRix.ViewModels.Settings;

namespace MelvaRix.Views.Settings
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Index : ContentPage
	{
		private IndexVM _vm;

		public Index()
		{
			this.InitializeComponent();
			base.BindingContext = this._vm = new IndexVM();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			new MainTabbedPageVM().PageTitle = "Settings";
			// Each reader property is assigned its own current value, which runs its setter again
			// on every appearance.
			_vm.ReaderAntennaPower = _vm.ReaderAntennaPower;
			_vm.ReaderType = _vm.ReaderType;
			_vm.ReaderModelType = _vm.ReaderModelType;
			_vm.ReaderSerial = _vm.ReaderSerial;
			this.ReaderPicker.SelectedItem = this._vm.SelectedReader;
			this._vm.MsgCenter();
			this._vm.LoadLimits();
		}
	}
}
