/*
 * Maps one user module for sqlite-net: an auto-increment id, a description and an optional tenant.
 */
using Xamarin.Forms.Internals;
using SQLite;
namespace MelvaRix.Models.Tables
{
    [SQLite.Preserve(AllMembers = true)]
    public class TblUserModules
    {
        [PrimaryKey, AutoIncrement]
        public int UserModuleID { get; set; }
        [MaxLength(255)]
        public string Description { get; set; }
        public int? TenantID { get; set; }
    }
}
