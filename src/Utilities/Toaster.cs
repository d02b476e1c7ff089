/*
 * Shows short Android toasts and alert pop-ups, and pushes or pops modal pages on the current main
 * page. One static toast reference lets each new message cancel the previous one, so messages do
 * not queue. The navigation helpers are async void, so callers cannot await them and do not
 * receive their exceptions.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Widget;
using MelvaRix.Views;

namespace MelvaRix.Utilities
{
    public class Toaster
    {
        public enum ModuleLists
        {
            AssetList,
            Assignments,
            Audits
        }
        public enum Modals
        {
            ImportCSV
        }
        private static Toast? _currentToast;

        public static void ShowToast(string message)
        {
            // Cancel any currently shown Toast before showing a new one
            _currentToast?.Cancel();

            // Create and show the new Toast
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
             // The toast is created inside the main-thread callback, so the field is only replaced
             // on the UI thread; the Cancel call before it runs on the caller's thread against
             // whichever toast was stored last.
             _currentToast = Toast.MakeText(Application.Context, message, ToastLength.Short);
                _currentToast.Show();
            });
        }

        /// <summary>
        /// Works like ShowToast, but supplies a default message when none is given.
        /// </summary>
        public static void Failed(String message= "Failed please check logs!")
        {
            _currentToast?.Cancel();

            // Create and show the new Toast
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                _currentToast = Toast.MakeText(Application.Context, message, ToastLength.Short);
                _currentToast.Show();
            });
        }

        public static async void LimitReached(string _additional_msg="")
        {
            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Limit Notice", "Current limit for this module has been reached! "+ _additional_msg, "Ok");
        }
        public static async void PopModal()
        {
           await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync(false);
        }
        public static async void ModalPopper(int count)
        {
            // Pops count modal pages one after another without animation, each pop waiting for the
            // one before; a count of zero or less pops nothing.
            for (int i = 0; i < count; i++)
            {
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync(false);
            }
        }
        public static async void LoaderPop()
        {
            // Pushes a LoadingHover page as a modal without animation; it stays open until
            // something pops it, for example PopModal.
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(new LoadingHover(), false);

        }
        public static Task<bool> ModalLimiter(int count = 0)
        {
            // Tests for exact modal stack depth, so count 1 gives true with one page open and
            // false with two; the returned Task is already complete.
            var depth =Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.Count;
            if (depth == count)
            {
                return Task.FromResult(true);
            }
            return Task.FromResult(false);

        }
    }
}
