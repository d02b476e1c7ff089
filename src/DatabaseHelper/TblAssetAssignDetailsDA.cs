/*
 * Reads and writes the asset-assignment detail rows in the app's local SQLite database. Each row
 * is one asset handed out under an assignment, with a flag and a date for its return. On the read
 * side, each paged, case-insensitive search over an assignment's rows or over a location's assets
 * not currently out has a count query with the same filter, so callers can work out page totals.
 * Single-row saves go through CreateOrUpdate, which can close the parent assignment once nothing
 * is left unreturned. CreateOrUpdateImport validates imported rows before saving, and
 * ReturnAssignedAsset marks a whole assignment returned; these write paths report their outcome
 * through the injected log service.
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
    /// <summary>
    /// Methods of one instance share the connection and the log record held in the fields below.
    /// </summary>
    public class TblAssetAssignDetailsDA : ITblAssetAssignDetailsDA
    {
        /// <summary>
        /// Resolved through the Xamarin.Forms DependencyService when the instance is built; every
        /// logged outcome below goes through it.
        /// </summary>
        private ILogsDA _logger = DependencyService.Get<ILogsDA>();
        /// <summary>
        /// Shared, mutable log entry. CreateOrUpdate and CreateOrUpdateImport fill in its fields in
        /// place and pass it to the logger, while ReturnAssignedAsset replaces it with a new
        /// object. A field that a call does not set keeps the value left by the previous call.
        /// </summary>
        private TblLogs log = new TblLogs();
        /// <summary>
        /// Opened on App.DatabaseLocation when the instance is created; every query below runs on
        /// it.
        /// </summary>
        private readonly SQLiteAsyncConnection _db = new SQLiteAsyncConnection(App.DatabaseLocation);
        public TblAssetAssignDetailsDA()
        {
            // Blocks the constructor until the table exists, so every method can assume
            // TblAssetAssignDetails is there; sqlite-net leaves an existing table and its rows in
            // place.
            _db.CreateTableAsync<TblAssetAssignDetails>().Wait();
        }

        /// <summary>
        /// Counts every detail row of the assignment, returned ones included, and reports true once
        /// the count reaches 10. For example, 9 rows give false and 10 give true. A failed query
        /// shows a toast and also returns true, so the caller treats the limit as reached.
        /// </summary>
        public async Task<bool> IsLimitReached(int _assignee_id)
        {
            try
            {
                var limit = 10;
                var total = await _db.Table<TblAssetAssignDetails>().Where(a => a.AssetAssignID == _assignee_id).CountAsync();
                if (total >= limit)
                    return true;
                else
                    return false;

            }
            catch (Exception ex)
            {
                Toaster.ShowToast($"Retrieving limit error" + ex.Message);
            }
            return true;
        }
        /// <summary>
        /// Returns the personnel row's LocationID, or 0 when no personnel row has that ID. There is
        /// no catch here, so query errors reach the caller.
        /// </summary>
        public async Task<int> GetAssigneeLocationID(int personnelID)
        {
            var personnel = await _db.Table<TblPersonnel>().FirstOrDefaultAsync(a => a.PersonnelID == personnelID);
            return personnel?.LocationID ?? 0;
        }
        public async Task<int> GetTotalAssigneeDetailsCount(int assetAssignID, string? str = null)
        {
            try
            {
                // A null search gives the pattern "%%", and a term such as "Laptop" gives
                // "%laptop%". Both sides are lower-cased, so the match ignores case. A row whose
                // four searched columns are all NULL fails every LIKE and is left out even with no
                // search term.
                var searchParam = "%" + str?.ToLower() + "%";
                string commandText = @"SELECT COUNT(TblAssetAssignDetails.AssetAssignDetailsID) 
                                FROM TblAssetAssignDetails 
                                LEFT JOIN TblAsset ON TblAssetAssignDetails.AssetID = TblAsset.AssetID
                                WHERE TblAssetAssignDetails.AssetAssignID = ?
                                AND (LOWER(TblAssetAssignDetails.Remarks) LIKE ? OR LOWER(TblAssetAssignDetails.ReturnRemarks) LIKE ? OR LOWER(TblAsset.TrackingID) LIKE ? OR LOWER(TblAsset.AssetName) LIKE ?)";
                // Arguments bind to the ? marks in order: the assignment ID first, then the same
                // pattern four times. Keep this filter the same as in GetAssigneeDetails so the
                // total matches the rows the pages return.
                var total = await _db.ExecuteScalarAsync<int>(commandText, assetAssignID, searchParam, searchParam, searchParam, searchParam);
                Console.WriteLine(total);
                return total;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast($"{this.GetType().Name} DatabaseHelper Ex: " + ex.Message);
            }
            // Reached only after a failure shown as a toast, so a caller sees the same 0 as for an
            // assignment with no matching rows.
            return 0;
        }
        public async Task<List<TblAssetAssignDetails>> GetAssigneeDetails(int assetAssignID, int pageSize = 10, int offSet = 0, string? str = null)
        {
            try
            {
                // Same pattern rule as in the count query: null searches everything, other terms
                // are lower-cased and wrapped in %.
                var searchParam = "%" + str?.ToLower() + "%";
                // Adds the asset's TrackingID and AssetName, and the asset's location name as
                // AssetLocation, to the detail columns. sqlite-net fills the properties whose
                // names match these column names.
                string commandText = @"SELECT TblAssetAssignDetails.*, TblAsset.TrackingID, TblAsset.AssetName, TblLocation.LocationName AS AssetLocation
                                 FROM TblAssetAssignDetails
                                 LEFT JOIN TblAsset ON TblAssetAssignDetails.AssetID = TblAsset.AssetID
                                 LEFT JOIN TblLocation ON TblAsset.LocationID = TblLocation.LocationID
                                 WHERE TblAssetAssignDetails.AssetAssignID = ?
                                 AND (LOWER(TblAssetAssignDetails.Remarks) LIKE ? OR LOWER(TblAssetAssignDetails.ReturnRemarks) LIKE ? OR LOWER(TblAsset.TrackingID) LIKE ? OR LOWER(TblAsset.AssetName) LIKE ? )
                                 ORDER BY TblAssetAssignDetails.AssetAssignDetailsID DESC
                                 LIMIT ? OFFSET ?";
                // Newest rows come first. OFFSET counts rows, not pages, so page 3 with pageSize
                // 10 needs offSet 20 and returns rows 21 to 30.
                var assigneeDetailsList = await _db.QueryAsync<TblAssetAssignDetails>(commandText, assetAssignID, searchParam, searchParam, searchParam, searchParam, pageSize, offSet);
                return assigneeDetailsList;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast($"{this.GetType().Name} DatabaseHelper Ex: " + ex.Message);
            }
            return new List<TblAssetAssignDetails>();
        }
        public async Task<List<TblAssetAssignDetails>> GetDataForExport(int assetassignID = 0)
        {
            try
            {
                // An ID of 0 or below leaves the WHERE clause out and exports the detail rows of
                // every assignment.
                string where = "";
                if (assetassignID > 0)
                {
                    where = "WHERE TblAssetAssignDetails.AssetAssignID = ? ";
                }
                string commandText = @"SELECT TblAssetAssignDetails.*, TblAsset.TrackingID, TblAsset.AssetName
                                 FROM TblAssetAssignDetails
                                 LEFT JOIN TblAsset ON TblAssetAssignDetails.AssetID = TblAsset.AssetID
                                 " + where;
                // The argument array must match the placeholders: one ID when the WHERE clause was
                // added, none otherwise.
                var args = assetassignID > 0 ? new object[] { assetassignID } : new object[0];
                var assigneeDetailsList = await _db.QueryAsync<TblAssetAssignDetails>(commandText, args);
                return assigneeDetailsList;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast($"{this.GetType().Name} DatabaseHelper Ex: " + ex.Message);
            }
            return new List<TblAssetAssignDetails>();
        }
        public async Task<int> GetTotalUnAssignedAssetsCount(int locationID, string? str = null)
        {
            try
            {
                var searchParam = "%" + str?.ToLower() + "%";
                // An asset counts as unassigned when no detail row for it is still unreturned, so
                // an asset that was handed out and later returned is available again. Unlike the
                // detail queries, this search also covers AssetDescription.
                string commandText = @"SELECT COUNT(TblAsset.AssetID) 
                                FROM TblAsset
                                WHERE TblAsset.LocationID = ?
                                AND (LOWER(TblAsset.TrackingID) LIKE ? OR LOWER(TblAsset.AssetName) LIKE ? OR LOWER(TblAsset.AssetDescription) LIKE ? )
                                AND TblAsset.AssetID NOT IN (SELECT AssetID FROM TblAssetAssignDetails WHERE IsReturn = False)";
                // Arguments bind in order as location, then the pattern three times. Keep this
                // filter in step with GetUnAssignedAssets, which pages through the same set of
                // assets.
                var total = await _db.ExecuteScalarAsync<int>(commandText, locationID, searchParam, searchParam, searchParam);
                return total;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast($"{this.GetType().Name} DatabaseHelper Ex: " + ex.Message);
            }
            return 0;
        }
        public async Task<List<TblAsset>> GetUnAssignedAssets(int locationID, int pageSize = 10, int offSet = 0, string? str = null)
        {
            try
            {
                var searchParam = "%" + str?.ToLower() + "%";
                // Ordered by AssetID ascending, so successive offSet values give pages that do not
                // overlap while the data stays unchanged.
                string commandText = @"SELECT TblAsset.*, TblLocation.LocationName
                                FROM TblAsset
                                LEFT JOIN TblLocation ON TblAsset.LocationID = TblLocation.LocationID
                                WHERE TblAsset.LocationID = ? 
                                AND TblAsset.AssetID NOT IN (SELECT AssetID FROM TblAssetAssignDetails WHERE IsReturn = False)
                                AND (LOWER(TblAsset.TrackingID) LIKE ? OR LOWER(TblAsset.AssetName) LIKE ? OR LOWER(TblAsset.AssetDescription) LIKE ? )
                                ORDER BY TblAsset.AssetID
                                LIMIT ? OFFSET ?";
                // Argument order follows the placeholders: location, three patterns, then pageSize
                // and offSet.
                var unassignedList = await _db.QueryAsync<TblAsset>(commandText, locationID, searchParam, searchParam, searchParam, pageSize, offSet);
                return unassignedList;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast($"{this.GetType().Name} DatabaseHelper Ex: " + ex.Message);
            }
            return new List<TblAsset>();
        }
        public async Task<TblAsset> FindAssetByTrackingID(string _trackingID, int locationID)
        {
            try
            {
                // Exact match on TrackingID with no LIKE pattern, limited to one location, so the
                // same tracking ID at another location is not found.
                string commandText = @"SELECT TblAsset.*, TblLocation.LocationName
                                FROM TblAsset
                                LEFT JOIN TblLocation ON TblAsset.LocationID = TblLocation.LocationID
                                WHERE TblAsset.TrackingID = ? AND TblAsset.LocationID = ?
                                LIMIT 1";
                // FindWithQueryAsync yields null when no row matches. A failure is written only to
                // the console, and the method then also returns null.
                var asset = await _db.FindWithQueryAsync<TblAsset>(commandText, _trackingID, locationID);
                return asset;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{this.GetType().Name} : " + ex.Message);
            }
            return null;
        }
        public async Task<bool> AssetVerifier(int assignID, int assetID)
        {
            // True only when the asset is out under this assignment and not yet returned; a
            // returned row for the same pair gives false.
            var result = await _db.Table<TblAssetAssignDetails>().FirstOrDefaultAsync(a => a.AssetAssignID == assignID && a.AssetID == assetID && a.IsReturn == false);
            return result != null;
        }
        public async Task<bool> ReplaceAssignedAsset(int _toreplaceAssetID, int _newAssetID)
        {
            try
            {
                // Takes the first unreturned detail row holding the old asset, under any
                // assignment. If there is none, nothing changes and the method returns false.
                var recordsToReplace = await _db.Table<TblAssetAssignDetails>().FirstOrDefaultAsync(a => a.AssetID == _toreplaceAssetID && a.IsReturn == false);

                if (recordsToReplace != null)
                {
                    var assetToreplaced = await _db.Table<TblAsset>().FirstOrDefaultAsync(a => a.AssetID == _toreplaceAssetID);
                    var assetToInsert = await _db.Table<TblAsset>().FirstOrDefaultAsync(a => a.AssetID == _newAssetID);

                    // CreateOrUpdate does not save TrackingID, but its log message includes it.
                    // Setting it here records both tracking IDs in that message, for example
                    // "Previous: A1, New: B2", with N/A for an asset that was not found.
                    recordsToReplace.TrackingID = $"Previous: {assetToreplaced?.TrackingID ?? "N/A"}, New: {assetToInsert?.TrackingID ?? "N/A"}";
                    recordsToReplace.AssetID = _newAssetID;
                    recordsToReplace.DU = DateTime.Now;
                    // The row keeps its non-zero AssetAssignDetailsID, so CreateOrUpdate takes its
                    // update path; this method returns that method's success flag.
                    var saved = await CreateOrUpdate(recordsToReplace);
                    return saved;
                }
            }
            catch (Exception ex)
            {
                Toaster.ShowToast($"{this.GetType().Name} DatabaseHelper Ex: " + ex.Message);
            }
            return false;
        }

        public async Task<bool> ReturnAssignedAsset(int _asset_assignID)
        {
            try
            {
                // Loads every still-unreturned row of the assignment; rows already returned keep
                // their original ReturnDate.
                var recToReturns = await _db.Table<TblAssetAssignDetails>().Where(a => a.AssetAssignID == _asset_assignID && a.IsReturn == false).ToListAsync();

                foreach (var rec in recToReturns)
                {
                    rec.IsReturn = true;
                    rec.ReturnDate = DateTime.Now;
                    rec.DU = DateTime.Now;
                }
                // UpdateAllAsync returns the number of rows updated, which goes into the log. When
                // nothing was outstanding the count is 0 and the method still returns true.
                var updatedRecords = await _db.UpdateAllAsync(recToReturns);
                // Replaces the shared log object instead of editing it in place.
                log = new TblLogs
                {
                    ModuleID = (int)Modules.AssignedItems,
                    ModuleName = "Assigned Items",
                    Error_Level = (int)ErrorLevel.INFORMATION,
                    DC = DateTime.Now,
                    Message = $"Data updated. AssetAssignID:{_asset_assignID}, assigned items:{updatedRecords}"
                };
                await _logger.CreateLog(log);
                return true;
            }
            catch (Exception ex)
            {
                // On failure the exception is logged rather than shown to the user, and the method
                // returns false.
                log = new TblLogs
                {
                    ModuleID = (int)Modules.AssignedItems,
                    ModuleName = "Assigned Items",
                    Error_Level = (int)ErrorLevel.EXCEPTION,
                    DC = DateTime.Now,
                    Message = $"Exception occured while returning assigned items:" + ex.Message
                };
                await _logger.CreateLog(log);
            }
            return false;
        }

        /// <summary>
        /// The input must be a TblAssetAssignDetails. Any other type fails the cast, which is
        /// caught, logged as an exception and returns false; a null input also returns false.
        /// </summary>
        public async Task<bool> CreateOrUpdate(object obj)
        {
            log.ModuleID = (int)Modules.AssignedItems;
            log.ModuleName = "Assigned Items";
            log.DC = DateTime.Now;
            bool result = false;
            try
            {
                if (obj != null)
                {
                    var rec = (TblAssetAssignDetails)obj;
                    // Builds a fresh row from the listed input fields only, so TrackingID and any
                    // other field not listed is not written. Timestamps start as now and the user
                    // IDs as the logged-in user.
                    var assignedrec = new TblAssetAssignDetails
                    {
                        AssetAssignID = rec.AssetAssignID,
                        Remarks = rec.Remarks,
                        AssetID = rec.AssetID,
                        IsReturn = rec.IsReturn,
                        ReturnDate = rec.ReturnDate,
                        ReturnRemarks = rec.ReturnRemarks,
                        DC = DateTime.Now,
                        DU = DateTime.Now,
                        CreatedByID = CurrentUser._CurrentUser.LoggedUserID,
                        UpdatedByID = CurrentUser._CurrentUser.LoggedUserID
                    };

                    // A non-zero ID means update; 0 means insert.
                    if (rec.AssetAssignDetailsID != 0)
                    {
                        // Only a stored row that is still unreturned may be updated. A returned or
                        // missing row goes to the else branch, is logged, and gives false.
                        var storedRecord = await _db.Table<TblAssetAssignDetails>().FirstOrDefaultAsync(a => a.AssetAssignDetailsID == rec.AssetAssignDetailsID && a.IsReturn == false);
                        if (storedRecord != null)
                        {
                            // Keeps the stored assignment, creation date and creator, so an edit
                            // cannot move the row to another assignment or change who created it.
                            // UpdateAsync writes every column of the row with this key.
                            assignedrec.AssetAssignDetailsID = rec.AssetAssignDetailsID;
                            assignedrec.AssetAssignID = storedRecord.AssetAssignID;
                            assignedrec.DC = storedRecord.DC;
                            assignedrec.CreatedByID = storedRecord.CreatedByID;
                            await _db.UpdateAsync(assignedrec);

                            log.Error_Level = (int)ErrorLevel.INFORMATION;
                            log.Message = $"Data updated. AssetAssignID:{rec.AssetAssignID}, AssetAssignDetailsID:{rec.AssetAssignDetailsID}, TrackingID:{rec.TrackingID}";
                            result = true;
                            //Check if assignee is all closed
                            var activeAssignTotal = await _db.Table<TblAssetAssignDetails>().Where(a => a.AssetAssignID == rec.AssetAssignID && a.IsReturn == false).CountAsync();
                            if (activeAssignTotal == 0)
                            {
                                //if none then close
                                var assignRec = await _db.Table<TblAssetAssign>().FirstOrDefaultAsync(a => a.AssetAssignID == rec.AssetAssignID);
                                if (assignRec != null)
                                {
                                    assignRec.IsOpen = false;
                                    await _db.UpdateAsync(assignRec);
                                    //add log
                                    log.ModuleID = (int)Modules.Assignee;
                                    log.ModuleName = "Assignee";
                                    log.Error_Level = (int)ErrorLevel.INFORMATION;
                                    log.Message = $"Data updated. AssetAssignID:{rec.AssetAssignID}. The record was closed automatically because no assets were found to return.";
                                    await _logger.CreateLog(log);
                                }
                            }
                        }
                        else
                        {
                            log.Error_Level = (int)ErrorLevel.INFORMATION;
                            log.Message = $"Already closed or not found. AssetAssignDetailsID:{rec.AssetAssignDetailsID}, TrackingID:{rec.TrackingID}";
                        }
                    }
                    else
                    {
                        // Inserts with the DC, DU and user IDs set above, and with IsReturn and
                        // ReturnDate as the caller gave them.
                        await _db.InsertAsync(assignedrec);

                        log.Error_Level = (int)ErrorLevel.INFORMATION;
                        log.Message = $"Inserted. AssetAssignDetailsID:{assignedrec.AssetAssignDetailsID},TrackingID:{rec.TrackingID}";
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error_Level = (int)ErrorLevel.EXCEPTION;
                log.Message = "Exception occured:" + ex.Message;
            }
            // Runs on every path here: success, rejection or exception.
            await _logger.CreateLog(log);
            return result;
        }
        /// <summary>
        /// Validates one imported detail row before saving it. The assignment and the asset must
        /// exist. An unreturned row needs an open assignment and no parseable return date, while a
        /// returned row needs a parseable one. Most rejections write their own log entry and return
        /// false.
        /// </summary>
        public async Task<bool> CreateOrUpdateImport(object obj)
        {
            log.ModuleID = (int)Modules.AssignedImport;
            log.ModuleName = "Assignment Import - Details";
            // INFORMATION is the level for every rejection and save below; only the catch changes
            // it.
            log.Error_Level = (int)ErrorLevel.INFORMATION;
            log.DC = DateTime.Now;
            bool result = false;
            try
            {
                var assigneeRec = new TblAssetAssignDetails();
                var assignRec = new TblAssetAssign();
                DateTime returnDate = DateTime.Now;

                if (obj != null)
                {
                    var rec = (TblAssetAssignDetails)obj;

                    assignRec = await _db.Table<TblAssetAssign>().FirstOrDefaultAsync(a => a.AssetAssignID == rec.AssetAssignID);
                    if (assignRec != null)
                    {
                        if (!rec.IsReturn)
                        {
                            // An unreturned row cannot be added to an assignment that is already
                            // closed.
                            if (!assignRec.IsOpen)
                            {
                                log.Message = $"Mismatch found! The assignee is already closed, but you are trying to insert unreturned data. AssigneeID:{rec.AssetAssignID}";
                                await _logger.CreateLog(log);
                                return false;
                            }
                            else if (DateTime.TryParse(rec.ReturnDateString, out returnDate))
                            {
                                log.Message = $"Mismatch found! The intention was not to return, but ReturnDate was set. AssigneeID:{rec.AssetAssignID}";
                                await _logger.CreateLog(log);
                                return false;
                            }

                        }
                        else
                        {
                            // A returned row must carry a parseable ReturnDateString. Text such as
                            // "n/a" fails TryParse and rejects the row, while a valid date is
                            // copied into ReturnDate.
                            if (DateTime.TryParse(rec.ReturnDateString, out returnDate))
                                rec.ReturnDate = returnDate;
                            else
                            {
                                log.Message = $"Invalid ReturnDate. ReturnDate:{rec.ReturnDateString}.";
                                await _logger.CreateLog(log);
                                return false;
                            }
                        }
                        // The referenced asset must exist before anything is written.
                        var assetRec = await _db.Table<TblAsset>().FirstOrDefaultAsync(a => a.AssetID == rec.AssetID);
                        if (assetRec == null)
                        {
                            log.Message = $"Asset not found! AssetID:{rec.AssetID}";
                            await _logger.CreateLog(log);
                            return false;
                        }

                        // Unlike CreateOrUpdate, ReturnRemarks is not taken from the import. On
                        // update it is carried over from the stored row, and on insert it stays
                        // unset.
                        assigneeRec = new TblAssetAssignDetails
                        {
                            AssetAssignID = rec.AssetAssignID,
                            Remarks = rec.Remarks,
                            AssetID = rec.AssetID,
                            IsReturn = rec.IsReturn,
                            ReturnDate = rec.ReturnDate,
                            DC = DateTime.Now,
                            DU = DateTime.Now,
                            CreatedByID = CurrentUser._CurrentUser.LoggedUserID,
                            UpdatedByID = CurrentUser._CurrentUser.LoggedUserID
                        };

                        // Any positive ID is an update; 0 or a negative ID inserts a new row.
                        if (rec.AssetAssignDetailsID > 0) //update
                        {
                            // As in CreateOrUpdate, only a stored row that is still unreturned can
                            // be updated. Here the AssetAssignID comes from the import, and the
                            // parent assignment is not closed on this path.
                            var storedRecord = await _db.Table<TblAssetAssignDetails>().FirstOrDefaultAsync(a => a.AssetAssignDetailsID == rec.AssetAssignDetailsID && a.IsReturn == false);

                            if (storedRecord != null)
                            {
                                assigneeRec.AssetAssignDetailsID = rec.AssetAssignDetailsID;
                                assigneeRec.DC = storedRecord.DC;
                                assigneeRec.CreatedByID = storedRecord.CreatedByID;
                                assigneeRec.ReturnRemarks = storedRecord.ReturnRemarks;
                                await _db.UpdateAsync(assigneeRec);
                                log.Message = $"Updated. AssetAssignDetailsID:{rec.AssetAssignDetailsID}";
                                await _logger.CreateLog(log);
                                return true;
                            }
                            else
                            {
                                log.Message = $"AssignDetails not found. AssetAssignDetailsID:{rec.AssetAssignDetailsID}";
                                await _logger.CreateLog(log);
                                return false;
                            }
                        }
                        else
                        {
                            await _db.InsertAsync(assigneeRec);
                            log.Message = $"Inserted. AssetAssignDetailsID:{assigneeRec.AssetAssignDetailsID}, AssetAssignID:{rec.AssetAssignID}";
                            await _logger.CreateLog(log);
                            return true;
                        }
                    }
                    else
                    {
                        // No return here: this path and the catch both reach the shared CreateLog
                        // below and return false.
                        log.Message = $"Invalid assignee. AssetAssignID:{rec.AssetAssignID}";
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error_Level = (int)ErrorLevel.EXCEPTION;
                log.Message = "Exception occured:" + ex.Message;
            }
            await _logger.CreateLog(log);
            return false;
        }
        /// <summary>
        /// Inserts the whole list as given, with no checks or timestamps. sqlite-net runs InsertAll
        /// in one transaction by default, so a failing row leaves none inserted. Errors only show a
        /// toast, and the task still completes normally.
        /// </summary>
        public async Task InsertListData(List<TblAssetAssignDetails> assignDetails)
        {
            try
            {
                await _db.InsertAllAsync(assignDetails);
            }
            catch (Exception ex)
            {
                Toaster.ShowToast($"{this.GetType().Name} DatabaseHelper Ex: " + ex.Message);
            }
        }
    }


}
