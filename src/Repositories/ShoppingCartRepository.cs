/*
 * Persists shopping cart lines through the app-wide App.Sqlite helper. Lines are read by customer
 * and item type, and are saved or deleted as lists. A saved line with zero quantity is removed
 * instead of stored, so one save of an edited cart both updates and prunes it. The JSON helpers
 * write and read type names in the same way as the other repositories.
 */
using Mobile.Core.Models;
using Newtonsoft.Json;
using SQLite.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters;

namespace Mobile.Core.Repositories
{
    public class ShoppingCartRepository : IShoppingCartRepository
    {
        public List<ShoppingCartItem> GetItems(int customerID, ShoppingCartItemType type)
        {
            return App.Sqlite.Query<ShoppingCartItem>(db =>
            {
                // Both conditions must match, so one customer's lines of different types are kept
                // apart.
                return db.Table<ShoppingCartItem>().Where(c => c.CustomerID == customerID && c.Type == type);
            });
        }

        public void SaveItems(int customerID, List<ShoppingCartItem> items)
        {
            App.Sqlite.Execute<ShoppingCartItem>(db =>
            {
                foreach (var item in items)
                {
                    // Quantity 0 means the line left the cart, so its row is deleted rather than
                    // kept with a zero.
                    if (item.Quantity == 0)
                    {
                        db.Delete(item);
                    }
                    else
                    {
                        // Inserts new lines and overwrites existing ones that have the same
                        // primary key.
                        db.InsertOrReplace(item);
                    }
                }
            });
        }

        public void DeleteItems(int customerID, List<ShoppingCartItem> items)
        {
            App.Sqlite.Execute<ShoppingCartItem>(db =>
            {
                foreach (var item in items)
                {
                    db.Delete(item);
                }
            });
        }

        public string Serialize(object data)
        {
            return JsonConvert.SerializeObject(data, new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Objects, TypeNameAssemblyFormat = FormatterAssemblyStyle.Simple });
        }

        public T Deserialize<T>(string data) where T : class
        {
            // Null or empty text returns null.
            if (!string.IsNullOrEmpty(data))
            {
                return JsonConvert.DeserializeObject<T>(data, new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Objects, TypeNameAssemblyFormat = FormatterAssemblyStyle.Simple });
            }
            return default(T);
        }

    }
}
