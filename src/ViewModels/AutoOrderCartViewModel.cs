/*
 * Backs the autoship cart page. GetCartAsync takes the item IDs in the session cart and fetches
 * their details through the data service. It pairs each result with its cart entry as a row and
 * sums quantity times price into the subtotal. Page commands remove a row, copy an edited row
 * quantity back into the saved cart, or open a product page. When the page is attached, it listens
 * for "CartUpdated" messages only while the page is visible, and it trims the navigation stack of
 * other cart pages and older product pages.
 */
using Mobile.Core.Helpers;
using Mobile.Core.Models;
using Mobile.Core.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Mobile.Core.ViewModels
{
    public class AutoOrderCartViewModel : ShoppingViewModel<AutoOrderSession>
    {
        public AutoOrderCartViewModel()
        {
            this.Items = new List<CartItemViewModel>();

            // Both cart commands take the row ID, which is matched against cart entry IDs; the
            // product command takes an item ID for the detail page.
            this.RemoveItemFromCartCommand = new Xamarin.Forms.Command<Guid>(async (Guid id) => await this.RemoveItemFromCartAsync(id));
            this.UpdateItemQuantityCommand = new Xamarin.Forms.Command<Guid>(async (Guid id) => await this.UpdateItemQuantityAsync(id));
            this.ViewProductCommand = new Xamarin.Forms.Command<int>(async (int id) => await App.Navigation.PushAsync(new AutoOrderItemView(id)));
        }

        protected override void OnPageChanged()
        {
            base.OnPageChanged();

            // A subscription is made on each appearance and dropped on Disappearing, so cart
            // messages are handled only while this page is shown.
            this.Page.Appearing += (sender, e) =>
            {
                Xamarin.Forms.MessagingCenter.Subscribe<object, ShoppingCartItem[]>(this, "CartUpdated", (s, items) =>
                {
                    // The quantity comes from the message and the price from the matching row;
                    // items with no row are skipped. Example: message A×3 and B×1, rows only for A
                    // at 5.00, gives a subtotal of 15.00.
                    this.CartItemsSubtotal = items.Select(item => new { item = item, cartItem = this.Items.FirstOrDefault(c => c.ID == item.ID) })
                                            .Where(a => a.cartItem != null)
                                            .Sum(a => a.item.Quantity * a.cartItem.Price);
                });
            };
            
            this.Page.Disappearing += (sender, e) => Xamarin.Forms.MessagingCenter.Unsubscribe<object, ShoppingCartItem[]>(this, "CartUpdated");

            // Get a list of pages we want to delete.
            var pages = App.Navigation.NavigationStack
                .Where(page => page != this.Page)                                        // Don't allow this page to be removed.
                .Where(page => page is AutoOrderCartView).ToList();                       // Don't allow duplicate AutoOrderCartView pages.
                
            // Keep only the latest product detail page.
            var productPages = App.Navigation.NavigationStack.OfType<AutoOrderItemView>().ToList();
            // NavigationStack runs from bottom to top, so taking all but the last keeps the
            // topmost product page. With [cart, P1, P2, P3], P1 and P2 are queued for removal.
            if (productPages.Count > 1)
            {
                pages.AddRange(productPages.Take(productPages.Count - 1));
            }

            // Remove any pages we don't need.
            foreach (var page in pages)
            {
                // This loop walks the copied list, not the live stack, so removing pages here does
                // not disturb the enumeration.
                App.Navigation.RemovePage(page);
            }
        }

        /********************************************************
        * Properties
        *********************************************************/

        private List<CartItemViewModel> _items;
        public List<CartItemViewModel> Items
        {
            get { return _items; }
            // The guard compares references, so only assigning a new list raises "Items"; adding
            // to the current list in place does not.
            set { if (_items == value) { return; } _items = value; this.OnPropertyChanged("Items"); }
        }

        private decimal _cartItemsSubtotal;
        public decimal CartItemsSubtotal
        {
            get { return _cartItemsSubtotal; }
            set { if (_cartItemsSubtotal == value) { return; } _cartItemsSubtotal = value; this.OnPropertyChanged("CartItemsSubtotal"); }
        }
        
        /// <summary>
        /// This is a plain field with no change notification; GetCustomerPaymentMethodsAsync sets
        /// it.
        /// </summary>
        public bool hasPaymentMethod;

        private ICommand _removeItemFromCartCommand;
        public ICommand RemoveItemFromCartCommand
        {
            get { return _removeItemFromCartCommand; }
            set { if (_removeItemFromCartCommand == value) { return; } _removeItemFromCartCommand = value; this.OnPropertyChanged("RemoveItemFromCartCommand"); }
        }

        private ICommand _updateItemQuantityCommand;
        public ICommand UpdateItemQuantityCommand
        {
            get { return _updateItemQuantityCommand; }
            set { if (_updateItemQuantityCommand == value) { return; } _updateItemQuantityCommand = value; this.OnPropertyChanged("UpdateItemQuantityCommand"); }
        }

        private ICommand _viewProductCommand;
        public ICommand ViewProductCommand
        {
            get { return _viewProductCommand; }
            set { if (_viewProductCommand == value) { return; } _viewProductCommand = value; this.OnPropertyChanged("ViewProductCommand"); }
        }

        /********************************************************
        * Methods
        *********************************************************/

        public async Task GetCartAsync()
        {
            this.IsBusy = true;

            try
            {
                // Get a list of items in the cart so we can
                // query those for all the information we need.
                var itemsInCart = new List<CartItemViewModel>();
                var configuration = this.ShoppingContext.GetConfiguration();
                // Rows are built only for items the data service returns for these IDs; IDs it
                // omits get no row.
                var itemIDs = this.ShoppingContext.Cart.Items.Select(c => c.ItemID).ToArray();

                // Load the items the cart based on the config
                var availableItems = await App.DataService.GetItemsAsync(itemIDs, configuration);

                // Match the API items to the items that we have a cart set for.
                foreach (var apiItem in availableItems)
                {
                    // When several cart entries share an ItemID, the first one is paired with the
                    // item. Row order follows the data service's result order.
                    var cartItem = this.ShoppingContext.Cart.Items.FirstOrDefault(c => c.ItemID == apiItem.ItemID);
                    if (cartItem == null) { continue; }

                    var model = new CartItemViewModel(apiItem, cartItem);

                    itemsInCart.Add(model);
                }

                this.Items = itemsInCart;

                // Update our totals
                this.CartItemsSubtotal = this.Items.Sum(c => c.Quantity * c.Price);
            }
            finally
            {
                // Busy is cleared even when a fetch throws; the exception still reaches the
                // caller.
                this.IsBusy = false;
            }
        }

        public async Task RemoveItemFromCartAsync(Guid id)
        {
            // Remove the item from the cart
            this.ShoppingContext.Cart.Remove(id);
            // The cart is saved before the row is filtered out, so the stored cart changes even if
            // the row list does not hold that ID.
            this.ShoppingContext.Cart.SaveChanges();
            // The rows follow the saved cart.
            this.Items = this.Items.Where(c => c.ID != id).ToList();
        }

        /// <summary>
        /// The new quantity is read from the bound row, then written to the cart entry with the
        /// same ID and saved. If either lookup fails, nothing changes.
        /// </summary>
        public async Task UpdateItemQuantityAsync(Guid id)
        {
            // validate the item
            var item = this.Items.FirstOrDefault(c => c.ID == id);
            if (item == null) { return; }

            // Grab the cart item
            var cartItem = this.ShoppingContext.Cart.Items.FirstOrDefault(c => c.ID == id);
            if (cartItem == null) { return; }

            // Update the quantity
            cartItem.Quantity = item.Quantity;
            this.ShoppingContext.Cart.SaveChanges();
        }

        public async Task GetCustomerPaymentMethodsAsync()
        {
            this.IsBusy = true;

            try
            {
                await App.DataService.GetCustomerPaymentMethodsAsync(this.ShoppingContext.CustomerID)
                        .ContinueWith(t =>
                        {
                            // A fault is rethrown wrapped, so awaiting the continuation surfaces
                            // an AggregateException for the catch below; GetBaseException then
                            // reaches the innermost message.
                            if (t.IsFaulted) { throw new AggregateException(t.Exception); }

                            // True when at least one returned method implements
                            // IAutoOrderPaymentMethod; an empty result gives false.
                            this.hasPaymentMethod = t.Result.Any(c => c is IAutoOrderPaymentMethod);
                        });
            }
            catch (AggregateException ex)
            {
                // The alert is posted to the main thread, because it shows UI.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    this.Page.DisplayAlert("Error", ex.GetBaseException().Message, "OK");
                });
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        public override bool AllowViewCart()
        {
            return false;
        }
    }
}
