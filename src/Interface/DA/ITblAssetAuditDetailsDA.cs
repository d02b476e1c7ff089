/*
 * Asynchronous contract for the assets recorded within one audit: a per-audit limit, paged
 * details, missing assets for a location, branch and optional branch area, export, tracking ID
 * lookup, create-or-update, single insert and delete.
 */
using MelvaRix.Models;
using MelvaRix.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelvaRix.Models.Tables;

namespace MelvaRix.Interface.DA
{
    interface ITblAssetAuditDetailsDA
    {
        Task<Boolean> IsLimitReached(int audit_id);
        Task<int> GetTotalAuditorDetailsCount(int _taker_ID, String str = null);
        Task<List<TblAssetAuditDetails>> GetData(int _taker_ID, int pageSize = 10, int offSet = 0, String str = null);
        /// <summary>
        /// branch_areaID is nullable, and GetMissingAssets takes the same four keys, so a count and
        /// its pages can be asked for with matching scope.
        /// </summary>
        Task<int> GetMissingAssetsTotal(int asset_auditID, int locationID, int branchID, int? branch_areaID);
        Task<List<TblAsset>> GetMissingAssets(int asset_auditID,int locationID, int branchID, int? branch_areaID, int pageSize = 10, int offSet = 0);
        Task<List<TblAssetAuditDetails>> GetDataForExport(int assetauditID = 0);
        /// <summary>
        /// Returns an int alongside the asset.
        /// </summary>
        Task<(int, TblAsset)> FindAssetByTrackingID(int locationID, int branchID, int? branch_areaID, String _trackingID);
        Task<Boolean> CreateOrUpdate(Object obj, int action_type);
        Task CreateData(TblAssetAuditDetails auditDetails);
        Task<Boolean> DeleteData(int local_id);
    }
}
