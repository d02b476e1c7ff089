// Locations, branches and branch areas, run through the Host from the start as a user runs them.
using Xunit;
using static MelvaRix.Tests.PersonnelSupplierPageTests;

namespace MelvaRix.Tests
{
    /// <summary>
    /// UI tests for the location, branch and branch-area screens; each test starts its own Host
    /// through HostDriver and checks the screen text it prints, using the Sql, Screen, Scalar and
    /// Csv helpers of PersonnelSupplierPageTests.
    /// </summary>
    public class LocationBranchAreaPageTests
    {
        /// <summary>
        /// Row templates for Sql: one row per i read from n, named R-01, R-02 and so on with
        /// descriptions d01, d02, binding DC to the single parameter; branches go under location 1
        /// and areas under branch 1, the seeded rows.
        /// </summary>
        private const string Locations = "INSERT INTO TblLocation (LocationName, Description, DC) SELECT printf('R-%02d', i), printf('d%02d', i), ? FROM n";
        private const string Branches = "INSERT INTO TblBranch (LocationID, BranchName, Description, DC) SELECT 1, printf('R-%02d', i), printf('d%02d', i), ? FROM n";
        private const string Areas = "INSERT INTO TblBranchArea (BranchID, BranchAreaName, Description, DC) SELECT 1, printf('R-%02d', i), printf('d%02d', i), ? FROM n";

        /// <summary>
        /// The seed plus 11 added rows make 12, two pages at the default size; row 0 of page 2 is
        /// R-01, so the list runs newest first and page 1 starts at R-11.
        /// </summary>
        [Theory]
        [InlineData("Location", Locations)]
        [InlineData("Branch", Branches)]
        [InlineData("BranchArea", Areas)]
        public void List_PagesBySizeAndNumberSearchesAndRefreshes(string tile, string rows)
        {
            using var host = HostDriver.LoggedIn();
            Sql(host, rows, 11);
            host.Do("tap " + tile, "Total: 12");
            host.Do("tap >", "row 0: off | R-01 |");
            host.WaitFor("picker PickerPageNumber: 2 {1 | 2}");
            host.Do("tap >", "Toast: Last page reached!");
            host.Do("pick PickerPageNumber 0", "row 0: off | R-11 |");
            host.Do("tap <", "Toast: First page reached!");
            // Page-size choice 1 shows a row 11, so all 12 rows fit on one page.
            host.Do("pick PickerPageSize 1", "row 11: off | ");
            // Send rather than Do, since Screen takes the result; the newline in "Total: 1\n"
            // keeps a "Total: 12" line from matching, and the missing row 1 shows only d05
            // matched.
            host.Send("type SearchBx d05");
            Assert.DoesNotContain("row 1:", Screen(host, "Total: 1\n"));
            host.Do("type SearchBx nothing-like-it", "Total: 0");
            // With no rows at all, paging forward still reports the last page.
            host.Do("tap >", "Toast: Last page reached!");
            // Refresh brings back all 12 rows at the smaller page size, so "Total: 12" shows but
            // no row 10.
            host.Send("tap Refresh");
            Assert.DoesNotContain("row 10:", Screen(host, "Total: 12"));
        }

        /// <summary>
        /// Seeds are SQL statements split on '|', steps are "picker value count". Branch: Cebu
        /// becomes location 2 with North and South, so picking Cebu gives 2 rows and then South
        /// gives 1. BranchArea: Annex becomes branch 2 under location 1, holding Hall and Porch.
        /// </summary>
        [Theory]
        [InlineData("Location", "INSERT INTO TblLocation (LocationName) VALUES ('Cebu'), ('Davao')", "locationPicker Cebu 1")]
        [InlineData("Branch", "INSERT INTO TblLocation (LocationName) VALUES ('Cebu')|INSERT INTO TblBranch (LocationID, BranchName) VALUES (2, 'North'), (2, 'South')", "locationPicker Cebu 2|branchPicker South 1")]
        [InlineData("BranchArea", "INSERT INTO TblBranch (LocationID, BranchName) VALUES (1, 'Annex')|INSERT INTO TblBranchArea (BranchID, BranchAreaName) VALUES (2, 'Hall'), (2, 'Porch')", "branchPicker Annex 2|branchAreaPicker Porch 1")]
        public void Filter_RefusesNoChoiceNarrowsByEachPickerAndClears(string tile, string seeds, string steps)
        {
            using var host = HostDriver.LoggedIn();
            foreach (var seed in seeds.Split('|'))
            {
                Sql(host, seed);
            }
            host.Do("tap " + tile, "Total: 3");
            host.Do("tap Filter", "=== Filter");
            // A second tap with no picker chosen is refused.
            host.Do("tap Filter", "Toast: Invalid Fields");
            foreach (var step in steps.Split('|'))
            {
                var words = step.Split(' ');
                // Waits until the picker lists the value before picking it; the "{" in the
                // expected line places the value as the picked one, ahead of the choice list.
                host.WaitFor(words[1]);
                host.Do($"pick {words[0]} {words[1]}", $"picker {words[0]}: {words[1]} {{");
                host.Do("tap Filter", $"Toast: {words[2]} result(s) found.");
                // Each row shows the picked value in a column; the newline stops "Total: 1"
                // matching a longer count.
                Assert.Contains($"| {words[1]}", Screen(host, $"Total: {words[2]}\n"));
                // Reopens the filter page for the next step; the loop ends on that page, where
                // Clear brings back all 3 rows.
                host.Do("tap Filter", "=== Filter");
            }
            host.Do("tap Clear", "Total: 3");
        }

        /// <summary>
        /// Only the seed location exists, yet New then Save hits the limit notice at once, so this
        /// screen cannot add a second location.
        /// </summary>
        [Fact]
        public void Location_Register_RefusesANewOneAtTheLimitAndAnEmptyNameThenEdits()
        {
            using var host = HostDriver.LoggedIn();
            host.Do("tap Location", "Total: 1");
            host.Do("tap Edit", "Toast: No item selected");
            host.Do("tap New", "=== New Location");
            host.Do("tap Save", "Alert: Limit Notice");
            host.Do("answer Ok");
            host.Do("back", "=== Location");
            host.Do("row LocationList 0", "row 0 (selected): on");
            host.Do("tap Edit", "entry LocationNameEntry: \"Manila - Location\"");
            // Typing with no text empties the entry, which Save then refuses.
            host.Do("type LocationNameEntry");
            host.Do("tap Save", "Toast: Please fill required fields!");
            host.Do("type LocationNameEntry Head Office");
            host.Do("tap Save", "Toast: Success!");
            host.WaitFor("row 0: off | Head Office | Main Office");
            // One location remains, renamed, so the edit updated the seed row in place.
            Assert.Equal("Head Office", Scalar<string>(host, "SELECT group_concat(LocationName) FROM TblLocation"));
        }

        /// <summary>
        /// A branch needs its location and an area its branch; saving with only a name is refused
        /// until the seed is picked in the select modal.
        /// </summary>
        [Theory]
        [InlineData("Branch", "BranchList", "BranchName", "Location", "LocationList", "Manila - Location", "LocationID")]
        [InlineData("BranchArea", "BranchArea", "BranchAreaName", "Branch", "BranchList", "Tagify Default - Branch", "BranchID")]
        public void Register_RefusesAMissingLookupPicksItInItsSelectAndEdits(string tile, string list, string name, string lookup, string select, string pick, string lookupID)
        {
            using var host = HostDriver.LoggedIn();
            host.Do("tap " + tile, "Total: 1");
            foreach (var record in new[] { "Alpha", "Beta" })
            {
                host.Do("tap New", "=== New ");
                host.Do($"type {name}Entry {record}");
                host.Do("tap Save", "Toast: Please fill required fields!");
                host.Do($"tap {lookup}Entry", "=== Select " + lookup);
                host.WaitFor("row 0: " + pick);
                host.Do($"row {select} 0", $"entry {lookup}Entry: \"{pick}\"");
                host.Do("tap Save", "Toast: Success!");
                // New records land at row 0, so after Alpha and Beta, Alpha sits at row 1.
                host.WaitFor($"row 0: off | {record} | {pick}");
            }
            host.Do($"row {list} 1", "row 1 (selected): on | Alpha");
            host.Do("tap Edit", $"entry {name}Entry: \"Alpha\"");
            host.Do($"type {name}Entry Gamma");
            host.Do("tap Save", "Toast: Success!");
            host.WaitFor($"row 1: off | Gamma | {pick}");
            // Beta and the renamed Gamma both keep the seed, ID 1, as their lookup.
            Assert.Equal(2, Scalar<int>(host, $"SELECT COUNT(*) FROM Tbl{tile} WHERE {name} IN ('Beta', 'Gamma') AND {lookupID} = 1"));
        }

        /// <summary>
        /// Three rows plus the seed give 4; rows 0 and 2 are R-03 and R-01, newest first.
        /// </summary>
        [Theory]
        [InlineData("Location", "LocationList", Locations)]
        [InlineData("Branch", "BranchList", Branches)]
        [InlineData("BranchArea", "BranchArea", Areas)]
        public void Delete_RefusesNothingSelectedAndNoThenDeletesTheCheckedRowsAndAllButTheSeed(string tile, string list, string rows)
        {
            using var host = HostDriver.LoggedIn();
            Sql(host, rows, 3);
            host.Do("tap " + tile, "Total: 4");
            host.Do("tap Delete", "Toast: No item(s) selected!");
            host.Do($"row {list} 0", "row 0 (selected): on");
            host.Do($"row {list} 2", "row 2 (selected): on");
            host.Do("tap Delete", "Are you sure you want to delete selected 2 item(s)?");
            // Answering No deletes nothing.
            host.Do("answer No");
            Assert.Equal(4, Scalar<int>(host, $"SELECT COUNT(*) FROM Tbl{tile}"));
            host.Do("tap Delete", "selected 2 item(s)?");
            host.Do("answer Yes", "Toast: Finished! Success: 2, failed: 0");
            // R-02 and the seed remain.
            Assert.Contains("row 0: off | R-02 |", Screen(host, "Total: 2"));
            host.Do("check CheckAll on", "row 1: on");
            host.Do("tap Delete", "selected 2 item(s)?");
            // With all checked, R-02 is deleted and the seed row is refused, hence one failure.
            host.Do("answer Yes", "Toast: Finished! Success: 1, failed: 1");
            Assert.DoesNotContain("row 1:", Screen(host, "Total: 1\n"));
        }

        /// <summary>
        /// Cebu and Davao become locations 2 and 3 and every personnel row moves to 2; the new
        /// account belongs to personnel 1, so the logged-in user is at location 2.
        /// </summary>
        [Fact]
        public void Location_Delete_RefusesTheLoggedInLocation()
        {
            using var host = new HostDriver();
            host.WaitFor("=== Login");
            Sql(host, "INSERT INTO TblLocation (LocationName) VALUES ('Cebu'), ('Davao')");
            Sql(host, "UPDATE TblPersonnel SET LocationID = 2");
            host.AddAccount("keeper", "Secret-123");
            host.Do("type EntUser keeper");
            host.Do("type EntPass Secret-123");
            host.Do("tap Login", "=== Home");
            host.Do("tap Location", "Total: 3");
            host.Do("check CheckAll on", "row 2: on");
            host.Do("tap Delete", "selected 3 item(s)?");
            // Only Davao goes: the seed (1) and the in-use location (2) both fail, and a log row
            // records the refusal of 2.
            host.Do("answer Yes", "Toast: Finished! Success: 1, failed: 2");
            host.WaitFor("Total: 2");
            Assert.Equal(2, Scalar<int>(host, "SELECT COUNT(*) FROM TblLocation WHERE LocationID < 3"));
            Assert.Equal(1, Scalar<int>(host, "SELECT COUNT(*) FROM TblLogs WHERE Message = 'Cannot delete currently in-used location RecordID:2'"));
        }

        /// <summary>
        /// lines holds the header and the data rows for Csv; each case has one header and one
        /// rejected row, so valid is lines.Length - 2. Location rows update ID 1, so the total
        /// stays 1; branch and area rows without an ID are added, giving 1 + valid. The semicolon
        /// cases keep commas inside descriptions.
        /// </summary>
        [Theory]
        [InlineData("Location", "Head Office | updated", "ID,Location,Description", "1,Head Office,updated", "9,Missing,none")]
        [InlineData("Branch", "South | Manila - Location", "BranchID,Location,Branch,Description", ",Manila - Location,North,n", ",Nowhere,Ghost,g", ",Manila - Location,South,s")]
        [InlineData("BranchArea", "Porch | Tagify Default - Branch", "ID,Branch,Area,Description", ",Tagify Default - Branch,Hall,h", ",No Such Branch,Ghost,g", ",Tagify Default - Branch,Porch,p")]
        [InlineData("Location", "Head Office | updated, today", "ID;Location;Description", "9;Short", "1;Head Office;updated, today")]
        [InlineData("Branch", "West | Manila - Location | Main, ground", "BranchID;Location;Branch;Description", ";Manila - Location;Short", ";Manila - Location;West;Main, ground")]
        [InlineData("BranchArea", "Hall | Tagify Default - Branch | Manila - Location | Ground, east", "ID;Branch;Area;Description", ";Tagify Default - Branch;Short", ";Tagify Default - Branch;Hall;Ground, east")]
        public void Import_CancelsWithoutAFileSavesRowsAndCountsTheRejected(string tile, string first, params string[] lines)
        {
            using var host = HostDriver.LoggedIn();
            host.Do("tap " + tile, "Total: 1");
            // The first tap reports not ready and the second opens the picker; an empty answer
            // cancels.
            host.Do("tap Import", "Status: Not ready");
            host.Do("tap Import", "File picker");
            host.Do("answer", "Status: Cancelled.");
            host.Do("tap Import", "File picker");
            var valid = lines.Length - 2;
            host.Do("answer " + Csv(lines), $"Toast: Import finished. Success:{valid}, Failed: 1");
            host.WaitFor($"Status: Transaction Finished!\nlabel: Valid: {valid}\nlabel: Invalid: 1");
            host.Send("back");
            // first is the text expected at row 0 once back on the list.
            Assert.Contains($"Total: {(tile == "Location" ? 1 : 1 + valid)}\n", Screen(host, "row 0: off | " + first));
        }

        /// <summary>
        /// Nine branches plus the seed reach 10, where New is refused but editing an existing
        /// branch still saves.
        /// </summary>
        [Fact]
        public void Limits_StopNewBranchesAndImportedLocationsButNotEdits()
        {
            using var host = HostDriver.LoggedIn();
            Sql(host, Branches, 9);
            host.Do("tap Branch", "Total: 10");
            host.Do("tap New", "=== New Branch");
            host.Do("type BranchNameEntry Eleventh");
            host.Do("tap Save", "Alert: Limit Notice");
            host.Do("answer Ok");
            host.Do("back", "=== Branch");
            host.Do("row BranchList 0", "row 0 (selected): on");
            host.Do("tap Edit", "=== Edit Branch");
            host.Do("type BranchNameEntry Edited");
            host.Do("tap Save", "Toast: Success!");
            host.WaitFor("row 0: off | Edited |");
            host.Do("back", "=== Home");
            host.Do("tap Location", "Total: 1");
            host.Do("tap Import", "Status: Not ready");
            host.Do("tap Import", "File picker");
            // The row for ID 1 updates the seed, while the new location hits the limit notice and
            // counts as invalid.
            host.Do("answer " + Csv("ID,Location,Description", "1,Head Office,kept", ",Brand New,refused"), "Alert: Limit Notice");
            host.Do("answer Ok", "Status: Transaction Finished!\nlabel: Valid: 1\nlabel: Invalid: 1");
            Assert.Equal("Head Office", Scalar<string>(host, "SELECT group_concat(LocationName) FROM TblLocation"));
        }

        /// <summary>
        /// 24 locations plus the seed make 25 rows: three pages at the default size, two at size
        /// choice 1. Page 2 then holds R-04 to R-01 and the seed at row 4, and page 1 ends with
        /// R-05 at row 19, so 20 rows a page.
        /// </summary>
        [Fact]
        public void LocationSelect_PagesByThePickedSizeSearchesAndHandsThePickBack()
        {
            using var host = HostDriver.LoggedIn();
            Sql(host, Locations, 24);
            host.Do("tap Branch", "Total: 1");
            host.Do("tap New", "=== New Branch");
            host.Do("tap LocationEntry", "=== Select Location");
            host.WaitFor("picker PickerPageNumber: (none) {1 | 2 | 3}");
            host.Do("pick PickerPageSize 1", "picker PickerPageNumber: (none) {1 | 2}");
            host.Do("tap >", "row 4: Manila - Location");
            host.Do("tap >", "Toast: Last page reached!");
            host.Do("tap <", "row 19: R-05");
            // Page choice 1 is page 2, which starts at R-04.
            host.Do("pick PickerPageNumber 1", "row 0: R-04");
            // "d1" matches d10 to d19, ten rows from R-19 down to R-10; picking row 0 hands R-19
            // back to the form.
            host.Do("type SearchBx d1", "row 9: R-10");
            host.Do("row LocationList 0", "entry LocationEntry: \"R-19\"");
        }

        /// <summary>
        /// Eleven areas under the seed branch and eleven branches under the seed location give 12
        /// rows in each select, two pages with the seed at row 1 of page 2; a search narrows to the
        /// single page "{1}".
        /// </summary>
        [Fact]
        public void SelectModals_PickLocationBranchAndAreaForTheAssetForm()
        {
            using var host = HostDriver.LoggedIn();
            Sql(host, Areas, 11);
            Sql(host, Branches, 11);
            host.Do("tap AssetList", "=== Asset List (");
            host.Do("tap New", "=== New Asset");
            host.Do("tap LocEntry", "row 0: Manila - Location");
            host.Do("row LocationList 0", "entry LocEntry: \"Manila - Location\"");
            host.Do("tap BranchEntry", "picker PickerPageNumber: (none) {1 | 2}");
            host.Do("tap >", "row 1: Tagify Default - Branch");
            host.Do("type SearchBx tagify", "{1}\n");
            host.Do("row BranchList 0", "entry BranchEntry: \"Tagify Default - Branch\"");
            host.Do("tap BranchAreaEntry", "picker PickerPageNumber: (none) {1 | 2}");
            host.Do("tap >", "row 1: Tagify Default - BranchArea");
            host.Do("type SearchBx d07", "{1}\n");
            host.Do("row BranchAreaList 0", "entry BranchAreaEntry: \"R-07\"");
        }
    }
}
