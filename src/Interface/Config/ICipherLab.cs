/*
 * Device contract that reports through six events: data output, gun info, gun events, charging,
 * battery status and battery code. It also exposes calls to connect, to switch barcode or RFID
 * mode on or off, and to set an EPC filter with an integer status.
 */
using MelvaRix.Config.CPL.Events;
using System;
using System.Xml.Serialization;
using Xamarin.Forms;
using MelvaRix.DWModels;


namespace MelvaRix.Interface.Config
{
    public interface ICipherLab
    {
        event EventHandler<DataOutputEvents> OnDataOutputEvent;
        event EventHandler<GunInfo> OnCipherLabGunInfo;
        event EventHandler<GunEvents> OnCipherLabGunEvents;
        event EventHandler<CipherLabChargingEvents> OncipherLabChargingStatus;
        event EventHandler<CipherLabBatteryEvents> OncipherLabBatteryStatus;
        event EventHandler<CipherLabBatteryCodeEvents> OncipherLabBatteryCode;

        void GunConnection();

        void BarcodeMode(bool isEnable);
        void RFIDMode(bool isEnable);

        void EnableEPCFilter(string epc, int stat);
    }
}
