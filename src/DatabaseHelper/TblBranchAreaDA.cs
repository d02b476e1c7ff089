/*
 * Keeps the SQLite table of branch areas and gives the app its reads and writes for them: counts,
 * paged and filtered lists, export and lookup queries, duplicate checks, and create, update,
 * import and delete. Each instance opens its own async connection and makes sure the table exists
 * before any query runs. Reads join TblBranch and TblLocation so that each row carries its branch
 * and location names, and they build their SQL with "?" placeholders whose argument order has to
 * match the text. Writes first test for a duplicate name within the same branch, then record the
 * outcome through the injected logs service, reusing one shared log object. Most failures are
 * caught and turned into a toast or a log entry plus a fallback value, not a thrown exception.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelvaRix.Utilities;
using Xamarin.Forms;
using MelvaRix.Models.Tables;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
namespace MelvaRix.DatabaseHelper
{
    public class TblBranchAreaDA : ITblBranchAreaDA
    {

        /// <summary>
        /// Log service resolved once per instance; every write method reports its outcome through
        /// it.
        /// </summary>
        private ILogsDA _logger = DependencyService.Get<ILogsDA>();
        /// <summary>
        /// A single log record shared by all write methods, and each call overwrites its fields, so
        /// overlapping calls on one instance mix their log data.
        /// </summary>
        private TblLogs log = new TblLogs();

        /// <summary>
        /// The second argument turns on sqlite-net's storing of DateTime values as ticks, so DC
        /// values are saved and compared in that form.
        /// </summary>
        private readonly SQLiteAsyncConnection _db = new SQLiteAsyncConnection(App.DatabaseLocation, true);
        public TblBranchAreaDA()
        {
            // Blocks until the table exists so that queries made right after construction don't
            // fail on a missing table.
            _db.CreateTableAsync<TblBranchArea>().Wait();
        }

        /// <summary>
        /// Reports whether the table already holds the fixed maximum of branch areas.
        /// </summary>
        public async Task<bool> IsLimitReached()
        {
            try
            {
                int limit = 10;

                int _count = await _db.Table<TblBranchArea>().CountAsync();

                // The limit is inclusive: a count of 10 or more gives true, while 9 gives false.
                if (_count >= limit)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {

                Toaster.ShowToast("Retrieving limit error" + ex.Message);
            }

            // Reached only after an error, so a failed count is treated as if the limit has been
            // hit.
            return true;
        }

        /// <summary>
        /// Returns the total row count, or 0 after showing a toast if the count fails.
        /// </summary>
        public async Task<int> CountData()
        {
            try
            {
                return await _db.Table<TblBranchArea>().CountAsync();

            }
            catch (Exception ex)
            {

                Toaster.ShowToast("Counting error" + ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Lists branch areas sorted by name and fills only BranchAreaID and BranchAreaName; other
        /// properties keep their defaults.
        /// </summary>
        public async Task<List<TblBranchArea>> GetAssetBranchAreasByBranch(int branchID)
        {
            try
            {
                // A branchID of 0 or less leaves out the WHERE clause, so every branch area is
                // returned.
                var branchFilter = branchID > 0 ? "WHERE BranchID = ? " : "";            
                string querry = "SELECT BranchAreaID, BranchAreaName FROM TblBranchArea " + branchFilter + "ORDER BY BranchAreaName ASC";
                List<TblBranchArea> data = await _db.QueryAsync<TblBranchArea>(querry, branchID);
                return data;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast("Error fetching branches: " + ex.Message);                
            }

            // Unlike the other list methods, this one returns null on error, not an empty list.
            return null;
        }

        /// <summary>
        /// Counts branch areas matching a branch and a search text, using the same filter as
        /// GetData so that paging totals agree with the pages.
        /// </summary>
        public async Task<int> GetTotalBranchAreaCount(int branchID = 0, string str = null)
        {
            try
            {
                // A null str gives the pattern "%%", which matches any non-null text, so the
                // search part filters out only rows where all three compared columns are null.
                string searchWildCard = "%" + str?.ToLower() + "%";
                // With branchID 0 the condition reads "BranchID > 0", which takes in every area
                // linked to a positive branch ID, and a non-zero ID switches it to an exact match.
                string branchCond = "WHERE TblBranchArea.BranchID > ? ";

                if (branchID != 0)
                {
                    branchCond = "WHERE TblBranchArea.BranchID = ? ";
                }

                string qry = "SELECT COUNT(BranchAreaID) FROM TblBranchArea \r\n" +
                             "                             LEFT JOIN TblBranch ON TblBranchArea.BranchID = TblBranch.BranchID " + branchCond + "AND (LOWER(TblBranchArea.BranchAreaName) LIKE ? OR LOWER(TblBranchArea.Description) LIKE ? OR LOWER(TblBranch.BranchName) LIKE ?) ";

                // Arguments follow the placeholder order: branch ID first, then the pattern once
                // for area name, description and branch name.
                int result = await _db.ExecuteScalarAsync<int>(
                    qry,
                    branchID,
                    searchWildCard,
                    searchWildCard,
                    searchWildCard
                );

                Console.WriteLine(result);
                return await Task.FromResult(result);
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);

            }
            return 0;
        }

        /// <summary>
        /// Returns one page of branch areas with branch and location names, newest ID first,
        /// filtered the same way as GetTotalBranchAreaCount.
        /// </summary>
        public async Task<List<TblBranchArea>> GetData(int pageSize, int offSet, int branchID = 0, string str = null)
        {
            try
            {
                string searchWildCard = "%" + str?.ToLower() + "%";
                string branchCond = "WHERE TblBranchArea.BranchID > ? ";

                if (branchID != 0)
                {
                    branchCond = "WHERE TblBranchArea.BranchID = ? ";
                }

                // TblBranch is joined before TblLocation because the location is reached through
                // the branch's LocationID.
                string qry ="SELECT TblBranchArea.*, TblBranch.BranchName, TblLocation.LocationName\r\n" +
                            "                               FROM TblBranchArea \r\n" +
                            "                               LEFT JOIN TblBranch ON TblBranchArea.BranchID = TblBranch.BranchID \r\n" +
                            "                               LEFT JOIN TblLocation ON TblBranch.LocationID = TblLocation.LocationID " + branchCond + "AND (LOWER(TblBranchArea.BranchAreaName) LIKE ? OR LOWER(TblBranchArea.Description) LIKE ? OR LOWER(TblBranch.BranchName) LIKE ?) " +
                            "ORDER BY TblBranchArea.BranchAreaID DESC LIMIT ? OFFSET ? ";

            
                // The last two arguments bind LIMIT and OFFSET; for example, pageSize 20 with
                // offSet 40 returns the 41st to 60th rows in descending ID order.
                List<TblBranchArea> data = await _db.QueryAsync<TblBranchArea>(
                    qry,
                    branchID,
                    searchWildCard,
                    searchWildCard,
                    searchWildCard,
                    pageSize,
                    offSet
                );
                return data;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(GetType().Name + " DatabaseHelper Ex: " + ex.Message);
            }

            // An error gives an empty list after a toast, so callers can loop over the result
            // without a null check.
            return new List<TblBranchArea>();
        }

        /// <summary>
        /// Returns branch areas matching a FilterModel, sorted by descending ID. SQL applies the
        /// field filters, and the date range and paging are applied in memory afterwards.
        /// </summary>
        public async Task<List<TblBranchArea>> GetBranchAreaData(FilterModel filter = null)
        {
            try
            {

                var query = "";
                var userCondition = "WHERE 1=1 ";
                var qry = new List<TblBranchArea>();
                var parameters = new List<object>();

                // Condition adds its SQL text and fills parameters in the same order, so the query
                // and its argument array stay aligned.
                userCondition = await Condition(parameters, filter, userCondition);

                query = "SELECT TblBranchArea.*, TblBranch.BranchName, TblLocation.LocationName\r\n" +
                "                          FROM TblBranchArea\r\n" +
                "                          LEFT JOIN TblBranch ON TblBranchArea.BranchID = TblBranch.BranchID\r\n" +
                "                          LEFT JOIN TblLocation ON TblBranch.LocationID = TblLocation.LocationID\r\n" +
                "                          " + userCondition + "\r\n" +
                "                          ORDER BY TblBranchArea.BranchAreaID DESC";


                // Every matching row is loaded before the date filter and paging are applied, so
                // the size of the read grows with the whole match and not with the page.
                qry = await _db.QueryAsync<TblBranchArea>(query, parameters.ToArray());
                // With a null filter nothing is skipped or taken, so the whole result comes back
                // unpaged.
                if (filter != null)
                {
                    if (filter.DateTimeFrom != null && filter.DateTimeTo != null)
                    {
                        // A year above 1 rules out DateTime.MinValue, so a default "from" date
                        // turns off the date range but paging still applies.
                        if (filter?.DateTimeFrom?.Year > 1)
                        {
                            DateTime dateFrom = filter.DateTimeFrom.Value.Date;
                            // Midnight of the next day minus one tick, which makes the "to" day
                            // fully inclusive.
                            DateTime dateTo = filter.DateTimeTo.Value.Date.AddDays(1).AddTicks(-1); // End of the day

                            // Paging runs after the date filter, so OffSet and PageSize count only
                            // rows inside the range.
                            qry = qry.Where(a => a.DC >= dateFrom && a.DC <= dateTo).Skip(filter.OffSet).Take(filter.PageSize).ToList();

                            Console.WriteLine($"Date From: {dateFrom} Date To: {dateTo}");
                            Console.WriteLine("Count: " + qry.Count);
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


                return await Task.FromResult(qry);
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(GetType().Name + " DatabaseHelper Ex: " + ex.Message);
            }

            return new List<TblBranchArea>();
        }

        /// <summary>
        /// Adds AND clauses to userCondition for each set field of the filter and appends the
        /// matching values to parameters, which the caller owns and has to pass in the same order.
        /// It returns the extended condition text.
        /// </summary>
        public Task<string> Condition(List<object> parameters, FilterModel filter, string userCondition)
        {
            if (filter != null)
            {
                if (!string.IsNullOrEmpty(filter.WildCardKeyWord))
                {
                    // A keyword searches name and description, and the early return below means
                    // that branch, area, location and description filters are ignored while a
                    // keyword is set.
                    userCondition += "AND (LOWER(TblBranchArea.BranchAreaName) LIKE ? OR LOWER(TblBranchArea.Description) LIKE ? ) ";
                    // Added twice because the clause has two placeholders.
                    parameters.Add("%" + filter.WildCardKeyWord + "%");
                    parameters.Add("%" + filter.WildCardKeyWord + "%");

                    return Task.FromResult(userCondition);
                }

                // A value of 0 means that this filter is not set; the same rule holds for
                // BranchAreaID and LocationID.
                if (filter.BranchID != 0)
                {
                    userCondition += "AND TblBranchArea.BranchID = ? ";
                    parameters.Add(filter.BranchID);
                }

                if (filter.BranchAreaID != 0)
                {
                    userCondition += "AND TblBranchArea.BranchAreaID = ? ";
                    parameters.Add(filter.BranchAreaID);
                }

                if (filter.LocationID != 0)
                {
                    userCondition += "AND TblBranch.LocationID = ? ";
                    parameters.Add(filter.LocationID);
                }

                // Whitespace-only text is treated as unset.
                if (!string.IsNullOrWhiteSpace(filter.Description))
                {
                    userCondition += "AND TblBranchArea.Description LIKE ? ";
                    parameters.Add("%" + filter.Description + "%");
                }
            }

            return Task.FromResult(userCondition);
        }

        /// <summary>
        /// Counts the rows GetBranchAreaData would select, for paging totals. It uses the same
        /// keyword-or-fields rule but applies the date range in SQL. There is no try/catch here, so
        /// database errors reach the caller.
        /// </summary>
        public async Task<int> CountBranchAreasFiltered(FilterModel filter)
        {
            var userCondition = "WHERE 1=1 ";
            var parameters = new List<object>();

            if (filter != null)
            {
                // Same precedence as Condition: a keyword replaces the branch, area, location and
                // description filters.
                if (!string.IsNullOrEmpty(filter.WildCardKeyWord))
                {
                    userCondition += "AND (LOWER(TblBranchArea.BranchAreaName) LIKE ? OR LOWER(TblBranchArea.Description) LIKE ? ) ";
                    parameters.Add("%" + filter.WildCardKeyWord + "%");
                    parameters.Add("%" + filter.WildCardKeyWord + "%");
                }
                else
                {
                    if (filter.BranchID != 0)
                    {
                        userCondition += "AND TblBranchArea.BranchID = ? ";
                        parameters.Add(filter.BranchID);
                    }

                    if (filter.BranchAreaID != 0)
                    {
                        userCondition += "AND TblBranchArea.BranchAreaID = ? ";
                        parameters.Add(filter.BranchAreaID);
                    }

                    if (filter.LocationID != 0)
                    {
                        userCondition += "AND TblBranch.LocationID = ? ";
                        parameters.Add(filter.LocationID);
                    }

                    if (!string.IsNullOrWhiteSpace(filter.Description))
                    {
                        userCondition += "AND TblBranchArea.Description LIKE ? ";
                        parameters.Add("%" + filter.Description + "%");
                    }
                }


                // Unlike the field filters, the date range applies whether or not a keyword is
                // set.
                if (filter.DateTimeFrom != null && filter.DateTimeTo != null)
                {
                    if (filter?.DateTimeFrom?.Year > 1)
                    {
                        DateTime dateFrom = filter.DateTimeFrom.Value.Date;
                        DateTime dateTo = filter.DateTimeTo.Value.Date.AddDays(1).AddTicks(-1); // End of the day

                        // The two bounds are inclusive and follow the same midnight-to-last-tick
                        // rule as GetBranchAreaData.
                        userCondition += "AND TblBranchArea.DC >= ? AND TblBranchArea.DC <= ? ";
                        parameters.Add(dateFrom);
                        parameters.Add(dateTo);
                    }
                }


                var query = "SELECT COUNT(*) \r\n" +
                               "                               FROM TblBranchArea\r\n" +
                               "                               LEFT JOIN TblBranch ON TblBranchArea.BranchID = TblBranch.BranchID\r\n" +
                               "                               LEFT JOIN TblLocation ON TblBranch.LocationID = TblLocation.LocationID\r\n" +
                               "                               " + userCondition;

                int result = await _db.ExecuteScalarAsync<int>(query, parameters.ToArray());
                return await Task.FromResult(result);
            }
            // A null filter returns 0 without querying, not the total count.
            return 0;

        }

        /// <summary>
        /// Returns branch areas with their branch names, for export, either for one branch or for
        /// all of them.
        /// </summary>
        public async Task<List<TblBranchArea>> GetDataForExport(int branchID = 0)
        {
            try
            {
                string qry = "SELECT TblBranchArea.*, TblBranch.BranchName\r\n" +
                               "                               FROM TblBranchArea \r\n" +
                               "                               LEFT JOIN TblBranch ON TblBranchArea.BranchID = TblBranch.BranchID ";

                if (branchID > 0)
                {
                    qry += "WHERE TblBranchArea.BranchID = ? ";
                }
                else
                {
                    // With no branch given, "BranchAreaID > 0" selects every row with a positive
                    // ID, which lets the same single argument bind in both cases.
                    qry += "WHERE TblBranchArea.BranchAreaID > ? ";
                }


                List<TblBranchArea> data = await _db.QueryAsync<TblBranchArea>(qry, branchID);
                return data;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(GetType().Name + " DatabaseHelper Ex: " + ex.Message);
            }

            return new List<TblBranchArea>();
        }

        /// <summary>
        /// Looks up one branch area by ID, returning null when it is missing or when the lookup
        /// fails.
        /// </summary>
        public async Task<TblBranchArea> GetSingleData(int local_id)
        {
            try
            {
                return await _db.Table<TblBranchArea>().FirstOrDefaultAsync(a => a.BranchAreaID == local_id);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Checks whether a branch already has an area with the same name, ignoring case and
        /// spaces.
        /// </summary>
        public async Task<bool> IsBranchAreaExist(string branch_area, int branchID)
        {
            try
            {
                // The input also has carriage returns stripped, which helps with imported lines;
                // the stored name only has spaces removed and is lowercased.
                var normalizedData = branch_area.ToLower().Replace("\r", "").Replace(" ", "");
                var data = await _db.Table<TblBranchArea>().FirstOrDefaultAsync(a => (a.BranchAreaName.ToLower().Replace(" ", "") == normalizedData) && a.BranchID == branchID);
                return (data != null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            // An error reports "exists", so the import path skips the insert instead of risking a
            // duplicate.
            return true;
        }

        /// <summary>
        /// Resolves a branch name to its ID with the same case- and space-insensitive matching,
        /// giving 0 when no branch matches or on error.
        /// </summary>
        public async Task<int> GetBranchID(string branch)
        {
            try
            {

                var normalizedData = branch.ToLower().Replace("\r", "").Replace(" ", "");
                var data = await _db.Table<TblBranch>().FirstOrDefaultAsync(a => (a.BranchName.ToLower().Replace(" ", "") == normalizedData));
                // 0 serves as the "not found" marker that CreateOrUpdateImport checks for.
                return data?.BranchID ?? 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return 0;
        }


        /// <summary>
        /// Saves a branch area from the form: an update when BranchAreaID is positive, otherwise an
        /// insert. The result pairs a success flag with a message for the user.
        /// </summary>
        public async Task<(bool IsRecordAvailable, string AlertMsg)> CreateOrUpdate(object obj)
        {
            log.ModuleID = (int)ModuleID.BranchArea;
            log.ModuleName = "BranchArea";
            log.Error_Level = 1;
            log.DC = DateTime.Now;

            bool _return = false;
            // Default result, returned when obj is null or when an insert finds a same-named area
            // in the branch.
            string _msg = "Already exist!";
            try
            {
                if (obj != null)
                {
                    TblBranchArea rec = (TblBranchArea)obj;

                    // Built fresh so that only the listed fields are written, with creation and
                    // update stamps set to now and to the logged-in user.
                    var tosave = new TblBranchArea()
                    {
                        BranchID = rec.BranchID,
                        BranchAreaName = rec.BranchAreaName,
                        Description = rec.Description,
                        DC = System.DateTime.Now,
                        DU = System.DateTime.Now,
                        CreatedByID = CurrentUser._CurrentUser.LoggedUserID,
                        UpdatedByID = CurrentUser._CurrentUser.LoggedUserID,
                    };


                    if (rec.BranchAreaID > 0)
                    {
                        var find = await _db.Table<TblBranchArea>().Where(a => a.BranchAreaID == rec.BranchAreaID).FirstOrDefaultAsync();
                        if (find != null)
                        {

                            // Duplicate check for an update leaves out the record itself, so
                            // saving an area under its own name still succeeds.
                            var data = await _db.Table<TblBranchArea>().FirstOrDefaultAsync(a => (a.BranchAreaName.ToLower().Replace(" ", "") == rec.BranchAreaName.ToLower().Replace(" ", "")) && a.BranchID == rec.BranchID && a.BranchAreaID != rec.BranchAreaID);
                            if (data != null)
                            {
                                return (_return, _msg);
                            }

                            tosave.BranchAreaID = rec.BranchAreaID;
                            // The update keeps the creation date and creator carried on the
                            // incoming record, while DU and UpdatedByID take the current time and
                            // user.
                            tosave.DC = rec?.DC ?? DateTime.Now;
                            tosave.CreatedByID = rec?.CreatedByID ?? CurrentUser._CurrentUser.LoggedUserID;

                            await _db.UpdateAsync(tosave);
                            log.Message = $"Data updated. BranchAreaID:{rec.BranchAreaID}. BranchArea:{rec.BranchAreaName}, Branch:{rec.BranchName}";
                            await _logger.CreateLog(log);
                            return (true, "Success!");
                        }
                        else
                        {
                            _msg = "Does not exist!";
                            return (_return, _msg);
                        }
                    }


                    // The insert path is reached only when BranchAreaID is 0 or less; a positive
                    // ID always returns inside the block above.
                    var check = await _db.Table<TblBranchArea>().FirstOrDefaultAsync(a => (a.BranchAreaName.ToLower().Replace(" ", "") == rec.BranchAreaName.ToLower().Replace(" ", "")) && a.BranchID == rec.BranchID);
                    if (check == null)
                    {
                        await _db.InsertAsync(tosave);
                        // The log reads tosave.BranchAreaID after InsertAsync, so it shows
                        // whatever ID the insert left on the object.
                        log.Message = $"Inserted. BranchAreaID:{tosave.BranchAreaID}, BranchArea:{rec.BranchAreaName}, Branch:{rec.BranchName}";
                        await _logger.CreateLog(log);
                        return (true, "Success!");
                    }

                }
            }
            catch (Exception ex)
            {
                // Level 2 marks an exception, while level 1 is used for normal outcomes.
                log.Error_Level = 2;
                log.Message = "Exception occured:" + ex.Message;
                _msg = "Error! Check logs.";
                await _logger.CreateLog(log);
            }


            return (_return, _msg);

        }
        /// <summary>
        /// Saves one imported branch area, matching its branch by name instead of by ID. Each call
        /// writes exactly one log entry, either before an early return or at the shared CreateLog
        /// at the end.
        /// </summary>
        public async Task<bool> CreateOrUpdateImport(object obj)
        {
            log.ModuleID = (int)ModuleID.BranchArea;
            log.ModuleName = "BranchArea";
            log.Error_Level = 1;
            log.DC = DateTime.Now;

            bool _return = false;
            try
            {
                if (obj != null)
                {
                    TblBranchArea rec = (TblBranchArea)obj;

                    // Imported rows carry a branch name, and an unknown name rejects the row.
                    int branchID = await GetBranchID(rec.BranchName);
                    if (branchID == 0)
                    {
                        log.Message = "Branch not found. Branch:" + rec.BranchName + " for branch area:" + rec.BranchAreaName;
                        await _logger.CreateLog(log);
                        return false;
                    }

                    // Overwrites the caller's BranchID with the resolved one.
                    rec.BranchID = branchID;

                    var tosave = new TblBranchArea()
                    {
                        BranchID = rec.BranchID,
                        BranchAreaName = rec.BranchAreaName,
                        Description = rec.Description,
                        DC = System.DateTime.Now,
                        DU = System.DateTime.Now,
                        CreatedByID = CurrentUser._CurrentUser.LoggedUserID,
                        UpdatedByID = CurrentUser._CurrentUser.LoggedUserID
                    };
                    if (rec.BranchAreaID > 0)
                    {
                        var find = await _db.Table<TblBranchArea>().FirstOrDefaultAsync(a => a.BranchAreaID == rec.BranchAreaID);
                        if (find != null)
                        {
                            var data = await _db.Table<TblBranchArea>().FirstOrDefaultAsync(a => (a.BranchAreaName.ToLower().Replace(" ", "") == rec.BranchAreaName.ToLower().Replace(" ", "")) && a.BranchID == rec.BranchID && a.BranchAreaID != rec.BranchAreaID);
                            if (data == null)
                            {
                                // Unlike CreateOrUpdate, the update keeps the creation date and
                                // creator from the stored record, not from the imported row.
                                tosave.BranchAreaID = find?.BranchAreaID ?? 0;
                                tosave.DC = find?.DC ?? DateTime.Now;
                                tosave.DU = System.DateTime.Now;
                                tosave.CreatedByID = find?.CreatedByID ?? CurrentUser._CurrentUser.LoggedUserID;
                                tosave.UpdatedByID = CurrentUser._CurrentUser.LoggedUserID;

                                await _db.UpdateAsync(tosave);
                                log.Message = $"Data updated. BranchAreaID:{rec.BranchAreaID}. BranchArea: {rec.BranchAreaName}, Branch:{rec.BranchName}";
                                await _logger.CreateLog(log);
                                return true;
                            }
                            else
                            {
                                // Failure branches only set the message; it is written once by the
                                // CreateLog after the catch.
                                log.Message = "Branch area already exist, not updated. BranchArea:" + rec.BranchAreaName + ", Branch:" + rec.BranchName;
                            }
                        }
                        else
                        {
                            log.Message = $"No record were found for update. BranchAreaID:{rec.BranchAreaID}. BranchArea: {rec.BranchAreaName}, Branch:{rec.BranchName}";
                        }

                    }
                    else
                    {
                        // Uses IsBranchAreaExist, which also strips carriage returns from the
                        // imported name before comparing.
                        bool isBranchAreaExist = await IsBranchAreaExist(rec.BranchAreaName, rec.BranchID);
                        if (isBranchAreaExist)
                        {
                            log.Message = "Branch area already exist! not inserted. BranchArea:" + rec.BranchAreaName + ", Branch:" + rec.BranchName;
                        }
                        else
                        {
                            await _db.InsertAsync(tosave);
                            log.Message = $"Inserted. BranchAreaID:{tosave.BranchAreaID}. BranchArea:{rec.BranchAreaName}, Branch:{rec.BranchName}";
                            await _logger.CreateLog(log);
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error_Level = 2;
                log.Message = "Exception occured:" + ex.Message;
            }

            await _logger.CreateLog(log);
            return _return;
        }

        /// <summary>
        /// Deletes a branch area by ID and logs the result, writing one log entry per call in the
        /// same way as the import.
        /// </summary>
        public async Task<bool> DeleteData(int local_id)
        {
            log.ModuleID = (int)ModuleID.BranchArea;
            log.ModuleName = "BranchArea";
            log.Error_Level = 1;
            log.DC = DateTime.Now;

            bool _return = false;
            try
            {
                // ID 1 is protected as the system-generated area and is never deleted.
                if (local_id == 1)
                {
                    log.Message = "Cannot delete system generated branch area.";
                }
                else
                {
                    int result = await _db.Table<TblBranchArea>().Where(a => a.BranchAreaID == local_id).DeleteAsync();
                    // DeleteAsync returns the number of rows removed, so 0 means that no row had
                    // this ID.
                    if (result > 0)
                    {
                        log.Message = $"Deleted branch area BranchAreaID:{local_id}";
                        await _logger.CreateLog(log);
                        return true;
                    }
                    else
                    {
                        log.Message = $"No record were found for deletion. BranchAreaID: {local_id}";
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error_Level = 2;
                log.Message = $"Exception occure while deleting BranchAreaID:{local_id}. Error:{ex.Message}";
            }

            await _logger.CreateLog(log);
            return _return;
        }
    }


}
