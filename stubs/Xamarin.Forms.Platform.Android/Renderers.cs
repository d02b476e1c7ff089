// Stand-in for Xamarin.Forms.Platform.Android's renderers: headless native views that carry their element.
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Each renderer is an empty headless View that keeps its element in a bindable attached
    /// property. CreateRendererWithContext first lays an unsized element out at the scaled screen
    /// size, then sizes the view to the element. ToAndroid scales each 0–1 colour channel to 0–255
    /// by truncation, so 0.5 gives 127.
    /// </summary>
    public interface IVisualElementRenderer
    {
        global::Android.Views.View View { get; }
    }

    public static class Platform
    {
        private static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        public static IVisualElementRenderer GetRenderer(VisualElement element) => (IVisualElementRenderer)element.GetValue(RendererProperty);

        public static void SetRenderer(VisualElement element, IVisualElementRenderer renderer) => element.SetValue(RendererProperty, renderer);

        /// <summary>A renderer for the element, laid out at its size (a page that was never laid out gets the screen's).</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var renderer = new VisualElementRenderer<VisualElement>(context);
            renderer.SetElement(element);
            if (element.Width <= 0 || element.Height <= 0)
            {
                var screen = Device.Info.ScaledScreenSize;
                element.Layout(new Rectangle(0, 0, screen.Width, screen.Height));
            }
            renderer.View.Layout(0, 0, (int)element.Width, (int)element.Height);
            return renderer;
        }
    }

    public class ElementChangedEventArgs<TElement> : System.EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public class VisualElementRenderer<TElement> : global::Android.Views.View, IVisualElementRenderer where TElement : VisualElement
    {
        public VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        public global::Android.Views.View View => this;

        public void SetElement(TElement element)
        {
            var old = Element;
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }
    }

    /// <summary>The native text box behind an Entry or an Editor.</summary>
    public class FormsEditText : global::Android.Views.View
    {
        public FormsEditText(Context context) : base(context)
        {
        }

        public ColorStateList BackgroundTintList { get; set; }

        public PorterDuff.Mode BackgroundTintMode { get; set; }

        public GravityFlags Gravity { get; set; }
    }

    public class EntryRenderer : VisualElementRenderer<Entry>
    {
        public EntryRenderer(Context context) : base(context)
        {
            Control = new FormsEditText(context);
        }

        public FormsEditText Control { get; }
    }

    public class EditorRenderer : VisualElementRenderer<Editor>
    {
        public EditorRenderer(Context context) : base(context)
        {
            Control = new FormsEditText(context);
        }

        public FormsEditText Control { get; }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Xamarin.Forms.Color color) =>
            new global::Android.Graphics.Color((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
    }
}
