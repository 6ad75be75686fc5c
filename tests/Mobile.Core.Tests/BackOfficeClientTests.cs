using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mobile.Core.Services.Solnenia;
using TeltaLor;
using TeltaLor.WebService;
using Xunit;

namespace Mobile.Core.Tests
{
    /// <summary>The app's own SOAP, OData and cache clients against the back-office stand-in.</summary>
    public class BackOfficeClientTests
    {
        [Fact]
        public async Task AuthenticateCustomerChecksThePassword()
        {
            using (AppHarness.StartBackOffice())
            {
                var good = await SolneniaApi.WebService().AuthenticateCustomerAsync(new AuthenticateCustomerRequest { LoginName = "anna", Password = "Sunrise-2024" });
                // The two passwords differ only in case, so the failure shows that the check is
                // case-sensitive.
                var bad = await SolneniaApi.WebService().AuthenticateCustomerAsync(new AuthenticateCustomerRequest { LoginName = "anna", Password = "sunrise-2024" });

                Assert.Equal(ResultStatus.Success, good.Result.Status);
                Assert.Equal(1, good.CustomerID);
                Assert.Equal("Anna", good.FirstName);
                Assert.Equal(ResultStatus.Failure, bad.Result.Status);
                // A failed sign-in reports customer ID 0.
                Assert.Equal(0, bad.CustomerID);
            }
        }

        [Fact]
        public async Task SoapFaultArrivesAsFailureWithItsLines()
        {
            using (AppHarness.StartBackOffice())
            {
                var credentials = new ApiCredentials { LoginName = "MobileAPI", Password = "wrong", Company = "SampleCompany" };
                // A client built with a wrong API password on the same base URL gets a fault,
                // which arrives as a Failure result with its lines rather than as a thrown
                // exception.
                var service = new SolneniaWebService(credentials) { BaseUrl = SolneniaApi.BaseUrl };

                var response = await service.GetCustomersAsync(new GetCustomersRequest { CustomerID = 1 });

                Assert.Equal(ResultStatus.Failure, response.Result.Status);
                Assert.Equal(2, response.Result.Errors.Length);
                Assert.Equal("Invalid API credentials", response.Result.Errors[0]);
            }
        }

        [Fact]
        public async Task SelectAllPagesThroughFilteredOrderedRows()
        {
            using (AppHarness.StartBackOffice())
            {
                var pages = new List<string>();
                var request = new ODataRequest(rowcount: 2)
                {
                    Entity = "Customers",
                    Where = new ODataFilter("EnrollerID == {0} && CustomerTypeID != {1}", 1, 3),
                    OrderBy = "LastName desc"
                };

                // The callback runs once per page, records the page's URL and maps its rows to
                // last names. SelectAllAsync joins the pages in request order.
                var names = await SolneniaApi.OData2().SelectAllAsync<string>(request, async (ctx, req) =>
                {
                    var page = await ctx.GetAsync(req);
                    pages.Add(page.RequestUrl);
                    return page.Json.Select(c => (string)c["LastName"]);
                });

                Assert.Equal(new[] { "Hall", "Fischer", "Diaz", "Carter" }, names);
                // Two full pages, then an empty one that ends the paging.
                Assert.Equal(3, pages.Count);
                Assert.Contains("$skip=2", pages[1]);
            }
        }

        [Fact]
        public async Task BooleanArgumentIsWrittenAsAnODataLiteral()
        {
            using (AppHarness.StartBackOffice())
            {
                var response = await SolneniaApi.OData2().GetAsync(new ODataRequest
                {
                    Entity = "Periods",
                    Where = new ODataFilter("PeriodTypeID == {0} && IsCurrentPeriod == {1}", 2, true)
                });

                Assert.Equal(ResultStatus.Success, response.Status);
                Assert.Equal(206, (int)response.Json.Single()["PeriodID"]);
            }
        }

        [Fact]
        public async Task CachedReadIsServedUntilItsIntervalOrAnInvalidation()
        {
            using (AppHarness.StartBackOffice())
            {
                var fetches = 0;
                // Each real fetch bumps the counter, so the returned value tells which fetch
                // served a read.
                Func<Task<int[]>> fetch = () => Task.FromResult(new[] { ++fetches });

                var first = await App.Cache.GetAsync("Test_1", CacheInterval.Seconds(1), fetch);
                var again = await App.Cache.GetAsync("Test_1", CacheInterval.Seconds(1), fetch);
                await Task.Delay(1100);
                // After the 1.1 s wait the 1 s interval has run out, so this read fetches again
                // and gets 2.
                var expired = await App.Cache.GetAsync("Test_1", CacheInterval.Seconds(1), fetch);
                // The key is formatted from the pattern and its argument into Test_1, which drops
                // that entry.
                await App.Cache.InvalidateAsync("Test_{0}", 1);
                var invalidated = await App.Cache.GetAsync("Test_1", fetch);
                // Without an interval, the fetched entry is kept. The reads give: first 1, again
                // 1, expired 2, invalidated 3, kept 3.
                var kept = await App.Cache.GetAsync("Test_1", fetch);

                Assert.Equal(new[] { 1, 1, 2, 3, 3 }, new[] { first[0], again[0], expired[0], invalidated[0], kept[0] });
            }
        }
    }
}
