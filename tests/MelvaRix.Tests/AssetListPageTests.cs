// The Asset List tile: the list, filter, register and edit with the Select modals, delete, import, the readers
// (chosen in Settings) and the camera; and the rules those jobs rest on.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelvaRix.DatabaseHelper;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.AssetList.Modal;
using MelvaRix.Views.AssetList.Modal;
using SQLite;
using Xamarin.Forms;
using Xunit;

namespace MelvaRix.Tests
{
    /// <summary>
    /// Runs the app through a HostDriver session. Each Do pairs a Host command (tap, type, pick,
    /// row, answer, back, rfid, barcode, trigger, camera) with screen text the test expects, and
    /// results are checked on screen or by querying the session's SQLite file directly. WithAssets
    /// seeds rows straight into that file, so lists start from the known tracking IDs MR001 upward
    /// and show newest first. A second class tests two modals in-process, polling with Until
    /// because their work is queued to the main thread.
    /// </summary>
    public class AssetListPageTests
    {
        /// <summary>
        /// Names of the seeded location and branch, both with ID 1.
        /// </summary>
        private const string Loc = "Manila - Location", Branch = "Tagify Default - Branch";

        /// <summary>
        /// Inserts straight into the database file, bypassing the app's forms and limits. The IDs
        /// are zero-padded, so i = 12 gives MR012, and every asset sits in location 1, branch 1.
        /// </summary>
        private static HostDriver WithAssets(int count)
        {
            var host = HostDriver.LoggedIn();
            using var db = new SQLiteConnection(host.Database);
            for (var i = 1; i <= count; i++)
            {
                db.Insert(new TblAsset { TrackingID = $"MR{i:000}", AssetName = "Asset " + i, SerialNo = "SN" + i, LocationID = 1, BranchID = 1 });
            }
            return host;
        }

        /// <summary>
        /// Opens a fresh connection for each statement. ExecuteScalar also runs the INSERT and
        /// UPDATE setups, whose returned value is ignored.
        /// </summary>
        private static T Sql<T>(HostDriver host, string sql)
        {
            using var db = new SQLiteConnection(host.Database);
            return db.ExecuteScalar<T>(sql);
        }

        /// <summary>
        /// Writes each character as two uppercase hex digits of its code, for the rfid command:
        /// "MR001" gives 4D 52 30 30 31, joined as 4D52303031.
        /// </summary>
        private static string Hex(string ascii) => string.Concat(ascii.Select(c => ((int)c).ToString("X2")));

        /// <summary>
        /// Tapping the entry opens its Select modal; choosing row 0 closes it and fills the entry
        /// with the quoted name.
        /// </summary>
        private static void Pick(HostDriver host, string entry, string list, string name)
        {
            host.Do("tap " + entry, "row 0: " + name);
            host.Do($"row {list} 0", $"{entry}: \"{name}\"");
        }

        /// <summary>
        /// Location is picked before branch, since the branch entry refuses to open until a
        /// location is set. Save is left to the caller.
        /// </summary>
        private static void NewAsset(HostDriver host, string trackingID, string serial)
        {
            host.Do("tap New", "=== New Asset (");
            host.Do("type TrackingIDEntry " + trackingID);
            host.Do("type AssetNameEntry Name " + trackingID);
            host.Do("type SerialEntry " + serial);
            Pick(host, "LocEntry", "LocationList", Loc);
            Pick(host, "BranchEntry", "BranchList", Branch);
        }

        [Fact]
        public void List_PagesSearchesAndRefreshes()
        {
            using var host = WithAssets(12);
            // 12 assets at the default page size of 10 give two pages: page 1 holds MR012 to
            // MR003, and page 2 holds MR002 and MR001.
            host.Do("tap AssetList", "picker PickerPageNumber: (none) {1 | 2}");
            host.Do("tap >", "row 1: off | MR001 |");
            host.Do("tap >", "Toast: Last page reached!");
            host.Do("tap <", "row 0: off | MR012 |");
            // Page-size option 1 fits all 12 rows, so MR001 moves to row 11.
            host.Do("pick PickerPageSize 1", "row 11: off | MR001 |");
            // The lowercase "mr01" matches MR010 to MR012, newest first, so MR010 is row 2. The
            // trailing "button" checks that no row follows it.
            host.Do("type SearchBx mr01", $"row 2: off | MR010 | Asset 10 | SN10 | {Loc} | {Branch} | [Locate]\nbutton");
            host.Do("tap Refresh", "label: Total: 12");
        }

        [Fact]
        public void About_CountsAssignedAssetsAndInfoOpensTheAboutPage()
        {
            using var host = WithAssets(3);
            // An open assignment line (IsReturn 0) marks asset 1 as assigned, giving the 1 / 2
            // split in the alert.
            Sql<int>(host, "INSERT INTO TblAssetAssignDetails (AssetID, IsReturn) VALUES (1, 0)");
            host.Do("tap AssetList", "label: Total: 3");
            host.Do("tap About", "Alert: Asset Info | Total: 3\nAssigned: 1\nUnassigned: 2");
            host.Do("answer OK");
            host.Do("tap Info", "=== About (Assetlist_about)");
            host.Do("back", "=== Asset List (");
        }

        [Fact]
        public void Filter_ByLocationAndBranchThenClear()
        {
            using var host = WithAssets(4);
            // The new location and branch get ID 2, and assets 1 and 2 are moved into them.
            Sql<int>(host, "INSERT INTO TblLocation (LocationName) VALUES ('Cebu')");
            Sql<int>(host, "INSERT INTO TblBranch (BranchName, LocationID) VALUES ('Cebu Branch', 2)");
            Sql<int>(host, "UPDATE TblAsset SET LocationID = 2, BranchID = 2 WHERE AssetID <= 2");
            host.Do("tap AssetList", "label: Total: 4");
            // The first Filter tap shows the pickers, with locations sorted by name. Tapping again
            // with nothing picked is refused.
            host.Do("tap Filter", "picker locationPicker: (none) {Cebu | Manila - Location}");
            host.Do("tap Filter", "Toast: Invalid Fields");
            // Choosing a location fills the branch picker with that location's branches only.
            host.Do("pick locationPicker Cebu", "picker branchPicker: (none) {Cebu Branch}");
            host.Do("pick branchPicker 0");
            host.Do("tap Filter", "Toast: 2 result(s) found.");
            host.WaitFor("list AssetList\n  row 0: off | MR002 | Asset 2 | SN2 | Cebu | Cebu Branch | [Locate]\n  row 1: off | MR001 | Asset 1 | SN1 | Cebu | Cebu Branch | [Locate]\nbutton");
            // Reopening the filter keeps the chosen branch; Clear brings back all four rows.
            host.Do("tap Filter", "picker branchPicker: Cebu Branch");
            host.Do("tap Clear", "label: Total: 4");
        }

        [Fact]
        public void Register_TwoAssetsWithTheirLookupsThenEditOne()
        {
            using var host = HostDriver.LoggedIn();
            host.Do("tap AssetList", "=== Asset List (");
            host.Do("tap Edit", "Toast: No item selected");
            foreach (var id in new[] { "TRK-1", "TRK-2" })
            {
                NewAsset(host, id, "S-" + id);
                Pick(host, "BranchAreaEntry", "BranchAreaList", "Tagify Default - BranchArea");
                Pick(host, "AssetTypeEntry", "AssetTypeList", "Tagify Default - AssetType");
                Pick(host, "SupplierEntry", "SupplierList", "Tagify Default - Supplier");
                Pick(host, "ConditionEntry", "AssetConditionList", "Tagify Default - AssetCondition");
                host.Do("tap Save", "Toast: Success!");
                // Each saved asset appears as row 0, so after the loop TRK-1 is row 1.
                host.WaitFor($"row 0: off | {id} | Name {id} | S-{id} | Tagify Default - AssetType | {Loc}");
            }
            host.Do("row AssetList 1", "row 1 (selected)");
            host.Do("tap Edit", "entry AssetNameEntry: \"Name TRK-1\"");
            host.Do("type AssetNameEntry Renamed");
            host.Do("tap Save", "row 1: off | TRK-1 | Renamed |");
            // Both assets carry ID 1 for every lookup, which are the seeded defaults picked above.
            Assert.Equal(2, Sql<int>(host, "SELECT COUNT(*) FROM TblAsset WHERE LocationID = 1 AND BranchID = 1 AND BranchAreaID = 1 AND AssetTypeID = 1 AND SupplierID = 1 AND AssetConditionID = 1"));
        }

        [Fact]
        public void Register_RefusesMissingFieldsAndADuplicateSerial()
        {
            using var host = WithAssets(1);
            host.Do("tap AssetList", "row 0: off | MR001");
            host.Do("tap New", "=== New Asset (");
            // Save checks one field at a time, in this order: tracking ID, name, location, branch,
            // serial, then serial uniqueness.
            host.Do("tap Save", "Toast: TrackingID required, Basic > TrackingID");
            host.Do("type TrackingIDEntry TRK-9");
            host.Do("tap Save", "Toast: AssetName required, Basic > AssetName");
            host.Do("type AssetNameEntry Desk");
            host.Do("tap BranchEntry", "Toast: Select location first!");
            host.Do("tap Save", "Toast: Location required, Basic > Location");
            Pick(host, "LocEntry", "LocationList", Loc);
            host.Do("tap BranchAreaEntry", "Toast: Select Branch first!");
            host.Do("tap Save", "Toast: Branch required, Basic > Branch");
            Pick(host, "BranchEntry", "BranchList", Branch);
            host.Do("tap Save", "Toast: Serial number required, Advance > Serial.");
            host.Do("type SerialEntry sn1");
            // "sn1" clashes with the seeded "SN1", so the serial check ignores case.
            host.Do("tap Save", "Toast: Serial number already exist!");
        }

        [Fact]
        public void Delete_SelectedAssetsButNotAnAssignedOne()
        {
            using var host = WithAssets(3);
            // Asset 3 gets an open assignment line, so it must not be deleted.
            Sql<int>(host, "INSERT INTO TblAssetAssignDetails (AssetID, IsReturn) VALUES (3, 0)");
            host.Do("tap AssetList", "row 2: off | MR001");
            host.Do("tap Delete", "Toast: No item(s) selected!");
            // Rows are newest first, so rows 0 and 2 are MR003 and MR001; only MR001 can go, which
            // gives one success and one failure.
            host.Do("row AssetList 0", "row 0 (selected): on");
            host.Do("row AssetList 2", "row 2 (selected): on");
            host.Do("tap Delete", "Alert: Confirm Delete | Are you sure you want to delete selected 2 item(s)?");
            host.Do("answer Yes", "Toast: Finished! Success: 1, failed: 1");
            host.WaitFor("label: Total: 2");
            Assert.Equal("MR002,MR003", Sql<string>(host, "SELECT group_concat(TrackingID) FROM (SELECT TrackingID FROM TblAsset ORDER BY 1)"));
        }

        [Fact]
        public void Import_PickedCsvSavesValidRowsAndCountsTheRest()
        {
            using var host = HostDriver.LoggedIn();
            var csv = Path.Combine(host.Home, "assets.csv");
            // The file is semicolon-separated with a header line. IMP-1 and IMP-2 are valid, and a
            // comma inside "Oak, solid" stays in the field. IMP-9 has too few columns, IMP-3 names
            // an unknown location, and the second IMP-1 repeats a tracking ID, which makes 2 saved
            // and 3 failed.
            File.WriteAllText(csv, "AssetID;TrackingID;AssetName;Description;Brand;Model;Serial;AssetType;Location;Branch;BranchArea;Supplier;Condition\n"
                + $";IMP-1;Desk;Oak, solid;Ikea;D1;S-1;Tagify Default - AssetType;{Loc};{Branch};;;\n;IMP-9;Short\n;IMP-2;Chair;;;;S-2;;{Loc};{Branch};;;\n"
                + $";IMP-3;Lamp;;;;S-3;;Nowhere;{Branch};;;\n;IMP-1;Again;;;;S-4;;{Loc};{Branch};;;\n");
            host.Do("tap AssetList", "=== Asset List (");
            host.Do("tap Import", "=== Import Assets (");
            host.Do("tap Import", "File picker");
            // An empty answer to the file picker counts as cancelling it.
            host.Do("answer ", "label: Status: Cancelled.");
            host.Do("tap Import", "File picker");
            host.Do("answer " + csv, "Toast: Import finished. Success:2, Failed: 3");
            host.WaitFor("label: Invalid: 3");
            // IMP-2 was saved last, so IMP-1 is row 1; its description keeps the comma.
            host.Do("back", "row 1: off | IMP-1 | Desk | Oak, solid | S-1 | Tagify Default - AssetType | " + Loc);
        }

        /// <summary>
        /// CipherLab connects as soon as its page opens, so it has no device row to tap; CSL
        /// announces the connection with a toast, and Zebra only marks the row selected.
        /// </summary>
        private static void Choose(HostDriver host, string reader, string shown)
        {
            host.Do("tab Settings", "=== Settings (");
            host.Do("pick ReaderPicker " + reader);
            host.Do("tap Open reader", shown);
            if (reader != "CipherLab")
            {
                host.Do("row DeviceList 0", reader == "CSL" ? "Toast: Connected to" : "(selected)");
            }
            host.Do("back", "=== Settings (");
            host.Do("tab Home", "=== Home");
        }

        [Theory]
        [InlineData("CipherLab", "label: Connected")]
        [InlineData("Zebra", "row 0: RFD8500-0001")]
        [InlineData("CSL", "row 0: CS108Reader123456")]
        public void Reader_ListsNewTagsAndBarcodesAndSavesThemWithTheDefaults(string reader, string shown)
        {
            using var host = WithAssets(1);
            if (reader == "Zebra")
            {
                // CipherLab connected before: only the reader connected last reads a barcode.
                Choose(host, "CipherLab", "label: Connected");
            }
            if (reader == "CipherLab")
            {
                // The reader page used with CSL before: leaving it clears the CipherLab barcode events too.
                Choose(host, "CSL", "row 0: CS108Reader123456");
                host.Do("tap AssetList", "row 0: off | MR001");
                host.Do("tap Reader", "Reader: CSL");
                host.Do("tap Option2", "radio Option2: on");
                // Option2 is barcode mode; this reads one barcode on the CSL page before leaving
                // it.
                host.Do("barcode CSL-1", "row 0: CSL-1 | New Asset | Seen: 1");
                host.Do("back", "=== Asset List (");
                host.Do("back", "=== Home");
            }
            Choose(host, reader, shown);
            if (reader == "CSL")
            {
                // Connected again: each read still counts once.
                Choose(host, reader, shown);
            }
            host.Do("tap AssetList", "row 0: off | MR001");
            host.Do("tap Reader", "Reader: " + reader);
            host.Do("tap Submit");
            // Option1 is RFID mode; the CSL and Zebra readers read tags only while the trigger is
            // held, as the trigger on/off steps show.
            host.Do("tap Option1", "radio Option1: on");
            if (reader != "CipherLab")
            {
                host.Do("trigger on");
            }
            // MR001 is already registered, so its tag adds no row and TAG-1 becomes row 0.
            host.Do("rfid " + Hex("MR001"));
            host.Do("rfid " + Hex("TAG-1"), "row 0: TAG-1 | New Asset | Seen: 1");
            // Reading the same tag again raises its Seen count instead of adding a row.
            host.Do("rfid " + Hex("TAG-1"), "row 0: TAG-1 | New Asset | Seen: 2");
            if (reader != "CipherLab")
            {
                host.Do("trigger off");
            }
            // Switching modes keeps the rows already read.
            host.Do("tap Option2", "radio Option2: on");
            host.WaitFor("row 0: TAG-1 | New Asset | Seen: 2 |");
            Assert.DoesNotContain("MR001", host.Do("barcode BC-1", "row 1: BC-1 | New Asset | Seen: 1"));
            host.Do("barcode BC-1", "row 1: BC-1 | New Asset | Seen: 2");
            host.Do("tap Option1", "radio Option1: on");
            host.WaitFor("row 1: BC-1 | New Asset | Seen: 2 |");
            // Submit asks for a default location and branch, each required in turn, then saves
            // both new items: 1 + 2 gives the total of 3.
            host.Do("tap Submit", "=== Default Location (");
            host.Do("tap Save", "Toast: Invalid Location!");
            Pick(host, "LocationEntry", "LocationList", Loc);
            host.Do("tap Save", "Toast: Invalid Branch!");
            Pick(host, "BranchEntry", "BranchList", Branch);
            host.Do("tap Save", "Toast: Finished! Success:2, failed:0.");
            host.WaitFor("label: Total: 3");
        }

        [Fact]
        public void Reader_SubmitRefusesInvalidTrackingIdsAndStopsAtTheLimit()
        {
            using var host = WithAssets(8);
            Choose(host, "CipherLab", "label: Connected");
            host.Do("tap AssetList", "label: Total: 8");
            host.Do("tap Reader", "=== Register with Reader (");
            host.Do("tap Option1", "radio Option1: on");
            // The expected "row 3:" shows that all four reads are listed before submitting.
            host.Do($"rfid {Hex("BAD_1")} {Hex("OK-1")} {Hex("OK-2")} {Hex("OK-3")}", "row 3:");
            host.Do("tap Submit", "=== Default Location (");
            Pick(host, "LocationEntry", "LocationList", Loc);
            Pick(host, "BranchEntry", "BranchList", Branch);
            // 8 existing assets plus 2 saved reach the limit of 10, so two save and two fail: the
            // invalid BAD_1 and the one past the limit, which also raises the Limit Notice alert.
            Assert.Contains("Alert: Limit Notice", host.Do("tap Save", "Toast: Finished! Success:2, failed:2."));
            Assert.Equal(0, Sql<int>(host, "SELECT COUNT(*) FROM TblAsset WHERE TrackingID = 'BAD_1'"));
        }

        [Fact]
        public void Limit_StopsNewAssetsFromTheFormAndImportButNotEdits()
        {
            // Ten assets already meet the limit, so new ones are refused while edits still save.
            using var host = WithAssets(10);
            host.Do("tap AssetList", "row 9: off | MR001");
            NewAsset(host, "TRK-11", "S-11");
            host.Do("tap Save", "Alert: Limit Notice");
            host.Do("answer Ok");
            host.Do("back", "=== Asset List (");
            host.Do("row AssetList 0", "row 0 (selected)");
            host.Do("tap Edit", "=== Edit Asset (");
            host.Do("type AssetNameEntry Renamed");
            host.Do("tap Save", "row 0: off | MR010 | Renamed");
            var csv = Path.Combine(host.Home, "more.csv");
            // The first line is taken as the header whatever it holds; the one data row is refused
            // because of the limit.
            File.WriteAllText(csv, $"header\n;IMP-1;Desk;;;;S-1;;{Loc};{Branch};;;\n");
            host.Do("tap Import", "=== Import Assets (");
            host.Do("tap Import", "File picker");
            Assert.Contains("Alert: Limit Notice", host.Do("answer " + csv, "Toast: Import finished. Success:0, Failed: 1"));
        }

        [Fact]
        public void Camera_RefusesARegisteredCodeAndClosesAfterAScanWhenAsked()
        {
            using var host = WithAssets(1);
            host.Do("tap AssetList", "row 0: off | MR001");
            host.Do("tap Reader", "=== Register with Reader (");
            host.Do("tap Option3", "=== Camera (");
            // A scanned code that is already a registered tracking ID is refused with a toast.
            host.Do("camera MR001", "Toast: Already exist! Barcode: MR001");
            // With the exit box checked, the next accepted scan closes the camera and lists the
            // code on the reader page.
            host.Do("check CheckBoxExit on");
            host.Do("camera CAM-2", "=== Register with Reader (");
            host.WaitFor("row 0: CAM-2 | New Asset");
        }
    }

    /// <summary>The grid edit and about modals in-process: no page opens grid edit, and the Host has no pinch.</summary>
    [Collection("Data")]
    public class AssetListModalTests
    {
        /// <summary>
        /// Polls every 20 ms and fails once 30 s have passed without the state.
        /// </summary>
        private static async Task Until(Func<bool> state)
        {
            var until = DateTime.Now.AddSeconds(30);
            while (!state())
            {
                Assert.True(DateTime.Now < until, "The state was not reached in 30 s");
                await Task.Delay(20);
            }
        }

        [Fact]
        public async Task GridEdit_OpenedAgainListsEachColumnOnce()
        {
            CurrentUser._CurrentUser.First_App_Install = false;
            // Registered with DependencyService before any view model is built.
            DependencyService.Register<TblAssetListDA>();
            var columns = (await new TblAssetListDA().GetColumnNamesAsync()).Count;
            var added = 0;
            var vm = new GridEditVM();
            // Counts Add notifications on the first model's collection only.
            vm.TblColumns.CollectionChanged += (sender, e) => added += e.Action == NotifyCollectionChangedAction.Add ? 1 : 0;
            Device.BeginInvokeOnMainThread(vm.GetAssetListColumn);
            await Until(() => added == columns);
            // Waiting for 2 × columns Adds on the first model's collection shows the second model
            // fills that same collection. The count check then proves it was emptied before being
            // refilled.
            Device.BeginInvokeOnMainThread(new GridEditVM().GetAssetListColumn);
            await Until(() => added == 2 * columns);
            Assert.Equal(columns, vm.TblColumns.Count);
        }

        [Fact]
        public async Task About_PinchZoomsTheInfoImage()
        {
            var image = new Assetlist_about().FindByName<Image>("InfoImage");
            var pinch = (PinchGestureRecognizer)image.GestureRecognizers.Single();
            // A pinch with scale 2 from its start should leave the image at Scale 2.
            pinch.SendPinchStarted(image, Point.Zero);
            pinch.SendPinch(image, 2, Point.Zero);
            await Until(() => image.Scale == 2);
        }
    }
}
