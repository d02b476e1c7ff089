/*
 * Maps one tenant row for sqlite-net: an auto-increment TenantID, plus name, email and contact
 * number capped by MaxLength.
 */
using Newtonsoft.Json;
using Xamarin.Forms.Internals;
using SQLite;
namespace MelvaRix.Models.Tables
{
    [SQLite.Preserve(AllMembers = true)]
    public class TblTenant
    {
        [PrimaryKey, AutoIncrement]
        public int TenantID { get; set; }
        [MaxLength(255)]
        public string TenantName { get; set; }
        [MaxLength(255)]
        public string Email { get; set; }
        [MaxLength(100)]
        public string ContactNo { get; set; }
    }
}
