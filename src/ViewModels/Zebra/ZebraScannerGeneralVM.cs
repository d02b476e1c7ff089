/*
 * The Zebra barcode scanner of the sled, one for the app: opens a session with the first scanner
 * the SDK lists and passes its barcodes and connection changes to whichever view model listens.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Com.Zebra.Scannercontrol;

namespace MelvaRix.ViewModels.Zebra
{
    /// <summary>
    /// One shared instance is the SDK's delegate and passes barcodes and session changes out
    /// through plain events.
    /// </summary>
    public class ZebraScannerGeneralVM : IDcsSdkApiDelegate
    {
        private static ZebraScannerGeneralVM _instance;
        private readonly SDKHandler _sdkHandler;

        /// <summary>
        /// The first access runs the private constructor, which opens the session; later accesses
        /// reuse it.
        /// </summary>
        public static ZebraScannerGeneralVM _ZebraScannerGeneralVM => _instance ??= new ZebraScannerGeneralVM();

        public event Action<string, string> BarcodeEvent;
        public event Action<string> ScannerConnectionEvent;

        public bool IsConnected { get; private set; }
        public string DeviceName { get; private set; } = "";
        public string getFWVersion { get; private set; } = "";

        /// <summary>
        /// The delegate is set before the session is opened, so the session callback reaches this
        /// object. With no scanner listed no session opens and IsConnected stays false.
        /// </summary>
        private ZebraScannerGeneralVM()
        {
            _sdkHandler = new SDKHandler(Android.App.Application.Context);
            _sdkHandler.DcssdkSetDelegate(this);
            var scanners = new List<DCSScannerInfo>();
            _sdkHandler.DcssdkGetAvailableScannersList(scanners);
            if (scanners.Count > 0)
            {
                // Only the first scanner listed is used.
                _sdkHandler.DcssdkEstablishCommunicationSession(scanners[0].ScannerID);
            }
        }

        public void DcssdkEventBarcode(byte[] barcodeData, int barcodeType, int fromScannerID)
        {
            // The barcode bytes are decoded as UTF-8, the type is passed as its number in text,
            // and the scanner ID is dropped.
            BarcodeEvent?.Invoke(Encoding.UTF8.GetString(barcodeData), barcodeType.ToString());
        }

        public void DcssdkEventCommunicationSessionEstablished(DCSScannerInfo activeScanner)
        {
            IsConnected = true;
            DeviceName = activeScanner.ScannerName;
            // getFWVersion is filled from ScannerModel.
            getFWVersion = activeScanner.ScannerModel;
            ScannerConnectionEvent?.Invoke(DeviceName);
        }

        public void DcssdkEventCommunicationSessionTerminated(int scannerID)
        {
            IsConnected = false;
            // An empty name tells listeners the scanner is gone; DeviceName keeps the last name.
            ScannerConnectionEvent?.Invoke("");
        }
    }
}
