/*
 * Android entry renderer that tints the native background of a CustomEntry with FocusedColor while
 * focused and with gray otherwise. OnElementChanged sets the starting tint and hooks the entry's
 * Focused and Unfocused events. OnFocusChanged applies the same choice when the renderer view
 * itself changes focus.
 */
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Android.Graphics;

namespace Talrarex.Droid.ElementRenderers
{
    public class EntryRend : EntryRenderer
    {
        public EntryRend(Context context) : base(context)
        {

        }
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                if(e.NewElement is global::CustomRenderer.CustomEntry entry)
                {
                    // The starting tint is FocusedColor even before the entry has focus; the first
                    // Unfocused event or focus change turns it gray.
                    Control.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(entry.FocusedColor.ToAndroid());

                    // The tint mode is set only on Lollipop and later, so older versions keep
                    // their default blend.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                    {
                        Control.BackgroundTintMode = PorterDuff.Mode.SrcAtop;
                    }

                    // Focus goes to the inner text field, not to this renderer: the tint follows the entry's focus events.
                    entry.Focused += (sender, args) => Control.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(entry.FocusedColor.ToAndroid());
                    entry.Unfocused += (sender, args) => Control.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(Xamarin.Forms.Color.Gray.ToAndroid());
                }
            }
        }

        protected override void OnFocusChanged(bool gainFocus, Android.Views.FocusSearchDirection direction, Android.Graphics.Rect previouslyFocusedRect)
        {
            base.OnFocusChanged(gainFocus, direction, previouslyFocusedRect);


            if (Control != null)
            {
                if(Element is global::CustomRenderer.CustomEntry entry)
                {
                    // gainFocus picks the color, so the same rule holds whichever path fires, the
                    // event handlers or this override.
                    Control.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(gainFocus ? entry.FocusedColor.ToAndroid() : Xamarin.Forms.Color.Gray.ToAndroid());

                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                    {
                        Control.BackgroundTintMode = PorterDuff.Mode.SrcAtop;
                    }
                }
            }
        }
    }
}
