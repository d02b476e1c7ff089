// Personnel and suppliers, run through the Host from the start as a user runs them.
using System;
using System.IO;
using System.Threading;
using SQLite;
using Xunit;

namespace MelvaRix.Tests
{
    /// <summary>
    /// Tests for the Personnel and Supplier pages, and in the shared theories the asset type and
    /// condition pages, seeding rows by SQL and checking the screens the Host prints.
    /// </summary>
    public class PersonnelSupplierPageTests
    {
        /// <summary>
        /// Each template inserts one row per value of the counter n, e.g. i = 5 gives "R-05"; the
        /// two-digit padding keeps the codes in text order, and the single parameter is the
        /// creation time.
        /// </summary>
        private const string People = "INSERT INTO TblPersonnel (LocationID, EmployeeNo, LastName, FirstName, IsInService, DC) SELECT 1, printf('R-%02d', i), 'Row', printf('F%02d', i), 1, ? FROM n";
        private const string Companies = "INSERT INTO TblSupplier (CompanyName, DC) SELECT printf('R-%02d', i), ? FROM n";
        internal const string Types = "INSERT INTO TblAssetType (AssetTypeName, Description, DC) SELECT printf('R-%02d', i), printf('d%02d', i), ? FROM n";
        internal const string Conditions = "INSERT INTO TblAssetCondition (AssetConditionName, Description, DC) SELECT printf('R-%02d', i), printf('d%02d', i), ? FROM n";

        /// <summary>Runs SQL on the Host's database once it is seeded; with a count, as INSERT ... FROM n over n = 1..count.</summary>
        internal static void Sql(HostDriver host, string sql, int count = 0, params object[] args)
        {
            host.Seeded();
            using var db = new SQLiteConnection(host.Database);
            db.Execute(count == 0 ? sql : $"WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < {count}) " + sql, count == 0 ? args : new object[] { DateTime.Now.Ticks });
        }

        /// <summary>
        /// Each call opens its own connection, so it sees whatever the app has written by then.
        /// </summary>
        internal static T Scalar<T>(HostDriver host, string sql)
        {
            using var db = new SQLiteConnection(host.Database);
            return db.ExecuteScalar<T>(sql);
        }

        internal static string Csv(params string[] lines)
        {
            // A new GUID name per call keeps files from different tests or rows apart.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>Waits for the text, then returns the whole screen that shows it once that screen is printed.</summary>
        internal static string Screen(HostDriver host, string text)
        {
            // The text may show before its screen has finished printing, so the loop polls every
            // 20 ms for the ready marker.
            host.WaitFor(text);
            for (var deadline = DateTime.UtcNow.AddSeconds(30); ; Thread.Sleep(20))
            {
                var output = host.Output;
                var at = output.LastIndexOf(text);
                // The screen starts at the last "===" header before the latest occurrence of the
                // text and ends at the next "--- ready" marker, which is left out.
                var start = output.LastIndexOf("===", at);
                var end = output.IndexOf("--- ready", at);
                if (end > 0)
                {
                    return output.Substring(start, end - start);
                }
                // Until the marker appears the loop keeps polling, and after 30 seconds the assert
                // fails the test.
                Assert.True(DateTime.UtcNow < deadline, "No whole screen with " + text);
            }
        }

        [Theory]
        [InlineData("Personnel", People, "R-05")]
        [InlineData("Supplier", Companies, "R-05")]
        [InlineData("AssetType", Types, "d05")]
        [InlineData("AssetCondition", Conditions, "d05")]
        public void List_PagesBySizeAndNumberSearchesAndRefreshes(string tile, string rows, string search)
        {
            using var host = HostDriver.LoggedIn();
            // Eleven rows plus the one already seeded give 12, ten per page by default.
            Sql(host, rows, 11);
            host.Do("tap " + tile, "Total: 12");
            // The first page runs from R-11 at row 0 to R-02 at row 9, so page 2 starts with R-01.
            host.Do("tap >", "row 0: off | R-01");
            host.WaitFor("picker PickerPageNumber: 2 {1 | 2}");
            host.Do("tap >", "Toast: Last page reached!");
            // Page picker index 0 is page 1.
            host.Do("pick PickerPageNumber 0", "row 0: off | R-11");
            host.Do("tap <", "Toast: First page reached!");
            // Size index 1 shows all twelve rows on one page.
            host.Do("pick PickerPageSize 1", "row 11: off | ");
            // Send does not wait; Screen below waits for the filtered screen.
            host.Send("type SearchBx " + search);
            // The newline keeps "Total: 1" from matching "Total: 12", and no row 1 means the
            // search left one row.
            Assert.DoesNotContain("row 1:", Screen(host, "Total: 1\n"));
            host.Send("tap Refresh");
            // Refresh clears the search and also returns to ten rows per page, so R-02 is last and
            // there is no row 10.
            var all = Screen(host, "Total: 12");
            Assert.Contains("row 9: off | R-02", all);
            Assert.DoesNotContain("row 10:", all);
        }

        [Fact]
        public void Personnel_FilterByLocationRefusesNoLocationAndClears()
        {
            using var host = HostDriver.LoggedIn();
            Sql(host, "INSERT INTO TblLocation (LocationName) VALUES ('Cebu')");
            // Cruz gets the new Cebu id through the subselect, making two personnel with the
            // seeded one.
            Sql(host, "INSERT INTO TblPersonnel (LocationID, EmployeeNo, LastName) SELECT LocationID, 'C-1', 'Cruz' FROM TblLocation WHERE LocationName = 'Cebu'");
            host.Do("tap Personnel", "Total: 2");
            host.Do("tap Filter", "picker locationPicker: (none) {");
            // Filtering with no location picked is refused.
            host.Do("tap Filter", "Toast: Invalid Fields");
            host.Do("pick locationPicker Cebu");
            host.Do("tap Filter", "Toast: 1 result(s) found.");
            Assert.DoesNotContain("row 1:", Screen(host, "Total: 1\n"));
            // Tapping Filter again reopens the page, where Clear restores the full list.
            host.Do("tap Filter", "=== Filter");
            host.Do("tap Clear", "Total: 2");
        }

        [Fact]
        public void Supplier_FilterByDateRangeRefusesFromAfterToAndClears()
        {
            using var host = HostDriver.LoggedIn();
            // Old Co is dated ten days ago, next to the seeded supplier.
            Sql(host, "INSERT INTO TblSupplier (CompanyName, DC) VALUES ('Old Co', ?)", 0, DateTime.Today.AddDays(-10).Ticks);
            host.Do("tap Supplier", "Total: 2");
            host.Do("tap Filter", "=== Filter");
            host.Do($"pick fromDatePicker {DateTime.Today.AddDays(-5):yyyy-MM-dd}");
            host.Do($"pick toDatePicker {DateTime.Today.AddDays(-12):yyyy-MM-dd}");
            // A from date five days ago after a to date twelve days ago is refused.
            host.Do("tap Filter", "Toast: 'From' date must be lower than 'To' date.");
            host.Do($"pick fromDatePicker {DateTime.Today.AddDays(-12):yyyy-MM-dd}");
            // The range of 12 to 8 days ago contains only Old Co.
            host.Do($"pick toDatePicker {DateTime.Today.AddDays(-8):yyyy-MM-dd}");
            host.Do("tap Filter", "Toast: 1 result(s) found.");
            Assert.Contains("row 0: off | Old Co", Screen(host, "Total: 1\n"));
            host.Do("tap Filter", "=== Filter");
            host.Do("tap Clear", "Total: 2");
        }

        [Fact]
        public void Personnel_RegisterWithALocationRefusesEmptyFieldsAndEdits()
        {
            using var host = HostDriver.LoggedIn();
            host.Do("tap Personnel", "Total: 1");
            host.Do("tap Edit", "Toast: No item selected");
            host.Do("tap New", "=== New Personnel");
            host.Do("tap Save", "Toast: Please fill required fields!");
            host.Do("type EmployeeNoEntry E-7");
            host.Do("type LastNameEntry Santos");
            // The location is taken from a pick list rather than typed.
            host.Do("tap LocationEntry", "row 0: Manila - Location");
            host.Do("row LocationList 0", "entry LocationEntry: \"Manila - Location\"");
            host.Do("tap Save", "Toast: Success!");
            // The blank after "Santos :" is the first name not yet given.
            host.WaitFor("row 0: off | E-7 | Santos :  | Manila - Location");
            host.Do("row PersonnelList 0", "row 0 (selected): on");
            host.Do("tap Edit", "=== Edit Personnel");
            host.Do("type FirstNameEntry Ana");
            host.Do("check IsInServiceCheck off");
            host.Do("tap Save", "Toast: Success!");
            host.WaitFor("row 0: off | E-7 | Santos : Ana | Manila - Location | In service: False");
            // Manila is LocationID 1, and the unchecked box is stored as IsInService 0.
            Assert.Equal(1, Scalar<int>(host, "SELECT COUNT(*) FROM TblPersonnel WHERE EmployeeNo = 'E-7' AND FirstName = 'Ana' AND LocationID = 1 AND IsInService = 0"));
        }

        [Fact]
        public void Supplier_RegisterRefusesEmptyNameAndEdits()
        {
            using var host = HostDriver.LoggedIn();
            host.Do("tap Supplier", "Total: 1");
            host.Do("tap Edit", "Toast: No item selected");
            host.Do("tap New", "=== New Supplier");
            host.Do("tap Save", "Toast: Please fill required fields!");
            host.Do("type CompanyNameEntry Zeta Co");
            host.Do("type ContactPersonEntry Lee");
            host.Do("tap Save", "Toast: Success");
            // The newline shows no city is printed yet.
            host.WaitFor("row 0: off | Zeta Co | Lee\n");
            host.Do("row SupplierList 0", "row 0 (selected): on");
            host.Do("tap Edit", "=== Edit Supplier");
            host.Do("type CityEntry Pasig");
            host.Do("tap Save", "Toast: Success");
            host.WaitFor("row 0: off | Zeta Co | Lee | Pasig");
            Assert.Equal(1, Scalar<int>(host, "SELECT COUNT(*) FROM TblSupplier WHERE CompanyName = 'Zeta Co' AND City = 'Pasig'"));
        }

        [Theory]
        [InlineData("Personnel", "PersonnelList", People)]
        [InlineData("Supplier", "SupplierList", Companies)]
        public void Delete_TheCheckedRowsThenAllButTheSeed(string tile, string list, string rows)
        {
            using var host = HostDriver.LoggedIn();
            // Four rows plus the seeded one make five.
            Sql(host, rows, 4);
            host.Do("tap " + tile, "Total: 5");
            host.Do($"row {list} 0", "row 0 (selected): on");
            host.Do($"row {list} 2", "row 2 (selected): on");
            host.Do("tap Delete", "Alert: Confirm Delete | Are you sure you want to delete selected 2 item(s)?");
            host.Do("answer Yes", "Toast: Finished! Success: 2, failed: 0");
            // With rows 0 and 2 gone, R-01 moves up to row 1.
            Assert.Contains("row 1: off | R-01", Screen(host, "Total: 3"));
            host.Do("check CheckAll on", "row 2: on");
            host.Do("tap Delete", "selected 3 item(s)?");
            // Of the three checked rows two are deleted and one is refused, leaving one record.
            host.Do("answer Yes", "Toast: Finished! Success: 2, failed: 1");
            Assert.DoesNotContain("row 1:", Screen(host, "Total: 1\n"));
        }

        [Fact]
        public void Personnel_DeleteRefusesNothingSelectedNoAnswerAndAPersonHoldingAssetsWhoCannotMoveEither()
        {
            using var host = HostDriver.LoggedIn();
            Sql(host, People, 2);
            Sql(host, "INSERT INTO TblLocation (LocationName) VALUES ('Cebu')");
            // R-01 gets an open assignment holding asset 1, unreturned, so it cannot be deleted or
            // moved.
            Sql(host, "INSERT INTO TblAssetAssign (PersonnelID, IsOpen) SELECT PersonnelID, 1 FROM TblPersonnel WHERE EmployeeNo = 'R-01'");
            Sql(host, "INSERT INTO TblAssetAssignDetails (AssetAssignID, AssetID, IsReturn) SELECT MAX(AssetAssignID), 1, 0 FROM TblAssetAssign");
            host.Do("tap Personnel", "Total: 3");
            host.Do("tap Delete", "Toast: No item(s) selected!");
            // Row 0 is R-02 and row 1 is R-01.
            host.Do("row PersonnelList 0", "row 0 (selected): on");
            host.Do("row PersonnelList 1", "row 1 (selected): on");
            host.Do("tap Delete", "selected 2 item(s)?");
            host.Do("answer No");
            // Answering No deletes nothing.
            Assert.Equal(3, Scalar<int>(host, "SELECT COUNT(*) FROM TblPersonnel"));
            host.Do("tap Delete", "selected 2 item(s)?");
            host.Do("answer Yes", "cannot be deleted. Assets are still assigned.");
            // R-02 is deleted and R-01 refused.
            host.WaitFor("Toast: Finished! Success: 1, failed: 1");
            Assert.Contains("row 0: off | R-01", Screen(host, "Total: 2"));
            host.Do("row PersonnelList 0", "row 0 (selected): on");
            host.Do("tap Edit", "=== Edit Personnel");
            host.Do("tap LocationEntry", "row 0: Cebu");
            host.Do("row LocationList 0", "entry LocationEntry: \"Cebu\"");
            // Changing the location of a person holding assets is refused as well.
            host.Do("tap Save", "Toast: Personnel cannot be updated. Assets are still assigned.");
        }

        /// <summary>
        /// Rows are split on semicolons and an empty ID means a new record; each case has one
        /// rejected row: an unknown location, a short row, or a company differing from Acme only in
        /// case. Locations match regardless of case, and commas stay inside a field.
        /// </summary>
        [Theory]
        [InlineData("Personnel", "ID;EmployeeNo;LastName;FirstName;PhoneNo;MobileNo;Email;InService;Location", ";P-1;Lim;Al;1;2;a@x;yes;Manila - Location", ";P-2;Tan;Bo;;;;no;Nowhere", ";P-3;Go;Cy;;;;no;manila - location", "row 0: off | P-3 | Go : Cy | Manila - Location | In service: False")]
        [InlineData("Supplier", "ID;Company;Contact;Mobile;Phone;Email;Unit;Street;City", ";Acme;Al;1;2;a@x;U;S;Cebu", ";ACME;Bo;;;;;;Davao", ";Bolt;Cy;;;;;;Iloilo", "row 0: off | Bolt | Cy | Iloilo")]
        [InlineData("Personnel", "ID;EmployeeNo;LastName;FirstName;PhoneNo;MobileNo;Email;InService;Location", ";P-1;Lim;Al;1;2;a@x;yes;Manila - Location", ";P-2;Tan;Bo;;;;no", ";P-3;Go, Jr;Cy;;;;no;manila - location", "row 0: off | P-3 | Go, Jr : Cy | Manila - Location | In service: False")]
        [InlineData("Supplier", "ID;Company;Contact;Mobile;Phone;Email;Unit;Street;City", ";Acme;Al;1;2;a@x;U;S;Cebu", ";Short;Bo", ";Bolt, Inc;Cy;;;;;;Iloilo", "row 0: off | Bolt, Inc | Cy | Iloilo")]
        public void Import_SavesTheGoodRowsAndCountsTheRejected(string tile, string head, string good, string bad, string good2, string shown)
        {
            using var host = HostDriver.LoggedIn();
            host.Do("tap " + tile, "Total: 1");
            // The first tap opens the import page, which is not ready until a file is picked with
            // the second tap.
            host.Do("tap Import", "Status: Not ready");
            host.Do("tap Import", "File picker");
            host.Do("answer " + Csv(head, good, bad, good2), "Toast: Import finished. Success:2, Failed: 1");
            host.WaitFor("Status: Transaction Finished!\nlabel: Valid: 2\nlabel: Invalid: 1");
            // The new good rows plus the seeded record make three, with the last imported row at
            // the top.
            host.Send("back");
            Assert.Contains(shown, Screen(host, "Total: 3"));
        }

        [Theory]
        [InlineData("Personnel", People, ";P-{0};Lim;Al;;;;yes;Manila - Location")]
        [InlineData("Supplier", Companies, ";P-{0};Lim;Al;;;;yes;Manila - Location")]
        [InlineData("AssetType", Types, ";P-{0};a")]
        [InlineData("AssetCondition", Conditions, ";P-{0};a")]
        public void Import_StopsAtTheLimitAndRefusesOtherFiles(string tile, string rows, string row)
        {
            using var host = HostDriver.LoggedIn();
            // Eight rows plus the seeded one make nine, leaving room for one more.
            Sql(host, rows, 8);
            host.Do("tap " + tile, "Total: 9");
            host.Do("tap Import", "Status: Not ready");
            host.Do("tap Import", "File picker");
            // An empty answer means the picker was cancelled.
            host.Do("answer", "Status: Cancelled.");
            host.Do("tap Import", "File picker");
            // The .txt path names no written file; only its extension differs from an accepted
            // one.
            host.Do("answer " + Path.ChangeExtension(Csv("a;b"), ".txt"), "Status: Unsupported format!");
            host.Do("tap Import", "File picker");
            // The first line is taken as the header, so three rows remain, and the limit alert is
            // shown while importing them.
            host.Do("answer " + Csv("head", string.Format(row, 1), string.Format(row, 2), string.Format(row, 3)), "Alert: Limit Notice");
            // Only the first row fits under the limit; the other two count as invalid, and the
            // list then totals ten.
            host.Do("answer Ok", "Status: Transaction Finished!\nlabel: Valid: 1\nlabel: Invalid: 2");
            host.Do("back", "Total: 10");
        }

        [Theory]
        [InlineData("Personnel", People, "Personnel (RegisterOrEdit)", "EmployeeNoEntry", "LastNameEntry", "Employee No. Already Exist!")]
        [InlineData("Supplier", Companies, "Supplier (RegisterOrEdit)", "CompanyNameEntry", "CityEntry", "Failed! Already exist!")]
        public void Register_RefusesANewRecordAtTheLimitAndADuplicateButEditsAtTheLimit(string tile, string rows, string form, string field, string other, string duplicate)
        {
            using var host = HostDriver.LoggedIn();
            // Nine rows plus the seeded one put the list at ten, where new records are refused.
            Sql(host, rows, 9);
            host.Do("tap " + tile, "Total: 10");
            host.Do("tap New", form);
            host.Do($"type {field} R-99");
            host.Do($"type {other} Lim");
            host.Do("tap Save", "Alert: Limit Notice");
            host.Do("answer Ok");
            // The refused record was not added, so the total stays ten.
            host.Do("back", "Total: 10");
            host.Do("row " + tile + "List 0", "row 0 (selected): on");
            host.Do("tap Edit", form);
            // R-08 already belongs to another row, so the edit is refused as a duplicate.
            host.Do($"type {field} R-08");
            host.Do("tap Save", "Toast: " + duplicate);
            host.Do($"type {field} R-77");
            host.Do("tap Save", "Toast: Success");
            host.WaitFor("row 0: off | R-77");
            // The accepted edit changed an existing row, so the count is still ten.
            Assert.Equal(10, Scalar<int>(host, "SELECT COUNT(*) FROM " + (tile == "Personnel" ? "TblPersonnel" : "TblSupplier")));
        }

        [Fact]
        public void PersonnelSelect_InTheUserFormSearchesPagesAndPicksOne()
        {
            using var host = HostDriver.LoggedIn();
            Sql(host, People, 11);
            host.Do("tab Users", "=== Users");
            host.Do("tap Add", "=== New User");
            // The pick list pages ten at a time, R-11 down to R-02, with R-01 on page 2.
            host.Do("tap personnelEntry", "row 9: R-02");
            host.Do("tap >", "row 0: R-01");
            host.Do("tap <", "row 0: R-11");
            host.Do("type SearchBx R-05", "picker PickerPageNumber: (none) {1}");
            // The entry shows the last and first names of the picked row, not its employee number.
            host.Do("row PersonnelList 0", "entry personnelEntry: \"Row F05\"");
            // The form lists staff without an account: with R-01 given one, ten are left on one page.
            Sql(host, "INSERT INTO TblUserAccount (PersonnelID, Username, Password) SELECT PersonnelID, 'r01', 'x' FROM TblPersonnel WHERE EmployeeNo = 'R-01'");
            host.Do("tap personnelEntry", "picker PickerPageNumber: (none) {1}");
        }

        [Fact]
        public void SupplierSelect_InTheAssetFormSearchesPagesAndPicksOne()
        {
            using var host = HostDriver.LoggedIn();
            Sql(host, Companies, 11);
            host.Do("tap AssetList", "=== Asset List");
            host.Do("tap New", "=== New Asset");
            host.Do("tap SupplierEntry", "row 9: R-02");
            // Here the second page is reached through the page picker rather than the arrow.
            host.Do("pick PickerPageNumber 1", "row 0: R-01");
            host.Do("type SearchBx R-05", "picker PickerPageNumber: (none) {1}");
            // The entry shows the company name of the picked supplier.
            host.Do("row SupplierList 0", "entry SupplierEntry: \"R-05\"");
        }
    }
}
