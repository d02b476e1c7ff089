/*
 * Renders a VisualElement to a byte array, with width and height defaulting to 0.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MelvaRix.Interface
{
    interface IScreenCapture
    {
         System.Threading.Tasks.Task<byte[]> Capture(VisualElement view, int customWidth = 0, int customHeight = 0);
    }
}
