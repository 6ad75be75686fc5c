using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Mobile.Core.Models;
using Mobile.Core.Resources;
using Xamarin.Forms;

namespace Mobile.Core.ViewModels
{
    /// <summary>
    /// Picks how the order in a cart session is paid: a method on file, or a new card or bank
    /// account entered here. ChooseAsync, of the order or autoship page, uses the choice.
    /// </summary>
    public abstract class ChoosePaymentMethodViewModelBase<T> : ShoppingViewModel<T> where T : ShoppingCartSession, new()
    {
        private List<IPaymentMethod> _paymentMethods = new List<IPaymentMethod>();
        private PaymentMethodType _selectedPaymentMethodType;
        private CreditCard _newCreditCard;
        private BankAccount _newBankAccount;
        private ICommand _chooseOptionCommand;

        protected ChoosePaymentMethodViewModelBase()
        {
            // A new card or account already in the session is shown again for editing.
            var current = ShoppingContext.PaymentMethod;
            var currentCard = current as CreditCard;
            var currentAccount = current as BankAccount;

            NewCreditCard = currentCard != null && currentCard.Type == CreditCardType.New
                ? currentCard
                : new CreditCard { Type = CreditCardType.New, BillingAddress = NewBillingAddress() };
            NewBankAccount = currentAccount != null && currentAccount.Type == BankAccountType.New
                ? currentAccount
                : new BankAccount { Type = BankAccountType.New, BillingAddress = NewBillingAddress() };

            if (current != null)
                SelectedPaymentMethodType = current.PaymentMethodType;
        }

        public List<IPaymentMethod> PaymentMethods
        {
            get { return _paymentMethods; }
            set
            {
                if (_paymentMethods == value) return;
                _paymentMethods = value;
                OnPropertyChanged();
            }
        }

        public PaymentMethodType SelectedPaymentMethodType
        {
            get { return _selectedPaymentMethodType; }
            set
            {
                if (_selectedPaymentMethodType == value) return;
                _selectedPaymentMethodType = value;
                OnPropertyChanged();
            }
        }

        public CreditCard NewCreditCard
        {
            get { return _newCreditCard; }
            set
            {
                if (_newCreditCard == value) return;
                _newCreditCard = value;
                OnPropertyChanged();
            }
        }

        public BankAccount NewBankAccount
        {
            get { return _newBankAccount; }
            set
            {
                if (_newBankAccount == value) return;
                _newBankAccount = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The parameter is the PaymentMethodType of the chosen row.
        /// </summary>
        public ICommand ChooseOptionCommand => _chooseOptionCommand ?? (_chooseOptionCommand =
            new Command<PaymentMethodType>(async type => await ChooseOptionAsync(type)));

        public async Task GetCustomerPaymentMethodsAsync()
        {
            IsBusy = true;
            try
            {
                var paymentMethods = await App.DataService.GetCustomerPaymentMethodsAsync(ShoppingContext.CustomerID) ?? new IPaymentMethod[0];
                PaymentMethods = paymentMethods.ToList();

                // With nothing chosen yet, the first method on file is preselected.
                if (ShoppingContext.PaymentMethod == null && PaymentMethods.Count > 0)
                    SelectedPaymentMethodType = PaymentMethods[0].PaymentMethodType;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Checks a new card or account before it is used: everything filled in and valid.
        /// Answers false after telling the user what is missing.
        /// </summary>
        protected async Task<bool> ValidateAsync(IPaymentMethod paymentMethod)
        {
            if (paymentMethod.IsComplete && paymentMethod.IsValid)
                return true;

            var message = paymentMethod is BankAccount ? Labels.Error_MethodMissingAccountNumber : Labels.Error_MethodMissingCardNumber;
            await Page.DisplayAlert(Labels.Alert_GenericErrorTitle, message, Labels.OK);
            return false;
        }

        /// <summary>
        /// The method a row stands for: a new card or account, or the one on file of that type.
        /// </summary>
        protected IPaymentMethod FindPaymentMethod(PaymentMethodType type)
        {
            switch (type)
            {
                case PaymentMethodType.NewCreditCard:
                    return NewCreditCard;
                case PaymentMethodType.NewBankAccount:
                    return NewBankAccount;
                default:
                    return PaymentMethods.FirstOrDefault(c => c.PaymentMethodType == type);
            }
        }

        /// <summary>
        /// Uses the method of the chosen row, already checked when it is new.
        /// </summary>
        protected abstract Task ChooseAsync(PaymentMethodType type, IPaymentMethod paymentMethod);

        private async Task ChooseOptionAsync(PaymentMethodType type)
        {
            var paymentMethod = FindPaymentMethod(type);
            if (paymentMethod == null)
                return;

            if ((type == PaymentMethodType.NewCreditCard || type == PaymentMethodType.NewBankAccount) && !await ValidateAsync(paymentMethod))
                return;

            await ChooseAsync(type, paymentMethod);
        }

        private Address NewBillingAddress()
        {
            // The billing address starts as the shipping address, which the member can change.
            var address = new Address { Type = AddressType.New, Country = App.Identity.Country };
            var shippingAddress = ShoppingContext.ShippingAddress;
            if (shippingAddress != null)
            {
                address.Address1 = shippingAddress.Address1;
                address.Address2 = shippingAddress.Address2;
                address.City = shippingAddress.City;
                address.State = shippingAddress.State;
                address.Zip = shippingAddress.Zip;
                address.Country = shippingAddress.Country ?? address.Country;
            }
            return address;
        }

        public override bool AllowViewCart()
        {
            return false;
        }
    }
}
