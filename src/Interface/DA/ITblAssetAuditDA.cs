/*
 * Asynchronous contract for audit header records: limit and count checks, open or closed
 * filtering, paged and filtered auditor lists, export, create-or-update, import, bulk insert,
 * delete, and name-to-ID lookups for location, branch and branch area.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelvaRix.DWModels;
using System.Collections.ObjectModel;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
namespace MelvaRix.Interface.DA
{
    interface ITblAssetAuditDA
    {
        Task<Boolean> IsLimitReached();
        Task<int> CountData();
        Task<int> GetTotalAuditCountByStatus(Boolean isOpen);
        Task<int> GetTotalAuditorCount(Boolean _showOpen, String str = null);
        Task<List<TblAssetAudit>> GetAuditTakers(Boolean _showOpen, int pageSize = 10, int offSet = 0, String str = null);
        Task<List<TblAssetAudit>> GetDataForExport(int assetauditID = 0);
        Task<List<TblAssetAudit>> GetFilteredAuditTakers(List<int> asset_auditID);
        /// <summary>
        /// Takes an action_type integer and returns a flag plus a message string.
        /// </summary>
        Task<(Boolean, String)> CreateOrUpdate(Object obj, int action_type);
        Task<Boolean> CreateOrUpdateImport(Object obj);
        Task InsertListData(ObservableCollection<TblAssetAudit> auditTakers);
        Task<Boolean> IsAuditorOpen(int asset_auditID);
        /// <summary>
        /// The lookups chain: a location ID scopes the branch search, and a branch ID scopes the
        /// branch area search.
        /// </summary>
        Task<int> GetLocationID(String location);
        Task<int> GetBranchID(int locationID, String branch);
        Task<int> GetBranchAreaID(int branchID, String branch_area);
        Task<Boolean> DeleteData(int local_id);
    }
}
