/*
 * Base view model for shopping pages. It holds a cart session of type T and a cart quantity total,
 * and it manages the search and cart toolbar items. The constructor creates the ViewCart and
 * Search commands, loads the current session from ShoppingCartSessionRepository and computes
 * CartItemsCount from it. After Page is set, AuthenticatedAppearing reloads the cart, subscribes
 * to "CartUpdated" messages and builds the toolbar, and Disappearing unsubscribes and clears the
 * toolbar. While the toolbar is registered, each change to CartItemsCount rebuilds the cart item
 * so its icon follows the count.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Mobile.Core.Models;
using Mobile.Core.Repositories;
using Mobile.Core.Resources;
using Mobile.Core.Views;
using Xamarin.Forms;

namespace Mobile.Core.ViewModels
{
    public abstract class ShoppingViewModel<T> : ViewModel where T : ShoppingCartSession, new()
    {
        private T _shoppingContext;
        private int _cartItemsCount;
        private ICommand _viewCartCommand;
        private ICommand _searchCommand;
        /// <summary>
        /// Keeps the delegate added in RegisterToolbar so UnregisterToolbar can detach that same
        /// instance.
        /// </summary>
        private System.ComponentModel.PropertyChangedEventHandler _cartItemsCountChanged;

        /// <summary>
        /// Runs after the base ViewModel constructor. Because RefreshShoppingContext is virtual, an
        /// override runs here before the derived constructor body. ShoppingContext.Cart must be
        /// non-null after the load, since its Items are summed at once.
        /// </summary>
        protected ShoppingViewModel() 
        {
            RegisterEventHandlers();
            RefreshShoppingContext();

            // The count is the sum of quantities, not the number of lines; for example, items with
            // quantities 2 and 3 give 5.
            CartItemsCount = Convert.ToInt32(ShoppingContext.Cart.Items.Sum(c => c.Quantity));
        }

        /// <summary>
        /// The cast throws if Page is not an AuthenticatedContentPage. Each assignment of a
        /// different Page attaches a new pair of handlers to that page.
        /// </summary>
        protected override void OnPageChanged()
        {
            // Once the page is set, then register page events
            var authenticatedPage = (AuthenticatedContentPage)Page;
            authenticatedPage.AuthenticatedAppearing += (sender, e) =>
            {
                // Reloading here picks up cart changes made while the page was hidden, before the
                // count and toolbar are rebuilt.
                ShoppingContext.Cart.Load();
                CartItemsCount = Convert.ToInt32(ShoppingContext.Cart.Items.Sum(c => c.Quantity));

                // Any sender can publish "CartUpdated" with an item array. The count is recomputed
                // from that array, not from ShoppingContext.
                MessagingCenter.Subscribe<object, ShoppingCartItem[]>(this, "CartUpdated", (s, items) =>
                {
                    CartItemsCount = Convert.ToInt32(items.Sum(c => c.Quantity));
                });
                RegisterToolbar();
            };

            // Unsubscribing here pairs with the subscribe in each appearing, so repeated show and
            // hide cycles do not stack message handlers.
            Page.Disappearing += (sender, e) =>
            {
                MessagingCenter.Unsubscribe<object, ShoppingCartItem[]>(this, "CartUpdated");
                UnregisterToolbar();
            }; 
        }

        public T ShoppingContext
        {
            get
            {
                return _shoppingContext;
            }
            set
            {
                if (Equals(_shoppingContext, value)) return;
                _shoppingContext = value;
                OnPropertyChanged();
            }
        }
        public int CartItemsCount
        {
            get
            {
                return _cartItemsCount;
            }
            set
            {
                if (_cartItemsCount == value) return;
                _cartItemsCount = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Adds the search item only when AllowSearch returns true (false by default) and the cart
        /// item when AllowViewCart returns true (true by default).
        /// </summary>
        protected virtual void RegisterToolbar()
        {
            if (AllowSearch())
                RegisterSearchToolbarItem();

            if (AllowViewCart())
            {
                RegisterViewCartToolbarItem();

                // Every time the cart changes, update the toolbar item cart count. The handler is
                // kept so UnregisterToolbar removes it when the page disappears.
                PropertyChanged += _cartItemsCountChanged = (sender, e) =>
                {
                    if (e.PropertyName == "CartItemsCount")
                        RegisterViewCartToolbarItem();
                };
            }
        }
        /// <summary>
        /// Clears every toolbar item on the page, including any added by a subclass. When view cart
        /// was disabled the stored handler may be null, and removing null changes nothing.
        /// </summary>
        protected virtual void UnregisterToolbar()
        {
            Page.ToolbarItems.Clear();
            PropertyChanged -= _cartItemsCountChanged;
        }

        /// <summary>
        /// Items are matched by their Text label, so repeated calls leave a single search item.
        /// </summary>
        protected virtual void RegisterSearchToolbarItem()
        {
            // Remove existing
            var existing = Page.ToolbarItems.FirstOrDefault(c => c.Text == Labels.Search);
            if (existing != null)
                Page.ToolbarItems.Remove(existing);

            var search = new ToolbarItem
            {
                Icon = (FileImageSource)"toolbar_search.png",
                Text = Labels.Search,
                Order = ToolbarItemOrder.Primary
            };
            search.SetBinding(ToolbarItem.CommandProperty, "SearchCommand");
            Page.ToolbarItems.Add(search);
        }

        protected virtual void RegisterViewCartToolbarItem()
        {
            // Remove existing
            var existing = Page.ToolbarItems.FirstOrDefault(c => c.Text == Labels.Cart);
            if (existing != null)
                Page.ToolbarItems.Remove(existing);

            // Create new toolbar item
            var cart = new ToolbarItem
            {
                Text = Labels.Cart,
                Order = ToolbarItemOrder.Primary
            };
            cart.SetBinding(ToolbarItem.CommandProperty, "ViewCartCommand");

            // Icon choice: a negative count uses cart, 0 to 9 use cart_0 through cart_9, and
            // anything above 9 uses cart_9plus. For example, 4 gives cart_4.png and 12 gives
            // cart_9plus.png.
            var count = CartItemsCount;
            string icon = "cart";
            if (count < 0) icon = "cart";
            else if (count > 9) icon = "cart_9plus";
            else icon = "cart_" + count;

            cart.Icon = new FileImageSource { File = icon + ".png" };

            Page.ToolbarItems.Add(cart);
        }

        /// <summary>
        /// Handles the View Cart toolbar action.
        /// </summary>
        public ICommand ViewCartCommand
        {
            get
            {
                return _viewCartCommand;
            }
            protected set
            {
                if (Equals(_viewCartCommand, value)) return;
                _viewCartCommand = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Handles the Search toolbar action
        /// </summary>
        public ICommand SearchCommand
        {
            get
            {
                return _searchCommand;
            }
            protected set
            {
                if (Equals(_searchCommand, value)) return;
                _searchCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Pushes a new CartView onto App.Navigation each time the command runs.
        /// </summary>
        protected virtual async Task ViewCartAsync()
        {
            await App.Navigation.PushAsync(new CartView());
        }
        /// <summary>
        /// The base version throws. A subclass that returns true from AllowSearch needs to override
        /// this, because the exception would surface inside the async command handler.
        /// </summary>
        protected virtual async Task SearchAsync()
        {
            throw new NotImplementedException("SearchAsync as not been implemented.");
        }

        private void RegisterEventHandlers()
        {
            ViewCartCommand = new Command(async () => await ViewCartAsync());
            SearchCommand = new Command(async () => await SearchAsync());
        }

        /// <summary>
        /// A new repository is created on every call, and ShoppingContext changes only when Equals
        /// reports a different session.
        /// </summary>
        public virtual void RefreshShoppingContext()
        {
            var repo = new ShoppingCartSessionRepository();
            ShoppingContext = repo.GetCurrentSession<T>();
        }

        public virtual bool AllowSearch()
        {
            return false;
        }
        public virtual bool AllowViewCart()
        {
            return true;
        }
    }
}
