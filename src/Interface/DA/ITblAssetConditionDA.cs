/*
 * Asynchronous contract for asset condition records: counts, FilterModel-based or paged search,
 * export, bulk insert, single fetch, duplicate check by name, create-or-update returning a flag
 * and message, import and delete.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelvaRix.ViewModels;
using System.Collections.ObjectModel;
using MelvaRix.Models;
using MelvaRix.Models.Tables;

namespace MelvaRix.Interface.DA
{
    interface ITblAssetConditionDA
    {
        Task<int> CountData();
        Task<Boolean> IsLimitReached();
        Task<int> GetTotalAssetConditionCount(String str = null);
        Task<int> CountAssetConditionsFiltered(FilterModel filter);
        /// <summary>
        /// filter defaults to null, so the method can be called with no filter at all.
        /// </summary>
        Task<List<TblAssetCondition>> GetAssetConditionData(FilterModel filter = null);
        Task<List<TblAssetCondition>> GetData(int pageSize = 10, int offSet = 0, String str = null);
        Task<List<TblAssetCondition>> GetDataForExport();
        Task InsertData(ObservableCollection<TblAssetCondition> assetconditions);
        Task<TblAssetCondition> GetSingleData(int local_id);
        Task<Boolean> IsConditionExist(String condition);
        Task<(bool, String)> CreateOrUpdate(Object obj);
        Task<Boolean> CreateOrUpdateImport(Object obj);
        Task<Boolean> DeleteData(int local_id);
    }
}
