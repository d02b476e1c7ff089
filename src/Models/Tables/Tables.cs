/*
 * Defines the rows stored locally through SQLite-net and exchanged as JSON through Newtonsoft,
 * linked by integer ID fields. A detail row points to its header through AssetAssignID or
 * AssetAuditID and to an asset through AssetID. Assets and audits point to a location, a branch
 * and an optional branch area. Each row class follows one pattern: a key assigned by SQLite,
 * stamps DC and DU set to the local time at construction, and display fields marked JsonIgnore
 * that a query or page fills in. Every class but TblColumns raises PropertyChanged when IsCheckAll
 * or SeenCount is set, so list checkboxes and counts redraw in place.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MelvaRix.Models.Tables
{
    /// <summary>
    /// Plain holder with no change notification, so setting IsSelected after it is shown does not
    /// by itself redraw a bound view.
    /// </summary>
    public class TblColumns
    {
        public bool IsSelected { get; set; }
        public string Name { get; set; }
    }

    public class TblPersonnel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for IsCheckAll. Across these classes only IsCheckAll and SeenCount notify;
        /// the stored columns do not.
        /// </summary>
        private bool _isCheckAll;
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// With AutoIncrement, SQLite-net leaves this column out of the insert and writes the new
        /// row id back into the object afterwards.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int PersonnelID { get; set; }
        public int LocationID { get; set; }
        public string EmployeeNo { get; set; }
        /// <summary>
        /// MaxLength sets the declared column size when SQLite-net creates the table. SQLite itself
        /// does not truncate longer text.
        /// </summary>
        [MaxLength(100)]
        public string FirstName { get; set; }
        [MaxLength(100)]
        public string LastName { get; set; }
        [MaxLength(100)]
        public string EmailAddress { get; set; }
        [MaxLength(100)]
        public string PhoneNo { get; set; }
        [MaxLength(100)]
        public string MobileNo { get; set; }
        /// <summary>
        /// Both stamps take DateTime.Now in local time when the object is built. A row read from
        /// SQLite, or JSON that carries them, overwrites these values, so the construction time
        /// only survives for new objects or JSON that omits the field.
        /// </summary>
        public DateTime DC { get; set; } = DateTime.Now;
        public DateTime DU { get; set; } = DateTime.Now;
        public int CreatedByID { get; set; }
        public int UpdatedByID { get; set; }
        /// <summary>
        /// New personnel start as in service unless set otherwise.
        /// </summary>
        public bool IsInService { get; set; } = true;
        public int? TenantID { get; set; }

        /// <summary>
        /// Get-only and rebuilt on every read. LastName A and FirstName B give "A : B". A null part
        /// concatenates as empty, so a missing LastName yields " : B".
        /// </summary>
        [JsonIgnore]
        public string PersonnelDetails {
            get {
                return LastName + " : " + FirstName;  
            }
        }

        /// <summary>
        /// JsonIgnore only keeps these display fields out of Newtonsoft output. They carry no
        /// SQLite Ignore attribute.
        /// </summary>
        [JsonIgnore]
        public string LocationName { get; set; }
        [JsonIgnore]
        public bool IsCheckAll
        {
            get { return _isCheckAll; }
            set { _isCheckAll = value; OnPropertyChanged(nameof(IsCheckAll)); }
        }
    }

    public class TblAssetAssign : INotifyPropertyChanged
    {
        private bool _isCheckAll;
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        [PrimaryKey, AutoIncrement]
        public int AssetAssignID { get; set; }
        /// <summary>
        /// Links the hand-out to one TblPersonnel row. The handed-out assets are
        /// TblAssetAssignDetails rows that share this AssetAssignID.
        /// </summary>
        public int PersonnelID { get; set; } 
        [MaxLength(255)]
        public string Remarks { get; set; }
        public DateTime AssignDate { get; set; }
        /// <summary>
        /// A new hand-out starts open. TblAssetAudit's IsOpen, by contrast, defaults to false.
        /// </summary>
        public bool IsOpen { get; set; } = true;
        public DateTime DC { get; set; } = DateTime.Now;
        public DateTime DU { get; set; } = DateTime.Now;
        public int CreatedByID { get; set; }
        public int UpdatedByID { get; set; }
        public int? TenantID { get; set; }

        [JsonIgnore]
        public string AssignDateString { get; set; }
        [JsonIgnore]
        public int LocationID { get; set; }
        /// <summary>
        /// Unlike the display fields around it, this has no JsonIgnore, so Newtonsoft reads and
        /// writes it. Here it is stored text, not computed as it is in TblPersonnel.
        /// </summary>
        public string PersonnelDetails { get; set; }
        [JsonIgnore]
        public string EmployeeNo { get; set; }
        [JsonIgnore]
        public string FirstName { get; set; }
        [JsonIgnore]
        public string LastName { get; set; }
        [JsonIgnore]
        public string LocationName { get; set; }
        [JsonIgnore]
        public string UpdatedByUserName { get; set; }
        [JsonIgnore]
        public bool IsCheckAll
        {
            get { return _isCheckAll; }
            set { _isCheckAll = value; OnPropertyChanged(nameof(IsCheckAll)); }
        }
    }

    /// <summary>
    /// The central record that hand-out and audit detail lines reference by AssetID.
    /// </summary>
    public class TblAsset : INotifyPropertyChanged
    {
        private bool _isCheckAll;
        [JsonIgnore]
        private int _seenCount;
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        [PrimaryKey, AutoIncrement] 
        public int AssetID { get; set; }
        [MaxLength(255)]
        public string TrackingID { get; set; }
        [MaxLength(500)]  
        public string AssetName { get; set; }
        [MaxLength(255)]
        public string AssetDescription { get; set; }
        [MaxLength(255)]
        public string Brand { get; set; }
        [MaxLength(500)]
        public string Model { get; set; }
        public string SerialNo { get; set; }
        public int AssetTypeID { get; set; }
        public int LocationID { get; set; }
        public int BranchID { get; set; }
        /// <summary>
        /// These links are nullable, so an asset may have no branch area, supplier or condition.
        /// AssetTypeID, LocationID and BranchID are plain ints that stay 0 until assigned.
        /// </summary>
        public int? BranchAreaID { get; set; }
        public int? SupplierID { get; set; }
        public int? AssetConditionID { get; set; }
        public DateTime DC { get; set; } = DateTime.Now;
        public DateTime DU { get; set; } = DateTime.Now;
        public int CreatedByID { get; set; }
        public int UpdatedByID { get; set; }

        public int? TenantID { get; set; }
        /// <summary>
        /// Serialized to JSON, unlike the JsonIgnore name fields below.
        /// </summary>
        public string CreatedByName { get; set; }

        [JsonIgnore]
        public string AssetTypeName { get; set; }
        [JsonIgnore]
        public string LocationName { get; set; }
        [JsonIgnore]
        public string BranchName { get; set; }
        [JsonIgnore]
        public string BranchAreaName { get; set; }
        [JsonIgnore]
        public string SupplierName { get; set; }
        [JsonIgnore]
        public string AssetConditionName { get; set; }
        /// <summary>
        /// Each set notifies, so raising it from 2 to 3 makes a bound count label show 3 without
        /// reloading the list. It is kept out of JSON.
        /// </summary>
        [JsonIgnore]
        public int SeenCount
        {
            get { return _seenCount; }
            set { _seenCount = value; OnPropertyChanged(nameof(SeenCount)); }
        }
        [JsonIgnore]
        public bool IsCheckAll
        {
            get { return _isCheckAll; }
            set { _isCheckAll = value; OnPropertyChanged(nameof(IsCheckAll)); }
        }
    }

    public class TblAssetAssignDetails : INotifyPropertyChanged
    {
        private bool _isCheckAll;
        [JsonIgnore]
        private int _seenCount;
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// One line of a hand-out. AssetAssignID ties it to TblAssetAssign, and AssetID ties it to
        /// TblAsset.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int AssetAssignDetailsID { get; set; }
        public int AssetAssignID { get; set; }
        public int AssetID { get; set; }
        /// <summary>
        /// Remarks and ReturnRemarks default to empty strings rather than null.
        /// </summary>
        [MaxLength(255)]
        public string Remarks { get; set; } = string.Empty;
        /// <summary>
        /// Each line counts one item unless set otherwise.
        /// </summary>
        public int Quantity { get; set; } = 1;
        public bool IsReturn { get; set; }
        /// <summary>
        /// Stays null until a return date is set. ReturnDateString is a separate display value and
        /// is not derived from it here.
        /// </summary>
        public DateTime? ReturnDate { get; set; }
        [MaxLength(255)]
        public string ReturnRemarks { get; set; } = string.Empty;
        public DateTime DC { get; set; } = DateTime.Now;
        public DateTime DU { get; set; } = DateTime.Now;
        public int CreatedByID { get; set; }
        public int UpdatedByID { get; set; }

        [JsonIgnore]
        public bool IsCheckAll
        {
            get { return _isCheckAll; }
            set { _isCheckAll = value; OnPropertyChanged(nameof(IsCheckAll)); }
        }
        [JsonIgnore]
        public int SeenCount
        {
            get { return _seenCount; }
            set { _seenCount = value; OnPropertyChanged(nameof(SeenCount)); }
        }
        [JsonIgnore]
        public string TrackingID { get; set; }
        [JsonIgnore]
        public string AssetName { get; set; }
        [JsonIgnore]
        public string AssetLocation { get; set; }
        [JsonIgnore]
        public string ReturnDateString { get; set; }
    }

    /// <summary>
    /// Lookup row that TblAsset references through its nullable AssetConditionID.
    /// </summary>
    public class TblAssetCondition : INotifyPropertyChanged
    {
        private bool _isCheckAll;
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        [PrimaryKey, AutoIncrement]
        public int AssetConditionID { get; set; }
        [MaxLength(255)]
        public string AssetConditionName { get; set; }
        [MaxLength(255)]
        public string Description { get; set; }
        public DateTime DC { get; set; } = DateTime.Now;
        public DateTime DU { get; set; } = DateTime.Now;
        public int CreatedByID { get; set; }
        public int UpdatedByID { get; set; }

        public int? TenantID { get; set; }

        [JsonIgnore]
        public bool IsCheckAll
        {
            get { return _isCheckAll; }
            set { _isCheckAll = value; OnPropertyChanged(nameof(IsCheckAll)); }
        }
    }

    public class TblAssetAudit : INotifyPropertyChanged
    {
        private bool _isCheckAll;
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        [PrimaryKey, AutoIncrement]
        public int AssetAuditID { get; set; }
        public int LocationID { get; set; }
        public int BranchID { get; set; }
        public int? BranchAreaID { get; set; }
        [MaxLength(255)]
        public string Remarks { get; set; }
        /// <summary>
        /// Defaults to false, so a new audit is only open once IsOpen is set to true.
        /// </summary>
        public bool IsOpen { get; set; }
        public DateTime DC { get; set; } = DateTime.Now;
        public DateTime DU { get; set; } = DateTime.Now;
        /// <summary>
        /// These are named CreatedByUserAccID and UpdatedByUserAccID, where the other rows use
        /// CreatedByID and UpdatedByID, so the JSON keys and column names differ from theirs.
        /// </summary>
        public int CreatedByUserAccID { get; set; }
        public int UpdatedByUserAccID { get; set; }
        public int? TenantID { get; set; }


        [JsonIgnore]
        public string CreatedByUserName { get; set; }
        [JsonIgnore]
        public string UpdatedByUserName { get; set; }
        [JsonIgnore]
        public string LocationName { get; set; }
        [JsonIgnore]
        public string BranchName { get; set; }
        [JsonIgnore]
        public string BranchAreaName { get; set; }
        [JsonIgnore]
        public bool IsCheckAll
        {
            get { return _isCheckAll; }
            set { _isCheckAll = value; OnPropertyChanged(nameof(IsCheckAll)); }
        }
    }

    public class TblAssetAuditDetails : INotifyPropertyChanged
    {
        private bool _isCheckAll;
        [JsonIgnore]
        private int _seenCount;
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        [PrimaryKey, AutoIncrement]
        public int AssetAuditDetailsID { get; set; }
        /// <summary>
        /// Ties the audit line to TblAssetAudit and TblAsset. The JsonIgnore fields below hold
        /// copies of the asset and place names for display.
        /// </summary>
        public int AssetAuditID { get; set; }
        public int AssetID { get; set; }
        [MaxLength(255)]
        public string Remarks { get; set; }
        public int MatchSorter { get; set; }
        public DateTime DC { get; set; } = DateTime.Now;
        public DateTime DU { get; set; } = DateTime.Now;

        [JsonIgnore]
        public string TrackingID { get; set; }
        [JsonIgnore]
        public string AssetName { get; set; }
        [JsonIgnore]
        public string AssetDescription { get; set; }
        [JsonIgnore]
        public string AssetType { get; set; }
        [JsonIgnore]
        public string LocationName { get; set; }
        [JsonIgnore]
        public string BranchName { get; set; }
        [JsonIgnore]
        public string BranchAreaName { get; set; }

        /// <summary>
        /// Notifies on each set, like TblAsset.SeenCount, so a bound count refreshes in place. It
        /// is kept out of JSON.
        /// </summary>
        [JsonIgnore]
        public int SeenCount
        {
            get { return _seenCount; }
            set { _seenCount = value; OnPropertyChanged(nameof(SeenCount)); }
        }

        [JsonIgnore]
        public bool IsCheckAll
        {
            get { return _isCheckAll; }
            set { _isCheckAll = value; OnPropertyChanged(nameof(IsCheckAll)); }
        }

    }

    /// <summary>
    /// Lookup row referenced by TblAsset.AssetTypeID, which is not nullable.
    /// </summary>
    public class TblAssetType : INotifyPropertyChanged
    {
        private bool _isCheckAll;
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        [PrimaryKey, AutoIncrement]
        public int AssetTypeID { get; set; }
        [MaxLength(255)]
        public string AssetTypeName { get; set; }
        [MaxLength(255)]
        public string Description { get; set; }
        public int CreatedByID { get; set; }
        public int UpdatedByID { get; set; }
        public DateTime DC { get; set; } = DateTime.Now;
        public DateTime DU { get; set; } = DateTime.Now;
        public int? TenantID { get; set; }

        [JsonIgnore]
        public bool IsCheckAll
        {
            get { return _isCheckAll; }
            set { _isCheckAll = value; OnPropertyChanged(nameof(IsCheckAll)); }
        }
    }

    /// <summary>
    /// Has no TenantID, unlike the asset, type, condition and personnel rows.
    /// </summary>
    public class TblBranch : INotifyPropertyChanged
    {
        private bool _isCheckAll;
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        [PrimaryKey, AutoIncrement]
        public int BranchID { get; set; }
        public int LocationID { get; set; }
        [MaxLength(250)]
        public string BranchName { get; set; }
        [MaxLength(250)]
        public string Description { get; set; }
        public DateTime DC { get; set; } = DateTime.Now;
        public DateTime DU { get; set; } = DateTime.Now;
        public int CreatedByID { get; set; }
        public int UpdatedByID { get; set; }

        /// <summary>
        /// Display state kept out of JSON. BranchAreaCount is not computed here from TblBranchArea
        /// rows; whatever builds the list must set it.
        /// </summary>
        [JsonIgnore]
        public bool IsUpdate { get; set; }
        [JsonIgnore]
        public int BranchAreaCount { get; set; }
        [JsonIgnore]
        public string LocationName { get; set; }
        /// <summary>
        /// Has no JsonIgnore, so unlike the other IsCheckAll properties it is written to and read
        /// from JSON.
        /// </summary>
        public bool IsCheckAll
        {
            get { return _isCheckAll; }
            set { _isCheckAll = value; OnPropertyChanged(nameof(IsCheckAll)); }
        }
    }

    public class TblBranchArea : INotifyPropertyChanged
    { 
        private bool _isCheckAll;
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        [PrimaryKey, AutoIncrement]
        public int BranchAreaID { get; set; }
        /// <summary>
        /// Each area belongs to one TblBranch through BranchID. TblAsset and TblAssetAudit refer to
        /// an area through their nullable BranchAreaID.
        /// </summary>
        public int BranchID { get; set; }
        [MaxLength(255)]
        public string BranchAreaName { get; set; }
        [MaxLength(255)]
        public string Description { get; set; }
        public DateTime DC { get; set; } = DateTime.Now;
        public DateTime DU { get; set; } = DateTime.Now;
        public int CreatedByID { get; set; }
        public int UpdatedByID { get; set; }

        [JsonIgnore]
        public string BranchName { get; set; }
        [JsonIgnore]
        public string LocationName { get; set; }
        [JsonIgnore]
        public bool IsCheckAll
        {
            get { return _isCheckAll; }
            set { _isCheckAll = value; OnPropertyChanged(nameof(IsCheckAll)); }
        }

    }
}
