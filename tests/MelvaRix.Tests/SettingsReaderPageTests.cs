// The Settings tab and the readers: choose one, set its power, see the limits, connect each reader, scan with
// DataWedge, and locate a tag from an asset row with each reader.
using System.IO;
using System.Linq;
using System.Text.Json;
using MelvaRix.Models.Tables;
using SQLite;
using Xunit;

namespace MelvaRix.Tests
{
    public class SettingsReaderPageTests
    {
        /// <summary>
        /// Returns a logged-in host whose database already holds two assets, for tests that need
        /// rows in the asset list.
        /// </summary>
        private static HostDriver WithAssets()
        {
            var host = HostDriver.LoggedIn();
            AddAssets(host, "MR001", "MR002");
            return host;
        }

        private static void AddAssets(HostDriver host, params string[] trackingIDs)
        {
            // Each call opens its own connection to the app's database file, writes the rows, and
            // disposes the connection on return.
            using var db = new SQLiteConnection(host.Database);
            foreach (var id in trackingIDs)
            {
                db.Insert(new TblAsset { TrackingID = id, AssetName = "Asset " + id, AssetTypeID = 1, LocationID = 1, BranchID = 1 });
            }
        }

        /// <summary>
        /// Goes to Settings, picks the reader, opens its device page and expects that page's title.
        /// </summary>
        private static void Open(HostDriver host, string reader, string page)
        {
            host.Do("tab Settings", "=== Settings (");
            host.Do("pick ReaderPicker " + reader);
            host.Do("tap Open reader", $"=== {page} (");
        }

        private static int SavedPower(HostDriver host)
        {
            // Reads the saved power from preferences.json under the host's Documents folder; a
            // missing file or key throws and fails the test.
            var file = Path.Combine(host.Home, "Documents", "preferences.json");
            return JsonDocument.Parse(File.ReadAllText(file)).RootElement.GetProperty("AntennaPower").GetInt32();
        }

        /// <summary>
        /// Turns each character into two uppercase hex digits of its code, so "AB" becomes "4142";
        /// the tag reads fed to the readers use this form.
        /// </summary>
        private static string Hex(string ascii) => string.Concat(ascii.Select(c => ((int)c).ToString("X2")));

        [Fact]
        public void ChooseReader_OpensItsDevicePageAndTheReaderPagesUseIt()
        {
            using var host = HostDriver.LoggedIn();
            host.Do("tab Settings", "=== Settings (");
            // With no reader picked, opening the reader page only shows a toast.
            host.Do("tap Open reader", "Toast: No reader selected!");
            foreach (var (reader, page) in new[] { ("Zebra", "Zebra readers"), ("CSL", "CSL readers") })
            {
                Open(host, reader, page);
                host.Do("back", "=== Settings (");
                host.Do("tab Home", "=== Home");
                host.Do("tap AssetList", "=== Asset List (");
                // The Reader button on the asset list shows the reader chosen in Settings.
                host.Do("tap Reader", "Reader: " + reader);
                host.Do("back", "=== Asset List (");
                host.Do("back", "=== Home");
            }
        }

        [Fact]
        public void AntennaPower_SavesValuesInTheReadersRangeOnly()
        {
            string home;
            using (var host = HostDriver.LoggedIn())
            {
                home = host.Home;
                host.Do("tab Settings", "Asset Condition: 1/10");
                // 120 is within 0 ~ 300, so it is saved at once.
                host.Do("type AntennaPower 120", "entry AntennaPower: \"120\"");
                Assert.Equal(120, SavedPower(host));
                // 400 is outside the range, so it is refused and the saved value stays at 120.
                host.Do("type AntennaPower 400", "Toast: Invalid input! Please input 0 ~ 300 only!");
                Assert.Equal(120, SavedPower(host));
                // Picking CipherLab narrows the range to 5 ~ 30, so 25 is saved and 40 is refused.
                host.Do("pick ReaderPicker CipherLab");
                host.Do("type AntennaPower 25", "entry AntennaPower: \"25\"");
                host.Do("type AntennaPower 40", "Toast: CipherLab valid reading power ranges to 5 ~ 30 only!");
                Assert.Equal(25, SavedPower(host));
            }
            // A new host on the same home folder reads the saved preferences, so the field must
            // show 25 again after the restart.
            using var again = new HostDriver(home);
            again.WaitFor("=== Home");
            again.Do("tab Settings", "entry AntennaPower: \"25\"");
        }

        [Fact]
        public void Limits_CountTheRecordsEachTimeThePageShows()
        {
            using var host = HostDriver.LoggedIn();
            // The counts are read each time the page shows: 0 assets at first, then 2 after the
            // direct inserts once the page is shown again.
            Assert.Contains("Asset List: 0/10", host.Do("tab Settings", "Asset Condition: 1/10"));
            AddAssets(host, "MR001", "MR002");
            host.Do("tab Home", "=== Home");
            host.Do("tab Settings", "Asset List: 2/10");
        }

        [Fact]
        public void CipherLab_ConnectsFromItsDevicePageAndShowsTheGun()
        {
            using var host = HostDriver.LoggedIn();
            Open(host, "CipherLab", "CipherLab reader");
            host.WaitFor("Serial: RF0000001");
            host.WaitFor("Battery: 80%");
            host.WaitFor("label: Connected");
            host.Do("back", "Type: CipherLab");
            host.WaitFor("Serial: RF0000001\nlabel: Antenna power");
        }

        [Fact]
        public void Zebra_DevicePageConnectsThePickedReaderAndTappingItAgainDisconnects()
        {
            using var host = HostDriver.LoggedIn();
            Open(host, "Zebra", "Zebra readers");
            host.WaitFor("row 0: RFD8500-0001 | off");
            // The first tap connects the picked reader and marks its row as on; a second tap
            // disconnects it and the row goes back to off.
            host.Do("row DeviceList 0", "row 0 (selected): RFD8500-0001 | RFD8500 | S0001 | on");
            host.Do("row DeviceList 0", "row 0: RFD8500-0001 | off");
            // After the disconnect, Settings shows no reader picked.
            host.Do("back", "picker ReaderPicker: (none)");
        }

        [Fact]
        public void Csl_DevicePageScansConnectsThePickedReaderAndShowsItsBattery()
        {
            using var host = HostDriver.LoggedIn();
            Open(host, "CSL", "CSL readers");
            host.WaitFor("row 0: CS108Reader123456");
            host.Do("row DeviceList 0", "Toast: Connected to CS108Reader123456");
            host.WaitFor("Battery: 75%");
            host.Do("back", "Serial: CS108Reader123456");
        }

        [Fact]
        public void DataWedge_BarcodeReachesTheReaderPageOnceItListens()
        {
            using var host = WithAssets();
            host.Do("tap AssetList", "row 1:");
            host.Do("tap Reader", "=== Register with Reader (");
            // This barcode is sent before a mode is chosen, so the page must drop it.
            host.Do("barcode EARLY-1");
            host.Do("tap Option2", "radio Option2: on");
            // An existing tracking ID is refused with a toast.
            host.Do("barcode MR001", "Toast: Already exist! Barcode: MR001");
            // Only a new code adds a row, and the early barcode must not appear in the output.
            Assert.DoesNotContain("EARLY-1", host.Do("barcode NEW-9", "row 0: NEW-9"));
        }

        [Theory]
        [InlineData("CipherLab", "CipherLab reader", "Battery: 80%", "Signal: 50")]
        [InlineData("Zebra", "Zebra readers", "row 0: RFD8500-0001", "Signal: 50")]
        [InlineData("CSL", "CSL readers", "row 0: CS108Reader123456", "Signal: 40")]
        public void Locate_ShowsReadsOfItsTagAndNotOthers(string reader, string page, string shown, string signal)
        {
            using var host = HostDriver.LoggedIn();
            Open(host, reader, page);
            host.WaitFor(shown);
            // Zebra and CSL connect only once a device row is selected; CipherLab is already
            // connected when its page shows.
            if (reader != "CipherLab")
            {
                host.Do("row DeviceList 0", "(selected)");
            }
            host.Do("back", "=== Settings (");
            host.Do("tab Home", "=== Home");
            AddAssets(host, "MR001");
            var open = "tap AssetList";
            // Each round adds a new asset, which shows at row 0, and locates it; the other tag is
            // the round's older asset, so in the second round a read of the tag located before
            // must show a signal of 0.
            foreach (var (tag, other) in new[] { ("MR002", "MR001"), ("MR003", "MR002") })
            {
                AddAssets(host, tag);
                host.Do(open, $"row 0: off | {tag} |");
                host.Do("tap Locate", "label: Asset " + tag);
                // Zebra reads only while the trigger is pressed.
                if (reader == "Zebra")
                {
                    host.Do("trigger on");
                }
                Assert.Contains("Signal: 0", host.Do("rfid " + Hex(other)));
                host.Do("rfid " + Hex(tag), signal);
                host.Do("back", "=== Asset List (");
                // Later rounds are already on the asset list after going back, so they refresh it
                // instead of opening it.
                open = "tap Refresh";
            }
        }

        [Fact]
        public void Locate_WithoutAReaderAsksForOne()
        {
            using var host = WithAssets();
            host.Do("tap AssetList", "row 1:");
            // Locate needs a connected reader and shows a toast without one.
            host.Do("tap Locate", "Toast: Please connect your reader!");
        }
    }
}
