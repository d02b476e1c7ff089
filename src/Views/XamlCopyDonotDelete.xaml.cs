/*
 * Empty XAML-backed page. Its constructor only inflates the markup.
 */
using MelvaRix.DatabaseHelper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class XamlCopyDonotDelete : ContentPage
    {
        public XamlCopyDonotDelete()
        {
            InitializeComponent();
        }

        
    }
}
