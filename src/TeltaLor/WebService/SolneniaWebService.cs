/*
 * Calls a remote SOAP API. Each public operation wraps its typed request in an envelope that
 * carries credentials, posts it over HTTPS and returns the typed response. Every operation has an
 * async method that forwards to InvokeAsync, and most also have a blocking twin that runs the
 * async one through AsyncHelper.RunSync. InvokeAsync takes the SOAP action from the calling
 * method's name, serializes with SerializeObject, sends the XML and parses the reply with
 * DeserializeXml. Faults and errors met while handling the response come back as a response whose
 * Result is Failure with its error lines, rather than as exceptions. The public BaseUrl field is
 * shared state that InvokeAsync may rewrite to https.
 */
#region Using Statements

using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.CompilerServices;
using Mobile.Core.Helpers;
using Mobile.Core.Services.Solnenia;

#endregion

namespace TeltaLor.WebService
{
    /// <summary>
    /// Instances hold only the credentials and the base URL used by every call; apart from the
    /// rewritten BaseUrl, nothing is kept between calls.
    /// </summary>
    public class SolneniaWebService
    {
        #region Authentication Methods

        /// <summary>
        /// Blocks the caller until the async call finishes. Because the lambda calls
        /// AuthenticateCustomerAsync, InvokeAsync sees "AuthenticateCustomerAsync" as its caller,
        /// and the SOAP action becomes "AuthenticateCustomer".
        /// </summary>
        public AuthenticateCustomerResponse AuthenticateCustomer(AuthenticateCustomerRequest request)
        {
            return AsyncHelper.RunSync(() => AuthenticateCustomerAsync(request));
        }
        public async Task<AuthenticateCustomerResponse> AuthenticateCustomerAsync(AuthenticateCustomerRequest request)
        {
            // The type arguments choose the response class that is parsed or created on failure;
            // the action name is not passed here and comes from CallerMemberName.
            return await InvokeAsync<AuthenticateCustomerRequest, AuthenticateCustomerResponse>(request);
        }
        #endregion

        #region Customer Methods

        public GetCustomersResponse GetCustomers(GetCustomersRequest request)
        {
            return AsyncHelper.RunSync(() => GetCustomersAsync(request));
        }
        /// <summary>
        /// Renaming any of these async methods changes the SOAP action that is sent, since the
        /// action is derived from the method name.
        /// </summary>
        public async Task<GetCustomersResponse> GetCustomersAsync(GetCustomersRequest request)
        {
            return await InvokeAsync<GetCustomersRequest, GetCustomersResponse>(request);
        }

        public UpdateCustomerResponse UpdateCustomer(UpdateCustomerRequest request)
        {
            return AsyncHelper.RunSync(() => UpdateCustomerAsync(request));
        }
        public async Task<UpdateCustomerResponse> UpdateCustomerAsync(UpdateCustomerRequest request)
        {
            return await InvokeAsync<UpdateCustomerRequest, UpdateCustomerResponse>(request);
        }

        public GetCustomerSiteResponse GetCustomerSite(GetCustomerSiteRequest request)
        {
            return AsyncHelper.RunSync(() => GetCustomerSiteAsync(request));
        }
        public async Task<GetCustomerSiteResponse> GetCustomerSiteAsync(GetCustomerSiteRequest request)
        {
            return await InvokeAsync<GetCustomerSiteRequest, GetCustomerSiteResponse>(request);
        }

        public SetCustomerSiteResponse SetCustomerSite(SetCustomerSiteRequest request)
        {
            return AsyncHelper.RunSync(() => SetCustomerSiteAsync(request));
        }
        public async Task<SetCustomerSiteResponse> SetCustomerSiteAsync(SetCustomerSiteRequest request)
        {
            return await InvokeAsync<SetCustomerSiteRequest, SetCustomerSiteResponse>(request);
        }

        public GetCustomerBillingResponse GetCustomerBilling(GetCustomerBillingRequest request)
        {
            return AsyncHelper.RunSync(() => GetCustomerBillingAsync(request));
        }
        public async Task<GetCustomerBillingResponse> GetCustomerBillingAsync(GetCustomerBillingRequest request)
        {
            return await InvokeAsync<GetCustomerBillingRequest, GetCustomerBillingResponse>(request);
        }

        public SetAccountResponse SetAccountCreditCardToken(SetAccountCreditCardTokenRequest request)
        {
            return AsyncHelper.RunSync(() => SetAccountCreditCardTokenAsync(request));
        }
        /// <summary>
        /// SetAccountCreditCardToken, SetAccountChecking, SetAccountDirectDeposit and
        /// SetAccountWallet share SetAccountResponse, but each sends its own action because the
        /// action comes from the method name, not from the types.
        /// </summary>
        public async Task<SetAccountResponse> SetAccountCreditCardTokenAsync(SetAccountCreditCardTokenRequest request)
        {
            return await InvokeAsync<SetAccountCreditCardTokenRequest, SetAccountResponse>(request);
        }

        public SetAccountResponse SetAccountChecking(SetAccountCheckingRequest request)
        {
            return AsyncHelper.RunSync(() => SetAccountCheckingAsync(request));
        }
        public async Task<SetAccountResponse> SetAccountCheckingAsync(SetAccountCheckingRequest request)
        {
            return await InvokeAsync<SetAccountCheckingRequest, SetAccountResponse>(request);
        }

        public SetAccountResponse SetAccountDirectDeposit(SetAccountDirectDepositRequest request)
        {
            return AsyncHelper.RunSync(() => SetAccountDirectDepositAsync(request));
        }
        public async Task<SetAccountResponse> SetAccountDirectDepositAsync(SetAccountDirectDepositRequest request)
        {
            return await InvokeAsync<SetAccountDirectDepositRequest, SetAccountResponse>(request);
        }

        /// <summary>
        /// Async only: this class has no blocking twin for this operation.
        /// </summary>
        public async Task<GetAccountDirectDepositResponse> GetAccountDirectDepositAsync(GetAccountDirectDepositRequest request)
        {
            return await InvokeAsync<GetAccountDirectDepositRequest, GetAccountDirectDepositResponse>(request);
        }

        public SetAccountResponse SetAccountWallet(SetAccountWalletRequest request)
        {
            return AsyncHelper.RunSync(() => SetAccountWalletAsync(request));
        }
        public async Task<SetAccountResponse> SetAccountWalletAsync(SetAccountWalletRequest request)
        {
            return await InvokeAsync<SetAccountWalletRequest, SetAccountResponse>(request);
        }

        public GetCustomerWallResponse GetCustomerWall(GetCustomerWallRequest request)
        {
            return AsyncHelper.RunSync(() => GetCustomerWallAsync(request));
        }
        public async Task<GetCustomerWallResponse> GetCustomerWallAsync(GetCustomerWallRequest request)
        {
            return await InvokeAsync<GetCustomerWallRequest, GetCustomerWallResponse>(request);
        }

        public GetSubscriptionResponse GetSubscription(GetSubscriptionRequest request)
        {
            return AsyncHelper.RunSync(() => GetSubscriptionAsync(request));
        }
        public async Task<GetSubscriptionResponse> GetSubscriptionAsync(GetSubscriptionRequest request)
        {
            return await InvokeAsync<GetSubscriptionRequest, GetSubscriptionResponse>(request);
        }
        #endregion

        #region Orders Methods

        /// <summary>
        /// CalculateOrder and CreateOrder are independent calls; nothing in this class carries a
        /// calculated result into the order request.
        /// </summary>
        public CalculateOrderResponse CalculateOrder(CalculateOrderRequest request)
        {
            return AsyncHelper.RunSync(() => CalculateOrderAsync(request));
        }
        public async Task<CalculateOrderResponse> CalculateOrderAsync(CalculateOrderRequest request)
        {
            return await InvokeAsync<CalculateOrderRequest, CalculateOrderResponse>(request);
        }

        public CreateOrderResponse CreateOrder(CreateOrderRequest request)
        {
            return AsyncHelper.RunSync(() => CreateOrderAsync(request));
        }
        public async Task<CreateOrderResponse> CreateOrderAsync(CreateOrderRequest request)
        {
            return await InvokeAsync<CreateOrderRequest, CreateOrderResponse>(request);
        }

        /// <summary>
        /// Async only, like GetAccountDirectDepositAsync; there is no blocking CreateAutoOrder
        /// here.
        /// </summary>
        public async Task<CreateAutoOrderResponse> CreateAutoOrderAsync(CreateAutoOrderRequest request)
        {
            return await InvokeAsync<CreateAutoOrderRequest, CreateAutoOrderResponse>(request);
        }

        public ChangeOrderStatusResponse ChangeOrderStatus(ChangeOrderStatusRequest request)
        {
            return AsyncHelper.RunSync(() => ChangeOrderStatusAsync(request));
        }
        public async Task<ChangeOrderStatusResponse> ChangeOrderStatusAsync(ChangeOrderStatusRequest request)
        {
            return await InvokeAsync<ChangeOrderStatusRequest, ChangeOrderStatusResponse>(request);
        }
        #endregion

        #region Transaction Methods

        public ChargeCreditCardResponse ChargeCreditCardToken(ChargeCreditCardTokenRequest request)
        {
            return AsyncHelper.RunSync(() => ChargeCreditCardTokenAsync(request));
        }
        /// <summary>
        /// The token and on-file variants share ChargeCreditCardResponse yet send different
        /// actions, "ChargeCreditCardToken" and "ChargeCreditCardTokenOnFile".
        /// </summary>
        public async Task<ChargeCreditCardResponse> ChargeCreditCardTokenAsync(ChargeCreditCardTokenRequest request)
        {
            return await InvokeAsync<ChargeCreditCardTokenRequest, ChargeCreditCardResponse>(request);
        }

        public ChargeCreditCardResponse ChargeCreditCardTokenOnFile(ChargeCreditCardTokenOnFileRequest request)
        {
            return AsyncHelper.RunSync(() => ChargeCreditCardTokenOnFileAsync(request));
        }
        public async Task<ChargeCreditCardResponse> ChargeCreditCardTokenOnFileAsync(ChargeCreditCardTokenOnFileRequest request)
        {
            return await InvokeAsync<ChargeCreditCardTokenOnFileRequest, ChargeCreditCardResponse>(request);
        }

        public DebitBankAccountResponse DebitBankAccount(DebitBankAccountRequest request)
        {
            return AsyncHelper.RunSync(() => DebitBankAccountAsync(request));
        }
        public async Task<DebitBankAccountResponse> DebitBankAccountAsync(DebitBankAccountRequest request)
        {
            return await InvokeAsync<DebitBankAccountRequest, DebitBankAccountResponse>(request);
        }

        public DebitBankAccountResponse DebitBankAccountOnFile(DebitBankAccountOnFileRequest request)
        {
            return AsyncHelper.RunSync(() => DebitBankAccountOnFileAsync(request));
        }
        public async Task<DebitBankAccountResponse> DebitBankAccountOnFileAsync(DebitBankAccountOnFileRequest request)
        {
            return await InvokeAsync<DebitBankAccountOnFileRequest, DebitBankAccountResponse>(request);
        }

        public ChargeWalletAccountResponse ChargeWalletAccount(ChargeWalletAccountRequest request)
        {
            return AsyncHelper.RunSync(() => ChargeWalletAccountAsync(request));
        }
        public async Task<ChargeWalletAccountResponse> ChargeWalletAccountAsync(ChargeWalletAccountRequest request)
        {
            return await InvokeAsync<ChargeWalletAccountRequest, ChargeWalletAccountResponse>(request);
        }

        public ChargeWalletAccountResponse ChargeWalletAccountOnFile(ChargeWalletAccountOnFileRequest request)
        {
            return AsyncHelper.RunSync(() => ChargeWalletAccountOnFileAsync(request));
        }
        public async Task<ChargeWalletAccountResponse> ChargeWalletAccountOnFileAsync(ChargeWalletAccountOnFileRequest request)
        {
            return await InvokeAsync<ChargeWalletAccountOnFileRequest, ChargeWalletAccountResponse>(request);
        }

        public ProcessTransactionResponse ProcessTransaction(TransactionalRequest request)
        {
            return AsyncHelper.RunSync(() => ProcessTransactionAsync(request));
        }
        /// <summary>
        /// Takes the general TransactionalRequest type, so a request of that type, or of a type
        /// derived from it, is sent under the action "ProcessTransaction".
        /// </summary>
        public async Task<ProcessTransactionResponse> ProcessTransactionAsync(TransactionalRequest request)
        {
            return await InvokeAsync<TransactionalRequest, ProcessTransactionResponse>(request);
        }
        #endregion

        #region Corporate Methods

        public GetCompanyNewsResponse GetCompanyNews(GetCompanyNewsRequest request)
        {
            return AsyncHelper.RunSync(() => GetCompanyNewsAsync(request));
        }
        public async Task<GetCompanyNewsResponse> GetCompanyNewsAsync(GetCompanyNewsRequest request)
        {
            return await InvokeAsync<GetCompanyNewsRequest, GetCompanyNewsResponse>(request);
        }

        public GetCompanyNewsItemResponse GetCompanyNewsItem(GetCompanyNewsItemRequest request)
        {
            return AsyncHelper.RunSync(() => GetCompanyNewsItemAsync(request));
        }
        public async Task<GetCompanyNewsItemResponse> GetCompanyNewsItemAsync(GetCompanyNewsItemRequest request)
        {
            return await InvokeAsync<GetCompanyNewsItemRequest, GetCompanyNewsItemResponse>(request);
        }
        #endregion

        #region Commissions

        public GetVolumesResponse GetVolumes(GetVolumesRequest request)
        {
            return AsyncHelper.RunSync(() => GetVolumesAsync(request));
        }
        public async Task<GetVolumesResponse> GetVolumesAsync(GetVolumesRequest request)
        {
            return await InvokeAsync<GetVolumesRequest, GetVolumesResponse>(request);
        }

        public GetRankQualificationsResponse GetRankQualifications(GetRankQualificationsRequest request)
        {
            return AsyncHelper.RunSync(() => GetRankQualificationsAsync(request));
        }
        public async Task<GetRankQualificationsResponse> GetRankQualificationsAsync(GetRankQualificationsRequest request)
        {
            return await InvokeAsync<GetRankQualificationsRequest, GetRankQualificationsResponse>(request);
        }

        public GetRealTimeCommissionsResponse GetRealTimeCommissions(GetRealTimeCommissionsRequest request)
        {
            return AsyncHelper.RunSync(() => GetRealTimeCommissionsAsync(request));
        }
        public async Task<GetRealTimeCommissionsResponse> GetRealTimeCommissionsAsync(GetRealTimeCommissionsRequest request)
        {
            return await InvokeAsync<GetRealTimeCommissionsRequest, GetRealTimeCommissionsResponse>(request);
        }

        public GetRealTimeCommissionDetailResponse GetRealTimeCommissionDetail(GetRealTimeCommissionDetailRequest request)
        {
            return AsyncHelper.RunSync(() => GetRealTimeCommissionDetailAsync(request));
        }
        public async Task<GetRealTimeCommissionDetailResponse> GetRealTimeCommissionDetailAsync(GetRealTimeCommissionDetailRequest request)
        {
            return await InvokeAsync<GetRealTimeCommissionDetailRequest, GetRealTimeCommissionDetailResponse>(request);
        }
        #endregion

        #region Random Message

        /// <summary>
        /// Async only; the action sent is "GetRandomMessage".
        /// </summary>
        public async Task<GetRandomMessageResponse> GetRandomMessageAsync(GetRandomMessageRequest request)
        {
            return await InvokeAsync<GetRandomMessageRequest, GetRandomMessageResponse>(request);
        }
        #endregion

        #region Properties
        
        /// <summary>
        /// Read on each InvokeAsync call to build ApiAuthentication, so setting it affects only
        /// calls made afterwards.
        /// </summary>
        public ICompanyApiCredentials ApiCredentials { get; set; }

        /// <summary>
        /// The base URL of the Solnenia instance you're running, taken from SolneniaApi.BaseUrl when
        /// the client is created
        /// </summary>
        public string BaseUrl = SolneniaApi.BaseUrl;
        #endregion

        #region Constructors

        public SolneniaWebService()
        {
            // Copies the configured credentials at construction; if the configuration later holds
            // a different credentials object, this instance keeps the old one until ApiCredentials
            // is set again.
            this.ApiCredentials = Mobile.Core.App.SolneniaApiConfiguration.ApiCredentials;
        }
        public SolneniaWebService(ICompanyApiCredentials apiCredentials)
        {
            // Stores the given credentials as they are, null included; they are used only when a
            // request envelope is built.
            this.ApiCredentials = apiCredentials;
        }
        #endregion

        /// <summary>
        /// Shared core of every operation. The compiler fills soapActionName with the calling
        /// member's name, and passing it explicitly would override the derived action. TResponse
        /// needs a parameterless constructor so that a failure response can exist even when nothing
        /// was parsed.
        /// </summary>
        private async Task<TResponse> InvokeAsync<TRequest, TResponse>(TRequest request,
                                                                       [CallerMemberName] string soapActionName = "")
            where TRequest : ApiRequest
            where TResponse : ApiResponse, new()
        {
            // The envelope pairs an authentication header, built fresh from ApiCredentials, with
            // the typed request in the body.
            var soapRequest = new SoapRequest()
            {
                Header = new SoapHeader()
                {
                    ApiAuthentication = new ApiAuthentication(this.ApiCredentials)
                },
                Body = new SoapRequestBody()
                {
                    Request = request
                }
            };

            // Serialization runs outside the try block, so any error here reaches the caller as an
            // exception.
            var soapXml = SerializeObject(soapRequest);
            // Rewrites the shared field itself, replacing every "http:" in it. After the first
            // call, BaseUrl holds the https form for this instance and for any code that reads it.
            if (BaseUrl.Contains("http:"))
            {
                BaseUrl = BaseUrl.Replace("http:", "https:");
            }
            // The endpoint is the base URL followed by the fixed path /3.0/SolneniaApi.asmx.
            var webRequest = (HttpWebRequest)WebRequest.Create(BaseUrl + "/3.0/SolneniaApi.asmx");
            webRequest.Method = "POST";
            webRequest.ContentType = "text/xml; charset=utf-8";
            // The action header turns the scheme back to http: and appends the action. For
            // GetCustomersAsync the value is the base URL in its http: form plus "/GetCustomers",
            // wrapped in double quotes. Replace removes every "Async" in the name, not only a
            // trailing one.
            webRequest.Headers["SOAPAction"] = "\"" + BaseUrl.Replace("https:", "http:") + "/" + soapActionName.Replace("Async", "") + "\"";
            // Authentication travels in the SOAP header, not as HTTP credentials.
            webRequest.UseDefaultCredentials = false;
            // The UTF-8 bytes match the charset declared in ContentType.
            var bytes = Encoding.UTF8.GetBytes(soapXml);
            // Opening and writing the request stream happen outside the try, so connection errors
            // here reach the caller as exceptions instead of a Failure result.
            using (var requestStream = await webRequest.GetRequestStreamAsync())
            {
                await requestStream.WriteAsync(bytes, 0, bytes.Length);
            }

            var soapResponse = new SoapResponse();
            // This default instance is what gets returned, with Failure set, if anything inside
            // the try throws.
            var response = new TResponse();
            try
            {
                HttpWebResponse httpResponse;
                try
                {
                    httpResponse = await webRequest.GetResponseAsync() as HttpWebResponse;
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    // A non-success status such as a SOAP fault raises WebException, and its
                    // Response still holds the fault body to parse. When there is no response at
                    // all, the WebException itself goes to the outer catch, whose message becomes
                    // the error.
                    httpResponse = (HttpWebResponse)ex.Response;
                }

                // The body is read fully as UTF-8 text because a fault is parsed twice: once by
                // the serializer and again as an XDocument.
                var responseString = string.Empty;
                using (var dataStream = httpResponse.GetResponseStream())
                {
                    responseString = new StreamReader(dataStream, Encoding.UTF8).ReadToEnd();
                }

                // A reply that does not fit SoapResponse throws here, and the serializer's message
                // becomes the error.
                soapResponse = DeserializeXml<SoapResponse>(responseString);
                // A null response in the body is treated as a fault, and the message is taken from
                // the raw XML.
                if (soapResponse.Body.Response == null)
                {
                    var exceptionMessage = "Invalid request";
                    using (var reader = new StringReader(responseString))
                    {
                        // Takes the first child of the root and that element's first child; in a
                        // SOAP envelope these are the body and then the fault. First throws if
                        // either is missing, and that exception's message becomes the error
                        // instead.
                        var exceptionElement = XDocument.Load(reader).Root.Elements().First().Elements().First();
                        if (exceptionElement != null)
                        {
                            // Example: a faultstring of "Bad id\r\nTry again\r\n" loses its
                            // carriage returns and becomes the lines "Bad id" and "Try again", and
                            // the empty last piece is dropped.
                            var faultstringElements = exceptionElement.Elements("faultstring").First().Value.Replace("\r", "").Split('\n').Where(c => !String.IsNullOrEmpty(c)); //Get faultstring element and then split the multi-line value into a list  
                            // The lines are joined with "|" so they travel inside one exception
                            // message and are split back into separate errors in the catch.
                            exceptionMessage = string.Join("|", faultstringElements);
                        }
                    }

                    // Thrown so that a fault takes the same path as every other failure below.
                    throw new Exception(exceptionMessage);
                }

                // If the body holds a different response type, the cast throws
                // InvalidCastException, which also ends in the catch.
                response = (TResponse)soapResponse.Body.Response;
            }
            catch (Exception ex)
            {
                // Sets the error on the default TResponse. Any exception message that contains "|"
                // is split as well, so "A|B" gives the two errors "A" and "B".
                response.Result.Status = ResultStatus.Failure;
                response.Result.Errors = ex.Message.Split('|');
            }

            return response;
        }

        #region Helpers
        
        /// <summary>
        /// Serialize an object into an XML string
        /// </summary>
        /// <param name="obj">The object to be serialized</param>
        /// <returns>The XML string</returns>
        private static string SerializeObject(object obj)
        {
            // Fixed prefixes for the xsi, xsd and soap namespaces, so the envelope uses these
            // names instead of generated ones.
            var ns = new XmlSerializerNamespaces();
            ns.Add("xsi", XmlNamespaces.Xsi);
            ns.Add("xsd", XmlNamespaces.Xsd);
            ns.Add("soap", XmlNamespaces.Soap);

            // The serializer is built from the runtime type of obj, here the SoapRequest envelope.
            var serializer = new XmlSerializer(obj.GetType());
            var writer = new StringWriter();
            // The text is sent as UTF-8, so the declaration a StringWriter would give (utf-16) is
            // left out rather than sent wrong.
            var xmlWriter = XmlWriter.Create(writer, new XmlWriterSettings { OmitXmlDeclaration = true });

            serializer.Serialize(xmlWriter, obj, ns);
            // Removes every Environment.NewLine sequence from the result, including any inside
            // text values of the request.
            return writer.ToString().Replace(Environment.NewLine, "");
        }

        /// <summary>
        /// Deserialize an XML string into an object
        /// </summary>
        /// <typeparam name="T">The type of the object to deserialize to</typeparam>
        /// <param name="xml">The XML to deserialize</param>
        /// <returns>The object</returns>
        private static T DeserializeXml<T>(string xml)
        {
            // A new serializer is created on each call, and T decides which root element the
            // reader expects.
            var serializer = new XmlSerializer(typeof(T));
            var ms = new MemoryStream(Encoding.UTF8.GetBytes(xml));
            // DTDs are refused, so a reply that contains a DOCTYPE throws XmlException, which
            // InvokeAsync turns into a Failure.
            var xmlReader = XmlReader.Create(ms, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit });
            // Throws InvalidOperationException when the XML does not fit T; in InvokeAsync this
            // also becomes a Failure result.
            return (T)serializer.Deserialize(xmlReader);
        }
        #endregion
    }
}
