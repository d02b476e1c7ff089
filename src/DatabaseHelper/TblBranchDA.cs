/*
 * Reads and writes branch rows in the local SQLite database through one async connection, and
 * joins TblLocation and TblBranchArea when listing. GetData and GetTotalBranchCount share the same
 * location and keyword conditions. Condition builds the keyword, location, branch and description
 * conditions for GetBranchData, and CountBranchesFiltered repeats them, adding a date range in
 * SQL. CreateOrUpdate and CreateOrUpdateImport treat a BranchID above zero as an update and
 * anything else as an insert. Both reject a name already used in the same location, ignoring case
 * and spaces. The write methods and DeleteData record their outcome by filling the shared log
 * object and passing it to the injected logger, while most read methods catch exceptions and
 * return a fallback value instead of throwing.
 */
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using SQLite;
using Xamarin.Forms;
using System.Collections.Generic;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace MelvaRix.DatabaseHelper
{
    /// <summary>
    /// Each instance opens its own connection, so every method here runs against the database file
    /// at App.DatabaseLocation.
    /// </summary>
    public class TblBranchDA : ITblBranchDA
    {
        /// <summary>
        /// Resolved once when the object is built; every write method hands the shared log record
        /// to this logger.
        /// </summary>
        ILogsDA _logger = DependencyService.Get<ILogsDA>();
        /// <summary>
        /// A single log record reused by CreateOrUpdate, CreateOrUpdateImport and DeleteData, each
        /// of which overwrites its module, level, timestamp and message before logging.
        /// </summary>
        TblLogs log = new TblLogs();
        private readonly SQLiteAsyncConnection _db;
        public TblBranchDA()
        {           
            // Wait blocks the constructor until the table exists, so no method can query TblBranch
            // before it has been created.
            _db = new SQLiteAsyncConnection(App.DatabaseLocation);
            _db.CreateTableAsync<TblBranch>().Wait();
        } 
        /// <summary>
        /// Returns true once the table holds 10 or more branches, e.g. 9 rows gives false and 10
        /// gives true.
        /// </summary>
        public async Task<bool> IsLimitReached()
        {
            try
            {
                int totalLimit = 10;
                int i = await _db.Table<TblBranch>().CountAsync();
                if (i >= totalLimit)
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
                // On failure the toast is shown and execution falls through to return true, so
                // callers see the limit as reached whenever the count cannot be read.
                Toaster.ShowToast("Retrieving limit error" + ex.Message);
            }

            return true;
        }
        /// <summary>
        /// Counts every row in TblBranch with no filter, returning 0 if the count fails.
        /// </summary>
        public async Task<int> CountData()
        {
            try
            {
                int i = await _db.Table<TblBranch>().CountAsync();
                return i;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast("Counting error" + ex.Message);
            }
            return 0;
        }
        
        /// <summary>
        /// With the default locationD of 0 the condition becomes LocationID &gt; 0, so only one
        /// placeholder is needed whether or not a location is chosen.
        /// </summary>
        public async Task<int> GetTotalBranchCount(int locationD = 0, string str = null)
        {
            try
            {
                // A null str gives "%%", which LIKE matches against any non-null value, so the
                // keyword test then passes on every row with at least one non-null name,
                // description or location name.
                var kw = ("%" + str?.ToLower() + "%");
                var locateCond = "WHERE TblBranch.LocationID > ? ";
                if (locationD != 0) locateCond = "WHERE TblBranch.LocationID = ? ";

                var query = $@"SELECT COUNT(BranchID) FROM TblBranch 
                              LEFT JOIN TblLocation ON TblBranch.LocationID = TblLocation.LocationID {locateCond}" +
                              "AND (LOWER(TblBranch.BranchName) LIKE ? OR LOWER(TblBranch.Description) LIKE ? OR LOWER(TblLocation.LocationName) LIKE ?) ";

                // Parameter order must follow the placeholders: location first, then the keyword
                // once for each of the three LIKE tests.
                int totalRecords = await _db.ExecuteScalarAsync<int>(query, locationD, kw, kw, kw);                
                Console.WriteLine(totalRecords);

                return totalRecords;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);               
            }
            // Both a failed query and a shown exception end with a count of 0.
            return 0;
        }
        /// <summary>
        /// Only BranchID and BranchName are selected, so other TblBranch properties on the returned
        /// objects keep their default values.
        /// </summary>
        public async Task<List<TblBranch>> GetAssetBranches(int branchID = 0)
        {
            try
            {
                // When branchID is 0 or less the WHERE clause is dropped and all branches are
                // listed by name; the unused argument is still passed to QueryAsync.
                string _branchCond = branchID > 0 ? "WHERE BranchID = ? " : "";
                string query = @"SELECT BranchID, BranchName FROM TblBranch " + _branchCond + "ORDER BY BranchName ASC";

                var branches = await _db.QueryAsync<TblBranch>(query, branchID);

                return branches;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast("Error fetching branches: " + ex.Message);
                // Returns null on error, unlike most list methods here, which return an empty
                // list.
                return null;
            }
        }
        /// <summary>
        /// Lists BranchID and BranchName for one location, or for all locations when locationID is
        /// 0 or less, ordered by name and returning null on error.
        /// </summary>
        public async Task<List<TblBranch>> GetAssetBranchesByLocation(int locationID)
        {
            try
            {
                string _branchCond = locationID > 0 ? "WHERE LocationID = ? " : "";
                string query = @"SELECT BranchID, BranchName FROM TblBranch " + _branchCond + "ORDER BY BranchName ASC";

                var branches = await _db.QueryAsync<TblBranch>(query, locationID);

                return branches;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast("Error fetching branches: " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Builds the WHERE clause through Condition, runs the joined query newest first, then
        /// applies the date range and paging in memory.
        /// </summary>
        public async Task<List<TblBranch>> GetBranchData(FilterModel filter=null)
        {
            try
            {
                string query = "";
                // Starting with "WHERE 1=1 " lets Condition append every clause with a leading
                // AND.
                string userCondition = "WHERE 1=1 ";
                List<TblBranch> qry = new List<TblBranch>();                
                List<object> parameters = new List<object>();
                // Condition fills parameters in the same order it appends placeholders, so the
                // list can be passed straight to QueryAsync.
                userCondition = await Condition(parameters, filter, userCondition);

                query = $@"SELECT TblBranch.*, TblLocation.LocationName,
                            (SELECT COUNT(TblBranchArea.BranchAreaID) FROM TblBranchArea WHERE TblBranchArea.BranchID = TblBranch.BranchID) AS BranchAreaCount
                            FROM TblBranch
                            LEFT JOIN TblLocation ON TblBranch.LocationID = TblLocation.LocationID
                            {userCondition}
                            ORDER BY TblBranch.BranchID DESC";
                
                qry = await _db.QueryAsync<TblBranch>(query, parameters.ToArray());
                // With a null filter no paging is applied and every matching row is returned.
                if(filter != null)
                {                    

                    if (filter.DateTimeFrom != null && filter.DateTimeTo != null)
                    {
                        // A From year of 1 is the DateTime minimum, so such a range is ignored and
                        // only paging is applied.
                        if (filter.DateTimeFrom.Value.Year > 1)
                        {
                            var dateFrom = filter.DateTimeFrom.Value.Date;
                            // Moving To forward one day and back one tick makes the range include
                            // the whole final day, up to 23:59:59.9999999.
                            var dateTo = filter.DateTimeTo.Value.Date.AddDays(1).AddTicks(-1);

                            // Filtering happens before Skip and Take, so OffSet and PageSize count
                            // only rows inside the date range.
                            qry = qry.Where(a =>  a.DC >= dateFrom && a.DC <= dateTo)
                                      .Skip(filter.OffSet).Take(filter.PageSize).ToList();

                            Console.WriteLine($"Date From: {dateFrom} Date To: {dateTo}");
                            Console.WriteLine("Count: " + qry.Count);
                        }
                        else
                        {
                            qry = qry.Skip(filter.OffSet)
                               .Take(filter.PageSize).ToList();
                        }
                    }
                    else
                    {
                        qry = qry.Skip(filter.OffSet)
                                 .Take(filter.PageSize).ToList();
                    }
                }                   
                return qry;

            }
            catch (Exception ex)
            {   
                Toaster.ShowToast(GetType().Name + " DatabaseHelper Ex: " + ex.Message);
            }
            return new List<TblBranch>();
        }
        /// <summary>
        /// When a keyword is present it replaces the location, branch and description filters, and
        /// only the two LIKE tests are appended. The result is already computed, so it is returned
        /// as a completed task.
        /// </summary>
        public Task<string> Condition(List<object> parameters, FilterModel filter, string userCondition)
        {
            if (filter != null)
            {
                if (!string.IsNullOrEmpty(filter.WildCardKeyWord))
                {
                    userCondition += "AND (LOWER(TblBranch.BranchName) LIKE ? OR LOWER(TblBranch.Description) LIKE ? ) ";
                    // The keyword is added twice because the appended clause has two placeholders,
                    // one for BranchName and one for Description.
                    parameters.Add($"%{filter.WildCardKeyWord}%");
                    parameters.Add($"%{filter.WildCardKeyWord}%");
                }
                else
                {
                    // Zero means no filter for LocationID and BranchID, so a clause is added only
                    // when the ID is nonzero.
                    if (filter.LocationID != 0)
                    {
                        userCondition += "AND TblBranch.LocationID = ? ";
                        parameters.Add(filter.LocationID);
                    }
                    if (filter.BranchID != 0)
                    {
                        userCondition += "AND TblBranch.BranchID = ? ";
                        parameters.Add(filter.BranchID);
                    }
                    if (!string.IsNullOrWhiteSpace(filter.Description))
                    {
                        userCondition += "AND TblBranch.Description LIKE ? ";
                        parameters.Add($"%{filter.Description}%");
                    }
                }
            }
            return Task.FromResult(userCondition);
        }
        /// <summary>
        /// Counts TblBranch rows with the same keyword, location, branch and description rules as
        /// Condition, and applies the date range in SQL rather than in memory. There is no try
        /// block, so database errors reach the caller.
        /// </summary>
        public async Task<int> CountBranchesFiltered(FilterModel filter)
        {
            // TblLocation is not joined here, so the count depends only on TblBranch columns.
            string userCondition = "WHERE 1=1 ";
            List<object> parameters = new List<object>();
            if (filter != null)
            {
                if (!string.IsNullOrEmpty(filter.WildCardKeyWord))
                {
                    userCondition += "AND (LOWER(TblBranch.BranchName) LIKE ? OR LOWER(TblBranch.Description) LIKE ? ) ";
                    parameters.Add($"%{filter.WildCardKeyWord}%");
                    parameters.Add($"%{filter.WildCardKeyWord}%");
                }
                else
                {
                    if (filter.LocationID != 0)
                    {
                        userCondition += "AND TblBranch.LocationID = ? ";
                        parameters.Add(filter.LocationID);
                    }
                    if (filter.BranchID != 0)
                    {
                        userCondition += "AND TblBranch.BranchID = ? ";
                        parameters.Add(filter.BranchID);
                    }
                    if (!string.IsNullOrWhiteSpace(filter.Description))
                    {
                        userCondition += "AND TblBranch.Description LIKE ? ";
                        parameters.Add($"%{filter.Description}%");
                    }
                }

                if (filter.DateTimeFrom != null && filter.DateTimeTo != null)
                {                    
                    // As in GetBranchData, a From year of 1 skips the date clause, and To is
                    // widened to its last tick.
                    if (filter.DateTimeFrom.Value.Year > 1)
                    {
                        var dateFrom = filter.DateTimeFrom.Value.Date;
                        var dateTo = filter.DateTimeTo.Value.Date.AddDays(1).AddTicks(-1);
                        userCondition += "AND TblBranch.DC >= ? AND TblBranch.DC <= ? ";
                        parameters.Add(dateFrom);
                        parameters.Add(dateTo);                        
                    }
                }
                string query = $@"SELECT COUNT(*) 
                                FROM TblBranch                             
                                {userCondition}";
                
                var count = await _db.ExecuteScalarAsync<int>(query, parameters.ToArray());
                return count;
            }
            // A null filter returns 0 without querying.
            return 0;

        }
        /// <summary>
        /// Returns one page of branches newest first, with location name and area count, using the
        /// same location and keyword rules as GetTotalBranchCount.
        /// </summary>
        public async Task<List<TblBranch>> GetData(int pageSize, int offSet, int locationID = 0, string str = null)
        {
            try
            {
                // As in GetTotalBranchCount, a null str becomes "%%" and a zero locationID becomes
                // the LocationID > 0 test.
                var kw = ("%" + str?.ToLower() + "%");
                var locateCond = "WHERE TblBranch.LocationID > ? ";
                if (locationID != 0) locateCond = "WHERE TblBranch.LocationID = ? ";

                var query = $@"SELECT TblBranch.*, TblLocation.LocationName,
                               (SELECT COUNT(TblBranchArea.BranchAreaID) FROM TblBranchArea WHERE TblBranchArea.BranchID = TblBranch.BranchID) AS BranchAreaCount                        
                               FROM TblBranch 
                               LEFT JOIN TblLocation ON TblBranch.LocationID = TblLocation.LocationID {locateCond}" +
                               "AND (LOWER(TblBranch.BranchName) LIKE ? OR LOWER(TblBranch.Description) LIKE ? OR LOWER(TblLocation.LocationName) LIKE ?) ORDER BY TblBranch.BranchID DESC LIMIT ? OFFSET ? ";
                
                // The last two arguments fill LIMIT and OFFSET, e.g. pageSize 20 with offSet 40
                // returns rows 41 to 60 of the ordered result.
                var query_return = await _db.QueryAsync<TblBranch>(query, locationID, kw, kw, kw, pageSize, offSet);

                return query_return;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
            return new List<TblBranch>();
        }

        /// <summary>
        /// Returns branches with location name and area count for export, without paging or
        /// ordering.
        /// </summary>
        public async Task<List<TblBranch>> GetDataForExport(int locationID = 0)
        {
            try
            {                
                var qry = $@"SELECT TblBranch.*, TblLocation.LocationName,
                               (SELECT COUNT(TblBranchArea.BranchAreaID) FROM TblBranchArea WHERE TblBranchArea.BranchID = TblBranch.BranchID) AS BranchAreaCount                        
                               FROM TblBranch 
                               LEFT JOIN TblLocation ON TblBranch.LocationID = TblLocation.LocationID ";

                // With no location chosen the same argument is bound to BranchID > ?, so the
                // default of 0 selects every branch with a positive ID.
                if (locationID > 0) qry += "WHERE TblBranch.LocationID = ? ";
                else qry += "WHERE TblBranch.BranchID > ? ";

                var query_return = await _db.QueryAsync<TblBranch>(qry, locationID);

                return query_return;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
            return new List<TblBranch>();
        }

        /// <summary>
        /// Inserts every branch in one call; there is no try block, so a failing insert throws to
        /// the caller.
        /// </summary>
        public async Task InsertData(ObservableCollection<TblBranch> branches)
        {
            await _db.InsertAllAsync(branches);
        }

        /// <summary>
        /// Looks a branch up by BranchID and returns null when none matches or the query throws.
        /// </summary>
        public async Task<TblBranch> GetSingleData(int local_id)
        {
            try
            {
                return await _db.Table<TblBranch>().FirstOrDefaultAsync(a => a.BranchID == local_id);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);                
            }
            return null;
        }

        /// <summary>
        /// Checks whether a branch name already exists in the given location, ignoring case and
        /// spaces.
        /// </summary>
        public async Task<bool> IsBranchExist(string branch, int locationID)
        {
            try
            {
                // The input loses carriage returns and spaces, while stored names lose only spaces
                // before comparison.
                var normalizedData = branch.ToLower().Replace("\r","").Replace(" ", "");
                var find = await _db.Table<TblBranch>()
                    .FirstOrDefaultAsync(a => a.BranchName.ToLower().Replace(" ", "") == normalizedData && a.LocationID == locationID);
                
                return find == null ? false : true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Any exception, including a null branch name, reports the branch as existing, so
                // callers skip the insert.
                return true;
            }            
        }

        /// <summary>
        /// Maps a location name to its ID, comparing without case or spaces. It returns 0 when no
        /// location matches or the lookup throws, and CreateOrUpdateImport treats 0 as not found.
        /// </summary>
        public async Task<int> GetLocationID(string location)
        {
            try
            {                
                var normalizedLocation = location.ToLower().Replace("\r","").Replace(" ", "");
                var result = await _db.Table<TblLocation>()
                                    .FirstOrDefaultAsync(a => a.LocationName.ToLower().Replace(" ","") == normalizedLocation);

                return result?.LocationID ?? 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return 0;
        }
        
        /// <summary>
        /// Saves a branch from the form and returns a success flag with a message. A BranchID above
        /// zero updates that row, anything else inserts a new one, and a name clash in the same
        /// location leaves the default "Already exist!" message.
        /// </summary>
        public async Task<(bool, string)> CreateOrUpdate(object obj)
        {
            log.ModuleID = (int)LogsModule.Branch;
            log.ModuleName = "Branch";
            log.Error_Level = 1;
            log.DC = DateTime.Now;

            bool _return = false;
            // This default is also what a null obj returns, since nothing changes it on that path.
            String _msg = "Already exist!";
            try
            {
                if (obj != null)
                {
                    var rec = (TblBranch)obj;
                    // The record to write is built fresh with the current time and user for both
                    // created and updated fields; the update path then restores the original
                    // creation values.
                    var tosave = new TblBranch
                    {
                        LocationID = rec.LocationID,
                        BranchName = rec.BranchName,
                        Description = rec.Description,
                        DC = DateTime.Now,
                        DU = DateTime.Now,
                        CreatedByID = CurrentUser._CurrentUser.LoggedUserID,
                        UpdatedByID = CurrentUser._CurrentUser.LoggedUserID
                    };

                    if (rec.BranchID > 0)
                    {
                        var branchFinder = await _db.Table<TblBranch>().Where(a => a.BranchID == rec.BranchID).FirstOrDefaultAsync();
                        
                        //update save.
                        if (branchFinder != null)
                        {
                            // The duplicate check excludes the row being edited, so saving a
                            // branch under its own name is allowed.
                            var finder = await _db.Table<TblBranch>()
                                                     .Where(a => a.BranchName.ToLower().Replace(" ", "") == rec.BranchName.ToLower().Replace(" ", "")
                                                                     && a.LocationID == rec.LocationID && a.BranchID != rec.BranchID).FirstOrDefaultAsync();

                            if (finder != null) goto Finish;

                            tosave.BranchID = rec.BranchID;
                            // Keeps the creation time and creator carried on rec, so an update
                            // changes only the DU and UpdatedByID stamps.
                            tosave.DC = rec?.DC ?? DateTime.Now;
                            tosave.CreatedByID = rec?.CreatedByID ?? CurrentUser._CurrentUser.LoggedUserID;

                            await _db.UpdateAsync(tosave);

                            log.Message = $"Data updated. BranchID:{rec.BranchID}. Branch:{rec.BranchName}, Location:{rec.LocationName}";
                            await _logger.CreateLog(log);

                            return (true, "Success!");
                        } 
                        else
                        {
                            // An ID that no longer exists is reported as "Does not exist!" rather
                            // than inserted.
                            _msg = "Does not exist!";
                            goto Finish;
                        }                        
                    }

                    // Reached only for new branches; insert happens only when no branch with the
                    // same normalized name exists in that location.
                    var branchFind = await _db.Table<TblBranch>()
                                              .Where(a => a.BranchName.ToLower().Replace(" ", "") == rec.BranchName.ToLower().Replace(" ", "")
                                                        && a.LocationID == rec.LocationID).FirstOrDefaultAsync();

                    if (branchFind == null)
                    {
                        await _db.InsertAsync(tosave);
                        
                        // The logged BranchID is read from tosave after InsertAsync has run.
                        log.Message = $"Inserted. BranchID:{tosave.BranchID}, Branch:{rec.BranchName}, Location:{rec.LocationName}";
                        await _logger.CreateLog(log);

                        return (true, "Success!");
                    }
                }

                // Duplicate and missing-row paths jump here and return false without writing a log
                // entry.
                Finish:;
            }
            catch (Exception ex)
            {
                // Errors, including a failed cast of obj, are logged at level 2 and reported with
                // a generic message.
                log.Error_Level = 2;
                log.Message = "Exception occured:" + ex.Message;
                _msg = "Error! Check logs.";

                await _logger.CreateLog(log);
            }

            return (_return, _msg);
        }

        /// <summary>
        /// Saves one imported branch and returns true on success. The location is given by name and
        /// resolved to an ID first; every failure path writes one log entry and returns false.
        /// </summary>
        public async Task<bool> CreateOrUpdateImport(object obj)
        {
            log.ModuleID = (int)LogsModule.Branch;
            log.ModuleName = "Branch";
            log.Error_Level = 1;
            log.DC = DateTime.Now;

            bool _return = false;
            try
            {
                if (obj != null)
                {
                    var rec = (TblBranch)obj;

                    // Import rows name their location, so the ID is resolved here and written back
                    // to rec before any comparison uses it.
                    var locationID = await GetLocationID(rec.LocationName);
                    if(locationID == 0)
                    {
                        log.Message = "Location not found. Location:" + rec.LocationName + " for branch:" + rec.BranchName;
                        await _logger.CreateLog(log);
                        return false;
                    }
                    rec.LocationID = locationID;

                    var tosave = new TblBranch
                    {
                        LocationID = rec.LocationID,
                        BranchName = rec.BranchName,
                        Description = rec.Description,
                        DC = DateTime.Now,
                        DU = DateTime.Now,
                        CreatedByID = CurrentUser._CurrentUser.LoggedUserID,
                        UpdatedByID = CurrentUser._CurrentUser.LoggedUserID
                    };

                    if (rec.BranchID > 0)
                    {
                        // An update needs the ID and the resolved location to both match a stored
                        // row, so an imported row cannot move a branch to another location.
                        var find = await _db.Table<TblBranch>()
                            .FirstOrDefaultAsync(a => a.BranchID == rec.BranchID && a.LocationID == rec.LocationID);

                        if (find != null)
                        {
                            var finder = await _db.Table<TblBranch>()
                                        .FirstOrDefaultAsync(a => a.BranchName.ToLower().Replace(" ", "") == rec.BranchName.ToLower().Replace(" ", "")
                                                             && a.LocationID == rec.LocationID && a.BranchID != rec.BranchID);
                            if(finder == null)
                            {
                                // Creation time and creator are copied from the stored row, not
                                // from the imported data.
                                tosave.BranchID = find?.BranchID ?? 0;
                                tosave.DC = find?.DC ?? DateTime.Now;
                                tosave.CreatedByID = find?.CreatedByID ?? CurrentUser._CurrentUser.LoggedUserID;

                                await _db.UpdateAsync(tosave);

                                log.Message = $"Data updated. BranchID:{rec.BranchID}. Branch: {rec.BranchName}, Location:{rec.LocationName}";
                                await _logger.CreateLog(log);

                                return true;
                            }
                            else
                            {
                                log.Message = "Branch already exist, not updated. Branch:" + rec.BranchName + ", Location:" + rec.LocationName;
                                // Rejected rows only set the message here; the shared Finish block
                                // writes the log entry once.
                                goto Finish;
                            }
                            
                        }
                        else
                        {
                            log.Message = $"No record were found for update. BranchID:{rec.BranchID}. Branch: {rec.BranchName}, Location:{rec.LocationName}";
                            goto Finish;
                        }
                    }


                    // IsBranchExist also returns true when it throws, so a failed check blocks the
                    // insert.
                    var isBranchExist = await IsBranchExist(rec.BranchName, rec.LocationID);
                    if (isBranchExist)
                    {
                        log.Message = "Branch already exist! not inserted. Branch:" + rec.BranchName + ", Location:" + rec.LocationName;
                        goto Finish;
                    }

                    await _db.InsertAsync(tosave);

                    log.Message = $"Inserted. BranchID:{tosave.BranchID}. Branch:{rec.BranchName}, Location:{rec.LocationName}";
                    await _logger.CreateLog(log);

                    return true;
                }

            }
            catch (Exception ex)
            {
                log.Error_Level = 2;
                log.Message = "Exception occured:" + ex.Message;
            }

        // Every rejected, not-found and exception path ends here, logging the last message and
        // returning false.
        Finish:;

            await _logger.CreateLog(log);
            return _return;
        }

        /// <summary>
        /// Deletes a branch by ID and logs the outcome, returning true only when at least one row
        /// was removed.
        /// </summary>
        public async Task<bool> DeleteData(int local_id)
        {
            log.ModuleID = (int)LogsModule.Branch;
            log.ModuleName = "Branch";
            log.Error_Level = 1;
            log.DC = DateTime.Now;

            bool _return = false;            
            try
            {
                // BranchID 1 is refused and logged as the system-generated branch, so it always
                // stays in the table.
                if(local_id == 1)
                {
                    log.Message = string.Format("Cannot delete system generated branch.");
                    goto Finish;
                }

                // DeleteAsync returns the number of rows removed; 0 means no branch had this ID.
                var result = await _db.Table<TblBranch>().Where(a => a.BranchID == local_id).DeleteAsync();
                if(result > 0)
                {
                    log.Message = string.Format("Deleted branch BranchID:{0}.", local_id);
                    await _logger.CreateLog(log);

                    return true;
                }
                else
                {
                    log.Message = string.Format("No record were found for deletion. BranchID.: {0}", local_id);
                }                
            }
            catch (Exception ex)
            {
                log.Error_Level = 2;
                log.Message = string.Format("Exception occured while deleting BranchID:{0}. Error:{1}", local_id, ex.Message);
            }

        // Refusal, not-found and exception paths all reach this single log call and return false.
        Finish:;

            await _logger.CreateLog(log);
            return _return;
        }               
    }
}
