using Mobile.Core.Resources;

namespace Mobile.Core.Models
{
    /// <summary>
    /// Primary is the checking account on file; New is an account entered for this order.
    /// </summary>
    public enum BankAccountType
    {
        Primary = 0,
        New = 1
    }

    public interface IBankAccount : IPaymentMethod
    {
        BankAccountType Type { get; }
        string NameOnAccount { get; }
        string BankName { get; }

        /// <summary>
        /// The masked number for the account on file; the typed number for a new account.
        /// </summary>
        string AccountNumber { get; }
        string RoutingNumber { get; }
        Address BillingAddress { get; }
    }

    public class BankAccount : IBankAccount, IAutoOrderPaymentMethod
    {
        public BankAccount()
        {
            BillingAddress = new Address();
        }

        public BankAccount(BankAccountType type) : this()
        {
            Type = type;
        }

        public BankAccountType Type { get; set; }
        public string NameOnAccount { get; set; }
        public string BankName { get; set; }
        public string AccountNumber { get; set; }
        public string RoutingNumber { get; set; }
        public Address BillingAddress { get; set; }
        public int[] AutoOrderIDs { get; set; }

        public string LastFour
        {
            get
            {
                var number = AccountNumber ?? string.Empty;
                return number.Length > 4 ? number.Substring(number.Length - 4) : number;
            }
        }

        public PaymentMethodType PaymentMethodType
        {
            get { return Type == BankAccountType.New ? PaymentMethodType.NewBankAccount : PaymentMethodType.PrimaryBankAccount; }
        }

        public AutoOrderPaymentType AutoOrderPaymentType
        {
            get { return AutoOrderPaymentType.CheckingAccount; }
        }

        /// <summary>
        /// An account and routing number are given.
        /// </summary>
        public bool IsComplete
        {
            get { return !string.IsNullOrWhiteSpace(AccountNumber) && !string.IsNullOrWhiteSpace(RoutingNumber); }
        }

        /// <summary>
        /// Complete and named; a new account's number must be typed in full (no '*').
        /// </summary>
        public bool IsValid
        {
            get
            {
                return IsComplete
                    && !string.IsNullOrWhiteSpace(NameOnAccount)
                    && (Type != BankAccountType.New || !AccountNumber.Contains("*"));
            }
        }

        public override string ToString()
        {
            return string.Format(Labels.PaymentMethod_BankAccountEndingInXFormat, LastFour);
        }

        /// <summary>
        /// The bank account from GetCustomerBilling. The caller sets Type. A missing account gives
        /// an empty, incomplete one.
        /// </summary>
        public static explicit operator BankAccount(TeltaLor.WebService.BankAccountResponse response)
        {
            if (response == null)
                return new BankAccount();

            return new BankAccount
            {
                AccountNumber = response.BankAccountNumberDisplay,
                RoutingNumber = response.BankRoutingNumber,
                BankName = response.BankName,
                NameOnAccount = response.NameOnAccount,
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
