/*
 * Provides data access for TblAssetCondition rows in the local SQLite database through
 * sqlite-net's async connection: counting, searched and paged reads, export, bulk insert,
 * create/update (interactive and import), and delete. Read methods catch their own exceptions,
 * show a toast or write to the console, and return a fallback value. Write methods fill the shared
 * log field with module details and an outcome message, then hand it to the logger from
 * DependencyService. Because that log object lives as long as the instance, a value such as
 * Error_Level set in one call is still present in the next call unless that call overwrites it.
 * Duplicate-name checks compare names after lowercasing and removing spaces, so "Good Condition"
 * and "goodcondition" count as the same name.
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
    public class TblAssetConditionDA: ITblAssetConditionDA
    {
        /// <summary>
        /// Resolved once per instance from Xamarin's DependencyService; every write method sends
        /// its outcome through this logger.
        /// </summary>
        ILogsDA _logger = DependencyService.Get<ILogsDA>();
        /// <summary>
        /// Single log entry reused and mutated by CreateOrUpdate, CreateOrUpdateImport and
        /// DeleteData rather than created per call.
        /// </summary>
        TblLogs log = new TblLogs();
        /// <summary>
        /// Each instance opens its own async connection to the file at App.DatabaseLocation.
        /// </summary>
        private readonly SQLiteAsyncConnection _db = new SQLiteAsyncConnection(App.DatabaseLocation);
        public TblAssetConditionDA()
        {
            // Blocks the constructor until the table exists, so no method can run a query before
            // the table is created.
            _db.CreateTableAsync<TblAssetCondition>().Wait();
        }

        #region Create


        /// <summary>
        /// Reports whether the table already holds the maximum number of rows. With 10 rows, 10
        /// &gt;= 10 gives true; with 9 rows it gives false. If counting throws, it shows a toast
        /// and still returns true, so CreateOrUpdateImport refuses the insert.
        /// </summary>
        public async Task<bool> IsLimitReached()
        {
            try
            {
                // Fixed cap on stored asset conditions, checked only by CreateOrUpdateImport.
                int maxLimit = 10;
                int current = await _db.Table<TblAssetCondition>().CountAsync();
                if (current >= maxLimit)
                {
                    // Limit reached, reject the transaction
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast("Retrieving limit error" + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Returns the row count, or 0 after a toast if the query fails.
        /// </summary>
        public async Task<int> CountData()
        {
            try
            {
                int count = await _db.Table<TblAssetCondition>().CountAsync();
                return count;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast("Counting error" + ex.Message);

            }
            return 0;
        }

        #endregion

        #region Get

        /// <summary>
        /// Counts rows whose lowercased name or description contains str. For "Good" the pattern is
        /// "%good%". When str is null the pattern becomes "%%", which matches every non-null value.
        /// Rows where both columns are null are not counted.
        /// </summary>
        public async Task<int> GetTotalAssetConditionCount(string? str = null)
        {
            try
            {
                string _searchString = "%" + str?.ToLower() + "%";

                string _query = $@"SELECT COUNT(TblAssetCondition.{nameof(TblAssetCondition.AssetConditionID)}) 
                                FROM {nameof(TblAssetCondition)}
                                WHERE (LOWER(TblAssetCondition.{nameof(TblAssetCondition.AssetConditionName)}) LIKE ? OR LOWER(TblAssetCondition.{nameof(TblAssetCondition.Description)}) LIKE ? )";
                // The same pattern is bound to both placeholders, in the order they appear in the
                // query.
                int result = await _db.ExecuteScalarAsync<int>(_query, _searchString, _searchString);
                Console.WriteLine(result);
                return result;

            }
            catch (Exception ex)
            {
                Toaster.ShowToast(GetType().Name + " DatabaseHelper Ex: " + ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Condition builds the WHERE clause, and SQL returns every matching row, highest
        /// AssetConditionID first. The date range and paging are then applied in memory. With a
        /// null filter, every row is returned without paging.
        /// </summary>
        public async Task<List<TblAssetCondition>> GetAssetConditionData(FilterModel? filter = null)
        {
            try
            {
                string query = string.Empty;
                string userCondition = "WHERE 1=1 ";

                List<TblAssetCondition> qry = new List<TblAssetCondition>();
                List<object> parameters = new List<object>();

                // Condition appends its clauses to userCondition and adds parameters in the same
                // order as its placeholders. Both must be used together in the query.
                userCondition = await Condition(parameters, filter, userCondition);

                query = $@"SELECT TblAssetCondition.*
                        FROM {nameof(TblAssetCondition)}
                        {userCondition}
                        ORDER BY {nameof(TblAssetCondition.AssetConditionID)} DESC";
                qry = await _db.QueryAsync<TblAssetCondition>(query, parameters.ToArray());
                if (filter != null)
                {
                    //Filter the records by datetime if user pass both DateTimeFrom and DateTimeTo
                    if (filter.DateTimeFrom != null)
                    {
                        // Filters by date only when both ends are set and DateTimeFrom's year is
                        // above 1, which excludes a default DateTime. Otherwise only paging
                        // applies.
                        if (filter.DateTimeTo != null && filter.DateTimeFrom.Value.Year > 1)
                        {
                            var dateFrom = filter.DateTimeFrom.Value.Date;
                            // The end date is widened to the last tick of its day. A DateTimeTo at
                            // 09:30 on day D becomes D 23:59:59.9999999, so records created any
                            // time on D are included.
                            var dateTo = filter.DateTimeTo.Value.Date.AddDays(1).AddTicks(-1); // Inclusive end of day
                            // The date filter runs before Skip/Take, so OffSet and PageSize count
                            // only rows inside the date range.
                            qry = qry
                                .Where(a => a.DC >= dateFrom && a.DC <= dateTo)
                                .Skip(filter.OffSet)
                                .Take(filter.PageSize)
                                .ToList();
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
                return qry;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(GetType().Name + " DatabaseHelper Ex: " + ex.Message);
            }
            return new List<TblAssetCondition>();
        }

        /// <summary>
        /// Builds the text part of the WHERE clause. WildCardKeyWord takes precedence: when it is
        /// set, Description is ignored. A null filter leaves userCondition unchanged. The work is
        /// synchronous and returned as a completed task.
        /// </summary>
        public Task<string> Condition(List<object> parameters, FilterModel filter, string userCondition)
        {


            if (filter != null)
            {

                if (!string.IsNullOrEmpty(filter.WildCardKeyWord))
                {
                    userCondition += "AND (LOWER(TblAssetCondition.AssetConditionName) LIKE ? OR LOWER(TblAssetCondition.Description) LIKE ? ) ";
                    // Two copies of the pattern are added because the clause has two placeholders,
                    // one for name and one for description.
                    parameters.Add(("%" + filter.WildCardKeyWord + "%"));
                    parameters.Add(("%" + filter.WildCardKeyWord + "%"));

                }
                else if (!string.IsNullOrWhiteSpace(filter.Description))
                {
                    var keywords = filter.Description.Trim();
                    userCondition += "AND TblAssetCondition.Description LIKE ? ";
                    // Inner spaces become wildcards, so "scratch door" becomes "%scratch%door%".
                    // That matches descriptions containing these words in this order, with
                    // anything between them.
                    parameters.Add(("%" + keywords.Replace(" ", "%") + "%"));
                }
            }
            return Task.FromResult(userCondition);
        }

        /// <summary>
        /// Counts the rows GetAssetConditionData would return before paging. It uses the same text
        /// clauses but applies the date range in SQL instead of in memory. A null filter returns 0,
        /// not the table total. There is no try/catch, so query errors reach the caller.
        /// </summary>
        public async Task<int> CountAssetConditionsFiltered(FilterModel filter)
        {
            string userCondition = "WHERE 1=1 ";
            var parameters = new List<object>();

            if (filter != null)
            {
                if (!string.IsNullOrEmpty(filter.WildCardKeyWord))
                {
                    userCondition += "AND (LOWER(TblAssetCondition.AssetConditionName) LIKE ? OR LOWER(TblAssetCondition.Description) LIKE ? ) ";
                    parameters.Add(("%" + filter.WildCardKeyWord + "%"));
                    parameters.Add(("%" + filter.WildCardKeyWord + "%"));

                }
                else if (!string.IsNullOrWhiteSpace(filter.Description))
                {
                    var keywords = filter.Description.Trim();
                    userCondition += "AND TblAssetCondition.Description LIKE ? ";
                    parameters.Add(("%" + keywords.Replace(" ", "%") + "%"));
                }

                if (filter.DateTimeFrom != null)
                {
                    // Uses the same both-ends and year > 1 rule as GetAssetConditionData, so the
                    // count and the list agree on when dates apply.
                    if (filter.DateTimeTo != null && filter.DateTimeFrom.Value.Year > 1)
                    {
                        var dateFrom = filter.DateTimeFrom.Value.Date;
                        var dateTo = filter.DateTimeTo.Value.Date.AddDays(1).AddTicks(-1);

                        // The widened day bounds are bound as parameters after any text
                        // parameters, in the same order as the placeholders.
                        userCondition += $"AND TblAssetCondition.DC >= ? AND TblAssetCondition.DC <= ? ";
                        parameters.Add(dateFrom);
                        parameters.Add(dateTo);
                    }
                }

                string query = $@"SELECT COUNT(*) 
                                FROM TblAssetCondition                             
                                " + userCondition;

                var result = await _db.ExecuteScalarAsync<int>(query, parameters.ToArray());
                return result;
            }
            return 0;
        }



        /// <summary>
        /// Searches like GetTotalAssetConditionCount but pages in SQL, highest AssetConditionID
        /// first. With pageSize 10 and offSet 20, rows 21 to 30 of the ordered result are returned.
        /// A null str matches all rows where either column is non-null.
        /// </summary>
        public async Task<List<TblAssetCondition>> GetData(int pageSize = 10, int offSet = 0, string? str = null)
        {
            try
            {

                string _searchString = "%" + str?.ToLower() + "%";

                string _query = $@"SELECT * FROM TblAssetCondition WHERE (LOWER({nameof(TblAssetCondition.AssetConditionName)}) LIKE ? OR LOWER({nameof(TblAssetCondition.Description)}) LIKE ?) ORDER BY {nameof(TblAssetCondition.AssetConditionID)} DESC LIMIT ? OFFSET ?";
                List<TblAssetCondition> result = await _db.QueryAsync<TblAssetCondition>(_query, _searchString, _searchString, pageSize, offSet);
                return result;

            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
            return new List<TblAssetCondition>();
        }

        /// <summary>
        /// Returns every row with no filter or ORDER BY. Returns an empty list after a toast on
        /// failure.
        /// </summary>
        public async Task<List<TblAssetCondition>> GetDataForExport()
        {
            try
            {
                string _query = $@"SELECT * FROM TblAssetCondition";
                List<TblAssetCondition> result = await _db.QueryAsync<TblAssetCondition>(_query);
                return result;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
            return new List<TblAssetCondition>();
        }

        #endregion

        #region Insert/Update

        /// <summary>
        /// Inserts the whole collection in one call, with no duplicate-name or limit checks and no
        /// try/catch, so failures reach the caller.
        /// </summary>
        public async Task InsertData(ObservableCollection<TblAssetCondition> assetconditions)
        {
            await _db.InsertAllAsync(assetconditions);
        }

        /// <summary>
        /// Looks up a row by AssetConditionID and returns null both when none exists and when the
        /// query throws.
        /// </summary>
        public async Task<TblAssetCondition?> GetSingleData(int local_id)
        {
            try
            {
                var assetcondition = await _db.Table<TblAssetCondition>().FirstOrDefaultAsync(a => a.AssetConditionID == local_id);
                return assetcondition;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// The input is lowercased and stripped of carriage returns and spaces. Stored names are
        /// only lowercased and space-stripped in the comparison. Returns true on any exception, so
        /// a failed lookup is treated as a duplicate.
        /// </summary>
        public async Task<bool> IsConditionExist(string condition)
        {
            try
            {
                var normalizedData = condition.ToLower().Replace("\r", "").Replace(" ", "");
                var record = await _db.Table<TblAssetCondition>().FirstOrDefaultAsync(a => a.AssetConditionName.ToLower().Replace(" ", "") == normalizedData);
                return record != null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return true;
        }


        /// <summary>
        /// Casts obj to TblAssetCondition; a wrong type throws and is caught. Returns (true,
        /// "Success!") after an insert or update. Returns (false, "Already exist!") for a null obj
        /// or a duplicate name, (false, "Does not exist!") when a positive ID has no row, and
        /// (false, "Error! Check logs.") on an exception. Unlike the import path, there is no
        /// row-limit check, and the logger is called only on success or exception.
        /// </summary>
        public async Task<(bool, string)> CreateOrUpdate(object obj)
        {
            log.ModuleID = 12;
            log.ModuleName = "Asset Condition";
            log.DC = DateTime.Now;
            bool _return = false;
            string _msg = "Already exist!";
            try
            {
                if (obj != null)
                {
                    TblAssetCondition rec = (TblAssetCondition)obj;

                    // A fresh object is built so only name and description come from the caller.
                    // Timestamps and user IDs are stamped from now and the logged-in user.
                    TblAssetCondition tosave = new TblAssetCondition
                    {
                        AssetConditionName = rec.AssetConditionName,
                        Description = rec.Description,
                        DC = DateTime.Now,
                        DU = DateTime.Now,
                        CreatedByID = CurrentUser._CurrentUser.LoggedUserID,
                        UpdatedByID = CurrentUser._CurrentUser.LoggedUserID,
                    };

                    //if pass ID = 0, create
                    if (rec.AssetConditionID > 0)
                    {

                        var find = await _db.Table<TblAssetCondition>().Where(a => a.AssetConditionID == rec.AssetConditionID).FirstOrDefaultAsync();
                        if (find != null)
                        {
                            // Excludes the record's own ID, so saving a record under its own name
                            // with different casing or spacing is not treated as a duplicate.
                            var alreadyExist = await _db.Table<TblAssetCondition>().Where(a => a.AssetConditionName.ToLower().Replace(" ", "") == rec.AssetConditionName.ToLower().Replace(" ", "") && a.AssetConditionID != rec.AssetConditionID).FirstOrDefaultAsync();
                            if (alreadyExist != null)
                            {
                                goto SkipThem;
                            }

                            tosave.AssetConditionID = rec.AssetConditionID;
                            // An update keeps the creation date and creator supplied in rec, not
                            // those stored in the database. DU and UpdatedByID come from now and
                            // the current user.
                            tosave.DC = rec?.DC ?? DateTime.Now;
                            tosave.CreatedByID = rec?.CreatedByID ?? CurrentUser._CurrentUser.LoggedUserID;

                            //Updates the entry
                            await _db.UpdateAsync(tosave);

                            log.Message = $"Data updated. AssetConditionID:{rec.AssetConditionID}. AssetConditon:{rec.AssetConditionName}";
                            await _logger.CreateLog(log);

                            return (true, "Success!");

                        }
                        _msg = "Does not exist!";
                        goto SkipThem;
                    }
                    else//create
                    {
                        var find = await _db.Table<TblAssetCondition>().Where(a => a.AssetConditionName.ToLower().Replace(" ", "") == rec.AssetConditionName.ToLower().Replace(" ", "")).FirstOrDefaultAsync();
                        if (find == null)
                        {
                            //Insert transaction details
                            await _db.InsertAsync(tosave);
                            log.Message = $"Inserted. AssetConditionID:{tosave.AssetConditionID}, AssetConditon:{rec.AssetConditionName}";
                            await _logger.CreateLog(log);
                            return (true, "Success!");
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                log.Error_Level = 2;
                log.Message = "Exception occured:" + ex.Message;
                _msg = "Error! Check logs.";
                await _logger.CreateLog(log);

            }
        // Reached by goto or when no branch returns. _return is still false here, and _msg holds
        // the last message chosen.
        SkipThem:
            return (_return, _msg);
        }


        /// <summary>
        /// Follows the same create/update rules as CreateOrUpdate but returns only a bool. It
        /// refuses inserts once IsLimitReached reports the cap, and it logs every outcome,
        /// including rejections. Error_Level is reset to 1 at the start, so an earlier exception's
        /// level does not carry over.
        /// </summary>
        public async Task<bool> CreateOrUpdateImport(object obj)
        {
            log.ModuleID = 12;
            log.ModuleName = "Asset Condition";
            log.Error_Level = 1;
            log.DC = DateTime.Now;
            bool _return = false;
            try
            {
                if (obj != null)
                {
                    TblAssetCondition rec = (TblAssetCondition)obj;

                    TblAssetCondition tosave = new TblAssetCondition
                    {
                        AssetConditionName = rec.AssetConditionName,
                        Description = rec.Description,
                        DC = DateTime.Now,
                        DU = DateTime.Now,
                        CreatedByID = CurrentUser._CurrentUser.LoggedUserID,
                        UpdatedByID = CurrentUser._CurrentUser.LoggedUserID,
                    };

                    //if pass ID = 0, create
                    if (rec.AssetConditionID > 0)
                    {
                        var find = await _db.Table<TblAssetCondition>().FirstOrDefaultAsync(a => a.AssetConditionID == rec.AssetConditionID);
                        if (find != null)
                        {
                            var alreadyExist = await _db.Table<TblAssetCondition>().Where(a => a.AssetConditionName.ToLower().Replace(" ", "") == rec.AssetConditionName.ToLower().Replace(" ", "") && a.AssetConditionID != rec.AssetConditionID).FirstOrDefaultAsync();
                            if (alreadyExist == null)
                            {
                                // find is non-null on this path, so the fallbacks are not used.
                                // The stored row's ID, creation date and creator are kept instead
                                // of values from rec.
                                tosave.AssetConditionID = find?.AssetConditionID ?? 0;
                                tosave.DC = find?.DC ?? DateTime.Now;
                                tosave.CreatedByID = find?.CreatedByID ?? CurrentUser._CurrentUser.LoggedUserID;

                                //Updates the entry
                                await _db.UpdateAsync(tosave);

                                log.Message = $"Data updated. AssetConditionID:{rec.AssetConditionID}. AssetConditon:{rec.AssetConditionName}";
                                await _logger.CreateLog(log);
                                return true;

                            }
                            else
                            {
                                log.Message = $"Asset condition already exist, not updated. AssetCondition:{rec.AssetConditionName}";
                            }
                        }
                        else
                        {
                            log.Message = $"No record were found for update. AssetConditionID:{rec.AssetConditionID}. AssetCondition: {rec.AssetConditionName}";
                        }
                    }
                    else//create
                    {
                        // The duplicate check runs before the limit check. A repeated name is
                        // reported as a duplicate even when the table is full.
                        var find = await _db.Table<TblAssetCondition>().Where(a => a.AssetConditionName.ToLower().Replace(" ", "") == rec.AssetConditionName.ToLower().Replace(" ", "")).FirstOrDefaultAsync();
                        if (find != null)
                        {
                            log.Message = $"Asset condition already exist, not inserted. AssetCondition:{rec.AssetConditionName}";
                            goto SkipThem;
                        }

                        // With 10 rows already stored, any new name is rejected here and logged as
                        // a limit rejection.
                        var isLimit = await IsLimitReached();
                        if (isLimit == true)
                        {
                            log.Message = $"Limit reached! not inserted:{rec.AssetConditionName}";
                            goto SkipThem;
                        }

                        //Insert details
                        await _db.InsertAsync(tosave);
                        log.Message = $"Inserted. AssetConditionID:{tosave.AssetConditionID}. AssetCondition: {rec.AssetConditionName}";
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
        // Duplicate, missing-record, limit and exception outcomes all reach this label and are
        // logged once before returning false.
        SkipThem:
            await _logger.CreateLog(log);
            return _return;
        }

        /// <summary>
        /// Refuses ID 1 outright. Otherwise it deletes directly by ID without reading the row
        /// first, and treats an affected-row count above zero as success. Each call writes exactly
        /// one log entry.
        /// </summary>
        public async Task<bool> DeleteData(int local_id)
        {
            log.ModuleID = 12;
            log.ModuleName = "Asset Condition";
            log.Error_Level = 1;
            log.DC = DateTime.Now;
            bool _return = false;
            try
            {
                if (local_id == 1)
                {
                    log.Message = $"Cannot delete system generated asset condition.";
                    goto SkipThis;
                }
                // DeleteAsync on the filtered table returns the number of rows removed. That is 0
                // when no row has this ID.
                var find = await _db.Table<TblAssetCondition>().Where(a => a.AssetConditionID == local_id).DeleteAsync();
                
                if (find > 0)
                {
                    log.Message = $"Deleted asset condition AssetConditionID:{local_id}.";
                    await _logger.CreateLog(log);
                    return true;
                }

                log.Message = $"No record were found for deletion. AssetConditionID.: {local_id}";


            }
            catch (Exception ex)
            {
                log.Error_Level = 2;
                log.Message = $"Exception occured while deleting AssetConditionID:{local_id}. Error:{ex.Message}";
            }
        SkipThis:
            await _logger.CreateLog(log);
            return _return;
        }


        #endregion



    }
}
