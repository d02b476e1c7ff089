/*
 * Resets the local SQLite store by dropping a fixed set of tables, recreating them empty, and
 * inserting one seed row into each lookup table. RestoreDefaults and Restore_First_App_Run both
 * follow the same order: DropTable, then LoadTable, then the Create methods. The first-run path
 * leaves out the user account and runs only while the current user's First_App_Install flag is
 * set. The single-table Drop methods empty one table by dropping and recreating it, and every
 * method shares the one _db connection.
 */
using System;
using System.Threading.Tasks;
using SQLite;
using MelvaRix.Models.Tables;
using MelvaRix.Models;
using MelvaRix.Utilities;
using Newtonsoft.Json;
namespace MelvaRix.DatabaseHelper
{
    public class RestoreDefaultDA
    {
        /// <summary>
        /// Each instance opens its own async connection to App.DatabaseLocation;
        /// storeDateTimeAsTicks makes SQLite-net store DateTime values as integer ticks, so every
        /// reader of these tables must use the same setting.
        /// </summary>
        private readonly SQLiteAsyncConnection _db = new SQLiteAsyncConnection(App.DatabaseLocation, storeDateTimeAsTicks: true);

        /// <summary>
        /// Blocks on each CreateTableAsync in turn, so all fourteen tables exist before the method
        /// returns; the Task it hands back is already complete.
        /// </summary>
        public Task<bool> LoadTable()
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
            // The result is always true, because a failing create throws out of Wait instead of
            // returning false.
            return Task.FromResult(true);
        }

        /// <summary>
        /// Each drop is awaited before the next one starts, so the tables are removed one after
        /// another in this order, and it always returns true when none of them throws.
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

        /// <summary>
        /// The order matters: tables must be dropped, then recreated, before any seed insert runs,
        /// or the inserts would hit missing or still-populated tables.
        /// </summary>
        public async Task<bool> RestoreDefaults()
        {
            await DropTable();
            await LoadTable();
            // The eight inserts run one after another; the result is false when any of them failed.
            bool created = await CreateLocation();
            created &= await CreateBranch();
            created &= await CreateBranchArea();
            created &= await CreatePersonnel();
            created &= await CreateUserAccount();
            created &= await CreateAssetType();
            created &= await CreateCondition();
            created &= await CreateSupplier();
            return created;
        }
        /// <summary>
        /// Runs only while First_App_Install is true; when the flag is false it does nothing, and
        /// because it is async void the caller cannot await the reset.
        /// </summary>
        public async void Restore_First_App_Run()
        {
            if (CurrentUser._CurrentUser.First_App_Install)
            {
                // The flag is cleared before the first await: every view model made at start calls
                // this, and only the first may reset and seed.
                CurrentUser._CurrentUser.First_App_Install = false;
                await DropTable();
                await LoadTable();
                // Waits one second after the tables are recreated and before the seed inserts are
                // started.
                await Task.Delay(1000);
                CreateLocation();
                CreateBranch();
                CreateBranchArea();
                CreatePersonnel();
                // CreateUserAccount is not called on this path, so the user account table stays
                // empty after a first-run reset.
                CreateAssetType();
                CreateCondition();
                CreateSupplier();
            }

        }
        /// <summary>
        /// This and the other single-table Drop methods share one pattern: they block until the
        /// table is dropped and then recreated empty, while the other tables keep their rows.
        /// </summary>
        public async void DropAsset()
        {
            _db.DropTableAsync<TblAsset>().Wait();
            _db.CreateTableAsync<TblAsset>().Wait();
        }
        public async void DropAssign()
        {
            _db.DropTableAsync<TblAssetAssign>().Wait();
            _db.CreateTableAsync<TblAssetAssign>().Wait();
        }
        public async void DropAssignedItems()
        {
            _db.DropTableAsync<TblAssetAssignDetails>().Wait();
            _db.CreateTableAsync<TblAssetAssignDetails>().Wait();
        }
        public async void DropAudit()
        {
            _db.DropTableAsync<TblAssetAudit>().Wait();
            _db.CreateTableAsync<TblAssetAudit>().Wait();
        }
        public async void DropAudits()
        {
            _db.DropTableAsync<TblAssetAuditDetails>().Wait();
            _db.CreateTableAsync<TblAssetAuditDetails>().Wait();
        }
        public async void DropLocation()
        {
            _db.DropTableAsync<TblLocation>().Wait();
            _db.CreateTableAsync<TblLocation>().Wait();
        }

        /// <summary>
        /// Inserts the one default location; like every Create method, it writes a failure to the
        /// console and returns false.
        /// </summary>
        public async Task<bool> CreateLocation()
        {
            try
            {
                TblLocation tblLocation = new TblLocation
                {
                    LocationName = "Manila - Location",
                    Description = "Main Office",
                    CreatedByID = 1,
                    UpdatedByID = 1
                };
                // After a full reset the location table is empty, so this row is the first one
                // inserted.
                await _db.InsertAsync(tblLocation);
                return true;
            }
            catch (Exception e)
            {
                // Any exception from the insert is written to the console and reported as false.
                Console.WriteLine("Failed to create Location: " + e.Message);
                return false;
            }
        }
        public async void DropBranch()
        {
            _db.DropTableAsync<TblBranch>().Wait();
            _db.CreateTableAsync<TblBranch>().Wait();
        }
        public async Task<bool> CreateBranch()
        {
            try
            {
                // LocationID 1 and the CreatedByID/UpdatedByID values of 1 are fixed numbers, not
                // looked up from the rows inserted just before.
                TblBranch tblBranch = new TblBranch
                {
                    LocationID = 1,
                    BranchName = "Tagify Default - Branch",
                    Description = "Main Office Branch",
                    CreatedByID = 1,
                    UpdatedByID = 1
                };
                await _db.InsertAsync(tblBranch);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to create Location: " + e.Message);
                return false;
            }
        }
        public async void DropBranchArea()
        {
            _db.DropTableAsync<TblBranchArea>().Wait();
            _db.CreateTableAsync<TblBranchArea>().Wait();
        }
        public async Task<bool> CreateBranchArea()
        {
            try
            {
                // BranchID 1 is a fixed value, and nothing here checks that a branch row with that
                // ID exists when this insert runs.
                TblBranchArea tblBranchArea = new TblBranchArea
                {
                    BranchID = 1,
                    BranchAreaName = "Tagify Default - BranchArea",
                    Description = "Main Office BranchArea",
                    CreatedByID = 1,
                    UpdatedByID = 1
                };
                await _db.InsertAsync(tblBranchArea);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to create Location: " + e.Message);
                return false;
            }
        }

        public async void DropPersonnel()
        {
            _db.DropTableAsync<TblPersonnel>().Wait();
            _db.CreateTableAsync<TblPersonnel>().Wait();
        }
        public async Task<bool> CreatePersonnel()
        {
            try
            {
                // The seed personnel record is tied to LocationID 1 and carries fixed placeholder
                // contact details.
                TblPersonnel tblPersonnel = new TblPersonnel
                {
                    LocationID = 1,
                    EmployeeNo = "Default-001",
                    FirstName = "Juan",
                    LastName = "Dela Cruz",
                    EmailAddress = "default@email.com",
                    PhoneNo = "1234-567-890",
                    MobileNo = "09876543210",
                    CreatedByID = 1,
                    UpdatedByID = 1
                };
                await _db.InsertAsync(tblPersonnel);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to create Location: " + e.Message);
                return false;
            }
        }

        public async void DropUserAccount()
        {
            await _db.DropTableAsync<TblUserAccount>();
            _db.CreateTableAsync<TblUserAccount>().Wait();
        }
        public async Task<bool> CreateUserAccount()
        {
            try
            {
                // PersonnelID 1 links the account to a personnel row by fixed number, and the
                // Password field receives the stored string unchanged.
                TblUserAccount tblUser = new TblUserAccount
                {
                    PersonnelID = 1,
                    Username = "admin",
                    Password = "<DEFAULT_PASSWORD_BCRYPT_HASH>",
                    UserTypeID = 1,
                    CreatedByID = 1,
                    UpdatedByID = 1
                };
                await _db.InsertAsync(tblUser);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to create Location: " + e.Message);
                return false;
            }
        }

        public async void DropAssetType()
        {
            _db.DropTableAsync<TblAssetType>().Wait();
            _db.CreateTableAsync<TblAssetType>().Wait();
        }
        public async Task<bool> CreateAssetType()
        {
            try
            {
                // Seeds the single default asset type with fixed audit IDs of 1.
                TblAssetType tbl = new TblAssetType
                {
                    AssetTypeName = "Tagify Default - AssetType",
                    Description = "Main Office AssetType",
                    CreatedByID = 1,
                    UpdatedByID = 1
                };
                await _db.InsertAsync(tbl);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to create Location: " + e.Message);
                return false;
            }
        }

        public async void DropCondition()
        {
            _db.DropTableAsync<TblAssetCondition>().Wait();
            _db.CreateTableAsync<TblAssetCondition>().Wait();
        }
        public async Task<bool> CreateCondition()
        {
            try
            {
                // Seeds the single default asset condition the same way as the other lookup
                // tables.
                TblAssetCondition tbl = new TblAssetCondition
                {
                    AssetConditionName = "Tagify Default - AssetCondition",
                    Description = "Main Office AssetCondition",
                    CreatedByID = 1,
                    UpdatedByID = 1
                };
                await _db.InsertAsync(tbl);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to create Location: " + e.Message);
                return false;
            }
        }

        public async void DropSupplier()
        {
            _db.DropTableAsync<TblSupplier>().Wait();
            _db.CreateTableAsync<TblSupplier>().Wait();
        }
        public async Task<bool> CreateSupplier()
        {
            try
            {
                // The supplier seed has no location or branch link; it holds only its own contact
                // and address fields.
                TblSupplier tbl = new TblSupplier
                {
                    CompanyName = "Tagify Default - Supplier",
                    ContactPerson = "Cardo Dalisay",
                    PhoneNo = "123-456-987-0",
                    MobileNo = "09765432189",
                    EmailAddress = "Supplier@email.com",
                    UnitNo = "Unit 308",
                    StreetAddress = "RoadStreet",
                    City = "Makati",
                    CreatedByID = 1,
                    UpdatedByID = 1
                };
                await _db.InsertAsync(tbl);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to create Location: " + e.Message);
                return false;
            }
        }
    }
}
