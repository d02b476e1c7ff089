/*
 * Modal for adding or editing a location. With no argument the title reads "New Location". With an
 * argument the title becomes "Edit Location" and the argument is cast to TblLocation as the view
 * model's current data, so any other type throws InvalidCastException.
 */
using MelvaRix.Models.Tables;
using MelvaRix.ViewModels.Location.Modal;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.Location.Modal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterOrEdit : ContentPage
    {
        private RegisterVM _vm = new RegisterVM();
        public RegisterOrEdit(object obj = null)
        {
            InitializeComponent();
            PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 42);
            BindingContext = _vm;

            _vm.ModalTitle = "New Location";
            if (obj != null)
            {
                _vm.ModalTitle = "Edit Location";
                _vm.CurrentSelectedData = (TblLocation)obj;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
