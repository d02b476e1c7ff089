/*
 * Broadcast receiver for tag reads from the reader service. It pulls each read's fields from the
 * intent, logs them under the RFID tag, and raises RFID_Data with the EPC and raw RSSI.
 * ScaleRssiTo100 separately maps an RSSI value onto a 1 to 100 scale.
 */
using Android.App;
using Android.Content;
using Android.Util;
using MelvaRix.Config.CPL.Events;
using System;

namespace MelvaRix.Config.CPL.Receivers
{
    [BroadcastReceiver]
    public class RFID_Receiver : BroadcastReceiver
    {
        private String TAG = "RFID";
        public event EventHandler<DataOutputEvents> RFID_Data;
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action == "com.cipherlab.rfidservice.SERVICE_TAG_DATA")
            {
                // Extras absent from the intent take the defaults given here. Only EPC and rssi
                // reach the event; the other fields are only logged.
                int type = intent.GetIntExtra("type", 1);
                int response = intent.GetIntExtra("response", 1);
                double rssi = intent.GetDoubleExtra("rssi", 0);
                String PC = intent.GetStringExtra("PC");
                String EPC = intent.GetStringExtra("EPC");
                String TID = intent.GetStringExtra("TID");
                String ReadData = intent.GetStringExtra("ReadData");
                int EPC_length = intent.GetIntExtra("EPC_length", 0);
                int TID_length = intent.GetIntExtra("TID_length", 0);
                int ReadData_length = intent.GetIntExtra("ReadData_length", 0);

                Log.Debug(TAG, "++++ [Intent_RFIDSERVICE_TAG_DATA] ++++");
                Log.Debug(TAG, "[Intent_RFIDSERVICE_TAG_DATA] type=" + type.ToString() + ", response=" + response.ToString() + ", data_rssi=" + rssi.ToString());
                Log.Debug(TAG, "[Intent_RFIDSERVICE_TAG_DATA] PC=" + PC);
                Log.Debug(TAG, "[Intent_RFIDSERVICE_TAG_DATA] EPC=" + EPC);
                Log.Debug(TAG, "[Intent_RFIDSERVICE_TAG_DATA] EPC_length=" + EPC_length.ToString());
                Log.Debug(TAG, "[Intent_RFIDSERVICE_TAG_DATA] TID=" + TID);
                Log.Debug(TAG, "[Intent_RFIDSERVICE_TAG_DATA] TID_length=" + TID_length.ToString());
                Log.Debug(TAG, "[Intent_RFIDSERVICE_TAG_DATA] ReadData=" + ReadData);
                Log.Debug(TAG, "[Intent_RFIDSERVICE_TAG_DATA] ReadData_length=" + ReadData_length.ToString());


                // The length passed is the EPC string's character count, not the EPC_length extra,
                // and the RSSI is passed unscaled.
                RFID_Data?.Invoke(this, new DataOutputEvents(EPC, EPC.Length, rssi));
            }
        }
        /// <summary>
        /// Maps -100..0 linearly onto 1..100 and truncates. For example, -60 gives 0.4 * 99 + 1 =
        /// 40.6, so 40; -100 gives 1 and 0 gives 100. Values outside the input range are clamped,
        /// so -120 gives 1 and 10 gives 100.
        /// </summary>
        public static int ScaleRssiTo100(double rssi)
        {
            int originalMin = -100;
            int originalMax = 0;
            int newMin = 1;
            int newMax = 100;

            // Scale the RSSI to the new range
            int scaledRssi = (int)(((rssi - originalMin) / (originalMax - originalMin)) * (newMax - newMin) + newMin);

            // Ensure the scaled value is within the range [1, 100]
            return Math.Max(newMin, Math.Min(newMax, scaledRssi));
        }
    }
}
