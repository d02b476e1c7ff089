// Users, my profile, restore defaults, about and contact, run through the Host from the start as a user runs them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SQLite;
using Xunit;

namespace MelvaRix.Tests
{
    public class UserPageTests
    {
        /// <summary>
        /// A row of type 2 with an empty Created by field, as the rows inserted by SQL show,
        /// followed by the first page button.
        /// </summary>
        private const string Last = " | Dela Cruz Juan | Manila - Location | Type: 2 | Created by: \nbutton: [<]";

        [Fact]
        public void Users_ListPagesAndSearches()
        {
            using var host = HostDriver.LoggedIn();
            // The recursive query inserts eleven accounts, user01 to user11, which with the
            // logged-in account makes twelve.
            Exec(host, "WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 11) INSERT INTO TblUserAccount (PersonnelID, Username, Password, UserTypeID) SELECT 1, printf('user%02d', i), 'x', 2 FROM n");
            host.Do("tab Users", "=== Users");
            // A row followed by the page buttons is the last row of the page.
            host.Do("type SearchUsers", "row 9: off | user02" + Last);
            host.Do("tap >", "row 1: off | tester | Dela Cruz Juan | Manila - Location | Type: 1 | Created by: \nbutton: [<]");
            host.Do("tap >", "Toast: Last page reached!");
            // After this pick, all twelve accounts show on one page, and the logged-in account is
            // row 11.
            host.Do("pick PickerPageSize 1", "row 11: off | tester ");
            // The search "user1" matches only user10 and user11, and user10 comes last.
            host.Do("type SearchUsers user1", "Total: 2");
            host.WaitFor("row 1: off | user10" + Last);
        }

        [Fact]
        public void Users_RegisterAUserWithAPickedPersonnelRoleAndPassword()
        {
            using var host = HostDriver.LoggedIn();
            Exec(host, "INSERT INTO TblPersonnel (LocationID, EmployeeNo, FirstName, LastName) VALUES (1, 'E-2', 'Ana', 'Reyes')");
            host.Do("tab Users", "=== Users");
            host.Do("tap Add", "=== New User");
            host.Do("type unameEntry alice");
            host.Do("tap personnelEntry", "row 0: E-2");
            // Picking the row fills the entry with the personnel's last name and then first name.
            host.Do("row PersonnelList 0", "entry personnelEntry: \"Reyes Ana\"");
            host.Do("type passEntry Pass-1");
            host.Do("type confirmEntry Pass-1");
            host.Do("pick AccountTypePicker User");
            host.Do("tap Save", "Toast: Success");
            host.WaitFor("row 0: off | alice | Reyes Ana | Manila - Location | Type: 2 | Created by: tester");
            // The inserted personnel gets id 2, after the one seeded at the start, and the User
            // role is saved as type 2.
            Assert.Equal("2 2", Column(host, "SELECT PersonnelID || ' ' || UserTypeID FROM TblUserAccount WHERE Username = 'alice'")[0]);
            // The password is saved as a BCrypt hash, so it is checked with Verify and not
            // compared as text.
            Assert.True(BCrypt.Net.BCrypt.Verify("Pass-1", Password(host, "alice")));
        }

        [Fact]
        public void Users_RegisterRefusesMissingFieldsMismatchedPasswordsAndAnExistingName()
        {
            using var host = HostDriver.LoggedIn();
            Exec(host, "INSERT INTO TblPersonnel (LocationID, EmployeeNo, FirstName, LastName) VALUES (1, 'E-2', 'Ana', 'Reyes')");
            host.Do("tab Users", "=== Users");
            host.Do("tap Add", "=== New User");
            host.Do("tap Save", "Toast: Please fill required fields!");
            // This name differs from the logged-in account's only by case and a space, and the app
            // refuses it as an existing name.
            host.Do("type unameEntry Tes Ter");
            host.Do("tap personnelEntry", "row 0: E-2");
            host.Do("row PersonnelList 0", "=== New User");
            host.Do("type passEntry Pass-1");
            host.Do("type confirmEntry Pass-2");
            host.Do("tap Save", "Toast: The Passwords don't match!");
            host.Do("type confirmEntry Pass-1");
            host.Do("tap Save", "Toast: Username already exist!");
            // None of the refused saves adds an account.
            Assert.Single(Column(host, "SELECT Username FROM TblUserAccount"));
        }

        [Fact]
        public void Users_EditChangesTheRoleAndPassword()
        {
            using var host = HostDriver.LoggedIn();
            host.AddAccount("bob", "Old-Pass1");
            host.Do("tab Users", "=== Users");
            host.Do("type SearchUsers", "row 0: off | bob ");
            host.Do("row UsersList 0");
            // The account added by AddAccount opens as Admin, and the edit changes it to User,
            // which is type 2.
            host.Do("tap Edit", "picker AccountTypePicker: Admin ");
            host.Do("type passEntry New-Pass2");
            host.Do("type confirmEntry New-Pass2");
            host.Do("pick AccountTypePicker User");
            host.Do("tap Save", "Toast: Success");
            host.WaitFor("row 0: off | bob | Dela Cruz Juan | Manila - Location | Type: 2 ");
            Assert.True(BCrypt.Net.BCrypt.Verify("New-Pass2", Password(host, "bob")));
        }

        [Fact]
        public void Users_DeleteRemovesTheSelectedUsers()
        {
            using var host = HostDriver.LoggedIn();
            host.AddAccount("bob", "Bob-Pass1");
            host.AddAccount("carol", "Carol-Pass1");
            host.Do("tab Users", "=== Users");
            host.Do("type SearchUsers", "Total: 3");
            host.Do("row UsersList 0");
            host.Do("row UsersList 1");
            // The confirmation states how many users are selected.
            host.Do("tap Delete", "Alert: Confirm Delete | Are you sure you want to delete selected 2 users?");
            host.Do("answer Yes", "Toast: Finished! Success: 2, failed: 0");
            host.WaitFor("Total: 1");
            Assert.Equal(new[] { "tester" }, Column(host, "SELECT Username FROM TblUserAccount"));
        }

        [Fact]
        public void Users_EditNeedsASelectionAndDeleteAsksAndNeverRemovesTheLoggedInUser()
        {
            // bob gets id 1, the id of the logged-in location, so a check against the location would spare him instead.
            using var host = new HostDriver();
            host.WaitFor("=== Login");
            host.AddAccount("bob", "Bob-Pass1");
            host.AddAccount("tester", "Secret-123");
            host.Do("type EntUser tester");
            host.Do("type EntPass Secret-123");
            host.Do("tap Login", "=== Home");
            host.Do("tab Users", "=== Users");
            host.Do("type SearchUsers", "Total: 2");
            host.Do("tap Edit", "Toast: No item selected");
            // Check all also selects the logged-in account.
            host.Do("check CheckAll on", "row 1: on | bob ");
            host.Do("tap Delete", "Alert: Confirm Delete");
            host.Do("answer No");
            Assert.Equal(2, Column(host, "SELECT Username FROM TblUserAccount").Count);
            host.Do("tap Delete", "Alert: Confirm Delete");
            // The logged-in account is counted as failed and kept, while the other selected
            // account is deleted.
            host.Do("answer Yes", "Toast: Finished! Success: 1, failed: 1");
            Assert.Equal(new[] { "tester" }, Column(host, "SELECT Username FROM TblUserAccount"));
        }

        [Fact]
        public void Profile_ShowsTheUserAndItsNewPasswordIsAcceptedAtTheNextLogin()
        {
            string home;
            using (var host = HostDriver.LoggedIn("tester", "Secret-123"))
            {
                var profile = host.Do("tab My profile", "Location: Manila - Location");
                Assert.Contains("label: Username: tester", profile);
                Assert.Contains("label: Personnel: Dela Cruz Juan", profile);
                // A new password is saved only while this box is checked.
                host.Do("check IsChangePass on");
                host.Do("type EntPass New-Pass9");
                host.Do("type EntPassConfirm New-Pass9");
                host.Do("tap Save", "Toast: Success!");
                home = host.Home;
            }
            // The app has no log-out: the next login comes once the saved user is gone.
            var preferences = Path.Combine(home, "Documents", "preferences.json");
            // Setting the saved user to 0 makes the next start show the login page; the match is
            // on the exact JSON text, so other formatting would leave the file as it was.
            File.WriteAllText(preferences, File.ReadAllText(preferences).Replace("\"LoggedUserID\": 1", "\"LoggedUserID\": 0"));
            using var again = new HostDriver(home);
            again.WaitFor("=== Login");
            again.Do("type EntUser tester");
            again.Do("type EntPass Secret-123");
            // The old password no longer works after the profile change.
            again.Do("tap Login", "Toast: Invalid credentials!");
            again.Do("type EntPass New-Pass9");
            again.Do("tap Login", "Toast: Login success!");
        }

        [Fact]
        public void Profile_KeepsThePasswordUnlessChangeIsCheckedWithMatchingEntries()
        {
            using var host = HostDriver.LoggedIn();
            var hash = Password(host, "tester");
            host.Do("tab My profile", "Username: tester");
            // Saving without the checkbox keeps the stored hash.
            host.Do("tap Save", "Toast: Success!");
            host.Do("check IsChangePass on");
            // With the box checked and both entries empty, nothing is asserted; only the final
            // hash comparison checks the result.
            host.Do("tap Save");
            host.Do("type EntPass New-Pass9");
            host.Do("type EntPassConfirm Other-Pass9");
            host.Do("tap Save", "Toast: The Passwords don't match!");
            // Neither the plain save nor the mismatched entries changed the stored hash.
            Assert.Equal(hash, Password(host, "tester"));
        }

        [Fact]
        public void RestoreDefaults_YesEmptiesTheTablesAndSeedsTheDefaults()
        {
            using var host = AtLoginWithExtras();
            host.Do("tap Restore defaults", "Alert: Restore defaults?");
            host.Do("answer Yes");
            var deadline = DateTime.UtcNow.AddSeconds(60);
            // Polls every 100 ms for up to 60 seconds until the three tables hold only the
            // defaults: one location, one account and one personnel.
            while (Restored(host) != "Juan,Manila - Location,admin")
            {
                Assert.True(DateTime.UtcNow < deadline, "The defaults were not restored");
                Thread.Sleep(100);
            }
            // After the restore, the app is still on the login page.
            Assert.Contains("=== Login", host.Do("check ChkPass on"));
        }

        [Fact]
        public void RestoreDefaults_NoKeepsTheData()
        {
            using var host = AtLoginWithExtras();
            host.Do("tap Restore defaults", "Alert: Restore defaults?");
            host.Do("answer No", "=== Login");
            // After No, the extra location and the added account are still there, next to the
            // seeded location.
            Assert.Equal(new[] { "Extra", "Manila - Location", "keeper" }, Column(host, "SELECT LocationName FROM TblLocation UNION ALL SELECT Username FROM TblUserAccount ORDER BY 1"));
        }

        [Fact]
        public void About_ShowsTheLimitsAndContactHandsEachAddressToTheLauncher()
        {
            using var host = HostDriver.LoggedIn();
            Assert.Contains("=== About (", host.Do("tap About", "label: Personnel: 1/10"));
            host.Do("tap Contact us", "=== Contact us (");
            // Each contact button hands a link with its own scheme to the launcher: tel, mailto
            // and https.
            host.Do("tap Call", "Launcher: tel:");
            host.Do("tap Email", "Launcher: mailto:");
            host.Do("tap Website", "Launcher: https://");
        }

        /// <summary>
        /// Returns a host at the login page with one added account and one extra location, so a
        /// restore has data to remove.
        /// </summary>
        private static HostDriver AtLoginWithExtras()
        {
            var host = new HostDriver();
            host.WaitFor("=== Login");
            host.AddAccount("keeper", "Keep-Pass1");
            Exec(host, "INSERT INTO TblLocation (LocationName) VALUES ('Extra')");
            return host;
        }

        private static string Restored(HostDriver host)
        {
            try
            {
                // While the tables are dropped and made again, a read can find one missing.
                return string.Join(",", Column(host, "SELECT LocationName FROM TblLocation UNION ALL SELECT Username FROM TblUserAccount UNION ALL SELECT FirstName FROM TblPersonnel ORDER BY 1"));
            }
            catch (SQLiteException)
            {
                // A null never equals the expected text, so the caller keeps polling.
                return null;
            }
        }

        private static string Password(HostDriver host, string user)
        {
            // The first row is taken, so a user that doesn't exist throws and fails the test.
            return Column(host, $"SELECT Password FROM TblUserAccount WHERE Username = '{user}'")[0];
        }

        private static List<string> Column(HostDriver host, string sql)
        {
            using var db = new SQLiteConnection(host.Database);
            // Returns the first column of every row as strings, in the order the query gives.
            return db.QueryScalars<string>(sql);
        }

        private static void Exec(HostDriver host, string sql)
        {
            using var db = new SQLiteConnection(host.Database);
            db.Execute(sql);
        }
    }
}
