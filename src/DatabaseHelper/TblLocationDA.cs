/*
 * Stores and queries location records in the local SQLite database and writes an audit entry
 * through the logging service for each insert, update or delete attempt. Reads come in several
 * shapes: row counts, a filtered and paged list carrying a per-location branch count, a full
 * export, a single record and a name-existence check. Condition builds the WHERE clause and fills
 * the positional parameter list that GetLocationData passes to its query, while
 * CountLocationsFiltered builds the same clause itself plus a date range. Writes compare names
 * case-insensitively with spaces removed to keep names unique, and the write methods share one log
 * object held in a field.
 */
using MelvaRix;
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
    public class TblLocationDA : ITblLocationDA
    {
        /// <summary>
        /// Logging service resolved through DependencyService when the instance is created; every
        /// write method sends its audit entry here.
        /// </summary>
        ILogsDA _logger = DependencyService.Get<ILogsDA>();
        /// <summary>
        /// One log object shared by all write methods: each method resets ModuleID, ModuleName,
        /// Error_Level and DC before filling Message, so values from an earlier call are
        /// overwritten rather than carried over.
        /// </summary>
        TblLogs log = new TblLogs();
        /// <summary>
        /// Each instance opens its own async connection to the database file at
        /// App.DatabaseLocation.
        /// </summary>
        private readonly SQLiteAsyncConnection _db = new SQLiteAsyncConnection(App.DatabaseLocation);
        public TblLocationDA()
        {
            // Wait blocks the constructor until the table exists, so no query on this instance can
            // run before it is created.
            _db.CreateTableAsync<TblLocation>().Wait();
        }
        public async Task<bool> IsLimitReached()
        {
            try
            {
                // With a limit of one, the method reports the limit as reached once any row
                // exists: a count of 0 gives false and a count of 1 or more gives true.
                var maxLimit = 1;
                int countTotal = await _db.Table<TblLocation>().CountAsync();
                if (countTotal >= maxLimit)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                Toaster.ShowToast("Retrieving limit error" + ex.Message);
                // A failed count is treated as limit reached, so a caller that checks this before
                // adding a location is blocked rather than let through.
                return true;
            }
        }

        public async Task<int> CountData()
        {
            try
            {
                int _countVal = await _db.Table<TblLocation>().CountAsync();
                return _countVal;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast("Counting error" + ex.Message);
                // On failure this returns 0, which the caller cannot tell apart from an empty
                // table.
                return 0;
            }
        }
        public async Task<List<TblLocation>> GetAssetLocations()
        {
            try
            {
                // Only these two columns are selected, so every other property of the returned
                // objects keeps its default value.
                string cmd = "SELECT LocationID, LocationName FROM TblLocation";

                var locations = await _db.QueryAsync<TblLocation>(cmd);
                return locations;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast("Error fetching locations: " + ex.Message);
                // Returns null on failure, whereas the other list methods here return an empty
                // list.
                return null;
            }
        }


        public async Task<List<TblLocation>> GetLocationData(FilterModel filter = null)
        {
            try
            {
                var cmd = "";
                // Starting with WHERE 1=1 lets Condition append every clause with a leading AND
                // without checking whether it is the first one.
                var userCondition = $"WHERE 1=1 ";

                // Query Underlying Data
                List<TblLocation> qry = new List<TblLocation>();
                // Condition appends values here in the same order it appends ? placeholders, and
                // the query binds them by position.
                List<object> parameters = new List<object>();

                userCondition = await Condition(parameters, filter, userCondition);

                // The correlated subquery counts the TblBranch rows for each location into
                // BranchCount; rows come newest LocationID first.
                cmd =
                                @$"SELECT TblLocation.*,
                                (SELECT COUNT(TblBranch.BranchID) FROM TblBranch WHERE TblBranch.LocationID = TblLocation.LocationID) AS BranchCount
                                FROM TblLocation
                                {userCondition}
                                ORDER BY TblLocation.LocationID DESC";

                qry = await _db.QueryAsync<TblLocation>(cmd, parameters.ToArray());
                // Date filtering and paging happen in memory after every matching row has been
                // fetched; with a null filter the whole list is returned unpaged.
                if (filter != null)
                {
                    if (filter.DateTimeFrom != null && filter.DateTimeTo != null)
                    {
                        // A start year of 1 or below, as in a default DateTime, is treated as no
                        // date range and only paging is applied.
                        if (filter.DateTimeFrom.Value.Year > 1)
                        {
                            var dateFrom = filter.DateTimeFrom.Value.Date;
                            // Extends the end date to its last tick so the whole final day is
                            // included: any time on that day becomes one tick before the following
                            // midnight.
                            var dateTo = filter.DateTimeTo.Value.Date.AddDays(1).AddTicks(-1);

                            // Paging is applied after the date filter; for example OffSet 20 and
                            // PageSize 10 return the 21st to 30th matching rows.
                            qry = qry.Where(a => a.DC >= dateFrom && a.DC <= dateTo).Skip(filter.OffSet).Take(filter.PageSize).ToList();
                            Console.WriteLine($"Date From: {dateFrom} Date To: {dateTo}");
                            Console.WriteLine($"Count: {qry.Count}");
                        }
                        else
                        {
                            qry = qry.Skip(filter.OffSet).Take(filter.PageSize).ToList();
                        }
                    }
                    else
                    {
                        qry = qry.Skip(filter.OffSet).Take(filter.PageSize).ToList();
                    }
                }

                return qry;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(this.GetType().Name + " DatabaseHelper Ex: " + ex.Message);
                // Any failure yields an empty list after a toast, so callers never receive null
                // from this method.
                return new List<TblLocation>();
            }
        }

        /// <summary>
        /// Appends the filter clauses to userCondition and their values to parameters in matching
        /// order, returning the extended clause as an already completed task.
        /// </summary>
        public Task<string> Condition(List<object> parameters, FilterModel filter, string userCondition)
        {
            if (filter != null)
            {
                // A wildcard keyword takes precedence: when one is given, LocationID and
                // Description in the filter are ignored.
                if (!string.IsNullOrEmpty(filter.WildCardKeyWord))
                {
                    userCondition += "AND (LOWER(TblLocation.LocationName) LIKE ? OR LOWER(TblLocation.Description) LIKE ? ) ";
                    // The same value is added twice because the clause has two placeholders, one
                    // for the name and one for the description.
                    parameters.Add($"%{filter.WildCardKeyWord}%");
                    parameters.Add($"%{filter.WildCardKeyWord}%");
                }
                else
                {
                    var conditions = new List<string>();

                    // A LocationID of 0 means no ID filter.
                    if (filter.LocationID != 0)
                    {
                        conditions.Add("TblLocation.LocationID = ?");
                        parameters.Add(filter.LocationID);
                    }

                    if (!string.IsNullOrWhiteSpace(filter.Description))
                    {
                        var keywordTrimmed = filter.Description.Trim();
                        conditions.Add("LOWER(TblLocation.Description) LIKE ?");
                        // Inner spaces become % so the words may match with text between them; a
                        // Description of " main hall " becomes "%main%hall%".
                        parameters.Add("%" + keywordTrimmed.Replace(" ", "%") + "%");
                    }

                    if (conditions.Any())
                    {
                        // The conditions are joined with OR, so a row passes if it matches either
                        // the ID or the description.
                        userCondition += "AND (" + string.Join(" OR ", conditions) + ") ";
                    }
                }
            }

            return Task.FromResult(userCondition);
        }
        /// <summary>
        /// Counts the rows GetLocationData's filter would match, using the same keyword, ID and
        /// description rules but applying the date range in SQL; exceptions from the query are not
        /// caught here and reach the caller.
        /// </summary>
        public async Task<int> CountLocationsFiltered(FilterModel filter)
        {
            string countQuery = "WHERE 1=1 ";
            var parameters = new List<object>();

            if (filter != null)
            {
                if (!string.IsNullOrEmpty(filter.WildCardKeyWord))
                {
                    countQuery += "AND (LOWER(TblLocation.LocationName) LIKE ? OR LOWER(TblLocation.Description) LIKE ?) ";

                    parameters.Add("%" + filter.WildCardKeyWord + "%");
                    parameters.Add("%" + filter.WildCardKeyWord + "%");
                }
                else
                {
                    var conditions = new List<string>();

                    if (filter.LocationID != 0)
                    {
                        conditions.Add($"TblLocation.LocationID = ?");
                        parameters.Add(filter.LocationID);
                    }

                    if (!string.IsNullOrWhiteSpace(filter.Description))
                    {
                        var keywordTrimmed = filter.Description.Trim();
                        conditions.Add($"LOWER(TblLocation.Description) LIKE ?");
                        parameters.Add($"%{keywordTrimmed.Replace(" ", "%")}%");
                    }

                    if (conditions.Count > 0)
                    {
                        countQuery += $"AND ({string.Join(" OR ", conditions)}) ";
                    }
                }

                // The date range uses the same rule as GetLocationData: it applies only when both
                // ends are set and the start year is above 1.
                if (filter.DateTimeFrom != null && filter.DateTimeTo != null)
                {
                    if (filter.DateTimeFrom.Value.Year > 1)
                    {
                        var dateFrom = filter.DateTimeFrom.Value.Date;
                        var dateTo = filter.DateTimeTo.Value.Date.AddDays(1).AddTicks(-1);

                        // The two dates are added after any keyword or condition values so they
                        // line up with the last two placeholders.
                        countQuery += "AND TblLocation.DC >= ? AND TblLocation.DC <= ? ";

                        parameters.Add(dateFrom);
                        parameters.Add(dateTo);
                    }

                }

                var cmd = @$"SELECT COUNT(*) 
                        FROM TblLocation                             
                        {countQuery}";

                var countVal = await _db.ExecuteScalarAsync<int>(cmd, parameters.ToArray());

                return countVal;
            }
            // A null filter returns 0 without querying the table.
            return 0;
        }
        public async Task<List<TblLocation>> GetDataForExport()
        {
            try
            {
                // Export returns every location with its BranchCount, with no filter, ordering or
                // paging.
                var cmd =
                                @"SELECT 
                                TblLocation.*, 
                                (SELECT COUNT(TblBranch.BranchID) FROM TblBranch WHERE TblBranch.LocationID = TblLocation.LocationID) AS BranchCount
                                FROM TblLocation";

                var qry = await _db.QueryAsync<TblLocation>(cmd);

                return qry;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(this.GetType().Name + " DatabaseHelper Ex: " + ex.Message);
                return new List<TblLocation>();
            }
        }
        public async Task<TblLocation> GetSingleData(int local_id)
        {
            try
            {
                // Returns null both when no location has this ID and when the query fails.
                var qry = await _db.Table<TblLocation>().FirstOrDefaultAsync(a => a.LocationID == local_id);
                return qry;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }
        public async Task<bool> IsLocationExist(string location)
        {
            try
            {
                // The input loses carriage returns and spaces and is lowercased; the stored name
                // is only lowercased and stripped of spaces, so "North Wing\r" matches a stored
                // "north wing".
                string normalizedData = location.ToLower().Replace("\r", "").Replace(" ", "");
                var record = await _db.Table<TblLocation>().FirstOrDefaultAsync(a => a.LocationName.ToLower().Replace(" ", "") == normalizedData);
                return record != null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Returns true on failure, so a caller checking before an insert treats the name
                // as taken.
                return true;
            }
        }
        /// <summary>
        /// Returns a success flag and a message: a positive LocationID means update, anything else
        /// means insert; the default message "Already exist!" is returned for every path that sets
        /// no other, including when obj is not a TblLocation.
        /// </summary>
        public async Task<(bool, string)> CreateOrUpdate(object obj)
        {
            log.ModuleID = (int)LogModules.Locations;
            log.ModuleName = "Location";
            log.Error_Level = (int)LogErrorLevel.Normal;
            log.DC = System.DateTime.Now;
            bool _return = false;
            String _msg = "Already exist!";
            try
            {
                int retVal = 0;

                //Inserting || Updating
                var passedData = obj as TblLocation;
                if (passedData != null)
                {
                    // Update Existing
                    if (passedData.LocationID > 0)
                    {
                        // The update goes ahead only if a row with this ID is already stored;
                        // otherwise the message becomes "Does not exist!".
                        var oldRecord = await _db.Table<TblLocation>().Where(a => a.LocationID == passedData.LocationID).FirstOrDefaultAsync();
                        if (oldRecord != null)
                        {

                            // Check that no other location already uses the same name
                            var exist = await _db.Table<TblLocation>().Where(a => a.LocationName.ToLower().Replace(" ", "") == passedData.LocationName.ToLower().Replace(" ", "") && a.LocationID != passedData.LocationID).FirstOrDefaultAsync();
                            // Excluding the record's own ID lets a location keep its current name
                            // through an update; if another row holds the name, the method falls
                            // through with "Already exist!".
                            if (exist == null)
                            {
                                // Only DU is stamped here; every other column is written as the
                                // caller's object holds it.
                                passedData.DU = DateTime.Now;
                                retVal = await _db.UpdateAsync(passedData);

                                log.Message = $"Data updated. LocationID:{passedData.LocationID}. Location:{passedData.LocationName}";
                                await _logger.CreateLog(log);

                                return (true, "Success!");
                            }
                        }
                        else
                        {
                            _msg = "Does not exist!";
                        }
                    }
                    else
                    {
                        // For inserts the name is checked against every stored row using the same
                        // lowercase, space-free comparison.
                        var exist = await _db.Table<TblLocation>().Where(a => a.LocationName.ToLower().Replace(" ", "") == passedData.LocationName.ToLower().Replace(" ", "")).FirstOrDefaultAsync();
                        if (exist == null) // Insert New
                        {
                            passedData.DC = System.DateTime.Now;
                            passedData.DU = System.DateTime.Now;
                            retVal = await _db.InsertAsync(passedData);
                            // Success is reported only when the insert reports a row written;
                            // otherwise the default message is returned.
                            if (retVal > 0)
                            {
                                log.Message = $"Inserted. LocationID:{passedData.LocationID}. Location:{passedData.LocationName}";
                                await _logger.CreateLog(log);

                                return (true, "Success!");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error_Level = (int)LogErrorLevel.Critical;
                log.Message = "Exception occured:" + ex.Message;
                // The user sees a short message while the exception text goes into a log entry at
                // Critical level.
                _msg = "Error! Check logs.";

                await _logger.CreateLog(log);
            }
            return (_return, _msg);
        }

        /// <summary>
        /// Import path: builds a fresh record from only the name and description, stamped with the
        /// current user and time; updates keep DC and CreatedByID from the stored row. Success
        /// paths log and return early, all others are logged once at the end.
        /// </summary>
        public async Task<bool> CreateOrUpdateImport(object obj)
        {
            log.ModuleID = (int)LogModules.Locations;
            log.ModuleName = "Location";
            log.Error_Level = (int)LogErrorLevel.Normal;
            log.DC = System.DateTime.Now;

            bool _return = false;

            try
            {
                if (obj != null)
                {
                    // A direct cast, so an object that is not a TblLocation throws and ends in the
                    // catch block with a Critical log entry.
                    var rec = (TblLocation)obj;
                    var tosave = new TblLocation()
                    {
                        LocationName = rec.LocationName,
                        Description = rec.Description,
                        DC = System.DateTime.Now,
                        DU = System.DateTime.Now,
                        CreatedByID = CurrentUser._CurrentUser.LoggedUserID,
                        UpdatedByID = CurrentUser._CurrentUser.LoggedUserID
                    };
                    // Update Existing
                    if (rec.LocationID > 0)
                    {
                        var exist = await _db.Table<TblLocation>().FirstOrDefaultAsync(a => a.LocationID == rec.LocationID);
                        if (exist != null)
                        {
                            tosave.LocationID = exist?.LocationID ?? 0;
                            tosave.DC = exist?.DC ?? DateTime.Now;
                            tosave.DU = DateTime.Now;
                            tosave.CreatedByID = exist?.CreatedByID ?? CurrentUser._CurrentUser.LoggedUserID;
                            tosave.UpdatedByID = CurrentUser._CurrentUser.LoggedUserID;

                            await _db.UpdateAsync(tosave);

                            log.Message = "Data updated. LocationID:" + rec.LocationName;
                            await _logger.CreateLog(log);

                            return true;
                        }

                        // The message is only set here; it is written by the log call at the end
                        // of the method.
                        log.Message = $"No record were found for update. LocationID:{rec.LocationID}. Location:{tosave.LocationName}";
                    }
                    else
                    {
                        // Imported rows whose name already exists are skipped, not merged, and the
                        // outcome is logged as not inserted.
                        var exist = await _db.Table<TblLocation>().FirstOrDefaultAsync(a => a.LocationName.ToLower().Replace(" ", "") == tosave.LocationName.ToLower().Replace(" ", ""));
                        if (exist != null)
                        {
                            log.Message = "Location already exist! not inserted. Location:" + rec.LocationName;
                        }
                        else
                        {
                            await _db.InsertAsync(tosave);
                            log.Message = $"Inserted. LocationID:{tosave.LocationID}. Location:{tosave.LocationName}";
                            await _logger.CreateLog(log);
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error_Level = (int)LogErrorLevel.Critical;
                log.Message = "Exception occured:" + ex.Message;
            }

            await _logger.CreateLog(log);
            return _return;
        }

        /// <summary>
        /// Returns true only when a row was removed; every other outcome, including the protected
        /// ID, is logged and returns false.
        /// </summary>
        public async Task<bool> DeleteData(int local_id)
        {
            log.ModuleID = (int)LogModules.Locations;
            log.ModuleName = "Location";
            log.Error_Level = (int)LogErrorLevel.Normal;
            log.DC = System.DateTime.Now;

            bool _return = false;

            try
            {
                // LocationID 1 is refused, as its message says it is the system-generated
                // location.
                if (local_id == 1)
                {
                    log.Message = "Cannot delete system generated location.";
                }
                else
                {
                    // DeleteAsync returns the number of rows removed; TblBranch rows that
                    // reference this LocationID are left untouched by this call.
                    var retVal = await _db.Table<TblLocation>().Where(a => a.LocationID == local_id).DeleteAsync();
                    if (retVal > 0)
                    {
                        log.Message = $"Deleted location LocationID:{local_id}.";
                        await _logger.CreateLog(log);
                        return true;
                    }

                    log.Message = $"No record were found for deletion. LocationID.:{local_id}.";
                }
            }
            catch (Exception ex)
            {
                log.Error_Level = (int)LogErrorLevel.Critical;
                log.Message = $"Exception occured while deleting LocationID:{local_id}. Error: {ex.Message}";
            }

            // Reached by every path that did not return early, so each refusal, miss or exception
            // produces exactly one log entry.
            await _logger.CreateLog(log);
            return _return;
        }
    }
}
