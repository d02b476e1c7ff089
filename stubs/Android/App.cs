// Stand-in for Mono.Android's Android.App: the activity lifecycle as the Host drives it (no real Android here).
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public string Theme { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Application : Context
    {
        static Application()
        {
            Context = new Application();
        }

        public static Context Context { get; set; }
    }

    public class Activity : Context
    {
        /// <summary>Raised when an activity asks to start another; the Host starts it.</summary>
        public static event Action<Intent> ActivityStarting;

        public Application Application => (Application)Android.App.Application.Context;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>What Android does when it creates the activity.</summary>
        public void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }

        public void StartActivity(Intent intent)
        {
            ActivityStarting?.Invoke(intent);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            ActivityStarting?.Invoke(intent);
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = new Permission[permissions.Length];
            // Every permission is granted at once and the result callback runs before this method
            // returns; Android asks the user and calls back later with their answers.
            Array.Fill(results, Permission.Granted);
            OnRequestPermissionsResult(requestCode, permissions, results);
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
