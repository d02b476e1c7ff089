// Data-layer tests of user accounts and credentials, the logs, RestoreDefaults and the record limits.
using System;
using System.Threading.Tasks;
using MelvaRix.DatabaseHelper;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using Xamarin.Forms;
using Xunit;

namespace MelvaRix.Tests
{
    /// <summary>
    /// Drives the data-access classes directly against the shared test database, so the class sits
    /// in the Data collection, whose tests xUnit never runs in parallel. Most tests mark their rows
    /// with a fresh Make.Tag, so that searches and counts filtered by that tag see only their own
    /// rows. The logs test instead clears a whole module first, the restore test drops every table,
    /// and the limits test resets the database.
    /// </summary>
    [Collection("Data")]
    public class AccountLogAndDefaultsTests
    {
        [Fact]
        public async Task UserAccount_CredentialsSaveListSearchCountDelete()
        {
            var da = new TblUserAccountDA();
            var personnelDA = new TblPersonnelDA();
            var t = Make.Tag();
            var loc = await Make.Location(t + "-L");
            var p = await Make.Personnel(loc.LocationID, t + "-P");
            Assert.True(await da.CreateOrUpdate(new TblUserAccount { PersonnelID = p.PersonnelID, Username = t + "-u", Password = BCrypt.Net.BCrypt.HashPassword("first " + t) }));
            // The name is found with a leading space and in upper case, so the test expects the
            // lookup to trim and ignore case.
            Assert.True(await da.IsUserNameExist(" " + (t + "-u").ToUpper()));
            Assert.Equal(1, await da.GetTotalUsersCount(t));
            var user = Assert.Single(await da.GetData(10, 0, t));
            // CheckCredentials answers a pair: true with the account ID on a match, and (false, 0)
            // on a wrong password.
            Assert.Equal((true, user.UserAccID), await da.CheckCredentials(t + "-u", "first " + t));
            Assert.Equal((false, 0), await da.CheckCredentials(t + "-u", "wrong " + t));
            var single = await da.GetSingleData(user.UserAccID);
            Assert.Equal((loc.LocationID, loc.LocationName), (single.LocationID, single.LocationName));
            // Once the personnel has an account it leaves the no-account list; the final check
            // shows it returns after the account is deleted.
            Assert.Empty(await personnelDA.GetNoAccountPersonnels(10, 0, p.EmployeeNo));
            // Saving the same row with a new hash replaces the password, so the first one stops
            // matching.
            user.Password = BCrypt.Net.BCrypt.HashPassword("second " + t);
            Assert.True(await da.CreateOrUpdate(user));
            Assert.Equal((false, 0), await da.CheckCredentials(t + "-u", "first " + t));
            Assert.Equal((true, user.UserAccID), await da.CheckCredentials(t + "-u", "second " + t));
            Assert.True(await da.DeleteData(user.UserAccID));
            Assert.Equal((false, 0), await da.CheckCredentials(t + "-u", "second " + t));
            Assert.Single(await personnelDA.GetNoAccountPersonnels(10, 0, p.EmployeeNo));
        }

        [Fact]
        public async Task Logs_WriteReadPageClear()
        {
            var logs = DependencyService.Get<ILogsDA>();
            var t = Make.Tag();
            // Module 6 is where creating a location writes its log, as the single entry after
            // Make.Location shows. It is cleared first so the counts below start from zero.
            await logs.ClearLogs(6);
            await Make.Location(t + "-L");
            Assert.Contains(t + "-L", Assert.Single(await logs.GetData(6)).Message);
            Assert.True(await logs.CreateLog(new TblLogs { ModuleID = 6, Message = t + " by admin", CreatedByID = 1 }));
            Assert.Equal(2, await logs.GetTotalLogCount(6));
            // The uppercase " BY" still matches " by admin", so the log search ignores case and
            // here finds only the admin entry.
            Assert.Equal(t + " by admin", Assert.Single(await logs.GetData(6, 10, 0, t + " BY")).Message);
            // With page size 1, offset 0 gives the admin log and offset 1 the location log, so
            // logs come newest first. CreatedByID 1 resolves to the username admin.
            var newest = Assert.Single(await logs.GetData(6, 1, 0));
            Assert.Equal((t + " by admin", "admin"), (newest.Message, newest.CreatedByUsername));
            Assert.Contains(t + "-L", Assert.Single(await logs.GetData(6, 1, 1)).Message);
            Assert.Equal(2, (await logs.GetDataForExport(6)).Count);
            // ClearLogs returns how many rows it removed, here the two written above.
            Assert.Equal(2, await logs.ClearLogs(6));
            Assert.Equal(0, await logs.GetTotalLogCount(6));
        }

        [Fact]
        public async Task RestoreDefaults_DropsEveryTableAndSeedsOneRowEach()
        {
            var t = Make.Tag();
            var loc = await Make.Location(t + "-L");
            await Make.Asset(loc.LocationID, 1, t + "-1");
            var loader = new DefaultLoaderDA();
            // Dropping and reloading leaves every table empty, so RestoreDefaults is tested from
            // zero rows.
            await loader.DropTable();
            await loader.TableLoader();
            Assert.Equal(0, await new TblAssetTypeDA().CountData());
            Assert.True(await new RestoreDefaultDA().RestoreDefaults());
            // One seeded row in each lookup table, and none in the asset list.
            Assert.Equal(new[] { 1, 1, 1, 1, 1, 1, 1, 0 }, new[] { await new TblLocationDA().CountData(), await new TblBranchDA().CountData(),
                await new TblBranchAreaDA().CountData(), await new TblPersonnelDA().CountData(), await new TblSupplierDA().CountData(),
                await new TblAssetTypeDA().CountData(), await new TblAssetConditionDA().CountData(), await new TblAssetListDA().CountData() });
            // The seeded rows chain together: branch 1 belongs to location 1, and area 1 to branch
            // 1.
            Assert.Equal(1, (await new TblBranchDA().GetSingleData(1)).LocationID);
            Assert.Equal(1, (await new TblBranchAreaDA().GetSingleData(1)).BranchID);
            var users = new TblUserAccountDA();
            var admin = await users.GetSingleData(1);
            Assert.Equal(("admin", 1, "Manila - Location"), (admin.Username, admin.LocationID, admin.LocationName));
            // The seed's password hash is a placeholder: no password matches it, and checking one does not throw.
            Assert.Equal((false, 0), await users.CheckCredentials("admin", "any password"));
        }

        /// <summary>Adds rows up to one short of the limit (10): not reached; one more: reached.</summary>
        private static async Task AtLimit(Func<Task<bool>> isLimitReached, int rows, Func<string, Task> add)
        {
            for (; rows < 9; rows++)
            {
                await add("-" + rows);
            }
            Assert.False(await isLimitReached());
            await add("-9");
            Assert.True(await isLimitReached());
        }

        [Fact]
        public async Task Limits_StayInForce()
        {
            // After the reset each lookup table holds its one seeded row; the location limit is
            // already reached by that row alone.
            await DataFixture.Reset();
            var t = Make.Tag();
            Assert.True(await new TblLocationDA().IsLimitReached());
            // Start at 1 for tables that hold a seeded row, and at 0 for assets, assignments and
            // audits.
            await AtLimit(new TblBranchDA().IsLimitReached, 1, n => Make.Branch(1, t + n));
            await AtLimit(new TblBranchAreaDA().IsLimitReached, 1, n => Make.Area(1, t + n));
            await AtLimit(new TblPersonnelDA().IsLimitReached, 1, n => Make.Personnel(1, t + n));
            await AtLimit(new TblSupplierDA().IsLimitReached, 1, n => Make.Supplier(t + n));
            await AtLimit(new TblAssetTypeDA().IsLimitReached, 1, n => Make.AssetType(t + n));
            await AtLimit(new TblAssetConditionDA().IsLimitReached, 1, n => Make.Condition(t + n));
            await AtLimit(new TblAssetListDA().IsLimitReached, 0, n => Make.Asset(1, 1, t + n));
            var assignDA = new TblAssetAssignDA();
            await AtLimit(assignDA.IsLimitReached, 0, n => assignDA.CreateOrUpdate(new TblAssetAssign { PersonnelID = 1, IsOpen = true }));
            var auditDA = new TblAssetAuditDA();
            await AtLimit(auditDA.IsLimitReached, 0, n => auditDA.CreateOrUpdate(new TblAssetAudit { LocationID = 1, BranchID = 1, IsOpen = true }, 0));
            var itemsDA = new TblAssetAssignDetailsDA();
            // Detail limits count per parent, so the first exported assignment is used as the
            // parent.
            var assignID = (await assignDA.GetDataForExport())[0].AssetAssignID;
            await AtLimit(() => itemsDA.IsLimitReached(assignID), 0, n => itemsDA.CreateOrUpdate(new TblAssetAssignDetails { AssetAssignID = assignID, AssetID = 1 }));
            var detailsDA = new TblAssetAuditDetailsDA();
            var auditID = (await auditDA.GetDataForExport())[0].AssetAuditID;
            await AtLimit(() => detailsDA.IsLimitReached(auditID), 0, n => detailsDA.CreateData(new TblAssetAuditDetails { AssetAuditID = auditID, AssetID = 1 }));
        }
    }
}
