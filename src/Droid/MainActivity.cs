/*
 * Android entry activity that boots the Forms app and gates it on runtime permissions. OnCreate
 * initializes the platform libraries, registers every DependencyService implementation, and loads
 * App with the SQLite database path. It then requests the permissions the Android version needs,
 * and refusing any of them closes the process. Bluetooth permission and enable requests use their
 * own request codes and one stored callback each, which keeps them apart from the general
 * permission result path in OnRequestPermissionsResult. A static reference to the last created
 * activity is kept for code that needs an Activity outside this class.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using MelvaRix.Config.CPL;
using MelvaRix.DatabaseHelper;
using MelvaRix.Interface;
using MelvaRix.Interface.Config;
using MelvaRix.Interface.DA;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;
using MelvaRix.Config.DWConfig;
using MelvaRix.Models;
using AndroidProcess = Android.OS.Process;
using MelvaRix.Utilities;
using System.Net.NetworkInformation;

namespace MelvaRix.Droid
{
    [Activity(MainLauncher = false, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        #region [ Permission variables ]
        /// <summary>
        /// Results with this code go only to the stored Bluetooth callback and never reach
        /// Launcher.
        /// </summary>
        private const int BLUETOOTH_PERMISSION_REQUEST_CODE = 1001;
        private const int BLUETOOTH_ENABLE_REQUEST_CODE = 1002;
        /// <summary>
        /// Only one pending callback of each kind is held, so a second request made before the
        /// first result arrives replaces the earlier callback.
        /// </summary>
        private Action<bool> _onRequestPermissionsResult;
        private Action<bool> _onRequestBTEnable;
        private const int RequestStorageId = 1;
        private const int RequestLegacyPermissionsId = 0;
        #endregion
        private static Activity activity;
        public static MainActivity instance { get; set; }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            global::Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Xamarin.Essentials.Platform.Init(Application);
            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            // Set on each OnCreate, so GetActivity returns the most recently created instance.
            activity = this;
            Talrarex.Droid.CSLReaderSound.Initialization();
            string fileName = "Talrarex_tr_renvodor.sqlite";

            string documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            // The database file lives in the app's personal documents folder, and its full path is
            // handed to App.
            string path = System.IO.Path.Combine(documentsPath, fileName);

            // Registration must come before LoadApplication, because App and the view models
            // resolve services as they are built, such as the logger field in Ab_Toaster.
            ResolveDependency();
            LoadApplication(new App(path));

            #region [ Permission Request ]
            // Requested after the app is loaded; a refusal later ends the process through
            // Launcher.
            CheckPermissions();
            #endregion
        }

        #region [ Permission methods ]
        private void CheckPermissions()
        {
            string[] PermissionsLegacy = {
            Manifest.Permission.AccessCoarseLocation,
            Manifest.Permission.AccessFineLocation,
            };
            string[] Permissions = {
            Manifest.Permission.BluetoothConnect,
            Manifest.Permission.BluetoothScan,
            Manifest.Permission.AccessFineLocation,
            Manifest.Permission.Camera
            };

            
            // Below Android 12 (API S), only the two location permissions are requested, under
            // code 0. From 12 on, Bluetooth connect and scan, fine location and camera are
            // requested under code 1.
            if (Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.S)
            {
                Permissions = PermissionsLegacy;
                RequestPermissionsIfNecessary(Permissions, RequestLegacyPermissionsId);
            }
            else
            {
                RequestPermissionsIfNecessary(Permissions, RequestStorageId);
            }
        }
        private void RequestPermissionsIfNecessary(String[] permissions, int requestCode)
        {
            // Only permissions not yet granted are asked for. If all are already granted, no
            // dialog appears and Launcher(0) runs directly.
            var permissionsToRequest = permissions
                .Where(permission => ContextCompat.CheckSelfPermission(this, permission) != Permission.Granted)
                .ToArray();

            if (permissionsToRequest.Any())
            {
                ActivityCompat.RequestPermissions(this, permissionsToRequest, requestCode);
            }
            else
            {
                // All permissions are already granted
                Launcher(0);
            }
        }

        internal static Activity GetActivity()
        {
            return activity;
        }

        /// <summary>
        /// With no refusals it only logs. With any refusal it shows a toast, waits one second so
        /// the toast can be seen, then kills the process.
        /// </summary>
        async void Launcher(int denies)
        {
            if (denies == 0)
            {
                System.Console.WriteLine("All permissions granted. LoadApplication logic here.");
            }
            else
            {
                Toaster.ShowToast("Please check permissions!");
                await Task.Delay(1000);
                AndroidProcess.KillProcess(AndroidProcess.MyPid());
            }
        }
        public override void OnRequestPermissionsResult(int requestCode, String[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // An empty result array, as when the request is cancelled, counts as zero denies, so
            // Launcher treats it as success. The Bluetooth path instead requires at least one
            // result.
            int denies = grantResults.Count(result => result != Permission.Granted);
            if (requestCode == BLUETOOTH_PERMISSION_REQUEST_CODE)
            {
                _onRequestPermissionsResult?.Invoke(grantResults.Length > 0 && denies == 0);
                // Cleared after use so that a later result with this code does not reuse an old
                // callback.
                _onRequestPermissionsResult = null;
                return;
            }
            Launcher(denies);
        }
        // Method to check and request Bluetooth permission
        internal void CheckBTPermission(Action<bool> onRequestPermissionsResult)
        {
            _onRequestPermissionsResult = onRequestPermissionsResult;
            // Android 11 and below have no runtime Bluetooth connect permission, so the callback
            // is told true at once without asking.
            if (Build.VERSION.SdkInt <= BuildVersionCodes.R) // Android 11 and below
            {
                _onRequestPermissionsResult?.Invoke(true);
                _onRequestPermissionsResult = null;

            }
            else if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, Manifest.Permission.BluetoothConnect) == Android.Content.PM.Permission.Granted)
            {
                // Permission is already granted
                _onRequestPermissionsResult?.Invoke(true);
                _onRequestPermissionsResult = null;
            }
            else
            {
                // Request Bluetooth permissions
                string[] permissions = { Manifest.Permission.BluetoothConnect, Manifest.Permission.BluetoothScan };
                // The callback stays stored and is answered in OnRequestPermissionsResult under
                // BLUETOOTH_PERMISSION_REQUEST_CODE.
                base.RequestPermissions(permissions, BLUETOOTH_PERMISSION_REQUEST_CODE);
            }
        }

        // Method to check if Bluetooth is enabled
        internal void CheckBTEnable(Action<bool> onRequestBTEnable)
        {
            _onRequestBTEnable = onRequestBTEnable;
            // Opens the system dialog that asks the user to turn Bluetooth on; the result returns
            // to the activity under BLUETOOTH_ENABLE_REQUEST_CODE.
            Intent enableBtIntent = new Intent(Android.Bluetooth.BluetoothAdapter.ActionRequestEnable);
            this.StartActivityForResult(enableBtIntent, BLUETOOTH_ENABLE_REQUEST_CODE);
        }

        /// <summary>
        /// Maps each data-access, reader, scanner, sound and screen-capture interface to its
        /// implementation, so shared code can resolve them with DependencyService.Get.
        /// </summary>
        private void ResolveDependency()
        {
            //DS Data Interface DI
            DependencyService.Register<ITblAssetListDA, TblAssetListDA>();
            DependencyService.Register<ITblAssetAssignDA, TblAssetAssignDA>();
            DependencyService.Register<ITblAssetAssignDetailsDA, TblAssetAssignDetailsDA>();
            DependencyService.Register<ITblAssetAuditDA, TblAssetAuditDA>();
            DependencyService.Register<ITblAssetAuditDetailsDA, TblAssetAuditDetailsDA>();
            DependencyService.Register<ITblLocationDA, TblLocationDA>();
            DependencyService.Register<ITblBranchDA, TblBranchDA>();
            DependencyService.Register<ITblBranchAreaDA, TblBranchAreaDA>();
            DependencyService.Register<ITblSupplierDA, TblSupplierDA>();
            DependencyService.Register<ITblPersonnelDA, TblPersonnelDA>();
            DependencyService.Register<ITblUserAccountDA, TblUserAccountDA>();
            DependencyService.Register<ITblUserActionsDA, TblUserActionsDA>();
            DependencyService.Register<ITblUserActionsRightsDA, TblUserActionsRightsDA>();
            DependencyService.Register<ITblUserModulesDA, TblUserModulesDA>();
            DependencyService.Register<ITblAssetTypeDA, TblAssetTypeDA>();
            DependencyService.Register<ITblAssetConditionDA, TblAssetConditionDA>();
            DependencyService.Register<ITblUserAccountDA, TblUserAccountDA>();
            //RFID Reader Interface DI
            DependencyService.Register<ICipherLab, CipherLabImp>();
            DependencyService.Register<ILogsDA, TblLogsDA>();

            //Datawedge
            DependencyService.Register<IDWScanner, DWScanner>();

            //Reader sounds and screen capture
            DependencyService.Register<ISystemSound, Talrarex.Droid.CSLReaderSound>();
            DependencyService.Register<IScreenCapture, ScreenCapture>();
        }
        #endregion
    }
}
