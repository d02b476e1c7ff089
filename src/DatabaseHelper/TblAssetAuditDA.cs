/*
 * Stores and reads asset audit header rows in a local SQLite database. It counts audits, pages
 * through searches joined to user, location, branch and branch-area names, and fetches rows for
 * export. It turns imported names into IDs, creates or updates audits, and deletes an audit
 * together with its detail rows. Each instance opens its own connection and reuses one log object
 * across CreateOrUpdate, CreateOrUpdateImport and DeleteData. Most methods catch their own
 * exceptions, show a toast or write to the console, and return a default such as 0, false or an
 * empty list.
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
    public class TblAssetAuditDA : ITblAssetAuditDA
    {
        ILogsDA _logger = DependencyService.Get<ILogsDA>();
        /// <summary>
        /// A single log entry shared by the logging methods; each one resets module, level and
        /// timestamp at its start and then fills in Message before saving it.
        /// </summary>
        TblLogs log = new TblLogs();

        /// <summary>
        /// Used only when an audit is closed, so that its detail rows are written through the
        /// details layer.
        /// </summary>
        ITblAssetAuditDetailsDA _detailsDA = DependencyService.Get<ITblAssetAuditDetailsDA>();
        /// <summary>
        /// The second argument is sqlite-net's storeDateTimeAsTicks, so DateTime columns such as DC
        /// and DU are stored as tick counts.
        /// </summary>
        private readonly SQLiteAsyncConnection _db = new SQLiteAsyncConnection(App.DatabaseLocation, true);

        public TblAssetAuditDA()
        {
            // Blocks until the table exists, so every query below can assume it; CreateTableAsync
            // creates a missing table and adds any missing columns.
            _db.CreateTableAsync<TblAssetAudit>().Wait();
        }

        /// <summary>
        /// Caps the table at 10 audits: 9 rows gives false and 10 or more gives true; on an error
        /// it also returns true, so callers act as if the cap were reached.
        /// </summary>
        public async Task<bool> IsLimitReached()
        {
            try
            {
                int limit = 10;
                int count = await _db.Table<TblAssetAudit>().CountAsync();

                return count >= limit;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast("Retrieving limit error" + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Returns 0 on an error, which callers cannot tell apart from an empty table.
        /// </summary>
        public async Task<int> CountData()
        {
            try
            {
                int count = await _db.Table<TblAssetAudit>().CountAsync();

                return count; 
            }
            catch (Exception ex)
            {
                Toaster.ShowToast("Counting error" + ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// The bool is bound as 1 or 0, matching how sqlite-net stores IsOpen, so this counts only
        /// open or only closed audits.
        /// </summary>
        public async Task<int> GetTotalAuditCountByStatus(bool isOpen)
        {
            try
            { 
                string sqlQuery = @"SELECT COUNT(AssetAuditID) 
                               FROM TblAssetAudit 
                               WHERE IsOpen = ?";
                var totalCount = await _db.ExecuteScalarAsync<int>(sqlQuery, isOpen);

                Console.WriteLine(totalCount);
                return totalCount;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(this.GetType().Name + " DatabaseHelper Ex: " + ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Gives the total that matches GetAuditTakers' filter, so a caller can work out page
        /// counts; it does not search BranchAreaName.
        /// </summary>
        public async Task<int> GetTotalAuditorCount(bool _showOpen, string str = null) { 
            try
            {
                // A null str makes str?.ToLower() null, so the pattern becomes "%%" and matches
                // any non-null value; "Main" becomes "%main%" and matches case-insensitively
                // through LOWER.
                string param = "%" + str?.ToLower() + "%";
                // If all three joined names are NULL for a row, every LIKE yields NULL and that
                // row is not counted, even with an empty search.
                string sqlQuery = @"SELECT COUNT(TblAssetAudit.AssetAuditID) 
                                FROM TblAssetAudit
                                LEFT JOIN TblUserAccount ON TblAssetAudit.CreatedByUserAccID = TblUserAccount.UserAccID
                                LEFT JOIN TblLocation ON TblAssetAudit.LocationID = TblLocation.LocationID
                                LEFT JOIN TblBranch ON TblAssetAudit.BranchID = TblBranch.BranchID
                                LEFT JOIN TblBranchArea ON TblAssetAudit.BranchAreaID = TblBranchArea.BranchAreaID
                                WHERE (LOWER(TblUserAccount.Username) LIKE ? OR LOWER(TblLocation.LocationName) LIKE ? OR LOWER(TblBranch.BranchName) LIKE ? ) 
                                AND TblAssetAudit.IsOpen = ? ";
                var totalCount = await _db.ExecuteScalarAsync<int>(sqlQuery, param, param, param, _showOpen);

                Console.WriteLine(totalCount);
                return totalCount;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(this.GetType().Name + " DatabaseHelper Ex: " + ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Returns one page of audits, newest first, using the same filter as GetTotalAuditorCount.
        /// </summary>
        public async Task<List<TblAssetAudit>> GetAuditTakers(bool _showOpen, int pageSize = 10, int offSet = 0, string str = null)
        {
            try
            {
                // Same pattern as in the count query; a null or empty str matches every row that
                // has at least one non-null searched name.
                string param = "%" + str?.ToLower() + "%";
                // The user table is joined twice under two aliases, so creator and last updater
                // names come back as separate columns; sqlite-net fills only the columns that
                // match properties on TblAssetAudit.
                string sqlQuery = @"SELECT TblAssetAudit.*, CreatedByUser.Username AS CreatedByUserName, UpdatedByUser.Username AS UpdatedByUserName,
                                TblLocation.LocationName, TblBranch.BranchName, TblBranchArea.BranchAreaName
                                FROM TblAssetAudit
                                LEFT JOIN TblUserAccount AS CreatedByUser ON TblAssetAudit.CreatedByUserAccID = CreatedByUser.UserAccID
                                LEFT JOIN TblUserAccount AS UpdatedByUser ON TblAssetAudit.UpdatedByUserAccID = UpdatedByUser.UserAccID
                                LEFT JOIN TblLocation ON TblAssetAudit.LocationID = TblLocation.LocationID
                                LEFT JOIN TblBranch ON TblAssetAudit.BranchID = TblBranch.BranchID
                                LEFT JOIN TblBranchArea ON TblAssetAudit.BranchAreaID = TblBranchArea.BranchAreaID
                                WHERE (LOWER(CreatedByUser.Username) LIKE ? OR LOWER(TblLocation.LocationName) LIKE ? OR LOWER(TblBranch.BranchName) LIKE ? ) 
                                AND TblAssetAudit.IsOpen = ?
                                ORDER BY TblAssetAudit.AssetAuditID DESC
                                LIMIT ? OFFSET ?";
                // LIMIT and OFFSET are bound last; with pageSize 10 and offSet 20, rows 21 to 30
                // come back, which is the third page.
                var data = await _db.QueryAsync<TblAssetAudit>(sqlQuery, param, param, param, _showOpen, pageSize, offSet);
                return data;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(this.GetType().Name + " DatabaseHelper Ex: " + ex.Message);
            }
            return new List<TblAssetAudit>();
        }

        /// <summary>
        /// With an ID above zero, this returns that single audit; with 0 or a negative ID, it
        /// returns every audit in no set order.
        /// </summary>
        public async Task<List<TblAssetAudit>> GetDataForExport(int assetauditID = 0)
        {
            try
            {
                string param = "";
                if (assetauditID > 0)
                {
                    // The clause is appended after the joins, so it must stay the last part of the
                    // query text.
                    param = "WHERE TblAssetAudit.AssetAuditID = ? ";
                }
                string sqlQuery = @"SELECT TblAssetAudit.*, TblLocation.LocationName, TblBranch.BranchName, TblBranchArea.BranchAreaName
                                FROM TblAssetAudit
                                LEFT JOIN TblUserAccount ON TblAssetAudit.CreatedByUserAccID = TblUserAccount.UserAccID
                                LEFT JOIN TblLocation ON TblAssetAudit.LocationID = TblLocation.LocationID
                                LEFT JOIN TblBranch ON TblAssetAudit.BranchID = TblBranch.BranchID
                                LEFT JOIN TblBranchArea ON TblAssetAudit.BranchAreaID = TblBranchArea.BranchAreaID
                                " + param;
                // The argument array must match the placeholders: one value when the WHERE clause
                // was added, none otherwise.
                var args = assetauditID > 0 ? new object[] { assetauditID } : new object[0];
                var data = await _db.QueryAsync<TblAssetAudit>(sqlQuery, args);
                return data;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(this.GetType().Name + " DatabaseHelper Ex: " + ex.Message);
            }
            return new List<TblAssetAudit>();
        }

        /// <summary>
        /// Returns the audits whose IDs are in the list, newest first, with creator name and
        /// location, branch and area names.
        /// </summary>
        public async Task<List<TblAssetAudit>> GetFilteredAuditTakers(List<int> asset_auditID)
        {
            try
            { 
                // The IDs are ints joined with commas directly into the IN list, so only digits
                // and commas enter the SQL text.
                string sqlQuery = @"SELECT TblAssetAudit.*, TblUserAccount.Username AS CreatedByUserName, TblLocation.LocationName, TblBranch.BranchName, TblBranchArea.BranchAreaName
                                FROM TblAssetAudit
                                LEFT JOIN TblUserAccount ON TblAssetAudit.CreatedByUserAccID = TblUserAccount.UserAccID
                                LEFT JOIN TblLocation ON TblAssetAudit.LocationID = TblLocation.LocationID
                                LEFT JOIN TblBranch ON TblAssetAudit.BranchID = TblBranch.BranchID
                                LEFT JOIN TblBranchArea ON TblAssetAudit.BranchAreaID = TblBranchArea.BranchAreaID
                                WHERE TblAssetAudit.AssetAuditID IN (" + string.Join(",", asset_auditID) + @")
                                ORDER BY TblAssetAudit.AssetAuditID DESC";
                var data = await _db.QueryAsync<TblAssetAudit>(sqlQuery);
                return data;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(this.GetType().Name + " DatabaseHelper Ex: " + ex.Message);
            }
            return new List<TblAssetAudit>();
        }

        /// <summary>
        /// Passing true runs every insert in one transaction, so a failure leaves none of the rows
        /// inserted; the error is only shown as a toast.
        /// </summary>
        public async Task InsertListData(ObservableCollection<TblAssetAudit> auditTakers)
        {
            try
            {
                await _db.InsertAllAsync(auditTakers, true);
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(this.GetType().Name + " DatabaseHelper Ex: " + ex.Message);
            }
        }

        /// <summary>
        /// True only when the audit exists and is still open; a missing audit, a closed audit or an
        /// error all give false.
        /// </summary>
        public async Task<bool> IsAuditorOpen(int asset_auditID)
        {
            try
            {
                var existingItem = await _db.Table<TblAssetAudit>().
                    FirstOrDefaultAsync(a => a.AssetAuditID == asset_auditID && a.IsOpen == true);
                return existingItem != null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Returns 0 when nothing matches or an error occurs; callers use 0 to mean not found.
        /// </summary>
        public async Task<int> GetLocationID(string location) {
            try
            {
                // The input is lowercased and loses carriage returns and spaces, while the stored
                // name loses only spaces. For example, "Main Office\r" and a stored "Main office"
                // both become "mainoffice". A null location throws here, which is caught, so 0 is
                // returned.
                var normalizedData = location.ToLower().Replace("\r", "").Replace(" ", "");
                var rec = await _db.Table<TblLocation>().FirstOrDefaultAsync(a => a.LocationName.ToLower().Replace(" ", "") == normalizedData);
                return rec?.LocationID ?? 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Branch names are matched only within the given location, so a branch with the same name
        /// under another location is not returned.
        /// </summary>
        public async Task<int> GetBranchID(int locationID, string branch) {
            try { 
                var normalizedData = branch.ToLower().Replace("\r", "").Replace(" ", "");
                var rec = await _db.Table<TblBranch>().FirstOrDefaultAsync(a => a.BranchName.ToLower().Replace(" ", "") == normalizedData && a.LocationID == locationID);
                return rec?.BranchID ?? 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Branch areas are matched only within the given branch; the name is normalized the same
        /// way as in GetLocationID.
        /// </summary>
        public async Task<int> GetBranchAreaID(int branchID, string branch_area)
        {
            try
            {
                var normalizedData = branch_area.ToLower().Replace("\r", "").Replace(" ", "");
                var rec = await _db.Table<TblBranchArea>().FirstOrDefaultAsync(a => a.BranchAreaName.ToLower().Replace(" ", "") == normalizedData && a.BranchID == branchID);
                return rec?.BranchAreaID ?? 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Saves an audit from the form and returns a success flag with a message. A positive
        /// AssetAuditID updates an open audit and anything else inserts a new one. obj must be a
        /// TblAssetAudit; any other type throws an InvalidCastException, which is logged as an
        /// error. A null obj returns false without touching the database.
        /// </summary>
        public async Task<(bool, string)> CreateOrUpdate(object obj, int action_type)
        {
            log.ModuleID = (int)EnModule.Auditor;
            log.ModuleName = "Auditor";
            log.Error_Level = (int)EnLog.Information;
            log.DC = DateTime.Now;

            bool _return = false;
            string _msg = "Success!";
            try
            {
                if (obj != null)
                {
                    var rec = (TblAssetAudit)obj;
                    // A fresh record is built from only these fields, so properties not copied
                    // here are not written from the caller's object.
                    var _rec = new TblAssetAudit()
                    {
                        LocationID = rec.LocationID,
                        BranchID = rec.BranchID,
                        BranchAreaID = rec.BranchAreaID,
                        Remarks = rec.Remarks,
                        IsOpen = rec.IsOpen,
                        DU = DateTime.Now,
                        CreatedByUserAccID = CurrentUser._CurrentUser.LoggedUserID,
                        UpdatedByUserAccID = CurrentUser._CurrentUser.LoggedUserID,
                    };
                    // Updates are allowed only for audits that are still open; a closed or missing
                    // ID leaves the row unchanged and returns the "Already closed" message with
                    // nothing logged.
                    if (rec.AssetAuditID > 0)
                    {
                        TblAssetAudit dataExists = await _db.Table<TblAssetAudit>()
                        .FirstOrDefaultAsync(a => a.AssetAuditID == rec.AssetAuditID && a.IsOpen == true);
                        if (dataExists != null)
                        {
                            // Location, branch, area, creation time and creator are taken from the
                            // stored row, so an update can change only Remarks, IsOpen, DU and the
                            // updater.
                            _rec.AssetAuditID = dataExists.AssetAuditID;
                            _rec.LocationID = dataExists.LocationID;
                            _rec.BranchID = dataExists.BranchID;
                            _rec.BranchAreaID = dataExists.BranchAreaID;
                            _rec.DC = dataExists.DC;
                            _rec.CreatedByUserAccID = dataExists.CreatedByUserAccID;

                            await _db.UpdateAsync(_rec);

                            // Closing an audit, meaning IsOpen is false, hands the saved header
                            // and action_type to the details layer; this runs after the header
                            // update.
                            if (rec.IsOpen == false)
                            {
                                await _detailsDA.CreateOrUpdate(_rec, action_type);
                            }

                            log.Message = $"Data updated. AssetAuditID:{rec.AssetAuditID}, Location:{rec.LocationName}, Branch: {rec.BranchName}, Area: {rec.BranchAreaName}";
                            await _logger.CreateLog(log);
                            _return = true;
                        }
                        else { // already closed audit, prevent update
                            _msg = "Already closed or not Found!";
                        }
                    }
                    else
                    {
                        // Insert path; the log message reads _rec.AssetAuditID after the insert.
                        await _db.InsertAsync(_rec);
                        log.Message = $"Inserted. AssetAuditID:{_rec.AssetAuditID}, Location:{rec.LocationName}, Branch: {rec.BranchName}, Area: {rec.BranchAreaName}";
                        await _logger.CreateLog(log);

                        _return = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged at Error level and the caller gets a generic message that
                // points to the logs.
                log.Error_Level = (int)EnLog.Error;
                log.Message = "Exception occured:" + ex.Message;
                _msg = "Error! Check logs.";
                await _logger.CreateLog(log);
            }

            return (_return, _msg);
        }

        /// <summary>
        /// Imports one audit row that carries names instead of IDs. Location, then branch, then an
        /// optional branch area are resolved by name, each scoped to the one before. The first
        /// lookup that fails logs the missing name and returns false. After that, the same
        /// open-only update or insert rules as CreateOrUpdate apply.
        /// </summary>
        public async Task<bool> CreateOrUpdateImport(object obj)
        {
            log.ModuleID = (int)EnModule.Auditor;
            log.ModuleName = "Auditor";
            log.Error_Level = (int)EnLog.Information;
            log.DC = DateTime.Now;

            bool _return = false;
            try
            {
                if (obj != null) 
                {
                    var rec = (TblAssetAudit)obj;
                    var locationID = await GetLocationID(rec.LocationName);
                    if (locationID == 0)
                    {
                        log.Message = "Location not found. Location:" + rec.LocationName;
                        await _logger.CreateLog(log);
                        return false;
                    }

                    var branchID = await GetBranchID(locationID, rec.BranchName);
                    if (branchID == 0)
                    {
                        log.Message = "Branch not found. Branch:" + rec.BranchName + " for Location:" + rec.LocationName ;
                        await _logger.CreateLog(log);
                        return false;
                    }

                    int branchAreaID = 0;
                    // An empty or null area name is allowed and leaves BranchAreaID at 0; a
                    // non-empty name that doesn't resolve rejects the row.
                    if (rec.BranchAreaName?.Length > 0) {
                        branchAreaID = await GetBranchAreaID(branchID, rec.BranchAreaName);
                        if (branchAreaID == 0)
                        {
                            log.Message = "Branch area not found. BranchArea:" + rec.BranchAreaName + " for Branch:" + rec.BranchName + ", Location:" + rec.LocationName;
                            await _logger.CreateLog(log);
                            return false;
                        }
                    }

                    // The resolved IDs are used for inserts; on an update they are overwritten
                    // below with the stored row's values.
                    rec.LocationID = locationID;
                    rec.BranchID = branchID;
                    rec.BranchAreaID = branchAreaID;

                    var _rec = new TblAssetAudit()
                    {
                        LocationID = rec.LocationID,
                        BranchID = rec.BranchID,
                        BranchAreaID = rec.BranchAreaID,
                        Remarks = rec.Remarks,
                        IsOpen = rec.IsOpen,
                        DC = DateTime.Now,
                        DU = DateTime.Now,
                        CreatedByUserAccID = CurrentUser._CurrentUser.LoggedUserID,
                        UpdatedByUserAccID = CurrentUser._CurrentUser.LoggedUserID,
                    };
                    // Unlike CreateOrUpdate, an imported insert also sets DC to the current time.
                    if (rec.AssetAuditID > 0)
                    {
                        TblAssetAudit dataExists = await _db.Table<TblAssetAudit>()
                                .FirstOrDefaultAsync(a => a.AssetAuditID == rec.AssetAuditID && a.IsOpen == true);
                        if (dataExists != null)
                        {
                            _rec.AssetAuditID = dataExists.AssetAuditID;
                            _rec.LocationID = dataExists.LocationID;
                            _rec.BranchID = dataExists.BranchID;
                            _rec.BranchAreaID = dataExists.BranchAreaID;
                            _rec.DC = dataExists.DC;
                            _rec.CreatedByUserAccID = dataExists.CreatedByUserAccID;

                            await _db.UpdateAsync(_rec);

                            if (rec.IsOpen == false)
                            {
                                // Closing through import always uses the ReplaceExisting action
                                // for the details.
                                await _detailsDA.CreateOrUpdate(_rec, (int)EnAction.ReplaceExisting);
                            }

                            log.Message = $"Data updated. AssetAuditID:{rec.AssetAuditID}, Location:{rec.LocationName}, Branch: {rec.BranchName}, Area: {rec.BranchAreaName}";
                            await _logger.CreateLog(log);
                            return true;
                        }
                        else
                        {
                            // This message is not saved here; it reaches the log through the
                            // CreateLog call after the try block, still at Information level.
                            log.Message = $"Already closed or not found. AssetAuditID:{rec.AssetAuditID}, Location:{rec.LocationName}, Branch: {rec.BranchName}, Area: {rec.BranchAreaName}";

                        }
                    }
                    else
                    {
                        await _db.InsertAsync(_rec);
                        log.Message = $"Inserted. AssetAuditID:{_rec.AssetAuditID}, Location:{rec.LocationName}, Branch: {rec.BranchName}, Area: {rec.BranchAreaName}";
                        await _logger.CreateLog(log);

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error_Level = (int)EnLog.Error;
                log.Message = "Exception occured:" + ex.Message;
            }

            // Saves the log for the closed-or-missing case and the exception case; every other
            // path has already logged and returned.
            await _logger.CreateLog(log);
            return _return;
        }


        /// <summary>
        /// Deletes the header first and removes detail rows only if a header was actually deleted.
        /// It returns true only in that case. One log entry is saved at the end for every outcome.
        /// </summary>
        public async Task<bool> DeleteData(int local_id)
        {
            log.ModuleID = (int)EnModule.Auditor;
            log.ModuleName = "Auditor";
            log.Error_Level = (int)EnLog.Information;
            log.DC = DateTime.Now;

            bool _return = false;
            try
            {
                int isHeaderAffected = await _db.Table<TblAssetAudit>().Where(a => a.AssetAuditID == local_id).DeleteAsync();
                if (isHeaderAffected > 0) {
                    // Details are deleted only after the header delete affects a row, so an
                    // unknown ID leaves any detail rows with that ID in place.
                    int isDetailsAffected = await _db.Table<TblAssetAuditDetails>().Where(a => a.AssetAuditID == local_id).DeleteAsync();

                    log.Message = string.Format("Deleted auditor AssetAuditID:{0}.", local_id);
                    _return = true;
                }
                else {
                    log.Message = string.Format("No record were found for deletion. AssetAuditID: {0}", local_id);
                }
            }
            catch (Exception ex)
            {
                log.Error_Level = (int)EnLog.Error;
                log.Message = string.Format("Exception occured while deleting AssetAuditID:{0}. Error:{1}", local_id, ex.Message);
            }

            await _logger.CreateLog(log);
            return _return;
        }
    }
}
