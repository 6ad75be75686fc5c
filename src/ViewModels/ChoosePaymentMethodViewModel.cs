using System;
using System.Threading.Tasks;
using Mobile.Core.Models;
using TeltaLor.Payments;

namespace Mobile.Core.ViewModels
{
    /// <summary>
    /// Picks how the order in the order session is paid. The choice, a new card (as its token) or
    /// account included, is stored in the session (the order charges it when placed) and the page
    /// closes.
    /// </summary>
    public class ChoosePaymentMethodViewModel : ChoosePaymentMethodViewModelBase<OrderSession>
    {
        protected override async Task ChooseAsync(PaymentMethodType type, IPaymentMethod paymentMethod)
        {
            // A new card is charged by its token; the session keeps only the masked number.
            var card = paymentMethod as CreditCard;
            if (card != null && card.Type == CreditCardType.New && !string.IsNullOrEmpty(card.CardNumber) && !card.CardNumber.Contains("*"))
            {
                var number = card.CardNumber.Replace(" ", string.Empty).Replace("-", string.Empty);
                card.Token = new SolneniaPaymentService().GenerateCreditCardToken(number, card.ExpirationMonth, card.ExpirationYear);
                card.CardNumber = new string('*', Math.Max(0, number.Length - 4)) + number.Substring(Math.Max(0, number.Length - 4));
            }

            ShoppingContext.PaymentMethod = paymentMethod;
            ShoppingContext.SaveChanges();

            App.Logger.Log(string.Format("Order payment method {0} chosen", type));
            await App.Navigation.PopAsync();
        }
    }
}
