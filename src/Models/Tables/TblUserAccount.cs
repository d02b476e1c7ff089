/*
 * Maps one user account row for sqlite-net, linked to personnel by PersonnelID, with credentials,
 * audit ids, a user type and an optional tenant. The fields after the UI marker are left out of
 * JSON, but since they have no SQLite Ignore attribute they are still mapped as columns.
 * IsCheckAll notifies views each time it is set.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using Xamarin.Forms.Internals;
using SQLite;
using System.Runtime.CompilerServices;
namespace MelvaRix.Models.Tables
{
    [SQLite.Preserve(AllMembers = true)]
    public class TblUserAccount : INotifyPropertyChanged
    {
        private bool _isCheckAll = false;
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        [PrimaryKey, AutoIncrement]
        public int UserAccID { get; set; }
        public int PersonnelID { get; set; }
        [MaxLength(45)]
        public string Username { get; set; }
        [MaxLength(100)]
        public string Password { get; set; }
        public int CreatedByID { get; set; }
        public int UpdatedByID { get; set; }
        /// <summary>
        /// New accounts start with UserTypeID 1 unless the caller sets another value.
        /// </summary>
        public int UserTypeID { get; set; } = 1;
        public int? TenantID { get; set; }
        /// <summary>
        /// Both stamps take the construction time as their default, not the save time.
        /// </summary>
        public DateTime DC { get; set; } = DateTime.Now;
        public DateTime DU { get; set; } = DateTime.Now;
        //For UI Purposes Only
        [JsonIgnore]
        public string Confirm_Password { get; set; }

        [JsonIgnore]
        public string CreatedByUserName { get; set; }
        [JsonIgnore]
        public int LocationID { get; set; }
        [JsonIgnore]
        public string LocationName { get; set; }
        [JsonIgnore]
        public string LastName { get; set; }
        [JsonIgnore]
        public string FirstName { get; set; }
        [JsonIgnore]
        public string PersonnelDetails { get; set; }
        [JsonIgnore]
        public bool IsCheckAll
        {
            get { return _isCheckAll; }
            set
            {
                _isCheckAll = value;
                OnPropertyChanged();
            }
        }
    }
}
