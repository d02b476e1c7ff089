/*
 * Maps one location row for sqlite-net, with an auto-increment key and a unique name. BranchCount
 * and IsCheckAll are kept out of JSON, and setting IsCheckAll notifies bound views.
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
    public class TblLocation : INotifyPropertyChanged
    {
        private bool _isCheckAll = false;
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        [PrimaryKey, AutoIncrement]
        public int LocationID { get; set; }
        /// <summary>
        /// Because of Unique, inserting a second row with the same name throws.
        /// </summary>
        [MaxLength(255), Unique]
        public string LocationName { get; set; }
        [MaxLength(255)]
        public string Description { get; set; }
        public int CreatedByID { get; set; }
        public int UpdatedByID { get; set; }
        /// <summary>
        /// Both stamps default to the moment the object is built, not the moment it is saved.
        /// </summary>
        public DateTime DC { get; set; } = DateTime.Now;
        public DateTime DU { get; set; } = DateTime.Now;
        public int TenantID { get; set; }

        /// <summary>
        /// JsonIgnore affects only Newtonsoft JSON; with no SQLite Ignore attribute, sqlite-net
        /// still maps this property as a column.
        /// </summary>
        [JsonIgnore]
        public int BranchCount { get; set; }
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
