/*
 * Drives the Zebra DataWedge scanner through its intent API: enables or disables the scanner
 * plug-in, sets the decoders, starts a soft scan, and raises OnScanDataCollected for each barcode
 * that DataWedge broadcasts to the app's scan action.
 */
using System;
using Android.Content;
using MelvaRix.DWModels;
using MelvaRix.Interface.Config;

namespace MelvaRix.Config.DWConfig
{
    /// <summary>
    /// The same object both sends commands and receives the scan broadcasts. Disable therefore has
    /// to be called on the same instance that called Enable, or the receiver stays registered.
    /// </summary>
    public class DWScanner : BroadcastReceiver, IDWScanner
    {
        private const string ACTION_DATAWEDGE = "com.symbol.datawedge.api.ACTION";
        private const string ACTION_SCAN = "MelvaRix.DataWedge.SCAN";
        private const string EXTRA_DATA = "com.symbol.datawedge.data_string";
        private const string EXTRA_TYPE = "com.symbol.datawedge.label_type";
        /// <summary>
        /// Guards against registering the receiver twice or unregistering one that was never
        /// registered; Android's UnregisterReceiver throws IllegalArgumentException for an unknown
        /// receiver.
        /// </summary>
        private bool _registered;

        public event EventHandler<StatusEventArgs> OnScanDataCollected;

        public void Enable()
        {
            SendCommand("com.symbol.datawedge.api.SCANNER_INPUT_PLUGIN", "ENABLE_PLUGIN");
            // The enable command goes out on every call, but the receiver is registered only once.
            if (!_registered)
            {
                var filter = new IntentFilter();
                filter.AddAction(ACTION_SCAN);
                Android.App.Application.Context.RegisterReceiver(this, filter);
                _registered = true;
            }
        }

        public void Disable()
        {
            // Always sends DISABLE_PLUGIN, then unregisters only if Enable had registered, so a
            // second call only resends the command.
            SendCommand("com.symbol.datawedge.api.SCANNER_INPUT_PLUGIN", "DISABLE_PLUGIN");
            if (_registered)
            {
                Android.App.Application.Context.UnregisterReceiver(this);
                _registered = false;
            }
        }

        public void Read()
        {
            // TOGGLE_SCANNING flips the soft trigger, so a call made while a scan is running stops
            // that scan instead of starting a new one.
            SendCommand("com.symbol.datawedge.api.SOFT_SCAN_TRIGGER", "TOGGLE_SCANNING");
        }

        public void SetConfig(DWScannerConfig a_config)
        {
            // Builds one broadcast that names the profile MelvaRix, the action scans are delivered
            // with, and the two UPC-E flags from a_config. A null a_config throws
            // NullReferenceException on the property reads.
            var intent = new Intent(ACTION_DATAWEDGE);
            intent.PutExtra("com.symbol.datawedge.api.SET_CONFIG", "MelvaRix");
            intent.PutExtra("intent_action", ACTION_SCAN);
            intent.PutExtra("decoder_upce0", a_config.IsUPCE0);
            intent.PutExtra("decoder_upce1", a_config.IsUPCE1);
            Android.App.Application.Context.SendBroadcast(intent);
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // Intents with any other action are ignored. The handler gets the data string and
            // label type, and either is null if its extra is missing.
            if (intent.Action == ACTION_SCAN)
            {
                OnScanDataCollected?.Invoke(this, new StatusEventArgs(intent.GetStringExtra(EXTRA_DATA), intent.GetStringExtra(EXTRA_TYPE)));
            }
        }

        /// <summary>
        /// Every command goes out as an ACTION_DATAWEDGE broadcast that carries a single string
        /// extra.
        /// </summary>
        private void SendCommand(string extra, string value)
        {
            var intent = new Intent(ACTION_DATAWEDGE);
            intent.PutExtra(extra, value);
            Android.App.Application.Context.SendBroadcast(intent);
        }
    }
}
