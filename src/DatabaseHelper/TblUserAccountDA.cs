/*
 * Reads and writes user accounts in the local SQLite database through one async connection per
 * instance. Paged listing and single lookups use the SelectUsers join, which adds the linked
 * personnel's names, their location and the creating account's username. The count and page
 * queries apply the same three-column LIKE filter, so totals match the pages. Writes stamp audit
 * fields from CurrentUser and record each outcome through the ILogsDA logger under module 13. Read
 * methods catch exceptions and return 0, an empty list, null or false instead of throwing.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelvaRix.Utilities;
using Xamarin.Forms;
using MelvaRix.Models.Tables;
using MelvaRix.Interface.DA;
using MelvaRix.Models;

namespace MelvaRix.DatabaseHelper
{
    public class TblUserAccountDA : ITblUserAccountDA
    {
        private ILogsDA _logger = DependencyService.Get<ILogsDA>();
        /// <summary>
        /// One TblLogs object is shared by every write call on this instance. Each call overwrites
        /// its Error_Level, DC and Message before logging, so overlapping writes share and
        /// overwrite the same entry.
        /// </summary>
        private TblLogs log = new TblLogs { ModuleID = 13, ModuleName = "User Account" };

        /// <summary>
        /// The second argument is sqlite-net's storeDateTimeAsTicks flag, so DateTime columns such
        /// as DC and DU are stored as ticks.
        /// </summary>
        private readonly SQLiteAsyncConnection _db = new SQLiteAsyncConnection(App.DatabaseLocation, true);

        /// <summary>
        /// The LEFT JOINs keep accounts that have no personnel, location or creator; their joined
        /// columns come back null. PersonnelDetails is null too in that case, because SQLite's ||
        /// yields NULL when either side is NULL. The trailing space lets a WHERE clause be appended
        /// directly.
        /// </summary>
        private const string SelectUsers = @"SELECT TblUserAccount.*, TblPersonnel.FirstName, TblPersonnel.LastName,
                                TblPersonnel.LastName || ' ' || TblPersonnel.FirstName AS PersonnelDetails,
                                TblPersonnel.LocationID, TblLocation.LocationName, Creator.Username AS CreatedByUserName
                                FROM TblUserAccount
                                LEFT JOIN TblPersonnel ON TblUserAccount.PersonnelID = TblPersonnel.PersonnelID
                                LEFT JOIN TblLocation ON TblPersonnel.LocationID = TblLocation.LocationID
                                LEFT JOIN TblUserAccount AS Creator ON TblUserAccount.CreatedByID = Creator.UserAccID ";
        /// <summary>
        /// Has three ? placeholders, one per column, each bound to the same pattern; a row matches
        /// if any one of the columns contains the pattern.
        /// </summary>
        private const string SearchUsers = @"WHERE (LOWER(TblUserAccount.Username) LIKE ? OR LOWER(TblPersonnel.LastName) LIKE ? OR LOWER(TblPersonnel.FirstName) LIKE ?) ";

        public TblUserAccountDA()
        {
            // Blocks until the three tables exist. The queries below join TblPersonnel and
            // TblLocation and would fail on a fresh database without them.
            _db.CreateTableAsync<TblUserAccount>().Wait();
            _db.CreateTableAsync<TblPersonnel>().Wait();
            _db.CreateTableAsync<TblLocation>().Wait();
        }

        public async Task<int> GetTotalUsersCount(string str = null)
        {
            try
            {
                // Wraps the term for a contains match: "Ann" becomes "%ann%". A null term gives
                // "%%", which matches every row where at least one of the three columns is not
                // null.
                string cleanstr = $"%{str?.ToLower()}%";
                // Joins only TblPersonnel, because the search touches no other table.
                return await _db.ExecuteScalarAsync<int>(@"SELECT COUNT(TblUserAccount.UserAccID) FROM TblUserAccount
                                LEFT JOIN TblPersonnel ON TblUserAccount.PersonnelID = TblPersonnel.PersonnelID " + SearchUsers, cleanstr, cleanstr, cleanstr);
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(GetType().Name + " DatabaseHelper Ex: " + ex.Message);
            }
            return 0;
        }

        public async Task<List<TblUserAccount>> GetData(int pageSize = 10, int offSet = 0, string str = null)
        {
            try
            {
                string cleanstr = $"%{str?.ToLower()}%";
                // Newest IDs come first. With pageSize 10 and offSet 20, the query skips 20 rows
                // of the descending order and returns the next 10.
                return await _db.QueryAsync<TblUserAccount>(SelectUsers + SearchUsers + "ORDER BY TblUserAccount.UserAccID DESC LIMIT ? OFFSET ?",
                    cleanstr, cleanstr, cleanstr, pageSize, offSet);
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
            return new List<TblUserAccount>();
        }

        public async Task<TblUserAccount> GetSingleData(int userID)
        {
            try
            {
                var users = await _db.QueryAsync<TblUserAccount>(SelectUsers + "WHERE TblUserAccount.UserAccID = ?", userID);
                // No matching row and an exception both yield null.
                return users.Count > 0 ? users[0] : null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return null;
        }

        public async Task<bool> IsUserNameExist(string username)
        {
            try
            {
                // Both sides drop case and spaces, so "John Doe" and "johndoe" count as the same
                // name. A null username throws here and ends as false after the toast.
                var normalizedData = username.ToLower().Replace(" ", "");
                return await _db.Table<TblUserAccount>().FirstOrDefaultAsync(a => a.Username.ToLower().Replace(" ", "") == normalizedData) != null;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast(ex.Message);
            }
            return false;
        }

        public async Task<(bool, int)> CheckCredentials(string username, string password)
        {
            try
            {
                // The username must match exactly, case included, and only the first matching
                // row's hash is checked against the password.
                var user = await _db.Table<TblUserAccount>().FirstOrDefaultAsync(a => a.Username == username);
                if (user != null && BCrypt.Net.BCrypt.Verify(password, user.Password))
                {
                    return (true, user.UserAccID);
                }
            }
            catch (Exception ex)
            {
                // A stored value that is no BCrypt hash cannot match any password.
                Console.WriteLine(ex.Message);
            }
            return (false, 0);
        }

        public async Task<bool> CreateOrUpdate(object obj)
        {
            // Level 1 and the timestamp are set first; the catch raises the level to 2 and
            // replaces the message.
            log.Error_Level = 1;
            log.DC = DateTime.Now;
            try
            {
                // An obj that is not a TblUserAccount throws InvalidCastException here, which is
                // logged as an error and returns false.
                var rec = (TblUserAccount)obj;
                rec.DU = DateTime.Now;
                rec.UpdatedByID = CurrentUser._CurrentUser.LoggedUserID;
                // A positive UserAccID means an existing row to update. A value of 0 or less means
                // a new row, which also gets DC and CreatedByID; DU and UpdatedByID are set in
                // both cases.
                if (rec.UserAccID > 0)
                {
                    await _db.UpdateAsync(rec);
                    log.Message = $"Data updated. UserAccID:{rec.UserAccID}. Username:{rec.Username}";
                }
                else
                {
                    rec.DC = DateTime.Now;
                    rec.CreatedByID = CurrentUser._CurrentUser.LoggedUserID;
                    await _db.InsertAsync(rec);
                    log.Message = $"Data created. UserAccID:{rec.UserAccID}. Username:{rec.Username}";
                }
                await _logger.CreateLog(log);
                return true;
            }
            catch (Exception ex)
            {
                log.Error_Level = 2;
                log.Message = ex.Message;
                // If logging throws here, that exception leaves the method instead of returning
                // false.
                await _logger.CreateLog(log);
            }
            return false;
        }

        public async Task<bool> DeleteData(int local_id)
        {
            log.Error_Level = 1;
            log.DC = DateTime.Now;
            try
            {
                // DeleteAsync returns the number of rows removed; 0 means no account had that ID.
                if (await _db.Table<TblUserAccount>().Where(a => a.UserAccID == local_id).DeleteAsync() > 0)
                {
                    log.Message = $"Deleted user account UserAccID:{local_id}.";
                    await _logger.CreateLog(log);
                    return true;
                }
                log.Message = $"No record were found for deletion. UserAccID:{local_id}";
            }
            catch (Exception ex)
            {
                log.Error_Level = 2;
                log.Message = ex.Message;
            }
            // Reached in both the not-found and the exception cases; each is logged once, with its
            // own level and message, before returning false.
            await _logger.CreateLog(log);
            return false;
        }
    }
}
