/*
 * Stores and queries the detail rows of asset audits in the local SQLite database through one
 * shared async connection. It counts and pages those rows with a text filter, and lists assets at
 * a location that have no matched row in an audit. It looks up an asset by tracking ID and grades
 * how its location, branch and area match the audit. It also promotes mismatched rows to matches
 * while moving their assets. Read methods show a toast on error and return a default, and the
 * writing methods record their outcome through one shared log object.
 */
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MelvaRix.DatabaseHelper
{
    public class TblAssetAuditDetailsDA : ITblAssetAuditDetailsDA
    {
        /// <summary>
        /// The logger is resolved through Xamarin's DependencyService when the instance is created.
        /// </summary>
        ILogsDA _logger = DependencyService.Get<ILogsDA>();
        /// <summary>
        /// A single log object is shared by CreateOrUpdate, CreateData and DeleteData. Each call
        /// overwrites only the fields it sets, so any other values left from an earlier call stay
        /// on it.
        /// </summary>
        TblLogs log = new TblLogs();
        /// <summary>
        /// The true argument is sqlite-net's storeDateTimeAsTicks flag, so DateTime columns are
        /// stored as ticks.
        /// </summary>
        private readonly SQLiteAsyncConnection _db = new SQLiteAsyncConnection(App.DatabaseLocation, true);
        public TblAssetAuditDetailsDA()
        {
            // The constructor blocks until the table exists, so every method below can query it
            // without checking first.
            Task.Run(() => _db.CreateTableAsync<TblAssetAuditDetails>()).Wait();
        }
        public async Task<bool> IsLimitReached(int audit_id)
        {
            try
            {
                // Ten rows per audit is the cap: 9 existing rows returns false, and 10 or more
                // returns true.
                int maxCount = 10;
                var _x = await _db.Table<TblAssetAuditDetails>().Where(a => a.AssetAuditID == audit_id).CountAsync();
                if (_x >= maxCount) return true;
                else return false;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast("Retrieving limit error" + ex.Message);
            }
            // Reached only after an exception, so a failed count is treated as the limit being
            // reached.
            return true;
        }
        public async Task<int> GetTotalAuditorDetailsCount(int asset_auditID, string str = null)
        {
            try
            {
                // The search text is lower-cased and wrapped as a contains pattern, so "Ab"
                // becomes "%ab%" and null becomes "%%". Even "%%" drops rows whose three compared
                // columns are all NULL, because LIKE on NULL is not true.
                str = "%" + str?.ToLower() + "%";
                string query = @"SELECT COUNT(TblAssetAuditDetails.AssetAuditDetailsID) 
                                FROM TblAssetAuditDetails
                                LEFT JOIN TblAsset ON TblAssetAuditDetails.AssetID = TblAsset.AssetID
                                WHERE TblAssetAuditDetails.AssetAuditID = ?
                                AND (LOWER(TblAsset.TrackingID) LIKE ? OR LOWER(TblAsset.AssetName) LIKE ? OR LOWER(TblAssetAuditDetails.Remarks) LIKE ? )";
                // Arguments bind to the ? marks in order: the audit ID first, then the same
                // pattern for the tracking ID, asset name and remarks.
                return await _db.ExecuteScalarAsync<int>(query, asset_auditID, str, str, str);
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(GetType().Name + " DatabaseHelper Ex: " + ex.Message);
            }
            return 0;
        }

        public async Task<List<TblAssetAuditDetails>> GetData(int asset_auditID, int pageSize = 10, int offSet = 0, string str = null)
        {
            try
            {
                str = "%" + str?.ToLower() + "%";
                // This uses the same filter as GetTotalAuditorDetailsCount, so the count and the
                // pages agree. Joined asset, location, branch and area columns are filled only
                // where TblAssetAuditDetails has properties with matching names.
                string query = @"SELECT TblAssetAuditDetails.*, TblAsset.TrackingID, TblAsset.AssetName, 
                                TblAsset.AssetDescription, TblAsset.LocationID, TblAsset.BranchID, TblAsset.BranchAreaID,
                                TblLocation.LocationName, TblBranch.BranchName, TblBranchArea.BranchAreaName
                                FROM TblAssetAuditDetails
                                LEFT JOIN TblAsset ON TblAssetAuditDetails.AssetID = TblAsset.AssetID
                                LEFT JOIN TblLocation ON TblAsset.LocationID = TblLocation.LocationID
                                LEFT JOIN TblBranch ON TblAsset.BranchID = TblBranch.BranchID
                                LEFT JOIN TblBranchArea ON TblAsset.BranchAreaID = TblBranchArea.BranchAreaID
                                WHERE TblAssetAuditDetails.AssetAuditID = ?
                                AND (LOWER(TblAsset.TrackingID) LIKE ? OR LOWER(TblAsset.AssetName) LIKE ? OR LOWER(TblAssetAuditDetails.Remarks) LIKE ? )
                                ORDER BY AssetAuditDetailsID DESC
                                LIMIT ? OFFSET ?";
                // Rows come newest first. pageSize 10 with offSet 20 gives the 21st to 30th rows,
                // which is the third page.
                return await _db.QueryAsync<TblAssetAuditDetails>(query, asset_auditID, str, str, str, pageSize, offSet);
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(GetType().Name + " DatabaseHelper Ex: " + ex.Message);
            }
            return new List<TblAssetAuditDetails>();
        }

        public async Task<int> GetMissingAssetsTotal(int asset_auditID, int locationID, int branchID, int? branch_areaID)
        {
            try
            {
                // This counts assets at the given location and branch that have no row in this
                // audit with MatchSorter 1. Assets that only have mismatch rows (sorter 2 to 4)
                // therefore still count as missing.
                string query = @"SELECT COUNT(TblAsset.AssetID)
                                FROM TblAsset
                                WHERE NOT EXISTS (
                                    SELECT 1 
                                    FROM TblAssetAuditDetails
                                    WHERE TblAssetAuditDetails.AssetAuditID = ?
                                        AND TblAssetAuditDetails.AssetID = TblAsset.AssetID 
                                        AND TblAssetAuditDetails.MatchSorter = 1
                                )
                                AND TblAsset.LocationID = ? AND TblAsset.BranchID = ? ";
                // A null or non-positive area makes this comparison false, so the area filter and
                // its extra argument are added only for a real area ID.
                if (branch_areaID > 0)
                {
                    query += @"AND TblAsset.BranchAreaID = ? ";
                    return await _db.ExecuteScalarAsync<int>(query, asset_auditID, locationID, branchID, branch_areaID);
                }
                else
                {
                    return await _db.ExecuteScalarAsync<int>(query, asset_auditID, locationID, branchID);
                }
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(GetType().Name + " DatabaseHelper Ex: " + ex.Message);
            }
            return 0;
        }

        public async Task<List<TblAsset>> GetMissingAssets(int asset_auditID, int locationID, int branchID, int? branch_areaID, int pageSize = 10, int offSet = 0)
        {
            try
            {
                // The filter is the same as in GetMissingAssetsTotal, paged and joined with
                // location, branch and area names.
                string query = @"SELECT TblAsset.*, TblLocation.LocationName, TblBranch.BranchName, TblBranchArea.BranchAreaName
                                FROM TblAsset
                                LEFT JOIN TblLocation ON TblAsset.LocationID = TblLocation.LocationID
                                LEFT JOIN TblBranch ON TblAsset.BranchID = TblBranch.BranchID
                                LEFT JOIN TblBranchArea ON TblAsset.BranchAreaID = TblBranchArea.BranchAreaID
                                WHERE NOT EXISTS (
                                    SELECT 1 
                                    FROM TblAssetAuditDetails
                                    WHERE TblAssetAuditDetails.AssetAuditID = ?
                                        AND TblAssetAuditDetails.AssetID = TblAsset.AssetID 
                                        AND TblAssetAuditDetails.MatchSorter = 1
                                )
                                AND TblAsset.LocationID = ? 
                                AND TblAsset.BranchID = ? ";
                if (branch_areaID > 0)
                {
                    // ORDER BY, LIMIT and OFFSET must come after the optional area clause, which
                    // is why each branch appends its own tail.
                    query += @"AND TblAsset.BranchAreaID = ? ORDER BY TblAsset.AssetID DESC LIMIT ? OFFSET ? ";
                    return await _db.QueryAsync<TblAsset>(query, asset_auditID, locationID, branchID, branch_areaID, pageSize, offSet);

                }
                else
                {
                    query += @"ORDER BY TblAsset.AssetID DESC LIMIT ? OFFSET ? ";
                    return await _db.QueryAsync<TblAsset>(query, asset_auditID, locationID, branchID, pageSize, offSet);
                }
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(GetType().Name + " DatabaseHelper Ex: " + ex.Message);
            }
            return new List<TblAsset>();
        }
        public async Task<List<TblAssetAuditDetails>> GetDataForExport(int assetauditID = 0)
        {
            try
            {
                string queryStr = "";
                // An ID of 0 or less leaves out the WHERE clause, so rows from every audit are
                // returned.
                if (assetauditID > 0)
                {
                    queryStr = "WHERE TblAssetAuditDetails.AssetAuditID = ? ";
                }
                string query = "SELECT * FROM TblAssetAuditDetails " + queryStr;
                return await _db.QueryAsync<TblAssetAuditDetails>(query, assetauditID);
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(GetType().Name + " DatabaseHelper Ex: " + ex.Message);
            }
            return new List<TblAssetAuditDetails>();
        }
        public async Task<(int, TblAsset)> FindAssetByTrackingID(int locationID, int branchID, int? branch_areaID, string _trackingID)
        {
            try
            {
                //1 perfect
                //2 different location
                //3 different branch
                //4 different branch area
                int type = 1;
                // This matches the tracking ID case-insensitively across all assets and takes the
                // first hit, wherever that asset is located.
                var obj = await _db.Table<TblAsset>().FirstOrDefaultAsync(c => c.TrackingID.ToLower() == _trackingID.ToLower());
                if (obj != null)
                {
                    // Checks run from location to branch to area, and the first difference sets
                    // the result. For example, a different location gives 2 even if the branch
                    // also differs, and the same location with a different branch gives 3.
                    if (obj.LocationID == locationID)
                    {
                        if (obj.BranchID == branchID)
                        {
                            // The area is compared only when the caller passes a positive area ID;
                            // otherwise a location and branch match stays 1.
                            if (branch_areaID > 0)
                            {
                                if (obj.BranchAreaID != branch_areaID)
                                {
                                    type = 4;
                                }
                            }    
                        }
                        else
                        {
                            type = 3;
                        }
                    }
                    else
                    {
                        type = 2;
                    }
                    return (type, obj);
                }
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(GetType().Name + " DatabaseHelper Ex: " + ex.Message);
            }
            // Returns (0, null) when no asset has this tracking ID or the lookup failed.
            return (0, null);
        }

        public async Task<bool> CreateOrUpdate(object obj, int action_type)
        {
            //action_type (1 perfect, 2 different location, 3 different branch, 4 different branch area )
            log.ModuleID = (int)AnalyticsModules.Audits;
            log.ModuleName = "Audits";
            log.DC = DateTime.Now;
            bool _return = false;
            try
            {
                // obj must be a TblAssetAudit. Any other type throws here, and the exception is
                // caught and logged with level 2 below.
                var auditor = (TblAssetAudit)obj;
                List<TblAssetAuditDetails> _to_match = new List<TblAssetAuditDetails>();
                switch (action_type)
                {
                    case 1:
                        // Type 1 promotes every row of the audit not yet matched, while types 2 to
                        // 4 promote only rows of that mismatch type.
                        _to_match = await _db.Table<TblAssetAuditDetails>().Where(a => a.AssetAuditID == auditor.AssetAuditID && a.MatchSorter != 1).ToListAsync();
                        break;
                    case 2:
                        _to_match = await _db.Table<TblAssetAuditDetails>().Where(a => a.AssetAuditID == auditor.AssetAuditID && a.MatchSorter == 2).ToListAsync();
                        break;
                    case 3:
                        _to_match = await _db.Table<TblAssetAuditDetails>().Where(a => a.AssetAuditID == auditor.AssetAuditID && a.MatchSorter == 3).ToListAsync();
                        break;
                    case 4:
                        _to_match = await _db.Table<TblAssetAuditDetails>().Where(a => a.AssetAuditID == auditor.AssetAuditID && a.MatchSorter == 4).ToListAsync();
                        break;
                    // Any other action type leaves the list empty, so nothing is promoted, but the
                    // delete below still runs.
                    default:
                        break;
                }
                foreach (var audit in _to_match)
                {
                    // Each chosen row is marked matched in memory and written later by
                    // UpdateAllAsync.
                    audit.MatchSorter = 1;
                    audit.Remarks = "Match";
                    var _asset = await _db.Table<TblAsset>().FirstOrDefaultAsync(a => a.AssetID == audit.AssetID);
                    if (_asset != null)
                    {
                        // All three IDs are cleared before the switch, so each type keeps only the
                        // levels it copies. For example, type 3 with audit location 5 and branch 7
                        // leaves the asset at 5, 7, 0, and type 2 leaves branch and area at 0.
                        _asset.LocationID = 0;
                        _asset.BranchID = 0;
                        _asset.BranchAreaID = 0;
                        switch (action_type)
                        {
                            case 2:
                                _asset.LocationID = auditor.LocationID;
                                break;
                            case 3:
                                _asset.LocationID = auditor.LocationID;
                                _asset.BranchID = auditor.BranchID;
                                break;
                            case 4:
                                _asset.LocationID = auditor.LocationID;
                                _asset.BranchID = auditor.BranchID;
                                _asset.BranchAreaID = auditor.BranchAreaID;
                                break;
                            case 1:
                                _asset.LocationID = auditor.LocationID;
                                _asset.BranchID = auditor.BranchID;
                                _asset.BranchAreaID = auditor.BranchAreaID;
                                break;
                        }
                        await _db.UpdateAsync(_asset);
                        // This replaces the shared log field with a new object per moved asset.
                        // The summary written after the loop is stored on whichever object the
                        // field holds at that point.
                        log = new TblLogs { ModuleID = 1, ModuleName = "AssetList", Error_Level = 1, Message = string.Format("Data updated. AssetID:{0}. TrackingID:{1}", _asset.AssetID, _asset.TrackingID) };
                        await _logger.CreateLog(log);
                    }
                    _asset = null;
                }
                // The promoted rows are saved first. The delete then removes every row of this
                // audit still above 1, which includes mismatch types that were not chosen. For
                // example, action 2 promotes the sorter 2 rows and deletes the sorter 3 and 4
                // rows.
                int updated = await _db.UpdateAllAsync(_to_match);
                var deleted = await _db.Table<TblAssetAuditDetails>().DeleteAsync(a => a.AssetAuditID == auditor.AssetAuditID && a.MatchSorter > 1);
                log.ModuleID = (int)AnalyticsModules.Audits;
                log.ModuleName = "Audits";
                log.Error_Level = 1;
                log.Message = string.Format("Data updated. audits:{0}, deleted mismatches:{1},  AssetAuditID:{2}", updated, deleted, auditor.AssetAuditID);
                _return = true;
            }
            catch (Exception ex)
            {
                log.ModuleID = (int)AnalyticsModules.Audits;
                log.ModuleName = "Audits";
                log.Error_Level = 2;
                log.Message = "Exception occured:" + ex.Message;
            }
            // Exactly one summary log is written, with level 1 on success or level 2 on failure,
            // and the return value tells the caller which happened.
            await _logger.CreateLog(log);
            return _return;
        }
        public async Task CreateData(TblAssetAuditDetails auditDetails)
        {
            log.ModuleID = (int)AnalyticsModules.Audits;
            log.ModuleName = "Audits";
            log.DC = DateTime.Now;
            try
            {
                // The log message is built after the insert, so it shows the AssetAuditDetailsID
                // as held on the object once InsertAsync has run.
                await _db.InsertAsync(auditDetails);
                log.Error_Level = 1;
                log.Message = $"Inserted. AssetAuditDetailsID:{auditDetails.AssetAuditDetailsID}, AssetAuditID:{auditDetails.AssetAuditID}, TrackingID: {auditDetails.TrackingID}";
            }
            catch (Exception ex)
            {
                log.Error_Level = 2;
                log.Message = "Exception occured:" + ex.Message;
            }
            // Exceptions are not rethrown, so a caller cannot tell a failed insert from a
            // successful one except through the log.
            await _logger.CreateLog(log);
        }

        public async Task<bool> DeleteData(int local_id)
        {
            log.ModuleID = (int)AnalyticsModules.Audits;
            log.ModuleName = "Audits";
            log.DC = DateTime.Now;
            var _return = false;
            try
            {
                // DeleteAsync returns the number of rows removed. Zero means the ID was not found,
                // which returns false but is still logged at level 1.
                var result = await _db.Table<TblAssetAuditDetails>().Where(a => a.AssetAuditDetailsID == local_id).DeleteAsync();
                if (result > 0)
                {
                    log.Error_Level = 1;
                    log.Message = $"Deleted audit AssetAuditDetailsID:{local_id}.";
                    _return = true;
                }
                else
                {
                    log.Error_Level = 1;
                    log.Message = $"No record were found for deletion. AssetAuditDetailsID.: {local_id}";
                }
            }
            catch (Exception ex)
            {
                log.Error_Level = 2;
                log.Message = $"Exception occured while deleting AssetAuditDetailsID:{local_id}. Error:{ex.Message}";
            }
            await _logger.CreateLog(log);
            return _return;
        }
    }
}
