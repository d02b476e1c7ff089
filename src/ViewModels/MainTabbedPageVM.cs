/*
 * Exposes a PageTitle for the tabbed page that raises a change notification whenever it is set.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MelvaRix.ViewModels
{
    public class MainTabbedPageVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] String propertyName = null)
        {
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Starts as an empty string rather than null, so a bound title begins blank.
        /// </summary>
        private string _pageTitle = string.Empty;
        public string PageTitle { get { return _pageTitle; } set { _pageTitle = value; OnPropertyChanged("PageTitle"); } }
    }
}
