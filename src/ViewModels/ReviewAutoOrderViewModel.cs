/*
 * Backs the autoship review page. CalculateOrderAsync prices the session cart through the data
 * service and rebuilds the display rows, while StartDate and Frequency set the schedule. Setting
 * Order raises ShipMethodsUpdated and setting Items raises ItemsUpdated, so the page can refresh
 * those parts. The checkout command runs SubmitOrder, which sends the autoship creation and an
 * optional payment charge as one transactional request. On success it opens the completion page;
 * otherwise it shows an alert. Each authenticated appearance refreshes the shopping context.
 */
using Mobile.Core.Helpers;
using Mobile.Core.Models;
using PCLCrypto;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using TeltaLor.WebService;
using Mobile.Core.Views;

namespace Mobile.Core.ViewModels
{
    public class ReviewAutoOrderViewModel : ShoppingViewModel<AutoOrderSession>
    {

        public ReviewAutoOrderViewModel()
        {
            this.Items = new List<CartItemViewModel>();

            // The autoship starts today and repeats monthly unless the page picks otherwise.
            this.StartDate = DateTime.Today;
            this.Frequency = FrequencyTypes.Monthly;

            // Make sure a ship method is selected. This can happen
            // if the customer is viewing the cart before selecting a shipping method
            if (this.ShoppingContext.ShipMethodID == 0)
            {
                // This call is not awaited. SetShipMethodIDAsync stores and saves the default only
                // when it differs from the current ID.
                this.SetShipMethodIDAsync(this.ShoppingContext.GetConfiguration().DefaultShipMethodID);
            }

            this.RegisterCommands();
        }

        /********************************************************
        * Properties
        *********************************************************/

        private List<CartItemViewModel> _items;
        public List<CartItemViewModel> Items
        {
            get { return _items; }
            set { if (_items == value) { return; } _items = value; this.OnPropertyChanged("Items"); }
        }

        private CalculatedOrder _order;
        public CalculatedOrder Order
        {
            get { return _order; }
            set 
            { 
                if (_order == value) { return; } 
                _order = value;
                // OnOrderChanged runs before the "Order" notification, so ShipMethodsUpdated
                // handlers fire first.
                this.OnOrderChanged();
                this.OnPropertyChanged("Order");
            }
        }

        public void OnOrderChanged()
        {
            // The handler receives the ship method ID carried on the calculated order, not the one
            // stored in the shopping context.
            if (this.ShipMethodsUpdated != null) { this.ShipMethodsUpdated(this, this.Order.ShipMethodID); }
        }
        private FrequencyTypes _frequency;
        public FrequencyTypes Frequency
        {
            get { return _frequency; }
            set { if (_frequency == value) { return; } _frequency=value; this.OnPropertyChanged("Frequency"); }
        }
        private DateTime _startDate;
        public DateTime StartDate
        {
            get { return _startDate; }
            set { if (_startDate == value) { return; } _startDate=value; this.OnPropertyChanged("StartDate"); }
        }

        
        public bool HasCompletePaymentMethod
        {
            get
            {
                // A missing payment method counts as incomplete.
                if (this.ShoppingContext.PaymentMethod == null) { return false; }
                return this.ShoppingContext.PaymentMethod.IsComplete;
            }
        }

        protected override async void OnPropertyChanged(string name)
        {
            base.OnPropertyChanged(name);

            switch (name)
            {
                // After the base notification, any "Items" change also raises ItemsUpdated with
                // the current list. Other names only notify.
                case "Items": if (this.ItemsUpdated != null) { this.ItemsUpdated(this, this.Items); } break;
            }
        }

        protected override void OnPageChanged()
        {
            base.OnPageChanged();

            ((AuthenticatedContentPage)this.Page).AuthenticatedAppearing += (sender, e) =>
            {
                // Make sure our model is valid.
                this.RefreshShoppingContext();
            };
        }

        /********************************************************
        * Events
        *********************************************************/

        public event EventHandler<int> ShipMethodsUpdated;

        public event EventHandler<List<CartItemViewModel>> ItemsUpdated;


        /********************************************************
        * Methods
        *********************************************************/

        public void RegisterCommands()
        {


            this.OnCheckoutClicked = new Command(async () => await this.SubmitOrder());
        }

        private ICommand _onCheckoutClicked;
        public ICommand OnCheckoutClicked
        {
            get { return _onCheckoutClicked; }
            set
            {
                if (_onCheckoutClicked == value) { return; }
                _onCheckoutClicked = value;
                this.OnPropertyChanged("OnCheckoutClicked");
            }
        }

        public async Task SetShipMethodIDAsync(int shipMethodID)
        {
            // Equal IDs skip the save entirely.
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
                var configuration = this.ShoppingContext.GetConfiguration();
                // A single snapshot of the cart feeds both the price calculation and the ID list,
                // so both work from the same entries.
                var items = this.ShoppingContext.Cart.Items.ToArray();

                // Calculate the current order
                this.Order = await App.DataService.CalculateOrderAsync(
                                                    configuration,
                                                    items: items,
                                                    address: this.ShoppingContext.ShippingAddress,
                                                    shipMethodID: this.ShoppingContext.ShipMethodID,
                                                    customerID: this.ShoppingContext.CustomerID);

                // Get a list of items in the cart so we can
                // query those for all the information we need.
                var itemsInCart = new List<CartItemViewModel>();
                var itemIDs = items.Select(c => c.ItemID).ToArray();

                // Load the items the cart based on the config
                var availableItems = await App.DataService.GetItemsAsync(itemIDs, configuration);

                // Match the API items to the items that we have a cart set for.
                foreach (var apiItem in availableItems)
                {
                    // Rows pair each returned item with the first cart entry that has its ItemID;
                    // items with no entry are skipped.
                    var cartItem = this.ShoppingContext.Cart.Items.FirstOrDefault(c => c.ItemID == apiItem.ItemID);
                    if (cartItem == null) { continue; }

                    itemsInCart.Add(new CartItemViewModel(apiItem, cartItem));
                }

                this.Items = itemsInCart;
            }
            catch (Exception ex)
            {
                // A failure in either call becomes an alert and is not rethrown. If the second
                // call fails, Order may already hold the new calculation while Items keeps the old
                // rows.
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
            // Show the loading indicator, and disable the UI
            Device.BeginInvokeOnMainThread(() =>
            {
                // Busy is set through the main thread because it drives bound UI.
                this.IsBusy = true;
            });

            // Grab our shopping contexts
            var context = this.ShoppingContext;
            var configuration = context.GetConfiguration();
            var shippingAddress = context.ShippingAddress;
            
            // The cart items, address and ship method are read from the context at the moment of
            // submission.
            var request = new CreateAutoOrderRequest(
                                        config: configuration, 
                                        shipMethodID: context.ShipMethodID, 
                                        cartItems: context.Cart.Items, 
                                        shippingAddress: shippingAddress)

            {
                CustomerID = context.CustomerID,
                StartDate = this.StartDate,
                Frequency = this.Frequency
            };

            // The autoship request goes first and its payment, when one is chosen, second. The
            // success path looks for the single CreateAutoOrderResponse.
            var transaction = new TransactionalRequest();
            transaction.TransactionRequests.Add(request);

            // The payment request is added only when the context has a payment method that
            // GetPaymentRequest maps. Otherwise the transaction carries just the autoship request.
            var paymentRequest = context.PaymentMethod != null ? this.GetPaymentRequest(context.PaymentMethod) : null;
            if (paymentRequest != null)
                transaction.TransactionRequests.Add(paymentRequest);

            try
            {
                // Send the order via our web service
                var api = new SolneniaWebService();
                var response = await api.ProcessTransactionAsync(transaction);

                // Go to the order thank you page if we succeeded
                if (response.Result.Status == Mobile.Core.Services.Solnenia.ResultStatus.Success)
                {
                    // First throws if no CreateAutoOrderResponse came back; the catch below then
                    // shows it as an "Error:" alert.
                    var autoOrderId = response.TransactionResponses.OfType<CreateAutoOrderResponse>().First().AutoOrderID;

                    // A new NavigationPage starts a fresh stack. App.Navigation is repointed to it
                    // so later pushes land there.
                    App.MasterPage.Detail = new NavigationPage(new AutoOrderCompleteView(autoOrderId));
                    App.Navigation = App.MasterPage.Detail.Navigation;
                }
                else
                {
                    // Errors are joined into one alert. Example: errors "A" and "B" show "Failure:
                    // A; B".
                    this.DisplayAlert(new DisplayAlertArgs("Failure: " + string.Join("; ", response.Result.Errors)));
                }
            }
            catch (Exception ex)
            {
                this.DisplayAlert(new DisplayAlertArgs("Error: " + ex.Message));
            }
            finally
            {
                // Busy is cleared on the main thread after success, failure or an exception.
                Device.BeginInvokeOnMainThread(() => this.IsBusy = false);
            }
        }

        /// <summary>
        /// Maps a payment method to its charge request. New methods get the token request, and any
        /// other type gets the on-file request. A method that matches no case returns null.
        /// </summary>
        private ApiRequest GetPaymentRequest(IPaymentMethod request)
        {
            // The Case lambdas assign this local, so it stays null when no case handles the
            // method's type.
            ApiRequest apiRequest = null;

            new TypeSwitch()
                .Case((CreditCard x) =>
                {
                    // Only the New type uses the token request; every other CreditCardType value
                    // falls to the on-file request.
                    switch (x.Type)
                    {
                        case CreditCardType.New: apiRequest = new ChargeCreditCardTokenRequest(x); break;
                        default: apiRequest = new ChargeCreditCardTokenOnFileRequest(x); break;
                    }
                })
                .Case((BankAccount x) =>
                {
                    switch (x.Type)
                    {
                        // As with cards, only New debits directly; every other BankAccountType
                        // value uses the on-file request.
                        case Models.BankAccountType.New: apiRequest = new DebitBankAccountRequest(x); break;
                        default: apiRequest = new DebitBankAccountOnFileRequest(x); break;
                    }
                })
                .Case((Wallet x) =>
                {
                    switch (x.Type)
                    {
                        // Only New charges the wallet account directly; every other WalletType
                        // value uses the on-file request.
                        case WalletType.New: apiRequest = new ChargeWalletAccountRequest(x); break;
                        default: apiRequest = new ChargeWalletAccountOnFileRequest(x); break;
                    }
                })
                .Switch(request);

            return apiRequest;
        }
    }
}
