using System;
using Mobile.Core.Resources;

namespace Mobile.Core.Models
{
    /// <summary>
    /// Primary and Secondary are the cards on file; New is a card entered for this order.
    /// </summary>
    public enum CreditCardType
    {
        Primary = 0,
        Secondary = 1,
        New = 2
    }

    public interface ICreditCard : IPaymentMethod
    {
        CreditCardType Type { get; }
        string NameOnCard { get; }

        /// <summary>
        /// The masked number for a card on file; the typed number for a new card.
        /// </summary>
        string CardNumber { get; }

        /// <summary>
        /// The payment service's token for a new card.
        /// </summary>
        string Token { get; }
        int ExpirationMonth { get; }
        int ExpirationYear { get; }
        Address BillingAddress { get; }
    }

    public class CreditCard : ICreditCard, IAutoOrderPaymentMethod
    {
        public CreditCard()
        {
            BillingAddress = new Address();
        }

        public CreditCard(CreditCardType type) : this()
        {
            Type = type;
        }

        public CreditCardType Type { get; set; }

        /// <summary>
        /// The card brand, as the back office numbers it.
        /// </summary>
        public int CreditCardTypeID { get; set; }
        public string CreditCardTypeDescription { get; set; }
        public string NameOnCard { get; set; }
        public string CardNumber { get; set; }
        public string Token { get; set; }
        public int ExpirationMonth { get; set; }
        public int ExpirationYear { get; set; }
        public Address BillingAddress { get; set; }
        public int[] AutoOrderIDs { get; set; }

        /// <summary>
        /// "MM/yyyy", e.g. "03/2027".
        /// </summary>
        public string FlatExpirationDate
        {
            get { return string.Format("{0:00}/{1:0000}", ExpirationMonth, ExpirationYear); }
        }

        /// <summary>
        /// The last four digits of the card number.
        /// </summary>
        public string LastFour
        {
            get
            {
                var number = CardNumber ?? string.Empty;
                return number.Length > 4 ? number.Substring(number.Length - 4) : number;
            }
        }

        public PaymentMethodType PaymentMethodType
        {
            get
            {
                switch (Type)
                {
                    case CreditCardType.Secondary: return PaymentMethodType.SecondaryCreditCard;
                    case CreditCardType.New: return PaymentMethodType.NewCreditCard;
                    default: return PaymentMethodType.PrimaryCreditCard;
                }
            }
        }

        public AutoOrderPaymentType AutoOrderPaymentType
        {
            get { return Type == CreditCardType.Secondary ? AutoOrderPaymentType.SecondaryCreditCard : AutoOrderPaymentType.PrimaryCreditCard; }
        }

        /// <summary>
        /// A number (or token) and an expiry month and year are given.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                return (!string.IsNullOrWhiteSpace(CardNumber) || !string.IsNullOrWhiteSpace(Token))
                    && ExpirationMonth >= 1 && ExpirationMonth <= 12
                    && ExpirationYear > 0;
            }
        }

        /// <summary>
        /// Complete, named and not expired.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (!IsComplete || string.IsNullOrWhiteSpace(NameOnCard))
                    return false;
                var now = DateTime.Now;
                return ExpirationYear > now.Year || (ExpirationYear == now.Year && ExpirationMonth >= now.Month);
            }
        }

        public override string ToString()
        {
            return string.Format(Labels.PaymentMethod_CreditCardEndingInXFormat, LastFour);
        }

        /// <summary>
        /// A card slot from GetCustomerBilling. The caller sets Type (which slot it was read
        /// from). A missing slot gives an empty, incomplete card.
        /// </summary>
        public static explicit operator CreditCard(TeltaLor.WebService.CreditCardAccountResponse response)
        {
            if (response == null)
                return new CreditCard();

            return new CreditCard
            {
                CardNumber = response.CreditCardNumberDisplay,
                ExpirationMonth = response.ExpirationMonth,
                ExpirationYear = response.ExpirationYear,
                CreditCardTypeID = response.CreditCardType,
                CreditCardTypeDescription = response.CreditCardTypeDescription,
                NameOnCard = response.BillingName,
                BillingAddress = new Address
                {
                    Address1 = response.BillingAddress,
                    Address2 = response.BillingAddress2,
                    City = response.BillingCity,
                    State = response.BillingState,
                    Zip = response.BillingZip,
                    Country = response.BillingCountry
                }
            };
        }
    }
}
