using System;
using System.Linq;
using System.Threading.Tasks;
using Mobile.Core.Models;
using Mobile.Core.Resources;
using Mobile.Core.Views;
using TeltaLor.Payments;
using TeltaLor.WebService;

namespace Mobile.Core.ViewModels
{
    /// <summary>
    /// Picks how the autoship in the autoship session is paid. An autoship charges a method on
    /// file, so a new card or bank account is first saved to the member's account and the saved
    /// one is chosen. With gotoCheckout the autoship review follows, otherwise the page closes.
    /// </summary>
    public class ChooseAutoOrderPaymentMethodViewModel : ChoosePaymentMethodViewModelBase<AutoOrderSession>
    {
        /// <summary>
        /// Set when the page was opened on the way to checkout.
        /// </summary>
        public bool gotoCheckout;

        protected override async Task ChooseAsync(PaymentMethodType type, IPaymentMethod paymentMethod)
        {
            try
            {
                if (type == PaymentMethodType.NewCreditCard || type == PaymentMethodType.NewBankAccount)
                {
                    IsBusy = true;
                    try
                    {
                        await SaveOnFileAsync(paymentMethod);

                        // The saved method, as the account now lists it, is the one the autoship uses.
                        await GetCustomerPaymentMethodsAsync();
                        var savedType = type == PaymentMethodType.NewCreditCard ? PaymentMethodType.PrimaryCreditCard : PaymentMethodType.PrimaryBankAccount;
                        paymentMethod = PaymentMethods.FirstOrDefault(c => c.PaymentMethodType == savedType) ?? paymentMethod;
                        SelectedPaymentMethodType = paymentMethod.PaymentMethodType;
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                }

                ShoppingContext.PaymentMethod = paymentMethod;
                ShoppingContext.SaveChanges();
                App.Logger.Log(string.Format("Autoship payment method {0} chosen", type));

                if (gotoCheckout)
                {
                    var page = Page;
                    await App.Navigation.PushAsync(new ReviewAutoOrderView());
                    App.Navigation.RemovePage(page);
                }
                else
                {
                    await App.Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                Page.LogWithAlert(ex, Labels.Error_SavePaymentMethod);
            }
        }

        /// <summary>
        /// Saves a new card (as a token, never the number) or bank account as the primary one on
        /// file.
        /// </summary>
        private async Task SaveOnFileAsync(IPaymentMethod paymentMethod)
        {
            var customerID = App.Identity.CustomerID;

            var card = paymentMethod as CreditCard;
            if (card != null)
            {
                var billing = card.BillingAddress ?? new Address();
                var token = new SolneniaPaymentService().GenerateCreditCardToken(card.CardNumber, card.ExpirationMonth, card.ExpirationYear);

                await App.DataService.SetAccountCreditCardTokenAsync(new SetAccountCreditCardTokenRequest
                {
                    CustomerID = customerID,
                    CreditCardAccountType = AccountCreditCardType.Primary,
                    CreditCardToken = token,
                    ExpirationMonth = card.ExpirationMonth,
                    ExpirationYear = card.ExpirationYear,
                    BillingName = card.NameOnCard,
                    BillingAddress = billing.Address1,
                    BillingAddress2 = billing.Address2,
                    BillingCity = billing.City,
                    BillingState = billing.State,
                    BillingCountry = billing.Country,
                    BillingZip = billing.Zip
                });
                return;
            }

            var account = paymentMethod as BankAccount;
            if (account != null)
            {
                var billing = account.BillingAddress ?? new Address();

                await App.DataService.SetAccountCheckingAsync(new SetAccountCheckingRequest
                {
                    CustomerID = customerID,
                    BankAccountNumber = account.AccountNumber,
                    BankRoutingNumber = account.RoutingNumber,
                    BankName = account.BankName,
                    BankAccountType = TeltaLor.WebService.BankAccountType.CheckingPersonal,
                    NameOnAccount = account.NameOnAccount,
                    BillingAddress = billing.Address1,
                    BillingAddress2 = billing.Address2,
                    BillingCity = billing.City,
                    BillingState = billing.State,
                    BillingCountry = billing.Country,
                    BillingZip = billing.Zip
                });
            }
        }
    }
}
