/*
 * Code-behind for the supplier add/edit dialog. With no argument it opens as "New Supplier"; with
 * an argument it switches to "Edit Supplier" and gives the record to the view model.
 */
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.Supplier.Modal;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.Supplier.Modal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterOrEdit : ContentPage
    {
        private RegisterVM _vm = new RegisterVM();

        public RegisterOrEdit(object obj = null)
        {
            InitializeComponent();

            BindingContext = _vm;

            PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 42);

            _vm.ModalTitle = "New Supplier";

            if (obj != null)
            {
                _vm.ModalTitle = "Edit Supplier";
                // The argument must be a TblSupplier; any other non-null type makes this cast
                // throw InvalidCastException.
                _vm.CurrentSelectedData = (TblSupplier)obj;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
