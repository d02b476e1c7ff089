/*
 * Stores and queries supplier records in a local SQLite database through an async sqlite-net
 * connection, and creates the table when an instance is built. Read methods count, search, page
 * and export rows, matching a search text against the lowercased company name or email with LIKE.
 * Write methods reject duplicate company names, compared lowercased with spaces removed, then
 * insert, update or delete and record the outcome through the logging service, using one log
 * object shared across calls. Most methods catch exceptions and report them by toast, console or
 * log, returning a fallback value instead of throwing.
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
    /// Each instance opens its own connection and shares one log entry object among its write
    /// methods.
    /// </summary>
    public class TblSupplierDA : ITblSupplierDA
    {
        /// <summary>
        /// Logging service, resolved from the Xamarin.Forms DependencyService when the instance is
        /// constructed; the write methods record their outcomes through it.
        /// </summary>
        ILogsDA _logger = DependencyService.Get<ILogsDA>();
        /// <summary>
        /// Single log entry reused by CreateOrUpdate, CreateOrUpdateImport and DeleteData. Each
        /// resets module, level and time before use, but Message carries over until a path
        /// overwrites it.
        /// </summary>
        TblLogs log = new TblLogs();
        /// <summary>
        /// The second argument makes sqlite-net store DateTime values as ticks, which is the form
        /// the DC comparisons in CountSuppliersFiltered run against.
        /// </summary>
        readonly SQLiteAsyncConnection _db = new SQLiteAsyncConnection(App.DatabaseLocation, true);
        public TblSupplierDA()
        {
            // Blocks until the table exists or matches the model, so every query below can assume
            // it is there.
            _db.CreateTableAsync<TblSupplier>().Wait();
        }
        /// <summary>
        /// Caps stored suppliers at ten: with 9 rows it returns false, and with 10 or more it
        /// returns true.
        /// </summary>
        public async Task<bool> IsLimitReached()
        {
            try
            {
                int _limit = 10;

                var _count = await _db.Table<TblSupplier>().CountAsync();
                if (_count >= _limit)
                {
                    return true;
                }
                return false;
            }
            catch (Exception _ex)
            {
                // A failed count shows a toast and falls through to return true, so callers treat
                // the limit as reached.
                Toaster.ShowToast("Retrieving limit error" + _ex.Message);
            }
            return true;
        }
        public async Task<int> CountData()
        {
            try
            {
                var count = await _db.Table<TblSupplier>().CountAsync();
                return count;
            }
            catch (Exception _ex)
            {
                // A failure shows a toast and yields 0 rather than throwing.
                Toaster.ShowToast("Counting error" + _ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// With str null or empty the pattern is "%%", which matches any non-null value.
        /// LOWER(NULL) LIKE gives NULL, so rows whose company name and email are both NULL are not
        /// counted.
        /// </summary>
        public async Task<int> GetTotalSupplierCount(string str = null)
        {
            try
            {
                var wildcard = $"%{str?.ToLower()}%";

                var query = @"SELECT COUNT(TblSupplier.SupplierID) 
                                FROM TblSupplier
                                WHERE (LOWER(TblSupplier.CompanyName) LIKE ? OR LOWER(TblSupplier.EmailAddress) LIKE ? )";

                // The same pattern is bound to both placeholders, in order.
                var data = await _db.ExecuteScalarAsync<int>(query, wildcard, wildcard);
                Console.WriteLine(data);
                return data;

            }
            catch (Exception _ex)
            {
                Toaster.ShowToast(this.GetType().Name + " DatabaseHelper Ex: " + _ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Returns matching suppliers, newest ID first. The keyword or description filter runs in
        /// SQL via Condition, while the date range and paging are applied in memory to the full
        /// result. With a null filter every row is returned unpaged.
        /// </summary>
        public async Task<List<TblSupplier>> GetSupplierData(FilterModel filter = null)
        {
            try
            {
                string sql = "";
                string cond = "WHERE 1=1 ";
                List<TblSupplier> qry = new List<TblSupplier>();
                List<object> parameters = new List<object>();
                // Condition appends placeholders to cond and values to parameters in the same
                // order, and the positional binding on the query relies on that.
                cond = await Condition(parameters, filter, cond);
                sql = @"SELECT TblSupplier.*
                                FROM TblSupplier
                                " + cond + @"
                                ORDER BY SupplierID DESC";

                qry = await _db.QueryAsync<TblSupplier>(sql, parameters.ToArray());
                if (filter != null)
                {
                    if (filter.DateTimeFrom != null)
                    {
                        if (filter.DateTimeTo != null)
                        {
                            // A From date in year 1, such as default(DateTime), counts as no date
                            // selected, so only paging applies.
                            if (filter.DateTimeFrom.Value.Year > 1)
                            {
                                DateTime dateFrom = filter.DateTimeFrom.Value.Date;
                                // Moves the end bound to the last tick of its day, so a To of day
                                // D includes records created at any time on D.
                                DateTime dateTo = filter.DateTimeTo.Value.Date.AddDays(1).AddTicks(-1);

                                // Filters before Skip/Take so OffSet and PageSize count only rows
                                // in range; OffSet 20 with PageSize 10 yields in-range rows 21 to
                                // 30.
                                qry = qry.Where(a => a.DC >= dateFrom && a.DC <= dateTo)
                                        .Skip(filter.OffSet)
                                        .Take(filter.PageSize)
                                        .ToList();
                                Console.WriteLine(string.Format("Date From: {0} Date To: {1}", dateFrom, dateTo));
                                Console.WriteLine("Count: " + qry.Count);
                            }
                            else // No date selected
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
                Toaster.ShowToast(this.GetType().Name + " DatabaseHelper Ex: " + ex.Message);
            }
            return new List<TblSupplier>();
        }

        /// <summary>
        /// Appends at most one condition. A non-empty WildCardKeyWord searches company name and
        /// email and takes precedence over Description. The result is an already completed task,
        /// since nothing here is awaited.
        /// </summary>
        public Task<string> Condition(List<object> parameters, FilterModel filter, string userCondition)
        {
            if (filter != null)
            {
                if (!string.IsNullOrEmpty(filter.WildCardKeyWord))
                {
                    userCondition += @"AND (LOWER(TblSupplier.CompanyName) LIKE ? OR LOWER(TblSupplier.EmailAddress) LIKE ? ) ";
                    // Two values for the two placeholders just added, in placeholder order.
                    parameters.Add($"%{filter.WildCardKeyWord}%");
                    parameters.Add($"%{filter.WildCardKeyWord}%");
                }
                else if (!string.IsNullOrWhiteSpace(filter.Description)) // No wildcard keyword. Use description
                {
                    userCondition += @"AND TblSupplier.Description LIKE ? ";
                    parameters.Add($"%{filter.Description}%");
                }
            }
            return Task.FromResult(userCondition);
        }

        /// <summary>
        /// Counts the rows GetSupplierData would return before paging, with the date range done in
        /// SQL instead of in memory. A null filter returns 0 without querying. Exceptions are not
        /// caught here and reach the caller.
        /// </summary>
        public async Task<int> CountSuppliersFiltered(FilterModel filter)
        {
            string condition = @"WHERE 1=1 ";
            List<object> parameters = new List<object>();

            if (filter != null)
            {
                if (!string.IsNullOrEmpty(filter.WildCardKeyWord))
                {
                    condition += @"AND (LOWER(TblSupplier.CompanyName) LIKE ? OR LOWER(TblSupplier.EmailAddress) LIKE ? ) ";
                    parameters.Add($"%{filter.WildCardKeyWord}%");
                    parameters.Add($"%{filter.WildCardKeyWord}%");
                }
                else if (!string.IsNullOrWhiteSpace(filter.Description))
                {
                    condition += @"AND TblSupplier.Description LIKE ? ";
                    parameters.Add($"%{filter.Description}%");
                }
                if (filter.DateTimeFrom != null)
                {
                    if (filter.DateTimeTo != null)
                    {
                        // Same year-1 and end-of-day rules as GetSupplierData, so both methods
                        // agree on which rows fall inside the range.
                        if (filter.DateTimeFrom.Value.Year > 1)
                        {
                            DateTime dateFrom = filter.DateTimeFrom.Value.Date;
                            DateTime dateTo = filter.DateTimeTo.Value.Date.AddDays(1).AddTicks(-1);
                            // Bound as DateTime values, which the connection converts using its
                            // tick storage setting before comparing them with the stored DC
                            // column.
                            condition += @"AND TblSupplier.DC >= ? AND TblSupplier.DC <= ? ";
                            parameters.Add(dateFrom);
                            parameters.Add(dateTo);
                        }
                    }
                }


                var sql = @"SELECT COUNT(*) 
                                FROM TblSupplier                             
                                " + condition;

                var count = await _db.ExecuteScalarAsync<int>(sql, parameters.ToArray());
                return count;
            }
            return 0;
        }

        /// <summary>
        /// Pages in SQL. Ordering by SupplierID descending, pageSize 10 with offSet 20 returns the
        /// 21st to 30th newest IDs. The search matches the same way as in GetTotalSupplierCount, so
        /// that method gives the total behind these pages.
        /// </summary>
        public async Task<List<TblSupplier>> GetData(int pageSize = 10, int offSet = 0, string str = null)
        {
            try
            {
                var wildcard = $"%{str?.ToLower()}%";

                var query = @"SELECT * FROM TblSupplier WHERE (LOWER(CompanyName) LIKE ? OR LOWER(EmailAddress) LIKE ?) ORDER BY SupplierID DESC LIMIT ? OFFSET ?";

                var data = await _db.QueryAsync<TblSupplier>(query, wildcard, wildcard, pageSize, offSet);
                return data;

            }
            catch (Exception _ex)
            {
                Toaster.ShowToast(_ex.Message);
            }
            return new List<TblSupplier>();
        }

        public async Task<List<TblSupplier>> GetDataForExport()
        {
            try
            {
                // Every row, with no ORDER BY, so rows come in whatever order SQLite returns.
                var query = @"SELECT * FROM TblSupplier";

                var data = await _db.QueryAsync<TblSupplier>(query);
                return data;

            }
            catch (Exception _ex)
            {
                Toaster.ShowToast(_ex.Message);
            }
            return new List<TblSupplier>();
        }

        /// <summary>
        /// Bulk insert of the given collection. Exceptions are not caught here and reach the
        /// caller.
        /// </summary>
        public async Task InsertData(System.Collections.ObjectModel.ObservableCollection<TblSupplier> suppliers)
        {
            await _db.InsertAllAsync(suppliers);
        }

        /// <summary>
        /// Returns null both when no row has this ID and when the query fails; a failure is written
        /// only to the console.
        /// </summary>
        public async Task<TblSupplier> GetSingleData(int local_id)
        {
            try
            {
                return await _db.Table<TblSupplier>().FirstOrDefaultAsync(a => a.SupplierID == local_id);
            }
            catch (Exception _ex)
            {
                Console.WriteLine(_ex.Message);

            }
            return null;
        }
        public async Task<bool> IsSupplierExist(string supplier)
        {
            try
            {
                // The input is lowercased and loses carriage returns and spaces, while stored
                // names are lowercased with spaces removed. An input of "Acme Co\r" therefore
                // matches a stored "ACME Co".
                var normalizedData = supplier.ToLower().Replace("\r", "").Replace(" ", "");
                return await _db.Table<TblSupplier>().FirstOrDefaultAsync(a => a.CompanyName.ToLower().Replace(" ", "") == normalizedData) != null;
            }
            catch (Exception _ex)
            {
                Console.WriteLine(_ex.Message);

            }
            // Any failure, including a null supplier, reports the supplier as existing.
            return true;
        }
        /// <summary>
        /// Saves a supplier and returns (success, message). A positive SupplierID updates;
        /// otherwise the record is inserted. Results: "Success!"; "Already exist!" for a duplicate
        /// name or a null obj; "Does not exist!" for an unknown ID; "Error! Check logs." on an
        /// exception. Only successes and exceptions are logged.
        /// </summary>
        public async Task<(bool, string)> CreateOrUpdate(object obj)
        {
            log.ModuleID = (int)eLog.modules.Supplier;
            log.ModuleName = "Supplier";
            log.Error_Level = 1;
            log.DC = DateTime.Now;
            bool _return = false;
            string _msg = "Already exist!";
            try
            {
                if (obj != null)
                {
                    var rec = (TblSupplier)obj;

                    // Built before the branch with fresh timestamps and the current user as
                    // creator and updater. An update overrides the ID and the creation fields
                    // below.
                    TblSupplier tosave = new TblSupplier()
                    {
                        CompanyName = rec.CompanyName,
                        ContactPerson = rec.ContactPerson,
                        MobileNo = rec.MobileNo,
                        PhoneNo = rec.PhoneNo,
                        EmailAddress = rec.EmailAddress,
                        UnitNo = rec.UnitNo,
                        StreetAddress = rec.StreetAddress,
                        City = rec.City,
                        DC = DateTime.Now,
                        DU = DateTime.Now,
                        CreatedByID = CurrentUser._CurrentUser.LoggedUserID,
                        UpdatedByID = CurrentUser._CurrentUser.LoggedUserID
                    };
                    if (rec.SupplierID > 0) // Update
                    {
                        var find = await _db.Table<TblSupplier>().Where(a => a.SupplierID == rec.SupplierID).FirstOrDefaultAsync();
                        if (find != null)
                        {
                            // Excludes the record's own ID, so saving it unchanged, or changing
                            // only the case or spacing of its name, passes. Renaming supplier 5 to
                            // "Blue Sky" fails when supplier 8 is named "bluesky".
                            var alreadyExist = await _db.Table<TblSupplier>().Where(a => a.CompanyName.ToLower().Replace(" ", "") == rec.CompanyName.ToLower().Replace(" ", "") && a.SupplierID != rec.SupplierID).FirstOrDefaultAsync();
                            if (alreadyExist != null)
                            {
                                _msg = "Already exist!";
                            }
                            else
                            {
                                tosave.SupplierID = rec.SupplierID;
                                // Creation date and creator come from the incoming record, not
                                // from the stored row found above.
                                tosave.DC = rec?.DC ?? DateTime.Now;
                                tosave.CreatedByID = rec?.CreatedByID ?? CurrentUser._CurrentUser.LoggedUserID;
                                await _db.UpdateAsync(tosave);
                                log.Message = string.Format("Data updated. SupplierID:{0}. Company:{1}", rec.SupplierID, rec.CompanyName);
                                await _logger.CreateLog(log);

                                return (true, "Success!");
                            }
                        }
                        else
                        {
                            _msg = "Does not exist!";
                        }
                    }
                    else // Create
                    {
                        var find = await _db.Table<TblSupplier>().Where(a => a.CompanyName.ToLower().Replace(" ", "") == rec.CompanyName.ToLower().Replace(" ", "")).FirstOrDefaultAsync();
                        if (find == null)
                        {
                            await _db.InsertAsync(tosave);
                            // Reads tosave.SupplierID after InsertAsync, so the log shows whatever
                            // key the insert left on the object.
                            log.Message = string.Format("Inserted. SupplierID:{0}, Company:{1}", tosave.SupplierID, rec.CompanyName);
                            await _logger.CreateLog(log);

                            return (true, "Success!");
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                // Level 2 marks the entry as an error. The entry is written here rather than at
                // the end.
                log.Error_Level = 2;
                log.Message = "Exception occured:" + _ex.Message;
                _msg = "Error! Check logs.";
                await _logger.CreateLog(log);
            }

            return (_return, _msg);
        }

        /// <summary>
        /// Import variant of CreateOrUpdate that returns only success. It uses the same duplicate
        /// and update rules, but keeps creation date and creator from the stored row. It logs every
        /// outcome: successes log and return early, and every other path logs once at the end.
        /// </summary>
        public async Task<bool> CreateOrUpdateImport(object obj)
        {
            log.ModuleID = (int)eLog.modules.Supplier;
            log.ModuleName = "Supplier";
            log.Error_Level = 1;
            log.DC = DateTime.Now;
            bool _return = false;
            try
            {

                if (obj != null)
                {
                    var rec = (TblSupplier)obj;

                    TblSupplier tosave = new TblSupplier()
                    {
                        CompanyName = rec.CompanyName,
                        ContactPerson = rec.ContactPerson,
                        MobileNo = rec.MobileNo,
                        PhoneNo = rec.PhoneNo,
                        EmailAddress = rec.EmailAddress,
                        UnitNo = rec.UnitNo,
                        StreetAddress = rec.StreetAddress,
                        City = rec.City,
                        DC = DateTime.Now,
                        DU = DateTime.Now,
                        CreatedByID = CurrentUser._CurrentUser.LoggedUserID,
                        UpdatedByID = CurrentUser._CurrentUser.LoggedUserID
                    };
                    if (rec.SupplierID > 0) // Update
                    {
                        var find = await _db.Table<TblSupplier>().FirstOrDefaultAsync(a => a.SupplierID == rec.SupplierID);
                        if (find != null)
                        {
                            var alreadyExist = await _db.Table<TblSupplier>().FirstOrDefaultAsync(a => a.CompanyName.ToLower().Replace(" ", "") == rec.CompanyName.ToLower().Replace(" ", "") && a.SupplierID != rec.SupplierID);
                            if (alreadyExist == null)
                            {
                                // find is non-null here, so these take the stored row's ID,
                                // creation date and creator.
                                tosave.SupplierID = find?.SupplierID ?? 0;
                                tosave.DC = find?.DC ?? DateTime.Now;
                                tosave.CreatedByID = find?.CreatedByID ?? CurrentUser._CurrentUser.LoggedUserID;
                                await _db.UpdateAsync(tosave);
                                log.Message = string.Format("Data updated. SupplierID:{0}. Company:{1}", rec.SupplierID, rec.CompanyName);
                                await _logger.CreateLog(log);
                                return true;
                            }
                            else
                            {
                                log.Message = "Company name already exist, not updated. Branch:" + rec.CompanyName;
                            }
                        }
                        else
                        {
                            log.Message = string.Format("No record were found for update. SupplierID:{0}. Company: {1}", rec.SupplierID, rec.CompanyName);
                        }
                    }
                    else // Create
                    {
                        var find = await _db.Table<TblSupplier>().Where(a => a.CompanyName.ToLower().Replace(" ", "") == rec.CompanyName.ToLower().Replace(" ", "")).FirstOrDefaultAsync();
                        if (find == null)
                        {
                            await _db.InsertAsync(tosave);
                            log.Message = string.Format("Inserted. SupplierID:{0}, Company:{1}", tosave.SupplierID, rec.CompanyName);
                            await _logger.CreateLog(log);
                            return true;
                        }
                        else
                        {
                            log.Message = "Company name already exist, not updated. Branch:" + rec.CompanyName;
                        }

                    }
                }
            }
            catch (Exception _ex)
            {
                log.Error_Level = 2;
                log.Message = "Exception occured:" + _ex.Message;
            }
            // Reached by every path that did not succeed, including exceptions, so each rejected
            // import row leaves a log entry.
            await _logger.CreateLog(log);
            return _return;
        }





        /// <summary>
        /// Deletes by ID and returns true only when a row was removed. Every outcome is logged: a
        /// success inside its branch, and a refusal, a missing ID or an exception once at the end.
        /// </summary>
        public async Task<bool> DeleteData(int local_id)
        {
            log.ModuleID = (int)eLog.modules.Supplier;
            log.ModuleName = "Supplier";
            log.Error_Level = 1;
            log.DC = DateTime.Now;
            bool _return = false;
            try
            {

                // ID 1 is treated as the system-generated supplier and is never deleted here.
                if (local_id == 1)
                {
                    log.Message = String.Format("Cannot delete system generated supplier.");
                }
                else
                {
                    // DeleteAsync on the filtered table returns the number of rows removed, which
                    // is 0 when the ID is absent.
                    var found = await _db.Table<TblSupplier>().Where(a => a.SupplierID == local_id).DeleteAsync();
                    if (found > 0)
                    {
                        log.Message = String.Format("Deleted supplier SupplierID:{0}.", local_id);

                        await _logger.CreateLog(log);
                        return true;
                    }
                    else
                    {
                        log.Message = String.Format("No record were found for deletion. SupplierID.: {0}", local_id);
                    }
                }
            }
            catch (Exception _ex)
            {
                log.Error_Level = 2;
                log.Message = String.Format("Exception occured while deleting SupplierID:{0}. Error:{1}", local_id, _ex.Message);
            }
            await _logger.CreateLog(log);
            return _return;
        }
    }
}
