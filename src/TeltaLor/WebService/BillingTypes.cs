/*
 * Defines the XML request and response shapes for billing: reading the payment methods on file,
 * saving a tokenized card, a checking account, a wallet or the direct-deposit account, and reading
 * the direct-deposit account back. Each request derives from ApiRequest and each response from
 * ApiResponse, so a new response already holds a Success Result with an empty Errors array before
 * anything is read into it. Every type carries the same XmlType namespace, which fixes the XML
 * namespace its elements are written and read under.
 */
using System.Xml.Serialization;

namespace TeltaLor.WebService
{
    #region Billing on file

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class GetCustomerBillingRequest : ApiRequest
    {
        /// <summary>
        /// The only input of the read; an int, so it is always written, and an unset value goes out
        /// as 0.
        /// </summary>
        public int CustomerID { get; set; }
    }

    /// <summary>
    /// The payment methods on file. Every slot is always present: an empty slot has empty
    /// fields (e.g. no CreditCardNumberDisplay), never null.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class GetCustomerBillingResponse : ApiResponse
    {
        public CreditCardAccountResponse PrimaryCreditCard { get; set; }
        public CreditCardAccountResponse SecondaryCreditCard { get; set; }
        public BankAccountResponse BankAccount { get; set; }
        public WalletAccountResponse PrimaryWalletAccount { get; set; }
        public WalletAccountResponse SecondaryWalletAccount { get; set; }

        /// <summary>
        /// Runs after the ApiResponse constructor, so a new instance has both Result and all five
        /// slots; a slot missing from the XML keeps the empty object made here.
        /// </summary>
        public GetCustomerBillingResponse()
        {
            PrimaryCreditCard = new CreditCardAccountResponse();
            SecondaryCreditCard = new CreditCardAccountResponse();
            BankAccount = new BankAccountResponse();
            PrimaryWalletAccount = new WalletAccountResponse();
            SecondaryWalletAccount = new WalletAccountResponse();
        }
    }

    /// <summary>
    /// A card on file. The number is only ever shown masked, e.g. "************1111".
    /// CreditCardType is the card brand ID.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class CreditCardAccountResponse
    {
        /// <summary>
        /// Text as received, already masked; SetAccountCreditCardTokenRequest has no field to send
        /// it back into and takes a token instead.
        /// </summary>
        public string CreditCardNumberDisplay { get; set; }
        /// <summary>
        /// In a slot left empty by the response constructor both expiry fields are 0, so they do
        /// not show on their own whether a card is on file.
        /// </summary>
        public int ExpirationMonth { get; set; }
        public int ExpirationYear { get; set; }
        /// <summary>
        /// The numeric brand ID, with CreditCardTypeDescription as its text; the same int field is
        /// sent back in SetAccountCreditCardTokenRequest.
        /// </summary>
        public int CreditCardType { get; set; }
        public string CreditCardTypeDescription { get; set; }
        public string BillingName { get; set; }
        public string BillingAddress { get; set; }
        public string BillingAddress2 { get; set; }
        public string BillingCity { get; set; }
        public string BillingState { get; set; }
        public string BillingZip { get; set; }
        public string BillingCountry { get; set; }
    }

    /// <summary>
    /// The bank account on file, its number only masked, e.g. "*****6789".
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class BankAccountResponse
    {
        public string BankAccountNumberDisplay { get; set; }
        public string BankRoutingNumber { get; set; }
        public string BankName { get; set; }
        /// <summary>
        /// An enum, so the XML carries the member name; in an empty slot it holds the enum's value
        /// 0.
        /// </summary>
        public BankAccountType BankAccountType { get; set; }
        public string NameOnAccount { get; set; }
        public string BillingAddress { get; set; }
        public string BillingAddress2 { get; set; }
        public string BillingCity { get; set; }
        public string BillingState { get; set; }
        public string BillingZip { get; set; }
        public string BillingCountry { get; set; }
    }

    /// <summary>
    /// A wallet account on file: WalletType is the wallet provider's ID, WalletAccountDisplay the
    /// masked account.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class WalletAccountResponse
    {
        /// <summary>
        /// 0 in a slot left empty by the response constructor, with WalletTypeDescription and
        /// WalletAccountDisplay null.
        /// </summary>
        public int WalletType { get; set; }
        public string WalletTypeDescription { get; set; }
        public string WalletAccountDisplay { get; set; }
    }

    #endregion

    #region Saving billing

    /// <summary>
    /// Saves a tokenized card into the card slot CreditCardAccountType. The card number itself is
    /// never sent, only the token from the payment service.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class SetAccountCreditCardTokenRequest : ApiRequest
    {
        public int CustomerID { get; set; }
        public AccountCreditCardType CreditCardAccountType { get; set; }
        public string CreditCardToken { get; set; }
        /// <summary>
        /// The expiry, brand and billing fields match CreditCardAccountResponse name for name, so a
        /// card read from there can be copied across field by field; only its masked number and
        /// brand description have no place here.
        /// </summary>
        public int ExpirationMonth { get; set; }
        public int ExpirationYear { get; set; }
        public int CreditCardType { get; set; }
        public string BillingName { get; set; }
        public string BillingAddress { get; set; }
        public string BillingAddress2 { get; set; }
        public string BillingCity { get; set; }
        public string BillingState { get; set; }
        public string BillingZip { get; set; }
        public string BillingCountry { get; set; }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class SetAccountCheckingRequest : ApiRequest
    {
        public int CustomerID { get; set; }
        /// <summary>
        /// Where BankAccountResponse has the masked BankAccountNumberDisplay, this request has
        /// BankAccountNumber; every other field matches BankAccountResponse by name and type, so an
        /// account read back cannot be resent unchanged without supplying this number.
        /// </summary>
        public string BankAccountNumber { get; set; }
        public string BankRoutingNumber { get; set; }
        public string BankName { get; set; }
        public BankAccountType BankAccountType { get; set; }
        public string NameOnAccount { get; set; }
        public string BillingAddress { get; set; }
        public string BillingAddress2 { get; set; }
        public string BillingCity { get; set; }
        public string BillingState { get; set; }
        public string BillingZip { get; set; }
        public string BillingCountry { get; set; }
    }

    /// <summary>
    /// Saves the bank account that commissions are paid into.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class SetAccountDirectDepositRequest : ApiRequest
    {
        public int CustomerID { get; set; }
        public string NameOnAccount { get; set; }
        /// <summary>
        /// All fields except CustomerID match GetAccountDirectDepositResponse by name, save that
        /// the response has only BankAccountNumberDisplay in place of BankAccountNumber.
        /// </summary>
        public string BankAccountNumber { get; set; }
        public string BankRoutingNumber { get; set; }
        public DepositAccountType DepositAccountType { get; set; }
        public string BankName { get; set; }
        public string BankAddress { get; set; }
        public string BankCity { get; set; }
        public string BankState { get; set; }
        public string BankZip { get; set; }
        public string BankCountry { get; set; }
        /// <summary>
        /// Iban and SwiftCode are plain strings like the other bank fields; a null one is left out
        /// of the XML altogether.
        /// </summary>
        public string Iban { get; set; }
        public string SwiftCode { get; set; }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class SetAccountWalletRequest : ApiRequest
    {
        public int CustomerID { get; set; }
        /// <summary>
        /// WalletType is the same int ID that WalletAccountResponse reports, while WalletAccount
        /// carries the account where the response holds only WalletAccountDisplay.
        /// </summary>
        public AccountWalletType WalletAccountType { get; set; }
        public int WalletType { get; set; }
        public string WalletAccount { get; set; }
    }

    /// <summary>
    /// The answer to every SetAccount* request.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class SetAccountResponse : ApiResponse
    {
    }

    #endregion

    #region Direct deposit

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class GetAccountDirectDepositRequest : ApiRequest
    {
        /// <summary>
        /// The only input; the answer has no CustomerID field of its own to match it against.
        /// </summary>
        public int CustomerID { get; set; }
    }

    /// <summary>
    /// The direct-deposit account, its number only masked.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class GetAccountDirectDepositResponse : ApiResponse
    {
        /// <summary>
        /// This response has no constructor of its own, so only Result is set up front and every
        /// string stays null unless its element is in the answer.
        /// </summary>
        public string NameOnAccount { get; set; }
        public string BankAccountNumberDisplay { get; set; }
        public string BankRoutingNumber { get; set; }
        public DepositAccountType DepositAccountType { get; set; }
        public string BankName { get; set; }
        public string BankAddress { get; set; }
        public string BankCity { get; set; }
        public string BankState { get; set; }
        public string BankZip { get; set; }
        public string BankCountry { get; set; }
        public string Iban { get; set; }
        public string SwiftCode { get; set; }
    }

    #endregion
}
