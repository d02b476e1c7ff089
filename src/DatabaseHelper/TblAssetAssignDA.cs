/*
 * Reads and writes asset-assignment header rows in a local SQLite database through one sqlite-net
 * async connection, and logs each create, update, import and delete. Listing and counting methods
 * join personnel, location and user-account tables. They filter by open or closed status plus a
 * case-insensitive name or employee-number search, so a caller pages with GetData while
 * GetTotalAssigneeCount supplies the matching total. CreateOrUpdate and CreateOrUpdateImport
 * update only rows that are still open. When an update closes a row, they pass its ID to the
 * details data-access service. The three writing methods fill the single log instance held by the
 * object, so each call overwrites fields left by the previous call before sending the record to
 * the logging service.
 */
using System.Linq;

namespace MelvaRix.DatabaseHelper
{
    public class TblAssetAssignDA : MelvaRix.Interface.DA.ITblAssetAssignDA
    {
        /// <summary>
        /// Resolved from the Xamarin.Forms dependency service when the object is built; the write
        /// methods hand the shared log record to it as their last step.
        /// </summary>
        private MelvaRix.Interface.DA.ILogsDA _logger = Xamarin.Forms.DependencyService.Get<MelvaRix.Interface.DA.ILogsDA>();
        /// <summary>
        /// One record reused by every write method: ModuleID, ModuleName, DC, Error_Level and
        /// Message are set again on each call, and any other field keeps whatever value it already
        /// held.
        /// </summary>
        private MelvaRix.Models.TblLogs log = new MelvaRix.Models.TblLogs();
        /// <summary>
        /// Opened on App.DatabaseLocation; the second argument true tells sqlite-net to store
        /// DateTime values as ticks.
        /// </summary>
        readonly SQLite.SQLiteAsyncConnection _db = new SQLite.SQLiteAsyncConnection(App.DatabaseLocation, true);
        /// <summary>
        /// Used only when an update closes an assignment; the header's ID is passed to its
        /// ReturnAssignedAsset after the header row is saved.
        /// </summary>
        private MelvaRix.Interface.DA.ITblAssetAssignDetailsDA _tblassigneeDetailsDA = Xamarin.Forms.DependencyService.Get<MelvaRix.Interface.DA.ITblAssetAssignDetailsDA>();

        public TblAssetAssignDA()
        {
            // Wait blocks the constructor until sqlite-net has created the table or added missing
            // columns, so every later query can rely on TblAssetAssign existing.
            _db.CreateTableAsync<MelvaRix.Models.Tables.TblAssetAssign>().Wait();
        }

        public async System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetColumnNamesAsync()
        {

            var tableInfo = await _db.GetTableInfoAsync("TblAssetAssign");
            return tableInfo.Where(a => a.Name != "IsCheckAll").Select(c => c.Name).ToList();
        }
        public async System.Threading.Tasks.Task<bool> IsLimitReached()
        {
            try
            {
                // Fixed cap: with 10 or more rows the method reports true, with 9 rows it reports
                // false.
                int limitRowCount = 10;
                //check row count
                int rowCount = await _db.Table<MelvaRix.Models.Tables.TblAssetAssign>().CountAsync();
                if (rowCount >= limitRowCount)
                {
                    return true;
                }
                return false;
            }
            catch (System.Exception ex)
            {
                // A failure is shown to the user and then treated as limit reached, because
                // control falls through to return true.
                MelvaRix.Utilities.Toaster.ShowToast("Retrieving limit error" + ex.Message);
            }

            return true;

        }
        /// <summary>
        /// Counts all rows regardless of status; on error it toasts and returns 0, which a caller
        /// cannot tell apart from an empty table.
        /// </summary>
        public async System.Threading.Tasks.Task<int> CountData()
        {
            try
            {

                //check row count
                int rowCount = await _db.Table<MelvaRix.Models.Tables.TblAssetAssign>().CountAsync();
                return rowCount;
            }
            catch (System.Exception ex)
            {
                MelvaRix.Utilities.Toaster.ShowToast("Counting error" + ex.Message);
            }
            return 0;
        }
        public async System.Threading.Tasks.Task<int> GetTotalAssignCountByStatus(bool isOpen)
        {
            try
            {
                // sqlite-net stores bool as an integer, so the bound isOpen compares as 1 or 0
                // against IsOpen.
                var queryCount = @"SELECT COUNT(AssetAssignID)
                               FROM TblAssetAssign
                               WHERE IsOpen = ?";
                var totalRecord = await _db.ExecuteScalarAsync<int>(queryCount, isOpen);
                System.Console.WriteLine(totalRecord);

                return totalRecord;
            }
            catch (System.Exception ex)
            {
                MelvaRix.Utilities.Toaster.ShowToast(this.GetType().Name + " DatabaseHelper Ex: " + ex.Message);
            }

            return 0;
        }
        public async System.Threading.Tasks.Task<int> GetTotalAssigneeCount(bool _showOpen, string str = null)
        {
            try
            {
                // A null str gives the pattern %%, which matches any non-null value, so no search
                // term counts every row of the chosen status; str Ann gives %ann%, which matches
                // Joanne or ANNA after the LOWER calls.
                var _search = "%" + str?.ToLower() + "%";
                // LIKE runs on personnel columns, so an assignment whose PersonnelID has no
                // TblPersonnel row yields NULL there and is left out despite the LEFT JOIN; this
                // filter matches the one in GetData, so totals line up with the pages.
                var queryCount = @"SELECT COUNT(TblAssetAssign.AssetAssignID) 
                                FROM TblAssetAssign 
                                LEFT JOIN TblPersonnel ON TblAssetAssign.PersonnelID = TblPersonnel.PersonnelID
                                WHERE (LOWER(TblPersonnel.EmployeeNo) LIKE ? OR LOWER(TblPersonnel.FirstName) LIKE ? OR LOWER(TblPersonnel.LastName) LIKE ? ) 
                                AND TblAssetAssign.IsOpen = ? ";
                
                // The same pattern is bound three times, once per LIKE placeholder, followed by
                // the status flag, in placeholder order.
                var totalRecord = await _db.ExecuteScalarAsync<int>(queryCount, _search, _search, _search, _showOpen);
                System.Console.WriteLine("Assignee Count:" + totalRecord);
                return totalRecord;
            }
            catch (System.Exception ex)
            {
                MelvaRix.Utilities.Toaster.ShowToast(this.GetType().Name + " DatabaseHelper Ex: " + ex.Message);
            }

            return 0;
        }
        /// <summary>
        /// Returns one page of assignments of the chosen status that match the search, newest
        /// AssetAssignID first, with joined personnel, location and updater names.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<MelvaRix.Models.Tables.TblAssetAssign>> GetData(bool _showOpen, int pageSize = 10, int offSet = 0, string str = null)
        {

            try
            {
                var _search = "%" + str?.ToLower() + "%";
                // The user-account name is aliased UpdatedByUserName because sqlite-net maps
                // result columns to properties by column name.
                var querystring = @"SELECT TblAssetAssign.*, 
                                 TblPersonnel.LocationID, TblPersonnel.EmployeeNo, TblPersonnel.FirstName, 
                                 TblPersonnel.LastName, TblLocation.LocationName, 
                                 TblUserAccount.Username AS UpdatedByUserName
                                 FROM TblAssetAssign
                                 LEFT JOIN TblPersonnel ON TblAssetAssign.PersonnelID = TblPersonnel.PersonnelID
                                 LEFT JOIN TblLocation ON TblPersonnel.LocationID = TblLocation.LocationID
                                 LEFT JOIN TblUserAccount ON TblAssetAssign.UpdatedByID = TblUserAccount.UserAccID
                                 WHERE (LOWER(TblPersonnel.EmployeeNo) LIKE ? OR LOWER(TblPersonnel.FirstName) LIKE ? OR LOWER(TblPersonnel.LastName) LIKE ? ) 
                                 AND TblAssetAssign.IsOpen = ?
                                 ORDER BY TblAssetAssign.AssetAssignID DESC
                                 LIMIT ? OFFSET ?";

                // With pageSize 10 and offSet 20 the query skips the 20 highest IDs and returns
                // the next 10, which is the third page.
                var result = await _db.QueryAsync<MelvaRix.Models.Tables.TblAssetAssign>(querystring, _search, _search, _search, _showOpen, pageSize, offSet);
                return result;

            }
            catch (System.Exception ex)
            {
                MelvaRix.Utilities.Toaster.ShowToast(this.GetType().Name + " DatabaseHelper Ex: " + ex.Message);
            }


            // Reached only after an exception; callers get an empty list rather than null.
            return new System.Collections.Generic.List<MelvaRix.Models.Tables.TblAssetAssign>();
        }
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<MelvaRix.Models.Tables.TblAssetAssign>> GetDataForExport(int assetassignID = 0)
        {

            try
            {
                var _Where = "";
                var _args = new object[0];
                // An ID of 0 or below leaves no WHERE clause and an empty argument array, so every
                // assignment, open or closed, is exported.
                if (assetassignID > 0)
                {
                    // Only this fixed text is appended after the joins; the ID itself is still
                    // sent as a bound parameter.
                    _Where = "WHERE TblAssetAssign.AssetAssignID = ? ";
                    _args = new object[] { assetassignID };
                }

                var querystring = @"SELECT TblAssetAssign.*, 
                                 TblPersonnel.LocationID, TblPersonnel.EmployeeNo, TblPersonnel.FirstName, 
                                 TblPersonnel.LastName, TblLocation.LocationName, 
                                 TblUserAccount.Username AS UpdatedByUserName
                                 FROM TblAssetAssign
                                 LEFT JOIN TblPersonnel ON TblAssetAssign.PersonnelID = TblPersonnel.PersonnelID
                                 LEFT JOIN TblLocation ON TblPersonnel.LocationID = TblLocation.LocationID
                                 LEFT JOIN TblUserAccount ON TblAssetAssign.UpdatedByID = TblUserAccount.UserAccID
                                 " + _Where;

                var result = await _db.QueryAsync<MelvaRix.Models.Tables.TblAssetAssign>(querystring, _args);
                return result;

            }
            catch (System.Exception ex)
            {
                MelvaRix.Utilities.Toaster.ShowToast(this.GetType().Name + " DatabaseHelper Ex: " + ex.Message);
            }


            return new System.Collections.Generic.List<MelvaRix.Models.Tables.TblAssetAssign>();
        }

        public async System.Threading.Tasks.Task<bool> IsTransactionOpen(int personnelID)
        {
            try
            {
                // True when the personnel has an assignment still open; any exception is written
                // to the console and also reported as true.
                var existingRecord = await _db.Table<MelvaRix.Models.Tables.TblAssetAssign>()
                .Where(a => a.PersonnelID == personnelID && a.IsOpen == true).FirstOrDefaultAsync();

                return existingRecord != null;
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
            return true;
        }
        public async System.Threading.Tasks.Task<bool> IsPersonnelExist(int personnelID)
        {
            try
            {
                // Same check as IsTransactionOpen, with the predicate passed straight to
                // FirstOrDefaultAsync; CreateOrUpdateImport relies on it to block a second open
                // assignment for one person.
                var record = await _db.Table<MelvaRix.Models.Tables.TblAssetAssign>().FirstOrDefaultAsync(a => a.PersonnelID == personnelID && a.IsOpen == true);
                return record != null;
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
            return true;
        }
        public async System.Threading.Tasks.Task<int> GetPersonnelID(string employeeNo)
        {
            try
            {
                // The input is lowercased and loses carriage returns and spaces, so E 01 followed
                // by a carriage return becomes e01; the stored EmployeeNo is only lowercased and
                // stripped of spaces inside the query.
                string normalizedData = employeeNo.ToLower().Replace("\r", "").Replace(" ", "");
                var existingRecord = await _db.Table<MelvaRix.Models.Tables.TblPersonnel>().FirstOrDefaultAsync(a => a.EmployeeNo.ToLower().Replace(" ", "") == normalizedData);


                // 0 stands for not found; a null employeeNo throws inside the try and also yields
                // 0.
                return existingRecord?.PersonnelID ?? 0;
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

            return 0;
        }
        public async System.Threading.Tasks.Task<bool> CreateOrUpdate(object obj)
        {
            // The shared log is primed before any work, so the final CreateLog has a module and
            // timestamp even after an exception.
            log.ModuleID = (int)MelvaRix.Models.Modules.Assignee;
            log.ModuleName = "Assignee";
            log.DC = System.DateTime.Now;
            bool _return = false;
            try
            {

                if (obj != null)
                {
                    var objModel = (MelvaRix.Models.Tables.TblAssetAssign)obj;

                    // The row is built from the incoming model with the current user as creator
                    // and updater; on update some of these values are then replaced from the
                    // stored row.
                    var _data = new MelvaRix.Models.Tables.TblAssetAssign()
                    {
                        PersonnelID = objModel.PersonnelID,
                        Remarks = objModel.Remarks,
                        IsOpen = objModel.IsOpen,
                        AssignDate = objModel.AssignDate,
                        DC = System.DateTime.Now,
                        DU = System.DateTime.Now,
                        CreatedByID = MelvaRix.Utilities.CurrentUser._CurrentUser.LoggedUserID,
                        UpdatedByID = MelvaRix.Utilities.CurrentUser._CurrentUser.LoggedUserID
                    };
                    // A nonzero ID means update, and only a row that is still open is matched, so
                    // a closed or missing assignment is left untouched and the method returns
                    // false.
                    if (objModel.AssetAssignID != 0)
                    {
                        var existingRecord = await _db.Table<MelvaRix.Models.Tables.TblAssetAssign>().FirstOrDefaultAsync(a => a.AssetAssignID == objModel.AssetAssignID && a.IsOpen == true);
                        if (existingRecord != null)
                        {
                            // Identity, personnel, assign date, creation time and creator come
                            // from the stored row, so an update changes only Remarks, IsOpen, DU
                            // and UpdatedByID.
                            _data.AssetAssignID = existingRecord.AssetAssignID;
                            _data.PersonnelID = existingRecord.PersonnelID;
                            _data.AssignDate = existingRecord.AssignDate;
                            _data.DC = existingRecord.DC;
                            _data.CreatedByID = existingRecord.CreatedByID;
                            await _db.UpdateAsync(_data);
                            // When this update closes the assignment, its detail rows are
                            // processed only after the header has been saved.
                            if (!objModel.IsOpen)//update details/assets
                            {
                                await _tblassigneeDetailsDA.ReturnAssignedAsset(_data.AssetAssignID);
                            }
                            log.Error_Level = 1;
                            log.Message = $"Data updated. AssetAssignID:{objModel.AssetAssignID}, Personnel:{objModel.EmployeeNo}";
                            _return = true;
                        }
                        else
                        {
                            log.Error_Level = 1;
                            log.Message = $"Already closed or not found. AssetAssignID:{objModel.AssetAssignID}, Personnel:{objModel.EmployeeNo}";
                        }
                    }
                    else
                    {
                        // An ID of 0 inserts a new row; this path does not check for an existing
                        // open assignment for the same personnel.
                        await _db.InsertAsync(_data);

                        log.Error_Level = 1;
                        log.Message = "Inserted. Personnel:" + objModel.EmployeeNo;
                        _return = true;
                    }

                    objModel = null;
                    _data = null;
                }
            }
            catch (System.Exception ex)
            {
                // A failed cast or database error is logged at level 2, and the method returns
                // false.
                log.Error_Level = 2;
                log.Message = "Exception occured:" + ex.Message;
            }
            // Runs after the try on every path, so this method writes one log entry per call.
            await _logger.CreateLog(log);
            return _return;
        }

        /// <summary>
        /// Import variant: it first resolves the date string and employee number, then updates an
        /// open row or inserts a new one, and returns the outcome together with the row's ID.
        /// </summary>
        public async System.Threading.Tasks.Task<(bool isTransactionSuccess, int Id)> CreateOrUpdateImport(object obj)
        {
            log.ModuleID = (int)MelvaRix.Models.Modules.Assignee;
            log.ModuleName = "Assignment Import - Assignee";
            // Level 1 is set up front, so every non-exception message, rejections included, is
            // written at level 1.
            log.Error_Level = 1;
            log.DC = System.DateTime.Now;
            bool _return = false;
            try
            {

                if (obj != null)
                {
                    var objModel = (MelvaRix.Models.Tables.TblAssetAssign)obj;
                    // DateTime.TryParse uses the current culture; a row whose date fails to parse
                    // is logged and rejected with (false, 0) before any database access.
                    if (!System.DateTime.TryParse(objModel.AssignDateString, out System.DateTime _assignDate))
                    {
                        log.Message = "Invalid AssignDate. AssignDate:" + objModel.AssignDateString + " in the row of EmployeeNo:" + objModel.EmployeeNo + ".";
                        await _logger.CreateLog(log);
                        return (isTransactionSuccess: false, Id: 0);
                    }
                    else
                    {
                        objModel.AssignDate = _assignDate;
                    }

                    //get personnel
                    int personnelId = await GetPersonnelID(objModel.EmployeeNo);
                    // GetPersonnelID returns 0 both for an unknown employee number and on error,
                    // and either case stops the import of this row.
                    if (personnelId == 0)
                    {
                        log.Message = "Personnel not found. EmployeeNo:" + objModel.EmployeeNo;
                        await _logger.CreateLog(log);
                        return (isTransactionSuccess: false, Id: 0);
                    }
                    else
                    {
                        objModel.PersonnelID = personnelId;
                    }

                    var _data = new MelvaRix.Models.Tables.TblAssetAssign()
                    {
                        PersonnelID = objModel.PersonnelID,
                        Remarks = objModel.Remarks,
                        IsOpen = objModel.IsOpen,
                        AssignDate = objModel.AssignDate,
                        DC = System.DateTime.Now,
                        DU = System.DateTime.Now,
                        CreatedByID = MelvaRix.Utilities.CurrentUser._CurrentUser.LoggedUserID,
                        UpdatedByID = MelvaRix.Utilities.CurrentUser._CurrentUser.LoggedUserID
                    };
                    // Only a positive ID selects the update path here; 0 or a negative ID goes to
                    // the insert path.
                    if (objModel.AssetAssignID > 0)
                    {
                        var existingRecord = await _db.Table<MelvaRix.Models.Tables.TblAssetAssign>().FirstOrDefaultAsync(a => a.AssetAssignID == objModel.AssetAssignID && a.IsOpen == true);
                        if (existingRecord != null)
                        {
                            // Unlike CreateOrUpdate, the PersonnelID resolved from the employee
                            // number is kept instead of the stored one, so an import can move an
                            // open assignment to another person.
                            _data.AssetAssignID = existingRecord.AssetAssignID;
                            _data.AssignDate = existingRecord.AssignDate;
                            _data.DC = existingRecord.DC;
                            _data.CreatedByID = existingRecord.CreatedByID;
                            await _db.UpdateAsync(_data);
                            if (!objModel.IsOpen)//update details/assets
                            {
                                await _tblassigneeDetailsDA.ReturnAssignedAsset(_data.AssetAssignID);
                            }
                            log.Message = $"Data updated. AssetAssignID:{_data.AssetAssignID}, Personnel:{objModel.EmployeeNo}";
                            await _logger.CreateLog(log);
                            // Success paths write their log and return early with the row ID,
                            // skipping the shared log call at the end.
                            return (isTransactionSuccess: true, Id: _data.AssetAssignID);
                        }
                        else
                        {
                            // This case falls through to the shared log call at the end and
                            // returns (false, 0).
                            log.Message = $"Already closed or not found. AssetAssignID:{objModel.AssetAssignID}, Personnel:{objModel.EmployeeNo}";
                        }
                    }
                    else
                    {
                        //get assignee transaction
                        bool isTransactionExist = await IsPersonnelExist(objModel.PersonnelID);
                        // A person with any open assignment cannot get a second one through
                        // import; the row is rejected, and the method ends with (false, 0).
                        if (isTransactionExist)
                        {
                            log.Message = "Personnel/Employee has an existing transaction. Personnel:" + objModel.EmployeeNo;
                        }
                        else
                        {
                            await _db.InsertAsync(_data);
                            // The ID read here is whatever sqlite-net wrote back into _data during
                            // InsertAsync.
                            log.Message = $"Inserted. AssetAssignID:{_data.AssetAssignID}, Personnel:{objModel.EmployeeNo}";
                            await _logger.CreateLog(log);
                            return (isTransactionSuccess: true, Id: _data.AssetAssignID);
                        }
                    }

                    objModel = null;
                    _data = null;
                }
            }
            catch (System.Exception ex)
            {
                log.Error_Level = 2;
                log.Message = "Exception occured:" + ex.Message;
            }
            await _logger.CreateLog(log);
            // _return stays false throughout this method, so reaching this line always reports
            // (false, 0).
            return (isTransactionSuccess: _return, Id: 0);
        }
        /// <summary>
        /// True when the assignment still has at least one detail row with IsReturn false; there is
        /// no try block, so a database error reaches the caller.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> CheckAssignedAssets(int assetAssignId)
        {
            var count = await _db.Table<MelvaRix.Models.Tables.TblAssetAssignDetails>()
            .Where(a => a.AssetAssignID == assetAssignId && a.IsReturn == false).CountAsync();

            return count > 0;
        }
        public async System.Threading.Tasks.Task<bool> DeleteData(int local_id)
        {
            log.ModuleID = (int)MelvaRix.Models.Modules.Assignee;
            log.ModuleName = "Assignee";
            log.DC = System.DateTime.Now;
            bool _return = false;
            try
            {
                // The header is deleted first, and details are removed only when that delete
                // affected a row, so an unknown ID leaves any detail rows as they are.
                var result = await _db.Table<MelvaRix.Models.Tables.TblAssetAssign>().Where(a => a.AssetAssignID == local_id).DeleteAsync();

                if (result > 0)
                {
                    // Every detail row of the assignment is removed, whether returned or not.
                    var _details = await _db.Table<MelvaRix.Models.Tables.TblAssetAssignDetails>().Where(a => a.AssetAssignID == local_id).DeleteAsync();
                    log.Error_Level = 1;
                    log.Message = $"Deleted assignee AssetAssignID:{local_id}.";
                    _return = true;
                }
                else
                {
                    log.Error_Level = 1;
                    log.Message = $"No record were found for deletion. AssetAssignID.: {local_id}";

                }
            }
            catch (System.Exception ex)
            {
                // The exception message and the ID go into a level 2 log entry, and the method
                // returns false.
                log.Error_Level = 2;
                log.Message = $"Exception occured while deleting AssetAssignID:{local_id}. Error:{ex.Message}";
            }
            await _logger.CreateLog(log);
            return _return;
        }

    }//endclass    
}
