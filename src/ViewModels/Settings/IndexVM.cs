/*
 * Backs the settings index screen: the connected reader's identity and antenna power, subscription
 * limit lines, and navigation to reader, contact and web pages. One shared instance comes from
 * SettingsIndexVM, and the reader identity lives in static fields, so every instance sees the same
 * values. MsgCenter must be called before any "ReInitData" message is handled; it fills the
 * identity from a CipherLab receiver, resets it for a ReaderVM, or sets only the serial from a
 * device list. LoadLimits counts rows through the data-access services and formats each count
 * against a fixed limit. Antenna power writes are range-checked per reader before reaching
 * CurrentDevice.
 */
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin;
using Xamarin.Forms;

using MelvaRix.Views.Settings;
using MelvaRix.Utilities;
using MelvaRix.Abstract;
using MelvaRix.Interface;
using MelvaRix.Config.CPL.Receivers;
using MelvaRix.Models.CipherLab;
using MelvaRix.ViewModels.Zebra;
using MelvaRix.Interface.DA;

namespace MelvaRix.ViewModels.Settings
{
    public class IndexVM : Ab_Toaster
    {
        /// <summary>
        /// Created on the first read of SettingsIndexVM and reused after that.
        /// </summary>
        private static IndexVM _settingsVM;
        private static string _special_selected_reader;
        /// <summary>
        /// "N/A" means no reader. ReaderAntennaPower and RedirectSelectedReader compare this
        /// against literal names, so it must match exactly, e.g. "CipherLab" or "Zebra".
        /// </summary>
        private static string _selected_reader = "N/A";
        private static string _readerType = "N/A";
        private static string _reader_modelType = "N/A";
        private static string _reader_serial = "N/A";
        /// <summary>
        /// Per instance, read once from the saved "AntennaPower" preference, and 0 when none is
        /// saved. The setter below does not write it back to Preferences.
        /// </summary>
        private int _readerAntennaPower = Preferences.Get("AntennaPower", 0);
        private string url;
        /// <summary>
        /// Unsubscribing first means repeated calls replace handlers rather than stack them, so
        /// each message runs its handler once. All three share the name "ReInitData", and
        /// MessagingCenter tells them apart by sender type and argument type.
        /// </summary>
        public void MsgCenter()
        {
            MessagingCenter.Unsubscribe<Gun_Receiver, CipherLabGunInfo>(this, "ReInitData");
            MessagingCenter.Subscribe<Gun_Receiver, CipherLabGunInfo>(this, "ReInitData", (sender, arg) =>
            {
                // SelectedReader and ReaderType both take the manufacturer, so a receiver
                // reporting "CipherLab" turns on the 5 to 30 power check below.
                SelectedReader = arg.Manufacturer;
                ReaderType = arg.Manufacturer;
                ReaderModelType = arg.Name;
                ReaderSerial = arg.SerialNumber;
                Console.WriteLine("EXECUTED-----------------");
            });
            
            
            MessagingCenter.Unsubscribe<ReaderVM>(this, "ReInitData");
            MessagingCenter.Subscribe<ReaderVM>(this, "ReInitData", (sender) =>
            {
                // Returns to the no-reader state; SpecialSelectedReader becomes empty rather than
                // "N/A".
                SpecialSelectedReader = "";
                SelectedReader = "N/A";
                ReaderType = "N/A";
                ReaderModelType = "N/A";
                ReaderSerial = "N/A";
                Console.WriteLine("EXECUTED-----------------");
            });
            
            MessagingCenter.Unsubscribe<DeviceListPageViewModel, string>(this, "ReInitData");
            MessagingCenter.Subscribe<DeviceListPageViewModel, string>(this, "ReInitData", (sender, args) =>
            {
                // Only the serial changes; the manufacturer and model keep their previous values.
                ReaderSerial = args;
                Console.WriteLine("EXECUTED-----------------");
            });
        }

        /// <summary>
        /// The first read creates the instance with ??= and later reads return it. Instances made
        /// with new IndexVM() share the static reader fields but not antenna power or the limit
        /// lines.
        /// </summary>
        public static IndexVM SettingsIndexVM => _settingsVM ??= new IndexVM();

        public string SpecialSelectedReader
        {
            get => _special_selected_reader;
            set
            {
                _special_selected_reader = value;
                OnPropertyChanged(nameof(SpecialSelectedReader));
            }
        }

        public string SelectedReader
        {
            get => _selected_reader;
            set
            {
                _selected_reader = value;
                OnPropertyChanged(nameof(SelectedReader));
            }
        }

        public string ReaderType
        {
            get => _readerType;
            set
            {
                _readerType = value;
                OnPropertyChanged(nameof(ReaderType));
            }
        }

        public string ReaderModelType
        {
            get => _reader_modelType;
            set
            {
                _reader_modelType = value;
                OnPropertyChanged(nameof(ReaderModelType));
            }
        }

        public string ReaderSerial
        {
            get => _reader_serial;
            set
            {
                _reader_serial = value;
                OnPropertyChanged(nameof(ReaderSerial));
            }
        }

        public int ReaderAntennaPower
        {
            get => _readerAntennaPower;
            set
            {
                // The 0 to 300 range applies to every reader. A value outside it only shows a
                // toast and changes nothing.
                if (value >= 0 && value <= 300)
                {
                    _readerAntennaPower = value;
                    if (SelectedReader == "CipherLab")
                    {
                        // CipherLab accepts only 5 to 30. For example, 40 passes the outer check,
                        // reaches here, shows the toast and returns before the device is updated
                        // or a change is raised.
                        if (value < 5 || value > 30 )
                        {
                            Toaster.ShowToast("CipherLab valid reading power ranges to 5 ~ 30 only!");
                            return;
                        }
                    }

                    // A Zebra whose model name contains "RFD8500" always gets 180, whatever was
                    // entered, e.g. setting 250 stores and sends 180.
                    if (SelectedReader == "Zebra" && ReaderModelType.Contains("RFD8500"))
                    {
                        _readerAntennaPower = 180;
                    }
                    else
                    {
                        _readerAntennaPower = value;
                    }

                    // The device gets the final value before the notification, so bindings re-read
                    // the adjusted value, such as 180, rather than what was typed.
                    CurrentDevice.CurrentDeviceSet.AntennaPower = _readerAntennaPower;
                    OnPropertyChanged(nameof(ReaderAntennaPower));
                }
                else
                {
                    Toaster.ShowToast("Invalid input! Please input 0 ~ 300 only!");
                }
            }
        }
        
        // Subscription Limiter
        private string _assetLimit;
        /// <summary>
        /// Each limit field holds a finished display line from LoadLimits, not a number, and stays
        /// null until LoadLimits has set that line.
        /// </summary>
        private string _assigneeLimit;
        private string _assigneeDetailsLimit;
        private string _auditTakerLimit;
        private string _auditDetailsLimit;
        private string _locationLimit;
        private string _branchLimit;
        private string _areaLimit;
        private string _personnelLimit;
        private string _supplierLimit;
        private string _conditionLimit;
        private string _assetTypeLimit;
        
        public string AssetLimit
        {
            get =>  _assetLimit;
            set
            {
                _assetLimit = value;
                OnPropertyChanged(nameof(AssetLimit));
            }
        }

        public string AssigneeLimit
        {
            get =>  _assigneeLimit;
            set
            {
                _assigneeLimit = value;
                OnPropertyChanged(nameof(AssigneeLimit));
            }
        }
        
        public string AssigneeDetailsLimit
        {
            get =>  _assigneeDetailsLimit;
            set
            {
                _assigneeDetailsLimit = value;
                OnPropertyChanged(nameof(AssigneeDetailsLimit));
            }
        }
        public string AuditTakerLimit
        {
            get =>  _auditTakerLimit;
            set
            {
                _auditTakerLimit = value;
                OnPropertyChanged(nameof(AuditTakerLimit));
            }
        }
        public string AuditDetailsLimit
        {
            get =>  _auditDetailsLimit;
            set
            {
                _auditDetailsLimit = value;
                OnPropertyChanged(nameof(AuditDetailsLimit));
            }
        }

        public string LocationLimit
        {
            get => _locationLimit;
            set
            {
                _locationLimit = value;
                OnPropertyChanged(nameof(LocationLimit));
            }
        }

        public string BranchLimit
        {
            get => _branchLimit;
            set
            {
                _branchLimit = value;
                OnPropertyChanged(nameof(BranchLimit));
            }
        }

        public string AreaLimit
        {
            get => _areaLimit;
            set
            {
                _areaLimit = value;
                OnPropertyChanged(nameof(AreaLimit));
            }
        }
        
        public string PersonnelLimit
        {
            get => _personnelLimit;
            set
            {
                _personnelLimit = value;
                OnPropertyChanged(nameof(PersonnelLimit));
            }
        }

        public string AssetTypeLimit
        {
            get => _assetTypeLimit;
            set
            {
                _assetTypeLimit = value;
                OnPropertyChanged(nameof(AssetTypeLimit));
            }
        }
        
        public string SupplierLimit
        {
            get => _supplierLimit;
            set
            {
                _supplierLimit = value;
                OnPropertyChanged(nameof(SupplierLimit));
            }
        }        
        public string ConditionLimit
        {
            get => _conditionLimit;
            set
            {
                _conditionLimit = value;
                OnPropertyChanged(nameof(ConditionLimit));
            }
        }


        /// <summary>
        /// These are expression-bodied, so each read of a property builds a new Command around its
        /// method.
        /// </summary>
        public ICommand ReaderGoCommand => new Command(RedirectSelectedReader);
        public ICommand ContactUsCommand => new Command(ContactUsInfo);
        public ICommand NavigatorCommand => new Command(Navigator);

        /// <summary>
        /// A null parameter does nothing, and any string that is not a known reader name shows a
        /// toast. Pages open modally without animation. Because this is async void, exceptions are
        /// caught here and sent to FailedMsg with the class and method name, e.g. "IndexVM VM in
        /// RedirectSelectedReader Ex: " followed by the message.
        /// </summary>
        private async void RedirectSelectedReader(object obj)
        {
            try
            {
                if (obj != null)
                {
                    switch ((string) obj)
                    {
                        case "Zebra":
                            await Application.Current.MainPage.Navigation.PushModalAsync(new ZebraDevicePage(), false);
                            break;
                        case "CipherLab":
                            await Application.Current.MainPage.Navigation.PushModalAsync(new CipherDevicePage(), false);
                            break;
                        case "CSL":
                            await Application.Current.MainPage.Navigation.PushModalAsync(new CSLDevicePage(), false);
                            break;
                        default:
                            Toaster.ShowToast("No reader selected!");
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                FailedMsg(GetType().Name + " VM in "+nameof(RedirectSelectedReader)+" Ex: " + e.Message);
            }
        }

        public async void ContactUsInfo()
        {
            // The contact page opens only when ModalLimiter(0) returns true.
            if (await Toaster.ModalLimiter(0))
            {
                await Application.Current.MainPage.Navigation.PushModalAsync(new ContactUsPage(), false);
            }
        }

        /// <summary>
        /// Works the same way as ContactUsVM.Navigator. The parameter must be an absolute URI
        /// string because new Uri throws on null or relative text, and OpenAsync is not awaited.
        /// </summary>
        private void Navigator(object obj)
        {
            url = (string) obj;
            Launcher.OpenAsync(new Uri(url));
        }

        /// <summary>
        /// Resolves every data-access service first, then awaits the counts one at a time and sets
        /// each line as soon as its count arrives.
        /// </summary>
        public async void LoadLimits()
        {
            ITblAssetListDA _assetDA = DependencyService.Get<ITblAssetListDA>();
            ITblAssetAuditDA _auditorDA = DependencyService.Get<ITblAssetAuditDA>();
            ITblAssetAssignDA _assigneeDA = DependencyService.Get<ITblAssetAssignDA>();
            ITblLocationDA _locDA = DependencyService.Get<ITblLocationDA>();
            ITblBranchDA _branchDA = DependencyService.Get<ITblBranchDA>();
            ITblBranchAreaDA _areaDA = DependencyService.Get<ITblBranchAreaDA>();
            ITblPersonnelDA _personnelDA = DependencyService.Get<ITblPersonnelDA>();
            ITblSupplierDA _supplierDA = DependencyService.Get<ITblSupplierDA>();
            ITblAssetTypeDA _typeDA = DependencyService.Get<ITblAssetTypeDA>();
            ITblAssetConditionDA _conditionDA = DependencyService.Get<ITblAssetConditionDA>();
            // If any count throws, the lines already set keep their new text, later lines keep
            // their old text, and one toast shows the message. A service that is not registered
            // resolves to null, so its CountData call throws inside this try and ends in the same
            // toast.
            try
            {
                var assetAmount = await _assetDA.CountData();
                // N0 adds group separators and no decimals in the current culture, e.g. 1234
                // assets gives "Asset List: 1,234/10" under en-US. The figure after the slash is a
                // fixed literal, not read from storage.
                AssetLimit = $"Asset List: {assetAmount:N0}/{10:N0}";
                var assigneeAmount = await _assigneeDA.CountData();
                AssigneeLimit = $"Assignee: {assigneeAmount:N0}/{10:N0}";
                // The per-assignee and per-auditor lines show only the fixed figure and no count.
                AssigneeDetailsLimit = $"Assign Details: {10:N0} per assignee";
                var auditAmount = await _auditorDA.CountData();
                AuditTakerLimit = $"Auditor: {auditAmount:N0}/{10:N0}";
                AuditDetailsLimit = $"Audit Details: {10:N0} per auditor";
                var locationAmount = await _locDA.CountData();
                // The fixed figure for locations is 1, unlike the 10 shown on the other lines.
                LocationLimit = $"Location: {locationAmount:N0}/{1:N0}";
                var branchAmount = await _branchDA.CountData();
                BranchLimit = $"Branch: {branchAmount:N0}/{10:N0}";
                var areaAmount = await _areaDA.CountData();
                AreaLimit = $"BranchArea: {areaAmount:N0}/{10:N0}";
                var personnelAmount = await _personnelDA.CountData();
                PersonnelLimit = $"Personnel: {personnelAmount:N0}/{10:N0}";
                var supplierAmount = await _supplierDA.CountData();
                SupplierLimit = $"Supplier: {supplierAmount:N0}/{10:N0}";
                var assetTypeAmount = await _typeDA.CountData();
                AssetTypeLimit = $"AssetType: {assetTypeAmount:N0}/{10:N0}";
                var assetConditionAmount = await _conditionDA.CountData();
                ConditionLimit = $"Asset Condition: {assetConditionAmount:N0}/{10:N0}";
            }
            catch (Exception e)
            {
                Toaster.ShowToast("Retrieving limits error:" + e.Message);
            }
        }
    }
}
