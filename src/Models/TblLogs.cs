/*
 * A SQLite-net table row for a log entry, with an auto-incremented key and defaults filled in when
 * the object is constructed.
 */
using MelvaRix.Utilities;
using SQLite;
using System;

namespace MelvaRix.Models
{
    public class TblLogs
    {
        [AutoIncrement, PrimaryKey]
        public int ID { get; set; }
        public int ModuleID { get; set; }
        public String ModuleName { get; set; }
        public String Message { get; set; }
        public String CreatedByUsername { get; set; }
        public int Error_Level { get; set; } = 1;
        /// <summary>
        /// Local time taken when the object is constructed, not when the row is inserted.
        /// </summary>
        public DateTime DC { get; set; } = DateTime.Now;
        /// <summary>
        /// Copied from the stored LoggedUserID at construction, so it is 0 when no user ID is
        /// stored.
        /// </summary>
        public int CreatedByID { get; set; } = CurrentUser._CurrentUser.LoggedUserID;
    }
}
