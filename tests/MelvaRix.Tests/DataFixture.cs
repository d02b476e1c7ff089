// The data-layer tests' shared setup: the app's static state (HOME, UI thread, DependencyService, database) made once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelvaRix.DatabaseHelper;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using SQLite;
using Xamarin.Forms;
using Xunit;

namespace MelvaRix.Tests
{
    /// <summary>
    /// Test classes marked [Collection("Data")] share one DataFixture, built once for all of them,
    /// and xUnit does not run tests of one collection in parallel with each other, so they meet the
    /// static state below one at a time.
    /// </summary>
    [CollectionDefinition("Data")]
    public class DataCollection : ICollectionFixture<DataFixture>
    {
    }

    public class DataFixture
    {
        public DataFixture()
        {
            // A fresh folder under the temp path keeps each run off any earlier database file;
            // HOME points at it, and the database goes into its Documents folder, which is created
            // first.
            var home = Path.Combine(Path.GetTempPath(), "melvarix-data-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
            App.DatabaseLocation = Path.Combine(home, "Documents", "data.sqlite");
            Forms.Init(new Android.App.Activity(), null);
            // These registrations are in place before Reset runs and for every test after; ILogsDA
            // is served by TblLogsDA, and the two detail DAs are registered as themselves.
            DependencyService.Register<ILogsDA, TblLogsDA>();
            DependencyService.Register<TblAssetAssignDetailsDA>();
            DependencyService.Register<TblAssetAuditDetailsDA>();
            // A constructor cannot await, so Reset is blocked on; a false from RestoreDefaults
            // fails the Assert inside and with it the fixture.
            Reset().Wait();
        }

        /// <summary>RestoreDefaults: its eight seed rows are in once it returns.</summary>
        public static async Task Reset()
        {
            // Public and static so a test can restore the seed data again mid-run.
            Assert.True(await new RestoreDefaultDA().RestoreDefaults());
        }
    }

    /// <summary>Rows made through the DAs as the pages make them, read back with their IDs.</summary>
    public static class Make
    {
        /// <summary>
        /// "t" plus ten hex digits of a new GUID, eleven characters, so names made in the shared
        /// database do not collide with rows from other tests.
        /// </summary>
        public static string Tag() => "t" + Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>A save answered with the message (only "Success!" comes with true).</summary>
        public static async Task Saves(string message, Task<(bool, string)> save) => Assert.Equal((message == "Success!", message), await save);

        /// <summary>
        /// After a successful save the lookup must find exactly one row, which is why callers
        /// search by a name meant to be unique.
        /// </summary>
        private static async Task<T> Saved<T>(Task<(bool, string)> save, Func<Task<List<T>>> find)
        {
            await Saves("Success!", save);
            return Assert.Single(await find());
        }

        /// <summary>
        /// Returns the object it saved rather than a row read back.
        /// </summary>
        public static async Task<TblLocation> Location(string name)
        {
            var row = new TblLocation { LocationName = name, Description = name };
            await Saves("Success!", new TblLocationDA().CreateOrUpdate(row));
            return row;
        }

        public static Task<TblBranch> Branch(int locationID, string name) =>
            Saved(new TblBranchDA().CreateOrUpdate(new TblBranch { LocationID = locationID, BranchName = name, Description = name }), () => new TblBranchDA().GetData(10, 0, locationID, name));

        public static Task<TblBranchArea> Area(int branchID, string name) =>
            Saved(new TblBranchAreaDA().CreateOrUpdate(new TblBranchArea { BranchID = branchID, BranchAreaName = name, Description = name }), () => new TblBranchAreaDA().GetData(10, 0, branchID, name));

        public static Task<TblPersonnel> Personnel(int locationID, string no) =>
            Saved(new TblPersonnelDA().CreateOrUpdate(new TblPersonnel { LocationID = locationID, EmployeeNo = no, LastName = no, FirstName = "Ana" }), () => new TblPersonnelDA().GetData(10, 0, no));

        public static Task<TblSupplier> Supplier(string name) =>
            Saved(new TblSupplierDA().CreateOrUpdate(new TblSupplier { CompanyName = name, EmailAddress = name + "@mail.ph" }), () => new TblSupplierDA().GetData(10, 0, name));

        public static Task<TblAssetType> AssetType(string name) =>
            Saved(new TblAssetTypeDA().CreateOrUpdate(new TblAssetType { AssetTypeName = name, Description = name }), () => new TblAssetTypeDA().GetData(10, 0, name));

        public static Task<TblAssetCondition> Condition(string name) =>
            Saved(new TblAssetConditionDA().CreateOrUpdate(new TblAssetCondition { AssetConditionName = name, Description = name }), () => new TblAssetConditionDA().GetData(10, 0, name));

        /// <summary>
        /// The asset is found again by wildcard keyword on its tracking ID, which also fills its
        /// name, description and serial number.
        /// </summary>
        public static Task<TblAsset> Asset(int locationID, int branchID, string id) =>
            Saved(new TblAssetListDA().CreateOrUpdate(new TblAsset { TrackingID = id, AssetName = id, AssetDescription = id, SerialNo = id, LocationID = locationID, BranchID = branchID, AssetTypeID = 1 }),
                () => new TblAssetListDA().GetData(new FilterModel { WildCardKeyWord = id }));

        /// <summary>
        /// This DA's CreateOrUpdate answers a bool, not a message; the new assignment is open and
        /// dated today, and the lookup of open assignments by employee number must find only this
        /// one.
        /// </summary>
        public static async Task<TblAssetAssign> Assign(TblPersonnel personnel)
        {
            Assert.True(await new TblAssetAssignDA().CreateOrUpdate(new TblAssetAssign { PersonnelID = personnel.PersonnelID, IsOpen = true, AssignDate = DateTime.Today }));
            return Assert.Single(await new TblAssetAssignDA().GetData(true, 10, 0, personnel.EmployeeNo));
        }
    }
}
