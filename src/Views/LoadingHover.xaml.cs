/*
 * Overlay page shown during loading: a translucent black backdrop.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingHover : ContentPage
    {
        public LoadingHover()
        {
            InitializeComponent();
            // The double overload takes 0–1 components, so 0.42 is the alpha.
            PageBody.BackgroundColor = Color.FromRgba(0.0, 0.0, 0.0, 0.42);
        }
    }
}
