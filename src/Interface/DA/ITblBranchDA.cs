/*
 * Asynchronous contract for branch records under a location: limit and counts, single fetch,
 * duplicate check per location, location name lookup, FilterModel or paged queries, export,
 * create-or-update, import, bulk insert and delete.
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
    interface ITblBranchDA
    {
        Task<Boolean> IsLimitReached();
        Task<int> CountData();
        Task<int> GetTotalBranchCount(int locationD = 0, String str = null);
        Task<TblBranch> GetSingleData(int local_id);
        Task<Boolean> IsBranchExist(String branch, int locationID);
        Task<int> GetLocationID(String location);
        Task<int> CountBranchesFiltered(FilterModel filter);
        /// <summary>
        /// Returns a flag and a message string.
        /// </summary>
        Task<(Boolean, String)> CreateOrUpdate(Object obj);
        Task<Boolean> CreateOrUpdateImport(Object obj);
        Task<Boolean> DeleteData(int local_id);
        Task InsertData(ObservableCollection<TblBranch> branches);
        /// <summary>
        /// locationID is required here, while GetTotalBranchCount and GetDataForExport default it
        /// to 0.
        /// </summary>
        Task<List<TblBranch>> GetData(int pageSize, int offSet, int locationID, String str = null);
        Task<List<TblBranch>> GetDataForExport(int locationID = 0);
        Task<List<TblBranch>> GetBranchData(FilterModel filter);
    }
}
