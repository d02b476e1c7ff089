/*
 * Android editor renderer that copies a CustomEditor's AlignText onto the native control's Gravity
 * when an element is attached.
 */
using Android.Content;
using MelvaRix.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Talrarex.Droid.ElementRenderers
{
    public class EditorRend : EditorRenderer
    {
        public EditorRend(Context context) : base(context)
        {

        }
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            // The base call runs first because it creates Control; without it, the null check
            // below would skip the alignment.
            base.OnElementChanged(e);
            if (Control != null)
            {
                if (e.NewElement is CustomEditor editor)
                {
                Control.Gravity = editor.AlignText;

                }

            }
        }
    }
}
