using System;
using System.Collections.Generic;
using System.Linq;
using Mobile.Core.Repositories;
using Xamarin.Forms;

namespace Mobile.Core.Models
{
    /// <summary>
    /// The cart lines of a shopping session, stored in the ShoppingCartItem table by customer
    /// and Type. Changes are kept in memory until SaveChanges, which stores them and sends
    /// MessagingCenter "CartUpdated" (sender object, ShoppingCartItem[] of the lines).
    /// </summary>
    public class SessionCart
    {
        readonly ShoppingCartSession _session;
        readonly IShoppingCartRepository _repository;
        readonly List<ShoppingCartItem> _removed = new List<ShoppingCartItem>();

        public SessionCart(ShoppingCartSession session) : this(session, new ShoppingCartRepository())
        {
        }

        public SessionCart(ShoppingCartSession session, IShoppingCartRepository repository)
        {
            _session = session;
            _repository = repository;
            Items = new List<ShoppingCartItem>();
        }

        public List<ShoppingCartItem> Items { get; private set; }

        /// <summary>
        /// Adds a line, or adds its quantity to the line of the same item and role.
        /// </summary>
        public void Add(ShoppingCartItem item)
        {
            var existing = Items.FirstOrDefault(c => c.ItemID == item.ItemID && c.Role == item.Role);
            if (existing != null)
            {
                existing.Quantity += item.Quantity;
                return;
            }

            if (item.ID == Guid.Empty)
                item.ID = Guid.NewGuid();
            item.CustomerID = _session.CustomerID;
            item.Type = _session.Type;
            Items.Add(item);
        }

        public void Remove(Guid id)
        {
            var item = Items.FirstOrDefault(c => c.ID == id);
            if (item == null)
                return;
            Items.Remove(item);
            _removed.Add(item);
        }

        public void Clear()
        {
            _removed.AddRange(Items);
            Items.Clear();
        }

        /// <summary>
        /// Stores the lines; lines with quantity 0 are removed.
        /// </summary>
        public void SaveChanges()
        {
            foreach (var item in Items.Where(c => c.Quantity <= 0).ToList())
                Remove(item.ID);

            if (_removed.Any())
                _repository.DeleteItems(_session.CustomerID, _removed.ToList());
            _removed.Clear();

            _repository.SaveItems(_session.CustomerID, Items.ToList());

            MessagingCenter.Send<object, ShoppingCartItem[]>(this, "CartUpdated", Items.ToArray());
        }

        /// <summary>
        /// Reads the stored lines, dropping unsaved changes.
        /// </summary>
        public void Load()
        {
            _removed.Clear();
            Items = _repository.GetItems(_session.CustomerID, _session.Type) ?? new List<ShoppingCartItem>();
        }
    }
}
