/*
 * Holds the connected CipherLab reader's details, battery level and charging text for binding. The
 * handlers below override members of BaseViewModel and write through the public properties, so
 * every update raises a change notification. The backing fields are static, so all instances share
 * the last values received and a new page shows them at once.
 */
using System;
using MelvaRix.Config.CPL.Events;
using MelvaRix.Models.CipherLab;

namespace MelvaRix.ViewModels.Settings
{
	public class CipherLabDevicePageVM : BaseViewModel
	{
		/// <summary>
		/// Static, so these values outlive any one page and are shared by every instance; they
		/// change only through the setters.
		/// </summary>
		private static int _battper;
		private static string _chargstatstr = "Disconnected";
		private static int _connectivity;
		private static bool _gunconnected;

		private static string _gunconnectedstr;

		private static CipherLabGunInfo _gunInfo;

		public CipherLabGunInfo GunInfo
		{
			get => _gunInfo;
			set
			{
				_gunInfo = value;
				OnPropertyChanged(nameof(GunInfo));
			}
		}

		public int BattPercentage
		{
			get => _battper;
			set
			{
				_battper = value;
				OnPropertyChanged(nameof(BattPercentage));
			}
		}

		public string ChargStatStr
		{
			get => _chargstatstr;
			set
			{
				_chargstatstr = value;
				OnPropertyChanged(nameof(ChargStatStr));
			}
		}

		public bool GunConnected
		{
			get => _gunconnected;
			set
			{
				_gunconnected = value;
				OnPropertyChanged(nameof(GunConnected));
			}
		}

		public string GunConnectedStr
		{
			get => _gunconnectedstr;
			set
			{
				_gunconnectedstr = value;
				OnPropertyChanged(nameof(GunConnectedStr));
			}
		}

		public int Connectivity
		{
			get => _connectivity;
			set
			{
				_connectivity = value;
				OnPropertyChanged(nameof(Connectivity));
			}
		}

		public override void CipherLabGunInfo(object sender, GunInfo c)
		{
			try
			{
				// A name of "N/A" marks a reader with no details. The info is stored in both
				// branches, and only that case also resets the charging text to "Disconnected".
				if (c.GunInformation.Name != "N/A")
				{
					GunInfo = c.GunInformation;
				}
				else
				{
					GunInfo = c.GunInformation;
					ChargStatStr = "Disconnected";
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}

		public override void CipherLabGunStatus(object sender, GunEvents c_status)
		{
			try
			{
				Console.WriteLine($"CipherLab Gun Status Connected?: {c_status.IsConnected}");
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}

		public override void CipherLabCharging(object sender, CipherLabChargingEvents c)
		{
			// Maps the flag to the two strings this class uses, e.g. IsCharging true gives
			// "Connected", false gives "Disconnected".
			if (c.IsCharging)
				ChargStatStr = "Connected";
			else
				ChargStatStr = "Disconnected";
			Console.WriteLine(ChargStatStr);
		}

		public override void CipherLabBatteryPercentage(object sender, CipherLabBatteryEvents c)
		{
			try
			{
				// If reading the event value throws, the message goes to the console and the
				// previous percentage stays.
				BattPercentage = c.GetBattery;
				Console.WriteLine($"Batter Percentage: {BattPercentage}");
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}

		public override void CipherLabBatteryCodeMessage(object sender, CipherLabBatteryCodeEvents c)
		{
			try
			{
				Console.WriteLine($"Battery Message: {c.GetBattery_Message}");
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}
	}
}
