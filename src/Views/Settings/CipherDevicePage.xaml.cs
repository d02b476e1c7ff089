/*
 * Code-behind for a settings page that binds CipherLabDevicePageVM. It calls CplGunEvent each time
 * the page appears and CplClearGunEvent each time it disappears, so the two calls stay paired
 * across repeated visits.
 */
using MelvaRix.ViewModels.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CipherDevicePage : ContentPage
    {
        private CipherLabDevicePageVM _vm = new CipherLabDevicePageVM();

        public CipherDevicePage()
        {
            InitializeComponent();
            PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 0.42);
            BindingContext = _vm;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.CplGunEvent();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _vm.CplClearGunEvent();
        }
    }
}
