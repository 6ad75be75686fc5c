/*
 * Fetches a customer's downline rank scores, rank progress, commissions and subscriptions from the
 * Solnenia APIs and maps the rows into app models. Each fetch builds an OData or web-service
 * request inside a factory handed to App.Cache.GetAsync, under a key made from the customer ID
 * and, for the downline, the paging values. Cache intervals range from five minutes to one day.
 * After the cached value comes back, display text is rewritten on every call: rank labels by
 * ClassifyRankID, period labels by ClassifyPeriodDescription and bonus labels by
 * FormatBonusDescription. GetCustomerCommissionsAsync merges the historical OData records with the
 * real-time web-service totals and sorts them newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

using TeltaLor;
using TeltaLor.WebService;
using Newtonsoft.Json;
using PCLCrypto;

using Mobile.Core.Helpers;
using Mobile.Core.Models;
using Mobile.Core.Services.Solnenia;
using Mobile.Core.Resources;

namespace Mobile.Core.Services
{
    public partial class TeltaLorService : IDataService
    {
        #region Downlines

        /// <summary>
        /// Returns one page of downline rank scores for the current qualification period, highest
        /// TotalScore first. The filter keeps rows whose TopCustomerID is customerID and drops the
        /// row for App.Identity.CustomerID, the signed-in identity, not the customerID argument.
        /// The cache key holds customerID, page and rowcount but not that identity.
        /// </summary>
        public async Task<CustomerRankScore[]> GetDownlineRankScores(int customerID, int page = 1, int rowcount = 50)
        {
            // Create the cache key
            var cachekey = $"DownlineRankScores_{customerID}_{page}_{rowcount}";
            // Cached for a day. The constructor's page 1 and rowcount 50 are overwritten by the
            // Page and RowCount initializers, so the arguments decide paging; page 2 with rowcount
            // 50 asks for rows 51 to 100. A non-success status gives an empty array, not an
            // exception. RankID is copied into both the item and a new Rank, so every item has a
            // Rank for the loop below.
            var response = await App.Cache.GetAsync<CustomerRankScore[]>(cachekey, CacheInterval.Days(1), async () =>
            {
                // Get our LS date
                var period = await GetCurrentPeriodAsync(PeriodType.QualificationPeriod);

                // Set up our request
                var request = new ODataRequest(page: 1, rowcount: 50)
                {
                    Entity = "DownlinePeriodRankScores",
                    Where = new ODataFilter("TopCustomerID == {0} && PeriodTypeID == {1} && PeriodID == {2} && CustomerID != {3}", customerID, period.PeriodTypeID, period.PeriodID, App.Identity.CustomerID),
                    OrderBy = "TotalScore desc",
                    Page = page,
                    RowCount = rowcount
                };

                // Get our customer Rank scores
                var resp = await SolneniaApi.ODataCustomReportsContext().GetAsync(request);

                // Set up our results
                var results = new List<CustomerRankScore>();

                // Make sure everything is ok
                if (resp.Status == ResultStatus.Success)
                {
                    // Loop through the results
                    results.AddRange(resp.Json.Select(data => new CustomerRankScore()
                    {
                        CustomerID = (int)data["CustomerID"],
                        FirstName = (string)data["FirstName"],
                        LastName = (string)data["LastName"],
                        Company = (string)data["Company"],
                        Phone = (string)data["Phone"],
                        Phone2 = (string)data["Phone2"],
                        MobilePhone = (string)data["MobilePhone"],
                        Email = (string)data["Email"],
                        RankScore = (decimal)data["RankScore"],
                        TotalScore = (decimal)data["TotalScore"],
                        RankID = (int)data["RankID"],
                        Rank = new Rank()
                        {
                            RankID = (int)data["RankID"],
                        }
                    }));
                }

                // Return the array
                return results.ToArray();
            });

            foreach (var item in response)
            {
                // Runs after the cache returns, on each call, so labels always come from
                // ClassifyRankID. This does not depend on anything stored in the cached data.
                item.Rank.RankDescription = ClassifyRankID(item.Rank.RankID);
            }

            // Return the Downline Rank scores
            return response.ToArray();
        }

        #endregion

        #region Ranks & Scores

        /// <summary>
        /// Progress toward each rank is Score divided by that rank's QualificationVolume. For
        /// example, a score of 450 against a volume of 1000 gives 0.45. A zero QualificationVolume
        /// throws DivideByZeroException inside the cache factory.
        /// </summary>
        public async Task<CustomerRankProgress[]> GetCustomerRanksProgress(int customerID)
        {
            // Create the cache key
            var cachekey = $"CustomerRanksProgress_{customerID}";
            // Cached for five minutes. The filter pins one customer and the current qualification
            // period. Select trims each row to the fields the mapping reads, and only one page of
            // at most 50 rows is requested.
            var response = await App.Cache.GetAsync<CustomerRankProgress[]>(cachekey, CacheInterval.Minutes(5), async () =>
            {
                // Get our LS date
                var period = await GetCurrentPeriodAsync(PeriodType.QualificationPeriod);

                // Set up our request
                var request = new ODataRequest(page: 1, rowcount: 50)
                {
                    Entity = "PeriodRankScores",
                    Expand = "PaidRank",
                    Where = new ODataFilter("CustomerID == {0} && PeriodTypeID == {1} && PeriodID == {2}", customerID, period.PeriodTypeID, period.PeriodID),
                    Select = "CustomerID, PaidRankID, PaidRank.RankDescription, PaidRank.QualificationVolume, Score",
                };

                // Get the response
                var resp = await SolneniaApi.OData2().GetAsync(request);

                // Set up our results
                var results = new List<CustomerRankProgress>();

                // Make sure everything is ok
                if (resp.Status == ResultStatus.Success)
                {
                    // Loop through the results
                    results.AddRange(resp.Json.Select(data => new CustomerRankProgress()
                    {
                        CustomerID = (int)data["CustomerID"],
                        RankID = (int)data["PaidRankID"],
                        RankDescription = (string)data["PaidRank"]["RankDescription"],
                        Progress = (decimal)data["Score"] / (decimal)data["PaidRank"]["QualificationVolume"],
                    }));
                }

                // Return our ranks
                return results.ToArray();
            });

            foreach (var item in response)
            {
                // The text read from PaidRank.RankDescription is replaced here on every call, so
                // the server's description never reaches the caller.
                item.RankDescription = ClassifyRankID(item.RankID);
            }

            // Return our ranks
            return response.ToArray();
        }

        /// <summary>
        /// Ignores customerID and fetches or caches nothing. It returns a fixed set of 14 entries
        /// for customer 10042, with RankIDs 1 to 14 in order, placeholder descriptions and preset
        /// Progress values.
        /// </summary>
        public async Task<CustomerRankProgress[]> TestCustomerRanksProgress(int customerID)
        {
            return new List<CustomerRankProgress>()
            {
                new CustomerRankProgress()
                {
                    CustomerID = 10042,
                    RankID = 1,
                    RankDescription = "Desc1",
                    Progress = 100.0000m,
                },

                new CustomerRankProgress()
                {
                    CustomerID = 10042,
                    RankID = 2,
                    RankDescription = "Desc2",
                    Progress = 60.0000m,
                },

                new CustomerRankProgress()
                {
                    CustomerID = 10042,
                    RankID = 3,
                    RankDescription = "Desc3",
                    Progress = 60.0000m,
                },

                new CustomerRankProgress()
                {
                    CustomerID = 10042,
                    RankID = 4,
                    RankDescription = "Desc4",
                    Progress = 56.8889m,
                },

                new CustomerRankProgress()
                {
                    CustomerID = 10042,
                    RankID = 5,
                    RankDescription = "Desc5",
                    Progress = 48.2857m,
                },

                new CustomerRankProgress()
                {
                    CustomerID = 10042,
                    RankID = 6,
                    RankDescription = "Desc6",
                    Progress = 45.0286m,
                },

                new CustomerRankProgress()
                {
                    CustomerID = 10042,
                    RankID = 7,
                    RankDescription = "Desc7",
                    Progress = 44.3048m,
                },

                new CustomerRankProgress()
                {
                    CustomerID = 10042,
                    RankID = 8,
                    RankDescription = "Desc8",
                    Progress = 43.9429m,
                },

                new CustomerRankProgress()
                {
                    CustomerID = 10042,
                    RankID = 9,
                    RankDescription = "Desc9",
                    Progress = 43.7257m,
                },

                new CustomerRankProgress()
                {
                    CustomerID = 10042,
                    RankID = 10,
                    RankDescription = "Desc10",
                    Progress = 42.8571m,
                },

                new CustomerRankProgress()
                {
                    CustomerID = 10042,
                    RankID = 11,
                    RankDescription = "Desc11",
                    Progress = 42.8571m,
                },

                new CustomerRankProgress()
                {
                    CustomerID = 10042,
                    RankID = 12,
                    RankDescription = "Desc12",
                    Progress = 50.0000m,
                },
                
                new CustomerRankProgress()
                {
                    CustomerID = 10042,
                    RankID = 13,
                    RankDescription = "Desc13",
                    Progress = 25.0000m,
                },

                new CustomerRankProgress()
                {
                    CustomerID = 10042,
                    RankID = 14,
                    RankDescription = "Desc14",
                    Progress = 25.0000m,
                }
            }.ToArray();
        }

        #endregion

        #region Commissions

        /// <summary>
        /// Merges historical and real-time commissions into one array. The two fetches run one
        /// after the other, each through its own cache. The result is sorted by period EndDate,
        /// newest first, and the higher PeriodTypeID comes first when end dates tie.
        /// </summary>
        public async Task<ICommission[]> GetCustomerCommissionsAsync(int customerID)
        {
            var results = new List<ICommission>();

            // Get our list of historical commissions
            var historical = await GetCustomerHistoricalCommissionsAsync(customerID);
            results.AddRange(historical);

            // Get our list of real time commissions
            var realtime = await GetCustomerRealTimeCommissionsAsync(customerID);
            // A real-time commission's Period carries a fetched EndDate only when
            // GetCustomerRealTimeCommissionsAsync matched it to a period record. Otherwise it
            // keeps whatever a new Period holds, and that value decides where it lands in the sort
            // above.
            results.AddRange(realtime);

            // Return the collection of commissions
            return results
                .OrderByDescending(c => c.Period.EndDate)
                .ThenByDescending(c => c.Period.PeriodTypeID)
                .ToArray();
        }

        /// <summary>
        /// Fetches real-time commission totals from the web service and keeps the latest three. It
        /// then swaps in full period records where they can be found and rewrites period and bonus
        /// text for display.
        /// </summary>
        public async Task<RealTimeCommission[]> GetCustomerRealTimeCommissionsAsync(int customerID)
        {
            // Filled only when the fetch returned something, so an empty fetch returns an empty
            // array without calling GetCustomerPeriodsAsync.
            var results = new List<RealTimeCommission>();

            // Create the cache key
            var cachekey = $"RealTimeCommissions_{customerID}";
            // The factory maps each commission with Rank.Default, empty volumes and a Period
            // holding only type, ID and description; the response passes through EnsureSuccess
            // first. It orders by PeriodID descending and keeps three, so PeriodIDs 40, 41, 42 and
            // 43 yield 43, 42 and 41. EndDate is not set by this mapping, so the tiebreak compares
            // whatever a new Period holds. The result is cached for five minutes.
            var realtimeCommissions = await App.Cache.GetAsync(cachekey, CacheInterval.Minutes(5), async () =>
            {
                // Set up our request
                var request = new GetRealTimeCommissionsRequest()
                {
                    CustomerID = customerID
                };

                // Get the response
                var resp = EnsureSuccess(await SolneniaApi.WebService().GetRealTimeCommissionsAsync(request));

                // Return our commissions
                return resp.Commissions.Select(item => new RealTimeCommission()
                {
                    CustomerID = item.CustomerID,
                    CurrencyCode = item.CurrencyCode,
                    Total = item.CommissionTotal,
                    PaidRank = Rank.Default,
                    Volumes = VolumeCollection.Empty,
                    Period = new Period()
                    {
                        PeriodTypeID = item.PeriodType,
                        PeriodID = item.PeriodID,
                        PeriodDescription = item.PeriodDescription,
                    },
                    Bonuses = item.Bonuses.Select(c => new CommissionBonus()
                    {
                        BonusID = c.BonusID,
                        BonusDescription = c.Description,
                        Amount = c.Amount,
                    }).ToArray(),
                })
                .OrderByDescending(c => c.Period.PeriodID)
                .ThenByDescending(c => c.Period.EndDate)
                .Take(3) // We only want the latest ones
                .ToArray();
            });

            // Do we have any commissions? If not, just return what we have
            if (realtimeCommissions.Any())
            {
                // Get our associated periods, then map it onto the items
                var periods = realtimeCommissions
                    .Select(c => c.Period)
                    .ToList();

                // Get our associated periods
                var associatedPeriods = await GetCustomerPeriodsAsync(periods);
                // With no periods returned, every commission keeps its partial period from the web
                // service.
                if (associatedPeriods.Any())
                {
                    foreach (var commission in realtimeCommissions)
                    {
                        // A match needs both PeriodTypeID and PeriodID to agree. FirstOrDefault
                        // takes the first such period, and null means nothing matched.
                        var match = associatedPeriods.FirstOrDefault(c => c.PeriodTypeID == commission.Period.PeriodTypeID
                                                                       && c.PeriodID == commission.Period.PeriodID);
                        if (match != null)
                        {
                            // Replacing the whole Period brings in fields such as EndDate, which
                            // the final sort below relies on.
                            commission.Period = match;
                        }
                    }
                }

                // Drop our commissions into our results
                results.AddRange(realtimeCommissions);
            }

            // Loop through the results and update the descriptions
            foreach (var commission in results)
            {
                // Runs after the cache on every call. The bonus text from the service is discarded
                // and rebuilt from BonusID by FormatBonusDescription. A null PeriodDescription
                // would throw inside ClassifyPeriodDescription.
                commission.Period.PeriodDescription = ClassifyPeriodDescription(commission.Period.PeriodDescription, commission.Period.PeriodTypeID);
                foreach (var bonus in commission.Bonuses)
                    bonus.BonusDescription = FormatBonusDescription(bonus.BonusID);
            }

            // Return the collection
            return results
                .OrderByDescending( c => c.Period.EndDate)
                .ToArray();
        }

        #endregion

        #region Subscriptions

        /// <summary>
        /// Lists a customer's subscriptions, cached for a day under a per-customer key. The cached
        /// IEnumerable is turned into an array on return.
        /// </summary>
        public async Task<Subscription[]> GetCustomerSubscriptionsAsync(int customerID)
        {
            // Create the cache key
            var cachekey = $"CustomerSubscriptions_{customerID}";
            // SelectAllAsync receives the request and a callback that turns one OData response
            // into an array. The callback returns an empty array unless the status is Success and
            // RecordCount is above zero. Each row yields only the SubscriptionID and the
            // description from the expanded Subscription.
            var response = await App.Cache.GetAsync<IEnumerable<Subscription>>(cachekey, CacheInterval.Days(1), async () =>
            {
                // Set up our request
                var request = new ODataRequest(rowcount: 50)
                {
                    Entity = "CustomerSubscriptions",
                    Expand = "Subscription,SubscriptionStatus",
                    Where = new ODataFilter("CustomerID == {0}", customerID),
                };

                // Get our results
                var results = await SolneniaApi.OData2().SelectAllAsync<Subscription>(request, async (ctx, req) =>
                {
                    // Get the response
                    var resp = await ctx.GetAsync(req);

                    // Set up our results
                    var list = new List<Subscription>();

                    // Make sure everything is ok
                    if (resp.Status == ResultStatus.Success && resp.RecordCount > 0)
                    {
                        // Loop through the results
                        list.AddRange(resp.Json.Select(data => new Subscription()
                        {
                            SubscriptionID = (int)data["SubscriptionID"],
                            SubscriptionDescription = (string)data["Subscription"]["SubscriptionDescription"],
                        }));
                    }

                    // Return our list
                    return list.ToArray();
                });
                
                // Return
                return results;
            });

            // Return the subscriptions
            return response.ToArray();
        }
        #endregion

        #region Historical Commissions

        /// <summary>
        /// Fetches a customer's commission records with their paid rank and commission-run period,
        /// cached for six hours. The query orders by the period's end date, newest first, and
        /// ParseHistoricalCommissionPagesAsync maps the responses that SelectAllAsync hands it. The
        /// returned array keeps the cached order.
        /// </summary>
        public async Task<HistoricalCommission[]> GetCustomerHistoricalCommissionsAsync(int customerID)
        {
            // Create the cache key
            var cachekey = $"HistoricalCommissions_{customerID}";
            var commissions = await App.Cache.GetAsync<IEnumerable<HistoricalCommission>>(cachekey, CacheInterval.Hours(6), async () =>
            {
                // Set up our request
                var request = new ODataRequest(rowcount: 50)
                {
                    Entity = "Commissions",
                    Expand = "PaidRank,CommissionRun,CommissionRun.Period",
                    Where = new ODataFilter("CustomerID == {0}", customerID),
                    OrderBy = "CommissionRun.Period.EndDate desc",
                };

                // Get all our commissions, each with its period and paid rank
                return await SolneniaApi.OData2().SelectAllAsync<HistoricalCommission>(request, ParseHistoricalCommissionPagesAsync);
            });

            // Loop through the results and update the descriptions
            foreach (var commission in commissions)
            {
                // As with real-time commissions, the label rewrite runs after the cache on each
                // call and uses the period type stored on the record.
                commission.Period.PeriodDescription = ClassifyPeriodDescription(commission.Period.PeriodDescription, commission.Period.PeriodTypeID);
            }

            // Return the commissions
            return commissions.ToArray();
        }
        /// <summary>
        /// Swaps the English period word in a description for the localized text from Labels.
        /// Replace is ordinal and case-sensitive, so only the exact word changes. With a Monthly
        /// type, "Month 5" becomes Labels.Month followed by " 5", while "month 5" stays unchanged.
        /// A null descrip throws NullReferenceException.
        /// </summary>
        public string ClassifyPeriodDescription(string descrip, int periodType)
        {
            switch (periodType)
            {
                // Monthly is the only type that gets the month label.
                case PeriodType.Monthly:
                    descrip = descrip.Replace("Month", Labels.Month);
                    break;
                default:
                    // Every non-monthly type gets the Week replacement, not only weekly ones. A
                    // description without "Week" comes back unchanged.
                    descrip = descrip.Replace("Week", Labels.Week);
                    break;
            }
            return descrip;
        }
        #endregion

    }
}
