// Stand-in for the Zebra Scanner SDK (Com.Zebra.Scannercontrol): the sled's barcode scanner, which passes the Host's barcodes to its delegate.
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
            HostLink.Barcode -= OnBarcode;
            HostLink.Barcode += OnBarcode;
            _delegate?.DcssdkEventCommunicationSessionEstablished(Sled);
        }

        public void DcssdkTerminateCommunicationSession(int scannerID)
        {
            HostLink.Barcode -= OnBarcode;
            _delegate?.DcssdkEventCommunicationSessionTerminated(scannerID);
        }

        private void OnBarcode(string data)
        {
            _delegate?.DcssdkEventBarcode(Encoding.UTF8.GetBytes(data), Code128, Sled.ScannerID);
        }
    }
}
