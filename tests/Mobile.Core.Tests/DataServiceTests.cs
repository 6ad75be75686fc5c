/*
 * Checks App.DataService against a back office that AppHarness.StartBackOffice starts with seeded
 * data, so every expected ID, price, count and order comes from that seed. Most tests sign in
 * through SignedInAsync and dispose the returned harness with a using block; the sign-in and
 * subscription tests start the back office themselves. Each test calls the service and compares
 * the result with the seed, or writes and reads back to check a round trip. App.Identity,
 * App.Sqlite and App.SolneniaApiConfiguration are static, so the credential test puts the password
 * back before its harness is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mobile.Core.Models;
using Mobile.Core.Services.Solnenia;
using Xunit;

namespace Mobile.Core.Tests
{
    /// <summary>App.DataService (TeltaLorService) against the back-office stand-in's seed.</summary>
    public class DataServiceTests
    {
        /// <summary>
        /// Starts the back office and signs in seeded customer 1. The assert makes a refused
        /// sign-in fail here instead of later on a null App.Identity. The harness is returned so
        /// the caller's using block disposes it.
        /// </summary>
        private static async Task<AppHarness> SignedInAsync()
        {
            var harness = AppHarness.StartBackOffice();
            // LoginAsync wraps its outcome, so the status is read from response.Result.Status.
            var response = await App.DataService.LoginAsync("anna", "Sunrise-2024", CancellationToken.None);
            Assert.Equal(AuthenticationStatus.Authorized, response.Result.Status);
            return harness;
        }

        [Fact]
        public async Task SignInKeepsTheIdentityAndRefusesAWrongPassword()
        {
            // No sign-in yet, so App.Identity starts out empty and the refused attempt can be seen
            // leaving it that way.
            using (AppHarness.StartBackOffice())
            {
                // A wrong password must come back as InvalidCredentials and must not set
                // App.Identity.
                var refused = await App.DataService.LoginAsync("anna", "wrong", CancellationToken.None);
                Assert.Equal(AuthenticationStatus.InvalidCredentials, refused.Result.Status);
                Assert.Null(App.Identity);

                // A successful sign-in fills App.Identity from the back office: customer 1, type
                // IBO, and the market with its culture code.
                await App.DataService.LoginAsync("anna", "Sunrise-2024", CancellationToken.None);
                Assert.Equal(1, App.Identity.CustomerID);
                Assert.Equal(CustomerTypes.IBO, App.Identity.CustomerTypeID);
                Assert.Equal("en-US", App.Identity.Market.CultureCode);
                Assert.True(await App.DataService.IsAuthenticatedAsync());

                // Logging out must clear the identity stored in App.Sqlite as well, and
                // IsAuthenticatedAsync must then report false.
                await App.DataService.LogoutAsync(CancellationToken.None);
                Assert.Null(App.Sqlite.GetIdentity());
                Assert.False(await App.DataService.IsAuthenticatedAsync());
            }
        }

        [Fact]
        public async Task SubscriptionIsActiveOnlyAfterItIsBought()
        {
            // The harness is kept as app so the test can reach app.BackOffice and change the seed.
            using (var app = AppHarness.StartBackOffice())
            {
                // Anna's premium subscription in the seed has expired.
                Assert.False(await App.DataService.CheckSubscriptionStatus(1, 6));
                // The grant is made directly in the back office, so the next check only passes if
                // CheckSubscriptionStatus reads the back office again instead of reusing the false
                // answer it just gave.
                app.BackOffice.GrantSubscription(1, 6);
                Assert.True(await App.DataService.CheckSubscriptionStatus(1, 6));
                // The array overload is true when any listed subscription is active: 7 is not
                // active and 6 is, so { 7, 6 } passes.
                Assert.True(await App.DataService.CheckSubscriptionStatus(1, new[] { 7, 6 }));
                Assert.False(await App.DataService.CheckSubscriptionStatus(1, 7));
            }
        }

        [Fact]
        public async Task ItemsAndCategoriesArePricedForTheMarket()
        {
            using (await SignedInAsync())
            {
                // The market's order configuration supplies the category root for
                // GetItemCategoriesAsync and the pricing context for GetItemAsync.
                var configuration = App.Identity.Market.Configurations.Orders;
                var categories = await App.DataService.GetItemCategoriesAsync(configuration.CategoryID);
                var nutrition = await App.DataService.GetItemSummariesAsync(2);
                var item = await App.DataService.GetItemAsync(201, configuration);

                // Categories must come back in the back office's order, not sorted by name.
                Assert.Equal(new[] { "Nutrition", "Skin Care", "Home", "Packs" }, categories.Select(c => c.WebCategoryDescription));
                Assert.Equal(new[] { "SL-100", "SL-110", "SL-120" }, nutrition.Select(c => c.ItemCode));
                // Prices are those of the signed-in member's market, so the first summary costs
                // 37.95.
                Assert.Equal(37.95m, nutrition[0].Price);
                Assert.Equal("Hydra Renew Serum", item.ItemDescription);
                Assert.Equal(45.5m, item.Price);
            }
        }

        [Fact]
        public async Task OrderOfTwoItemsIsPricedByTheBackOffice()
        {
            using (await SignedInAsync())
            {
                var configuration = App.Identity.Market.Configurations.Orders;
                // Two lines with quantities 1 and 2. Their IDs and codes must match seeded items
                // for the back office to price them.
                var items = new IShoppingCartItem[]
                {
                    new ShoppingCartItem { ItemID = 101, ItemCode = "SL-100", Quantity = 1 },
                    new ShoppingCartItem { ItemID = 102, ItemCode = "SL-110", Quantity = 2 }
                };
                var address = new Address { Address1 = "1450 Canyon Rd", City = "Provo", State = "UT", Zip = "84604", Country = "US" };

                // Pricing is done by the back office for this address, not computed locally.
                var order = await App.DataService.CalculateOrderAsync(configuration, items, address, 1);

                // Each line's price is multiplied by its quantity: 37.95 + 2 × 26.50 = 90.95, and
                // business volume 30 + 2 × 20 = 70.
                Assert.Equal(37.95m + 2 * 26.5m, order.SubTotal);
                Assert.Equal(30 + 2 * 20m, order.BusinessVolumeTotal);
                // The total must equal subtotal plus shipping plus tax, and shipping must be
                // charged for this address.
                Assert.Equal(order.SubTotal + order.ShippingTotal + order.TaxTotal, order.Total);
                Assert.True(order.ShippingTotal > 0);
            }
        }

        [Fact]
        public async Task OrdersAndAutoshipsAreTheCustomersOwn()
        {
            using (await SignedInAsync())
            {
                var orders = await App.DataService.GetCustomerOrderSummariesAsync(1);
                var order = await App.DataService.GetCustomerOrderAsync(1, 1001);
                // Order 1006 belongs to another customer, so asking for it as customer 1 must
                // return null.
                var othersOrder = await App.DataService.GetCustomerOrderAsync(1, 1006);
                var autoships = await App.DataService.GetCustomerAutoOrderSummariesAsync(1);
                var autoship = await App.DataService.GetCustomerAutoOrderAsync(1, 2002);

                // Order summaries come back newest first, IDs 1005 down to 1001.
                Assert.Equal(new[] { 1005, 1004, 1003, 1002, 1001 }, orders.Select(c => c.OrderID));
                Assert.Equal(103.85m, order.SubTotal);
                // The order header's subtotal must equal the sum of its detail lines' PriceTotal.
                Assert.Equal(order.SubTotal, order.Details.Sum(c => c.PriceTotal));
                Assert.Null(othersOrder);
                // The order of autoship summaries is not fixed, so the IDs are sorted before
                // comparing.
                Assert.Equal(new[] { 2001, 2002, 2003 }, autoships.Select(c => c.AutoOrderID).OrderBy(c => c));
                Assert.Equal(new[] { "HM-300", "HM-310" }, autoship.Details.Select(c => c.ItemCode));
                Assert.Equal(8, autoship.FrequencyTypeID);
            }
        }

        [Fact]
        public async Task LeadIsInsertedReadUpdatedAndDeleted()
        {
            using (await SignedInAsync())
            {
                // The back office assigns the lead's Guid, and InsertLeadAsync returns the lead
                // carrying it.
                var lead = await App.DataService.InsertLeadAsync(new Lead { CustomerID = 1, FirstName = "Olga", LastName = "Berg", MobilePhone = "801-555-0100" });
                Assert.NotEqual(Guid.Empty, lead.LeadID);
                Assert.Contains(await App.DataService.GetLeadsAsync(1), c => c.LeadID == lead.LeadID && c.LastName == "Berg");

                // The returned object is changed and sent back. UpdateLeadAsync finds the row by
                // the LeadID from the insert.
                lead.LastName = "Berg-Lund";
                await App.DataService.UpdateLeadAsync(lead);
                Assert.Equal("Berg-Lund", (await App.DataService.GetLeadAsync(lead.LeadID)).LastName);

                // The lead must be gone from customer 1's list after deletion.
                await App.DataService.DeleteLeadAsync(lead);
                Assert.DoesNotContain(await App.DataService.GetLeadsAsync(1), c => c.LeadID == lead.LeadID);
            }
        }

        [Fact]
        public async Task CalendarItemIsInsertedReadUpdatedAndDeleted()
        {
            using (await SignedInAsync())
            {
                // GetCalendarsAsync(1) can return calendars that are not the member's own, so the
                // member's own calendar is picked by CustomerID.
                var calendar = (await App.DataService.GetCalendarsAsync(1)).First(c => c.CustomerID == 1);
                // 10:00 three days from today falls inside the seven-day window read below.
                var start = DateTime.Today.AddDays(3).AddHours(10);
                var item = await App.DataService.InsertCalendarEventAsync(new CalendarItem
                {
                    CustomerID = 1, CalendarID = calendar.CalendarID, Title = "Tasting", StartDate = start, EndDate = start.AddHours(1)
                });
                // The back office assigns a positive integer ID, which the update and delete below
                // depend on.
                Assert.True(item.CalendarItemID > 0);
                var week = await App.DataService.GetCalendarItemsAsync(1, DateTime.Today, DateTime.Today.AddDays(7));
                Assert.Contains(week, c => c.CalendarItemID == item.CalendarItemID && c.Title == "Tasting");
                // The corporate calendar's events are the member's to see too.
                Assert.Contains(week, c => c.Title == "Product Launch Webinar");

                item.Title = "Tasting evening";
                await App.DataService.UpdateCalendarItemAsync(item);
                // Reading the item back by its ID shows the update reached the back office.
                Assert.Equal("Tasting evening", (await App.DataService.GetCalendarItemAsync(item.CalendarItemID)).Title);

                await App.DataService.DeleteEventAsync(item);
                var after = await App.DataService.GetCalendarItemsAsync(1, DateTime.Today, DateTime.Today.AddDays(7));
                // After DeleteEventAsync the item must be missing from the same week.
                Assert.DoesNotContain(after, c => c.CalendarItemID == item.CalendarItemID);
            }
        }

        [Fact]
        public async Task NewsAndWallComeFromTheBackOffice()
        {
            using (await SignedInAsync())
            {
                // Summaries are read before any item is opened, so every item is unread here.
                var news = await App.DataService.GetCompanyNewsSummariesAsync(1);
                // Opening an item marks it read in the back office, and the second summary read
                // shows that.
                var first = await App.DataService.GetCompanyNewsItemAsync(1, news[0].CompanyNewsItemID);
                var read = await App.DataService.GetCompanyNewsSummariesAsync(1);
                // Two wall items are requested, and exactly two come back, newest first, all of
                // customer 1.
                var wall = await App.DataService.GetCustomerWallItemsAsync(1, 2);

                // An item opened once reads as read from then on, the others stay unread.
                Assert.All(news, c => Assert.False(c.IsRead));
                // Only the opened item, which is the first, reads as read; the second stays
                // unread.
                Assert.Equal(new[] { true, false }, read.Take(2).Select(c => c.IsRead));

                Assert.Equal("Hydra Renew Serum is here", news[0].Title);
                Assert.Equal(news[0].Title, first.Title);
                Assert.False(string.IsNullOrEmpty(first.Body));
                Assert.Equal(2, wall.Length);
                Assert.True(wall[0].EntryDate >= wall[1].EntryDate);
                Assert.All(wall, c => Assert.Equal(1, c.CustomerID));
            }
        }

        [Fact]
        public async Task CommissionsCarryTheirPeriods()
        {
            using (await SignedInAsync())
            {
                var historical = await App.DataService.GetCustomerHistoricalCommissionsAsync(1);
                var all = await App.DataService.GetCustomerCommissionsAsync(1);

                Assert.Equal(5, historical.Length);
                Assert.All(historical, c => Assert.NotNull(c.Period.PeriodDescription));
                // One historical commission carries the paid rank with its description filled in,
                // not only a rank ID.
                Assert.Contains(historical, c => c.Total == 360.4m && c.PaidRank.RankDescription == "Gold");
                Assert.All(all, c => Assert.NotEqual(default(DateTime), c.Period.EndDate));
                // Commissions must come back newest period first: their end dates, sorted
                // descending, are the same sequence as returned.
                Assert.Equal(all.Select(c => c.Period.EndDate).OrderByDescending(c => c), all.Select(c => c.Period.EndDate));
            }
        }

        [Fact]
        public async Task CachedReadsKeepTheirPagesAndPeriodsApart()
        {
            using (await SignedInAsync())
            {
                // Two pages of size 2 for customer 1. A result reused from the first call would
                // make the second page share customers with it and fail below.
                var first = await App.DataService.GetDownlineRankScores(1, 1, 2);
                var second = await App.DataService.GetDownlineRankScores(1, 2, 2);
                // Two calls that differ only by period type and ID must each return the single
                // period asked for.
                var weekly = await App.DataService.GetCustomerPeriodsAsync(new List<Period> { new Period { PeriodTypeID = PeriodType.Weekly, PeriodID = 506 } });
                var monthly = await App.DataService.GetCustomerPeriodsAsync(new List<Period> { new Period { PeriodTypeID = PeriodType.Monthly, PeriodID = 205 } });

                Assert.Equal(2, second.Length);
                Assert.Empty(first.Select(c => c.CustomerID).Intersect(second.Select(c => c.CustomerID)));
                Assert.Equal(506, weekly.Single().PeriodID);
                Assert.Equal(205, monthly.Single().PeriodID);
            }
        }

        [Fact]
        public async Task VolumesAndRanksOfTheCurrentPeriod()
        {
            using (await SignedInAsync())
            {
                var ranks = await App.DataService.GetRanksAsync();
                // The monthly volumes belong to current period 206, and the paid rank is read for
                // the same period type.
                var volumes = await App.DataService.GetCustomerVolumesAsync(1, PeriodType.Monthly);
                var paidRank = await App.DataService.GetCustomerPaidRankAsync(1, PeriodType.Monthly);

                // Ranks come back in ascending order, from the lowest rank to the highest.
                Assert.Equal(new[] { "Associate", "Bronze", "Silver", "Gold", "Platinum", "Diamond" }, ranks.Select(c => c.RankDescription));
                Assert.Equal(180m, volumes.Volume5);
                Assert.Equal(60m, volumes.Volume8);
                Assert.Equal(206, volumes.Period.PeriodID);
                Assert.Equal("Gold", paidRank.RankDescription);
            }
        }

        [Fact]
        public async Task FailedSoapCallThrowsInsteadOfReportingSuccess()
        {
            using (await SignedInAsync())
            {
                // The shared API credentials are changed so the back office rejects the next SOAP
                // calls. The finally block puts them back so the rest of the harness run works.
                App.SolneniaApiConfiguration.ApiCredentials.Password = "wrong";
                try
                {
                    // The rejection must surface as an exception carrying the back office's
                    // message, not as a response that looks like success.
                    var error = await Assert.ThrowsAnyAsync<Exception>(() => App.DataService.SetAccountCheckingAsync(new TeltaLor.WebService.SetAccountCheckingRequest { CustomerID = 1 }));
                    Assert.Contains("Invalid API credentials", error.Message);
                    // The real-time commissions read must fail the same way.
                    await Assert.ThrowsAnyAsync<Exception>(() => App.DataService.GetCustomerRealTimeCommissionsAsync(1));
                }
                finally
                {
                    App.SolneniaApiConfiguration.ApiCredentials.Password = AppHarness.ApiPassword;
                }
            }
        }
    }
}
