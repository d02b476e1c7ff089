/*
 * Maps one supplier row for sqlite-net: an auto-increment key, contact and address text capped by
 * MaxLength, audit ids and stamps, and a nullable tenant. IsCheckAll is left out of JSON and
 * raises PropertyChanged each time it is set.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;
using SQLite;
namespace MelvaRix.Models.Tables
{
    [SQLite.Preserve(AllMembers = true)]
    public class TblSupplier : INotifyPropertyChanged
    {
        private bool _isCheckAll = false;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the IsCheckAll setter reports
        /// "IsCheckAll" without passing it.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        [PrimaryKey, AutoIncrement]
        public int SupplierID { get; set; }
        [MaxLength(255)]
        public string CompanyName { get; set; }
        [MaxLength(100)]
        public string ContactPerson { get; set; }
        [MaxLength(100)]
        public string PhoneNo { get; set; }
        [MaxLength(100)]
        public string MobileNo { get; set; }
        [MaxLength(100)]
        public string EmailAddress { get; set; }
        [MaxLength(100)]
        public string UnitNo { get; set; }
        [MaxLength(255)]
        public string StreetAddress { get; set; }
        [MaxLength(255)]
        public string City { get; set; }
        public int CreatedByID { get; set; }
        public int UpdatedByID { get; set; }
        /// <summary>
        /// This is nullable here, unlike the int TenantID in TblLocation, so a supplier can be
        /// saved with no tenant.
        /// </summary>
        public int? TenantID { get; set; }
        public DateTime DC { get; set; } = DateTime.Now;
        public DateTime DU { get; set; } = DateTime.Now;

        [JsonIgnore]
        public bool IsCheckAll
        {
            get { return _isCheckAll; }
            set
            {
                _isCheckAll = value;
                // Raised on every assignment, even when the value has not changed.
                OnPropertyChanged();
            }
        }
    }
}
