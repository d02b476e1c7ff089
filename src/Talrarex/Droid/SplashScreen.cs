/*
 * Launcher activity shown under SplashTheme that immediately starts MainActivity. NoHistory keeps
 * it out of the back stack, and rotation or resize is handled without recreating it.
 */
using Android.App;
using Android.Content;
using Android.OS;
using MelvaRix.Droid;

namespace Talrarex.Droid
{
    [Activity(Theme = "@style/SplashTheme", MainLauncher = true, NoHistory = true, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class SplashScreen : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StartActivity(new Intent(Android.App.Application.Context, typeof(MainActivity)));
        }
    }
}
