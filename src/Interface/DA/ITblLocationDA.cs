/*
 * Asynchronous contract for location records: limit and counts, FilterModel queries with a null
 * default, export, single fetch, duplicate check by name, create-or-update returning a flag and
 * message, import and delete.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelvaRix.ViewModels;
using MelvaRix.Models;
using MelvaRix.Models.Tables;

namespace MelvaRix.Interface.DA
{
    interface ITblLocationDA
    {
        Task<Boolean> IsLimitReached();
        Task<int> CountData();
        Task<int> CountLocationsFiltered(FilterModel filter);
        Task<List<TblLocation>> GetLocationData(FilterModel filter = null);
        Task<List<TblLocation>> GetDataForExport();
        Task<TblLocation> GetSingleData(int local_id);
        Task<Boolean> IsLocationExist(String location);
        Task<(Boolean, String)> CreateOrUpdate(Object obj);
        Task<Boolean> CreateOrUpdateImport(Object obj);
        Task<Boolean> DeleteData(int local_id);
    }
}
