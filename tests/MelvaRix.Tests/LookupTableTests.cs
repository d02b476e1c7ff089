// Data-layer tests of the lookup tables: locations, branches, branch areas, personnel, suppliers, asset types, conditions.
using System;
using System.Collections.Generic;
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
    /// The "Data" collection keeps these tests from running at the same time as other tests in that
    /// collection, since all of them use one database.
    /// </summary>
    [Collection("Data")]
    public class LookupTableTests
    {
        /// <summary>The index page's list and count for search word t (two rows): count, date filter, then page 2 of size 1.</summary>
        private static async Task<T> PagedByFilter<T>(Func<FilterModel, Task<List<T>>> list, Func<FilterModel, Task<int>> count, string t)
        {
            // From and To name the same day: today's range counts the two rows just made,
            // yesterday's counts none, so the date filter takes effect.
            FilterModel Filter(int pageSize, int offSet, int daysAgo) => new FilterModel { WildCardKeyWord = t, PageSize = pageSize, OffSet = offSet, DateTimeFrom = DateTime.Today.AddDays(-daysAgo), DateTimeTo = DateTime.Today.AddDays(-daysAgo) };
            // Names carry the tag t, so the keyword search finds only this test's two rows.
            Assert.Equal(2, await count(Filter(10, 0, 0)));
            // A null filter lists every row, at least these two.
            Assert.True((await list(null)).Count >= 2);
            Assert.Empty(await list(Filter(10, 0, 1)));
            Assert.Equal(0, await count(Filter(10, 0, 1)));
            // Page size 1 with offset 1 returns the second row in order; callers expect the
            // first-made row, so lists run newest first.
            return Assert.Single(await list(Filter(1, 1, 0)));
        }

        /// <summary>With rows t-1 and t-2: a new row named t-1 (other case, a space) is refused, so is renaming t-2 to t-1 and
        /// saving an unknown ID; the seed row 1 is not deleted.</summary>
        private static async Task Refusals<T>(string message, Func<string, Task<T>> make, Func<string, int, T> row, Action<T, string> rename,
            Func<object, Task<(bool, string)>> save, Func<int, Task<bool>> delete, Func<int, Task<T>> single)
        {
            // row(name, 0) builds an unsaved record, so the first save is an insert; int.MaxValue
            // serves as an ID no row has; message is the refusal text the table returns, and Saves
            // receives the pending save task.
            var t = Make.Tag();
            await make(t + "-1");
            var b = await make(t + "-2");
            await Saves(message, save(row(" " + (t + "-1").ToUpper(), 0)));
            rename(b, t + "-1");
            await Saves(message, save(b));
            await Saves("Does not exist!", save(row(t + "-3", int.MaxValue)));
            Assert.False(await delete(1));
            Assert.NotNull(await single(1));
        }

        [Fact]
        public async Task Location_SaveUpdateListSearchCountDelete()
        {
            var da = new TblLocationDA();
            var t = Make.Tag();
            var a = await Make.Location(t + "-1");
            var b = await Make.Location(t + "-2");
            Assert.Equal(a.LocationID, (await PagedByFilter(da.GetLocationData, da.CountLocationsFiltered, t)).LocationID);
            a.Description = "moved";
            await Saves("Success!", da.CreateOrUpdate(a));
            Assert.Equal("moved", (await da.GetSingleData(a.LocationID)).Description);
            // The name check ignores case and a leading space, and stops matching once the row is
            // deleted.
            Assert.True(await da.IsLocationExist(" " + b.LocationName.ToUpper()));
            Assert.True(await da.DeleteData(b.LocationID));
            Assert.Null(await da.GetSingleData(b.LocationID));
            Assert.False(await da.IsLocationExist(b.LocationName));
        }

        [Fact]
        public async Task Location_RefusesDuplicateNameUnknownIdAndDeletingTheSeed()
        {
            var da = new TblLocationDA();
            await Refusals("Already exist!", Make.Location, (name, id) => new TblLocation { LocationName = name, LocationID = id },
                (r, name) => r.LocationName = name, da.CreateOrUpdate, da.DeleteData, da.GetSingleData);
        }

        [Fact]
        public async Task Branch_SaveUpdateListSearchCountDelete()
        {
            var da = new TblBranchDA();
            var t = Make.Tag();
            var loc = await Make.Location(t + "-L");
            var a = await Make.Branch(loc.LocationID, t + "-1");
            var b = await Make.Branch(loc.LocationID, t + "-2");
            Assert.Equal(a.BranchID, (await PagedByFilter(da.GetBranchData, da.CountBranchesFiltered, t)).BranchID);
            // Filtering by the new location counts only its two branches.
            Assert.Equal(2, (await da.GetBranchData(new FilterModel { LocationID = loc.LocationID })).Count);
            Assert.Equal(2, await da.CountBranchesFiltered(new FilterModel { LocationID = loc.LocationID }));
            Assert.Equal(2, await da.GetTotalBranchCount(loc.LocationID, null));
            // GetData with page size 1 and the tag returns one row, b, the newest match, carrying
            // its location's name.
            Assert.Equal((b.BranchID, loc.LocationName), (await da.GetData(1, 0, 0, t)).Select(x => (x.BranchID, x.LocationName)).Single());
            // Branch names only clash within a location; other sits in a second location, so b can
            // take its name and the save succeeds.
            var other = await Make.Branch((await Make.Location(t + "-M")).LocationID, t + "-3");
            b.Description = "moved";
            b.BranchName = other.BranchName;
            await Saves("Success!", da.CreateOrUpdate(b));
            b.Description = "imported";
            // CreateOrUpdateImport also updates an existing ID and reports true.
            Assert.True(await da.CreateOrUpdateImport(b));
            Assert.Equal("imported", (await da.GetSingleData(b.BranchID)).Description);
            Assert.True(await da.IsBranchExist(" " + b.BranchName.ToUpper(), loc.LocationID));
            // The same name under a location ID no row has is not found.
            Assert.False(await da.IsBranchExist(b.BranchName, int.MaxValue));
            Assert.True(await da.DeleteData(b.BranchID));
            Assert.Null(await da.GetSingleData(b.BranchID));
        }

        [Fact]
        public async Task Branch_RefusesDuplicateInItsLocationUnknownIdAndDeletingTheSeed()
        {
            var da = new TblBranchDA();
            // The rows share one new location, the scope in which branch names must differ.
            var loc = (await Make.Location(Make.Tag())).LocationID;
            await Refusals("Already exist!", name => Make.Branch(loc, name), (name, id) => new TblBranch { LocationID = loc, BranchName = name, BranchID = id },
                (r, name) => r.BranchName = name, da.CreateOrUpdate, da.DeleteData, da.GetSingleData);
        }

        [Fact]
        public async Task BranchArea_SaveUpdateListSearchCountDelete()
        {
            var da = new TblBranchAreaDA();
            var t = Make.Tag();
            var loc = await Make.Location(t + "-L");
            var br = await Make.Branch(loc.LocationID, t + "-B");
            var a = await Make.Area(br.BranchID, t + "-1");
            var b = await Make.Area(br.BranchID, t + "-2");
            // Filtering by the location reaches areas through their branch, counting both.
            Assert.Equal(a.BranchAreaID, (await PagedByFilter(da.GetBranchAreaData, da.CountBranchAreasFiltered, t)).BranchAreaID);
            Assert.Equal(2, (await da.GetBranchAreaData(new FilterModel { LocationID = loc.LocationID })).Count);
            Assert.Equal(2, await da.CountBranchAreasFiltered(new FilterModel { LocationID = loc.LocationID }));
            Assert.Equal(2, await da.GetTotalBranchAreaCount(br.BranchID, null));
            // GetData narrowed to the branch and the tag returns b, newest, with its branch and
            // location names.
            Assert.Equal((b.BranchAreaID, br.BranchName, loc.LocationName), (await da.GetData(1, 0, br.BranchID, t)).Select(x => (x.BranchAreaID, x.BranchName, x.LocationName)).Single());
            // Area names only clash within one branch; other sits in a second branch of the same
            // location, so b can take its name.
            var other = await Make.Area((await Make.Branch(loc.LocationID, t + "-C")).BranchID, t + "-3");
            b.Description = "moved";
            b.BranchAreaName = other.BranchAreaName;
            await Saves("Success!", da.CreateOrUpdate(b));
            b.Description = "imported";
            Assert.True(await da.CreateOrUpdateImport(b));
            Assert.Equal("imported", (await da.GetSingleData(b.BranchAreaID)).Description);
            Assert.True(await da.IsBranchAreaExist(" " + b.BranchAreaName.ToUpper(), br.BranchID));
            // The same name under a branch ID no row has is not found.
            Assert.False(await da.IsBranchAreaExist(b.BranchAreaName, int.MaxValue));
            Assert.True(await da.DeleteData(b.BranchAreaID));
            Assert.Null(await da.GetSingleData(b.BranchAreaID));
        }

        [Fact]
        public async Task BranchArea_RefusesDuplicateInItsBranchUnknownIdAndDeletingTheSeed()
        {
            var da = new TblBranchAreaDA();
            // The new branch sits under the seed location; area names must differ only inside it.
            var br = (await Make.Branch(1, Make.Tag())).BranchID;
            await Refusals("Already exist!", name => Make.Area(br, name), (name, id) => new TblBranchArea { BranchID = br, BranchAreaName = name, BranchAreaID = id },
                (r, name) => r.BranchAreaName = name, da.CreateOrUpdate, da.DeleteData, da.GetSingleData);
        }

        [Fact]
        public async Task Personnel_SaveUpdateListSearchCountDelete()
        {
            var da = new TblPersonnelDA();
            var t = Make.Tag();
            var loc = await Make.Location(t + "-L");
            var a = await Make.Personnel(loc.LocationID, t + "-1");
            var b = await Make.Personnel(loc.LocationID, t + "-2");
            Assert.Equal(a.PersonnelID, (await PagedByFilter(da.GetPersonnelData, da.CountPersonnelFiltered, t)).PersonnelID);
            Assert.Equal(2, (await da.GetPersonnelData(new FilterModel { LocationID = loc.LocationID })).Count);
            // A From date with a default To still returns both rows.
            Assert.Equal(2, (await da.GetPersonnelData(new FilterModel { LocationID = loc.LocationID, DateTimeFrom = DateTime.Today, DateTimeTo = default(DateTime) })).Count);
            Assert.Equal(2, await da.CountPersonnelFiltered(new FilterModel { LocationID = loc.LocationID }));
            // This total takes the search word rather than a filter.
            Assert.Equal(2, await da.GetTotalPersonnelCount(t));
            Assert.Equal((b.PersonnelID, loc.LocationName), (await da.GetData(1, 0, t)).Select(x => (x.PersonnelID, x.LocationName)).Single());
            b.FirstName = "Bea";
            await Saves("Success!", da.CreateOrUpdate(b));
            Assert.Equal("Bea", (await da.GetSingleData(b.PersonnelID)).FirstName);
            // Personnel are matched by EmployeeNo, ignoring case and a leading space.
            Assert.True(await da.IsPersonnelExist(" " + b.EmployeeNo.ToUpper()));
            Assert.True(await da.DeleteData(b.PersonnelID));
            Assert.Null(await da.GetSingleData(b.PersonnelID));
        }

        [Fact]
        public async Task Personnel_RefusesDuplicateEmployeeNoUnknownIdAndDeletingTheSeed()
        {
            var da = new TblPersonnelDA();
            // EmployeeNo is the unique field here, and its refusal text differs from the other
            // tables.
            await Refusals("Employee No. Already Exist!", name => Make.Personnel(1, name), (name, id) => new TblPersonnel { LocationID = 1, EmployeeNo = name, PersonnelID = id },
                (r, name) => r.EmployeeNo = name, da.CreateOrUpdate, da.DeleteData, da.GetSingleData);
        }

        [Fact]
        public async Task Supplier_SaveUpdateListSearchCountDelete()
        {
            var da = new TblSupplierDA();
            var t = Make.Tag();
            var a = await Make.Supplier(t + "-1");
            var b = await Make.Supplier(t + "-2");
            // Suppliers have no parent, so only the keyword and date paths are checked, plus the
            // total for the tag.
            Assert.Equal(a.SupplierID, (await PagedByFilter(da.GetSupplierData, da.CountSuppliersFiltered, t)).SupplierID);
            Assert.Equal(2, await da.GetTotalSupplierCount(t));
            b.City = "Cebu";
            await Saves("Success!", da.CreateOrUpdate(b));
            Assert.Equal("Cebu", (await da.GetSingleData(b.SupplierID)).City);
            // Suppliers are matched by CompanyName, ignoring case and a leading space.
            Assert.True(await da.IsSupplierExist(" " + b.CompanyName.ToUpper()));
            Assert.True(await da.DeleteData(b.SupplierID));
            Assert.Null(await da.GetSingleData(b.SupplierID));
        }

        [Fact]
        public async Task Supplier_RefusesDuplicateNameUnknownIdAndDeletingTheSeed()
        {
            var da = new TblSupplierDA();
            // CompanyName is the field that must stay unique.
            await Refusals("Already exist!", Make.Supplier, (name, id) => new TblSupplier { CompanyName = name, SupplierID = id },
                (r, name) => r.CompanyName = name, da.CreateOrUpdate, da.DeleteData, da.GetSingleData);
        }

        [Fact]
        public async Task AssetType_SaveUpdateListSearchCountDelete()
        {
            var da = new TblAssetTypeDA();
            var t = Make.Tag();
            var a = await Make.AssetType(t + "-1");
            var b = await Make.AssetType(t + "-2");
            Assert.Equal(a.AssetTypeID, (await PagedByFilter(da.GetAssetTypeData, da.CountAssetTypeFiltered, t)).AssetTypeID);
            // The total takes the tag as its search word.
            Assert.Equal(2, await da.GetTotalAssetTypeCount(t));
            b.Description = "moved";
            await Saves("Success!", da.CreateOrUpdate(b));
            Assert.Equal("moved", (await da.GetSingleData(b.AssetTypeID)).Description);
            // Asset types are matched by AssetTypeName, ignoring case and a leading space.
            Assert.True(await da.IsTypeExist(" " + b.AssetTypeName.ToUpper()));
            Assert.True(await da.DeleteData(b.AssetTypeID));
            Assert.Null(await da.GetSingleData(b.AssetTypeID));
        }

        [Fact]
        public async Task AssetType_RefusesDuplicateNameUnknownIdAndDeletingTheSeed()
        {
            var da = new TblAssetTypeDA();
            // AssetTypeName is the field that must stay unique.
            await Refusals("Already exist!", Make.AssetType, (name, id) => new TblAssetType { AssetTypeName = name, AssetTypeID = id },
                (r, name) => r.AssetTypeName = name, da.CreateOrUpdate, da.DeleteData, da.GetSingleData);
        }

        [Fact]
        public async Task AssetCondition_SaveUpdateListSearchCountDelete()
        {
            var da = new TblAssetConditionDA();
            var t = Make.Tag();
            var a = await Make.Condition(t + "-1");
            var b = await Make.Condition(t + "-2");
            Assert.Equal(a.AssetConditionID, (await PagedByFilter(da.GetAssetConditionData, da.CountAssetConditionsFiltered, t)).AssetConditionID);
            // The total takes the tag as its search word.
            Assert.Equal(2, await da.GetTotalAssetConditionCount(t));
            b.Description = "moved";
            await Saves("Success!", da.CreateOrUpdate(b));
            Assert.Equal("moved", (await da.GetSingleData(b.AssetConditionID)).Description);
            // Conditions are matched by AssetConditionName, ignoring case and a leading space.
            Assert.True(await da.IsConditionExist(" " + b.AssetConditionName.ToUpper()));
            Assert.True(await da.DeleteData(b.AssetConditionID));
            Assert.Null(await da.GetSingleData(b.AssetConditionID));
        }

        [Fact]
        public async Task AssetCondition_RefusesDuplicateNameUnknownIdAndDeletingTheSeed()
        {
            var da = new TblAssetConditionDA();
            // AssetConditionName is the field that must stay unique.
            await Refusals("Already exist!", Make.Condition, (name, id) => new TblAssetCondition { AssetConditionName = name, AssetConditionID = id },
                (r, name) => r.AssetConditionName = name, da.CreateOrUpdate, da.DeleteData, da.GetSingleData);
        }

    }
}
