/*
 * Fixed label strings for scan sources and notification choices, kept in one place so every use
 * spells them the same way.
 */
namespace MelvaRix.Models.Zebra
{
    class AppConstants
    {
        public const string RFID = "RFID";
        public const string SledScanner = "Sled Scanner";
        public const string TerminalScanner = "Terminal Scanner";
        public const string ScanNotification = "Scan Notification";
        public const string NoAction = "No Action";
    }
}
