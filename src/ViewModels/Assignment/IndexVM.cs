/*
 * Shows an About alert with the total, open and closed counts of asset assignments read through
 * ITblAssetAssignDA, and raises its own PropertyChanged events for TotalAssignCount.
 */
using MelvaRix.Interface.DA;
using MelvaRix.Utilities;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MelvaRix.ViewModels.Assignment
{
    class IndexVM : INotifyPropertyChanged
    {
        private int _totalAssignCount;
        private ITblAssetAssignDA _tblAssetAssignDA = DependencyService.Get<ITblAssetAssignDA>();

        public event PropertyChangedEventHandler PropertyChanged;


        public int TotalAssignCount
        {
            get
            {
                return _totalAssignCount;
            }
            set
            {
                _totalAssignCount = value;
                OnPropertyChanged(nameof(TotalAssignCount));
            }
        }

        public ICommand AboutAssignCommand => new Command(AboutAssign);

        /// <summary>
        /// async void so it can run from AboutAssignCommand; failures are logged and shown as a
        /// toast instead of propagating.
        /// </summary>
        public async void AboutAssign(object obj)
        {
            System.Console.WriteLine("AboutAssign method called.");
            try
            {
                // The status flag true gives the open count and false the closed count; the total
                // is their sum rather than a separate query.
                int total_assign_open = await _tblAssetAssignDA.GetTotalAssignCountByStatus(true);
                int total_assign_closed = await _tblAssetAssignDA.GetTotalAssignCountByStatus(false);

                // N0 formats with group separators and no decimals for the current culture, so
                // 12345 becomes 12,345 under an English culture.
                string data = "Total Record: " + (total_assign_open + total_assign_closed)
                    .ToString("N0") + "\nOpen: " + total_assign_open
                    .ToString("N0") + "\nClosed: " + total_assign_closed
                    .ToString("N0");

                await Application.Current.MainPage.DisplayAlert("About", data, "OK");
                System.Console.WriteLine("Display Alert executed.");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error in AboutAssign: " + ex.Message);
                Toaster.ShowToast(ex.Message);
            }
        }

        /// <summary>
        /// CallerMemberName supplies the calling member's name when none is passed; the
        /// TotalAssignCount setter passes its name explicitly.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
