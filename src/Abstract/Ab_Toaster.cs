/*
 * Shared base for the app's view models: every bindable property raises PropertyChanged through
 * OnPropertyChanged, and the class adds toast helpers, a tag-locate command, a file-size probe and
 * a login check. Each new instance resolves its logger from DependencyService in a field
 * initializer and then restores first-run defaults in the constructor, so services must be
 * registered before any view model is built. Import counters and the invalid-row list are exposed
 * for binding, but the invalid-row list and DataDictionary are static and so are shared by every
 * view model. RFID and barcode modes start from saved preferences and are copied to the current
 * device settings on each change.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MelvaRix.Config.CPL.Events;
using MelvaRix.Config.CPL.Receivers;
using MelvaRix.DatabaseHelper;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Utilities;
using MelvaRix.Views;
using MelvaRix.Views.Login;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelvaRix.Abstract
{
    /// <summary>
    /// Details Log
    /// 10 Asset
    /// 10 Auditor
    /// 10 AuditDetails
    /// 10 Assignee
    /// 10 AssignDetail
    /// 1 Location
    /// 10 Branch
    /// 10 BranchArea
    /// 10 Suppliers
    /// 10 AssetType
    /// 10 Condition
    /// 10 Personnel
    /// 10 Maintenance
    /// </summary>
    public abstract class Ab_Toaster : INotifyPropertyChanged
    {
        public enum Known_Limits
        {
            Asset = 10,
            AuditTaker = 10,
            AuditDetails = 10,
            Assignee = 10,
            AssignDetails = 10,
            Location = 1,
            Branch = 10,
            BranchArea = 10,
            Suppliers = 10,
            AssetType = 10,
            Condition = 10,
            Personnels = 10,
            Maintenance = 10
        }

        public CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Static, so entries added by one view model stay visible to every other instance for the
        /// life of the process.
        /// </summary>
        public static SortedDictionary<string, int> DataDictionary = new SortedDictionary<string, int>();
        /// <summary>
        /// Static backing list for InvalidDatas; replacing it through that setter changes what
        /// every instance returns.
        /// </summary>
        private static List<ImportDataModel> _invalid_Data = new List<ImportDataModel>();
        /// <summary>
        /// Resolved when the field initializer runs, so ILogsDA must already be registered;
        /// MainActivity registers it in ResolveDependency before it loads the app.
        /// </summary>
        public ILogsDA _logger = DependencyService.Get<ILogsDA>();
        private RestoreDefaultDA _defaults = new RestoreDefaultDA();
        public CurrentUser _currentUser = new CurrentUser();
        public event PropertyChangedEventHandler PropertyChanged;
        private bool _islistLoading;
        private bool _istogglerEnable;
        public int _moduleID;
        public int _modal_shield;
        private string _filename;
        private int _valid_records;
        private int _invalid_records;
        private int _valid_record_details;
        private int _invalid_record_details;
        /// <summary>
        /// Read once per instance from saved preferences, defaulting to false; the setters below do
        /// not write back to preferences.
        /// </summary>
        private bool _isRFIDMode = Preferences.Get("IsRFID", false);
        private bool _isBarcodeMode = Preferences.Get("IsBarcode", false);
        private bool _buttonEnable = true;
        private string _modalTitle = "";
        private string _importStatus = "Not ready";
        public Ab_Toaster()
        {
            // Field initializers have already run when this line executes. It runs on every
            // construction, so each new view model calls Restore_First_App_Run.
            _defaults.Restore_First_App_Run();
        }

        public int ModalShield
        {
            get { return _modal_shield; }
            set
            {
                _modal_shield = value;
                OnPropertyChanged();
            }
        }

        public int ModuleID
        {
            get { return _moduleID; }
            set
            {
                _moduleID = value;
                OnPropertyChanged();
            }
        }

        public string ModalTitle
        {
            get { return _modalTitle; }
            set
            {
                _modalTitle = value;
                OnPropertyChanged();
            }
        }

        public string FileName
        {
            get { return _filename; }
            set
            {
                _filename = value;
                OnPropertyChanged();
            }
        }

        public string ImportStatus
        {
            get { return _importStatus; }
            set
            {
                _importStatus = value;
                OnPropertyChanged();
            }
        }

        public int ValidRecords
        {
            get { return _valid_records; }
            set
            {
                _valid_records = value;
                OnPropertyChanged();
            }
        }

        public int InvalidRecordDetails
        {
            get { return _invalid_record_details; }
            set
            {
                _invalid_record_details = value;
                OnPropertyChanged();
            }
        }
        public int ValidRecordDetails
        {
            get { return _valid_record_details; }
            set
            {
                _valid_record_details = value;
                OnPropertyChanged();
            }
        }
        public int InvalidRecords
        {
            get { return _invalid_records; }
            set
            {
                _invalid_records = value;
                OnPropertyChanged();
            }
        }

        public List<ImportDataModel> InvalidDatas
        {
            get { return _invalid_Data; }
            set
            {
                _invalid_Data = value;
                OnPropertyChanged();
            }
        }
        public bool ButtonEnable
        {
            get => _buttonEnable;
            set
            {
                _buttonEnable = value;
                OnPropertyChanged();
            }
        }

        public bool IsTogglerEnable
        {
            get => _istogglerEnable;
            set
            {
                _istogglerEnable = value;
                OnPropertyChanged();
            }
        }

        public bool IslistLoading
        {
            get => _islistLoading;
            set
            {
                _islistLoading = value;
                OnPropertyChanged();
            }
        }

        public bool IsRFID
        {
            get => _isRFIDMode;
            set
            {
                _isRFIDMode = value;
                // Also pushes the mode to the shared device settings so code reading CurrentDevice
                // sees the change; the console line logs both modes together.
                CurrentDevice.CurrentDeviceSet.IsRFID = _isRFIDMode;
                OnPropertyChanged();
                System.Console.WriteLine($"RFID: {IsRFID} Barcode:{IsBarcode}");
            }
        }

        public bool IsBarcode
        {
            get => _isBarcodeMode;
            set
            {
                _isBarcodeMode = value;
                CurrentDevice.CurrentDeviceSet.IsBarcode = _isBarcodeMode;
                OnPropertyChanged();
                System.Console.WriteLine($"Barcode: {IsBarcode} RFID:{IsRFID}");
            }
        }

        /// <summary>
        /// A new Command is built on each read of this property, so a binding that reads it again
        /// gets a different instance.
        /// </summary>
        public ICommand LocateCommand => new Command(LocateEPC);

        /// <summary>
        /// Expects the tag identifier as a string command parameter and opens LocateTag modally. A
        /// null parameter shows a prompt, and a non-string parameter fails the cast and is reported
        /// by the catch toast.
        /// </summary>
        private async void LocateEPC(object obj)
        {
            try
            {
                if (obj != null)
                {
                    await Application.Current.MainPage.Navigation.PushModalAsync(new LocateTag((string)obj));
                }
                else
                {
                    Toaster.ShowToast("Please select tag to locate!");
                }
            }
            catch(System.Exception _e)
            {
                Toaster.ShowToast($"Locate error: {_e.Message}");
            }
        }
        public void PopModal()
        {
            Toaster.PopModal();
        }

        public void FailedMsg(string msg)
        {
            Toaster.ShowToast(msg);
        }

        /// <summary>
        /// Shows the same toast as FailedMsg; the two differ only in name.
        /// </summary>
        public void SuccessMsg(string msg)
        {
            Toaster.ShowToast(msg);
        }

        /// <summary>
        /// Picks a summary toast from the two counts: (0, 2) gives failed, (3, 0) gives success and
        /// (3, 2) gives success with failed. (0, 0) and negative counts fall to the last branch and
        /// also show success.
        /// </summary>
        public void TransEvaluator(int success, int failed)
        {
            if (success == 0 && failed > 0)
                Toaster.ShowToast("Failed! Please check logs.");
            else if (success > 0 && failed == 0)
                Toaster.ShowToast("Success!");
            else if (success > 0 && failed > 0)
                Toaster.ShowToast("Success with failed! Please check logs.");
            else
                Toaster.ShowToast("Success!");
        }

        /// <summary>
        /// Returns the stream length in kilobytes, so 2048 bytes gives 2.0. Any failure to open or
        /// measure the file returns 0, which cannot be told apart from an empty file.
        /// </summary>
        public async Task<double> GetStreamSizeAsync(FileResult result)
        {
            try
            {
                using (Stream stream = await result.OpenReadAsync())
                {
                    return stream.Length / 1024.0; // Get stream size in kilobytes (KB)
                }
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// async void, so callers cannot await it. When no user ID is set (0), it pushes the login
        /// page modally on top of the current page.
        /// </summary>
        public async void IsSessionValid()
        {
            if (_currentUser.LoggedUserID == 0)
                await Application.Current.MainPage.Navigation.PushModalAsync(new Views.Login.Index());
        }
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter can call this with
        /// no argument.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
