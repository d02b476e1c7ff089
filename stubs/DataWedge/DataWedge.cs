// Stand-in for Zebra DataWedge, the scanner service of Zebra devices: it takes the app's API intents and
// broadcasts each barcode that the Host's "barcode" command scans, while no reader's own scanner listens, to the
// action the app configured.
using Android.Content;

namespace Stubs
{
    public class DataWedge : BroadcastReceiver
    {
        private bool _enabled;
        private string _outputAction;
        private Context _context;

        /// <summary>Started by the Host, as the service runs on the device.</summary>
        public static void Start(Context context)
        {
            var service = new DataWedge { _context = context };
            var filter = new IntentFilter();
            filter.AddAction("com.symbol.datawedge.api.ACTION");
            context.RegisterReceiver(service, filter);
            HostLink.PhoneBarcode += service.Scan;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            var plugin = intent.GetStringExtra("com.symbol.datawedge.api.SCANNER_INPUT_PLUGIN");
            if (plugin != null)
            {
                _enabled = plugin == "ENABLE_PLUGIN";
            }
            _outputAction = intent.GetStringExtra("intent_action") ?? _outputAction;
        }

        private void Scan(string data)
        {
            if (_enabled && _outputAction != null)
            {
                _context.SendBroadcast(new Intent(_outputAction)
                    .PutExtra("com.symbol.datawedge.data_string", data)
                    .PutExtra("com.symbol.datawedge.label_type", "LABEL-TYPE-CODE128"));
            }
        }
    }
}
