/*
 * Backs the page shown after a regular order is placed. Construction drops cached order summaries,
 * empties and saves the cart, and clears the stored order session so the next order starts fresh.
 * Its command starts a new navigation stack at the category list.
 */
using Mobile.Core.Models;
using Mobile.Core.Markets;
using Mobile.Core.Repositories;
using System.Windows.Input;
using Xamarin.Forms;
using Mobile.Core.Views;
using Mobile.Core.Helpers;

namespace Mobile.Core.ViewModels
{
    public class OrderCompleteViewModel : ShoppingViewModel<OrderSession>
    {
        #region Fields
        private int orderID;
        #endregion
        #region Properties
        public int OrderID
        {
            get { return this.orderID; }
            set
            {
                if (this.orderID == value) return;
                this.orderID = value;
                this.OnPropertyChanged("OrderID");
            }
        }
        #endregion
        #region Constructor
        public OrderCompleteViewModel()
        {
            // Not awaited, so the constructor goes on while invalidation runs. The trailing
            // underscore in the key pattern stops customer 12's prefix from matching the keys of
            // customer 123.
            App.Cache.InvalidateMatchingAsync("OrderSummaries_{0}_", this.ShoppingContext.CustomerID);
            this.ShoppingContext.Cart.Clear();
            this.ShoppingContext.Cart.SaveChanges();
            new ShoppingCartSessionRepository().ClearSession<OrderSession>(App.Identity.CustomerID);
            this.RegisterCommands();
        }
        #endregion

        #region Commands

        public ICommand CreateNewItemClicked { get; private set; }

        public void RegisterCommands()
        {
            this.CreateNewItemClicked = new Command(delegate ()
            {
                // Replacing the detail page starts a new stack, so Back cannot lead to the
                // finished order. App.Navigation must be repointed to match it.
                App.MasterPage.Detail = new NavigationPage(new ItemCategoryListView());
                App.Navigation = App.MasterPage.Detail.Navigation;
            });
        }
        #endregion

        #region Methods
        public override bool AllowSearch()
        {
            return false;
        }

        public override bool AllowViewCart()
        {
            return false;
        }
        #endregion
    }
}
