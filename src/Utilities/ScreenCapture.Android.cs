/*
 * Renders a Xamarin.Forms view into PNG bytes on Android. On the UI thread it finds or creates the
 * view's platform renderer. It then picks a size from the custom arguments, the laid-out size or
 * the requested size, in that order. Finally it lays the native view out at that size, draws it
 * into an ARGB bitmap and compresses the bitmap.
 */
using Android.App;
using Android.Graphics;
using MelvaRix.Interface;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XEPlatform = Xamarin.Essentials.Platform;
namespace MelvaRix.Utilities
{
    public class ScreenCapture : IScreenCapture
    {
        public async Task<byte[]> Capture(VisualElement view, int customWidth = 0, int customHeight = 0)
        {
            // Execute the capture on the UI thread, where Android views are made, laid out and drawn
            return await Device.InvokeOnMainThreadAsync(() =>
            {
                // A view that is already displayed has a renderer. A view that was never shown
                // gets one built against the current activity and attached to it, so later calls
                // reuse that renderer.
                var renderer = Platform.GetRenderer(view);

                // If the renderer is null, we need to manually create one
                if (renderer == null)
                {
                    renderer = Platform.CreateRendererWithContext(view, XEPlatform.CurrentActivity);
                    Platform.SetRenderer(view, renderer);
                }

                var nativeView = renderer.View;

                // Determine width and height for the canvas
                int width = customWidth > 0 ? customWidth : (int)view.Width;
                int height = customHeight > 0 ? customHeight : (int)view.Height;

                // Width and Height stay at -1 until the view has been laid out, so a view that was
                // never shown is laid out here at its requested size.
                if (width <= 0 || height <= 0)
                {
                    // If width or height is not set, fall back to the requested size of the view
                    view.Layout(new Xamarin.Forms.Rectangle(0, 0, view.WidthRequest, view.HeightRequest));
                    width = customWidth > 0 ? customWidth : (int)view.WidthRequest;
                    height = customHeight > 0 ? customHeight : (int)view.HeightRequest;
                }

                if (width <= 0 || height <= 0)
                {
                    // The size is still not positive even after the fallback, for example when no
                    // WidthRequest was set, so there is nothing to draw.
                    throw new Exception("View has invalid dimensions for capture.");
                }

                // Ensure the nativeView has size
                nativeView.Layout(0, 0, width, height);

                // Create bitmap and canvas
                var bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
                var canvas = new Canvas(bitmap);

                // Render view onto canvas
                nativeView.Draw(canvas);

                // Convert the bitmap to byte array
                using (var stream = new MemoryStream())
                {
                    // PNG is lossless, so the quality argument does not change the pixels.
                    bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
                    return stream.ToArray();
                }
            });
        }
    }
}
