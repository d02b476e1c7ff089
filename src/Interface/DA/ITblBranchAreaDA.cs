/*
 * Asynchronous contract for branch area records, each scoped to a branch: limit and counts,
 * FilterModel or paged queries, export, single fetch, duplicate check within a branch, branch name
 * lookup, create-or-update, import and delete.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelvaRix.ViewModels;
using MelvaRix.Models;
using MelvaRix.Models.Tables;

namespace MelvaRix.Interface.DA
{
    interface ITblBranchAreaDA
    {
        Task<Boolean> IsLimitReached();
        Task<int> CountData();
        Task<int> CountBranchAreasFiltered(FilterModel filter);
        Task<List<TblBranchArea>> GetBranchAreaData(FilterModel filter = null);
        /// <summary>
        /// Unlike sibling interfaces, pageSize and offSet have no defaults here, while branchID
        /// defaults to 0 and str to null.
        /// </summary>
        Task<List<TblBranchArea>> GetData(int pageSize, int offSet, int branchID = 0, String str = null);
        Task<List<TblBranchArea>> GetDataForExport(int branchID = 0);
        Task<int> GetTotalBranchAreaCount(int branchID = 0, String str = null);
        Task<TblBranchArea> GetSingleData(int local_id);
        Task<Boolean> IsBranchAreaExist(String branch_area, int branchID);
        Task<int> GetBranchID(String branch);
        Task<(Boolean IsRecordAvailable, String AlertMsg)> CreateOrUpdate(Object obj);
        Task<Boolean> CreateOrUpdateImport(Object obj);
        Task<Boolean> DeleteData(int local_id);
    }
}
