/*
 * Asynchronous log store contract scoped per module ID: total count, paged search, full export,
 * insert, and a clear call that returns an int.
 */
using MelvaRix.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelvaRix.Interface.DA
{
    public interface ILogsDA
    {
        Task<int> GetTotalLogCount(int _moduleID);
        Task<List<TblLogs>> GetData(int _moduleID, int pageSize = 10, int offSet = 0, string search_key = null);
        Task<List<TblLogs>> GetDataForExport(int _moduleID);
        Task<bool> CreateLog(TblLogs _log);
        Task<int> ClearLogs(int _moduleID);
    }
}
