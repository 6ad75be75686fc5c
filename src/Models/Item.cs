namespace Mobile.Core.Models
{
    /// <summary>
    /// A shop category.
    /// </summary>
    public class WebCategory
    {
        public int WebCategoryID { get; set; }
        public string WebCategoryDescription { get; set; }
        public int? ParentID { get; set; }
        public int SortOrder { get; set; }
    }

    /// <summary>
    /// An item as a category list shows it.
    /// </summary>
    public class ItemSummary
    {
        public int ItemID { get; set; }
        public string ItemCode { get; set; }
        public string ItemDescription { get; set; }
        public string ImageUrl { get; set; }
        public decimal Price { get; set; }
    }

    /// <summary>
    /// An item priced for one order configuration (warehouse, currency, price type).
    /// </summary>
    public class Item
    {
        public int ItemID { get; set; }
        public string ItemCode { get; set; }
        public string ItemDescription { get; set; }
        public string ImageUrl { get; set; }
        public decimal Price { get; set; }
        public decimal BusinessVolume { get; set; }
        public decimal CommissionableVolume { get; set; }
        public string ShortDetail { get; set; }
        public string LongDetail { get; set; }
    }
}
