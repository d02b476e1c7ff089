/*
 * Maps the rights attached to one user action: create, retrieve, update and delete flags, all
 * false until set, plus nullable stamps that default to construction time.
 */
using System;
using Xamarin.Forms.Internals;
using SQLite;
namespace MelvaRix.Models.Tables
{
    [SQLite.Preserve(AllMembers = true)]
    public class TblUserActionsRights
    {
        [PrimaryKey, AutoIncrement]
        public int UserActionRightsID { get; set; }
        public int UserActionID { get; set; }
        public bool Create { get; set; } = false;
        public bool Retrieve { get; set; } = false;
        public bool Update { get; set; } = false;
        public bool Delete { get; set; } = false;
        public DateTime? DC { get; set; } = DateTime.Now;
        public DateTime? DU { get; set; } = DateTime.Now;
        public int? TenantID { get; set; }
    }
}
