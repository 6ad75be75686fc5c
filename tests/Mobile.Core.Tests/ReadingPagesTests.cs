/*
 * Drives a signed-in app through the harness's text commands and checks the reading pages by
 * matching the text each command returns. The pages covered are the wall's paged list, news items,
 * commission rows and their bonus detail, rank progress, the member's profile, report addresses,
 * and the alert shown once the back office stops. Each test opens its harness in a using block, so
 * it is disposed even when an assertion throws. Rows pulls list entries out of a screen's text.
 * TokenCustomer reads the customer ID back out of a report address so a test can check whom a link
 * signs in.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Mobile.Core.Cryptography;
using Mobile.Core.Views.Reports;
using Mobile.Stubs.Phone;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace Mobile.Core.Tests
{
    /// <summary>
    /// The pages a member reads: customer wall, news, commissions, rank, customer profile, reports.
    /// </summary>
    public class ReadingPagesTests
    {
        /// <summary>
        /// Keeps only the screen lines that begin with two spaces, a dash and a space, and returns
        /// each without that four-character prefix, trimmed; e.g. "  - Shipping update | x" gives
        /// "Shipping update | x". Splitting on '\n' alone leaves any '\r' at a line's end, which
        /// the Trim removes.
        /// </summary>
        static string[] Rows(string screen)
        {
            return screen.Split('\n').Where(l => l.StartsWith("  - ")).Select(l => l.Substring(4).Trim()).ToArray();
        }

        /// <summary>The customer ID inside the silent-login token of a report address.</summary>
        static int TokenCustomer(string url)
        {
            // Takes the first id query parameter, whether it follows ? or &, up to the next &; the
            // value goes to Parse as it stands, without URL-decoding.
            var token = Regex.Match(url, "[?&]id=([^&]+)").Groups[1].Value;
            // Parses the token with a fixed test key into a JObject and casts its customerID field
            // to int; an absent field makes the cast throw rather than yield zero.
            return (int)new Token("k3y-for-t3sts-16").Parse<JObject>(token)["customerID"];
        }

        [Fact]
        public void WallLoadsEveryPageOnceNewestFirst()
        {
            using (var app = AppHarness.SignedIn())
            {
                app.Menu("Customer wall");
                // Waits for the oldest item's text, which is the last row, so the count below is
                // taken only after the second page has arrived; counting earlier would see 25.
                var rows = Rows(app.Screen.WaitFor("Welcome to Solnenia"));

                // anna has 26 wall items: a full page of 25, then one more.
                Assert.Equal(26, rows.Length);
                // Newest first: the promotion leads at index 0 and the welcome item, the oldest,
                // sits at index 25.
                Assert.StartsWith("Chloe Diaz advanced to Bronze.", rows[0]);
                Assert.StartsWith("Welcome to Solnenia, Anna!", rows[25]);
                // Loading the second page must also leave Platform.Errors empty.
                Assert.Empty(Platform.Errors);
            }
        }

        [Fact]
        public void WallEnrolmentOpensTheProfileAndRankEntryTheirRanks()
        {
            using (var app = AppHarness.SignedIn())
            {
                app.Menu("Customer wall");
                // Tapping an enrolment entry opens the profile of the member who joined, not the
                // sponsor's, with that member's rank and ID.
                var profile = app.Run("tap Henry Ito joined Chloe Diaz's team.");
                Assert.Contains("== < Henry Ito ==", profile);
                Assert.Contains("Associate IBO", profile);
                Assert.Contains("ID# 16", profile);

                app.Run("back");
                // A rank entry opens the Rank page for that member instead, with the rank reached
                // starred at 100% and higher ranks showing partial progress.
                var ranks = app.Run("tap Ben Carter advanced to Silver.");
                Assert.Contains("== < Rank ==", ranks);
                // Percentages use P0 in the current culture, so the expected text matches however
                // the culture writes percent; e.g. 0.312m rounds to 31.
                Assert.Contains("Silver | \u2605 " + 1m.ToString("P0"), ranks);
                Assert.Contains("Platinum | " + 0.312m.ToString("P0"), ranks);
            }
        }

        [Fact]
        public void NewsListsNewestFirstAndOpensAnItemAsText()
        {
            using (var app = AppHarness.SignedIn())
            {
                // Menu returns the screen text, so rows come straight from it; the part before the
                // first " | " is the headline.
                var rows = Rows(app.Menu("News"));
                Assert.Equal(new[] { "Hydra Renew Serum is here", "Regional Kick-off registration open", "Shipping update", "New rank recognition" },
                    rows.Select(r => r.Split(" | ")[0]));

                var item = app.Run("tap Shipping update");
                Assert.Contains("Standard ground shipping is now free on orders over $150.", item);
                // No paragraph tag may remain, so the item must be shown as plain text rather than
                // its markup.
                Assert.DoesNotContain("<p>", item);
            }
        }

        [Fact]
        public void CommissionsListNewestFirstAndARowOpensItsBonuses()
        {
            // subscribed: true is needed because unsubscribed members get the Subscription
            // Required page for Commissions.
            using (var app = AppHarness.SignedIn(subscribed: true))
            {
                var rows = Rows(app.Menu("Commissions"));

                // Historical runs (with their paid rank) and the open periods' real-time estimates
                // (no paid rank yet), by period end, newest first.
                Assert.Equal(7, rows.Length);
                // Rows with just two " | " fields are the real-time estimates lacking a paid rank;
                // exactly two are expected.
                Assert.Equal(2, rows.Count(r => r.Split(" | ").Length == 2));
                // Turns each period label into its end date: "Week of D" ends six days after D,
                // and any other label is read as a nine-character prefix and a month start, ending
                // one month later minus a day, on that month's last day.
                var ends = rows.Select(r => r.Split(" | ")[0]).Select(p => p.StartsWith("Week of ")
                    ? DateTime.Parse(p.Substring(8), CultureInfo.InvariantCulture).AddDays(6)
                    : DateTime.Parse(p.Substring(9), CultureInfo.InvariantCulture).AddMonths(1).AddDays(-1)).ToList();
                // Comparing the list with its own descending sort checks the order without fixing
                // any date in the test.
                Assert.Equal(ends.OrderByDescending(d => d), ends);

                // Carriage returns are stripped so the multi-line expectations below hold with
                // '\n' alone on any platform.
                var detail = app.Run("tap $350.20").Replace("\r", "");
                Assert.Contains("Rank\nGold\n", detail);
                // The three bonus lines add up to the tapped total: 188.20 + 150.00 + 12.00 =
                // 350.20.
                Assert.Contains("Matching\n$188.20\nLifestyle\n$150.00\nRetail customer profit\n$12.00\nTotal\n$350.20", detail);
            }
        }

        [Fact]
        public void RankShowsProgressTowardEachRank()
        {
            using (var app = AppHarness.SignedIn(subscribed: true))
            {
                var screen = app.Menu("Rank");
                // Ranks up to the member's own show 100% with a mark, ✓ for Silver and ★ for Gold;
                // higher ranks show only their progress.
                Assert.Contains("Silver | \u2713 " + 1m.ToString("P0"), screen);
                Assert.Contains("Gold | \u2605 " + 1m.ToString("P0"), screen);
                Assert.Contains("Platinum | " + 0.72m.ToString("P0"), screen);
                Assert.Contains("Diamond | " + 0.24m.ToString("P0"), screen);

                // Tapping a rank shows the figures behind its percentage: 3600 / 5000 = 0.72, the
                // 72% on the Platinum row.
                Assert.Contains("Group volume: 3600 / 5000", app.Run("tap Platinum"));
            }
        }

        [Fact]
        public void ProfileFromTheMenuShowsTheSignedInCustomer()
        {
            using (var app = AppHarness.SignedIn())
            {
                // The menu's first entry is the member's own name, and tapping it opens the
                // signed-in customer's profile, ID 1.
                var screen = app.Menu("Anna Lindqvist");
                Assert.Contains("== < Anna Lindqvist ==", screen);
                Assert.Contains("Gold IBO", screen);
                Assert.Contains("ID# 1", screen);
                Assert.Contains("anna@example.com | Email", screen);
                // Address parts are joined by " | " with the field's label last.
                Assert.Contains("1450 Canyon Rd | Provo, UT 84604 | Address", screen);
            }
        }

        [Fact]
        public void ReportsOpenTheirAddressWithTheSilentLoginToken()
        {
            using (var app = AppHarness.SignedIn(subscribed: true))
            {
                app.Menu("Reports");
                var web = app.Run("tap Downline ranks");
                // The report's address is read from the "web:" line the tap puts on screen.
                var url = Regex.Match(web, "web: (\\S+)").Groups[1].Value;
                Assert.StartsWith("https://portal.example/authentication/MobileSilentLogin/?id=", url);
                Assert.Contains("report=DownlineRanksList", url);
                // The token in the address must sign in customer 1, the signed-in member.
                Assert.Equal(1, TokenCustomer(url));

                // Nothing in the app pushes ReportListView yet: it is opened as a caller would.
                Platform.Invoke(() => App.Navigation.PushAsync(new ReportListView()));
                // The list is checked only once its first entry's title is on screen.
                Assert.Contains("Everyone you enrolled, with their rank and volume.", app.Screen.WaitFor("Personally enrolled"));
                app.Run("tap Personally enrolled");
                // Unlike the report above, this one is checked through Platform.OpenedUris, whose
                // last entry is the address the tap opened.
                var opened = Platform.OpenedUris.Last().OriginalString;
                Assert.Contains("report=PersonallyEnrolledList", opened);
                Assert.Equal(1, TokenCustomer(opened));
            }
        }

        [Fact]
        public void BackOfficeFailureShowsThePagesAlert()
        {
            using (var app = AppHarness.SignedIn())
            {
                // From here on requests to the back office fail, so only what is served from a
                // cache still loads.
                app.BackOffice.Stop();

                Assert.Contains("-- alert: Error --\nLoading list failed", app.Menu("Customer wall").Replace("\r", ""));
                // The page on top must not stay busy after its load failed; the IsBusy read runs
                // through Platform.Invoke and its value is handed back to the assertion.
                Assert.False(Platform.Invoke(() => ((ViewModels.ViewModel)Platform.DisplayedPages(Application.Current).Last().BindingContext).IsBusy));
                // The alert is dismissed before the next page is opened.
                app.Run("answer OK");

                // The news headlines are cached from the dashboard; the item itself is not.
                app.Menu("News");
                // Opening the item needs the back office, so the list-style alert appears even for
                // a single item.
                Assert.Contains("-- alert: Error --\nLoading list failed", app.Run("tap Shipping update").Replace("\r", ""));
                // None of these failures may end up in Platform.Errors.
                Assert.Empty(Platform.Errors);
            }
        }
    }
}
