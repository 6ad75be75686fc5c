/*
 * Checks sign-in, the restarts that follow it, the side menu and the dashboard by driving the app
 * through the harness's text commands and reading App's static state and local store. Tests start
 * either on the sign-in page with AppHarness.Start or already signed in with AppHarness.SignedIn,
 * optionally subscribed, and Restart returns the name of the first page a restarted app shows. The
 * dashboard test recomputes each expected figure from the back office's store and the data
 * service, so the page is checked against the data rather than fixed text.
 */
extern alias backoffice;
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Mobile.Core.Cryptography;
using Mobile.Core.Services.Solnenia;
using Mobile.Stubs.Phone;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mobile.Core.Tests
{
    public class SignInAndMenuTests
    {
        [Fact]
        public void EmptyFieldsGiveTheValidationAlertAndTheButtonWaitsForBoth()
        {
            using (var app = AppHarness.Start())
            {
                // Tapping Password with the username empty raises the username alert first.
                var screen = app.Run("tap Password");
                Assert.Contains("-- alert: Error --", screen);
                Assert.Contains("Please enter a username", screen);
                app.Run("answer OK");

                app.Run("type Username anna");
                screen = app.Run("tap Password");
                Assert.Contains("Please enter a password", screen);
                // With only a username, the password alert appears and SIGN IN stays disabled
                // until both fields are filled.
                Assert.Contains("[SIGN IN] (disabled)", screen);
                app.Run("answer OK");

                screen = app.Run("type Password Sunrise-2024");
                Assert.DoesNotContain("[SIGN IN] (disabled)", screen);
                // Filling both fields enables SIGN IN but signs nobody in.
                Assert.Null(App.Identity);
            }
        }

        [Fact]
        public void RefusedCredentialsGiveAnAlertAndStay()
        {
            using (var app = AppHarness.Start())
            {
                app.Run("type Username anna");
                // This password differs from the one the other tests sign in with, so the back
                // office refuses it.
                app.Run("type Password Sunrise-2025");
                var screen = app.Run("tap SIGN IN");

                Assert.Contains("-- alert: Unable to sign in --", screen);
                Assert.Contains("The username or password is incorrect.", screen);
                // Dismissing the alert leaves the sign-in page in place with no identity set.
                Assert.Contains("== LoginView ==", app.Run("answer OK"));
                Assert.Null(App.Identity);
            }
        }

        [Fact]
        public void ASignInLeftWithoutAnswerGivesTheTimeoutAlert()
        {
            using (var app = AppHarness.Start())
            {
                // A loopback listener on a free port takes connections but never answers, so the
                // sign-in request waits until the app's own timeout.
                var silent = new TcpListener(IPAddress.Loopback, 0);
                silent.Start();
                SolneniaApi.BaseUrl = "https://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port;
                app.Run("type Username anna");
                app.Run("type Password Sunrise-2024");
                app.Run("tap SIGN IN");
                // Up to 40 seconds are allowed for the timeout alert to appear.
                var screen = app.Screen.WaitFor("-- alert:", TimeSpan.FromSeconds(40));
                silent.Stop();

                Assert.Contains("-- alert: Unable to sign in --", screen);
                Assert.Contains("The sign-in request timed out. Please try again.", screen);
                Assert.Null(App.Identity);
            }
        }

        [Theory]
        [InlineData("david", "Preferred-2024", "== Dashboard ==")]
        [InlineData("emma", "Retail-2024", "-- alert: Customer Type-Retail Customer --")]
        [InlineData("grace", "Former-2024", "-- alert: Customer Type-Terminated IBO --")]
        public void TheCustomerTypeDecidesWhoEnters(string username, string password, string expected)
        {
            using (var app = AppHarness.Start())
            {
                app.Run("type Username " + username);
                app.Run("type Password " + password);
                // The privacy question comes only at a first sign-in, so it is answered only when
                // shown.
                if (app.Run("tap SIGN IN").Contains("-- alert: Privacy --"))
                    app.Run("answer Allow");

                Assert.Contains(expected, app.Screen.WaitFor(expected));
                // Expected text starting with "==" is a page; anything else is an alert that sends
                // the customer back to sign-in.
                if (!expected.StartsWith("=="))
                {
                    Assert.Contains("== LoginView ==", app.Run("answer OK"));
                    // Turned away, so not kept for the next start either.
                    Assert.Equal("LoginView", app.Restart());
                }
            }
        }

        [Fact]
        public void TheFirstSignInAsksThePrivacyQuestionOnceAndKeepsTheAnswer()
        {
            using (var app = AppHarness.Start())
            {
                app.Run("type Username anna");
                app.Run("type Password Sunrise-2024");
                Assert.Contains("Allow the app to log your activity", app.Run("tap SIGN IN"));
                // Refusing gives an acknowledgement alert before the dashboard opens.
                Assert.Contains("Activity logging is off.", app.Run("answer Don't allow"));
                Assert.Contains("== Dashboard ==", app.Run("answer OK"));
                // The refusal is stored, and first-launch is cleared both in the settings and in
                // the kept identity's configuration.
                Assert.False(App.Sqlite.AllowActivityLogging);
                Assert.False(App.Sqlite.IsFirstLaunch);
                Assert.False(App.Sqlite.GetIdentity().Configuration.IsFirstLaunch);

                app.Menu("Sign out");
                app.Run("type Username anna");
                app.Run("type Password Sunrise-2024");
                // A second sign-in after sign-out raises no alert, because the answer was kept.
                var screen = app.Run("tap SIGN IN");
                Assert.DoesNotContain("-- alert:", screen);
                Assert.Contains("== Dashboard ==", app.Screen.WaitFor("== Dashboard =="));
            }
        }

        [Fact]
        public void APushMessageTappedBeforeSignInOpensAfterIt()
        {
            using (var app = AppHarness.Start())
            {
                // Sends a push message with action type 0 while the sign-in page is showing.
                app.Run("push {\"Message\":\"Your order shipped\",\"MessageActionType\":0}");
                app.Run("tap Your order shipped");
                // Tapped before sign-in, the message is held in App.QueuedPushIntentMessage.
                Assert.NotNull(App.QueuedPushIntentMessage);

                app.Run("type Username anna");
                app.Run("type Password Sunrise-2024");
                app.Run("tap SIGN IN");
                // Answering the privacy question finishes sign-in, after which the queued message
                // opens and the queue is cleared.
                var screen = app.Run("answer Allow");

                Assert.Contains("== < Push notifications ==", screen);
                Assert.Contains("Your order shipped", screen);
                Assert.Null(App.QueuedPushIntentMessage);
            }
        }

        [Fact]
        public void ARestartWithAKeptIdentityChecksTheSubscriptionFirst()
        {
            using (var app = AppHarness.SignedIn(subscribed: true))
            {
                Assert.True(App.Sqlite.AllowActivityLogging);
                // A kept identity restarts through ReauthenticateView; a subscribed member ends on
                // the dashboard and can still open gated pages.
                Assert.Equal("ReauthenticateView", app.Restart());
                Assert.Contains("== Dashboard ==", app.Screen.WaitFor("== Dashboard =="));
                Assert.Contains("== Commissions ==", app.Menu("Commissions"));
            }
            using (var app = AppHarness.SignedIn())
            {
                // Without a subscription the same restart ends on the sign-in page.
                Assert.Equal("ReauthenticateView", app.Restart());
                Assert.Contains("== LoginView ==", app.Screen.Show());
            }
        }

        [Fact]
        public void SignOutShowsTheSignInPageAndForgetsTheIdentity()
        {
            using (var app = AppHarness.SignedIn())
            {
                Assert.Contains("== LoginView ==", app.Menu("Sign out"));
                Assert.Null(App.Identity);
                // Restart lands on LoginView, so the identity is not kept in storage either.
                Assert.Equal("LoginView", app.Restart());
            }
        }

        [Fact]
        public void TheMenuShowsTheMemberAndItsEntries()
        {
            using (var app = AppHarness.SignedIn())
            {
                var screen = app.Run("menu");
                // The member's name, rank and ID head the list, followed by the page entries in
                // menu order.
                var entries = new[] { "Anna Lindqvist", "Gold", "ID# 1", "Dashboard", "Customer wall", "Commissions", "Rank", "Leads", "Reports", "News",
                    "Events", "Enroll", "Shop", "Orders", "Autoships", "Auto orders", "Calendar", "Point accounts", "Settings", "Sign out" };

                // Matches the whole block: the heading and image, each entry prefixed with "> " on
                // its own line, then the end marker, so order and count both matter.
                Assert.Contains("== Menu ==" + Environment.NewLine + "(image 1)" + Environment.NewLine
                    + string.Join(Environment.NewLine, entries.Select(e => "> " + e)) + Environment.NewLine + "-- end of menu --", screen);
            }
        }

        [Fact]
        public void EveryMenuEntryOpensItsPage()
        {
            using (var app = AppHarness.SignedIn())
            {
                // For an unsubscribed member the gated entries show Subscription Required, while
                // web entries show their addresses.
                var expected = new[]
                {
                    ("Customer wall", "== Customer wall =="), ("Commissions", "== Subscription Required =="),
                    ("Rank", "== Subscription Required =="), ("Dashboard", "== Dashboard =="),
                    ("Leads", "== Subscription Required =="), ("Reports", "== Subscription Required =="),
                    ("News", "== News =="), ("Events", "web: https://backoffice.example/authentication/MobileSilentLogin/?id="),
                    ("Enroll", "web: https://replicated.shop.example/?repid=1"), ("Shop", "== Shop =="),
                    ("Auto orders", "== Auto orders =="), ("Point accounts", "== Point accounts =="),
                    ("Settings", "== < Settings ==")
                };
                foreach (var (entry, page) in expected)
                    Assert.Contains(page, app.Menu(entry));
                // Enroll's web page has Back and Next in its toolbar.
                Assert.Contains("toolbar: [Back] [Next]", app.Menu("Enroll"));
                app.Menu("Commissions");
                // The image on the Subscription Required page opens the subscription site.
                Assert.Contains("web: https://subscriptions.example/", app.Run("tap image 1"));
                app.Menu("Dashboard");
                // The dashboard's Next rank goes through the same gate.
                Assert.Contains("== < Subscription Required ==", app.Run("tap Next rank"));
                Assert.Empty(Platform.Errors);
            }
        }

        [Fact]
        public void ASubscribedMemberOpensTheGatedPages()
        {
            using (var app = AppHarness.SignedIn(subscribed: true))
            {
                Assert.Contains("== Commissions ==", app.Menu("Commissions"));
                Assert.Contains("== Rank ==", app.Menu("Rank"));
                Assert.Contains("== Leads ==", app.Menu("Leads"));
                Assert.Contains("== Reports ==", app.Menu("Reports"));
                app.Menu("Dashboard");
                Assert.Contains("== < Commissions ==", app.Run("tap Current earnings"));
                Assert.Empty(Platform.Errors);
            }
        }

        [Fact]
        public void TheBackOfficePagesCarryTheSignedInCustomersToken()
        {
            using (var app = AppHarness.SignedIn("david", "Preferred-2024"))
            {
                // Each back-office web page must use the silent-login address and end with that
                // page's controller name.
                foreach (var (entry, page) in new[] { ("Shop", "shopping"), ("Events", "events"), ("Auto orders", "autoorders"), ("Point accounts", "ewallet") })
                {
                    var address = Regex.Match(app.Menu(entry), @"web: (\S+)").Groups[1].Value;
                    Assert.StartsWith("https://backoffice.example/authentication/MobileSilentLogin/?id=", address);
                    Assert.EndsWith("&cntrlr=" + page, address);
                    // The id is URL-decoded here before it is parsed.
                    var id = WebUtility.UrlDecode(Regex.Match(address, @"id=([^&]+)").Groups[1].Value);
                    // Customer 12 is the member signed in for this test.
                    Assert.Equal(12, (int)new Token("k3y-for-t3sts-16").Parse<JObject>(id)["customerID"]);
                }
            }
        }

        [Fact]
        public void TheDashboardShowsTheMembersFiguresFromTheBackOffice()
        {
            using (var app = AppHarness.SignedIn())
            {
                var screen = app.Screen.Show();
                var store = app.BackOffice.Store;
                // The current period of type 10; Single throws unless exactly one such period is
                // current.
                var period = store.Rows("Periods").Single(p => (int)p["PeriodTypeID"] == 10 && (bool)p["IsCurrentPeriod"]);
                // The member's volumes for that period type and period.
                var volumes = store.Find("PeriodVolumes", 1, 10, (int)period["PeriodID"]);
                // The next rank is the lowest RankID above the customer's; First throws if the
                // customer already holds the top rank.
                var nextRank = store.Rows("Ranks").Where(r => (int)r["RankID"] > (int)store.Customer(1)["RankID"]).OrderBy(r => (int)r["RankID"]).First();
                // Current earnings are the sum of the totals the data service returns, awaited
                // synchronously.
                var earnings = App.DataService.GetCustomerRealTimeCommissionsAsync(1).GetAwaiter().GetResult().Sum(c => c.Total);
                // The ten downline members with the highest TotalScore in this period, excluding
                // the member, each cut to its name and separator.
                var promotions = store.Rows("DownlinePeriodRankScores")
                    .Where(s => (int)s["TopCustomerID"] == 1 && (int)s["CustomerID"] != 1 && (int)s["PeriodTypeID"] == 10 && (int)s["PeriodID"] == (int)period["PeriodID"])
                    .OrderByDescending(s => (decimal)s["TotalScore"]).Take(10).Select(s => "> " + s["FirstName"] + " " + s["LastName"] + " | ");
                var news = store.Rows("CompanyNewsItems").OrderByDescending(n => (DateTime)n["CreatedDate"]).Select(n => "> " + n["Title"] + " | ");
                var lines = screen.Split(Environment.NewLine);

                Assert.Contains("Welcome back, Anna", lines);
                // At least one message in language 0 must appear as a whole line.
                Assert.Contains(store.Extras["Messages"].Where(m => (int)m["LanguageID"] == 0).Select(m => (string)m["Content"]), lines.Contains);
                Assert.Contains("> " + nextRank["RankDescription"] + " | Next rank", lines);
                // Earnings are written with thousands separators and two decimals in the invariant
                // culture, e.g. 1234.5 gives "$1,234.50".
                Assert.Contains("> $" + earnings.ToString("#,0.00", CultureInfo.InvariantCulture) + " | Current earnings", lines);
                foreach (var (label, volume) in new[] { ("RCV", "Volume8"), ("PQV", "Volume5"), ("PCV", "Volume7"), ("Active", "Volume1") })
                    Assert.Equal(((decimal)volumes[volume]).ToString("N0", CultureInfo.InvariantCulture), lines[Array.IndexOf(lines, label) + 1]);
                // Promotion lines are the ones ending in a parenthesised part; each is cut after
                // its first " | " so names and order can be compared.
                Assert.Equal(promotions, lines.Where(l => l.Contains(" (") && l.EndsWith(")")).Select(l => l.Substring(0, l.IndexOf(" | ") + 3)));
                // Only the five newest news titles appear, newest first.
                Assert.Equal(news.Take(5), lines.Where(l => news.Any(n => l.StartsWith(n))).Select(l => l.Substring(0, l.IndexOf(" | ") + 3)));
            }
        }

        [Fact]
        public void ADashboardThatCannotLoadSaysSo()
        {
            using (var app = AppHarness.SignedIn())
            {
                app.Menu("News");
                // The dashboard is left and its volumes' cache entry dropped before the back
                // office stops, so reopening it has to fetch and fail.
                App.Cache.InvalidateAsync("Volumes_1_10_current").Wait();
                app.BackOffice.Stop();
                var screen = app.Menu("Dashboard");

                // The page itself still opens, with the error alert over it.
                Assert.Contains("== Dashboard ==", screen);
                Assert.Contains("-- alert: Error --", screen);
            }
        }
    }
}
