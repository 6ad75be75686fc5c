using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mobile.Core.Models;

namespace Mobile.Core.ViewModels.Account
{
    /// <summary>
    /// The member's payment methods on file. The card and bank slots with nothing on file are
    /// listed too, incomplete, so the member can tap to add one.
    /// </summary>
    class ManagePaymentMethodsViewModel : ViewModel
    {
        private List<IPaymentMethod> _paymentMethods;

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

        public async Task GetCustomerPaymentMethods()
        {
            IsBusy = true;
            try
            {
                var onFile = await App.DataService.GetCustomerPaymentMethodsAsync(App.Identity.CustomerID) ?? new IPaymentMethod[0];
                var paymentMethods = onFile.ToList();

                // One row per editable slot, in the order primary card, secondary card, bank
                // account; wallets on file follow.
                var slots = new List<IPaymentMethod>
                {
                    onFile.FirstOrDefault(c => c.PaymentMethodType == PaymentMethodType.PrimaryCreditCard) ?? new CreditCard { Type = CreditCardType.Primary },
                    onFile.FirstOrDefault(c => c.PaymentMethodType == PaymentMethodType.SecondaryCreditCard) ?? new CreditCard { Type = CreditCardType.Secondary },
                    onFile.FirstOrDefault(c => c.PaymentMethodType == PaymentMethodType.PrimaryBankAccount) ?? new BankAccount { Type = BankAccountType.Primary }
                };
                slots.AddRange(paymentMethods.Where(c => !slots.Contains(c)));

                PaymentMethods = slots;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The editor's view model for a card or bank account, filled from what is on file. Other
        /// kinds (wallets) have no editor, so the answer is null.
        /// </summary>
        public ManagePaymentMethodViewModel GetListViewCellViewModel(IPaymentMethod paymentMethod)
        {
            var viewModel = new ManagePaymentMethodViewModel();
            Address billingAddress = null;

            var creditCard = paymentMethod as CreditCard;
            var bankAccount = paymentMethod as BankAccount;
            if (creditCard != null)
            {
                viewModel.PaymentMethodType = creditCard.PaymentMethodType;
                viewModel.NameOnAccount = creditCard.NameOnCard;
                viewModel.CardNumber = creditCard.CardNumber;
                viewModel.ExpirationMonth = creditCard.ExpirationMonth;
                viewModel.ExpirationYear = creditCard.ExpirationYear;
                billingAddress = creditCard.BillingAddress;
            }
            else if (bankAccount != null)
            {
                viewModel.PaymentMethodType = bankAccount.PaymentMethodType;
                viewModel.NameOnAccount = bankAccount.NameOnAccount;
                viewModel.BankName = bankAccount.BankName;
                viewModel.AccountNumber = bankAccount.AccountNumber;
                viewModel.RoutingNumber = bankAccount.RoutingNumber;
                billingAddress = bankAccount.BillingAddress;
            }
            else
            {
                return null;
            }

            if (billingAddress != null)
            {
                viewModel.BillingAddressLine1 = billingAddress.Address1;
                viewModel.BillingAddressLine2 = billingAddress.Address2;
                viewModel.BillingCity = billingAddress.City;
                viewModel.BillingState = billingAddress.State;
                viewModel.BillingZip = billingAddress.Zip;
                viewModel.BillingCountry = billingAddress.Country;
            }

            // A method with no billing country yet starts in the member's country.
            if (string.IsNullOrEmpty(viewModel.BillingCountry))
                viewModel.BillingCountry = App.Identity.Country;

            // Autoships paid with this method are named in the confirmation before saving.
            var autoOrderPaymentMethod = paymentMethod as IAutoOrderPaymentMethod;
            if (autoOrderPaymentMethod != null)
                viewModel.AutoOrderIDs = autoOrderPaymentMethod.AutoOrderIDs;

            return viewModel;
        }
    }
}
