/*
 * Reads and updates a customer's commissions, periods, reports, avatar, payment methods, direct
 * deposit and daily message through the Solnenia OData contexts and web service, and maps the JSON
 * or response objects into app models. Most reads go through App.Cache with a key built from their
 * arguments and a lifetime that suits the data. On a cache miss a lambda does the fetch, and some
 * methods then rewrite display text on the cached result on every call. Payment methods combine
 * the billing response with a lookup of active auto-orders, and the card and checking setters
 * clear that cached list afterwards. The web-view methods build back-office silent-login pages for
 * the signed-in customer.
 */
using TeltaLor.WebService;
using Mobile.Core.Helpers;
using Mobile.Core.Models;
using Mobile.Core.Models.PaymentMethods;
using Mobile.Core.Resources;
using Mobile.Core.Services.Solnenia;
using Mobile.Core.ViewModels.Reports;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;


namespace Mobile.Core.Services
{
    public partial class TeltaLorService : IDataService
    {
        public async Task<HistoricalCommissionBonus[]> GetCustomerHistoricalCommissionBonusesAsync(int customerID, int commissionRunID)
        {
            // The key holds both IDs, so each customer and commission run is cached on its own for
            // six hours. SelectAllAsync gets a callback that turns each OData response into an
            // array of bonuses.
            var result = await App.Cache.GetAsync(String.Format("HistoricalCommissions_{0}_{1}", customerID, commissionRunID), CacheInterval.Hours(6), async () => {
                var dataRequest = new ODataRequest {
                    Entity = "CommissionBonuses",
                    Where = new ODataFilter("CustomerID == {0} && CommissionRunID == {1}", customerID, commissionRunID),
                };
                return await SolneniaApi.SelectAllAsync(SolneniaApi.OData2(), dataRequest, async (ctx, req) => {
                    var response = await ctx.GetAsync(req);
                    var historicalCommissionBonuses = new List<HistoricalCommissionBonus>();
                    // A failed status or zero records gives an empty array rather than an
                    // exception, so a customer with no bonuses in a run gets an empty result.
                    if (response.Status == ResultStatus.Success && response.RecordCount > 0) {
                        historicalCommissionBonuses.AddRange(response.Json.Select(data => new HistoricalCommissionBonus {
                            CustomerID = (int)data["CustomerID"],
                            CommissionRunID = (int)data["CommissionRunID"],
                            BonusID = (int)data["BonusID"],
                            BonusDescription = (string)data["BonusDescription"],
                            Amount = (decimal)data["Amount"]
                        }));
                    }
                    return historicalCommissionBonuses.ToArray();
                });
            });
            // This runs after the cache returns, so cache hits and fresh fetches alike get their
            // server description replaced by the text FormatBonusDescription picks for the bonus
            // ID.
            foreach (var item in result) {
                item.BonusDescription = FormatBonusDescription(item.BonusID);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Maps a bonus ID to a display string from the Bonuses resources. The enum members are
        /// cast to int so they can be matched against the raw IDs read from OData.
        /// </summary>
        public string FormatBonusDescription(int bonusID)
        {
            switch (bonusID) {
                case (int)Bonus.RetailCustomerProfit:
                    return Bonuses.RetailCustomerProfit;

                case (int)Bonus.FastStart1:
                    return Bonuses.FastStart2;

                case (int)Bonus.Binary1:
                    return Bonuses.BinaryCommission2;

                case (int)Bonus.Lifestyle1:
                    return Bonuses.Lifestyle2;

                case (int)Bonus.Matching1:
                    return Bonuses.Matching2;

                case (int)Bonus.FastStart:
                    return Bonuses.FastStart;

                case (int)Bonus.Binary:
                    return Bonuses.BinaryCommission;

                case (int)Bonus.Matching:
                    return Bonuses.Matching;

                case (int)Bonus.PayLeg:
                    return Bonuses.PayLeg;

                case (int)Bonus.BinaryMatching:
                    return Bonuses.BinaryMatching;

                case (int)Bonus.ColumbiaTaxAdj:
                    return Bonuses.ColumbiaTaxAdj;

                case (int)Bonus.Lifestyle:
                    return Bonuses.Lifestyle;

                // Any ID with no case here, including new server-side bonuses, gets this fixed
                // English text instead of a resource string.
                default:
                    return "No Bonus Translation provided";
            }
        }

        /// <summary>
        /// Reads the full records (dates included) of the periods given by type and ID. The key
        /// names the periods asked for, so each set is cached on its own.
        /// </summary>
        public async Task<Period[]> GetCustomerPeriodsAsync(List<Period> periods)
        {
            // Duplicates are removed and pairs are sorted by type and then by ID, so the same set
            // asked for in any order gives the same cache key. For example, (1,5),(1,3),(1,5)
            // becomes (1,3),(1,5), which gives the key "Periods_1-3_1-5".
            var wanted = periods.Select(c => new { c.PeriodTypeID, c.PeriodID }).Distinct().OrderBy(c => c.PeriodTypeID).ThenBy(c => c.PeriodID).ToList();
            // An empty list returns at once without touching the cache or the server, and it never
            // sends a filter with no clauses.
            if (wanted.Count == 0) return new Period[0];
            var result = await App.Cache.GetAsync(String.Format("Periods_{0}", String.Join("_", wanted.Select(c => c.PeriodTypeID + "-" + c.PeriodID))), CacheInterval.Days(1), async () => {
                var dataRequest = new ODataRequest(rowcount: 0) {
                    Entity = "Periods",
                    Where = String.Join(" or ", wanted.Select(c => new ODataFilter("(PeriodTypeID == {0} && PeriodID == {1})", c.PeriodTypeID, c.PeriodID).Build()))
                };
                var response = await SolneniaApi.OData2().GetAsync(dataRequest);
                // Only the response returned by EnsureSuccess is mapped, with each row going
                // through ToPeriod.
                return EnsureSuccess(response).Select(ToPeriod).ToArray();
            });

            foreach (var item in result) {
                // The description is passed through ClassifyPeriodDescription with the period type
                // after every cache read, the same way bonus descriptions are rewritten above.
                item.PeriodDescription = ClassifyPeriodDescription(item.PeriodDescription, item.PeriodTypeID);
            }
            return result.ToArray();
        }

        public async Task<Period> GetCurrentPeriodAsync(int periodTypeID)
        {
            // A five-minute lifetime, much shorter than the one-day period cache, lets a change of
            // current period show up soon.
            var result = await App.Cache.GetAsync(String.Format("CurrentPeriod_{0}", periodTypeID), CacheInterval.Minutes(5), async () => {
                var dataRequest = new ODataRequest {
                    Entity = "Periods",
                    Where = new ODataFilter("PeriodTypeID == {0} && IsCurrentPeriod == true", periodTypeID)
                };

                var response = await SolneniaApi.OData2().GetAsync(dataRequest);

                // Starting from Period.Empty means a non-success status also returns the empty
                // period instead of throwing.
                var period = Models.Period.Empty;
                if (response.Status == ResultStatus.Success) {
                    // Only the first matching row is used if the server reports more than one
                    // current period for the type.
                    var periodData = response.Json.FirstOrDefault();
                    if (periodData == null) return Period.Empty;
                    period = ToPeriod(periodData);
                }
                return period;
            });
            return result;
        }

        /// <summary>
        /// The explicit JToken casts need every field to be present and convertible to int,
        /// DateTime or bool; a row missing one of them fails the whole mapping.
        /// </summary>
        private static Period ToPeriod(JToken periodData)
        {
            return new Period {
                PeriodID = (int)periodData["PeriodID"],
                PeriodTypeID = (int)periodData["PeriodTypeID"],
                PeriodDescription = (string)periodData["PeriodDescription"],
                StartDate = (DateTime)periodData["StartDate"],
                EndDate = (DateTime)periodData["EndDate"],
                IsCurrentPeriod = (bool)periodData["IsCurrentPeriod"]
            };
        }

        /// <summary>
        /// Reports are not cached and come from the mobile reporting context rather than OData2.
        /// They are ordered oldest first by CreatedDate.
        /// </summary>
        public async Task<List<ReportDefinition>> GetReportsAsync(int reportTypeID)
        {
            var dataRequest = new ODataRequest
            {
                Entity = "Reports",
                Where = new ODataFilter("ReportTypeID == {0}", reportTypeID),
                OrderBy = "CreatedDate asc"
            };

            var response = await SolneniaApi.ODataMobileReportingContext().GetAsync(dataRequest);

            var reports = new List<ReportDefinition>();
            // A failed request gives an empty list, so callers cannot tell it apart from a report
            // type that has no reports.
            if (response.Status == ResultStatus.Success)
            {
                reports.AddRange(response.Json.Select(data => new ReportDefinition
                {
                    ReportId = (Guid)data["ReportID"],
                    Title = (string)data["Title"],
                    Description = (string)data["Description"],
                    Url = (string)data["URL"],
                    ReportTypeId = (int)data["ReportTypeID"],
                    ReportStatusId = (int)data["ReportStatusID"],
                    CreatedDate = (DateTime)data["CreatedDate"]
                }));
            }

            return reports;
        }

        /// <summary>
        /// The explicit interface member forwards to the static method, so interface callers and
        /// static callers share one path to the image service.
        /// </summary>
        Task IDataService.SetDefaultCustomerAvatar(int customerID)
        {
            return SetDefaultCustomerAvatar(customerID);
        }

        public static async Task SetDefaultCustomerAvatar(int customerID)
        {
            await SolneniaApi.ImageService().SetDefaultCustomerAvatar(customerID);
        }

        public static async Task<bool> SetCustomerAvatar(byte[] bytes)
        {
            // The avatar is always set for the signed-in identity's customer ID.
            return await SolneniaApi.ImageService().SetCustomerAvatar(App.Identity.CustomerID, bytes);
        }

        public async Task<IPaymentMethod[]> GetCustomerPaymentMethodsAsync(int customerID)
        {
            var request = new GetCustomerBillingRequest {
                CustomerID = customerID
            };

            // Unlike the other cached reads, no lifetime is passed here. The key
            // "PaymentMethods_{id}" is the same one the card and checking setters invalidate.
            var paymentMethods = await App.Cache.GetAsync(String.Format("PaymentMethods_{0}", customerID), async () => {

                var response = EnsureSuccess(await SolneniaApi.WebService().GetCustomerBillingAsync(request));
                var paymentMethodsList = new List<IPaymentMethod>();
                // Each billing slot is cast to its app model and tagged with its role before
                // filtering, so two cards stay told apart as primary and secondary.
                var primaryCreditCard = (CreditCard)response.PrimaryCreditCard;
                primaryCreditCard.Type = CreditCardType.Primary;
                paymentMethodsList.Add(primaryCreditCard);
                var secondaryCreditCard = (CreditCard)response.SecondaryCreditCard;
                secondaryCreditCard.Type = CreditCardType.Secondary;
                paymentMethodsList.Add(secondaryCreditCard);
                var bankAccount = (BankAccount)response.BankAccount;
                bankAccount.Type = Models.BankAccountType.Primary;
                paymentMethodsList.Add(bankAccount);
                var primaryWallet = (Wallet)response.PrimaryWalletAccount;
                primaryWallet.Type = WalletType.Primary;
                paymentMethodsList.Add(primaryWallet);
                var secondaryWallet = (Wallet)response.SecondaryWalletAccount;
                secondaryWallet.Type = WalletType.Secondary;
                paymentMethodsList.Add(secondaryWallet);

                // Only methods that implement IAutoOrderPaymentMethod can be linked to
                // auto-orders. When there are none, the extra auto-order query is skipped.
                var autoOrderPaymentMethods = paymentMethodsList.OfType<IAutoOrderPaymentMethod>().ToList();
                if (autoOrderPaymentMethods.Count > 0) {
                    var paymentMethodsByAutoOrderType = await GetPaymentMethodsUsedInCustomerAutoOrdersAsync(customerID);
                    foreach (var autoOrders in paymentMethodsByAutoOrderType) {
                        // Auto-order IDs go to the first method whose AutoOrderPaymentType matches
                        // the key. Payment types with no matching method are dropped.
                        var paymentMethod = autoOrderPaymentMethods.FirstOrDefault(c => c.AutoOrderPaymentType == autoOrders.Key);
                        if (paymentMethod != null) {
                            paymentMethod.AutoOrderIDs = autoOrders.Value;
                        }
                    }
                }

                // Incomplete entries are removed last, after tagging and linking, so only
                // filled-in slots reach the caller.
                return paymentMethodsList.Where(c => c.IsComplete).ToArray();
            });

            return paymentMethods;
        }

        public async Task<DirectDeposit> GetAccountDirectDepositAsync(int customerID)
        {
            var request = new GetAccountDirectDepositRequest
            {
                CustomerID = customerID
            };

            // Direct deposit details are fetched on every call without caching and copied field by
            // field into the app model.
            var response = EnsureSuccess(await SolneniaApi.WebService().GetAccountDirectDepositAsync(request));
            return new DirectDeposit
            {
                BankAccountNumberDisplay = response.BankAccountNumberDisplay,
                BankRoutingNumber = response.BankRoutingNumber,
                BankCity = response.BankCity,
                BankName = response.BankName,
                BankAddress = response.BankAddress,
                BankCountry = response.BankCountry,
                BankState = response.BankState,
                BankZip = response.BankZip,
                DepositAccountType = response.DepositAccountType,
                Iban = response.Iban,
                NameOnAccount = response.NameOnAccount,
                SwiftCode = response.SwiftCode,
            };
        }

        public async Task SetAccountDirectDepositAsync(SetAccountDirectDepositRequest request)
        {
            EnsureSuccess(await SolneniaApi.WebService().SetAccountDirectDepositAsync(request));
        }

        public async Task SetAccountCreditCardTokenAsync(SetAccountCreditCardTokenRequest request)
        {
            EnsureSuccess(await SolneniaApi.WebService().SetAccountCreditCardTokenAsync(request));
            // This runs only after EnsureSuccess returns, so the next
            // GetCustomerPaymentMethodsAsync refetches billing data that shows the new card.
            await App.Cache.InvalidateAsync("PaymentMethods_" + request.CustomerID);
        }

        public async Task SetAccountCheckingAsync(SetAccountCheckingRequest request)
        {
            EnsureSuccess(await SolneniaApi.WebService().SetAccountCheckingAsync(request));
            // Same invalidation as for cards, so the saved checking account shows up on the next
            // read.
            await App.Cache.InvalidateAsync("PaymentMethods_" + request.CustomerID);
        }

        private async Task<Dictionary<AutoOrderPaymentType, int[]>> GetPaymentMethodsUsedInCustomerAutoOrdersAsync(int customerID)
        {
            // The dictionary is cached with lists as values and copied into arrays on the way out
            // at the end.
            var result = await App.Cache.GetAsync<Dictionary<AutoOrderPaymentType, List<int>>>(String.Format("PaymentMethodsUsedInCustomerAutoOrders_{0}", customerID),
                async () => {

                    var dataRequest = new ODataRequest {
                        Entity = "AutoOrders",
                        Where = new ODataFilter("CustomerID == {0} && AutoOrderStatusID == 0", customerID),
                        Select = "AutoOrderID, AutoOrderPaymentTypeID", // We don't request all of the fields to keep the request simple.
                    };

                    var response = await SolneniaApi.OData2().GetAsync(dataRequest);

                    var paymentMethodsUsedInAutoOrders = new Dictionary<AutoOrderPaymentType, List<int>>();
                    if (response.Status == ResultStatus.Success) {

                        var autoOrders = response.Json
                            .Select(data => new {
                                AutoOrderID = (int)data["AutoOrderID"],
                                PaymentType = (AutoOrderPaymentType)Enum.Parse(typeof(AutoOrderPaymentType), ((string)data["AutoOrderPaymentTypeID"]))
                            }).ToList();

                        // Groups auto-order IDs by payment type. For example, rows (101,"1"),
                        // (102,"1") and (103,"2") give {1: [101,102], 2: [103]}.
                        foreach (var autoOrder in autoOrders) {

                            if (!paymentMethodsUsedInAutoOrders.ContainsKey(autoOrder.PaymentType)) {
                                paymentMethodsUsedInAutoOrders.Add(autoOrder.PaymentType, new List<int>());
                            }

                            paymentMethodsUsedInAutoOrders[autoOrder.PaymentType].Add(autoOrder.AutoOrderID);

                        }

                    }
                    return paymentMethodsUsedInAutoOrders;
                }
                );
            return result.ToDictionary(entry => entry.Key, entry => entry.Value.ToArray());
        }

        public async Task<string> GetMessageOfTheDayAsync()
        {
            var request = new GetRandomMessageRequest {
                LanguageID = App.Identity.LanguageID
            };

            // This gives the seconds left until the next local midnight. At 18:00 it is 6 hours,
            // or 21600 seconds, so the same random message is shown for the rest of the day.
            int cacheSeconds = (int)DateTime.Now.Date.AddDays(1).Subtract(DateTime.Now).TotalSeconds;
            // The key holds only the customer ID, so each customer keeps one message until the
            // entry expires.
            var result = await App.Cache.GetAsync(String.Format("Message_{0}", App.Identity.CustomerID), CacheInterval.Seconds(cacheSeconds), async () => {
                var response = EnsureSuccess(await SolneniaApi.WebService().GetRandomMessageAsync(request));
                return response.Content;
            });

            return result;
        }

        public WebViewContent GetPointAccountsContent(int customerID)
        {
            // The login token is built from the signed-in identity's customer ID and URL-encoded,
            // because it is put into the query string as the id parameter.
            var token = new Cryptography.SilentLoginToken().Create(App.Identity.CustomerID);
            token = System.Net.WebUtility.UrlEncode(token);
            // The report and cntrlr parameters choose the back-office page, here the e-wallet
            // index shown as point accounts.
            var uri = String.Format("https://backoffice.example/authentication/MobileSilentLogin/?id={0}&report=Index&cntrlr=ewallet", token);
            return new WebViewContent(Labels.PointAccounts, uri, false, false); 
        }

        public WebViewContent GetShoppingContent(int customerID)
        {
            // Same silent-login pattern as point accounts. The token is made fresh on each call
            // and the page opened is the shopping item list.
            var token = new Cryptography.SilentLoginToken().Create(App.Identity.CustomerID);
            token = System.Net.WebUtility.UrlEncode(token);
            var uri = String.Format("https://backoffice.example/authentication/MobileSilentLogin/?id={0}&report=ItemList&cntrlr=shopping", token);
            return new WebViewContent(Labels.Shop, uri, false, false);
        }

        public WebViewContent GetEventsContent(int customerID)
        {
            // Same silent-login pattern, and the page opened is the events calendar.
            var token = new Cryptography.SilentLoginToken().Create(App.Identity.CustomerID);
            token = System.Net.WebUtility.UrlEncode(token);
            var uri = String.Format("https://backoffice.example/authentication/MobileSilentLogin/?id={0}&report=calendar&cntrlr=events", token);
            return new WebViewContent(Labels.Events, uri, false, false);
        }

        public WebViewContent GetAutoOrdersContent(int customerID)
        {
            // Same silent-login pattern, and the page opened is the auto-orders index.
            var token = new Cryptography.SilentLoginToken().Create(App.Identity.CustomerID);
            token = System.Net.WebUtility.UrlEncode(token);
            var uri = String.Format("https://backoffice.example/authentication/MobileSilentLogin/?id={0}&report=Index&cntrlr=autoorders", token);
            return new WebViewContent(Labels.AutoOrders, uri, false, false);
        }
    }
}
