using System;
using System.Linq;
using Mobile.Stubs.Phone;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace Mobile.Core.Tests
{
    /// <summary>Autoships: the list and detail, building a new autoship, its checkout and complete page.</summary>
    public class AutoshipTests
    {
        /// <summary>Opens Autoships, starts a new autoship and adds Vital Multi and Daily Greens.</summary>
        static void AddTwoItems(AppHarness app)
        {
            // The steps depend on their order: the category page lists products, tapping a price
            // adds that product to the autoship cart, and back returns to the category so the
            // second product can be opened.
            app.Menu("Autoships");
            app.Run("tap Create a new autoship");
            app.Run("tap Nutrition");
            app.Run("tap Vital Multi");
            app.Run("tap $22.75");
            app.Run("back");
            app.Run("tap Daily Greens Superfood");
            app.Run("tap $37.95");
        }

        static JObject[] AutoOrders(AppHarness app, int customerID)
        {
            return app.StoredRows("AutoOrders", r => (int)r["CustomerID"] == customerID);
        }

        [Fact]
        public void ListTheAutoshipsAndOpenOne()
        {
            using (var app = AppHarness.SignedIn())
            {
                var screen = app.Menu("Autoships");
                Assert.Contains("== Auto orders ==", screen);
                Assert.Contains("- Home care refill | Next run date: ", screen);
                Assert.Contains("- Monthly wellness | Next run date: ", screen);
                // A paused autoship is still listed, with a --- placeholder where its next run
                // date would be.
                Assert.Contains("- Skin care (paused) | Next run date: --- | $58.38 (1 item)", screen);

                screen = app.Run("tap Home care refill");
                Assert.Contains("== < Auto order Autoship #2002 ==", screen);
                Assert.Contains("Frequency\nEvery 4 weeks", screen);
                Assert.Contains("Estimated total\n$51.69\n(3 items)", screen);
                Assert.Contains("Citrus Surface Cleaner\nQty: 2\n$23.90", screen);
                Assert.Contains("Payment method\nBank account ending in", screen);
                Assert.Contains("Shipping address\nAnna Lindqvist\n1450 Canyon Rd\nProvo, UT 84604", screen);
            }
        }

        [Fact]
        public void AnAutoshipWithoutADescriptionIsListedByItsFrequency()
        {
            using (var app = AppHarness.SignedIn())
            {
                // The seed row is changed under the same lock that StoredRows takes, and before
                // the list page loads, so the page sees the missing description.
                lock (app.BackOffice.Store.Sync)
                    app.BackOffice.Store.Find("AutoOrders", 2002)["AutoOrderDescription"] = null;

                var screen = app.Menu("Autoships");
                // With no description, the list labels the row from its frequency instead, while
                // the other row keeps its own description.
                Assert.Contains("- Every four weeks Auto order | Next run date: ", screen);
                Assert.Contains("- Monthly wellness | Next run date: ", screen);
                // No error escaped to the platform while the list handled the missing description.
                Assert.Empty(Platform.Errors);
            }
        }

        /// <summary>With the back office gone, each autoship page that loads shows the error alert instead of failing.</summary>
        [Fact]
        public void BackOfficeFailureShowsThePagesAlert()
        {
            using (var app = AppHarness.SignedIn())
            {
                const string LoadFailed = "-- alert: Error --\nSomething went wrong: ";
                AddTwoItems(app);
                app.Run("back");
                app.BackOffice.Stop();
                // A failed page stays on its loading layout: settle no longer than its alert needs.
                app.Screen.SettleTimeout = TimeSpan.FromSeconds(2);

                // Each tap opens a page whose load fails. The alert is answered and back leaves
                // that page before the next one is tried, which is why the back steps come in
                // runs.
                Assert.Contains(LoadFailed, app.Run("tap Omega Balance Softgels"));
                app.Run("answer OK");
                app.Run("back");
                Assert.Contains(LoadFailed, app.Run("tap Cart"));
                app.Run("answer OK");
                app.Run("back");
                app.Run("back");
                Assert.Contains(LoadFailed, app.Run("tap Skin Care"));
                app.Run("answer OK");
                app.Run("back");
                app.Run("back");
                Assert.Contains(LoadFailed, app.Run("tap Home care refill"));
                // The top page's view model must have cleared IsBusy even though its load failed.
                Assert.False(Platform.Invoke(() => ((ViewModels.ViewModel)Platform.DisplayedPages(Application.Current).Last().BindingContext).IsBusy));
                app.Run("answer OK");
                app.Run("back");

                // The autoship list and the shop's categories once their cached copies run out
                // (the drawer opens the list anew only from another page).
                App.Cache.InvalidateMatchingAsync("AutoOrderSummaries_").Wait();
                App.Cache.InvalidateMatchingAsync("ItemCategories_").Wait();
                app.Menu("Dashboard");
                Assert.Contains(LoadFailed, app.Menu("Autoships"));
                app.Run("answer OK");
                // The new autoship's category list fails the same way once its cached copy is
                // gone.
                Assert.Contains(LoadFailed, app.Run("tap Create a new autoship"));
                Assert.Empty(Platform.Errors);
            }
        }

        /// <summary>With the back office gone, the checkout's payment method and address choices show the error alert instead of failing.</summary>
        [Fact]
        public void BackOfficeFailureAtCheckoutShowsTheChoicesAlert()
        {
            using (var app = AppHarness.SignedIn())
            {
                AddTwoItems(app);
                app.Run("tap Cart");
                app.Run("tap PROCEED TO CHECKOUT");
                app.BackOffice.Stop();
                // The methods and addresses on file once their cached copies are dropped.
                App.Cache.InvalidateAsync("PaymentMethods_1").Wait();
                // Both keys carry 1, the seed ID that sign-in gives the default user, so the
                // pickers that follow must fetch.
                App.Cache.InvalidateAsync("Customer_1").Wait();

                Assert.Contains("-- alert: Error --\nLoading list failed", app.Run("tap Payment method"));
                app.Run("answer OK");
                // Back at checkout, its pricing fails too.
                Assert.Contains("-- alert: Error --", app.Run("back"));
                app.Run("answer OK");
                Assert.Contains("-- alert: Error --\nLoading list failed", app.Run("tap Shipping address"));
                Assert.Empty(Platform.Errors);
            }
        }

        [Fact]
        public void BuildAnAutoshipAndFindItAsStored()
        {
            using (var app = AppHarness.SignedIn())
            {
                AddTwoItems(app);
                var screen = app.Run("tap Cart");
                // Two items at one each: 22.75 + 37.95 = 60.70.
                Assert.Contains("2 items\n$60.70", screen);
                app.Run("tap Qty: 1 #2");
                // Answering 2 for the first line's quantity gives 3 items: 2 × 22.75 + 37.95 =
                // 83.45.
                screen = app.Run("answer 2");
                Assert.Contains("3 items\n$83.45", screen);

                screen = app.Run("tap PROCEED TO CHECKOUT");
                Assert.Contains("== < Checkout ==", screen);
                Assert.Contains("Vital Multi\n$22.75 (18 BV)\nQty: 2", screen);

                app.Run("tap Shipping address");
                app.Run("tap PO Box 220");
                screen = app.Run("tap Ship to this address");
                Assert.Contains("> Shipping address | Anna Lindqvist | PO Box 220 | Provo, UT 84603", screen);

                app.Run("tap Payment method");
                app.Run("tap Chase Bank account ending in 9012");
                screen = app.Run("tap Choose payment method");
                Assert.Contains("> Payment method | Bank account ending in 9012", screen);

                var start = DateTime.Today.AddDays(40);
                // The start date is set 40 days ahead and is later compared with the stored row's
                // StartDate.
                app.Run("pick \"date 1\" " + start.ToString("yyyy-MM-dd"));
                screen = app.Run("pick Frequency Every 8 weeks");
                // The totals add up as 83.45 items + 8.95 shipping + 6.05 tax = 98.45, which must
                // also be the stored Total.
                Assert.Contains("Items\n$83.45\nShipping total\n$8.95\nTax total\n$6.05\nOrder total\n$98.45", screen);

                screen = app.Run("tap PLACE ORDER");
                // The new row is the only one for customer 1 with an ID above 2004. Its ID is then
                // looked for on the complete page and on the detail page.
                var stored = Assert.Single(AutoOrders(app, 1), r => (int)r["AutoOrderID"] > 2004);
                var id = (int)stored["AutoOrderID"];
                Assert.Contains("Your autoship is set up!", screen);
                Assert.Contains("Order #" + id, screen);
                Assert.Equal(start, (DateTime)stored["StartDate"]);
                Assert.Equal(10, (int)stored["FrequencyTypeID"]);
                Assert.Equal(3, (int)stored["AutoOrderPaymentTypeID"]);
                Assert.Equal("PO Box 220", (string)stored["Address1"]);
                Assert.Equal(98.45m, (decimal)stored["Total"]);

                // A new autoship starts from an empty cart.
                app.Run("tap Create a new autoship");
                // After placing the order, starting again must give an empty cart, so the placed
                // items don't carry over.
                Assert.Contains("[CART IS EMPTY]", app.Run("tap Cart"));

                screen = app.Menu("Autoships");
                // The list shows the new autoship by its total and its line count: two lines,
                // although there are three units.
                Assert.Contains("| $98.45 (2 items)", screen);
                screen = app.Run("tap $98.45");
                Assert.Contains("== < Auto order Autoship #" + id + " ==", screen);
                Assert.Contains("Frequency\nEvery 8 weeks", screen);
                Assert.Contains("Vital Multi\nQty: 2\n$45.50", screen);
                Assert.Contains("Daily Greens Superfood\nQty: 1\n$37.95", screen);
                Assert.Contains("Payment method\nBank account ending in", screen);
                Assert.Contains("Shipping address\nAnna Lindqvist\nPO Box 220\nProvo, UT 84603", screen);
            }
        }

        [Fact]
        public void AProductOpenedFromTheAutoshipCartAddsToTheAutoshipCart()
        {
            using (var app = AppHarness.SignedIn())
            {
                AddTwoItems(app);
                app.Run("tap Cart");
                app.Run("tap Vital Multi");
                app.Run("tap $22.75");
                var screen = app.Run("tap Cart");
                Assert.Contains("3 items\n$83.45", screen);
                // Adding the same product again raised its line to quantity 2 rather than adding a
                // third line.
                Assert.Contains("[Qty: 2]", screen);

                // The order cart is not touched.
                app.Menu("Orders");
                app.Run("tap Create a new order");
                // A new order cart started afterward shows no items, so the autoship cart and the
                // order cart are kept apart.
                Assert.Contains("0 items", app.Run("tap Cart"));
            }
        }

        [Fact]
        public void WithoutAMethodOnFileANewCardIsSavedAndCharged()
        {
            using (var app = AppHarness.SignedIn("chloe", "Meadow-2024"))
            {
                AddTwoItems(app);
                app.Run("tap Cart");
                var screen = app.Run("tap PROCEED TO CHECKOUT");
                // This customer has no payment method on file, so proceeding opens the payment
                // method page before checkout.
                Assert.Contains("== < Payment method ==", screen);

                app.Run("tap New credit card...");
                app.Run("type \"Credit card name\" Chloe Diaz");
                app.Run("type \"Credit card number\" 4012888888881881");
                app.Run("pick \"Expiration month\" March");
                app.Run("pick \"Expiration year\" 2029");
                screen = app.Run("tap Choose payment method");
                Assert.Contains("== < Checkout ==", screen);
                Assert.Contains("> Payment method | Card ending in 1881", screen);

                var card = app.Stored(s => s.Extras["Billing"]["11"]["PrimaryCreditCard"]);
                Assert.StartsWith("TOK1881", (string)card["CreditCardToken"]);
                Assert.Equal(3, (int)card["ExpirationMonth"]);
                Assert.Equal(2029, (int)card["ExpirationYear"]);

                app.Run("tap PLACE ORDER");
                // No frequency or start date was picked, so the stored row must carry the page's
                // initial values: frequency 3 and today's date. Payment type 1 goes with the new
                // card.
                var stored = Assert.Single(AutoOrders(app, 11));
                Assert.Equal(1, (int)stored["AutoOrderPaymentTypeID"]);
                Assert.Equal(3, (int)stored["FrequencyTypeID"]);
                Assert.Equal(DateTime.Today, (DateTime)stored["StartDate"]);
                // With no description given, the list label falls back to a text beginning
                // "Autoship from".
                Assert.Contains("Autoship from", app.Menu("Autoships"));
            }
        }
    }
}
