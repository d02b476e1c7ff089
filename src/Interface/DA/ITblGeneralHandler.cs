/*
 * Generic record contract typed as object: load with an optional search, fetch one, save, and
 * delete several IDs at once.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelvaRix.Interface.DA
{
    interface ITblGeneralHandler
    {
        Task<object> LoadRecords(string str = null);
        Task<object> ReturnSingleData(int local_id);

        Task<bool> SaveRecord(object obj);

        Task<bool> DeleteMultiple(List<int>local_id);
    }
}
