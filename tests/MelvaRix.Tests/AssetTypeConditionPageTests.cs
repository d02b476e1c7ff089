// Asset types and asset conditions, run through the Host from the start as a user runs them.
using System;
using Xunit;
using static MelvaRix.Tests.PersonnelSupplierPageTests;

namespace MelvaRix.Tests
{
    /// <summary>
    /// Drives the app through HostDriver as a logged-in user over the asset type and asset
    /// condition screens, and each theory runs once per screen because both derive their table,
    /// entry and list names from the tile name. Each Do step sends a command and waits for the
    /// given text to show. Sql seeds rows and Scalar reads the database to confirm what a screen
    /// saved. The tests cover filtering by date and description, registering and editing, deleting
    /// several rows, CSV import, the record limit, and the select pages that the asset form opens
    /// for both fields.
    /// </summary>
    public class AssetTypeConditionPageTests
    {
        [Theory]
        [InlineData("AssetType")]
        [InlineData("AssetCondition")]
        public void Filter_ByDateRangeAndDescriptionRefusesFromAfterToAndClears(string tile)
        {
            using var host = HostDriver.LoggedIn();
            var table = "Tbl" + tile;
            // Two rows, one from ten days ago and one from now, join the single existing row,
            // which gives the three-row total below, and DC is stored as ticks.
            Sql(host, $"INSERT INTO {table} ({tile}Name, Description, DC) VALUES ('Old', 'old desk', ?), ('New', 'new desk', ?)", 0, DateTime.Today.AddDays(-10).Ticks, DateTime.Now.Ticks);
            host.Do("tap " + tile, "Total: 3");
            host.Do("tap Filter", "=== Filter");
            host.Do($"pick fromDatePicker {DateTime.Today.AddDays(-5):yyyy-MM-dd}");
            // A From of five days ago after a To of twelve days ago is refused before any search
            // runs.
            host.Do($"pick toDatePicker {DateTime.Today.AddDays(-12):yyyy-MM-dd}");
            host.Do("tap Filter", "Toast: 'From' date must be lower than 'To' date.");
            host.Do($"pick fromDatePicker {DateTime.Today.AddDays(-12):yyyy-MM-dd}");
            // Only Old, from ten days ago, lies between twelve and eight days ago.
            host.Do($"pick toDatePicker {DateTime.Today.AddDays(-8):yyyy-MM-dd}");
            host.Do("tap Filter", "Toast: 1 result(s) found.");
            Assert.Contains("row 0: off | Old | old desk", Screen(host, "Total: 1\n"));
            host.Do("tap Filter", "=== Filter");
            // Clear drops the filter and brings back all three rows.
            host.Do("tap Clear", "Total: 3");
            host.Do("tap Filter", "=== Filter");
            // The keyword matches both new rows and the one-day range keeps only New, so both
            // conditions apply together.
            host.Do("type DescriptionEntry desk");
            host.Do($"pick fromDatePicker {DateTime.Today.AddDays(-1):yyyy-MM-dd}");
            host.Do($"pick toDatePicker {DateTime.Today:yyyy-MM-dd}");
            host.Do("tap Filter", "Toast: 1 result(s) found.");
            Assert.Contains("row 0: off | New | new desk", Screen(host, "Total: 1\n"));
        }

        [Theory]
        [InlineData("AssetType", "Asset Type")]
        [InlineData("AssetCondition", "Asset Condition")]
        public void Register_RefusesAnEmptyNameAndEdits(string tile, string title)
        {
            using var host = HostDriver.LoggedIn();
            // Only the one existing row is listed at first.
            host.Do("tap " + tile, "Total: 1");
            // Edit with no row selected stops with a toast instead of opening the form.
            host.Do("tap Edit", "Toast: No item selected");
            host.Do("tap New", "=== New " + title);
            host.Do("type DescriptionEntry Wooden");
            // A description alone is not enough, because the name is required.
            host.Do("tap Save", "Toast: Please fill required fields!");
            host.Do($"type {tile}NameEntry Desk");
            host.Do("tap Save", "Toast: Success!");
            host.WaitFor("row 0: off | Desk | Wooden");
            // Tapping row 0 selects it, which Edit needs.
            host.Do($"row {tile}List 0", "row 0 (selected): on");
            host.Do("tap Edit", "=== Edit " + title);
            host.Do("type DescriptionEntry Steel");
            host.Do("tap Save", "Toast: Success!");
            host.WaitFor("row 0: off | Desk | Steel");
            // The edit changed the existing row instead of adding a second Desk.
            Assert.Equal(1, Scalar<int>(host, $"SELECT COUNT(*) FROM Tbl{tile} WHERE {tile}Name = 'Desk' AND Description = 'Steel'"));
        }

        [Theory]
        [InlineData("AssetType", Types)]
        [InlineData("AssetCondition", Conditions)]
        public void Delete_RefusesNothingSelectedAndNoThenDeletesTheCheckedRowsAndAllButTheSeed(string tile, string rows)
        {
            using var host = HostDriver.LoggedIn();
            // Four seeded rows on top of the existing one give the total of five.
            Sql(host, rows, 4);
            host.Do("tap " + tile, "Total: 5");
            host.Do("tap Delete", "Toast: No item(s) selected!");
            host.Do($"row {tile}List 0", "row 0 (selected): on");
            host.Do($"row {tile}List 2", "row 2 (selected): on");
            host.Do("tap Delete", "Alert: Confirm Delete | Are you sure you want to delete selected 2 item(s)?");
            // Answering No leaves all five rows in the table.
            host.Do("answer No");
            Assert.Equal(5, Scalar<int>(host, $"SELECT COUNT(*) FROM Tbl{tile}"));
            host.Do("tap Delete", "selected 2 item(s)?");
            host.Do("answer Yes", "Toast: Finished! Success: 2, failed: 0");
            Assert.Contains("row 1: off | R-01", Screen(host, "Total: 3"));
            host.Do("check CheckAll on", "row 2: on");
            host.Do("tap Delete", "selected 3 item(s)?");
            // Check All selects the three remaining rows, but only two are deleted, and the one
            // left is the last row, the original seed.
            host.Do("answer Yes", "Toast: Finished! Success: 2, failed: 1");
            Assert.DoesNotContain("row 1:", Screen(host, "Total: 1\n"));
        }

        [Theory]
        [InlineData("AssetType")]
        [InlineData("AssetCondition")]
        public void Import_SavesNewRowsUpdatesByIdAndCountsTheRejected(string tile)
        {
            using var host = HostDriver.LoggedIn();
            host.Do("tap " + tile, "Total: 1");
            // The first Import tap opens the import page with a not-ready status, and the second
            // tap opens the file picker.
            host.Do("tap Import", "Status: Not ready");
            host.Do("tap Import", "File picker");
            // Of the five CSV rows, Laptop, ID 1 and Chair succeed: laptop is refused as the same
            // name as Laptop apart from case, and Short, which has no description column, fails
            // too.
            host.Do("answer " + Csv("ID;Name;Description", ";Laptop;Portable", ";laptop;again", "1;Default;renamed", ";Short", ";Chair;Seat, padded"), "Toast: Import finished. Success:3, Failed: 2");
            host.WaitFor("Status: Transaction Finished!\nlabel: Valid: 3\nlabel: Invalid: 2");
            host.Send("back");
            // Three rows remain, the renamed seed plus two new ones, because ID 1 updated in place
            // and the comma stayed inside Chair's description.
            var list = Screen(host, "Total: 3");
            Assert.Contains("row 0: off | Chair | Seat, padded", list);
            Assert.Contains("row 2: off | Default | renamed", list);
        }

        [Theory]
        [InlineData("AssetType", Types, "Asset Type (RegisterOrEdit)")]
        [InlineData("AssetCondition", Conditions, "Asset Condition (RegisterOrEdit)")]
        public void Register_RefusesANewRecordAtTheLimitAndADuplicateButEditsAtTheLimit(string tile, string rows, string form)
        {
            using var host = HostDriver.LoggedIn();
            // Nine rows plus the existing one reach a total of ten, at which a new record is
            // refused.
            Sql(host, rows, 9);
            host.Do("tap " + tile, "Total: 10");
            host.Do("tap New", form);
            host.Do($"type {tile}NameEntry R-99");
            // A new record at the limit shows the limit notice instead of saving.
            host.Do("tap Save", "Alert: Limit Notice");
            host.Do("answer Ok");
            host.Do("back", "Total: 10");
            host.Do($"row {tile}List 0", "row 0 (selected): on");
            host.Do("tap Edit", form);
            // r-08 clashes with another row's name, so the edit is refused.
            host.Do($"type {tile}NameEntry r-08");
            host.Do("tap Save", "Toast: Already exist!");
            host.Do($"type {tile}NameEntry R-77");
            // Editing an existing row at the limit is allowed, and the table still holds ten rows.
            host.Do("tap Save", "Toast: Success!");
            host.WaitFor("row 0: off | R-77");
            Assert.Equal(10, Scalar<int>(host, $"SELECT COUNT(*) FROM Tbl{tile}"));
        }

        [Fact]
        public void AssetTypeSelectAndConditionSelect_InTheAssetFormSearchPageAndPickOne()
        {
            using var host = HostDriver.LoggedIn();
            // Eleven extra rows in each table give both select pages more rows than fit on the
            // first page.
            Sql(host, Types, 11);
            Sql(host, Conditions, 11);
            host.Do("tap AssetList", "=== Asset List");
            host.Do("tap New", "=== New Asset");
            foreach (var field in new[] { "AssetType", "Condition" })
            {
                // Each asset form entry opens its select page, which pages forward, changes page
                // size, and then narrows to R-05 by searching description d05.
                host.Do($"tap {field}Entry", "row 9: R-02 | d02");
                host.Do("tap >", "row 0: R-01");
                host.Do("pick PickerPageSize 1", "row 11: ");
                host.Send("type SearchBx d05");
                Assert.DoesNotContain("row 1:", Screen(host, "row 0: R-05"));
                // The condition select list is named AssetConditionList while its entry is
                // ConditionEntry, and picking row 0 writes R-05 into the entry.
                host.Do($"row {(field == "Condition" ? "AssetCondition" : field)}List 0", $"entry {field}Entry: \"R-05\"");
            }
            // Closing the select page without picking keeps the entry's earlier value.
            host.Do("tap AssetTypeEntry", "=== Select Asset Type");
            host.Do("tap Close", "entry AssetTypeEntry: \"R-05\"");
        }
    }
}
