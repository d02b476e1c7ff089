// Stand-in for the CipherLab barcode SDK (Com.Cipherlab.Barcode): the terminal's scanner, whose service broadcasts the Host's barcodes.
using Android.Content;
using Com.Cipherlab.Barcode.Decoderparams;
using Stubs;
using Xamarin.Forms;

namespace Com.Cipherlab.Barcode
{
    public class ReaderManager
    {
        private static ReaderManager _instance;
        private readonly Context _context;

        private ReaderManager(Context context)
        {
            _context = context;
        }

        public static ReaderManager InitInstance(Context context)
        {
            // Each connection makes the gun's scanner the one that reads the Host's barcodes.
            _instance ??= new ReaderManager(context);
            HostLink.Barcode -= _instance.OnBarcode;
            HostLink.Barcode += _instance.OnBarcode;
            return _instance;
        }

        // Output always reaches the app by broadcast, the only way the app reads it.
        public void Set_ReaderOutputConfiguration(ReaderOutputConfiguration configuration)
        {
        }

        /// <summary>The app releases on every page exit and reuses the manager without InitInstance, so the service stays.</summary>
        public void Release()
        {
        }

        private void OnBarcode(string data)
        {
            var intent = new Intent("com.cipherlab.barcodebaseapi.PASS_DATA_2_APP").PutExtra("Decoder_Data", data);
            Device.BeginInvokeOnMainThread(() => _context.SendBroadcast(intent));
        }
    }

    public static class Decoder
    {
        public enum KeyboardEmulationType
        {
            None
        }

        public enum Enable_State
        {
            False,
            True
        }
    }
}

namespace Com.Cipherlab.Barcode.Decoderparams
{
    public class ReaderOutputConfiguration
    {
        public Decoder.KeyboardEmulationType EnableKeyboardEmulation { get; set; }
        public Decoder.Enable_State ClearPreviousData { get; set; }
    }
}
