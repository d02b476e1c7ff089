/*
 * Holds scanner device details as plain strings: maker, name, serial number, region, and the
 * kernel, user and RFID module versions, with all members kept by Preserve.
 */
using Xamarin.Forms.Internals;
namespace MelvaRix.Models.CipherLab
{
    [Preserve(AllMembers =true)]
    public class CipherLabGunInfo
    {
        public string Manufacturer { get; set; }
        public string Name { get; set; }
        public string SerialNumber { get; set; }
        public string Region { get; set; }
        public string KernelVersion { get; set; }
        public string UserVersion { get; set; }
        public string RFIDModuleVersion { get; set; }
    }
}
