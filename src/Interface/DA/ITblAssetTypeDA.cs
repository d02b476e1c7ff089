/*
 * Asynchronous contract for asset type records: limit and counts, FilterModel or paged search,
 * export, bulk insert, single fetch, duplicate check by name, import and delete.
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
    interface ITblAssetTypeDA
    {
        Task<Boolean> IsLimitReached();
        Task<int> CountData();
        Task<int> GetTotalAssetTypeCount(String str = null);
        Task<int> CountAssetTypeFiltered(FilterModel filter);
        Task<List<TblAssetType>> GetAssetTypeData(FilterModel filter = null);
        /// <summary>
        /// Paging defaults to ten rows from offset zero.
        /// </summary>
        Task<List<TblAssetType>> GetData(int pageSize = 10, int offSet = 0, String str = null);
        Task<List<TblAssetType>> GetDataForExport();
        Task InsertData(ObservableCollection<TblAssetType> assettypes);
        Task<TblAssetType> GetSingleData(int local_id);
        Task<Boolean> IsTypeExist(String assetType);
        /// <summary>
        /// Returns a named tuple of success and message, so callers get both the outcome and a text
        /// to show.
        /// </summary>
        Task<(Boolean success, String message)> CreateOrUpdate(Object obj);
        Task<Boolean> CreateOrUpdateImport(Object obj);
        Task<Boolean> DeleteData(int local_id);
    }
}
