/*
 * EventArgs types that carry reader status from Gun_Receiver to its subscribers: device details,
 * attach state, charging state, battery percentage and battery message text. Each one wraps a
 * value set in its constructor and exposes it through a read-only property, so an instance cannot
 * change after it is raised.
 */
using MelvaRix.Models.CipherLab;
using System;

namespace MelvaRix.Config.CPL.Events
{
    public class GunInfo : EventArgs
    {
        private CipherLabGunInfo _guninfo;
        public GunInfo(CipherLabGunInfo guninfo)
        {
            _guninfo = guninfo;
        }

        public CipherLabGunInfo GunInformation
        {
            get { return _guninfo; }
        }
    }

    public class GunEvents : EventArgs
    {
        private bool isAttached;
        public GunEvents(bool stat)
        {
            isAttached = stat;
        }

        public bool IsConnected
        {
            get { return isAttached; }
        }
    }

    public class CipherLabChargingEvents : EventArgs
    {
        private bool isCharging;
        public CipherLabChargingEvents(bool stat)
        {
            isCharging = stat;
        }

        public bool IsCharging
        {
            get { return isCharging; }
        }
    }

    public class CipherLabBatteryEvents : EventArgs
    {
        private int _battery;
        public CipherLabBatteryEvents(int battery)
        {
            _battery = battery;
        }

        /// <summary>
        /// Holds the percentage that Gun_Receiver reads from the reader's battery query after a
        /// power intent.
        /// </summary>
        public int GetBattery
        {
            get { return _battery; }
        }
    }

    public class CipherLabBatteryCodeEvents : EventArgs
    {
        private string _battery_msg;
        public CipherLabBatteryCodeEvents(string battery_msg)
        {
            _battery_msg = battery_msg;
        }

        /// <summary>
        /// Text is the name of the BatteryMessage member that Gun_Receiver picks from the service
        /// event mask.
        /// </summary>
        public string GetBattery_Message
        {
            get { return _battery_msg; }
        }
    }
}
