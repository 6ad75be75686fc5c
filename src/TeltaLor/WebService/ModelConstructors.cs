using System.Collections.Generic;
using System.Linq;
using Mobile.Core.Markets;
using Mobile.Core.Models;

namespace TeltaLor.WebService
{
    // Requests built from the app's shopping session and payment methods. Each also keeps a
    // parameterless constructor for the XML serializer.

    public partial class CreateOrderRequest
    {
        /// <summary>
        /// An order of the cart lines, priced and shipped with config, shipped to address (and, for
        /// a ShippingAddress, to its recipient).
        /// </summary>
        public CreateOrderRequest(IOrderConfiguration config, int shipMethodID, IEnumerable<IShoppingCartItem> items, Address address)
            : this()
        {
            CurrencyCode = config.CurrencyCode;
            WarehouseID = config.WarehouseID;
            PriceType = config.PriceTypeID;
            LanguageID = config.LanguageID;
            ShipMethodID = shipMethodID;
            Details = OrderDetails.From(items);

            if (address != null)
            {
                Address1 = address.Address1;
                Address2 = address.Address2;
                City = address.City;
                State = address.State;
                Zip = address.Zip;
                Country = address.Country;
            }
            if (address is Consumer recipient)
            {
                FirstName = recipient.FirstName;
                LastName = recipient.LastName;
                Company = recipient.Company;
                Email = recipient.Email;
                Phone = recipient.Phone;
            }
        }
    }

    public partial class CreateAutoOrderRequest
    {
        /// <summary>
        /// An auto order of the cart lines, priced and shipped with config, shipped to
        /// shippingAddress (and, for a ShippingAddress, to its recipient).
        /// </summary>
        public CreateAutoOrderRequest(IOrderConfiguration config, int shipMethodID, IEnumerable<IShoppingCartItem> cartItems, Address shippingAddress)
            : this()
        {
            CurrencyCode = config.CurrencyCode;
            WarehouseID = config.WarehouseID;
            PriceType = config.PriceTypeID;
            ShipMethodID = shipMethodID;
            Details = OrderDetails.From(cartItems);

            if (shippingAddress != null)
            {
                Address1 = shippingAddress.Address1;
                Address2 = shippingAddress.Address2;
                City = shippingAddress.City;
                State = shippingAddress.State;
                Zip = shippingAddress.Zip;
                Country = shippingAddress.Country;
            }
            if (shippingAddress is Consumer recipient)
            {
                FirstName = recipient.FirstName;
                LastName = recipient.LastName;
                Company = recipient.Company;
                Email = recipient.Email;
                Phone = recipient.Phone;
            }
        }
    }

    internal static class OrderDetails
    {
        /// <summary>
        /// One line per cart line with a positive quantity.
        /// </summary>
        public static OrderDetailRequest[] From(IEnumerable<IShoppingCartItem> items)
        {
            return (items ?? Enumerable.Empty<IShoppingCartItem>())
                .Where(c => c != null && c.Quantity > 0)
                .Select(c => new OrderDetailRequest { ItemCode = c.ItemCode, Quantity = c.Quantity })
                .ToArray();
        }
    }

    public partial class ChargeCreditCardTokenRequest
    {
        public ChargeCreditCardTokenRequest()
        {
        }

        /// <summary>
        /// Charges a new card by its payment-service token.
        /// </summary>
        public ChargeCreditCardTokenRequest(ICreditCard card)
        {
            CreditCardToken = card.Token;
            ExpirationMonth = card.ExpirationMonth;
            ExpirationYear = card.ExpirationYear;
            BillingName = card.NameOnCard;
            if (card.BillingAddress != null)
            {
                BillingAddress = card.BillingAddress.Address1;
                BillingAddress2 = card.BillingAddress.Address2;
                BillingCity = card.BillingAddress.City;
                BillingState = card.BillingAddress.State;
                BillingZip = card.BillingAddress.Zip;
                BillingCountry = card.BillingAddress.Country;
            }
        }
    }

    public partial class ChargeCreditCardTokenOnFileRequest
    {
        public ChargeCreditCardTokenOnFileRequest()
        {
        }

        /// <summary>
        /// Charges the card on file in the card's slot (Secondary, otherwise Primary).
        /// </summary>
        public ChargeCreditCardTokenOnFileRequest(ICreditCard card)
        {
            CreditCardAccountType = card.Type == CreditCardType.Secondary ? AccountCreditCardType.Secondary : AccountCreditCardType.Primary;
        }
    }

    public partial class DebitBankAccountRequest
    {
        public DebitBankAccountRequest()
        {
        }

        /// <summary>
        /// Debits a new (personal checking) account.
        /// </summary>
        public DebitBankAccountRequest(IBankAccount account)
        {
            BankAccountNumber = account.AccountNumber;
            BankRoutingNumber = account.RoutingNumber;
            BankName = account.BankName;
            BankAccountType = BankAccountType.CheckingPersonal;
            NameOnAccount = account.NameOnAccount;
            if (account.BillingAddress != null)
            {
                BillingAddress = account.BillingAddress.Address1;
                BillingAddress2 = account.BillingAddress.Address2;
                BillingCity = account.BillingAddress.City;
                BillingState = account.BillingAddress.State;
                BillingZip = account.BillingAddress.Zip;
                BillingCountry = account.BillingAddress.Country;
            }
        }
    }

    public partial class DebitBankAccountOnFileRequest
    {
        public DebitBankAccountOnFileRequest()
        {
        }

        /// <summary>
        /// Debits the account on file; there is one, so nothing of the account is sent.
        /// </summary>
        public DebitBankAccountOnFileRequest(IBankAccount account)
        {
        }
    }

    public partial class ChargeWalletAccountRequest
    {
        public ChargeWalletAccountRequest()
        {
        }

        public ChargeWalletAccountRequest(IWallet wallet)
        {
            WalletType = wallet.WalletTypeID;
            WalletAccount = wallet.WalletAccount;
        }
    }

    public partial class ChargeWalletAccountOnFileRequest
    {
        public ChargeWalletAccountOnFileRequest()
        {
        }

        /// <summary>
        /// Charges the wallet on file in the wallet's slot (Secondary, otherwise Primary).
        /// </summary>
        public ChargeWalletAccountOnFileRequest(IWallet wallet)
        {
            WalletAccountType = wallet.Type == WalletType.Secondary ? AccountWalletType.Secondary : AccountWalletType.Primary;
        }
    }
}
