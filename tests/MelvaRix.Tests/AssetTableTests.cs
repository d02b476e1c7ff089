// Data-layer tests of assets, assignments (with their items) and audits (with their details).
using System;
using System.Linq;
using System.Threading.Tasks;
using MelvaRix.DatabaseHelper;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using Xunit;
using static MelvaRix.Tests.Make;

namespace MelvaRix.Tests
{
    /// <summary>
    /// Exercises the asset, assignment and audit data-access classes against the database, and the
    /// Data collection keeps these tests from running in parallel with other tests in that
    /// collection. Each test builds its own locations, branches, assets and personnel through Make,
    /// and every name carries a fresh tag, so the keyword searches and counts here see only that
    /// test's rows. The assignment tests show that an open assignment holding an item locks its
    /// asset and personnel against moves and deletion until it is closed or all its items are
    /// returned. The audit test records found assets, lists missing ones, and checks that closing
    /// the audit moves an asset found elsewhere into the audited location.
    /// </summary>
    [Collection("Data")]
    public class AssetTableTests
    {
        [Fact]
        public async Task Asset_SaveUpdateListSearchCountDelete()
        {
            var da = new TblAssetListDA();
            var t = Make.Tag();
            var loc = await Make.Location(t + "-L");
            var br = await Make.Branch(loc.LocationID, t + "-B");
            var a = await Make.Asset(loc.LocationID, br.BranchID, t + "-1");
            var b = await Make.Asset(loc.LocationID, br.BranchID, t + "-2");
            // Exactly two assets carry the tag, so the keyword count must be 2.
            Assert.Equal(2, await da.CountAssetsFiltered(new FilterModel { WildCardKeyWord = t }));
            // A page size of 1 with offset 1 returns the second row of the match, and that row
            // being a, the asset made first, shows that b is listed ahead of a.
            var older = Assert.Single(await da.GetData(new FilterModel { WildCardKeyWord = t, PageSize = 1, OffSet = 1 }));
            // The list row carries the joined location and branch names as well as the asset ID.
            Assert.Equal((a.AssetID, loc.LocationName, br.BranchName), (older.AssetID, older.LocationName, older.BranchName));
            // Both assets were created during today, so a today-to-today range that finds them
            // means the To bound covers the whole day.
            var filter = new FilterModel { LocationID = loc.LocationID, BranchID = br.BranchID, DateTimeFrom = DateTime.Today, DateTimeTo = DateTime.Today };
            Assert.Equal(2, (await da.GetData(filter)).Count);
            Assert.Equal(2, await da.CountAssetsFiltered(filter));
            // A default To date acts as no upper bound, so the same two rows still come back.
            filter.DateTimeTo = default(DateTime);
            Assert.Equal(2, (await da.GetData(filter)).Count);
            // Called with no filter, GetData lists all assets, so a is among them.
            Assert.Contains(await da.GetData(), x => x.AssetID == a.AssetID);
            // A yesterday-to-yesterday range excludes both rows made today, and the list and the
            // count agree on that.
            filter.DateTimeFrom = filter.DateTimeTo = DateTime.Today.AddDays(-1);
            Assert.Empty(await da.GetData(filter));
            Assert.Equal(0, await da.CountAssetsFiltered(filter));
            // GetTotalAssetCount takes the keyword directly and agrees with the filtered count.
            Assert.Equal(2, await da.GetTotalAssetCount(t));
            // The tracking ID lookup ignores a leading space and letter case, so the padded
            // upper-case form still matches b.
            Assert.True(await da.IsAssetExist(" " + b.TrackingID.ToUpper()));
            Assert.True(await da.IsSerialExist(b.SerialNo));
            // Passing b's own ID leaves b out of the serial check, so saving b with its own serial
            // is not a duplicate.
            Assert.False(await da.IsSerialExist(b.SerialNo, b.AssetID));
            b.AssetName = "renamed";
            // b already has an ID, so CreateOrUpdate changes that row instead of adding one.
            await Saves("Success!", da.CreateOrUpdate(b));
            Assert.Equal("renamed", (await da.GetSingleData(b.AssetID)).AssetName);
            Assert.True(await da.DeleteData(b.AssetID));
            // Once the delete succeeds, GetSingleData returns null for the ID.
            Assert.Null(await da.GetSingleData(b.AssetID));
        }

        [Fact]
        public async Task Asset_RefusesDuplicateTrackingIdAndUnknownId()
        {
            var da = new TblAssetListDA();
            var t = Make.Tag();
            // Location and branch ID 1 are used here because only tracking IDs matter to this
            // test.
            await Make.Asset(1, 1, t + "-1");
            var b = await Make.Asset(1, 1, t + "-2");
            // A new asset whose tracking ID differs from an existing one only by a leading space
            // and letter case is refused as a duplicate.
            await Saves("Already exist!", da.CreateOrUpdate(new TblAsset { TrackingID = " " + (t + "-1").ToUpper() }));
            b.TrackingID = t + "-1";
            // An update that takes another asset's tracking ID is refused as well, even though the
            // asset has its own ID.
            await Saves("Already exist!", da.CreateOrUpdate(b));
            // An update whose ID matches no row, here int.MaxValue, is refused and not inserted.
            await Saves("Does not exist!", da.CreateOrUpdate(new TblAsset { AssetID = int.MaxValue, TrackingID = t + "-3" }));
        }

        [Fact]
        public async Task Assignment_HoldsAssetAndPersonnelUntilItIsClosed()
        {
            var t = Make.Tag();
            var loc = await Make.Location(t + "-L");
            var other = await Make.Location(t + "-M");
            var p = await Make.Personnel(loc.LocationID, t + "-P");
            var x = await Make.Asset(loc.LocationID, (await Make.Branch(loc.LocationID, t + "-B")).BranchID, t + "-1");
            var assign = await Make.Assign(p);
            var assignDA = new TblAssetAssignDA();
            var itemsDA = new TblAssetAssignDetailsDA();
            var assetDA = new TblAssetListDA();
            var personnelDA = new TblPersonnelDA();
            // Adding this item is what ties asset x to personnel p through the open assignment,
            // and every check below depends on it.
            Assert.True(await itemsDA.CreateOrUpdate(new TblAssetAssignDetails { AssetAssignID = assign.AssetAssignID, AssetID = x.AssetID }));
            // While the assignment is open and holds x, it reports as open for p and as holding
            // assets, and both x and p report an active assignment.
            Assert.True(await assignDA.IsTransactionOpen(p.PersonnelID));
            Assert.True(await assignDA.CheckAssignedAssets(assign.AssetAssignID));
            Assert.True(await assetDA.CheckAssetAssignment(x.AssetID));
            Assert.True(await personnelDA.CheckActiveAssignedAssets(p.PersonnelID));
            // x is assigned, so no unassigned asset with the tag remains at the location.
            Assert.Equal(0, await itemsDA.GetTotalUnAssignedAssetsCount(loc.LocationID, t));
            // p has an open assignment, so the unassigned-personnel search by p's employee number
            // returns nothing.
            Assert.Empty(await personnelDA.GetUnAssignPersonnels(10, 0, p.EmployeeNo));
            x.LocationID = other.LocationID;
            // Moving an assigned asset to another location is refused, and the same edit is saved
            // again after the close below.
            await Saves("Cannot update location or branch. Asset is currently assigned to personnel.", assetDA.CreateOrUpdate(x));
            p.LocationID = other.LocationID;
            await Saves("Personnel cannot be updated. Assets are still assigned.", personnelDA.CreateOrUpdate(p));
            // An assigned asset cannot be deleted, and DeleteData reports that with false.
            Assert.False(await assetDA.DeleteData(x.AssetID));

            // Closing the assignment is what releases x and p for the edits and delete that
            // follow.
            assign.IsOpen = false;
            Assert.True(await assignDA.CreateOrUpdate(assign));
            // The exported row's DU differs from the copy held here, so the save stamped a new DU.
            Assert.NotEqual(assign.DU, Assert.Single(await assignDA.GetDataForExport(assign.AssetAssignID)).DU);
            Assert.False(await assignDA.IsTransactionOpen(p.PersonnelID));
            Assert.False(await assetDA.CheckAssetAssignment(x.AssetID));
            // With the assignment closed, the location changes refused earlier to p and x now
            // save.
            await Saves("Success!", personnelDA.CreateOrUpdate(p));
            await Saves("Success!", assetDA.CreateOrUpdate(x));
            Assert.True(await assetDA.DeleteData(x.AssetID));
        }

        [Fact]
        public async Task Assignment_ListSearchCountReplaceReturnDelete()
        {
            var t = Make.Tag();
            var loc = await Make.Location(t + "-L");
            var br = await Make.Branch(loc.LocationID, t + "-B");
            var x1 = await Make.Asset(loc.LocationID, br.BranchID, t + "-1");
            var x2 = await Make.Asset(loc.LocationID, br.BranchID, t + "-2");
            var x3 = await Make.Asset(loc.LocationID, br.BranchID, t + "-3");
            var assign = await Make.Assign(await Make.Personnel(loc.LocationID, t + "-P"));
            var assignDA = new TblAssetAssignDA();
            var itemsDA = new TblAssetAssignDetailsDA();
            // Make.Assign returns the assignment with the location name of its personnel filled
            // in.
            Assert.Equal(loc.LocationName, assign.LocationName);
            Assert.Equal(1, await assignDA.GetTotalAssigneeCount(true, t));
            Assert.True(await itemsDA.CreateOrUpdate(new TblAssetAssignDetails { AssetAssignID = assign.AssetAssignID, AssetID = x1.AssetID, ReturnRemarks = "kept" }));
            Assert.True(await itemsDA.CreateOrUpdate(new TblAssetAssignDetails { AssetAssignID = assign.AssetAssignID, AssetID = x2.AssetID }));
            var first = (await itemsDA.GetAssigneeDetails(assign.AssetAssignID)).Single(x => x.AssetID == x1.AssetID);
            // Saving through CreateOrUpdateImport with the existing details ID overwrites Remarks,
            // and the next assertion shows it keeps the ReturnRemarks set earlier.
            Assert.True(await itemsDA.CreateOrUpdateImport(new TblAssetAssignDetails { AssetAssignDetailsID = first.AssetAssignDetailsID, AssetAssignID = assign.AssetAssignID, AssetID = x1.AssetID, Remarks = "imported" }));
            Assert.Equal(("imported", "kept"), (await itemsDA.GetAssigneeDetails(assign.AssetAssignID)).Where(x => x.AssetID == x1.AssetID).Select(x => (x.Remarks, x.ReturnRemarks)).Single());
            Assert.Equal(2, await itemsDA.GetTotalAssigneeDetailsCount(assign.AssetAssignID, t));
            // With both paging arguments at 1, a single item comes back, and it is x1.
            Assert.Equal(x1.TrackingID, Assert.Single(await itemsDA.GetAssigneeDetails(assign.AssetAssignID, 1, 1, t)).TrackingID);
            // ReplaceAssignedAsset swaps x1 for x3 in the assignment by asset ID, so AssetVerifier
            // then finds x3 in it and no longer finds x1.
            Assert.True(await itemsDA.ReplaceAssignedAsset(x1.AssetID, x3.AssetID));
            Assert.True(await itemsDA.AssetVerifier(assign.AssetAssignID, x3.AssetID));
            Assert.False(await itemsDA.AssetVerifier(assign.AssetAssignID, x1.AssetID));

            // Items are marked returned one at a time, and the assignment keeps counting as open
            // until the last one is returned.
            foreach (var item in await itemsDA.GetAssigneeDetails(assign.AssetAssignID))
            {
                Assert.Equal(1, await assignDA.GetTotalAssigneeCount(true, t));
                item.IsReturn = true;
                Assert.True(await itemsDA.CreateOrUpdate(item));
            }
            // Once every item is returned, the assignment no longer counts as open and is listed
            // with the closed ones instead.
            Assert.Equal(0, await assignDA.GetTotalAssigneeCount(true, t));
            Assert.Single(await assignDA.GetData(false, 10, 0, t));
            // Saving the earlier copy, which is still marked open, is refused now that the
            // assignment has closed through its returns.
            Assert.False(await assignDA.CreateOrUpdate(assign));
            // Deleting the assignment removes it from the closed count and removes its items as
            // well, so nothing is left to export.
            Assert.True(await assignDA.DeleteData(assign.AssetAssignID));
            Assert.Equal(0, await assignDA.GetTotalAssigneeCount(false, t));
            Assert.Empty(await itemsDA.GetDataForExport(assign.AssetAssignID));
        }

        [Fact]
        public async Task Audit_ListSearchCountCloseMovesFoundAssetsDelete()
        {
            var t = Make.Tag();
            var loc = await Make.Location(t + "-L");
            var far = await Make.Location(t + "-M");
            var br = await Make.Branch(loc.LocationID, t + "-B");
            var seen = await Make.Asset(loc.LocationID, br.BranchID, t + "-1");
            var moved = await Make.Asset(far.LocationID, (await Make.Branch(far.LocationID, t + "-C")).BranchID, t + "-2");
            var missing = await Make.Asset(loc.LocationID, br.BranchID, t + "-3");
            var da = new TblAssetAuditDA();
            var detailsDA = new TblAssetAuditDetailsDA();
            // Saving an open audit for loc and br creates it, and the save returns only a message,
            // so the new audit is read back through GetAuditTakers.
            await Saves("Success!", da.CreateOrUpdate(new TblAssetAudit { LocationID = loc.LocationID, BranchID = br.BranchID, IsOpen = true }, 0));
            Assert.Equal(1, await da.GetTotalAuditorCount(true, t));
            var audit = Assert.Single(await da.GetAuditTakers(true, 10, 0, t));
            Assert.Equal((loc.LocationName, br.BranchName), (audit.LocationName, audit.BranchName));
            Assert.True(await da.IsAuditorOpen(audit.AssetAuditID));
            // FindAssetByTrackingID ignores letter case and returns kind 1 for an asset at the
            // audited location and branch.
            var (kind, found) = await detailsDA.FindAssetByTrackingID(loc.LocationID, br.BranchID, null, seen.TrackingID.ToUpper());
            Assert.Equal((1, seen.AssetID), (kind, found.AssetID));
            // MatchSorter stores the kind the lookup returned with each detail row.
            await detailsDA.CreateData(new TblAssetAuditDetails { AssetAuditID = audit.AssetAuditID, AssetID = seen.AssetID, MatchSorter = kind });
            (kind, found) = await detailsDA.FindAssetByTrackingID(loc.LocationID, br.BranchID, null, moved.TrackingID);
            Assert.Equal((2, moved.AssetID), (kind, found.AssetID));
            await detailsDA.CreateData(new TblAssetAuditDetails { AssetAuditID = audit.AssetAuditID, AssetID = moved.AssetID, MatchSorter = kind });
            Assert.Equal(2, await detailsDA.GetTotalAuditorDetailsCount(audit.AssetAuditID, t));
            // With both paging arguments at 1, a single detail row comes back, and it is seen.
            Assert.Equal(seen.AssetID, Assert.Single(await detailsDA.GetData(audit.AssetAuditID, 1, 1, t)).AssetID);
            // Only missing counts as missing, being at the audited location and branch with no
            // detail row, while moved lies elsewhere.
            Assert.Equal(1, await detailsDA.GetMissingAssetsTotal(audit.AssetAuditID, loc.LocationID, br.BranchID, null));
            Assert.Equal(missing.AssetID, Assert.Single(await detailsDA.GetMissingAssets(audit.AssetAuditID, loc.LocationID, br.BranchID, null)).AssetID);

            audit.IsOpen = false;
            // Closing the audit moves each kind-2 asset into the audited location and leaves every
            // detail row at kind 1.
            await Saves("Success!", da.CreateOrUpdate(audit, 2));
            Assert.Equal(loc.LocationID, (await new TblAssetListDA().GetSingleData(moved.AssetID)).LocationID);
            Assert.All(await detailsDA.GetData(audit.AssetAuditID), d => Assert.Equal(1, d.MatchSorter));
            Assert.False(await da.IsAuditorOpen(audit.AssetAuditID));
            Assert.Equal(1, await da.GetTotalAuditorCount(false, t));
            // Closing an audit that is already closed is refused.
            await Saves("Already closed or not Found!", da.CreateOrUpdate(audit, 0));
            // Deleting the audit also removes its details, so the count with a null keyword drops
            // to 0.
            Assert.True(await da.DeleteData(audit.AssetAuditID));
            Assert.Equal(0, await da.GetTotalAuditorCount(false, t));
            Assert.Equal(0, await detailsDA.GetTotalAuditorDetailsCount(audit.AssetAuditID, null));
        }
    }
}
