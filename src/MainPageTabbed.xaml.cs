/*
 * Root tabbed page of the app; its tabs bind to a view model created with the page.
 */
using MelvaRix.DatabaseHelper;
using MelvaRix.Models.Tables;
using MelvaRix.ViewModels;
using MelvaRix.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPageTabbed : TabbedPage
    {
        private readonly MainTabbedPageVM _vm = new MainTabbedPageVM();
        public MainPageTabbed()
        {
            InitializeComponent();
            // Set after InitializeComponent, so XAML bindings resolve against this view model.
            BindingContext = _vm;

        }
    }
}
