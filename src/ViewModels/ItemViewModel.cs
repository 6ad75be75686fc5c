/*
 * Holds one catalog item for its detail page and adds it to the cart. ItemID is set first.
 * GetItemAsync then fetches the full Item for that ID under the current shopping configuration.
 * AddItemToCart builds a cart line from the loaded Item and saves the cart.
 */
using Mobile.Core.Markets;
using Mobile.Core.Models;
using Mobile.Core.Repositories;
using Mobile.Core.Views;
using System;
using System.Resources;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Mobile.Core.ViewModels
{
    public class ItemViewModel : ShoppingViewModel<OrderSession>
    {
        #region Fields
        private Item item;
        private int itemID;
        #endregion
        #region Properties
        public Item Item
        {
            get { return this.item; }
            set
            {
                if (this.item == value) return;
                this.item = value;
                this.OnPropertyChanged("Item");
            }
        }

        public int ItemID
        {
            get { return this.itemID; }
            set
            {
                if (this.itemID == value) return;
                this.itemID = value;
                this.OnPropertyChanged("ItemID");
            }
        }
        #endregion
        #region Constructor
        public ItemViewModel()
        {
            // Starts with a blank Item so Item is not null before GetItemAsync finishes.
            this.Item = new Item();
        }
        #endregion

        #region OverridenMethods
        protected async override Task ViewCartAsync()
        {
            await App.Navigation.PushAsync(new CartView());
        }
        #endregion

        #region Methods
        public async Task GetItemAsync()
        {
            this.IsBusy = true;

            try
            {
                // The configuration is passed along with the ID, and the loaded Item replaces the
                // blank one. An exception from the fetch reaches the caller after IsBusy is reset.
                this.Item = await App.DataService.GetItemAsync(this.ItemID, this.ShoppingContext.GetConfiguration());
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        public void AddItemToCart()
        {
            // Each call adds one line with quantity 1 and the context's cart type. Whether adding
            // again merges with an existing line is decided by Cart.Add. If this runs before
            // GetItemAsync, the blank Item's ID and code are used.
            ShoppingCartItem cartItem = new ShoppingCartItem
            {
                CustomerID = ShoppingContext.CustomerID,
                ItemID = Item.ItemID,
                ItemCode = Item.ItemCode,
                Quantity = 1,
                Type = ShoppingContext.Type,
                Role = ShoppingCartItemRole.None
            };
            ShoppingContext.Cart.Add(cartItem);
            // Saving right after Add stores the cart along with the new line.
            ShoppingContext.Cart.SaveChanges();
        }
        #endregion
    }
}
