/*
 * Event arguments that carry a scanned barcode's data and type; both are set once in the
 * constructor and exposed read-only.
 */
using System;

namespace MelvaRix.DWModels
{
    public class StatusEventArgs : EventArgs
    {
        private string barcodeData;

        private string barcodeType;

        public StatusEventArgs(string dataIn, string barcodeTypeIn)
        {
            barcodeData = dataIn;
            barcodeType = barcodeTypeIn;
        }

        public string Data
        {
            get { return barcodeData; }
        }

        public string BarcodeType
        {
            get { return barcodeType; }
        }
    }
}
