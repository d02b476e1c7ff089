/*
 * Shows an alert with the total, open and closed counts of asset audit records when
 * AboutAuditCommand runs, and raises change notifications for TotalAuditCount.
 */
using System;
using System.Windows.Input;
using System.ComponentModel;
using Xamarin.Forms;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using MelvaRix.Interface.DA;
using MelvaRix.Utilities;

namespace MelvaRix.ViewModels.AssetAudit
{
    public class IndexVM : INotifyPropertyChanged
    {
        ITblAssetAuditDA _tblAssetAuditDA = DependencyService.Get<ITblAssetAuditDA>();

        #region
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion


        #region
        //COMMANDS
        public ICommand AboutAuditCommand => new Command(AboutAudit);

        #endregion
        private int _totalAuditCount;

        public IndexVM()
        {
        }
        public int TotalAuditCount
        {
            get { return _totalAuditCount; }
            set
            {
                _totalAuditCount = value;
                OnPropertyChanged("TotalAuditCount");
            }
        }
        #region


        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is passed.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public async void AboutAudit(object obj)
        {
            try
            {
                // Two queries, true for open and false for closed; the total is their sum, so
                // counts of 1200 and 35 show "Total Record: 1,235" with N0 separators that follow
                // the current culture.
                var _total_audit_open = await _tblAssetAuditDA.GetTotalAuditCountByStatus(true);
                var _total_audit_close = await _tblAssetAuditDA.GetTotalAuditCountByStatus(false);
                string msg = "Total Record: " + (_total_audit_open + _total_audit_close).ToString("N0") + "\nOpen: " + _total_audit_open.ToString("N0") + "\nClosed: " + _total_audit_close.ToString("N0");
                await Application.Current.MainPage.DisplayAlert("About", msg, "OK");
            }
            catch (Exception ex)
            {
                // A failure in either query or in the alert is shown as a toast instead of the
                // alert.
                Toaster.ShowToast(ex.Message);
            }


        }


        #endregion









    }
}
