/*
 * Asynchronous data access contract for asset assignment records: limit and count checks,
 * filtering by open or returned status, paging with search, export, personnel lookups,
 * create-or-update, import and delete.
 */
using MelvaRix.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelvaRix.Models.Tables;

namespace MelvaRix.Interface.DA
{
    interface ITblAssetAssignDA
    {
        Task<Boolean> IsLimitReached();
        Task<int> CountData();
        Task<int> GetTotalAssignCountByStatus(Boolean isReturn);
        Task<int> GetTotalAssigneeCount(Boolean _showOpen, String str = null);
        Task<List<TblAssetAssign>> GetData(Boolean _showOpen, int pageSize = 10, int offSet = 0, string str = null);
        Task<List<TblAssetAssign>> GetDataForExport(int assetassignID = 0);
        Task<Boolean> IsTransactionOpen(int personnelID);
        Task<Boolean> IsPersonnelExist(int personnelID);
        Task<int> GetPersonnelID(string employeeNo);
        Task<bool> CreateOrUpdate(Object obj);
        /// <summary>
        /// The import variant returns a named tuple, so callers get both the success flag and the
        /// record Id.
        /// </summary>
        Task<(bool isTransactionSuccess, int Id)> CreateOrUpdateImport(Object obj);
        Task<Boolean> DeleteData(int local_id);
        Task<Boolean> CheckAssignedAssets(int assetAssignId);
    }
}
