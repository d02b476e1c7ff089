/*
 * Search criteria for listing records: keyword, tracking ID and description text, optional date
 * bounds, branch and location IDs, and paging values.
 */
using System;

namespace MelvaRix.Models
{
   public class FilterModel
    {
        public string WildCardKeyWord { get; set; }
        public string TrackingID { get; set; }
        public string Description { get; set; }
        public DateTime? DateTimeFrom { get; set; }
        public DateTime? DateTimeTo { get; set; }
        public int BranchID { get; set; }
        public string BranchName { get; set; }
        public int LocationID { get; set; }
        public int BranchAreaID { get; set; }
        /// <summary>
        /// PageSize defaults to 10, while OffSet starts at 0.
        /// </summary>
        public int PageSize { get; set; } = 10;
        public int OffSet { get; set; }
    }
}
