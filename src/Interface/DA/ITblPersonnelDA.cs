/*
 * Asynchronous contract for personnel records: limit and counts, and FilterModel or paged search.
 * It also covers export, lists of personnel without an assignment or without an account, single
 * fetch, duplicate check by employee number, location lookup, create-or-update, import, bulk
 * insert, delete, and a check for active assigned assets.
 */
using MelvaRix.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelvaRix.Models;
using MelvaRix.Models.Tables;

namespace MelvaRix.Interface.DA
{
    interface ITblPersonnelDA
    {
        Task<Boolean> IsLimitReached();
        Task<int> CountData();
        Task<int> GetTotalPersonnelCount(String str = null);
        Task<int> CountPersonnelFiltered(FilterModel filter);
        Task<List<TblPersonnel>> GetPersonnelData(FilterModel filter = null);
        Task<List<TblPersonnel>> GetData(int pageSize, int offSet, String str = null);
        Task<List<TblPersonnel>> GetDataForExport();
        Task<List<TblPersonnel>> GetUnAssignPersonnels(int pageSize, int offSet, String str = null);
        Task<List<TblPersonnel>> GetNoAccountPersonnels(int pageSize, int offSet, String str = null);
        Task<TblPersonnel> GetSingleData(int local_id);
        Task<Boolean> IsPersonnelExist(String employee_no);
        /// <summary>
        /// Despite the Is prefix, this returns an int, not a Boolean.
        /// </summary>
        Task<int> IsPersonnelLocationExist(String location);
        Task<(bool, String)> CreateOrUpdate(Object obj);
        Task<Boolean> CreateOrUpdateImport(Object obj);
        Task InsertListData(List<TblPersonnel> personnels);
        Task<Boolean> DeleteData(int local_id);
        Task<Boolean> CheckActiveAssignedAssets(int personnelId);
    }
}
