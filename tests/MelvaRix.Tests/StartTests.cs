// The start as a phone runs it: defaults seeded, the login page until someone logs in, the main tiles.
using SQLite;
using Xunit;

namespace MelvaRix.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_SeedsTheDefaultsOnceAndShowsTheLoginPage()
        {
            using var host = new HostDriver();
            // The login page shows before the start is done.
            Assert.Contains("=== Login", host.WaitFor("--- ready"));
            host.Seeded();
            using var db = new SQLiteConnection(host.Database);
            // Each of the seven default tables holds exactly one row, so the defaults were written
            // once and not twice.
            foreach (var table in new[] { "TblLocation", "TblBranch", "TblBranchArea", "TblPersonnel", "TblAssetType", "TblAssetCondition", "TblSupplier" })
            {
                Assert.Equal(1, db.ExecuteScalar<int>($"SELECT COUNT(*) FROM {table}"));
            }
        }

        [Fact]
        public void Login_RefusesEmptyFieldsAndWrongPasswordShowsPasswordThenLogsIn()
        {
            using var host = new HostDriver();
            host.WaitFor("=== Login");
            host.AddAccount("keeper", "Right-Pass1");
            host.Do("tap Login", "Toast: Please fill required fields!");
            host.Do("type EntUser keeper");
            host.Do("type EntPass wrong-pass");
            host.Do("tap Login", "Toast: Invalid credentials!");
            // Turning on the checkbox shows the wrong password in plain text in the entry.
            Assert.Contains("entry EntPass: \"wrong-pass\"\n", host.Do("check ChkPass on", "checkbox ChkPass: on"));
            host.Do("type EntPass Right-Pass1");
            host.Do("tap Login", "Toast: Login success!");
            // After a login, the home page opens with four tabs and Home selected.
            host.WaitFor("=== Home (MainPage)\ntabs: [Home] Settings Users My profile");
        }

        [Fact]
        public void Tiles_OpenTheirModulePages()
        {
            using var host = HostDriver.LoggedIn();
            var tiles = new[]
            {
                ("AssetList", "Asset List"), ("Assignment", "Assignees"), ("AssetCount", "Audits"), ("Branch", "Branch"),
                ("BranchArea", "Branch Area"), ("Location", "Location"), ("Personnel", "Personnel"), ("Supplier", "Supplier"),
                ("AssetType", "Asset Type"), ("AssetCondition", "Asset Condition"), ("Management", "Management"), ("About", "About")
            };
            // Each of the twelve tiles opens a page with its title, and going back returns to
            // Home.
            foreach (var (tile, title) in tiles)
            {
                host.Do("tap " + tile, $"=== {title} (");
                host.Do("back", "=== Home");
            }
        }
    }
}
