/*
 * Backs the screen shown after an auto order is finished. Construction clears the cart, saves the
 * empty cart and removes the stored auto order session for the signed-in customer, so the next
 * auto order starts empty. Its one command starts a new navigation stack at the auto order
 * category list. Search and the cart button are turned off on this screen.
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
    public class AutoOrderCompleteViewModel : ShoppingViewModel<AutoOrderSession>
    {
        #region Fields
        private int autoOrderID;
        #endregion
        #region Properties
        public int AutoOrderID
        {
            get { return this.autoOrderID; }
            set
            {
                // The equality check keeps PropertyChanged from firing when the same ID is set
                // again.
                if (this.autoOrderID == value) return;
                this.autoOrderID = value;
                this.OnPropertyChanged("AutoOrderID");
            }
        }
        #endregion
        #region Constructor
        public AutoOrderCompleteViewModel()
        {
            // Drops cached auto order summaries for this customer, matched by key prefix with the
            // customer ID filled in. The call is not awaited, so the constructor goes on before
            // invalidation finishes.
            App.Cache.InvalidateMatchingAsync("AutoOrderSummaries_{0}", this.ShoppingContext.CustomerID);
            this.ShoppingContext.Cart.Clear();
            this.ShoppingContext.Cart.SaveChanges();
            new ShoppingCartSessionRepository().ClearSession<AutoOrderSession>(App.Identity.CustomerID);
            this.RegisterCommands();
        }
        #endregion

        #region Commands
        public ICommand CreateNewItemClicked { get; private set; }

        public void RegisterCommands()
        {
            this.CreateNewItemClicked = new Command(delegate ()
            {
                // Assigning a new NavigationPage replaces the whole detail stack instead of
                // pushing onto it, so Back cannot return to the finished auto order.
                // App.Navigation is then pointed at the new stack so later pushes land there and
                // not on the discarded one.
                App.MasterPage.Detail = new NavigationPage(new AutoOrderItemCategoryListView());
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
