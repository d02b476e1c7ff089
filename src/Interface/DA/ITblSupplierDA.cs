/*
 * Asynchronous contract for supplier records: counts and limit, FilterModel or paged search,
 * export, bulk insert, single fetch, duplicate check by name, create-or-update returning a flag
 * and message, import and delete.
 */
using MelvaRix.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MelvaRix.Models;
using MelvaRix.Models.Tables;

namespace MelvaRix.Interface.DA
{
    interface ITblSupplierDA
    {
        Task<int> CountData();
        Task<Boolean> IsLimitReached();
        Task<int> GetTotalSupplierCount(String str = null);
        Task<int> CountSuppliersFiltered(FilterModel filter);
        Task<List<TblSupplier>> GetSupplierData(FilterModel filter = null);
        /// <summary>
        /// Paging defaults to ten rows from offset zero, with no search string.
        /// </summary>
        Task<List<TblSupplier>> GetData(int pageSize = 10, int offSet = 0, String str = null);
        Task<List<TblSupplier>> GetDataForExport();
        Task InsertData(ObservableCollection<TblSupplier> suppliers);
        Task<TblSupplier> GetSingleData(int local_id);
        Task<Boolean> IsSupplierExist(String supplier);
        Task<(Boolean, String)> CreateOrUpdate(Object obj);
        Task<Boolean> CreateOrUpdateImport(Object obj);
        Task<Boolean> DeleteData(int local_id);
    }
}
