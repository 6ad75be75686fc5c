/*
 * Backs the screen for editing a saved payment method. It holds billing, card and bank fields for
 * binding, loads country and region lists, and saves through the data service. Any BillingCountry
 * change notification reaches the OnPropertyChanged override, which reloads regions and then picks
 * a valid BillingState. DoneCommand validates the input for the current PaymentMethodType and asks
 * for confirmation when auto orders are attached. It then calls SaveAsync, and on success it pops
 * the page and broadcasts a Refresh message. SaveAsync sends either a tokenized card request or a
 * checking account request, depending on the type.
 */
using TeltaLor;
using TeltaLor.Payments;
using Mobile.Core.Controls;
using Mobile.Core.Models;
using Mobile.Core.Resources;
using Mobile.Core.Views.Account;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Mobile.Core.ViewModels.Account
{
    /// <summary>
    /// Change notifications go through ViewModel.OnPropertyChanged, which this class overrides so
    /// it can react to country changes.
    /// </summary>
    class ManagePaymentMethodViewModel : ViewModel
    {
        public ManagePaymentMethodViewModel()
        {
            
        }

        #region Variables

        PaymentMethodType _paymentMethodType;
        /// <summary>
        /// Both lists start empty rather than null, so bindings and the lookups in the loading
        /// methods work before any data arrives.
        /// </summary>
        List<ListItem<string>> _countries = new List<ListItem<string>>();
        List<ListItem<string>> _regions = new List<ListItem<string>>();
        string _billingAddressLine1;
        string _billingCity;
        string _billingState;
        string _billingCountry;
        string _billingZip;
        string _billingAddressLine2;
        string _nameOnAccount;
        /// <summary>
        /// This is null until assigned; DoneCommand treats null and empty alike and then skips the
        /// auto order confirmation.
        /// </summary>
        int[] _autoOrderIDs;
        CreditCardType _creditCardType;
        string _cardNumber;
        int _expirationMonth;
        int _expirationYear;
        string _cvv;
        BankAccountType _bankAccountType;
        string _bankName;
        string _accountNumber;
        string _routingNumber;
        #endregion

        #region Public Properties

        public PaymentMethodType PaymentMethodType
        {
            get { return _paymentMethodType; }
            // Setters of this form skip unchanged values, so reassigning the same value raises no
            // notification.
            set { if (_paymentMethodType == value) return; _paymentMethodType = value; OnPropertyChanged(); }
        }

        #region Billing Properties

        public string BillingAddressLine1
        {
            get { return _billingAddressLine1; }
            set
            {
                if (_billingAddressLine1 == value) return;
                _billingAddressLine1 = value;
                OnPropertyChanged();
            }
        }

        public string BillingCity
        {
            get { return _billingCity; }
            set
            {
                if (_billingCity == value) return;
                _billingCity = value;
                OnPropertyChanged();
            }
        }

        public string BillingState
        {
            get { return _billingState; }
            set
            {
                if (_billingState == value) return;
                _billingState = value;
                OnPropertyChanged();
            }
        }

        public string BillingCountry
        {
            get { return _billingCountry; }
            set
            {
                // The guard matters most here. Every BillingCountry notification starts a region
                // reload through the override below, so reassigning the same code does not fetch
                // again.
                if (_billingCountry == value) return;
                _billingCountry = value;
                OnPropertyChanged();
            }
        }

        public string BillingZip
        {
            get { return _billingZip; }
            set
            {
                if (_billingZip == value) return;
                _billingZip = value;
                OnPropertyChanged();
            }
        }

        public string BillingAddressLine2
        {
            get { return _billingAddressLine2; }
            set
            {
                if (_billingAddressLine2 == value) return;
                _billingAddressLine2 = value;
                OnPropertyChanged();
            }
        }

        public string NameOnAccount
        {
            get { return _nameOnAccount; }
            set { if (string.Equals(_nameOnAccount, value)) return; _nameOnAccount = value; OnPropertyChanged(); }
        }

        public List<ListItem<string>> Countries
        {
            get { return _countries; }
            // Comparison is by reference, so assigning a new list with the same items still
            // notifies.
            set {if (_countries == value) return; _countries = value; OnPropertyChanged();}
        }
        public List<ListItem<string>> Regions
        {
            get { return _regions; }
            set {if(_regions == value) return; _regions = value; OnPropertyChanged();}
        }
        #endregion

        #region Shared Properties

        /// <summary>
        /// Gets or sets the auto order IDs.
        /// </summary>
        /// <value>The auto order IDs.</value>
        public int[] AutoOrderIDs
        {
            get { return _autoOrderIDs; }
            // There is no equality check, so every assignment raises a notification, even with the
            // same array.
            set { _autoOrderIDs = value; OnPropertyChanged(); }
        }

        #endregion

        #region Credit Card Properties

        public CreditCardType CreditCardType
        {
            get { return _creditCardType; }
            set { if (_creditCardType == value) return; _creditCardType = value; OnPropertyChanged(); }
        }

        public string CardNumber
        {
            get { return _cardNumber; }
            set { if (string.Equals(_cardNumber, value)) return; _cardNumber = value; OnPropertyChanged(); }
        }

        public int ExpirationMonth
        {
            get { return _expirationMonth; }
            set { if (_expirationMonth == value) return; _expirationMonth = value; OnPropertyChanged(); }
        }

        public int ExpirationYear
        {
            get { return _expirationYear; }
            set { if (_expirationYear == value) return; _expirationYear = value; OnPropertyChanged(); }
        }

        public string CVV
        {
            get { return _cvv; }
            set { if (string.Equals(_cvv, value)) return; _cvv = value; OnPropertyChanged(); }
        }

        #endregion

        #region Bank Account Properties

        public BankAccountType BankAccountType
        {
            get { return _bankAccountType; }
            set { if (_bankAccountType == value) return; _bankAccountType = value; OnPropertyChanged(); }
        }

        public string BankName
        {
            get { return _bankName; }
            set
            {
                if (string.Equals(_bankName, value)) return;
                _bankName = value;
                OnPropertyChanged();
            }
        }

        public string AccountNumber
        {
            get { return _accountNumber; }
            set { if (string.Equals(_accountNumber, value)) return; _accountNumber = value; OnPropertyChanged(); }
        }

        public string RoutingNumber
        {
            get { return _routingNumber; }
            set { if (string.Equals(_routingNumber, value)) return; _routingNumber = value; OnPropertyChanged(); }
        }
        #endregion
        #endregion

        #region Data Loading Methods

        /// <summary>
        /// Gets the countries asynchronous.
        /// </summary>
        /// <returns>Task&lt;System.Boolean&gt;.</returns>
        public async Task<bool> GetCountriesAsync()
        {
            //get countries
            var countries = await App.DataService.GetCountriesAsync();
            //normalize the list to our controls
            Countries = countries.Select(c => new ListItem<string>() { Description = c.CountryDescription, Value = c.CountryCode })
                  .OrderBy(c => c.Description)
                  .ToList();
            // When no country is set, the first country by description becomes the billing
            // country, and its setter triggers the region load. When one is already set, the
            // notification is raised explicitly so the override still loads regions for it.
            if (string.IsNullOrEmpty(BillingCountry))
                BillingCountry = Countries.FirstOrDefault().Value;
            else
                OnPropertyChanged("BillingCountry");
            // The result is always true; an exception from the data service is not caught here.
            return true;
        }
        /// <summary>
        /// Gets the regions asynchronous.
        /// </summary>
        /// <param name="countryCode">The country code.</param>
        /// <returns>Task&lt;System.Boolean&gt;.</returns>
        public async Task<bool> GetRegionsAsync(string countryCode)
        {
            //set default countrycode if not passed
            var regions = await App.DataService.GetRegionsAsync(!String.IsNullOrEmpty(countryCode) ? countryCode : "US");
            //normalize the list to our controls
            Regions = regions.Select(c => new ListItem<string>() { Description = c.RegionDescription, Value = c.RegionCode })
                .OrderBy(c => c.Description)
                .ToList();
            // A null or empty country code loads the US regions. If the current state is not in
            // the new list, for instance after switching country, the first region by description
            // is chosen, or none for a country without regions.
            if (!Regions.Any(c => c.Value == BillingState))
                BillingState = Regions.Count > 0 ? Regions.First().Value : string.Empty;
            //always refresh the selected value
            OnPropertyChanged("BillingState");
            // As in GetCountriesAsync, the result is always true.
            return true;
        }
        #endregion

        #region Overridden Methods

        /// <summary>
        /// Every notification goes to the base first, so bindings update before the region reload
        /// starts.
        /// </summary>
        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            base.OnPropertyChanged(name);

            if (name == "BillingCountry")
            {
                // The returned task is not awaited, so the code that raised the notification
                // continues before the regions arrive; GetRegionsAsync sets BillingState later.
                // Its own BillingState notification does not re-enter this branch.
                GetRegionsAsync(BillingCountry);
            }
        }
        #endregion

        #region Command Methods

        /// <summary>
        /// Saves the asynchronous.
        /// </summary>
        /// <returns>Task.</returns>
        private async Task SaveAsync()
        {
            // IsBusy is cleared at the end, after the service calls for the chosen type finish. A
            // type outside the card and bank cases sends nothing.
            IsBusy = true;
            //credit card
            if (PaymentMethodType == PaymentMethodType.PrimaryCreditCard || PaymentMethodType == PaymentMethodType.SecondaryCreditCard || PaymentMethodType == PaymentMethodType.NewCreditCard)
            {
                // Tokenize the credit card				
                {
                    var paymentService = new SolneniaPaymentService();
                    // Only the resulting token and the expiry reach the request; neither the raw
                    // card number nor the CVV is sent.
                    var token = paymentService.GenerateCreditCardToken(CardNumber, ExpirationMonth, ExpirationYear);

                    // The secondary card keeps its slot; a primary or a new card is saved as the
                    // primary card.
                    var request = new TeltaLor.WebService.SetAccountCreditCardTokenRequest()
                    {
                        CustomerID = App.Identity.CustomerID,
                        CreditCardAccountType = PaymentMethodType == PaymentMethodType.SecondaryCreditCard ? TeltaLor.WebService.AccountCreditCardType.Secondary : TeltaLor.WebService.AccountCreditCardType.Primary,
                        CreditCardToken = token,
                        ExpirationMonth = ExpirationMonth,
                        ExpirationYear = ExpirationYear,
                        BillingName = NameOnAccount,
                        BillingAddress = BillingAddressLine1,
                        BillingAddress2 = BillingAddressLine2,
                        BillingCity = BillingCity,
                        BillingState = BillingState,
                        BillingCountry = BillingCountry,
                        BillingZip = BillingZip
                    };

                    // Awaited, so DoneCommand navigates away only after the card is stored.
                    await App.DataService.SetAccountCreditCardTokenAsync(request);
                }
            }

            // Check if using bank account
            if (PaymentMethodType == PaymentMethodType.PrimaryBankAccount || PaymentMethodType == PaymentMethodType.NewBankAccount)
            {
                // A new bank account becomes the account on file. The account type sent is
                // always CheckingPersonal.
                var request = new TeltaLor.WebService.SetAccountCheckingRequest()
                {
                    CustomerID = App.Identity.CustomerID,
                    BankAccountNumber = AccountNumber,
                    BankRoutingNumber = RoutingNumber,
                    BankName = BankName,
                    BankAccountType = TeltaLor.WebService.BankAccountType.CheckingPersonal,
                    // This is the name on the account (which is NOT the wire transfer beneficiary name).
                    NameOnAccount = NameOnAccount,
                    BillingAddress = BillingAddressLine1,
                    BillingAddress2 = BillingAddressLine2,
                    BillingCity = BillingCity,
                    BillingState = BillingState,
                    BillingCountry = BillingCountry,
                    BillingZip = BillingZip
                };

                // Like the card call, this is awaited before IsBusy is cleared and before
                // DoneCommand navigates.
                await App.DataService.SetAccountCheckingAsync(request);
            }
            IsBusy = false;
        }

        /// <summary>
        /// Created on the first read of DoneCommand and reused afterwards.
        /// </summary>
        ICommand _doneCommand;
        public ICommand DoneCommand
        {
            get
            {
                // The command parameter is the page itself, used to show alerts and to report
                // errors, so the binding must pass the ManagePaymentMethodView instance.
                return _doneCommand ?? (_doneCommand = new Command<ManagePaymentMethodView>(async view =>
                {
                    if (PaymentMethodType == PaymentMethodType.NewCreditCard || PaymentMethodType == PaymentMethodType.PrimaryCreditCard || PaymentMethodType == PaymentMethodType.SecondaryCreditCard)
                    {
                        // Card types require a number that passes LuhnCheck; a number that fails
                        // stops here with an alert, and nothing is saved.
                        if (!Validation.LuhnCheck(CardNumber))
                        {
							await view.DisplayAlert(Labels.Alert_GenericErrorTitle, Labels.Error_MethodMissingCardNumber, Labels.OK);
                            return;
                        }
                    }
                    if (PaymentMethodType == PaymentMethodType.PrimaryBankAccount || PaymentMethodType == PaymentMethodType.NewBankAccount)
                    {
						// Bank types reject an account number that is empty or contains an
						// asterisk, e.g. "****1234", so such a value is never sent as the account
						// number.
						if (string.IsNullOrEmpty(AccountNumber) || AccountNumber.Contains("*"))
                        {
							await view.DisplayAlert(Labels.Alert_GenericErrorTitle, Labels.Error_MethodMissingAccountNumber, Labels.OK);
                            return;
                        }
                    }
                    // Ask the user if they're sure they want to make this the new primary credit card. Only if we actually have orders to move though
                    if (AutoOrderIDs != null && AutoOrderIDs.Count() > 0)
                    {
						// The number of attached auto orders is passed as the single format
						// argument of the confirmation text.
						var result = await view.DisplayAlert(Labels.Confirmation, string.Format(Labels.MethodAutoShipConfirm, AutoOrderIDs.Count()), Labels.Yes, Labels.No);
                        if (!result)
                        {
                            // Answering No cancels without saving or leaving the page.
                            return;
                        }
                    }
                    try
                    {
                        // Order matters: the save must finish before the page is popped without
                        // animation, and the Refresh message goes out only after navigation.
                        await SaveAsync();
                        await App.Navigation.PopAsync(false);
						// Logs only the payment method type name, e.g. "Customer NewCreditCard
						// payment method Updated", with no card or account details.
						App.Logger.Log(string.Format("Customer {0} payment method Updated", PaymentMethodType.ToString()));
						// Subscribers registered for "Refresh" from this view model type receive
						// it with this instance as the sender.
						MessagingCenter.Send(this, "Refresh");
                    }
                    catch (Exception exc)
                    {
                        // Any exception from saving or navigation lands here. The page stays open,
                        // and LogWithAlert receives the exception along with the save error label.
                        view.LogWithAlert(exc, Labels.Error_SavePaymentMethod);
                    }
                }));
            }
        }
        #endregion

    }
}
