/*
 * Holds the main page's session check and a bindable ModalShield value. IsSessionValid opens the
 * login page modally when the current user's LoggedUserID is 0.
 */
using MelvaRix.Models;
using MelvaRix.Utilities;
using MelvaRix.Views.Login;
using System;
using Xamarin.Forms;
using static Xamarin.Forms.Device;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using CSLibrary;
using Xamarin.Forms.Internals;
using ZXing.QrCode.Internal;
using MelvaRix.Models.Zebra;

namespace MelvaRix.ViewModels
{
    public class MainPageVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Created when the view model is built, and read by IsSessionValid.
        /// </summary>
        private CurrentUser _currentUser = new();
        public int ModalShield { get { return _modal_shield; } set { _modal_shield = value; OnPropertyChanged("ModalShield"); } }
        private int _modal_shield;
        public async void IsSessionValid()
        {
            if(_currentUser.LoggedUserID == 0)
            {
                // Pushed onto the main page's modal stack with animation turned off.
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(new Views.Login.Index(), false);
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the handler locally so it cannot become null between the check and the call.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] String propertyName = null)
        {
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
