/*
 * Asynchronous contract for the individual asset lines under an assignment: a per-assignee limit
 * check, paged details, unassigned assets by location, tracking ID lookup within a location,
 * replace and return operations, and single and bulk inserts.
 */
using MelvaRix.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelvaRix.Models;
using MelvaRix.Models.Tables;

namespace MelvaRix.Interface.DA
{
    interface ITblAssetAssignDetailsDA
    {
        Task<Boolean> IsLimitReached(int _assignee_id);
        Task<int> GetAssigneeLocationID(int personnelID);
        Task<int> GetTotalAssigneeDetailsCount(int assetAssignID, String str = null);
        Task<List<TblAssetAssignDetails>> GetAssigneeDetails(int assetAssignID, int pageSize = 10, int offSet = 0, String str = null);
        Task<List<TblAssetAssignDetails>> GetDataForExport(int assetassignID = 0);
        Task<int> GetTotalUnAssignedAssetsCount(int locationID, String str = null);
        /// <summary>
        /// Returns TblAsset rather than TblAssetAssignDetails rows, and pages with the same
        /// defaults of ten rows from offset zero as GetAssigneeDetails.
        /// </summary>
        Task<List<TblAsset>> GetUnAssignedAssets(int locationID, int pageSize = 10, int offSet = 0, String str = null);
        Task<Boolean> AssetVerifier(int assignID, int assetID);
        Task<Boolean> ReplaceAssignedAsset(int _toreplaceAssetID, int _newAssetID);
        Task<Boolean> ReturnAssignedAsset(int _asset_assignID);
        Task<bool> CreateOrUpdate(Object obj);
        Task<bool> CreateOrUpdateImport(Object obj);
        /// <summary>
        /// Bulk insert reports no result, only completion.
        /// </summary>
        Task InsertListData(List<TblAssetAssignDetails> assignDetails);
        Task<TblAsset> FindAssetByTrackingID(String _trackingID, int locationID);
    }
}
