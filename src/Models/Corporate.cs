using System;

namespace Mobile.Core.Models
{
    public class CompanyNewsItem
    {
        public int CompanyNewsItemID { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public DateTime CreatedDate { get; set; }
        public bool IsRead { get; set; }
    }

    /// <summary>
    /// An entry on the customer wall. Field1 names what it is about ("enroll", "rank") and Field2
    /// holds the customer or badge ID it points to.
    /// </summary>
    public class CustomerWallItem
    {
        public int CustomerWallItemID { get; set; }
        public int CustomerID { get; set; }
        public DateTime EntryDate { get; set; }
        public string Text { get; set; }
        public string Field1 { get; set; }
        public string Field2 { get; set; }
        public string Field3 { get; set; }
    }

    public class Subscription
    {
        public int SubscriptionID { get; set; }
        public string SubscriptionDescription { get; set; }
    }

    /// <summary>
    /// The customer's replicated web site.
    /// </summary>
    public class CustomerSite
    {
        public int CustomerID { get; set; }
        public string WebAlias { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Company { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Phone2 { get; set; }
        public string Fax { get; set; }
        public string Notes { get; set; }
        public Address Address { get; set; }
    }

    /// <summary>
    /// A page shown in the in-app browser.
    /// </summary>
    public class WebViewContent
    {
        public WebViewContent(string title, string url, bool showNavigationControls = false, bool isModal = false)
        {
            Title = title;
            Url = url;
            ShowNavigationControls = showNavigationControls;
            IsModal = isModal;
        }

        public string Title { get; set; }
        public string Url { get; set; }

        /// <summary>
        /// Back/forward controls for pages the user browses on from.
        /// </summary>
        public bool ShowNavigationControls { get; set; }
        public bool IsModal { get; set; }
    }

    /// <summary>
    /// A report page the user opened recently (table RecentActivityReportRecord).
    /// </summary>
    public class RecentActivityReportRecord
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int ID { get; set; }
        [SQLite.Indexed]
        public int CustomerID { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// The full name of the page type that shows the report.
        /// </summary>
        public string PageType { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
