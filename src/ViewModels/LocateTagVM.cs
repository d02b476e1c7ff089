/*
 * The tag locator: loads the asset of the tracking ID it was opened with and shows the signal
 * strength (1 to 100) of each read of that tag from the connected reader; reads of other tags are
 * ignored.
 */
using CSLibrary.Constants;
using MelvaRix.Config;
using MelvaRix.Config.CPL.Events;
using MelvaRix.Config.CPL.Receivers;
using MelvaRix.Interface.DA;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using Xamarin.Forms;

namespace MelvaRix.ViewModels
{
    /// <summary>
    /// A read counts only when its EPC, turned from hex by HexAsciiConverter.HextoAscii, equals
    /// TagPattern exactly, so TagPattern must be set before the reader starts reporting.
    /// </summary>
    public class LocateTagVM : BaseViewModel
    {
        private readonly ITblAssetListDA _assetListDA = DependencyService.Get<ITblAssetListDA>();
        private string _tagPattern;
        private TblAsset _tagInfo;
        private int _signalStrength;

        public string TagPattern
        {
            get => _tagPattern;
            set { _tagPattern = value; OnPropertyChanged(); }
        }

        public TblAsset TagInfo
        {
            get => _tagInfo;
            set { _tagInfo = value; OnPropertyChanged(); }
        }

        public int SignalStrength
        {
            get => _signalStrength;
            set { _signalStrength = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Callers cannot await this async void method; TagInfo changes, and notifies the view,
        /// only when the lookup finishes.
        /// </summary>
        public async void LoadTagInfo()
        {
            TagInfo = await _assetListDA.FindAssetDetailsByTrackingID(TagPattern);
        }

        public void CSLLocateSetup()
        {
            // The CSL reader gets the pattern in hex as its EPC mask before the search starts, so
            // the search is set up for that tag.
            CSLConfig._reader.rfid.Options.TagSelected.epcMask = new CSLibrary.Structures.S_MASK(HexAsciiConverter.AsciiToHex(TagPattern));
            CSLConfig._reader.rfid.StartOperation(Operation.TAG_SEARCHING);
        }

        private void TagSeen(string epc, double rssi)
        {
            // Null EPCs are skipped rather than converted.
            if (epc != null && HexAsciiConverter.HextoAscii(epc) == TagPattern)
            {
                SignalStrength = RFID_Receiver.ScaleRssiTo100(rssi);
            }
        }

        /// <summary>
        /// The inventory runs only while the trigger is held: press starts it, release stops it.
        /// </summary>
        public override void HHTriggerEvent(bool pressed)
        {
            if (pressed)
            {
                rfidModel.PerformInventory();
            }
            else
            {
                rfidModel.StopInventory();
            }
        }

        /// <summary>
        /// Reads arrive in batches and each is checked alone, so with several matching reads
        /// SignalStrength ends at the last one's value.
        /// </summary>
        public override void TagReadEvent(Com.Zebra.Rfid.Api3.TagData[] tags)
        {
            foreach (var tag in tags)
            {
                TagSeen(tag.TagID, tag.PeakRSSI);
            }
        }

        /// <summary>
        /// This reader's event already carries the EPC and RSSI, so they go straight to the match.
        /// </summary>
        public override void RFIDScan(object sender, DataOutputEvents c_status)
        {
            TagSeen(c_status.Data, c_status.RSSI);
        }

        /// <summary>
        /// For example, an rssi of 60 reaches TagSeen as -46.98.
        /// </summary>
        public override void TagSearchOneEvent(object sender, CSLibrary.Events.OnAsyncCallbackEventArgs e)
        {
            // The CSL reader gives the RSSI in dBuV; 106.98 less is dBm.
            TagSeen(e.info.epc.ToString(), e.info.rssi - 106.98);
        }
    }
}
