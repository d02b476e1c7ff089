// Stand-in for the Zebra Scanner SDK (Com.Zebra.Scannercontrol): the sled's barcode scanner, which passes the Host's barcodes to its delegate
// while the sled is connected (stubs/Zebra/Rfid.cs).
using System.Collections.Generic;
using System.Text;
using Android.Content;
using Stubs;

namespace Com.Zebra.Scannercontrol
{
    public interface IDcsSdkApiDelegate
    {
        void DcssdkEventBarcode(byte[] barcodeData, int barcodeType, int fromScannerID);
        void DcssdkEventCommunicationSessionEstablished(DCSScannerInfo activeScanner);
        void DcssdkEventCommunicationSessionTerminated(int scannerID);
    }

    public class DCSScannerInfo
    {
        internal DCSScannerInfo(int scannerID, string scannerName, string scannerModel)
        {
            ScannerID = scannerID;
            ScannerName = scannerName;
            ScannerModel = scannerModel;
        }

        public int ScannerID { get; }
        public string ScannerName { get; }
        public string ScannerModel { get; }
    }

    public class SDKHandler
    {
        /// <summary>Code 128, the type every Host barcode is given.</summary>
        private const int Code128 = 3;
        private static readonly DCSScannerInfo Sled = new DCSScannerInfo(1, "RFD8500-0001", "RFD8500");
        private static SDKHandler _session;
        private IDcsSdkApiDelegate _delegate;

        public SDKHandler(Context context)
        {
        }

        public void DcssdkSetDelegate(IDcsSdkApiDelegate sdkDelegate)
        {
            _delegate = sdkDelegate;
        }

        public void DcssdkGetAvailableScannersList(IList<DCSScannerInfo> scannerInfoList)
        {
            scannerInfoList.Add(Sled);
        }

        public void DcssdkEstablishCommunicationSession(int scannerID)
        {
            _session = this;
            _delegate?.DcssdkEventCommunicationSessionEstablished(Sled);
        }

        public void DcssdkTerminateCommunicationSession(int scannerID)
        {
            _session = null;
            _delegate?.DcssdkEventCommunicationSessionTerminated(scannerID);
        }

        /// <summary>The scanner is part of the sled: it reads the Host's barcodes only while the sled is connected.</summary>
        internal static void SledConnected(bool connected)
        {
            HostLink.Barcode -= OnBarcode;
            if (connected)
            {
                HostLink.Barcode += OnBarcode;
            }
        }

        private static void OnBarcode(string data)
        {
            _session?._delegate?.DcssdkEventBarcode(Encoding.UTF8.GetBytes(data), Code128, Sled.ScannerID);
        }
    }
}
