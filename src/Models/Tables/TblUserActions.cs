/*
 * Maps one row linking a user account to a user module by their ids, with audit ids, creation and
 * update stamps, and an optional tenant.
 */
using System;
using Xamarin.Forms.Internals;
using SQLite;
namespace MelvaRix.Models.Tables
{
    [SQLite.Preserve(AllMembers = true)]
    public class TblUserActions
    {
        [PrimaryKey, AutoIncrement]
        public int UserActionID { get; set; }
        public int UserAccID { get; set; }
        public int UserModuleID { get; set; }
        public int CreatedByID { get; set; }
        public int UpdatedByID { get; set; }
        public DateTime DC { get; set; } = DateTime.Now;
        public DateTime DU { get; set; } = DateTime.Now;
        public int? TenantID { get; set; }
    }
}
