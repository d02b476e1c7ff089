/*
 * Keeps the signed-in user, their location and a first-install flag in Xamarin.Essentials
 * Preferences, reached through a lazily created shared instance. Getters read the stored value on
 * each call and fall back to true, 0 or an empty string when nothing is stored. Setters write
 * first and then raise PropertyChanged with the property's own name, so bindings refresh.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;

namespace MelvaRix.Utilities
{
    public class CurrentUser : INotifyPropertyChanged
    {
        private static CurrentUser? _currentUser;
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A fixed value with no setter; it is never stored and never raises a change notice.
        /// </summary>
        public String Env { get=> "LITE"; }
        public static CurrentUser _CurrentUser =>
                    _currentUser ?? (_currentUser = new CurrentUser());

        public Boolean First_App_Install
        {
            // Defaults to true, so it reads true until something sets it to false; the stored key
            // name differs from the property name.
            get => Preferences.Get("FirstAppInstall", true);
            set
            {
                Preferences.Set("FirstAppInstall", value);
                OnPropertyChanged();
            }
        }
        public int LoggedUserID
        {
            // Zero means no user ID is stored; each new TblLogs row copies this value when it is
            // constructed.
            get=>Preferences.Get("LoggedUserID", 0);
            set
            {
                Preferences.Set("LoggedUserID", value);
                OnPropertyChanged();
            }
        }
        public int LoggedUserTypeID
        {
            get => Preferences.Get("LoggedUserTypeID", 0);
            set
            {
                Preferences.Set("LoggedUserTypeID", value);
                OnPropertyChanged();
            }
        }
        public String LoggedUserName
        {
            get=>Preferences.Get("LoggedUserName", "");
            set
            {
                Preferences.Set("LoggedUserName", value);
                OnPropertyChanged();
            }
        }
        public int LoggedLocationID
        {
            get => Preferences.Get("LoggedLocationID", 0);
            set
            {
                Preferences.Set("LoggedLocationID", value);
                OnPropertyChanged();
            }
        }
        public String LoggedLocationName
        {
            get=>Preferences.Get("LoggedLocationName", "");
            set
            {
                Preferences.Set("LoggedLocationName", value);
                OnPropertyChanged();
            }
        }
    }
}
