using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TeltaLor.WebService;
using Mobile.Core.Markets;
using Mobile.Core.Models;
using Mobile.Core.Services.Solnenia;

namespace Mobile.Core.Services
{
    /// <summary>
    /// Sign-in and sign-out, the purchase check, the customer record and replicated site, and
    /// warming the cache.
    /// </summary>
    public partial class TeltaLorService : IDataService
    {
        /// <summary>
        /// The first line of the fault the back office answers AuthenticateCustomer with when the
        /// login name or password is wrong. Any other failure is a failure of the call itself.
        /// </summary>
        private const string InvalidLoginFault = "Invalid login";

        #region Sign-in

        /// <summary>
        /// Checks the login name and password (SOAP AuthenticateCustomer), reads the customer,
        /// and keeps the signed-in identity (App.Identity, saved on the device). A suspended or
        /// deleted account answers Forbidden; other customer types are Authorized and left to the
        /// login page to turn away. The purchased subscription found here is kept in
        /// Identity.SubscriptionID.
        /// </summary>
        public async Task<LoginResponse> LoginAsync(string username, string password, CancellationToken cancellationToken)
        {
            var response = new LoginResponse();
            try
            {
                var auth = await SolneniaApi.WebService().AuthenticateCustomerAsync(new AuthenticateCustomerRequest
                {
                    LoginName = username,
                    Password = password
                });
                cancellationToken.ThrowIfCancellationRequested();

                if (auth.Result.Status == ResultStatus.Failure)
                {
                    var errors = auth.Result.Errors ?? new string[0];
                    response.Result.Status = errors.FirstOrDefault() == InvalidLoginFault
                        ? AuthenticationStatus.InvalidCredentials
                        : AuthenticationStatus.UnexpectedError;
                    response.Result.Error = ErrorText(errors);
                    return response;
                }

                // Read the record afresh: the cached one may be from another sign-in.
                await App.Cache.InvalidateAsync(CustomerKey(auth.CustomerID));
                var customer = await GetCustomerAsync(auth.CustomerID);
                cancellationToken.ThrowIfCancellationRequested();

                if (customer.CustomerStatusID == CustomerStatuses.Suspended || customer.CustomerStatusID == CustomerStatuses.Deleted)
                {
                    response.Result.Status = AuthenticationStatus.Forbidden;
                    return response;
                }

                var identity = new Identity
                {
                    CustomerID = customer.CustomerID,
                    FirstName = customer.FirstName,
                    LastName = customer.LastName,
                    Company = customer.Company,
                    Email = customer.Email,
                    Phone = customer.Phone,
                    LoginName = customer.LoginName,
                    WebAlias = customer.WebAlias,
                    LanguageID = customer.LanguageID,
                    CurrencyCode = customer.CurrencyCode,
                    AvatarUrl = SolneniaApi.ImageService().GetCustomerAvatarUrl(customer.CustomerID),
                    CustomerTypeID = customer.CustomerTypeID,
                    CustomerStatusID = customer.CustomerStatusID,
                    RankID = customer.RankID,
                    Country = customer.MainAddress.Country,
                    Configuration = new IdentityConfiguration
                    {
                        AllowActivityLogging = App.Sqlite.AllowActivityLogging,
                        IsFirstLaunch = App.Sqlite.IsFirstLaunch
                    }
                };

                try
                {
                    identity.SubscriptionID = await CheckSubscriptionStatus(customer.CustomerID, (int)Constants.Constants.SubscriptionType.StarRating)
                        ? (int)Constants.Constants.SubscriptionType.StarRating
                        : (int)Constants.Constants.SubscriptionType.None;
                }
                catch (Exception ex)
                {
                    // As on reauthentication: the level is unknown, never assumed.
                    App.Logger.Error(ex);
                    identity.SubscriptionID = (int)Constants.Constants.SubscriptionType.UnableToConnect;
                }
                cancellationToken.ThrowIfCancellationRequested();

                // Kept on the phone only once the member enters the app ("Authenticated", App).
                App.Identity = identity;
                App.Logger.SetIdentity();

                response.Identity = identity;
                response.Result.Status = AuthenticationStatus.Authorized;
            }
            catch (OperationCanceledException)
            {
                response.Result.Status = AuthenticationStatus.RequestTimeout;
            }
            catch (WebException ex)
            {
                // The back office could not be reached.
                response.Result.Status = AuthenticationStatus.RequestTimeout;
                response.Result.Error = ex.Message;
            }
            catch (Exception ex)
            {
                response.Result.Status = AuthenticationStatus.UnexpectedError;
                response.Result.Error = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Forgets the signed-in identity on the device and the cached data of that customer.
        /// </summary>
        public async Task LogoutAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var identity = App.Identity;
            App.Identity = null;
            App.Sqlite.ClearIdentity();

            if (identity != null)
            {
                try
                {
                    await InvalidateCustomerDataAsync(identity.CustomerID);
                }
                catch (Exception ex)
                {
                    // The sign-out stands even when the cache can't be cleared.
                    App.Logger.Warn(ex);
                }
            }

            App.Logger.ClearIdentity();
        }

        public Task<bool> IsAuthenticatedAsync()
        {
            return Task.FromResult(App.Identity != null);
        }

        /// <summary>
        /// Drops every cached answer that belongs to one customer.
        /// </summary>
        private static async Task InvalidateCustomerDataAsync(int customerID)
        {
            var exactKeys = new[]
            {
                "Customer_{0}",
                "CustomerSite_{0}",
                "CustomerSubscriptions_{0}",
                "HistoricalCommissions_{0}",
                "RealTimeCommissions_{0}",
                "CustomerRanksProgress_{0}",
                "PaymentMethods_{0}",
                "PaymentMethodsUsedInCustomerAutoOrders_{0}",
                "Message_{0}",
                "CompanyNewsSummaries_{0}",
                "AutoOrderSummaries_{0}",
                "Leads_{0}",
                "Calendars_{0}",
            };
            foreach (var key in exactKeys)
            {
                await App.Cache.InvalidateAsync(key, customerID);
            }

            var keyPrefixes = new[]
            {
                "HistoricalCommissions_{0}_",
                "DownlineRankScores_{0}_",
                "Volumes_{0}_",
                "CustomerWall_{0}_",
                "OrderSummaries_{0}_",
                "Order_{0}_",
                "AutoOrder_{0}_",
                "RankQualifications_{0}_",
                "CalendarItems_{0}_",
                "Lead_",
                "CalendarItem_",
            };
            foreach (var prefix in keyPrefixes)
            {
                await App.Cache.InvalidateMatchingAsync(prefix, customerID);
            }
        }

        #endregion

        #region Subscription check

        /// <summary>
        /// True only when the back office holds the subscription as active for the customer (SOAP
        /// GetSubscription). Read on every call, never cached; a failed call throws rather than
        /// answering.
        /// </summary>
        public Task<bool> CheckSubscriptionStatus(int customerID, int validSubID)
        {
            return CheckSubscriptionStatus(customerID, new[] { validSubID });
        }

        /// <summary>
        /// True when any one of the subscriptions is active for the customer.
        /// </summary>
        public async Task<bool> CheckSubscriptionStatus(int customerID, int[] validSubIDs)
        {
            foreach (var subscriptionID in (validSubIDs ?? new int[0]).Distinct())
            {
                var response = EnsureSuccess(await SolneniaApi.WebService().GetSubscriptionAsync(new GetSubscriptionRequest
                {
                    CustomerID = customerID,
                    SubscriptionID = subscriptionID
                }));

                if (response.Status == SubscriptionStatusType.Active
                    && (response.ExpireDate == null || response.ExpireDate.Value >= DateTime.Today))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Customer

        private static string CustomerKey(int customerID)
        {
            return string.Format("Customer_{0}", customerID);
        }

        /// <summary>
        /// The customer record (OData Customers with its type, status and rank), cached for an
        /// hour under Customer_{id}. The enroller and sponsor are read the same way when asked
        /// for. A customer the back office does not hold throws.
        /// </summary>
        public async Task<Customer> GetCustomerAsync(int customerID, bool includeEnroller = false, bool includeSponsor = false)
        {
            var customer = await App.Cache.GetAsync(CustomerKey(customerID), CacheInterval.Hours(1), async () =>
            {
                var request = new ODataRequest(rowcount: 1)
                {
                    Entity = "Customers",
                    Expand = "CustomerType,CustomerStatus,Rank",
                    Where = new ODataFilter("CustomerID == {0}", customerID),
                };

                var data = EnsureSuccess(await SolneniaApi.OData2().GetAsync(request)).FirstOrDefault();
                if (data == null)
                    throw new InvalidOperationException(string.Format("The back office holds no customer {0}.", customerID));

                return ToCustomer(data);
            });

            if (includeEnroller && customer.EnrollerID.HasValue && customer.EnrollerID.Value > 0)
            {
                customer.Enroller = await GetCustomerAsync(customer.EnrollerID.Value);
            }
            if (includeSponsor && customer.SponsorID.HasValue && customer.SponsorID.Value > 0)
            {
                customer.Sponsor = await GetCustomerAsync(customer.SponsorID.Value);
            }

            return customer;
        }

        private static Customer ToCustomer(JToken data)
        {
            return new Customer
            {
                CustomerID = (int)data["CustomerID"],
                FirstName = (string)data["FirstName"],
                LastName = (string)data["LastName"],
                Company = (string)data["Company"],
                Email = (string)data["Email"],
                Phone = (string)data["Phone"],
                Phone2 = (string)data["Phone2"],
                MobilePhone = (string)data["MobilePhone"],
                LoginName = (string)data["LoginName"],
                WebAlias = (string)data["WebAlias"],
                LanguageID = (int?)data["LanguageID"] ?? 0,
                CurrencyCode = (string)data["CurrencyCode"],
                CreatedDate = (DateTime?)data["CreatedDate"] ?? DateTime.MinValue,
                CustomerTypeID = (int?)data["CustomerTypeID"] ?? 0,
                CustomerType = As<CustomerType>(data["CustomerType"]),
                CustomerStatusID = (int?)data["CustomerStatusID"] ?? 0,
                CustomerStatus = As<CustomerStatus>(data["CustomerStatus"]),
                EnrollerID = (int?)data["EnrollerID"],
                SponsorID = (int?)data["SponsorID"],
                RankID = (int?)data["RankID"] ?? 0,
                Rank = As<Rank>(data["Rank"]) ?? Rank.Default,
                PayableToName = (string)data["PayableToName"],
                PayableTypeID = (int?)data["PayableTypeID"] ?? 0,
                MainAddress = ToAddress(data, "Main", AddressType.Main),
                MailingAddress = ToAddress(data, "Mail", AddressType.Mail),
                OtherAddress = ToAddress(data, "Other", AddressType.Other),
            };
        }

        /// <summary>
        /// One of the customer's address slots, from its fields named with prefix (MainAddress1,
        /// MainCity, ...).
        /// </summary>
        private static Address ToAddress(JToken data, string prefix, AddressType type)
        {
            return new Address
            {
                Type = type,
                Address1 = (string)data[prefix + "Address1"],
                Address2 = (string)data[prefix + "Address2"],
                City = (string)data[prefix + "City"],
                State = (string)data[prefix + "State"],
                Zip = (string)data[prefix + "Zip"],
                Country = (string)data[prefix + "Country"],
            };
        }

        /// <summary>
        /// Saves the customer's fields that are set (SOAP UpdateCustomer) and drops the cached
        /// record, so the next read shows them. A refusal throws with the back office's reason.
        /// </summary>
        public async Task UpdateCustomerAsync(UpdateCustomerRequest request)
        {
            EnsureSuccess(await SolneniaApi.WebService().UpdateCustomerAsync(request));

            await App.Cache.InvalidateAsync(CustomerKey(request.CustomerID));
            // A customer without a site of their own shows their record on it.
            await App.Cache.InvalidateAsync("CustomerSite_{0}", request.CustomerID);
        }

        /// <summary>
        /// The customer's replicated site (SOAP GetCustomerSite), cached for an hour under
        /// CustomerSite_{id}.
        /// </summary>
        public async Task<CustomerSite> GetCustomerSiteAsync(int customerID)
        {
            return await App.Cache.GetAsync(string.Format("CustomerSite_{0}", customerID), CacheInterval.Hours(1), async () =>
            {
                var response = EnsureSuccess(await SolneniaApi.WebService().GetCustomerSiteAsync(new GetCustomerSiteRequest
                {
                    CustomerID = customerID
                }));

                return new CustomerSite
                {
                    CustomerID = response.CustomerID,
                    WebAlias = response.WebAlias,
                    FirstName = response.FirstName,
                    LastName = response.LastName,
                    Company = response.Company,
                    Email = response.Email,
                    Phone = response.Phone,
                    Phone2 = response.Phone2,
                    Fax = response.Fax,
                    Notes = response.Notes1,
                    Address = new Address
                    {
                        Type = AddressType.Main,
                        Address1 = response.Address1,
                        Address2 = response.Address2,
                        City = response.City,
                        State = response.State,
                        Zip = response.Zip,
                        Country = response.Country,
                    },
                };
            });
        }

        #endregion

        #region Precaching

        /// <summary>
        /// Warms the cache with what every customer reads (ranks, countries, the shop's
        /// categories) in the background. Returns at once.
        /// </summary>
        public void PrecacheGlobalData()
        {
            var market = App.Identity != null ? App.Identity.Market : MarketManager.GetMarket(null);
            var categoryID = market.Configurations.Orders.CategoryID;

            Precache(
                () => GetRanksAsync(),
                () => GetCountriesAsync(),
                () => GetItemCategoriesAsync(categoryID));
        }

        /// <summary>
        /// Warms the cache with the signed-in customer's dashboard data in the background. Returns
        /// at once; does nothing when no one is signed in.
        /// </summary>
        public void PrecacheCustomerData()
        {
            var identity = App.Identity;
            if (identity == null)
                return;

            var customerID = identity.CustomerID;
            Precache(
                () => GetCustomerAsync(customerID),
                () => GetCustomerVolumesAsync(customerID, PeriodType.QualificationPeriod),
                () => GetCustomerRealTimeCommissionsAsync(customerID),
                () => GetCompanyNewsSummariesAsync(customerID),
                () => GetCustomerAutoOrderSummariesAsync(customerID),
                () => GetCustomerPaymentMethodsAsync(customerID),
                () => GetLeadsAsync(customerID));
        }

        /// <summary>
        /// Runs the reads one after another on the thread pool. A read that fails is logged and
        /// the next one runs; the screen that needs it reads again.
        /// </summary>
        private static void Precache(params Func<Task>[] reads)
        {
            Task.Run(async () =>
            {
                foreach (var read in reads)
                {
                    try
                    {
                        await read();
                    }
                    catch (Exception ex)
                    {
                        App.Logger.Warn(ex);
                    }
                }
            });
        }

        #endregion
    }
}
