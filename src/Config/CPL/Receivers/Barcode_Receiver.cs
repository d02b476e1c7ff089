/*
 * Listens for broadcasts and acts only on the barcode pass-data action. It reads the Decoder_Data
 * string extra and raises BarcodeData with it, with zeros for the other two values. It ignores all
 * other actions in its filter.
 */
using Android.Content;
using MelvaRix.Config.CPL.Events;
using MelvaRix.Interface;
using MelvaRix.Interface.Config;
using Com.Cipherlab.Barcode;
using Com.Cipherlab.Rfidapi;
using System;
using EventHandler = System.EventHandler;

namespace MelvaRix.Config.CPL.Receivers
{
    [BroadcastReceiver]
    public class Barcode_Receiver : BroadcastReceiver
    {
        public event EventHandler<DataOutputEvents> BarcodeData;

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action == "com.cipherlab.barcodebaseapi.PASS_DATA_2_APP")
            {
                string barcode = intent.GetStringExtra("Decoder_Data");
                BarcodeData?.Invoke(this, new DataOutputEvents(barcode, 0, 0d));
            }
        }
    }
}
