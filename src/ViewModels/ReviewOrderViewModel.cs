/*
 * Drives the order review and checkout page. CalculateOrderAsync sends the cart, shipping address,
 * ship method and customer to the data service and gets back a priced Order. It then pairs the
 * returned items with their cart lines to build Items. Setting Order raises ShipMethodsUpdated and
 * setting Items raises ItemsUpdated, so the view can refresh. SubmitOrder sends a create-order
 * request plus an optional payment request in one transactional call; on success it replaces the
 * detail page with the order confirmation.
 */
using Mobile.Core.Helpers;
using Mobile.Core.Markets;
using Mobile.Core.Models;
using Mobile.Core.Repositories;
using Mobile.Core.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using SolneniaWebService = TeltaLor.WebService;

namespace Mobile.Core.ViewModels
{
    public class ReviewOrderViewModel : ShoppingViewModel<OrderSession>
    {
        /// <summary>
        /// Carries the ship method ID of the newly set Order.
        /// </summary>
        public event EventHandler<int> ShipMethodsUpdated;
        /// <summary>
        /// Carries the new Items list each time the Items property changes.
        /// </summary>
        public event EventHandler<List<CartItemViewModel>> ItemsUpdated;
        #region Fields
        private List<CartItemViewModel> items;
        private CalculatedOrder order;
        private ICommand onCheckoutClicked;
        #endregion
        #region Properties
        public List<CartItemViewModel> Items
        {
            get { return this.items; }
            set
            {
                if (this.items == value) return;
                this.items = value;
                this.OnPropertyChanged("Items");
            }
        }

        public CalculatedOrder Order
        {
            get { return this.order; }
            set
            {
                if (this.order == value) return;
                this.order = value;

                // ShipMethodsUpdated fires before PropertyChanged for Order, so its handlers see
                // the new ship method first.
                this.OnOrderChanged();
                this.OnPropertyChanged("Order");
            }
        }

        public void OnOrderChanged()
        {
            // If a handler is attached, setting Order to null makes this line throw when it reads
            // ShipMethodID.
            if (ShipMethodsUpdated != null) { ShipMethodsUpdated(this, this.Order.ShipMethodID); }
        }

        /// <summary>
        /// Overrides the base notifier so a change to Items also raises ItemsUpdated. Every other
        /// property name only goes to the base.
        /// </summary>
        protected async override void OnPropertyChanged(string name)
        {
            base.OnPropertyChanged(name);

            switch (name)
            {
                case "Items":
                    {
                        if (ItemsUpdated != null) { ItemsUpdated(this, this.Items); }
                        break;
                    }
                default: { break; }
            }
        }
        #endregion
        #region Constructor
        public ReviewOrderViewModel()
        {
            this.Items = new List<CartItemViewModel>();

            // A ship method ID of zero is treated as none chosen, so the configuration's default
            // is stored. The call is not awaited.
            if (this.ShoppingContext.ShipMethodID == 0)
            {
                this.SetShipMethodIDAsync(this.ShoppingContext.GetConfiguration().DefaultShipMethodID);
            }

            this.RegisterCommands();
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Subscribes each time the page changes. The cast throws InvalidCastException if the page
        /// is not an AuthenticatedContentPage.
        /// </summary>
        protected override void OnPageChanged()
        {
            base.OnPageChanged();
            ((AuthenticatedContentPage)this.Page).AuthenticatedAppearing += (sender, e) =>
            {
                // Reloads the shopping context each time the page appears after authentication.
                this.RefreshShoppingContext();
            };
        }
        #endregion

        #region Commands
        public void RegisterCommands()
        {
            this.OnCheckoutClicked = new Command(async () => 
            {
                await this.SubmitOrder();
            });
        }
        public ICommand OnCheckoutClicked
        {
            get { return this.onCheckoutClicked; }
            set
            {
                if (this.onCheckoutClicked == value) return;
                this.onCheckoutClicked = value;
                this.OnPropertyChanged("OnCheckoutClicked");
            }
        }
        #endregion

        #region Methods
        public async Task SetShipMethodIDAsync(int shipMethodID)
        {
            // Saves only when the ID differs, so choosing the same method again writes nothing.
            if (this.ShoppingContext.ShipMethodID != shipMethodID)
            {
                this.ShoppingContext.ShipMethodID = shipMethodID;
                this.ShoppingContext.SaveChanges();
            }
        }

        public async Task CalculateOrderAsync()
        {
            this.IsBusy = true;
            try
            {
                // Get the current configuration
                var configuration = this.ShoppingContext.GetConfiguration();
                // The cart is copied to an array once, so the pricing call and the item lookup use
                // the same lines.
                var shoppingCartItems = this.ShoppingContext.Cart.Items.ToArray();
                var calculatedOrder = await App.DataService.CalculateOrderAsync(configuration, shoppingCartItems, this.ShoppingContext.ShippingAddress, this.ShoppingContext.ShipMethodID, this.ShoppingContext.CustomerID);
                // Order is set before the item lookup, so ShipMethodsUpdated fires even if the
                // lookup then fails.
                this.Order = calculatedOrder;

                // Calculate the items page's view model
                var itemsInCart = new List<CartItemViewModel>();
                var itemIDs = shoppingCartItems.Select(c => c.ItemID).ToArray();
                var items = await App.DataService.GetItemsAsync(itemIDs, configuration);

                // Each item returned by the service is paired with the first cart line that has
                // its ItemID. Items the service omits get no row. For example, cart items 5 and 7
                // with only 5 returned give one row.
                foreach (var apiItem in items)
                {
                    var sessionItem = this.ShoppingContext.Cart.Items.FirstOrDefault(c => c.ItemID == apiItem.ItemID);

                    if (sessionItem != null)
                    {
                        itemsInCart.Add(new CartItemViewModel(apiItem, sessionItem));
                    }
                }

                this.Items = itemsInCart;
            }
            catch (Exception ex)
            {
                // Any failure is shown as an alert with the exception message, and Items keeps its
                // previous value.
                this.DisplayAlert(new DisplayAlertArgs(ex.Message));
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

        public async Task SubmitOrder()
        {
            // IsBusy is set through the UI thread, here and again in the finally block.
            Device.BeginInvokeOnMainThread(() => { this.IsBusy = true; });

            var shoppingContext = this.ShoppingContext;
            var configuration = shoppingContext.GetConfiguration();
            var shoppingCart = shoppingContext.Cart;
            var shippingAddress = this.ShoppingContext.ShippingAddress;
            
            var order = new SolneniaWebService.CreateOrderRequest(configuration, shoppingContext.ShipMethodID, shoppingCart.Items, shippingAddress);
            order.CustomerID = shoppingContext.CustomerID;

            // With no payment method in the context, no payment request is made and the
            // transaction carries the order alone.
            var paymentMethodRequest = shoppingContext.PaymentMethod != null ? this.GetPaymentRequest(shoppingContext.PaymentMethod) : null;
            var transaction = new SolneniaWebService.TransactionalRequest();
            // The order request is added before the payment request in the same transaction.
            transaction.TransactionRequests.Add(order);
            if (paymentMethodRequest != null)
                transaction.TransactionRequests.Add(paymentMethodRequest);

            try
            {
                var client = new SolneniaWebService.SolneniaWebService();
                var response = await client.ProcessTransactionAsync(transaction);

                if (response.Result.Status == Mobile.Core.Services.Solnenia.ResultStatus.Success)
                {
                    // The first CreateOrderResponse supplies the new order ID. First throws if
                    // there is none, and the catch block shows that error.
                    var orderResponse = response.TransactionResponses.OfType<SolneniaWebService.CreateOrderResponse>().First();
                    var orderID = orderResponse.OrderID;

                    // A new stack rooted at the completion page replaces the detail page, so Back
                    // cannot return to the review.
                    App.MasterPage.Detail = new NavigationPage(new OrderCompleteView(orderID));
                    App.Navigation = App.MasterPage.Detail.Navigation;
                }
                else
                {
                    // A non-success status shows the service's errors joined by semicolons, for
                    // example "Failure: a; b".
                    this.DisplayAlert(new DisplayAlertArgs("Failure: " + String.Join("; ", response.Result.Errors)));
                }
            }
            catch (Exception ex)
            {
                this.DisplayAlert(new DisplayAlertArgs("Error: " + ex.Message));
            }
            finally
            {
                Device.BeginInvokeOnMainThread(() => { this.IsBusy = false; });
            }
        }

        /// <summary>
        /// Chooses the request from the payment method's runtime type and whether its Type is New.
        /// A new card gives a token charge, and any other card type gives the on-file token charge;
        /// bank accounts and wallets follow the same pattern. If no case runs, result stays null.
        /// </summary>
        private SolneniaWebService.ApiRequest GetPaymentRequest(IPaymentMethod request)
        {
            SolneniaWebService.ApiRequest result = null;

            new TypeSwitch()
                .Case<CreditCard>(x =>
                {
                    switch (x.Type)
                    {
                        case CreditCardType.New:
                            result = new SolneniaWebService.ChargeCreditCardTokenRequest(x);
                            break;
                        default:
                            result = new SolneniaWebService.ChargeCreditCardTokenOnFileRequest(x);
                            break;
                    }
                })
                .Case<BankAccount>(x =>
                {
                    switch (x.Type)
                    {
                        case BankAccountType.New:
                            result = new SolneniaWebService.DebitBankAccountRequest(x);
                            break;
                        default:
                            result = new SolneniaWebService.DebitBankAccountOnFileRequest(x);
                            break;
                    }
                })
                .Case<Wallet>(x =>
                {
                    switch (x.Type)
                    {
                        case WalletType.New:
                            result = new SolneniaWebService.ChargeWalletAccountRequest(x);
                            break;
                        default:
                            result = new SolneniaWebService.ChargeWalletAccountOnFileRequest(x);
                            break;
                    }
                })
                .Switch(request);

            return result;
        }
        #endregion
    }
}
