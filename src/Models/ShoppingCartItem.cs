using System;
using SQLite;

namespace Mobile.Core.Models
{
    /// <summary>
    /// Which cart an item line belongs to.
    /// </summary>
    public enum ShoppingCartItemType
    {
        Order = 0,
        AutoOrder = 1
    }

    public enum ShoppingCartItemRole
    {
        None = 0
    }

    /// <summary>
    /// One cart line as order requests read it.
    /// </summary>
    public interface IShoppingCartItem
    {
        Guid ID { get; set; }
        int ItemID { get; set; }
        string ItemCode { get; set; }
        decimal Quantity { get; set; }
        ShoppingCartItemType Type { get; set; }
        ShoppingCartItemRole Role { get; set; }
    }

    /// <summary>
    /// A cart line kept on the device (table ShoppingCartItem), per customer and cart type.
    /// </summary>
    public class ShoppingCartItem : IShoppingCartItem
    {
        [PrimaryKey]
        public Guid ID { get; set; }
        [Indexed]
        public int CustomerID { get; set; }
        public int ItemID { get; set; }
        public string ItemCode { get; set; }
        public decimal Quantity { get; set; }
        public ShoppingCartItemType Type { get; set; }
        public ShoppingCartItemRole Role { get; set; }
    }
}
