using System.Collections.Generic;
using Mobile.Core.Models;

namespace Mobile.Core.Repositories
{
    /// <summary>
    /// Cart items stored on the device, one list per customer and item type.
    /// </summary>
    public interface IShoppingCartRepository
    {
        List<ShoppingCartItem> GetItems(int customerID, ShoppingCartItemType type);
        void SaveItems(int customerID, List<ShoppingCartItem> items);
        void DeleteItems(int customerID, List<ShoppingCartItem> items);
        string Serialize(object data);
        T Deserialize<T>(string data) where T : class;
    }
}
