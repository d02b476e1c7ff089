/*
 * Seeds a local SQLite database with generated sample rows through one sqlite-net async
 * connection. TableLoader must run first, because every Create method only inserts into tables it
 * expects to exist. DropTable removes the same fourteen tables, so TableLoader has to run again
 * afterwards. Caller resets the held CurrentUser, then awaits nine Create methods one after
 * another, so each batch is written before the next one starts. Each Create method builds its
 * whole list in memory from a counter loop, writes it with a single InsertAllAsync call and
 * returns true once that call completes.
 */
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using MelvaRix.Models;

namespace MelvaRix.DatabaseHelper
{
    [SQLite.Preserve(AllMembers = true)]
    public class DefaultLoaderDA
    {
        /// <summary>
        /// The second argument tells sqlite-net to store DateTime values as ticks, so every DC, DU
        /// and AssignDate written through this connection is kept in that form.
        /// </summary>
        private readonly SQLiteAsyncConnection _db = new SQLiteAsyncConnection(App.DatabaseLocation, true);
        /// <summary>
        /// Belongs to this instance alone; LoadCurrentUser is the only code here that changes it.
        /// </summary>
        private readonly CurrentUser _currentUser = new CurrentUser();

        /// <summary>
        /// Being async void, it returns to its caller at the first unfinished await and runs the
        /// remaining inserts later, so the caller gets no task to await for completion.
        /// </summary>
        public async void Caller()
        {
            // Runs synchronously, before any insert starts.
            LoadCurrentUser();
            await CreateAsset();
            await CreateLocation();
            await CreateBranch();
            await CreateBranchArea();
            await CreateAssetType();
            await CreateSupplier();
            await CreateCondition();
            await CreateUserAccount();
            await CreatePersonnel();
        }
        /// <summary>
        /// Blocks the calling thread on each CreateTableAsync in turn, then returns an already
        /// completed task holding true. A table that already exists is left in place. A failure
        /// comes out of Wait as an AggregateException rather than as a faulted task.
        /// </summary>
        public Task<bool> TableLoader()
        {
            _db.CreateTableAsync<TblAsset>().Wait();
            _db.CreateTableAsync<TblLocation>().Wait();
            _db.CreateTableAsync<TblBranch>().Wait();
            _db.CreateTableAsync<TblBranchArea>().Wait();
            _db.CreateTableAsync<TblAssetType>().Wait();
            _db.CreateTableAsync<TblSupplier>().Wait();
            _db.CreateTableAsync<TblAssetCondition>().Wait();
            _db.CreateTableAsync<TblUserAccount>().Wait();
            _db.CreateTableAsync<TblPersonnel>().Wait();
            _db.CreateTableAsync<TblAssetAssign>().Wait();
            _db.CreateTableAsync<TblAssetAssignDetails>().Wait();
            _db.CreateTableAsync<TblAssetAudit>().Wait();
            _db.CreateTableAsync<TblAssetAuditDetails>().Wait();
            _db.CreateTableAsync<TblLogs>().Wait();
            return Task.FromResult(true);
        }

        /// <summary>
        /// Sets the held user to zero ids and empty names, which is the state Caller starts from.
        /// </summary>
        public void LoadCurrentUser()
        {
            _currentUser.LoggedUserID = 0;
            _currentUser.LoggedUserTypeID = 0;
            _currentUser.LoggedUserName = "";
            _currentUser.LoggedLocationID = 0;
            _currentUser.LoggedLocationName = "";
        }
        public async Task<bool> CreateAsset()
        {
            List<TblAsset> DataList = new List<TblAsset>();
            // Runs for i = 1 through 49, giving 49 assets. For i = 3 the row gets TrackingID
            // "Tracking - 3", and every row points to id 1 for location, branch, area, type,
            // supplier and condition.
            for (var i = 1; i < 50; i++)
            {

                var newRecord = new TblAsset
                {
                    TrackingID = "Tracking - " + i.ToString(),
                    AssetDescription = "Asset " + i.ToString(),
                    AssetName = "Sample " + i.ToString(),
                    LocationID = 1,
                    BranchAreaID = 1,
                    BranchID = 1,
                    AssetTypeID=1,
                    SupplierID = 1,
                    AssetConditionID = 1,
                };
                DataList.Add(newRecord);
            }
            // The whole list goes in one call, which sqlite-net runs in a single transaction, so
            // if any row fails, none of the batch is saved.
            await _db.InsertAllAsync(DataList);
            return true;
        }

        public async Task<bool> CreateAssetType()
        {
            List<TblAssetType> DataList = new List<TblAssetType>();
            // Gives 49 rows, for i = 1 through 49, all under TenantID 1.
            for (var i = 1; i < 50; i++)
            {

                var newRecord = new TblAssetType
                {
                    AssetTypeName = "JBL Speaker " + i.ToString(),
                    Description = "Office Laptop " + i.ToString(),
                    TenantID = 1  
                };
                DataList.Add(newRecord);
            }
            await _db.InsertAllAsync(DataList);
            return true;
        }

        public async Task<bool> CreateLocation()
        {
            List<TblLocation> DataList = new List<TblLocation>();
            // Gives 99 rows, for i = 1 through 99. LocationName is unique, so running this again
            // on a table that already holds "Manila 1" makes the insert throw and the transaction
            // discard the batch.
            for (var i = 1; i < 100; i++)
            {

                var newRecord = new TblLocation
                {
                    LocationName = $"Manila {i}",
                    Description = $"WareHouse {i}",
                    CreatedByID = 1,
                    TenantID = 1                  
                };
                DataList.Add(newRecord);
            }
            await _db.InsertAllAsync(DataList);
            return true;
        }
        public async Task<bool> CreateBranch()
        {
            List<TblBranch> DataList = new List<TblBranch>();
            // Branch i gets LocationID i. This matches location i only when CreateLocation filled
            // a table with no earlier rows, so that its auto-increment ids ran from 1 through 99.
            for (var i = 1; i < 100; i++)
            {

                var newRecord = new TblBranch
                {
                    LocationID = i,
                    BranchName = "Tondo " + i.ToString(),
                    Description = "Side A " + i.ToString(),
                    CreatedByID = 1
                };
                DataList.Add(newRecord);
            }
            await _db.InsertAllAsync(DataList);
            return true;
        }

        public async Task<bool> CreateBranchArea()
        {
            List<TblBranchArea> DataList = new List<TblBranchArea>();
            // Area i points at BranchID i, relying on the same 1 through 99 numbering from
            // CreateBranch.
            for (var i = 1; i < 100; i++)
            {

                var newRecord = new TblBranchArea
                {
                    BranchID = i,
                    BranchAreaName = "Tiangge "+ i.ToString(),
                    Description = "Tiangge Side C " + i.ToString(),
                    CreatedByID = 1
                };
                DataList.Add(newRecord);
            }
            await _db.InsertAllAsync(DataList);
            return true;
        }

        public async Task<bool> CreateSupplier()
        {
            List<TblSupplier> DataList = new List<TblSupplier>();
            // Gives 99 suppliers whose contact fields are plain numbered text, for example "Email
            // 7" for i = 7.
            for (var i = 1; i < 100; i++)
            {

                var newRecord = new TblSupplier
                {
                    CompanyName = "Company " + i.ToString(),
                    EmailAddress = "Email " + i.ToString(),
                    MobileNo="092132 "+i.ToString(),
                    PhoneNo="12345 "+i.ToString(),
                    ContactPerson="Contact "+i.ToString(),
                    CreatedByID = 1
                };
                DataList.Add(newRecord);
            }
            await _db.InsertAllAsync(DataList);
            return true;
        }
        public async Task<bool> CreateCondition()
        {
            List<TblAssetCondition> DataList = new List<TblAssetCondition>();
            for (var i = 1; i < 100; i++)
            {

                var newRecord = new TblAssetCondition
                {
                    AssetConditionName = "Owned " + i.ToString(),
                    Description = "Condition " + i.ToString(),
                    CreatedByID = 1
                };
                DataList.Add(newRecord);
            }
            await _db.InsertAllAsync(DataList);
            return true;
        }

        public async Task<bool> CreateUserAccount()
        {
            List<TblUserAccount> DataList = new List<TblUserAccount>();
            // Account i gets PersonnelID i, but Caller inserts personnel only after the accounts,
            // so the link matches only once CreatePersonnel has produced ids 1 through 99.
            for (var i = 1; i < 100; i++)
            {

                var newRecord = new TblUserAccount
                {
                    PersonnelID = i,
                    Username = "accounter " + i.ToString()
                };
                DataList.Add(newRecord);
            }
            await _db.InsertAllAsync(DataList);
            return true;
        }

        public async Task<bool> CreatePersonnel()
        {
            List<TblPersonnel> DataList = new List<TblPersonnel>();
            // Personnel i is placed at LocationID i, following the location numbering.
            for (var i = 1; i < 100; i++)
            {

                var newRecord = new TblPersonnel
                {
                    LocationID = i,
                    EmployeeNo = "EMP " + i.ToString(),
                    FirstName = "Juan Dela " + i.ToString(),
                    LastName = "Cruz "+i.ToString(),
                };
                DataList.Add(newRecord);
            }
            await _db.InsertAllAsync(DataList);
            return true;
        }
        public async Task<bool> CreateAssignee()
        {
            List<TblAssetAssign> DataList = new List<TblAssetAssign>();
            // AssignDate moves forward one day per row: i = 1 falls tomorrow at the current time,
            // and i = 99 falls 99 days ahead.
            for (var i = 1; i < 100; i++)
            {

                var newRecord = new TblAssetAssign
                {
                    PersonnelID = i,
                    Remarks = "Assign Sample " + i.ToString(),
                    AssignDate = DateTime.Now.AddDays(i),
                    CreatedByID=i,
                    UpdatedByID=i,
                    DC=DateTime.Now,
                    DU=DateTime.Now
                };
                DataList.Add(newRecord);
            }
            await _db.InsertAllAsync(DataList);
            return true;
        }

        public async Task<bool> CreateAssigneeDetails()
        {
            List<TblAssetAssignDetails> DataList = new List<TblAssetAssignDetails>();
            // The nested loops give 9 × 30 = 270 rows: headers 1 through 9 each get AssetID 0
            // through 29.
            for (var i = 1; i < 10; i++)
            {
                for(var x=0;x<30;x++)
                {
                    var newRecord = new TblAssetAssignDetails
                    {
                        AssetAssignID = i,
                        AssetID=x,
                        Remarks = "Asset Assign "+x.ToString(),
                        DC = DateTime.Now
                    };
                    DataList.Add(newRecord);
                }
            }
            await _db.InsertAllAsync(DataList);
            return true;
        }

        public async Task<bool> CreateAuditTakers()
        {
            List<TblAssetAudit> DataList = new List<TblAssetAudit>();
            // Gives 99 audits, all open, with location, branch and both user account ids set to i.
            for (var i = 1; i < 100; i++)
            {

                var newRecord = new TblAssetAudit
                {
                    LocationID = i,
                    Remarks = "Assign Sample " + i.ToString(),
                    BranchID = i,
                    CreatedByUserAccID = i,
                    UpdatedByUserAccID = i,
                    IsOpen = true,
                    DC = DateTime.Now,
                    DU = DateTime.Now
                };
                DataList.Add(newRecord);
            }
            await _db.InsertAllAsync(DataList);
            return true;
        }

        public async Task<bool> CreateAuditDetails()
        {
            List<TblAssetAuditDetails> DataList = new List<TblAssetAuditDetails>();
            // The nested loops give 19 × 30 = 570 rows: audits 1 through 19 each get AssetID 0
            // through 29, all with MatchSorter 2.
            for (var i = 1; i < 20; i++)
            {
                for (var x = 0; x < 30; x++)
                {
                    var newRecord = new TblAssetAuditDetails
                    {
                        AssetAuditID = i,
                        AssetID = x,
                        MatchSorter = 2,
                        DC = DateTime.Now,
                        DU = DateTime.Now
                    };
                    DataList.Add(newRecord);
                }
            }
            await _db.InsertAllAsync(DataList);
            return true;
        }

        /// <summary>
        /// Drops each table in sequence and returns true. The set matches the fourteen tables
        /// TableLoader creates, so TableLoader must run again before any Create method.
        /// </summary>
        public async Task<bool> DropTable()
        {
            await _db.DropTableAsync<TblLocation>();
            await _db.DropTableAsync<TblBranch>();
            await _db.DropTableAsync<TblBranchArea>();
            await _db.DropTableAsync<TblSupplier>();
            await _db.DropTableAsync<TblAssetCondition>();
            await _db.DropTableAsync<TblAssetType>();
            await _db.DropTableAsync<TblAsset>();
            await _db.DropTableAsync<TblUserAccount>();
            await _db.DropTableAsync<TblPersonnel>();
            await _db.DropTableAsync<TblAssetAssign>();
            await _db.DropTableAsync<TblAssetAssignDetails>();
            await _db.DropTableAsync<TblAssetAudit>();
            await _db.DropTableAsync<TblAssetAuditDetails>();
            await _db.DropTableAsync<TblLogs>();
            return true;
        }
    }
}
