/*
 * Provides the data access for personnel records in a local SQLite database through sqlite-net's
 * async connection, implementing ITblPersonnelDA. Read methods build SQL with ? placeholders, and
 * their argument arrays must follow the same order as the placeholders. Several of them join
 * TblLocation to fill LocationName, and some exclude personnel by checking TblAssetAssign or
 * TblUserAccount. The write methods share one TblLogs instance: each resets the module fields and
 * error level, sets a message on each outcome and passes it to the injected logger. Most methods
 * catch exceptions and return a fallback value (0, an empty list, null, true or false) after
 * showing a toast or writing to the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using Xamarin.Forms;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;

namespace MelvaRix.DatabaseHelper
{
    /// <summary>
    /// Each instance opens its own connection to App.DatabaseLocation. The constructor makes sure
    /// the TblPersonnel table exists before any other method runs.
    /// </summary>
    public class TblPersonnelDA : ITblPersonnelDA
    {
        /// <summary>
        /// The logger is resolved through Xamarin's DependencyService when the instance is created.
        /// Every audit entry written by the write methods goes through it.
        /// </summary>
        ILogsDA _logger = DependencyService.Get<ILogsDA>();
        /// <summary>
        /// This single log object is reused by CreateOrUpdate, CreateOrUpdateImport and DeleteData.
        /// Each call overwrites ModuleID, ModuleName, Error_Level and DC at its start, and Message
        /// on each outcome, so concurrent calls on one instance would share it.
        /// </summary>
        TblLogs log = new TblLogs();

        private readonly SQLiteAsyncConnection _db = new SQLiteAsyncConnection(App.DatabaseLocation);

        public TblPersonnelDA()
        {
            // The constructor blocks with Wait() until sqlite-net has created the table or brought
            // it in line with the TblPersonnel mapping. This guarantees the table is there for the
            // first query.
            _db.CreateTableAsync<TblPersonnel>().Wait();
        }

        /// <summary>
        /// Reports whether the personnel table holds 10 or more rows. Every row is counted, whether
        /// or not it is in service.
        /// </summary>
        public async Task<bool> IsLimitReached()
        {
            try
            {
                // This is the fixed cap. With 9 rows the method returns false, and with 10 it
                // returns true.
                int active_user_count = 10;
                int user_count = await _db.Table<TblPersonnel>().CountAsync();
                
                if (user_count >= active_user_count)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast("Retrieving limit error" + ex.Message);
            }

            // This line is reached only after an exception. In that case the limit is reported as
            // reached.
            return true;
        }
       
        /// <summary>
        /// Returns the total row count of TblPersonnel. On error it returns 0, which looks the same
        /// as an empty table.
        /// </summary>
        public async Task<int> CountData()
        {
            try
            {
                int count = await _db.Table<TblPersonnel>().CountAsync();
                return count;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast("Counting error" + ex.Message);
            }

            return 0;
        }

        /// <summary>
        /// Counts personnel whose lowercased EmployeeNo or LastName contains str. When str is null,
        /// the pattern becomes "%%", so every row with a non-null EmployeeNo or LastName is
        /// counted.
        /// </summary>
        public async Task<int> GetTotalPersonnelCount(string? str = null)
        {
            try
            {
                // For example, "Smith" becomes "%smith%". The same pattern fills both
                // placeholders.
                string cleanstr = $"%{str?.ToLower()}%";
                string SQLquery = @"SELECT COUNT(TblPersonnel.PersonnelID) 
                                FROM TblPersonnel
                                WHERE (LOWER(TblPersonnel.EmployeeNo) LIKE ? OR LOWER(TblPersonnel.LastName) LIKE ? )";

                int count = await _db.ExecuteScalarAsync<int>(SQLquery, cleanstr, cleanstr);
                Console.WriteLine(count);
                return count;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(this.GetType().Name + " DatabaseHelper Ex: " + ex.Message);
            }

            return 0;
        }

        /// <summary>
        /// Returns personnel with their LocationName, newest PersonnelID first. The SQL applies the
        /// keyword, location and description filters, and then date filtering and paging run in
        /// memory. With a null filter, every row is returned unpaged.
        /// </summary>
        public async Task<List<TblPersonnel>> GetPersonnelData(FilterModel filter =null )
        {
            try
            {
                string strquery = "";
                // The condition starts with a clause that is always true and ends with a space.
                // This lets Condition append clauses that each begin with "AND ".
                string userCondition = "WHERE 1=1 ";


                List < TblPersonnel > personnels = new List<TblPersonnel>();
                string cleanstr = $"%{filter?.TrackingID}%";

                List<object> parameters = new List<object>();
                // Condition appends SQL text and pushes the matching arguments into parameters in
                // the same order. The query below then binds that list.
                userCondition = await Condition(parameters, filter, userCondition);
              

                strquery = @$"SELECT TblPersonnel.*, TblLocation.LocationName
                                FROM TblPersonnel
                                LEFT JOIN TblLocation ON TblPersonnel.LocationID = TblLocation.LocationID
                                {userCondition}
                                ORDER BY TblPersonnel.PersonnelID DESC";

                personnels = await _db.QueryAsync<TblPersonnel>(strquery, parameters.ToArray());
                if (filter != null)
                {

                    // Date filtering uses the row's DC value. A DateTimeFrom in year 1 is
                    // DateTime's default value and is treated as "no start date"; in that case
                    // only paging applies.
                    if (filter.DateTimeFrom != null && filter.DateTimeTo != null)
                    {
                        if (filter.DateTimeFrom.Value.Year > 1)
                        {
                            // A default DateTimeTo is replaced with today's date. This changes the
                            // caller's filter object.
                            if (filter.DateTimeTo.Value.Year == 1)
                            {
                                filter.DateTimeTo = DateTime.Today;
                            }
                            DateTime dateFrom = filter.DateTimeFrom.Value.Date;
                            // The end bound is moved to the last tick of the DateTimeTo day. This
                            // makes the whole day inclusive: a record created at 18:30 on that day
                            // still passes.
                            DateTime dateTo = filter.DateTimeTo.Value.Date
                                .AddDays(1)
                                .AddTicks(-1);

                            // Paging runs after the date filter, so OffSet and PageSize count
                            // filtered rows. For example, OffSet 20 and PageSize 10 give the 21st
                            // to 30th matching records.
                            personnels = personnels
                                .Where(a => a.DC >= dateFrom && a.DC <= dateTo)
                                .Skip(filter.OffSet)
                                .Take(filter.PageSize)
                                .ToList();

                            Console.WriteLine($"Date From: {dateFrom} Date To: {dateTo}");
                            Console.WriteLine("Count: "+personnels.Count);
                        }
                        else
                        {
                            personnels = personnels.Skip(filter.OffSet).Take(filter.PageSize).ToList();
                        }
                    }
                    else
                    {
                        personnels = personnels
                                    .Skip(filter.OffSet).Take(filter.PageSize).
                                    ToList();
                    }
                }
                

                return personnels;

              
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(this.GetType().Name + " DatabaseHelper Ex: " + ex.Message);
            }
            return new List<TblPersonnel>();
        }
        /// <summary>
        /// Builds the optional WHERE clauses for GetPersonnelData. A non-empty WildCardKeyWord
        /// matches EmployeeNo or LastName and takes precedence, so LocationID and Description are
        /// ignored whenever a keyword is set. Otherwise a nonzero LocationID and a non-blank
        /// Description are combined with AND.
        /// </summary>
        public Task<string> Condition(List<object> parameters, FilterModel filter, string userCondition)
        {
            if (filter != null)
            {
                if (!string.IsNullOrEmpty(filter.WildCardKeyWord))
                {
                    userCondition += @"AND (LOWER(TblPersonnel.EmployeeNo) LIKE ? OR LOWER(TblPersonnel.LastName) LIKE ? ) ";
                    // Two arguments are added because the keyword clause has two placeholders.
                    parameters.Add($"%{filter.WildCardKeyWord}%");
                    parameters.Add($"%{filter.WildCardKeyWord}%");
                }
                else
                {
                    if (filter.LocationID != 0)
                    {
                        userCondition += "AND TblPersonnel.LocationID = ? ";
                        parameters.Add(filter.LocationID);
                    }

                    if (!string.IsNullOrWhiteSpace(filter.Description))
                    {
                        userCondition += "AND TblPersonnel.Description LIKE ? ";
                        parameters.Add($"%{filter.Description}%");
                    }
                }
            }
            // The work is synchronous, so the finished string is wrapped in a completed task.
            return Task.FromResult(userCondition);
        }

        /// <summary>
        /// Counts the rows GetPersonnelData would return before paging. It uses the same clauses as
        /// Condition and the same date rule. A null filter gives 0, and exceptions are not caught
        /// here, so they reach the caller.
        /// </summary>
        public async Task<int> CountPersonnelFiltered(FilterModel filter)
        {
            string userCondition = "";
            List<object> parameters = new List<object>();

            if (filter != null)
            {
                if (!string.IsNullOrEmpty(filter.WildCardKeyWord))
                {
                    userCondition += @"AND (LOWER(TblPersonnel.EmployeeNo) LIKE ? OR LOWER(TblPersonnel.LastName) LIKE ? ) ";
                    parameters.Add($"%{filter.WildCardKeyWord}%");
                    parameters.Add($"%{filter.WildCardKeyWord}%");
                }
                else
                {
                    if (filter.LocationID != 0)
                    {
                        userCondition += "AND TblPersonnel.LocationID = ? ";
                        parameters.Add(filter.LocationID);
                    }

                    if (!string.IsNullOrWhiteSpace(filter.Description))
                    {
                        userCondition += "AND TblPersonnel.Description LIKE ? ";
                        parameters.Add($"%{filter.Description}%");
                    }
                }


                // WHERE 1=1 lets the appended "AND ..." clauses attach directly. With no clauses,
                // every personnel row is loaded.
                string strquery = $"SELECT * FROM TblPersonnel WHERE 1=1 {userCondition}";
            


                List<TblPersonnel> personnels = await _db.QueryAsync<TblPersonnel>(strquery, parameters.ToArray());

                if (filter.DateTimeFrom != null && filter.DateTimeTo != null)
                {
                    if (filter.DateTimeFrom.Value.Year > 1)
                    {
                        // As in GetPersonnelData, a default DateTimeTo becomes today, and this
                        // also updates the caller's filter.
                        if(filter.DateTimeTo.Value.Year == 1)
                        {
                            filter.DateTimeTo = DateTime.Today;
                        }

                        // Using "earlier than the start of the next day" gives the same inclusive
                        // range as the last-tick bound in GetPersonnelData.
                        personnels = personnels
                            .Where(a => a.DC >= filter.DateTimeFrom.Value.Date && a.DC < filter.DateTimeTo.Value.Date.AddDays(1))
                            .ToList();
                    }
                }

                return personnels.Count;
            }

            return 0;
        }



        /// <summary>
        /// Returns one page of personnel with LocationName, newest first. A row matches when its
        /// EmployeeNo, LastName or joined LocationName contains str. A null str gives "%%", which
        /// matches any row where at least one of these is non-null.
        /// </summary>
        public async Task<List<TblPersonnel>> GetData(int pageSize, int offSet, string? str = null)
        {
            try
            {
                string cleanstr = $"%{str?.ToLower()}%";
                string query = @"SELECT TblPersonnel.*, TblLocation.LocationName
                               FROM TblPersonnel 
                               LEFT JOIN TblLocation ON TblPersonnel.LocationID = TblLocation.LocationID
                               WHERE (LOWER(TblPersonnel.EmployeeNo) LIKE ? OR LOWER(TblPersonnel.LastName) LIKE ? OR LOWER(TblLocation.LocationName) LIKE ?) 
                               ORDER BY TblPersonnel.PersonnelID DESC 
                               LIMIT ? OFFSET ?";

                // Arguments are bound in placeholder order: three patterns, then LIMIT and OFFSET.
                // For example, pageSize 20 and offSet 40 return rows 41 to 60.
                var personnels = await _db.QueryAsync<TblPersonnel>(query, cleanstr, cleanstr, cleanstr, pageSize, offSet);

                return personnels;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }

            return new List<TblPersonnel>();
        }
        /// <summary>
        /// Returns every personnel row with its LocationName, in no specified order, with no
        /// filtering or paging.
        /// </summary>
        public async Task<List<TblPersonnel>> GetDataForExport()
        {
            try
            {
                
                string query = @"SELECT TblPersonnel.*, TblLocation.LocationName
                               FROM TblPersonnel 
                               LEFT JOIN TblLocation ON TblPersonnel.LocationID = TblLocation.LocationID";

                var personnels = await _db.QueryAsync<TblPersonnel>(query);

                return personnels;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }

            return new List<TblPersonnel>();
        }
        /// <summary>
        /// Returns a page of personnel who have no TblAssetAssign row with IsOpen = 1. The search
        /// text is matched against six columns, including the joined LocationName.
        /// </summary>
        public async Task<List<TblPersonnel>> GetUnAssignPersonnels(int pageSize, int offSet, string? str = null)
        {
            try
            {
                string cleanstr = $"%{str?.ToLower()}%";
                string query = @"SELECT TblPersonnel.*, TblLocation.LocationName 
                                FROM TblPersonnel
                                LEFT JOIN TblLocation ON TblPersonnel.LocationID = TblLocation.LocationID
                                WHERE NOT EXISTS (
                                    SELECT 1 FROM TblAssetAssign
                                    WHERE TblPersonnel.PersonnelID = TblAssetAssign.PersonnelID
                                    AND TblAssetAssign.IsOpen = 1 
                                )
                               AND
                               (LOWER(EmployeeNo) LIKE ? OR LOWER(FirstName) LIKE ? OR 
                               LOWER(LastName) LIKE ?  OR 
                               LOWER(EmailAddress) LIKE ? OR 
                               LOWER(MobileNo) LIKE ? OR
                               LOWER(TblLocation.LocationName) LIKE ? ) 
                               ORDER BY TblPersonnel.PersonnelID DESC
                               LIMIT ? OFFSET ?";

                // Six copies of the pattern fill the six LIKE placeholders, followed by LIMIT and
                // OFFSET.
                var personnels = await _db.QueryAsync<TblPersonnel>(query, cleanstr, cleanstr, cleanstr, cleanstr, cleanstr, cleanstr, pageSize, offSet);

                return personnels;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }

            return new List<TblPersonnel>();
        }
        /// <summary>
        /// Works like GetUnAssignPersonnels, but excludes personnel who have any TblUserAccount
        /// row, regardless of that row's state.
        /// </summary>
        public async Task<List<TblPersonnel>> GetNoAccountPersonnels(int pageSize, int offSet, string? str = null)
        {
            try
            {
                string cleanstr = $"%{str?.ToLower()}%";
                string query = @"SELECT TblPersonnel.*, TblLocation.LocationName 
                                FROM TblPersonnel
                                LEFT JOIN TblLocation ON TblPersonnel.LocationID = TblLocation.LocationID
                                WHERE NOT EXISTS (
                                    SELECT 1 FROM TblUserAccount
                                    WHERE TblPersonnel.PersonnelID = TblUserAccount.PersonnelID
                                )
                               AND
                               (LOWER(EmployeeNo) LIKE ? OR LOWER(FirstName) LIKE ? OR 
                               LOWER(LastName) LIKE ?  OR 
                               LOWER(EmailAddress) LIKE ? OR 
                               LOWER(MobileNo) LIKE ? OR
                               LOWER(TblLocation.LocationName) LIKE ? ) 
                               ORDER BY TblPersonnel.PersonnelID DESC
                               LIMIT ? OFFSET ?";

                var personnels = await _db.QueryAsync<TblPersonnel>(query, cleanstr, cleanstr, cleanstr, cleanstr, cleanstr, cleanstr, pageSize, offSet);

                return personnels;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }

            return new List<TblPersonnel>();
        }

        /// <summary>
        /// Looks up one record by PersonnelID. It returns null both when no record is found and
        /// after an exception.
        /// </summary>
        public async Task<TblPersonnel> GetSingleData(int local_id)
        {
            try
            {
                var data = await _db.Table<TblPersonnel>().FirstOrDefaultAsync(a => a.PersonnelID == local_id);
                return data;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Checks for an existing EmployeeNo, compared in lowercase with spaces removed, so "AB 12"
        /// matches a stored "ab12". Carriage returns are stripped only from the input, not from
        /// stored values.
        /// </summary>
        public async Task<bool> IsPersonnelExist(string employee_no)
        {
            try
            {
                var normalizedData = employee_no.ToLower().Replace("\r", "").Replace(" ", "");

                var Personnel = await _db.Table<TblPersonnel>()
                                    .FirstOrDefaultAsync(a => a.EmployeeNo.ToLower().Replace(" ", "") == normalizedData);
                return Personnel != null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            // This is reached only after an exception. The employee number is then reported as
            // existing.
            return true;
        }
        /// <summary>
        /// Finds a location by name using the same normalization and returns its LocationID. A
        /// result of 0 means either no match or an error, so callers cannot tell a location whose
        /// ID is 0 apart from a missing one.
        /// </summary>
        public async Task<int> IsPersonnelLocationExist(string location)
        {
            try
            {
                var normalizedData = location.ToLower().Replace("\r", "").Replace(" ", "");

                var data = await _db.Table<TblLocation>()
                                    .FirstOrDefaultAsync(a => a.LocationName.ToLower().Replace(" ", "") == normalizedData);
                return data?.LocationID ?? 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Saves a record from the UI and returns a success flag with a message. A PersonnelID
        /// above 0 means update, and anything else means insert. Both paths reject an EmployeeNo
        /// that matches another record after lowercasing and removing spaces. The default message
        /// is returned whenever no branch replaces it.
        /// </summary>
        public async Task<(bool, string)> CreateOrUpdate(object obj)
        {
            log.ModuleID = (int)AuditLogs.Module.Personnel;
            log.ModuleName = AuditLogs.Module.Personnel.ToString();
            log.Error_Level = 1;
            log.DC = DateTime.Now;

            bool _return = false;
            string _msg = "Employee No. Already Exist!";
            try
            {
                if (obj != null)
                {
                    // A non-TblPersonnel argument throws here. That is caught below and reported
                    // as "Error! Check logs." with error level 2.
                    var rec = (TblPersonnel)obj;

                    var checkifExist = await _db.Table<TblPersonnel>()
                        .Where(a => a.EmployeeNo.ToLower().Replace(" ", "") == rec.EmployeeNo.ToLower().Replace(" ", ""))
                        .FirstOrDefaultAsync();

                    // A fresh entity is built from the input so that only these columns are
                    // written. DC, DU and both user IDs start from the current time and the
                    // logged-in user.
                    var tosave = new TblPersonnel()
                    {
                        LocationID = rec.LocationID,
                        EmployeeNo = rec.EmployeeNo,
                        LastName = rec.LastName,
                        FirstName = rec.FirstName,
                        PhoneNo = rec.PhoneNo,
                        MobileNo = rec.MobileNo,
                        EmailAddress = rec.EmailAddress,
                        IsInService = rec.IsInService,
                        DC = DateTime.Now,
                        DU = DateTime.Now,
                        CreatedByID = CurrentUser._CurrentUser.LoggedUserID,
                        UpdatedByID = CurrentUser._CurrentUser.LoggedUserID,
                    };
                    if (rec.PersonnelID > 0)
                    {
                        var find = await _db.Table<TblPersonnel>()
                                 .FirstOrDefaultAsync(a => a.PersonnelID == rec.PersonnelID);
                        if (find != null)
                        {
                            bool hasAssignedAssets = await CheckActiveAssignedAssets(rec.PersonnelID);
                            // A location change is refused while any assigned asset is still
                            // unreturned. Other edits are still allowed in that case.
                            if (hasAssignedAssets == true && rec.LocationID != find.LocationID)
                            {
                                _msg = "Personnel cannot be updated. Assets are still assigned.";
                                return (false, _msg);  // has active assigned assets
                            }
                            // The duplicate check excludes the record being edited, so saving a
                            // record with its own unchanged EmployeeNo succeeds.
                            var exist = await _db.Table<TblPersonnel>()
                                .FirstOrDefaultAsync(a => a.EmployeeNo.ToLower().Replace(" ", "") == rec.EmployeeNo.ToLower().Replace(" ", "") && a.PersonnelID != rec.PersonnelID);
                            if (exist == null)
                            {
                                //transfer retain
                                tosave.PersonnelID = find.PersonnelID;
                                // On update, the original creation time and creator are kept. Only
                                // DU and UpdatedByID reflect this edit.
                                tosave.DC = find.DC;
                                tosave.CreatedByID = find.CreatedByID;
                                tosave.UpdatedByID = CurrentUser._CurrentUser.LoggedUserID;

                                await _db.UpdateAsync(tosave);

                                log.Message = $"Data updated. PersonnelID:{rec.PersonnelID}. Employee#:{rec.EmployeeNo}";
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
                        var is_exist = await _db.Table<TblPersonnel>().
                            Where(a => a.EmployeeNo.ToLower().Replace(" ", "") == rec.EmployeeNo.ToLower().Replace(" ", "")).
                            FirstOrDefaultAsync();
                        if (is_exist == null)
                        {
                            await _db.InsertAsync(tosave);

                            log.Message = $"Inserted. PersonnelID:{tosave.PersonnelID}, Employee#:{rec.EmployeeNo}";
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
            return (_return, _msg);
        }



        /// <summary>
        /// The import version of CreateOrUpdate. It returns only a bool and resolves the location
        /// from rec.LocationName instead of using an ID. Unlike CreateOrUpdate, it does not check
        /// for assigned assets before changing a location.
        /// </summary>
        public async Task<bool> CreateOrUpdateImport(object obj)
        {
            log.ModuleID = (int)AuditLogs.Module.Personnel;
            log.ModuleName = AuditLogs.Module.Personnel.ToString();
            log.Error_Level = 1;
            log.DC = DateTime.Now;

            bool _return = false;
            try
            {
                if (obj != null)
                {
                    var rec = (TblPersonnel)obj;

                    int locationID = await IsPersonnelLocationExist(rec.LocationName);
                    // An unknown location stops the import of this row. The log is written right
                    // here and false is returned.
                    if(locationID == 0)
                    {
                        log.Message = "Location not found. Location:" + rec.LocationName +" for personnel:"+rec.EmployeeNo;
                        await _logger.CreateLog(log);
                        return false;
                    }
                    // The resolved ID is written back onto the caller's record as well as onto the
                    // saved entity.
                    rec.LocationID = locationID;

                    var data = new TblPersonnel()
                    {
                        LocationID = rec.LocationID,
                        EmployeeNo = rec.EmployeeNo,
                        LastName = rec.LastName,
                        FirstName = rec.FirstName,
                        PhoneNo = rec.PhoneNo,
                        MobileNo = rec.MobileNo,
                        EmailAddress = rec.EmailAddress,
                        IsInService = rec.IsInService,
                        DC = DateTime.Now,
                        DU = DateTime.Now,
                        CreatedByID = CurrentUser._CurrentUser.LoggedUserID,
                        UpdatedByID = CurrentUser._CurrentUser.LoggedUserID,
                    };
                    if (rec.PersonnelID > 0)
                    {
                        var find = await _db.Table<TblPersonnel>()
                                 .FirstOrDefaultAsync(a => a.PersonnelID == rec.PersonnelID);
                        if (find != null)
                        {
                            var exist = await _db.Table<TblPersonnel>()
                                .FirstOrDefaultAsync(a => a.EmployeeNo.ToLower().Replace(" ", "") == rec.EmployeeNo.ToLower().Replace(" ", "") && a.PersonnelID != rec.PersonnelID);
                            if (exist == null)
                            {
                                //transfer retain
                                data.PersonnelID = find.PersonnelID;
                                data.DC = find.DC;
                                data.CreatedByID = find.CreatedByID;
                                data.UpdatedByID = CurrentUser._CurrentUser.LoggedUserID;

                                await _db.UpdateAsync(data);

                                log.Message = $"Data updated. PersonnelID:{rec.PersonnelID} . Employee#:  {rec.EmployeeNo}";
                                await _logger.CreateLog(log);
                                return true;
                            }

                            // Failure messages set in this method are written once, by the shared
                            // CreateLog call at the end. Success paths log and return early.
                            log.Message = $"Personnel's Employee# already exist, not updated. Employee#:" + rec.EmployeeNo;
                        }
                        else
                        {
                            log.Message = $"No record were found for update. PersonnelID:{rec.PersonnelID}. Employee#: {rec.EmployeeNo}";
                        }
                    }
                    else
                    {
                        var is_exist = await _db.Table<TblPersonnel>().
                            Where(a => a.EmployeeNo.ToLower().Replace(" ", "") == rec.EmployeeNo.ToLower().Replace(" ", "")).
                            FirstOrDefaultAsync();
                        if (is_exist == null)
                        {
                            await _db.InsertAsync(data);

                            log.Message = $"Inserted. PersonnelID:{data.PersonnelID}. Employee#: {rec.EmployeeNo}";
                            await _logger.CreateLog(log);
                            return true;

                        }
                        log.Message = "Personnel's Employee# already exist, not inserted. Employee#:" + rec.EmployeeNo;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error_Level = 2;
                log.Message = "Exception occured:" + ex.Message;
            }
            // This single call logs every failure outcome, including exceptions, with the message
            // set by that path.
            await _logger.CreateLog(log);
            return _return;
        }

        /// <summary>
        /// Inserts the whole list. The second argument makes sqlite-net run it in one transaction,
        /// so one failing row rolls back the entire batch. Errors appear only as a toast.
        /// </summary>
        public async Task InsertListData(List<TblPersonnel> personnels)
        {
            try
            {
                await _db.InsertAllAsync(personnels, true);
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(this.GetType().Name + " DatabaseHelper Ex: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true when the person has at least one TblAssetAssignDetails line with IsReturn
        /// false. Every assignment of that person is considered, whatever its IsOpen value.
        /// Exceptions are not caught here.
        /// </summary>
        async public Task<bool> CheckActiveAssignedAssets(int personnelId)
        {
            var activeAssetAssign = await _db.Table<TblAssetAssign>()
                                       .Where(a => a.PersonnelID == personnelId)
                                       .ToListAsync();

            List<int> assignedIds = activeAssetAssign.Select(a => a.AssetAssignID).ToList();

            // With no assignments there is nothing to check, and this avoids running a query with
            // an empty ID list.
            if (assignedIds == null || !assignedIds.Any())
                return false; // No matching records found

            // The Contains call is translated by sqlite-net into an IN list over the collected
            // assignment IDs.
            int found_count = await _db.Table<TblAssetAssignDetails>()
                                        .Where(a => assignedIds.Contains(a.AssetAssignID) && a.IsReturn == false)
                                        .CountAsync();

            return found_count > 0;
        }


        /// <summary>
        /// Deletes one personnel row and writes an audit entry. It returns true only when a row was
        /// actually removed. Assigned assets are not checked here.
        /// </summary>
        public async Task<bool> DeleteData(int local_id)
        {
            log.ModuleID = (int)AuditLogs.Module.Personnel;
            log.ModuleName = AuditLogs.Module.Personnel.ToString();
            log.Error_Level = 1;
            log.DC = DateTime.Now;

            bool _return = false;
            try
            {
                // The record with PersonnelID 1 is never deleted. The attempt is only logged.
                if (local_id == 1)
                {
                    log.Message = "Cannot delete system generated personnel.";
                }
                else
                {
                    // DeleteAsync returns the number of rows removed. Zero means no record had
                    // this ID.
                    int recordsAffected = await _db.Table<TblPersonnel>()
                                    .                   Where(a => a.PersonnelID == local_id)
                                    .                   DeleteAsync();

                    if (recordsAffected > 0)
                    {
                        log.Message = $"Deleted personnel PersonnelID:{local_id}.";

                        await _logger.CreateLog(log);
                        return true;
                    }
                    else
                    {
                        log.Message =$"No record were found for deletion. PersonnelID.: {local_id}";
                    }
                }

            }
            catch (Exception ex)
            {
                log.Error_Level = 2;
                log.Message = $"Exception occured while deleting PersonnelID:{local_id}. Error:{ex.Message}";
            }
            // Every path that did not delete a row, including the protected ID and exceptions, is
            // logged here before false is returned.
            await _logger.CreateLog(log);

            return _return;
        }
    }

}
