/*
 * Reads and writes asset type rows in the local SQLite database through one async connection per
 * instance, and records inserts, updates, deletes and failures in a log. Search, count and paging
 * methods build parameterised SQL and push each keyword into the bound values, never into the SQL
 * text. The filtered list and the filtered count share the same keyword rules, but the list
 * applies its date range and paging in memory after the query, while the count does it in SQL. The
 * write methods reject names that match an existing row once both are lowercased and have their
 * spaces removed. These methods share one log object, so each call overwrites its fields before
 * writing it.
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
    public class TblAssetTypeDA : ITblAssetTypeDA
    {
        /// <summary>
        /// Resolved once, when the instance is created, and used by every write method to store log
        /// entries.
        /// </summary>
        private ILogsDA _logger = DependencyService.Get<ILogsDA>();
        /// <summary>
        /// Shared by CreateOrUpdateImport and DeleteData, which overwrite its fields on each call;
        /// CreateOrUpdate replaces it with a new object instead.
        /// </summary>
        TblLogs log = new TblLogs();
        readonly SQLiteAsyncConnection _db = new SQLiteAsyncConnection(App.DatabaseLocation);
        public TblAssetTypeDA()
        {
            // Blocks until the table exists, so no later query on this connection runs against a
            // missing table.
            _db.CreateTableAsync<TblAssetType>().Wait();
        }
        /// <summary>
        /// Reports true once the table holds 10 or more rows, for example 10 rows gives true and 9
        /// gives false. Any failure also returns true, so a caller that checks this before
        /// inserting will not insert.
        /// </summary>
        public async Task<bool> IsLimitReached()
        {
            try
            {
                int licSetting = 10;
                var count = await _db.Table<TblAssetType>().CountAsync();
                if (count >= licSetting)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast("Retrieving limit error" + ex.Message);
                return true;
            }
        }
        /// <summary>
        /// Returns the total row count with no filter, or 0 after showing a toast if the query
        /// fails.
        /// </summary>
        public async Task<int> CountData()
        {
            try
            {
                var data = await _db.Table<TblAssetType>().CountAsync();
                    return data;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast("Counting error" + ex.Message);
                return 0;
            }
        }
        /// <summary>
        /// A null str makes the pattern "%%", which matches any non-null name or description. The
        /// same pattern is bound to both placeholders, so a row is counted when either column
        /// contains the lowercased text.
        /// </summary>
        public async Task<int> GetTotalAssetTypeCount(string str = null)
        {
            try
            {
                string normalizedData = "%" + str?.ToLower() + "%";
                string sqlCommand = $@"SELECT COUNT(TblAssetType.AssetTypeID) 
                                FROM TblAssetType
                                WHERE (LOWER(TblAssetType.AssetTypeName) LIKE ? OR LOWER(TblAssetType.Description) LIKE ? )";
                var count = await _db.ExecuteScalarAsync<int>(sqlCommand, normalizedData, normalizedData);
                Console.WriteLine(count);
                return count;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast($"{this.GetType().Name} DatabaseHelper Ex: " + ex.Message);
                return 0;
            }
        }
        /// <summary>
        /// Builds the WHERE clause through Condition, then runs the query newest ID first. With a
        /// null filter every row is returned with no paging. Otherwise the date range and then
        /// Skip/Take run in memory, so OffSet and PageSize count rows that are already
        /// date-filtered.
        /// </summary>
        public async Task<List<TblAssetType>> GetAssetTypeData(FilterModel filter = null)
        {
            try
            {
                string sqlCommand = "";
                string userCondition = $"WHERE 1=1 ";
                List<TblAssetType> qry = new List<TblAssetType>();
                var parameters = new List<object>();
                // Condition adds values to parameters in the same order as the placeholders it
                // appends, and that order must hold for the values to bind correctly.
                userCondition = await Condition(parameters, filter, userCondition);

                sqlCommand = $@"SELECT TblAssetType.*
                        FROM TblAssetType
                        {userCondition}
                        ORDER BY AssetTypeID DESC";

                
                qry = await _db.QueryAsync<TblAssetType>(sqlCommand, parameters.ToArray());
                if(filter != null)
                {
                    // The Year > 1 test skips a From date left at the default DateTime, so an
                    // unset range does not filter anything.
                    if (filter.DateTimeFrom.HasValue && filter.DateTimeTo.HasValue && filter.DateTimeFrom.Value.Year > 1)
                    {
                        DateTime dateFrom = filter.DateTimeFrom.Value.Date;
                        // Extends the upper bound to the last tick of the To day, so a To of 5
                        // March at 14:00 includes rows up to 5 March 23:59:59.9999999.
                        DateTime dateTo = filter.DateTimeTo.Value.Date.AddDays(1).AddTicks(-1);

                        qry = qry.Where(a => a.DC >= dateFrom && a.DC <= dateTo)
                             .Skip(filter.OffSet)
                             .Take(filter.PageSize)
                              .ToList();
                        Console.WriteLine($"Date From: {dateFrom} Date To: {dateTo}");
                        Console.WriteLine("Count: " + qry.Count());
                    }
                    else
                        qry = qry.Skip(filter.OffSet)
                             .Take(filter.PageSize)
                              .ToList();
                    
                }
                
                return qry;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast($"{this.GetType().Name} DatabaseHelper Ex: " + ex.Message);
                return new List<TblAssetType>();
            }
        }
        /// <summary>
        /// Runs synchronously and returns a completed task. A wildcard keyword takes priority, and
        /// Description is used only when no keyword is set. Each added clause starts with AND, so
        /// the incoming text must already hold a WHERE, such as "WHERE 1=1 ".
        /// </summary>
        public Task<string> Condition(List<object> parameters, FilterModel filter, string userCondition)
        {
            if (filter != null)
            {
                if (!string.IsNullOrEmpty(filter.WildCardKeyWord))
                {
                    userCondition += $"AND (LOWER(TblAssetType.AssetTypeName) LIKE ? OR LOWER(TblAssetType.Description) LIKE ? ) ";
                    // Two copies are added because the clause above has two placeholders, one for
                    // the name and one for the description.
                    parameters.Add("%" + filter.WildCardKeyWord + "%");
                    parameters.Add("%" + filter.WildCardKeyWord + "%");
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(filter.Description))
                    {
                        var normalizedData = filter.Description.Trim();
                        userCondition += $"AND TblAssetType.Description LIKE ? ";
                        // Inner spaces become wildcards, so "red car" turns into "%red%car%" and
                        // matches "red sports car".
                        parameters.Add("%" + normalizedData.Replace(" ", "%") + "%");
                    }
                }
            }

            return Task.FromResult(userCondition);
        }

        /// <summary>
        /// Uses the same keyword rules as Condition but filters dates in SQL, so it gives the total
        /// before paging. A null filter returns 0 without a query, and because there is no catch
        /// here, database errors reach the caller.
        /// </summary>
        public async Task<int> CountAssetTypeFiltered(FilterModel filter)
        {
            string userCondition = $"WHERE 1=1 ";
            var parameters = new List<object>();

            if (filter != null)
            {
                if (!string.IsNullOrEmpty(filter.WildCardKeyWord))
                {
                    userCondition += $"AND (LOWER(TblAssetType.AssetTypeName) LIKE ? OR LOWER(TblAssetType.Description) LIKE ? ) ";
                    parameters.Add("%" + filter.WildCardKeyWord + "%");
                    parameters.Add("%" + filter.WildCardKeyWord + "%");
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(filter.Description))
                    {
                        var normalizedData = filter.Description.Trim();
                        userCondition += $"AND TblAssetType.Description LIKE ? ";
                        parameters.Add("%" + normalizedData.Replace(" ", "%") + "%");
                    }
                }

                if (filter.DateTimeFrom.HasValue && filter.DateTimeTo.HasValue && filter.DateTimeFrom.Value.Year > 1)
                {
                    var dateFrom = filter.DateTimeFrom.Value.Date;
                    var dateTo = filter.DateTimeTo.Value.Date.AddDays(1).AddTicks(-1);
                    // The bounds are taken from the day starts the same way as in
                    // GetAssetTypeData, and their two values are added in the order of these
                    // placeholders.
                    userCondition += "AND TblAssetType.DC >= ? AND TblAssetType.DC <= ? ";
                    parameters.Add(dateFrom);
                    parameters.Add(dateTo);                   
                }

                var sqlCommand = $@"SELECT COUNT(*) 
                                FROM TblAssetType                             
                                {userCondition}";

                int count = await _db.ExecuteScalarAsync<int>(sqlCommand, parameters.ToArray());

                return count;
            }

            return 0;
        }

        /// <summary>
        /// Pages in SQL. With pageSize 10 and offSet 20, it returns the 21st to 30th rows by
        /// descending ID among those whose name or description contains the lowercased text.
        /// </summary>
        public async Task<List<TblAssetType>> GetData(int pageSize = 10, int offSet = 0, string str = null)
        {
            try
            {
                string normalizedData = "%" + str?.ToLower() + "%";
                string sqlCommand = "SELECT * FROM TblAssetType WHERE (LOWER(AssetTypeName) LIKE ? " +
                             "OR LOWER(Description) LIKE ?) " +
                             "ORDER BY AssetTypeID DESC LIMIT ? OFFSET ?";
                var data = await _db.QueryAsync<TblAssetType>(sqlCommand, normalizedData, normalizedData, pageSize, offSet);//Specific page data
                return data;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
                return new List<TblAssetType>();
            }
        }
        /// <summary>
        /// Returns every row in no set order, for export; any failure gives an empty list after a
        /// toast.
        /// </summary>
        public async Task<List<TblAssetType>> GetDataForExport()
        {
            try
            {
                string sqlCommand = "SELECT * FROM TblAssetType ";
                var data = await _db.QueryAsync<TblAssetType>(sqlCommand);
                return data;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
                return new List<TblAssetType>();
            }
        }
        /// <summary>
        /// Inserts the whole collection without checking for duplicates or the row limit. Errors
        /// are not caught here.
        /// </summary>
        public async Task InsertData(ObservableCollection<TblAssetType> assettypes)
        {
            await _db.InsertAllAsync(assettypes);
        }
      
        /// <summary>
        /// Returns null both when no row has this ID and when the lookup fails.
        /// </summary>
        public async Task<TblAssetType> GetSingleData(int local_id)
        {
            try
            {
                var result = await _db.Table<TblAssetType>().FirstOrDefaultAsync(a => a.AssetTypeID == local_id);
                return result;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }
        /// <summary>
        /// The input loses carriage returns and spaces, but the stored name loses only spaces
        /// before the two are compared. A failed lookup returns true, so callers treat the name as
        /// taken.
        /// </summary>
        public async Task<bool> IsTypeExist(string assetType)
        {
            try
            {
                string normalizedData = assetType.ToLower().Replace("\r", "").Replace(" ", "");
                var res = await _db.Table<TblAssetType>().FirstOrDefaultAsync(a => a.AssetTypeName.ToLower().Replace(" ", "") == normalizedData);
                return res!=null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return true;
            }
        }

        /// <summary>
        /// Returns a success flag and a message for display. A positive AssetTypeID means update
        /// and anything else means insert. On success it returns at once after one log entry. If
        /// obj is null, or the name is already used on the insert path, the result is false with
        /// "Already exist!".
        /// </summary>
        public async Task<(bool success, string message)> CreateOrUpdate(object obj)
        {
            log = new TblLogs
            {
                ModuleID = (int)ModuleList.AssetType,
                ModuleName = "AssetType",
                DC = DateTime.Now,
                Error_Level = (int)LoggingLevel.INFORMATION,
            };

            bool _return = false;
            string _msg = "Already exist!";
            try
            {
                if (obj != null)
                {
                    // This cast throws for any object that is not a TblAssetType, and the catch
                    // below turns that into the error result.
                    var rec = (TblAssetType)obj;
                    // The record to save is always built fresh, so only the name and description
                    // come from the caller. The audit fields are filled from the current user and
                    // time.
                    var tosave = new TblAssetType
                    {
                        AssetTypeName = rec.AssetTypeName,
                        Description = rec.Description,
                        DC = DateTime.Now,
                        DU = DateTime.Now,
                        CreatedByID = CurrentUser._CurrentUser.LoggedUserID,
                        UpdatedByID = CurrentUser._CurrentUser.LoggedUserID,
                    };
                    if (rec.AssetTypeID>0)
                    {
                        var find = await _db.Table<TblAssetType>().Where(a => a.AssetTypeID == rec.AssetTypeID).FirstOrDefaultAsync();
                        if (find!=null)
                        {
                            // Checks whether any other row has the same name once both names are
                            // lowercased and stripped of spaces, so "Heavy Truck" and "heavytruck"
                            // collide. The row being updated is left out, so keeping its own name
                            // is allowed.
                            var check = await _db.Table<TblAssetType>().Where(a => a.AssetTypeName.ToLower().Replace(" ", "") == rec.AssetTypeName.ToLower().Replace(" ", "") && a.AssetTypeID != rec.AssetTypeID).FirstOrDefaultAsync();
                            if (check==null)
                            {
                                tosave.AssetTypeID = rec.AssetTypeID;
                                // Keeps the creation date and creator given by the caller's
                                // record, while DU and UpdatedByID take the current time and user.
                                tosave.DC = rec?.DC ?? DateTime.Now;
                                tosave.CreatedByID = rec?.CreatedByID ?? CurrentUser._CurrentUser.LoggedUserID;
                                await _db.UpdateAsync(tosave);
                                log.Message = $"Data updated. AssetTypeID:{rec.AssetTypeID}. AssetType:{tosave.AssetTypeName}";
                                await _logger.CreateLog(log);
                                return (true, "Success!");
                            }
                            else
                                _msg = "Already exist!";
                        }
                        else
                            _msg = "Does not exist!";
                    }
                    else
                    {
                        // The insert path makes the same name comparison against all rows but does
                        // not check IsLimitReached.
                        var checkExist = await _db.Table<TblAssetType>().Where(a => a.AssetTypeName.ToLower().Replace(" ", "") == rec.AssetTypeName.ToLower().Replace(" ", "")).FirstOrDefaultAsync();
                        if (checkExist==null)
                        {
                            // Once the insert finishes, the ID that SQLite assigned is set on
                            // tosave, which is why the log message below can include it.
                            await _db.InsertAsync(tosave);
                            log.Message = $"Inserted. AssetTypeID:{tosave.AssetTypeID} AssetType:{tosave.AssetTypeName}";
                            await _logger.CreateLog(log);
                            return (true, "Success!");
                        }
                    }
                    
                }

            }
            catch (Exception ex)
            {
                log.Error_Level = (int)LoggingLevel.EXCEPTION;
                log.Message = "Exception occured:" + ex.Message;
                _msg = "Error! Check logs.";
                await _logger.CreateLog(log);
            }
            return (_return, _msg);
        }

        /// <summary>
        /// Follows the same update and insert rules as CreateOrUpdate but returns only a bool. Here
        /// the creation date and creator on update come from the stored row, not from the imported
        /// one. Inserts also stop once IsLimitReached reports true. Each outcome writes exactly one
        /// log entry: success paths log and return early, and every other path logs at the end.
        /// </summary>
        public async Task<bool> CreateOrUpdateImport(object obj)
        {
            log.ModuleID = (int)ModuleList.AssetType;
            log.ModuleName = "AssetType";
            log.Error_Level = (int)LoggingLevel.INFORMATION;
            log.DC = DateTime.Now;

            bool _return = false;
            try
            {
                if (obj != null)
                {
                    var rec = (TblAssetType)obj;
                    var tosave = new TblAssetType
                    {
                        AssetTypeName = rec.AssetTypeName,
                        Description = rec.Description,
                        DC = DateTime.Now,
                        DU = DateTime.Now,
                        CreatedByID = CurrentUser._CurrentUser.LoggedUserID,
                        UpdatedByID = CurrentUser._CurrentUser.LoggedUserID,
                    };
                    if (rec.AssetTypeID>0)
                    {
                        var find = await _db.Table<TblAssetType>().FirstOrDefaultAsync(a => a.AssetTypeID == rec.AssetTypeID);
                        if (find != null)
                        {
                            var check = await _db.Table<TblAssetType>().Where(a => a.AssetTypeName.ToLower().Replace(" ", "") == rec.AssetTypeName.ToLower().Replace(" ", "") && a.AssetTypeID != rec.AssetTypeID).FirstOrDefaultAsync();
                            if (check == null)
                            {
                                // find is known to be non-null here, so these take the stored
                                // row's ID, creation date and creator.
                                tosave.AssetTypeID = find?.AssetTypeID ?? 0;
                                tosave.DC = find?.DC ?? DateTime.Now;
                                tosave.CreatedByID = find?.CreatedByID ?? CurrentUser._CurrentUser.LoggedUserID;
                                await _db.UpdateAsync(tosave);
                                log.Message = $"Data updated. AssetTypeID:{rec.AssetTypeID}. AssetType: {tosave.AssetTypeName}";
                                await _logger.CreateLog(log);
                                return true;
                            }
                            else
                            {
                                log.Message = $"AssetType already exist, not updated. AssetType:{rec.AssetTypeName}.";
                            }
                        }
                        else
                        {
                            log.Message = $"No record were found for update. AssetTypeID:{rec.AssetTypeID}. AssetType: {tosave.AssetTypeName}";
                        }
                    }
                    else
                    {
                        var checkExist = await _db.Table<TblAssetType>().Where(a => a.AssetTypeName.ToLower().Replace(" ", "") == rec.AssetTypeName.ToLower().Replace(" ", "")).FirstOrDefaultAsync();
                        if (checkExist != null)
                        {
                            log.Message = $"AssetType already exist! not inserted. AssetType:{rec.AssetTypeName}.";
                        }
                        else
                        {
                            // Because IsLimitReached also returns true when it fails, a counting
                            // error blocks the insert as well.
                            var reachLimit = await IsLimitReached();
                            if (reachLimit)
                            {
                                log.Message = $"Limit reached! not inserted: {tosave.AssetTypeName}";
                            }
                            else
                            {
                                await _db.InsertAsync(tosave);
                                log.Message = $"Inserted. AssetTypeID:{tosave.AssetTypeID}. AssetType: {tosave.AssetTypeName}";
                                await _logger.CreateLog(log);
                                return true;
                            }
                        }
                    }
                   
                }

            }
            catch (Exception ex)
            {
                log.Error_Level = (int)LoggingLevel.EXCEPTION;
                log.Message = "Exception occured: " + ex.Message;
            }
            await _logger.CreateLog(log);
            return _return;
        }

        /// <summary>
        /// Refuses to delete ID 1, logging once and returning false. A delete that removes at least
        /// one row logs and returns true. A missing ID and an exception both fall through to the
        /// single log entry at the end, and the method returns false.
        /// </summary>
        public async Task<bool> DeleteData(int local_id)
        {
            log.ModuleID = (int)ModuleList.AssetType;
            log.ModuleName = "AssetType";
            log.Error_Level = (int)LoggingLevel.INFORMATION;
            log.DC = DateTime.Now;
            bool _return = false;
            try
            {
                if (local_id == 1)
                {
                    log.Message = $"Cannot delete system generated asset type.";
                    await _logger.CreateLog(log);
                    return false;
                }
                // The delete runs straight from the filtered query, and its result is the number
                // of rows removed.
                var data = await _db.Table<TblAssetType>().Where(a => a.AssetTypeID == local_id).DeleteAsync();
                if (data > 0)
                {
                    log.Message = $"Deleted asset type AssetTypeID:{local_id}.";
                    await _logger.CreateLog(log);
                    return true;
                }
                else
                {
                    log.Message = $"No record were found for deletion. AssetTypeID: {local_id}";
                }
            }
            catch (Exception ex)
            {
                log.Error_Level = (int)LoggingLevel.EXCEPTION;
                log.Message = $"Exception occured while deleting AssetTypeID:{local_id}. Error:{ex.Message}";
            }
            await _logger.CreateLog(log);
            return _return;
        }
    }
}
