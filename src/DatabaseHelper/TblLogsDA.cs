/*
 * Stores audit entries in the local SQLite database and reads them back by module ID: one page at
 * a time with an optional message search, all of them for export, or as a count; it can also
 * delete every entry of one module. The location data-access class sends its entries through
 * CreateLog. Failures are caught and turned into 0, false or an empty list, with a toast or, in
 * ClearLogs, console output.
 */
using MelvaRix;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;


namespace MelvaRix.DatabaseHelper
{
    public class TblLogsDA : ILogsDA
    {
        private readonly SQLiteAsyncConnection _db = new SQLiteAsyncConnection(App.DatabaseLocation);
        public TblLogsDA()
        {
            // Wait blocks until the table exists so later calls never query a missing table.
            _db.CreateTableAsync<TblLogs>().Wait();
        }

        public async Task<int> GetTotalLogCount(int _moduleID)
        {
            try
            {
                // Counts only the entries of the given module; 0 is returned on failure.
                return await _db.Table<TblLogs>()
                                .Where(a => a.ModuleID == _moduleID)
                                .CountAsync();
            }
            catch (Exception ex)
            {
                Toaster.ShowToast("Failed to retrieve log count: " + ex.Message);
            }

            return 0;
        }

        public async Task<List<TblLogs>> GetData(
            int _moduleID,
            int pageSize = 10,
            int offSet = 0,
            string search_key = null
        )
        {
            try
            {
                // The LEFT JOIN keeps entries whose CreatedByID matches no account, leaving
                // CreatedByUsername null; "? IS NULL" turns the message filter off when no search
                // key is given.
                string cmd = @"SELECT 
                                TblLogs.*, TblUserAccount.Username AS CreatedByUsername
                                FROM TblLogs
                                LEFT JOIN TblUserAccount ON TblLogs.CreatedByID = TblUserAccount.UserAccID
                                WHERE TblLogs.ModuleID = ? AND (? IS NULL OR LOWER(TblLogs.Message) LIKE ?)
                                ORDER BY TblLogs.ID DESC
                                LIMIT ? OFFSET ?";

                // Values bind in placeholder order: a search key "Err" becomes "%err%", and
                // pageSize 10 with offSet 20 returns the 21st to 30th newest entries.
                var logs = await _db.QueryAsync<TblLogs>(cmd, _moduleID, search_key, $"%{search_key?.ToLower()}%", pageSize, offSet);
                return logs;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast("Failed to retrieve logs: " + ex.Message);
            }

            return new List<TblLogs>();
        }
        public async Task<List<TblLogs>> GetDataForExport(
            int _moduleID
        )
        {
            try
            {
                string cmd = @"SELECT 
                                TblLogs.*, TblUserAccount.Username AS CreatedByUsername
                                FROM TblLogs
                                LEFT JOIN TblUserAccount ON TblLogs.CreatedByID = TblUserAccount.UserAccID
                                WHERE TblLogs.ModuleID = ?";

                // Returns every entry of the module, unordered and unpaged.
                var logs = await _db.QueryAsync<TblLogs>(cmd, _moduleID);
                return logs;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast("Failed to retrieve logs: " + ex.Message);
            }

            return new List<TblLogs>();
        }

        public async Task<bool> CreateLog(TblLogs _log)
        {
            try
            {
                int result = await _db.InsertAsync(_log);
                // Reports success when the insert reports at least one row written.
                return result > 0;
            }
            catch (Exception ex)
            {
                Toaster.ShowToast("Failed to log: " + ex.Message);
            }

            return false;
        }
        public async Task<int> ClearLogs(int _moduleID)
        {
            try
            {
                // Returns the number of entries removed for the module.
                var retVal = await _db.Table<TblLogs>().Where(a => a.ModuleID == _moduleID).DeleteAsync();
                return retVal;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return 0;
        }
    }
}
