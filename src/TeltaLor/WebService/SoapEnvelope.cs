/*
 * Maps the SOAP 1.1 request and response envelopes onto XmlSerializer types. A request is built as
 * SoapRequest, with a header holding the API credentials and a body holding one ApiRequest. When
 * it is serialized, the runtime type of that request picks which element name from the body's
 * attribute list is written. A response is read into SoapResponse, where the body's child element
 * name picks the concrete ApiResponse type. A body with no listed element, a soap:Fault for
 * example, is skipped, so Response stays null and callers must check it.
 */
using System.Xml.Serialization;

namespace TeltaLor.WebService
{
    /// <summary>
    /// The SOAP 1.1 envelope sent by SolneniaWebService: soap:Envelope with soap:Header holding
    /// ApiAuthentication and soap:Body holding one request element named after the request type
    /// (e.g. &lt;GetCustomersRequest xmlns="http://api.solnenia.com/"&gt;).
    /// </summary>
    [XmlRoot("Envelope", Namespace = XmlNamespaces.Soap)]
    public class SoapRequest
    {
        /// <summary>
        /// Qualified with the SOAP envelope namespace, not the API one, so it sits beside Body
        /// under Envelope.
        /// </summary>
        [XmlElement("Header", Namespace = XmlNamespaces.Soap)]
        public SoapHeader Header { get; set; }

        /// <summary>
        /// Also in the SOAP namespace; the API namespace starts one level down, on the request
        /// element inside it.
        /// </summary>
        [XmlElement("Body", Namespace = XmlNamespaces.Soap)]
        public SoapRequestBody Body { get; set; }
    }

    /// <summary>
    /// Holds only the credentials element; if ApiAuthentication is null, XmlSerializer leaves the
    /// element out of the header.
    /// </summary>
    public class SoapHeader
    {
        /// <summary>
        /// The element name is fixed here rather than taken from the type, so renaming the class
        /// does not change the wire name.
        /// </summary>
        [XmlElement("ApiAuthentication", Namespace = XmlNamespaces.SolneniaApi)]
        public ApiAuthentication ApiAuthentication { get; set; }
    }

    /// <summary>
    /// The API credentials carried in every call's SOAP header.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class ApiAuthentication
    {
        /// <summary>
        /// Written as child elements in declaration order; any null value is left out, so an object
        /// with all three null still writes an empty ApiAuthentication element.
        /// </summary>
        public string LoginName { get; set; }
        public string Password { get; set; }
        public string Company { get; set; }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to build the type, and it cannot
        /// use the credentials one.
        /// </summary>
        public ApiAuthentication()
        {
        }

        /// <summary>
        /// Copies the three values at construction time, so later changes to the credentials object
        /// do not reach this header.
        /// </summary>
        public ApiAuthentication(ICompanyApiCredentials credentials)
        {
            // With null credentials, the three strings stay null and the header carries an empty
            // authentication element, with no exception thrown.
            if (credentials != null)
            {
                LoginName = credentials.LoginName;
                Password = credentials.Password;
                Company = credentials.Company;
            }
        }
    }

    /// <summary>
    /// Wraps the single request element that soap:Body carries.
    /// </summary>
    public class SoapRequestBody
    {
        /// <summary>
        /// Each attribute pairs a concrete request type with its element name, and at serialization
        /// the runtime type of Request selects the pair: a GetCustomersRequest is written as
        /// GetCustomersRequest in the API namespace. A request type not listed here is not known to
        /// the serializer, so every new request class needs its own line. A null Request writes an
        /// empty body.
        /// </summary>
        [XmlElement(typeof(AuthenticateCustomerRequest), ElementName = "AuthenticateCustomerRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(GetCustomersRequest), ElementName = "GetCustomersRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(UpdateCustomerRequest), ElementName = "UpdateCustomerRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(GetCustomerSiteRequest), ElementName = "GetCustomerSiteRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(SetCustomerSiteRequest), ElementName = "SetCustomerSiteRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(GetCustomerBillingRequest), ElementName = "GetCustomerBillingRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(SetAccountCreditCardTokenRequest), ElementName = "SetAccountCreditCardTokenRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(SetAccountCheckingRequest), ElementName = "SetAccountCheckingRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(SetAccountDirectDepositRequest), ElementName = "SetAccountDirectDepositRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(GetAccountDirectDepositRequest), ElementName = "GetAccountDirectDepositRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(SetAccountWalletRequest), ElementName = "SetAccountWalletRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(GetCustomerWallRequest), ElementName = "GetCustomerWallRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(GetSubscriptionRequest), ElementName = "GetSubscriptionRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(CalculateOrderRequest), ElementName = "CalculateOrderRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(CreateOrderRequest), ElementName = "CreateOrderRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(CreateAutoOrderRequest), ElementName = "CreateAutoOrderRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(ChangeOrderStatusRequest), ElementName = "ChangeOrderStatusRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(ChargeCreditCardTokenRequest), ElementName = "ChargeCreditCardTokenRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(ChargeCreditCardTokenOnFileRequest), ElementName = "ChargeCreditCardTokenOnFileRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(DebitBankAccountRequest), ElementName = "DebitBankAccountRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(DebitBankAccountOnFileRequest), ElementName = "DebitBankAccountOnFileRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(ChargeWalletAccountRequest), ElementName = "ChargeWalletAccountRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(ChargeWalletAccountOnFileRequest), ElementName = "ChargeWalletAccountOnFileRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(TransactionalRequest), ElementName = "TransactionalRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(GetCompanyNewsRequest), ElementName = "GetCompanyNewsRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(GetCompanyNewsItemRequest), ElementName = "GetCompanyNewsItemRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(GetVolumesRequest), ElementName = "GetVolumesRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(GetRankQualificationsRequest), ElementName = "GetRankQualificationsRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(GetRealTimeCommissionsRequest), ElementName = "GetRealTimeCommissionsRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(GetRealTimeCommissionDetailRequest), ElementName = "GetRealTimeCommissionDetailRequest", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(GetRandomMessageRequest), ElementName = "GetRandomMessageRequest", Namespace = XmlNamespaces.SolneniaApi)]
        public ApiRequest Request { get; set; }
    }

    /// <summary>
    /// The answer envelope. Body.Response is null when the body holds no known response element,
    /// which is how a soap:Fault arrives.
    /// </summary>
    [XmlRoot("Envelope", Namespace = XmlNamespaces.Soap)]
    public class SoapResponse
    {
        /// <summary>
        /// Only Body is mapped; a soap:Header in the answer is ignored when it is read.
        /// </summary>
        [XmlElement("Body", Namespace = XmlNamespaces.Soap)]
        public SoapResponseBody Body { get; set; }

        /// <summary>
        /// XmlSerializer calls this before reading and assigns only the elements it finds, so an
        /// answer with no Body element still leaves a non-null, empty body.
        /// </summary>
        public SoapResponse()
        {
            // Keeps Body.Response reachable without a null check on Body; Response itself can
            // still be null.
            Body = new SoapResponseBody();
        }
    }

    /// <summary>
    /// Holds whichever one API response element the body carries.
    /// </summary>
    public class SoapResponseBody
    {
        /// <summary>
        /// When reading, the child element's name selects the type: an element named
        /// GetCustomersResponse becomes a GetCustomersResponse. An element not listed here, such as
        /// soap:Fault, is skipped, and Response stays null. This list is shorter than the request
        /// list; a single SetAccountResponse entry covers the names ending in SetAccount.
        /// </summary>
        [XmlElement(typeof(AuthenticateCustomerResponse), ElementName = "AuthenticateCustomerResponse", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(GetCustomersResponse), ElementName = "GetCustomersResponse", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(UpdateCustomerResponse), ElementName = "UpdateCustomerResponse", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(GetCustomerSiteResponse), ElementName = "GetCustomerSiteResponse", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(SetCustomerSiteResponse), ElementName = "SetCustomerSiteResponse", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(GetCustomerBillingResponse), ElementName = "GetCustomerBillingResponse", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(SetAccountResponse), ElementName = "SetAccountResponse", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(GetAccountDirectDepositResponse), ElementName = "GetAccountDirectDepositResponse", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(GetCustomerWallResponse), ElementName = "GetCustomerWallResponse", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(GetSubscriptionResponse), ElementName = "GetSubscriptionResponse", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(CalculateOrderResponse), ElementName = "CalculateOrderResponse", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(CreateOrderResponse), ElementName = "CreateOrderResponse", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(CreateAutoOrderResponse), ElementName = "CreateAutoOrderResponse", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(ChangeOrderStatusResponse), ElementName = "ChangeOrderStatusResponse", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(ChargeCreditCardResponse), ElementName = "ChargeCreditCardResponse", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(DebitBankAccountResponse), ElementName = "DebitBankAccountResponse", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(ChargeWalletAccountResponse), ElementName = "ChargeWalletAccountResponse", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(ProcessTransactionResponse), ElementName = "ProcessTransactionResponse", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(GetCompanyNewsResponse), ElementName = "GetCompanyNewsResponse", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(GetCompanyNewsItemResponse), ElementName = "GetCompanyNewsItemResponse", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(GetVolumesResponse), ElementName = "GetVolumesResponse", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(GetRankQualificationsResponse), ElementName = "GetRankQualificationsResponse", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(GetRealTimeCommissionsResponse), ElementName = "GetRealTimeCommissionsResponse", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(GetRealTimeCommissionDetailResponse), ElementName = "GetRealTimeCommissionDetailResponse", Namespace = XmlNamespaces.SolneniaApi)]
        [XmlElement(typeof(GetRandomMessageResponse), ElementName = "GetRandomMessageResponse", Namespace = XmlNamespaces.SolneniaApi)]
        public ApiResponse Response { get; set; }
    }
}
