/*
 * Hosts the app: the constructor stores the database path handed in by the platform project and
 * opens a tabbed root page inside a navigation stack, then startup awaits the default-table load.
 */
using System;
using Xamarin.Forms;
using MelvaRix.Views;
using SQLite;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using MelvaRix.Models;
using MelvaRix.DatabaseHelper;


namespace MelvaRix
{
    public partial class App : Application
    {
        /// <summary>
        /// Shared static connection handle; it is not assigned in this file.
        /// </summary>
        public static SQLiteAsyncConnection db;
        public static string DatabaseLocation = string.Empty;

        private readonly RestoreDefaultDA _restoreDefaultDA;

        public App(string dbloc)
        {            
            InitializeComponent();
            // Stored before anything else runs, so the path is already in place when OnStart runs.
            DatabaseLocation = dbloc;
            _restoreDefaultDA = new RestoreDefaultDA();
            MainPage = new NavigationPage(new MainPageTabbed());
        }

        protected override async void OnStart()
        {
            await _restoreDefaultDA.LoadTable();
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
