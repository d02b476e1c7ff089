// Asset audits from the Asset Count tile: the audits tab (list, new/edit, close, view selected, import) and the
// audit list tab of the picked audit (scan with each reader and the camera, missing assets, delete lines, info).
using System;
using System.IO;
using System.Linq;
using MelvaRix.Models.Tables;
using SQLite;
using Xunit;

namespace MelvaRix.Tests
{
    public class AuditPageTests
    {
        /// <summary>Logs in, adds the records, connects the reader chosen in Settings if any, and opens the Asset Count tile's open audits.</summary>
        private static HostDriver Audits(Action<SQLiteConnection> data, string reader = null)
        {
            var host = HostDriver.LoggedIn();
            int open;
            using (var db = new SQLiteConnection(host.Database))
            {
                data(db);
                // The open count is read before the connection is disposed and is the Total the
                // Asset Count tile must show, since the tile opens on open audits.
                open = db.Table<TblAssetAudit>().Count(a => a.IsOpen);
            }
            if (reader != null)
            {
                host.Do("tab Settings", "=== Settings (");
                host.Do("pick ReaderPicker " + reader);
                host.Do("tap Open reader", reader == "CipherLab" ? "Battery: 80%" : "row 0:");
                if (reader != "CipherLab")
                {
                    host.Do("row DeviceList 0", "(selected)");
                }
                host.Do("back", "=== Settings (");
                host.Do("tab Home", "=== Home");
            }
            // The trailing newline keeps "Total: 1" from matching "Total: 11" or "Total: 12"; the
            // same guard recurs in the tests below.
            host.Do("tap AssetCount", $"Total: {open}\n");
            return host;
        }

        /// <summary>
        /// BranchAreaID is nullable; passing null, another location or another area places an asset
        /// outside an audit's scope.
        /// </summary>
        private static void Asset(SQLiteConnection db, string id, int location = 1, int? area = 1) =>
            db.Insert(new TblAsset { TrackingID = id, AssetName = "Asset " + id, AssetTypeID = 1, LocationID = location, BranchID = 1, BranchAreaID = area });

        /// <summary>
        /// Every audit sits at location 1, branch 1, area 1. Insert fills AssetAuditID on the
        /// object, so the lines must follow it; match is the line's MatchSorter, which these tests
        /// read as 1 matched, 2 wrong location and 4 wrong branch area, and each line's remarks are
        /// "line" plus its asset ID.
        /// </summary>
        private static void Audit(SQLiteConnection db, string remarks, bool open = true, params (int asset, int match)[] lines)
        {
            var audit = new TblAssetAudit { LocationID = 1, BranchID = 1, BranchAreaID = 1, Remarks = remarks, IsOpen = open };
            db.Insert(audit);
            db.InsertAll(lines.Select(l => new TblAssetAuditDetails { AssetAuditID = audit.AssetAuditID, AssetID = l.asset, MatchSorter = l.match, Remarks = "line" + l.asset }));
        }

        private static T Read<T>(HostDriver host, Func<SQLiteConnection, T> query)
        {
            using var db = new SQLiteConnection(host.Database);
            return query(db);
        }

        /// <summary>Picks the audit in row <paramref name="row"/> and shows its lines.</summary>
        private static string Open(HostDriver host, int row, string line)
        {
            // The row must show as selected before the tab switch, or the Audit List tab has no
            // audit to show.
            host.Do($"row AuditTakerList {row}", $"row {row} (selected): on");
            return host.Do("tab Audit List", line);
        }

        /// <summary>
        /// Each character becomes two uppercase hex digits of its code, e.g. "AB" becomes "4142",
        /// the form the rfid command takes for tag data.
        /// </summary>
        private static string Hex(string ascii) => string.Concat(ascii.Select(c => ((int)c).ToString("X2")));

        [Fact]
        public void AuditList_PagesSearchesAndCounts()
        {
            // Audit 3 is the only closed one, so eleven are open; ten fit a page and the list runs
            // newest first, so 12, 11, 10, 9, 8, 7, 6, 5, 4 and 2 fill page one and Audit 1 stands
            // alone on page two.
            using var host = Audits(db => Enumerable.Range(1, 12).ToList().ForEach(i => Audit(db, $"Audit {i}", i != 3)));
            host.Do("tap >", "BranchArea | Audit 1 |");
            host.Do("tap <", "Audit 12 |");
            host.Do("type SearchBx nobody", "Total: 0\n");
            // The search matches the location name, so "manila" keeps all eleven open audits.
            host.Do("type SearchBx manila", "Total: 11");
            // OpenSwitch off lists the one closed audit, while About counts all audits whatever
            // the switch shows.
            host.Do("check OpenSwitch off", "Total: 1\n");
            host.Do("tap About", "Alert: About | Total Record: 12\nOpen: 11\nClosed: 1");
        }

        [Fact]
        public void NewAndEdit_SaveTheChosenBranchAndArea()
        {
            using var host = Audits(db => { });
            host.Do("tap Edit", "Toast: No item selected");
            host.Do("tap New", "=== New Auditor (");
            // Saving without a branch is refused; branch area and remarks are optional.
            host.Do("tap Save", "Toast: Invalid Branch!");
            host.Do("tap BranchEntry", "row 0: Tagify Default - Branch");
            host.Do("row BranchList 0", "entry BranchEntry: \"Tagify Default - Branch\"");
            host.Do("tap BranchAreaEntry", "row 0: Tagify Default - BranchArea");
            host.Do("row BranchAreaList 0", "entry BranchAreaEntry: \"Tagify Default - BranchArea\"");
            host.Do("type RemarksEntry First");
            host.Do("tap Save", "Toast: Success!");
            host.WaitFor("Total: 1\n");
            host.Do("tap New", "=== New Auditor (");
            host.Do("tap BranchEntry", "row 0:");
            // The second audit picks only a branch, so it is stored with BranchAreaID and Remarks
            // null.
            host.Do("row BranchList 0", "=== New Auditor (");
            host.Do("tap Save", "Toast: Success!");
            host.WaitFor("Total: 2");
            // With the list newest first, row 1 is the first audit, whose remarks are then
            // renamed.
            host.Do("row AuditTakerList 1", "(selected)");
            host.Do("tap Edit", "entry RemarksEntry: \"First\"");
            host.Do("type RemarksEntry Renamed");
            host.Do("tap Save", "Toast: Success!");
            host.WaitFor("Tagify Default - BranchArea | Renamed | tester");
            var saved = Read(host, db => db.Table<TblAssetAudit>().OrderBy(a => a.AssetAuditID).ToList());
            // The edit keeps location, branch and area, and both audits stay open.
            Assert.Equal(new[] { (1, 1, (int?)1, "Renamed"), (1, 1, null, null) }, saved.Select(a => (a.LocationID, a.BranchID, a.BranchAreaID, a.Remarks)));
            Assert.All(saved, a => Assert.True(a.IsOpen));
        }

        [Fact]
        public void Close_MatchesOnlyTheChosenKindAndListsTheAuditAsClosed()
        {
            // Asset 2 is in another location (line kind 2), asset 3 in another branch area (kind 4).
            using var host = Audits(db =>
            {
                Asset(db, "MR001");
                Asset(db, "MR002", 2, null);
                Asset(db, "MR003", 1, 2);
                Audit(db, "A", true, (1, 1), (2, 2), (3, 4));
            });
            host.Do("row AuditTakerList 0", "(selected)");
            host.Do("tap Edit", "=== Edit Auditor (");
            host.Do("tap Close Audit", "Action sheet: Please select action");
            // Cancel on the action sheet leaves the audit open, so Close Audit can be tapped
            // again.
            host.Do("answer Cancel");
            host.Do("tap Close Audit", "Action sheet: Please select action");
            // Match Location closes the audit: the open list drops to Total: 0 and the audit
            // appears once closed ones are listed.
            host.Do("answer Match Location", "Toast: Success!");
            host.WaitFor("Total: 0\n");
            host.Do("check OpenSwitch off", "BranchArea | A |");
            Open(host, 0, "row 1: off | MR001");
            // MR002's wrong-location line becomes matched (MatchSorter 1) while MR003's wrong-area
            // line is gone from the table; asset 2 moves to the audit's location with branch and
            // area set to 0, and asset 3 keeps area 2.
            Assert.Equal(new[] { (1, 1), (2, 1) }, Read(host, db => db.Table<TblAssetAuditDetails>().OrderBy(d => d.AssetID).ToList()).Select(d => (d.AssetID, d.MatchSorter)));
            var assets = Read(host, db => db.Table<TblAsset>().OrderBy(a => a.AssetID).ToList());
            Assert.Equal(new[] { (1, 1, (int?)1), (1, 0, 0), (1, 1, 2) }, assets.Select(a => (a.LocationID, a.BranchID, a.BranchAreaID)));
        }

        [Fact]
        public void ViewSelected_ClosesThemAllThenDeletesOne()
        {
            using var host = Audits(db =>
            {
                Asset(db, "MR001", 1, 2);
                Audit(db, "A");
                Audit(db, "B", true, (1, 4));
                Audit(db, "C");
            });
            host.Do("tap View Selected", "Toast: No item(s) selected!");
            host.Do("row AuditTakerList 0", "(selected)");
            // Newest first, rows 0 and 1 are C and B, and View Selected shows both with their open
            // flags.
            host.Do("row AuditTakerList 1", "row 1 (selected): on");
            host.Do("tap View Selected", "BranchArea | B | Open: True");
            host.Do("tap Close Audits", "Action sheet:");
            // Match All closes both picked audits; A stays open (Total: 1) and the closed list
            // holds B and C.
            host.Do("answer Match All", "Toast: Finished! Success:2, failed:0");
            host.WaitFor("Total: 1\n");
            host.Do("check OpenSwitch off", "Total: 2");
            // Row 1 among the closed ones is B. Deleting it also removes its one line, and the
            // later check finds asset 1 moved from area 2 to area 1, so the Match All close
            // updated the asset before the delete.
            host.Do("row AuditTakerList 1", "(selected)");
            host.Do("tap View Selected", "BranchArea | B | Open: False");
            host.Do("tap Delete", "Alert: Confirm Delete");
            host.Do("answer Ok", "Toast: Finished! Success: 1, failed: 0");
            host.WaitFor("Total: 1\n");
            Assert.Equal(new[] { ("A", true), ("C", false) }, Read(host, db => db.Table<TblAssetAudit>().ToList()).Select(a => (a.Remarks, a.IsOpen)));
            Assert.Equal(0, Read(host, db => db.Table<TblAssetAuditDetails>().Count()));
            Assert.Equal(1, Read(host, db => db.Table<TblAsset>().First().BranchAreaID));
        }

        [Fact]
        public void ImportCsv_AddsTheRowsWhosePlacesExist()
        {
            using var host = Audits(db => { });
            var csv = Path.Combine(host.Home, "audits.csv");
            File.WriteAllText(csv, "AssetAuditID;Location;Branch;BranchArea;Remarks;IsOpen\n;Manila - Location;Tagify Default - Branch;;Imported one;yes\n;Manila - Location;Tagify Default - Branch;;Short\n"
                + ";Nowhere;Tagify Default - Branch;;Bad place;yes\n;Manila - Location;Tagify Default - Branch;Tagify Default - BranchArea;Imported two, closed;no\n");
            host.Do("tap Import", "=== Import Audits (");
            host.Do("tap Import", "File picker");
            host.Do("answer " + csv, "Toast: Import finished. Success:2, Failed: 2");
            host.WaitFor("label: Invalid: 2");
            host.Do("back", "Tagify Default - Branch | Imported one | tester");
            Assert.Equal(new[] { ("Imported one", true, (int?)0), ("Imported two, closed", false, 1) },
                Read(host, db => db.Table<TblAssetAudit>().ToList()).Select(a => (a.Remarks, a.IsOpen, a.BranchAreaID)));
        }

        [Theory]
        [InlineData("CipherLab")]
        [InlineData("Zebra")]
        [InlineData("CSL")]
        public void ScanTags_EachReaderCountsAReadAssetOnce(string reader)
        {
            using var host = Audits(db =>
            {
                Asset(db, "MR001");
                Asset(db, "MR002", 1, 2);
                Audit(db, "A");
            }, reader);
            Open(host, 0, "=== Audit List (");
            // The Scan page names the reader connected in Settings; Zebra also needs its trigger
            // pulled before reads count.
            host.Do("tap Scan", "Reader: " + reader);
            host.Do("tap Option1", "radio Option1: on");
            if (reader == "Zebra")
            {
                host.Do("trigger on");
            }
            host.Do($"rfid {Hex("MR001")}", "row 0: MR001 | Asset MR001 | Matched | Seen: 1");
            // One read carries three tags: MR009 has no asset and gets no row, lower-case mr002
            // still finds MR002, and MR001 only raises its Seen count to 2.
            Assert.DoesNotContain("MR009", host.Do($"rfid {Hex("MR009")} {Hex("mr002")} {Hex("MR001")}", "Matched | Seen: 2"));
            host.WaitFor("row 1: MR002 | Asset MR002 | Wrong Branch Area | Seen: 1");
            // Submit stores one line per asset read, MR001 as matched (1) and MR002 as wrong
            // branch area (4), and lists them newest first.
            host.Do("tap Submit", "row 0: off | MR002 | Asset MR002 | Wrong Branch Area");
            Assert.Equal(new[] { (1, 1), (2, 4) }, Read(host, db => db.Table<TblAssetAuditDetails>().ToList()).Select(d => (d.AssetID, d.MatchSorter)));
        }

        [Fact]
        public void Camera_AddsTheReadAssetAndReportsAnUnknownCode()
        {
            using var host = Audits(db =>
            {
                // MR001 sits in location 2, outside the audit's location, so the camera reports it
                // as Wrong Location.
                Asset(db, "MR001", 2, null);
                Audit(db, "A");
            });
            host.Do("tab Audit List", "=== Audit List (");
            // Scan is refused until an audit is picked on the Audits tab.
            host.Do("tap Scan", "Toast: Please select audit taker first!");
            host.Do("tab Audits", "=== Audits (");
            Open(host, 0, "=== Audit List (");
            host.Do("tap Scan", "=== Scan Tags (");
            host.Do("tap Option3", "=== Camera (");
            host.Do("camera MR001", "Toast: Barcode Data: MR001\nRemarks: Wrong Location");
            host.Do("camera MR009", "Toast: Not found! Barcode: MR009");
            // A repeat camera read raises Seen rather than adding a second row, so Submit writes
            // one line.
            host.Do("camera MR001");
            host.Do("back", "row 0: MR001 | Asset MR001 | Wrong Location | Seen: 2");
            host.Do("tap Submit", "row 0: off | MR001 | Asset MR001 | Wrong Location");
            Assert.Equal(1, Read(host, db => db.Table<TblAssetAuditDetails>().Count()));
        }

        [Fact]
        public void MissingAssets_ListsTheScopesUnmatchedAssetsAndShowsOne()
        {
            using var host = Audits(db =>
            {
                // Range(10, 12) gives MR010 to MR021, twelve assets in the audit's area, while
                // MR050 lies in area 2; the audit has MR010 matched and MR011 as wrong area.
                Enumerable.Range(10, 12).ToList().ForEach(i => Asset(db, "MR0" + i));
                Asset(db, "MR050", 1, 2);
                Audit(db, "A", true, (1, 1), (2, 4));
            });
            host.Do("tab Audit List", "=== Audit List (");
            host.Do("tap Missing", "Toast: No auditor selected!");
            host.Do("tab Audits", "=== Audits (");
            Open(host, 0, "row 1: off | MR010");
            // Missing counts the in-scope assets with no matched line: twelve less MR010 gives 11,
            // MR011 included despite its wrong-area line and MR050 left out. Ten fit a page, so
            // page two holds only MR011, the list running from the highest asset down.
            host.Do("tap Missing", "label: Missing: 11");
            host.Do("tap >", "row 0: MR011 |");
            host.Do("tap Details", "Alert: MR011 | Asset MR011\nLocation: Manila - Location\nBranch: Tagify Default - Branch\nArea: Tagify Default - BranchArea");
        }

        [Fact]
        public void AuditLines_DeleteTheSelectedOnes()
        {
            using var host = Audits(db =>
            {
                new[] { "MR001", "MR002", "MR003" }.ToList().ForEach(t => Asset(db, t));
                Audit(db, "A", true, (1, 1), (2, 1), (3, 1));
            });
            Open(host, 0, "row 2: off | MR001");
            host.Do("tap Delete", "Toast: No item(s) selected!");
            host.Do("row AuditDetailsList 0", "(selected)");
            // Newest first, rows 0 and 2 are MR003 and MR001, so the line left is MR002's, asset
            // 2.
            host.Do("row AuditDetailsList 2", "row 2 (selected): on");
            host.Do("tap Delete", "Alert: Confirm Delete | Are you sure you want to delete selected 2 item(s)?");
            host.Do("answer Yes", "Toast: Finished! Success: 2, failed: 0");
            host.WaitFor("Total: 1\n");
            Assert.Equal(2, Read(host, db => db.Table<TblAssetAuditDetails>().Single().AssetID));
        }

        [Fact]
        public void AuditInfo_ShowsTheLineAndSavesItsPictureForTheLauncher()
        {
            using var host = Audits(db =>
            {
                Asset(db, "MR001", 1, 2);
                Audit(db, "A", true, (1, 4));
            });
            Open(host, 0, "row 0: off | MR001");
            host.Do("tap Info", "Toast: No item selected!");
            host.Do("row AuditDetailsList 0", "(selected)");
            // Info shows tracking ID, name, an empty label, the line's remarks and the location.
            host.Do("tap Info", "label: MR001\nlabel: Asset MR001\nlabel\nlabel: line1\nlabel: Manila - Location");
            // Capture writes a PNG and shows its path on a line ending ".png [Print] [OK]"; the
            // path is cut from that line, and Print hands it to the launcher.
            var path = host.Do("tap Capture", "[Print] [OK]").Split('\n').First(l => l.EndsWith(".png [Print] [OK]")).Replace(" [Print] [OK]", "");
            host.Do("answer Print", "Launcher: " + path);
            // Bytes 16 to 23 of a PNG hold the IHDR width and height as big-endian 32-bit
            // integers.
            Assert.Equal(new byte[] { 0, 0, 4, 56, 0, 0, 7, 128 }, File.ReadAllBytes(path)[16..24]); // PNG width 1080, height 1920
        }

        [Fact]
        public void Limits_StopTheEleventhAuditAndTheEleventhLine()
        {
            // Ten audits exist, one closed, so New is refused although only nine are open. A holds
            // nine lines for MR010 to MR018 and, newest first, sits in row 8 below the eight later
            // audits.
            using var host = Audits(db =>
            {
                Enumerable.Range(10, 11).ToList().ForEach(i => Asset(db, "MR0" + i));
                Audit(db, "Closed", false);
                Audit(db, "A", true, Enumerable.Range(1, 9).Select(i => (i, 1)).ToArray());
                Enumerable.Range(1, 8).ToList().ForEach(i => Audit(db, "Other"));
            });
            host.Do("tap New", "=== New Auditor (");
            host.Do("tap Save", "Alert: Limit Notice | Current limit for this module has been reached!");
            host.Do("answer Ok");
            host.Do("back", "=== Audits (");
            Open(host, 8, "row 8: off | MR010");
            host.Do("tap Scan", "=== Scan Tags (");
            host.Do("tap Option3", "=== Camera (");
            // MR019 and MR020 both match; on Submit one is saved as A's tenth line and the other
            // fails, leaving ten lines.
            host.Do("camera MR019", "Remarks: Matched");
            host.Do("camera MR020", "Remarks: Matched");
            host.Do("back", "row 1: MR020");
            host.Do("tap Submit", "Alert: Limit Notice | Current limit for this module has been reached! Remove some records of this auditor to add more. Saved:1, failed: 1");
            Assert.Equal(10, Read(host, db => db.Table<TblAssetAuditDetails>().Count()));
            // After the alert the unsaved MR020 stays in the scan list, where Remove and Clear can
            // drop it.
            host.Do("answer Ok", "list\n  row 0: MR020 | Asset MR020 | Matched | Seen: 1 | [Remove]\nbutton: [Clear]");
            host.Do("back", "=== Audit List (");
            host.Do("tab Audits", "=== Audits (");
            host.Do("check OpenSwitch off", "| Closed |");
            Open(host, 0, "=== Audit List (");
            // A closed audit can still be opened on the list tab, but it refuses scanning.
            host.Do("tap Scan", "Toast: Already closed!");
        }
    }
}
