/*
 * Extends the Xamarin.Forms Editor with a bindable AlignText property that holds Android gravity
 * flags. It defaults to horizontal centering, and bindings flow one way, from source to view.
 */
using Android.Views;
using Xamarin.Forms;

namespace MelvaRix.Renderers
{
    public class CustomEditor : Editor
    {
        public static readonly BindableProperty AlignTextProperty =
                    BindableProperty.Create("AlignText",
                            typeof(GravityFlags),
                            typeof(CustomEditor),
                            GravityFlags.CenterHorizontal,
                            BindingMode.OneWay);

        public GravityFlags AlignText
        {
            // Reads and writes go through the BindableProperty, so bindings and styles see the
            // same value.
            get { return (GravityFlags)GetValue(AlignTextProperty); }
            set { SetValue(AlignTextProperty, value); }
        }
    }
}
