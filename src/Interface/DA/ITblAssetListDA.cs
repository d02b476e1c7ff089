/*
 * Asynchronous contract for the asset master list: column names, limit and counts, FilterModel
 * queries, export optionally by location, and fetches by ID list or tracking ID. It also covers
 * existence checks for tracking and serial numbers, name-to-ID lookups for type, location, branch,
 * area, supplier and condition, and insert, update, import and delete paths.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MelvaRix.ViewModels;
using MelvaRix.Models;
using MelvaRix.Models.Tables;

namespace MelvaRix.Interface.DA
{
    interface ITblAssetListDA
    {
        Task<List<String>> GetColumnNamesAsync();
        Task<Boolean> IsLimitReached();
        Task<int> CountData();
        Task<int> GetTotalAssetCount(String str = null);
        Task<int> GetTotalAssignedAssetCount();
        Task<int> CountAssetsFiltered(FilterModel filter);
        Task<List<TblAsset>> GetData(FilterModel filter = null);
        Task<List<TblAsset>> GetDataForExport(int? loc = null);
        Task<List<TblAsset>> GetFilteredAssets(List<int> assetID);
        Task<TblAsset> NewAssetIfUnregistered(String _trackingID);
        Task<TblAsset> FindAssetDetailsByTrackingID(String _trackingID);

        Task<TblAsset> GetSingleData(int assetID);
        Task<Boolean> IsAssetExist(String trackingID);
        /// <summary>
        /// assetID is nullable and defaults to null, so the check can run with only a serial
        /// number.
        /// </summary>
        Task<Boolean> IsSerialExist(String serialno, int? assetID = null);
        Task<int> GetAssetTypeID(String assetType);
        Task<int> GetLocationID(String location);
        /// <summary>
        /// Branch lookup takes a location ID and area lookup takes a branch ID, so names resolve
        /// from the top down.
        /// </summary>
        Task<int> GetBranchID(String branch, int locationID);
        Task<int> GetBranchAreaID(String branch_area, int branchID);
        Task<int> GetSupplierID(String supplier);
        Task<int> GetConditionID(String condition);
        Task InsertListData(ObservableCollection<TblAsset> assets);
        Task<bool> InsertDataFromReader(Object obj);
        Task<(bool, String)> CreateOrUpdate(Object obj);
        Task<bool> CreateOrUpdateImport(Object obj);
        Task<Boolean> DeleteData(int assetID);
    }
}
