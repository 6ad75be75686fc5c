/*
 * Backs the autoship product detail page. A caller sets ItemID, then GetItemAsync fetches that
 * item using the session configuration. AddItemToCart puts one unit of the shown item into the
 * session cart and saves it. ViewCartAsync pushes a cart page.
 */
using Mobile.Core.Models;
using System;
using System.Threading.Tasks;

namespace Mobile.Core.ViewModels
{
    public class AutoOrderItemViewModel : ShoppingViewModel<AutoOrderSession>
    {
        public AutoOrderItemViewModel()
        {
            // This empty item gives bindings a non-null Item until GetItemAsync replaces it.
            this.Item = new Item();
        }

        /********************************************************
        * Properties
        *********************************************************/

        private Item _item;
        public Item Item
        {
            get { return _item; }
            set 
            {
                if (_item == value) { return; }
                _item = value; 
                OnPropertyChanged("Item"); 
            }
        }

        private int _itemID;
        public int ItemID
        {
            get { return _itemID; }
            set
            {
                if (_itemID == value) { return; }
                _itemID = value;
                OnPropertyChanged("ItemID");
            }
        }

        /********************************************************
        * Methods
        *********************************************************/

        protected override async Task ViewCartAsync()
        {
            await App.Navigation.PushAsync(new Views.AutoOrderCartView());
            
        }

        public async Task GetItemAsync()
        {
            this.IsBusy = true;

            try
            {
                // ItemID must be set first; otherwise the default of 0 is requested.
                this.Item = await App.DataService.GetItemAsync(this.ItemID, this.ShoppingContext.GetConfiguration());
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        public void AddItemToCart()
        {
            // The entry copies the customer and session type from the shopping context and always
            // starts at quantity 1 with no role.
            var item = new ShoppingCartItem
            {
                CustomerID = this.ShoppingContext.CustomerID,
                ItemID = this.Item.ItemID,
                ItemCode = this.Item.ItemCode,
                Quantity = 1,
                Type = this.ShoppingContext.Type,
                Role = ShoppingCartItemRole.None,
            };

            this.ShoppingContext.Cart.Add(item);
            this.ShoppingContext.Cart.SaveChanges();
        }
    }
}
