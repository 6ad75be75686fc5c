/*
 * Defines the XML-serialized payment requests and their responses, plus the TransactionalRequest
 * envelope that runs several requests as one unit. Each payment kind (card, bank account, wallet)
 * has two requests: one carries the full payment details, and an on-file one names only a slot, or
 * nothing at all for the bank account. Each kind has a single response type. ModelConstructors
 * fills only the payment details, so OrderID and MaxAmount stay 0 unless the caller sets them. The
 * two envelope types hold base-typed lists whose XmlArrayItem attributes tie each concrete type to
 * its element name.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TeltaLor.WebService
{
    // Payment requests charge an order. OrderID 0 means the order created by the CreateOrderRequest
    // that comes before it in the same TransactionalRequest; after a CreateAutoOrderRequest it sets
    // how the auto order's runs are paid. MaxAmount 0 means the order's whole total.

    #region Credit cards

    /// <summary>
    /// Charges a card given as a token from the payment service (a card not on file).
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public partial class ChargeCreditCardTokenRequest : ApiRequest
    {
        /// <summary>
        /// Neither constructor sets this. Set it to an existing order's ID to pay that order
        /// outside the create-then-pay sequence.
        /// </summary>
        public int OrderID { get; set; }
        public decimal MaxAmount { get; set; }
        /// <summary>
        /// Copied from ICreditCard.Token, so the request carries the token rather than a card
        /// number.
        /// </summary>
        public string CreditCardToken { get; set; }
        public int ExpirationMonth { get; set; }
        public int ExpirationYear { get; set; }
        /// <summary>
        /// Neither constructor fills this, so the caller sets it if the charge needs one.
        /// </summary>
        public string CvcCode { get; set; }
        public string BillingName { get; set; }
        /// <summary>
        /// This and the other Billing fields stay null when the card has no BillingAddress.
        /// </summary>
        public string BillingAddress { get; set; }
        public string BillingAddress2 { get; set; }
        public string BillingCity { get; set; }
        public string BillingState { get; set; }
        public string BillingZip { get; set; }
        public string BillingCountry { get; set; }
    }

    /// <summary>
    /// Charges the card on file in the slot CreditCardAccountType.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public partial class ChargeCreditCardTokenOnFileRequest : ApiRequest
    {
        public int OrderID { get; set; }
        public decimal MaxAmount { get; set; }
        /// <summary>
        /// Secondary only when the card's Type is CreditCardType.Secondary; every other card type
        /// maps to Primary (0).
        /// </summary>
        public AccountCreditCardType CreditCardAccountType { get; set; }
        /// <summary>
        /// Not set by the card constructor, which copies nothing but the slot.
        /// </summary>
        public string CvcCode { get; set; }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class ChargeCreditCardResponse : ApiResponse
    {
        public int PaymentID { get; set; }
        /// <summary>
        /// Reported by the back office and read from the answer; it is not computed here.
        /// </summary>
        public decimal Amount { get; set; }
        public string AuthorizationCode { get; set; }
        public string DisplayNumber { get; set; }
    }

    #endregion

    #region Bank accounts

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public partial class DebitBankAccountRequest : ApiRequest
    {
        public int OrderID { get; set; }
        public decimal MaxAmount { get; set; }
        public string BankAccountNumber { get; set; }
        public string BankRoutingNumber { get; set; }
        public string BankName { get; set; }
        /// <summary>
        /// The constructor always sets CheckingPersonal (0), whatever the account; the other kinds
        /// are used only if a caller overrides this.
        /// </summary>
        public BankAccountType BankAccountType { get; set; }
        public string NameOnAccount { get; set; }
        /// <summary>
        /// This and the other Billing fields stay null when the account has no BillingAddress.
        /// </summary>
        public string BillingAddress { get; set; }
        public string BillingAddress2 { get; set; }
        public string BillingCity { get; set; }
        public string BillingState { get; set; }
        public string BillingZip { get; set; }
        public string BillingCountry { get; set; }
    }

    /// <summary>
    /// Debits the bank account on file.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public partial class DebitBankAccountOnFileRequest : ApiRequest
    {
        /// <summary>
        /// Only these two fields exist. The constructor that takes an IBankAccount copies nothing
        /// from it.
        /// </summary>
        public int OrderID { get; set; }
        public decimal MaxAmount { get; set; }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class DebitBankAccountResponse : ApiResponse
    {
        public int PaymentID { get; set; }
        public decimal Amount { get; set; }
        public string DisplayNumber { get; set; }
    }

    #endregion

    #region Wallets

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public partial class ChargeWalletAccountRequest : ApiRequest
    {
        public int OrderID { get; set; }
        public decimal MaxAmount { get; set; }
        /// <summary>
        /// A plain int copied from IWallet.WalletTypeID. It is not the AccountWalletType slot used
        /// by the on-file request.
        /// </summary>
        public int WalletType { get; set; }
        public string WalletAccount { get; set; }
    }

    /// <summary>
    /// Charges the wallet on file in the slot WalletAccountType.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public partial class ChargeWalletAccountOnFileRequest : ApiRequest
    {
        public int OrderID { get; set; }
        public decimal MaxAmount { get; set; }
        /// <summary>
        /// Secondary only when the wallet's Type is WalletType.Secondary; any other type maps to
        /// Primary (0).
        /// </summary>
        public AccountWalletType WalletAccountType { get; set; }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class ChargeWalletAccountResponse : ApiResponse
    {
        public int PaymentID { get; set; }
        public decimal Amount { get; set; }
        public string DisplayNumber { get; set; }
    }

    #endregion

    #region Transactions

    /// <summary>
    /// Several requests run as one unit, in order: if any fails, none takes effect and the answer's
    /// Result is Failure with that request's errors.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class TransactionalRequest : ApiRequest
    {
        /// <summary>
        /// Requests run in list order, so a payment with OrderID 0 must come after its
        /// CreateOrderRequest. XmlSerializer writes only the types listed here, so a new request
        /// type added to the list needs its own XmlArrayItem, or serializing fails with an
        /// InvalidOperationException.
        /// </summary>
        [XmlArray("TransactionRequests")]
        [XmlArrayItem(typeof(UpdateCustomerRequest), ElementName = "UpdateCustomerRequest")]
        [XmlArrayItem(typeof(SetCustomerSiteRequest), ElementName = "SetCustomerSiteRequest")]
        [XmlArrayItem(typeof(SetAccountCreditCardTokenRequest), ElementName = "SetAccountCreditCardTokenRequest")]
        [XmlArrayItem(typeof(SetAccountCheckingRequest), ElementName = "SetAccountCheckingRequest")]
        [XmlArrayItem(typeof(SetAccountDirectDepositRequest), ElementName = "SetAccountDirectDepositRequest")]
        [XmlArrayItem(typeof(SetAccountWalletRequest), ElementName = "SetAccountWalletRequest")]
        [XmlArrayItem(typeof(CreateOrderRequest), ElementName = "CreateOrderRequest")]
        [XmlArrayItem(typeof(CreateAutoOrderRequest), ElementName = "CreateAutoOrderRequest")]
        [XmlArrayItem(typeof(ChangeOrderStatusRequest), ElementName = "ChangeOrderStatusRequest")]
        [XmlArrayItem(typeof(ChargeCreditCardTokenRequest), ElementName = "ChargeCreditCardTokenRequest")]
        [XmlArrayItem(typeof(ChargeCreditCardTokenOnFileRequest), ElementName = "ChargeCreditCardTokenOnFileRequest")]
        [XmlArrayItem(typeof(DebitBankAccountRequest), ElementName = "DebitBankAccountRequest")]
        [XmlArrayItem(typeof(DebitBankAccountOnFileRequest), ElementName = "DebitBankAccountOnFileRequest")]
        [XmlArrayItem(typeof(ChargeWalletAccountRequest), ElementName = "ChargeWalletAccountRequest")]
        [XmlArrayItem(typeof(ChargeWalletAccountOnFileRequest), ElementName = "ChargeWalletAccountOnFileRequest")]
        public List<ApiRequest> TransactionRequests { get; set; }

        public TransactionalRequest()
        {
            // Starts empty so callers can Add requests straight away.
            TransactionRequests = new List<ApiRequest>();
        }
    }

    /// <summary>
    /// The answers of a TransactionalRequest's requests, in the same order.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class ProcessTransactionResponse : ApiResponse
    {
        /// <summary>
        /// One SetAccountResponse element covers all the SetAccount requests, and
        /// ChargeCreditCardResponse answers both card requests. A caller matches answers to
        /// requests by position and casts each to the expected type.
        /// </summary>
        [XmlArray("TransactionResponses")]
        [XmlArrayItem(typeof(UpdateCustomerResponse), ElementName = "UpdateCustomerResponse")]
        [XmlArrayItem(typeof(SetCustomerSiteResponse), ElementName = "SetCustomerSiteResponse")]
        [XmlArrayItem(typeof(SetAccountResponse), ElementName = "SetAccountResponse")]
        [XmlArrayItem(typeof(CreateOrderResponse), ElementName = "CreateOrderResponse")]
        [XmlArrayItem(typeof(CreateAutoOrderResponse), ElementName = "CreateAutoOrderResponse")]
        [XmlArrayItem(typeof(ChangeOrderStatusResponse), ElementName = "ChangeOrderStatusResponse")]
        [XmlArrayItem(typeof(ChargeCreditCardResponse), ElementName = "ChargeCreditCardResponse")]
        [XmlArrayItem(typeof(DebitBankAccountResponse), ElementName = "DebitBankAccountResponse")]
        [XmlArrayItem(typeof(ChargeWalletAccountResponse), ElementName = "ChargeWalletAccountResponse")]
        public ApiResponse[] TransactionResponses { get; set; }

        public ProcessTransactionResponse()
        {
            // Starts empty, so the array can be read without a null check when the answer carries
            // no responses.
            TransactionResponses = new ApiResponse[0];
        }
    }

    #endregion
}
