/*
 * Asynchronous contract for user accounts: paged search with a count, create-or-update, username
 * check, single fetch, delete and a credential check.
 */
using MelvaRix.Models;
using MelvaRix.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelvaRix.Models.Tables;

namespace MelvaRix.Interface.DA
{
    interface ITblUserAccountDA 
    {
        Task<int> GetTotalUsersCount(String str = null);
        Task<List<TblUserAccount>> GetData(int pageSize = 10, int offSet = 0, String str = null);
        Task<Boolean> CreateOrUpdate(Object obj);
        Task<Boolean> IsUserNameExist(String username);
        /// <summary>
        /// Returns a Boolean paired with an int.
        /// </summary>
        Task<(Boolean, int)> CheckCredentials(string username, string password);
        Task<TblUserAccount> GetSingleData(int userID);
        Task<Boolean> DeleteData(int local_id);
    }
}
