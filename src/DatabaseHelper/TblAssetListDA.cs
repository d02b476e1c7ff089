/*
 * Reads and writes asset records in a local SQLite database, with every query going through one
 * async connection opened at App.DatabaseLocation. Reads cover counts, a joined list query, export
 * and ID-list queries, and name-to-ID lookups that compare lowercase, space-free text. GetData
 * builds its WHERE clause through Condition, then applies date range and paging in memory. Writes
 * guard changes to TblAsset with checks for duplicate TrackingID or SerialNo, or for open rows in
 * TblAssetAssignDetails, and write log entries through the injected ILogsDA using one shared
 * TblLogs object. Most methods catch their own exceptions and return a fallback value instead of
 * throwing.
 */
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MelvaRix.DatabaseHelper
{
    public class TblAssetListDA : ITblAssetListDA
    {
        private const string vf_ky = "YOUR_VERIFICATION_KEY";
        /// <summary>
        /// Resolved once per instance through the Xamarin.Forms service locator; every log entry
        /// written by this class goes through it.
        /// </summary>
        private ILogsDA _logger = DependencyService.Get<ILogsDA>();
        /// <summary>
        /// Created when the instance is built; all queries here use this one connection, including
        /// those on TblLocation, TblBranch and the other lookup tables.
        /// </summary>
        private readonly SQLiteAsyncConnection _db = new SQLiteAsyncConnection(App.DatabaseLocation);
        /// <summary>
        /// One log record reused by InsertDataFromReader, CreateOrUpdate, CreateOrUpdateImport and
        /// DeleteData. Each resets ModuleID, ModuleName, Error_Level and DC on entry and sets
        /// Message before calling CreateLog, so any field not reset keeps its value from the
        /// previous call.
        /// </summary>
        TblLogs log = new TblLogs();
        public TblAssetListDA() 
        {
            // Wait() blocks the constructor until the table exists, because sqlite-net creates it
            // if it is missing, so the first query after construction finds it. Only TblAsset is
            // created here; the joined and lookup tables must already exist for the other queries
            // to run.
            _db.CreateTableAsync<TblAsset>().Wait();
        }

        public async Task<List<string>> GetColumnNamesAsync()
        {
            var tableInfo = await _db.GetTableInfoAsync("TblAsset");
            return tableInfo.Where(a => a.Name != "SeenCount" && a.Name != "IsCheckAll").Select(c => c.Name).ToList();
        }
        public async Task<bool> IsLimitReached()
        {
            try
            {
                // The cap is fixed at ten rows. With 10 or more assets the method reports true;
                // with 9 it reports false.
                int limit = 10;
                var count = await _db.Table<TblAsset>().CountAsync();
                
                if (count >= limit)
                {
                    return true;
                }
                else {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Toaster.ShowToast("Retrieving limit error" + ex.Message);
                
            }
            // Reached only after an exception. Returning true here means a failed count reads the
            // same as a reached limit.
            return true;
        }

        public async Task<int> CountData()
        {
            try
            {
                var count = await _db.Table<TblAsset>().CountAsync();

                return count;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast("Counting error" + ex.Message);

            }
            // Zero is returned after a failure, so the caller cannot tell an empty table from a
            // failed count.
            return 0;
        }

        public async Task<int> GetTotalAssetCount(string str = null)
        {
            try
            {
                // The search text is lowercased and wrapped in %, so it matches anywhere inside
                // either lowercased column. For example, "Lap" becomes "%lap%" and matches a
                // TrackingID of "XLAP-01". With str null the key is "%%", which matches every row
                // whose TrackingID or AssetName is not null.
                var key = $"%{str?.ToLower()}%";
                
                var qry =
                               $@"SELECT COUNT(AssetID) FROM TblAsset WHERE (LOWER(TblAsset.TrackingID) LIKE ? OR LOWER(TblAsset.AssetName) LIKE ? ) ";
                // The same key fills both ? placeholders, in the order they appear in the query.
                var total = await _db.ExecuteScalarAsync<int>(qry, key, key);
                
                Console.WriteLine(total);
                return total;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(GetType().Name + " DatabaseHelper Ex: " + ex.Message);

            }
            return 0;
        }

        public async Task<int> GetTotalAssignedAssetCount()
        {
            try
            {
               
                // Counts assignment rows whose IsReturn is false, with the bool bound as a
                // parameter. An asset with more than one such row is counted once per row.
                var qry ="SELECT COUNT(AssetID) FROM TblAssetAssignDetails WHERE IsReturn = ?";
                var total = await _db.ExecuteScalarAsync<int>(qry, false);

                Console.WriteLine(total);
                return total;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(GetType().Name + " DatabaseHelper Ex: " + ex.Message);

            }
            return 0;
        }
        /// <summary>
        /// Runs the joined asset query with the SQL filters from Condition, highest AssetID first,
        /// then applies the date range and paging in memory to the full result. With filter null
        /// nothing is filtered or paged, and every asset is returned.
        /// </summary>
        public async Task<List<TblAsset>> GetData(FilterModel filter = null)
        {
            try
            {
                string userCondition = "";
                // WHERE 1=1 lets Condition append every clause with a leading AND, whether or not
                // another clause came before it.
                string conditions = $"WHERE 1=1 ";
                var qry = new List<TblAsset>();
                var parameters = new List<object>();

                // Condition appends to parameters in the same order as its ? placeholders, so this
                // list must reach QueryAsync in that order.
                conditions = await Condition(parameters, filter, conditions);
                // LEFT JOINs keep assets whose foreign IDs match no lookup row; their joined name
                // columns come back null. sqlite-net maps result columns onto TblAsset properties
                // by name, so a joined column is kept only if TblAsset has a property with that
                // name.
                userCondition = $@"SELECT TblAsset.*, TblLocation.LocationID, TblLocation.LocationName, TblBranch.BranchID, TblBranch.BranchName, TblBranchArea.BranchAreaName, TblAssetType.AssetTypeName,
                           TblSupplier.CompanyName AS SupplierName, TblAssetCondition.AssetConditionName
                           FROM TblAsset
                           LEFT JOIN TblLocation ON TblAsset.LocationID = TblLocation.LocationID
                           LEFT JOIN TblBranch ON TblAsset.BranchID = TblBranch.BranchID
                           LEFT JOIN TblBranchArea ON TblAsset.BranchAreaID = TblBranchArea.BranchAreaID
                           LEFT JOIN TblAssetType ON TblAsset.AssetTypeID = TblAssetType.AssetTypeID
                           LEFT JOIN TblSupplier ON TblAsset.SupplierID = TblSupplier.SupplierID
                           LEFT JOIN TblAssetCondition ON TblAsset.AssetConditionID = TblAssetCondition.AssetConditionID
                           {conditions}
                           ORDER BY TblAsset.AssetID DESC ";
                   
                qry = await _db.QueryAsync<TblAsset>(userCondition, parameters.ToArray());
                if (filter != null)
                {

                    if (filter.DateTimeFrom != null)
                    {
                        if (filter.DateTimeTo != null)
                        {
                            // A DateTime whose Year is 1 is the type's default value. The date
                            // range therefore applies only when both dates are set and
                            // DateTimeFrom is not the default.
                            if (filter.DateTimeFrom.Value.Year > 1)
                            {
                                if (filter.DateTimeTo.Value.Year == 1)
                                {
                                    // A default DateTimeTo is replaced by today on the caller's
                                    // own filter object, so the change is still visible after the
                                    // call.
                                    filter.DateTimeTo = DateTime.Today;
                                }

                                var dateFrom = filter.DateTimeFrom.Value.Date;
                                // The end bound is the last tick of the To day: a To of day D, at
                                // any hour, becomes D 23:59:59.9999999. Rows whose DC falls at any
                                // time on that day are kept.
                                var dateTo = filter.DateTimeTo.Value.Date.AddDays(1).AddTicks(-1);
                              

                                // The date filter runs before Skip/Take, so OffSet and PageSize
                                // count only rows inside the range. For example, OffSet 20 with
                                // PageSize 10 returns the 21st to 30th matching rows in descending
                                // AssetID order.
                                qry = qry.Where(a => a.DC >= dateFrom && a.DC <= dateTo)
                                                 .Skip(filter.OffSet)
                                                         .Take(filter.PageSize)
                                                         .ToList();


                                Console.WriteLine($"Date From: {dateFrom} Date To: {dateTo}");
                                Console.WriteLine("Count: " + qry.Count());
                            
                            }
                            else
                            {
                                // Without a usable date range, only paging is applied.
                                qry = qry.Skip(filter.OffSet)
                                                        .Take(filter.PageSize)
                                                        .ToList();
                            }
                        }
                        else
                        {
                            qry = qry.Skip(filter.OffSet)
                                                    .Take(filter.PageSize)
                                                    .ToList();
                        }
                    }
                    else
                    {
                        qry = qry.Skip(filter.OffSet)
                                                .Take(filter.PageSize)
                                                 .ToList();
                    }


                }
                return qry;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(GetType().Name + " DatabaseHelper Ex: " + ex.Message);

            }
            // After a failure an empty list is returned, never null.
            return new List<TblAsset>();
        }

        /// <summary>
        /// Builds the filter clauses for GetData. A non-empty WildCardKeyWord excludes all other
        /// filters; otherwise LocationID, BranchID and Description are each added when set. Every
        /// clause starts with AND and ends with a space, so it appends directly to "WHERE 1=1 ".
        /// The result is wrapped in a completed Task, so awaiting it does no asynchronous work.
        /// </summary>
        public Task<string> Condition(List<object> parameters, FilterModel filter, string userCondition)
        {

            if (filter != null)
            {
                if (!string.IsNullOrEmpty(filter.WildCardKeyWord))
                {
                    // The keyword is tested against both the lowercased TrackingID and the
                    // lowercased AssetDescription, and both placeholders get the same %keyword%
                    // value.
                    userCondition += "AND (LOWER(TblAsset.TrackingID) LIKE ? OR LOWER(TblAsset.AssetDescription) LIKE ? ) ";
                    parameters.Add($"%{filter.WildCardKeyWord}%");
                    parameters.Add($"%{filter.WildCardKeyWord}%");
                }
                else
                {
                    // A LocationID or BranchID of 0 means no filter on that column.
                    if (filter.LocationID != 0)
                    {
                        userCondition += "AND TblAsset.LocationID = ? ";
                        parameters.Add(filter.LocationID);
                    }
                    // BranchID is applied only together with a non-zero LocationID; when
                    // LocationID is 0, a set BranchID is ignored.
                    if (filter.LocationID != 0 && filter.BranchID != 0)
                    {
                        userCondition += "AND TblAsset.BranchID = ? ";
                        parameters.Add(filter.BranchID);
                    }
                    if (!string.IsNullOrWhiteSpace(filter.Description))
                    {
                        // Description is matched with LIKE against the raw column as %text%, which
                        // SQLite compares without regard to ASCII case by default.
                        userCondition += "AND TblAsset.AssetDescription LIKE ? ";
                        parameters.Add($"%{filter.Description}%");
                    }
                }

            }
            return Task.FromResult(userCondition);
        }

        /// <summary>
        /// Counts assets for the same kind of filter GetData uses. It loads every matching TblAsset
        /// row, without joins, and counts the list after the date filter. There is no try/catch, so
        /// database errors reach the caller, and a null filter returns 0 rather than the total.
        /// </summary>
        public async Task<int> CountAssetsFiltered(FilterModel filter)
        {
            string userCondition = "";
            List<object> parameters = new List<object>();
            if (filter != null)
            {
                if (!string.IsNullOrEmpty(filter.WildCardKeyWord))
                {
                    userCondition += "AND (LOWER(TblAsset.TrackingID) LIKE ? OR LOWER(TblAsset.AssetDescription) LIKE ? ) ";
                    parameters.Add($"%{filter.WildCardKeyWord}%");
                    parameters.Add($"%{filter.WildCardKeyWord}%");
                }
                else
                {
                    if (filter.LocationID != 0)
                    {
                        userCondition += "AND TblAsset.LocationID = ? ";
                        parameters.Add(filter.LocationID);
                    }
                    // Here BranchID is added whenever it is non-zero, with no LocationID check.
                    if (filter.BranchID != 0)
                    {
                        userCondition += "AND TblAsset.BranchID = ? ";
                        parameters.Add(filter.BranchID);
                    }
                    if (!string.IsNullOrWhiteSpace(filter.Description))
                    {
                        userCondition += "AND TblAsset.AssetDescription LIKE ? ";
                        parameters.Add($"%{filter.Description}%");
                    }
                }
                var qry = $@"SELECT * FROM TblAsset WHERE 1=1 " + userCondition;
               
                var _return = await _db.QueryAsync<TblAsset>(qry, parameters.ToArray());

                // The date range follows the same rule as GetData: both dates must be set and From
                // must not be the default, and a default To becomes today on the filter object.
                if (filter.DateTimeFrom != null)
                {
                    if (filter.DateTimeTo != null)
                    {
                        if (filter.DateTimeFrom.Value.Year > 1)
                        {
                            if (filter.DateTimeTo.Value.Year == 1)
                            {
                                filter.DateTimeTo = DateTime.Today;
                            }
                            // The upper bound is strictly before midnight after the To day, which
                            // keeps the same rows as GetData's last-tick bound.
                            _return = _return.Where(a => a.DC >= filter.DateTimeFrom.Value.Date && a.DC < filter.DateTimeTo.Value.Date.AddDays(1)).ToList();
                        }
                    }
                }
                // The count covers all matches; no paging applies here.
                return _return.Count;
            }

            return 0;
        }
            

        /// <summary>
        /// Returns every asset with its joined names, or only those at one location when loc is
        /// given. There is no ORDER BY, so rows come back in whatever order SQLite returns them.
        /// </summary>
        public async Task<List<TblAsset>> GetDataForExport(int? loc = null)
        {
            try
            {
                string userCondition = $@"SELECT TblAsset.*, TblLocation.LocationName, TblBranch.BranchName, TblBranchArea.BranchAreaName, TblAssetType.AssetTypeName,
                                 TblSupplier.CompanyName AS SupplierName, TblAssetCondition.AssetConditionName
                                 FROM TblAsset
                                 LEFT JOIN TblLocation ON TblAsset.LocationID = TblLocation.LocationID
                                 LEFT JOIN TblBranch ON TblAsset.BranchID = TblBranch.BranchID
                                 LEFT JOIN TblBranchArea ON TblAsset.BranchAreaID = TblBranchArea.BranchAreaID
                                 LEFT JOIN TblAssetType ON TblAsset.AssetTypeID = TblAssetType.AssetTypeID
                                 LEFT JOIN TblSupplier ON TblAsset.SupplierID = TblSupplier.SupplierID
                                 LEFT JOIN TblAssetCondition ON TblAsset.AssetConditionID = TblAssetCondition.AssetConditionID";

                if (loc != null)
                {
                    // The WHERE clause is added only when a location is given, and loc is bound as
                    // its single parameter. A loc of 0 still filters, on LocationID 0.
                    userCondition += $" WHERE TblAsset.LocationID = ? ";


                    var assets = await _db.QueryAsync<TblAsset>(userCondition, loc);

                    return assets;
                }
                else
                {
                    var assets = await _db.QueryAsync<TblAsset>(userCondition);
                    return assets;
                }

            }
            catch (Exception ex)
            {
                Toaster.ShowToast(GetType().Name + " DatabaseHelper Ex: " + ex.Message);

            }

            return new List<TblAsset>();

        }

        /// <summary>
        /// Loads the given assets with their joined names, highest AssetID first. The int IDs are
        /// joined with commas straight into the IN list, so [3, 7, 12] becomes IN (3,7,12). A null
        /// list makes string.Join throw; that exception is caught and an empty list is returned.
        /// </summary>
        public async Task<List<TblAsset>> GetFilteredAssets(List<int> assetID)
        {
            try
            {
                string userCondition = $@"SELECT TblAsset.*, TblLocation.LocationName, TblBranch.BranchName, TblBranchArea.BranchAreaName, TblAssetType.AssetTypeName,
                                 TblSupplier.CompanyName AS SupplierName, TblAssetCondition.AssetConditionName
                                 FROM TblAsset
                                 LEFT JOIN TblLocation ON TblAsset.LocationID = TblLocation.LocationID
                                 LEFT JOIN TblBranch ON TblAsset.BranchID = TblBranch.BranchID
                                 LEFT JOIN TblBranchArea ON TblAsset.BranchAreaID = TblBranchArea.BranchAreaID
                                 LEFT JOIN TblAssetType ON TblAsset.AssetTypeID = TblAssetType.AssetTypeID
                                 LEFT JOIN TblSupplier ON TblAsset.SupplierID = TblSupplier.SupplierID
                                 LEFT JOIN TblAssetCondition ON TblAsset.AssetConditionID = TblAssetCondition.AssetConditionID
                                 WHERE TblAsset.AssetID IN ({string.Join(",", assetID)})
                                 ORDER BY TblAsset.AssetID DESC";
                   
                   
                var assetList = await _db.QueryAsync<TblAsset>(userCondition);

                return assetList;

            }
            catch (Exception ex)
            {
                Toaster.ShowToast(GetType().Name + " DatabaseHelper Ex: " + ex.Message);

            }

            return new List<TblAsset>();

        }

        public async Task<TblAsset> NewAssetIfUnregistered(string _trackingID)
        {
            try
            {

                // Compares both sides lowercased; unlike IsAssetExist, spaces are not removed.
                bool _return = await _db.Table<TblAsset>().Where(c => c.TrackingID.ToLower() == _trackingID.ToLower()).CountAsync() > 0;
                if (!_return)
                {
                     // The returned asset is new and unsaved, and carries only the given
                     // TrackingID. Null is returned when a match exists or when the check fails.
                     return new TblAsset { TrackingID = _trackingID };
                }


            }
            catch (Exception ex)
            {
                Toaster.ShowToast(GetType().Name + " DatabaseHelper Ex: " + ex.Message);

            }
            return null;
        }

        /// <summary>
        /// Looks up one asset by TrackingID using =, with no lowercasing or space removal, and
        /// joins in location, branch, area and type names. LIMIT 1 keeps the first match.
        /// </summary>
        public async Task<TblAsset> FindAssetDetailsByTrackingID(string _trackingID)
        {
            try
            {
                string userCondition = $@"SELECT TblAsset.*, TblLocation.LocationName, TblBranch.BranchName, TblBranchArea.BranchAreaName, TblAssetType.AssetTypeName
                               FROM TblAsset
                               LEFT JOIN TblLocation ON TblAsset.LocationID = TblLocation.LocationID
                               LEFT JOIN TblBranch ON TblAsset.BranchID = TblBranch.BranchID
                               LEFT JOIN TblBranchArea ON TblAsset.BranchAreaID = TblBranchArea.BranchAreaID
                               LEFT JOIN TblAssetType ON TblAsset.AssetTypeID = TblAssetType.AssetTypeID
                               WHERE TblAsset.TrackingID = ?
                               LIMIT 1";

                var result = await _db.QueryAsync<TblAsset>(userCondition, _trackingID);
                // When nothing matches, or after an error, a blank TblAsset is returned instead of
                // null. Callers must check its fields, such as AssetID, to tell a hit from a miss.
                var asset = result?.FirstOrDefault() ?? new TblAsset();
                return asset;


            }
            catch (Exception ex)
            {
                Toaster.ShowToast(GetType().Name + " DatabaseHelper Ex: " + ex.Message);

            }
            return new TblAsset();
        }

        public async Task<TblAsset> GetSingleData(int assetID)
        {
            // Returns null when no asset has that ID; errors are not caught.
            var result = await _db.Table<TblAsset>().Where((a) => a.AssetID == assetID).FirstOrDefaultAsync();
            return result;
        }

        public async Task<bool> IsAssetExist(string trackingID)
        {
            try
            {
                // Both sides are lowercased and stripped of spaces before comparing; carriage
                // returns are stripped from the input only. For example, " AB 12\r" becomes "ab12"
                // and matches a stored "Ab 12".
                string normalizedData = trackingID
                .ToLower()          // convert text to lowercase
                .Replace("\r", "")  // remove return carriages
                .Replace(" ", "");  // remove spaces

                var result = await _db.Table<TblAsset>().Where((a) => a.TrackingID.ToLower().Replace(" ", "") == normalizedData).FirstOrDefaultAsync();
                return result != null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);

            }

            // Reached after a null input or a database error. Reporting true means a failed check
            // reads as a duplicate.
            return true;


        }


        public async Task<bool> IsSerialExist(string serialno, int? assetID = null)
        {
            try
            {

                string normalizedData = serialno
                 .ToLower()          // convert text to lowercase
                 .Replace("\r", "")  // remove return carriages
                 .Replace(" ", "");  // remove spaces
                // With a non-zero assetID that asset's own row is skipped, so re-saving an asset
                // does not find its own serial. With null or 0, every asset is checked.
                if (assetID != null && assetID != 0)
                {
                    var result = await _db.Table<TblAsset>()
                                        .Where(a => a.AssetID != assetID &&
                                                    a.SerialNo.ToLower().Replace(" ", "") == normalizedData)
                                        .FirstOrDefaultAsync();
                    return result != null;
                }
                else
                {
                    var result = await _db.Table<TblAsset>().Where(a => a.SerialNo.ToLower().Replace(" ", "") == normalizedData).FirstOrDefaultAsync();
                    return result != null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);

            }


            // Errors report true, as in IsAssetExist.
            return true;


        }


        public async Task<int> GetAssetTypeID(string assetType)
        {
            try
            {
                string normalizedData = assetType
                .ToLower()
                .Replace("\r", "")
                .Replace(" ", "");

                // Compares lowercase, space-free names, so "Lap Top" matches a stored "laptop". A
                // result of 0 means either no match or a failed lookup; the two cannot be told
                // apart.
                var result = await _db.Table<TblAssetType>().FirstOrDefaultAsync((a) => a.AssetTypeName.ToLower().Replace(" ", "") == normalizedData);
                return result?.AssetTypeID ?? 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);

            }

            return 0;

        }

        public async Task<int> GetLocationID(string location)
        {
            try
            {
                string normalizedData = location
                .ToLower()
                .Replace("\r", "")
                .Replace(" ", "");
                // Same normalisation as GetAssetTypeID; 0 means not found or a failed lookup.
                var result = await _db.Table<TblLocation>().FirstOrDefaultAsync(a => a.LocationName.ToLower().Replace(" ", "") == normalizedData);
                return result?.LocationID ?? 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);

            }
            return 0;
        }

        public async Task<int> GetBranchID(string branch, int locationID)
        {
            try
            {
                string normalizedData = branch
                .ToLower()
                .Replace("\r", "")
                .Replace(" ", "");
                // Branch names are matched only inside the given location, so the same branch name
                // under two locations resolves to different IDs.
                var result = await _db.Table<TblBranch>().FirstOrDefaultAsync(a => a.BranchName.ToLower().Replace(" ", "") == normalizedData && a.LocationID == locationID);
                return result?.BranchID ?? 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);

            }
            return 0;
        }

        public async Task<int> GetBranchAreaID(string branch_area, int branchID)
        {
            try
            {
                string normalizedData = branch_area
                .ToLower()
                .Replace("\r", "")
                .Replace(" ", "");
                // Branch areas are matched only within the given branch.
                var result = await _db.Table<TblBranchArea>().FirstOrDefaultAsync(a => a.BranchAreaName.ToLower().Replace(" ", "") == normalizedData && a.BranchID == branchID);
                return result?.BranchAreaID ?? 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);

            }
            return 0;
        }

        public async Task<int> GetSupplierID(string supplier)
        {
            try
            {
                string normalizedData = supplier
                .ToLower()
                .Replace("\r", "")
                .Replace(" ", "");
                // Suppliers are matched on CompanyName.
                var result = await _db.Table<TblSupplier>().FirstOrDefaultAsync(a => a.CompanyName.ToLower().Replace(" ", "") == normalizedData);
                return result?.SupplierID ?? 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);

            }
            return 0;
        }

        public async Task<int> GetConditionID(string condition)
        {
            try
            {
                string normalizedData = condition
                .ToLower()
                .Replace("\r", "")
                .Replace(" ", "");
                // Condition lookup by name; 0 when there is no match or the lookup failed.
                var result = await _db.Table<TblAssetCondition>().FirstOrDefaultAsync(a => a.AssetConditionName.ToLower().Replace(" ", "") == normalizedData);
                return result?.AssetConditionID ?? 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);

            }
            return 0;
        }

        public async Task InsertListData(ObservableCollection<TblAsset> assets)
        {
            try
            {
                // The second argument asks sqlite-net to run the whole batch in one transaction,
                // so a failing row rolls the batch back. No duplicate checks are made here.
                await _db.InsertAllAsync(assets, true);

            }
            catch (Exception ex)
            {
                Toaster.ShowToast(GetType().Name + " DatabaseHelper Ex: " + ex.Message);

            }


        }
        /// <summary>
        /// Inserts one record if no stored TrackingID matches it once both are lowercased and
        /// stripped of spaces. Only the listed fields are copied; DC and DU are set to now and both
        /// user IDs to the logged-in user. Returns true only after an insert.
        /// </summary>
        public async Task<bool> InsertDataFromReader(object obj)
        {
            // These four header fields are reset on the shared log object for this call; Message
            // is set later on each path.
            log.ModuleID = 1;
            log.ModuleName = "AssetList";
            log.Error_Level = 1;
            log.DC = DateTime.Now;

            bool _return = false;
            try
            {
                if (obj != null)
                {

                    // An obj that is not a TblAsset throws InvalidCastException here, which the
                    // catch logs at level 2.
                    TblAsset rec = (TblAsset)obj;
                    TblAsset tosave = new TblAsset()
                    {
                        TrackingID = rec.TrackingID,
                        AssetName = rec.AssetName,
                        AssetDescription = rec.AssetDescription,
                        Brand = rec.Brand,
                        Model = rec.Model,
                        SerialNo = rec.SerialNo,
                        AssetTypeID = rec.AssetTypeID,
                        LocationID = rec.LocationID,
                        BranchID = rec.BranchID,
                        BranchAreaID = rec.BranchAreaID,
                        SupplierID = rec.SupplierID,
                        AssetConditionID = rec.AssetConditionID,
                        DC = DateTime.Now,
                        DU = DateTime.Now,
                        CreatedByID = CurrentUser._CurrentUser.LoggedUserID,
                        UpdatedByID = CurrentUser._CurrentUser.LoggedUserID
                    };


                    var isExist = await _db.Table<TblAsset>().Where(a => a.TrackingID.ToLower().Replace(" ", "") == rec.TrackingID.ToLower().Replace(" ", "")).FirstOrDefaultAsync();
                    if (isExist != null)
                    {
                        log.Message = "TrackingID already exist! not inserted. TrackingID:" + rec.TrackingID;
                        // The jump skips the insert and goes to the shared log write at exitfunc,
                        // leaving _return false.
                        goto exitfunc;
                    }
                    else
                    {
                        await _db.InsertAsync(tosave);
                        log.Message = $"Inserted. AssetID:{tosave.AssetID}. TrackingID:{tosave.TrackingID}";
                        // This path writes its own log entry and returns, so exitfunc is never
                        // reached and the entry is not written twice.
                        await _logger.CreateLog(log);
                        return true;
                    }
                }





            }
            catch (Exception ex)
            {
                log.Error_Level = 2;
                log.Message = "Exception occured:" + ex.Message;

            }

        // Reached after a duplicate, after an exception, or when obj is null. Each of these writes
        // the current log once and returns false.
        exitfunc:
            await _logger.CreateLog(log);
            return _return;
        }

        public async Task<bool> CheckAssetAssignment(int assetId)
        {
            // An asset counts as assigned when at least one of its assignment rows has IsReturn
            // false.
            var isExist = await  _db.Table<TblAssetAssignDetails>().Where(a => a.AssetID == assetId && a.IsReturn == false).FirstOrDefaultAsync();

            return isExist == null ? false : true;
        }
        /// <summary>
        /// Updates the asset when AssetID &gt; 0 and inserts a new one otherwise, returning a
        /// success flag and a message. The message is "Success!", "Does not exist!", the assignment
        /// refusal, or "Already exist!".
        /// </summary>
        public async Task<(bool, string)> CreateOrUpdate(object obj)
        {
            log.ModuleID = 1;
            log.ModuleName = "AssetList";
            log.Error_Level = 1;
            log.DC = DateTime.Now;

            bool _return = false;
            // _msg starts as the duplicate message, so every path that sets no other message
            // returns it, including a null obj, a duplicate insert and an exception.
            string _msg = "Already exist!";
            try
            {
                if (obj != null)
                {

                    TblAsset rec = (TblAsset)obj;

                    TblAsset tosave = new TblAsset()
                    {
                        TrackingID = rec.TrackingID,
                        AssetName = rec.AssetName,
                        AssetDescription = rec.AssetDescription,
                        Brand = rec.Brand,
                        Model = rec.Model,
                        SerialNo = rec.SerialNo,
                        AssetTypeID = rec.AssetTypeID,
                        LocationID = rec.LocationID,
                        BranchID = rec.BranchID,
                        BranchAreaID = rec.BranchAreaID,
                        SupplierID = rec.SupplierID,
                        AssetConditionID = rec.AssetConditionID,
                        DC = DateTime.Now,
                        DU = DateTime.Now,
                        CreatedByID = CurrentUser._CurrentUser.LoggedUserID,
                        UpdatedByID = CurrentUser._CurrentUser.LoggedUserID
                    };




                    if (rec.AssetID > 0)
                    {
                        var isExist = await _db.Table<TblAsset>().Where(a => a.AssetID == rec.AssetID).FirstOrDefaultAsync();
                        if (isExist != null)
                        {
                            //BLOCK UPDATE IF LOCATION, BRANCH, BRANCHAREA IS CHANGED
                            var isAssigned = await CheckAssetAssignment(rec.AssetID);

                            // While the asset is assigned, a change to LocationID, BranchID or
                            // BranchAreaID refuses the whole update. Other fields can still change
                            // as long as those three match the stored row.
                            if (isAssigned)
                            {
                                if (rec.LocationID != isExist.LocationID || rec.BranchID != isExist.BranchID || rec.BranchAreaID != isExist.BranchAreaID)
                                {
                                    _msg = "Cannot update location or branch. Asset is currently assigned to personnel.";

                                    return (false, _msg);
                                }

                            }
                            // Another asset holding the same TrackingID (lowercase, spaces
                            // removed) blocks the update; the asset's own row is excluded by
                            // AssetID.
                            var alreadyExist = await _db.Table<TblAsset>().Where(a => a.TrackingID.ToLower().Replace(" ", "") == rec.TrackingID.ToLower().Replace(" ", "") && a.AssetID != rec.AssetID).FirstOrDefaultAsync();
                            if (alreadyExist != null)
                            {
                                return (_return, _msg);
                            }
                            else
                            {
                                // DC and CreatedByID are taken from rec, not from the stored row,
                                // so the caller must pass them through unchanged. DU and
                                // UpdatedByID are refreshed to now and the current user.
                                tosave.AssetID = rec.AssetID;
                                tosave.DC = rec.DC;
                                tosave.CreatedByID = rec.CreatedByID;
                                // UpdateAsync writes by primary key, so tosave needs AssetID set
                                // before this call.
                                await _db.UpdateAsync(tosave);
                                log.Message = $"Data updated. AssetID:{rec.AssetID}. TrackingID:{tosave.TrackingID}";
                                await _logger.CreateLog(log);
                                return (true, "Success!");
                            }

                        }
                        else
                        {
                            _msg = "Does not exist!";
                            return (_return, _msg);
                        }
                    }
                    else
                    {
                        // A new asset is refused only on a matching TrackingID; SerialNo is not
                        // checked on this path. When a match exists, control falls through to
                        // return (false, "Already exist!").
                        var isExist = await _db.Table<TblAsset>().Where(a => a.TrackingID.ToLower().Replace(" ", "") == rec.TrackingID.ToLower().Replace(" ", "")).FirstOrDefaultAsync();

                        if (isExist == null)
                        {
                            await _db.InsertAsync(tosave);
                            log.Message = $"Inserted. AssetID:{tosave.AssetID}. TrackingID:{tosave.TrackingID}";
                            await _logger.CreateLog(log);
                            return (true, "Success!");
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                // On error the entry is logged at level 2 here, and _msg is returned as it stood.
                log.Error_Level = 2;
                log.Message = "Exception occured:" + ex.Message;
                await _logger.CreateLog(log);

            }
            return (_return, _msg);
        }

        /// <summary>
        /// Imports one record whose location, branch, area, type, supplier and condition arrive as
        /// names and are turned into IDs before saving. Location and branch must resolve or the
        /// record is refused. It then updates (AssetID &gt; 0) or inserts, refusing a duplicate
        /// SerialNo or TrackingID, and returns true only when a row was written.
        /// </summary>
        public async Task<bool> CreateOrUpdateImport(object obj)
        {
            log.ModuleID = 1;
            log.ModuleName = "AssetList";
            log.Error_Level = 1;
            log.DC = DateTime.Now;

            bool _return = false;
            try
            {
                if (obj != null)
                {
                    int branchAreaID = 0;
                    TblAsset rec = (TblAsset)obj;
                    // The lookup also returns 0 after a database error, so such a failure is
                    // logged as "Location not found".
                    var locationID = await GetLocationID(rec.LocationName);
                    if (locationID == 0)
                    {
                        log.Message = "Location not found. Location:" + rec.LocationName + ", TrackingID:" + rec.TrackingID;
                        await _logger.CreateLog(log);
                        return false;
                    }

                    // The branch is searched only within the resolved location.
                    var branchID = await GetBranchID(rec.BranchName, locationID);
                    if (branchID == 0)
                    {
                        log.Message = "Branch not found. Branch:" + rec.BranchName + ", TrackingID:" + rec.TrackingID;
                        await _logger.CreateLog(log);
                        return false;
                    }
                    // A null or empty area name is allowed and leaves BranchAreaID at 0. A
                    // non-empty name that does not resolve refuses the record.
                    if (rec.BranchAreaName?.Length > 0)
                    {
                        branchAreaID = await GetBranchAreaID(rec.BranchAreaName, branchID);
                        if (branchAreaID == 0)
                        {
                            log.Message = "Branch area not found. BranchArea:" + rec.BranchAreaName + ", TrackingID:" + rec.TrackingID;
                            await _logger.CreateLog(log);
                            return false;
                        }
                    }
                    // The resolved IDs are written back onto the caller's record as well as being
                    // copied into tosave.
                    rec.LocationID = locationID;
                    rec.BranchID = branchID;
                    rec.BranchAreaID = branchAreaID;
                    // Unlike location and branch, an unknown type, supplier or condition name does
                    // not refuse the record; it is saved with ID 0.
                    var getAssetType = await GetAssetTypeID(rec.AssetTypeName);
                    var getSupplier = await GetSupplierID(rec.SupplierName);
                    var getAssetCondition = await GetConditionID(rec.AssetConditionName);

                    TblAsset tosave = new TblAsset()
                    {
                        TrackingID = rec.TrackingID,
                        AssetName = rec.AssetName,
                        AssetDescription = rec.AssetDescription,
                        Brand = rec.Brand,
                        Model = rec.Model,
                        SerialNo = rec.SerialNo,
                        AssetTypeID = getAssetType,
                        LocationID = rec.LocationID,
                        BranchID = rec.BranchID,
                        BranchAreaID = rec.BranchAreaID,
                        SupplierID = getSupplier,
                        AssetConditionID = getAssetCondition,
                        DC = DateTime.Now,
                        DU = DateTime.Now,
                        CreatedByID = CurrentUser._CurrentUser.LoggedUserID,
                        UpdatedByID = CurrentUser._CurrentUser.LoggedUserID
                    };




                    if (rec.AssetID > 0)
                    {
                        var isExist = await _db.Table<TblAsset>().FirstOrDefaultAsync(a => a.AssetID == rec.AssetID);
                        if (isExist != null)
                        {
                            // SerialNo is read without a null check, so a null SerialNo throws;
                            // the catch logs that at level 2 and the method returns false. An
                            // empty serial skips the duplicate check.
                            if (tosave.SerialNo.Length > 0)
                            {
                                // Another asset with the same lowercase, space-free serial blocks
                                // the update.
                                var dupSerialNo = await _db.Table<TblAsset>()
                                       .FirstOrDefaultAsync(a => a.SerialNo.ToLower().Replace(" ", "") == tosave.SerialNo.ToLower().Replace(" ", "") && a.AssetID != rec.AssetID);

                                if (dupSerialNo != null)
                                {

                                    log.Message = $"SerialNo already exist! AssetID:{rec.AssetID}. TrackingID: {tosave.TrackingID}, SerialNo:{tosave.SerialNo}";
                                    await _logger.CreateLog(log);
                                    return false;
                                }
                            }

                            var alreadyExist = await _db.Table<TblAsset>()
                                 .FirstOrDefaultAsync(a => a.TrackingID.ToLower().Replace(" ", "") == tosave.TrackingID.ToLower().Replace(" ", "") && a.AssetID != rec.AssetID);

                            if (alreadyExist == null)
                            {
                                // Unlike CreateOrUpdate, DC and CreatedByID come from the stored
                                // row rather than the incoming record.
                                tosave.AssetID = isExist.AssetID;
                                tosave.DC = isExist.DC;
                                tosave.CreatedByID = isExist.CreatedByID;
                                await _db.UpdateAsync(tosave);
                                log.Message = $"Data updated. AssetID:{rec.AssetID}. TrackingID: {tosave.TrackingID}";
                                await _logger.CreateLog(log);
                                return true;
                            }
                            else
                            {
                                log.Message = "TrackingID already exist, not updated. TrackingID:" + rec.TrackingID + ".";
                                // The jump to exitresult writes this message once and returns
                                // false.
                                goto exitresult;
                            }


                        }
                        else
                        {
                            log.Message = $"No record were found for update. AssetID:{rec.AssetID}. TrackingID: {tosave.TrackingID}";
                            goto exitresult;
                        }
                    }
                    else
                    {
                        if (tosave.SerialNo.Length > 0)
                        {
                            // For inserts every stored serial counts, since there is no own row to
                            // exclude.
                            var isExist = await _db.Table<TblAsset>()
                                .FirstOrDefaultAsync(a => a.SerialNo.ToLower().Replace(" ", "") == tosave.SerialNo.ToLower().Replace(" ", ""));
                            if (isExist != null)
                            {
                                log.Message = "SerialNo already exist! TrackingID: " + tosave.TrackingID + ", SerialNo:" + tosave.SerialNo;
                                await _logger.CreateLog(log);
                                return false;
                            }
                        }


                        // A stored row with the same normalised TrackingID blocks the insert.
                        var cnt = await _db.Table<TblAsset>()
                                .FirstOrDefaultAsync(a => a.TrackingID.ToLower().Replace(" ", "") == tosave.TrackingID.ToLower().Replace(" ", ""));


                        if (cnt == null)
                        {
                            await _db.InsertAsync(tosave);
                            log.Message = $"Inserted. AssetID:{tosave.AssetID}, TrackingID: {tosave.TrackingID}";
                            await _logger.CreateLog(log);
                            return true;
                        }
                        else
                        {
                            log.Message = "TrackingID already exist! not inserted. TrackingID:" + rec.TrackingID + ".";
                            goto exitresult;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                log.Error_Level = 2;
                log.Message = "Exception occured: " + ex.Message;

            }
        // Shared exit for the duplicate-TrackingID, missing-record and exception paths, and for a
        // null obj. The log is written once and _return is still false.
        exitresult:
            await _logger.CreateLog(log);
            return _return;
        }
        /// <summary>
        /// Deletes one asset unless it has an assignment row with IsReturn false. Returns true only
        /// when a row was removed; a refused delete, a missing ID and an exception each return
        /// false and write one log entry.
        /// </summary>
        public async Task<bool> DeleteData(int assetID)
        {
            log.ModuleID = 1;
            log.ModuleName = "AssetList";
            log.Error_Level = 1;
            log.DC = DateTime.Now;
            var _return = false;
            try
            {
                var cnt = await _db.Table<TblAssetAssignDetails>().Where(a => a.AssetID == assetID  && a.IsReturn == false).CountAsync();
                if (cnt > 0)
                {
                    log.Error_Level = 1;
                    log.Message = $"Cannot delete asset AssetID: {assetID}. Reason: Currently assigned.";
                    await _logger.CreateLog(log);
                    return _return;
                }
                // DeleteAsync returns the number of rows removed; 0 means no asset had this ID.
                var res = await _db.Table<TblAsset>().Where(a => a.AssetID == assetID).DeleteAsync();

                if (res > 0)
                {
                    log.Error_Level = 1;
                    log.Message = $"Deleted asset AssetID: {assetID}";
                    await _logger.CreateLog(log);
                    return true;
                }
                else
                {
                    // This message is written by the log call after the catch.
                    log.Message = $"No record were found for deletion. AssetID.: {assetID}";
                }


            }
            catch (Exception ex)
            {
                log.Error_Level = 2;
                log.Message = $"Exception occured while deleting AssetID:{assetID}. Error:{ex.Message}";

            }
            await _logger.CreateLog(log);
            return _return;
        }

        
    }
}
