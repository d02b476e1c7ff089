/*
 * Code-behind for a contact page: it creates its view model once per page instance, binds it, and
 * sets a semi-transparent black page background with alpha 0.42.
 */
using MelvaRix.Utilities;
using MelvaRix.ViewModels.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactUsPage : ContentPage
    {
        private ContactUsVM _vm = new ContactUsVM();

        public ContactUsPage()
        {
            InitializeComponent();
            BackgroundColor = Color.FromRgba(0, 0, 0, 0.42);
            BindingContext = _vm;
        }
    }
}
