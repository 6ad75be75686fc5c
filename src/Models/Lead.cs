using System;
using SQLite;

namespace Mobile.Core.Models
{
    /// <summary>
    /// A prospect the customer is following up.
    /// </summary>
    public class Lead
    {
        public Guid LeadID { get; set; }
        public int CustomerID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Company { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Phone2 { get; set; }
        public string MobilePhone { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }

        /// <summary>
        /// Where the lead came from, e.g. the platform it was imported on.
        /// </summary>
        public string Source { get; set; }
        public string Notes { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime LastModifiedDate { get; set; }
    }

    /// <summary>
    /// Something done with a lead on this device, e.g. a link sent (table LeadActivity).
    /// </summary>
    public class LeadActivity
    {
        [PrimaryKey]
        public Guid ID { get; set; }
        [Indexed]
        public Guid LeadID { get; set; }
        public string Description { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
