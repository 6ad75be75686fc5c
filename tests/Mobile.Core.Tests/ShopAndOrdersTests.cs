/*
 * Drives the shop, cart, checkout and order history through the harness's text commands and checks
 * both the screen text and the rows the back office stored. WithTwoItemsInTheCart builds the
 * shared starting cart and AtCheckout carries it on to the checkout page. PlaceOrder notes the
 * customer's highest order ID before tapping PLACE ORDER, so the one new order row can be found
 * afterwards. Rows and SinglePayment read the back office's store directly, so totals, ship
 * method, address and payment type are checked where the order lands and not only on screen. The
 * failure test stops the back office and drops cached entries so each page's load has to reach it.
 */
using System.Collections.Generic;
using System.Linq;
using Mobile.Core.Models;
using Mobile.Stubs.Phone;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace Mobile.Core.Tests
{
    /// <summary>The shop (categories, items, cart), checkout, order complete and the order history.</summary>
    public class ShopAndOrdersTests
    {
        /// <summary>Signs in as anna, opens Orders, starts a new order and adds Vital Multi and Daily Greens.</summary>
        static AppHarness WithTwoItemsInTheCart()
        {
            var app = AppHarness.SignedIn();
            app.Menu("Orders");
            // Creating an order opens the shop's category list.
            app.Run("tap Create a new order");
            app.Run("tap Nutrition");
            app.Run("tap Vital Multi");
            // Tapping the price button adds the item; back returns to the Nutrition list so the
            // second item can be picked from it.
            app.Run("tap $22.75");
            app.Run("back");
            app.Run("tap Daily Greens Superfood");
            app.Run("tap $37.95");
            return app;
        }

        static AppHarness AtCheckout()
        {
            // The cart holds two units worth 22.75 + 37.95 = 60.70 when checkout opens.
            var app = WithTwoItemsInTheCart();
            app.Run("tap Cart");
            app.Run("tap PROCEED TO CHECKOUT");
            return app;
        }

        /// <summary>
        /// Reads the stored rows of one set whose field, read as a nullable int, equals value; a
        /// row without the field gives null, which never equals an int, so it is skipped.
        /// </summary>
        static JObject[] Rows(AppHarness app, string set, string key, int value)
        {
            return app.StoredRows(set, r => (int?)r[key] == value);
        }

        /// <summary>Places the order and answers the order the back office stored with its number, as the complete page shows it.</summary>
        static JObject PlaceOrder(AppHarness app)
        {
            // The customer's highest order ID before placing; Max throws on an empty sequence, so
            // customer 1 must already have an order.
            var before = Rows(app, "Orders", "CustomerID", 1).Max(r => (int)r["OrderID"]);
            var screen = app.Run("tap PLACE ORDER #1");
            // Exactly one order above that ID must appear; Assert.Single fails if the tap stored
            // none or more than one.
            var order = Assert.Single(Rows(app, "Orders", "CustomerID", 1), r => (int)r["OrderID"] > before);
            Assert.Contains("== Order complete ==", screen);
            // The complete page must show the same number the store assigned.
            Assert.Contains("Order #" + order["OrderID"], screen);
            return order;
        }

        /// <summary>Pulls down the order list on screen, as a finger refreshes it.</summary>
        static void PullDownTheOrderList()
        {
            Platform.Invoke(() =>
            {
                // Takes the page on top of the navigation stack, expects its content to be a
                // RelativeLayout holding exactly one ListView, and raises that list's refresh as a
                // pull would; the casts or Single throw if the layout differs.
                var list = ((RelativeLayout)((ContentPage)App.Navigation.NavigationStack.Last()).Content).Children.OfType<ListView>().Single();
                ((IListViewController)list).SendRefreshing();
            });
        }

        static JObject SinglePayment(AppHarness app, JObject order)
        {
            // Each placed order is expected to have exactly one payment row.
            return Assert.Single(Rows(app, "Payments", "OrderID", (int)order["OrderID"]));
        }

        [Fact]
        public void BrowseTheShopAndAddItemsToTheCart()
        {
            var updates = new List<ShoppingCartItem[]>();
            // A private object serves as the subscriber key, so the finally block removes exactly
            // this handler whether or not the test passes.
            var subscriber = new object();
            // Each CartUpdated message appends the item array it carried, so the list records one
            // entry per message.
            MessagingCenter.Subscribe<object, ShoppingCartItem[]>(subscriber, "CartUpdated", (s, items) => updates.Add(items));
            try
            {
                using (var app = AppHarness.SignedIn())
                {
                    app.Menu("Orders");
                    var screen = app.Run("tap Create a new order");
                    Assert.Contains("== < Shop ==", screen);
                    Assert.Contains("- Nutrition", screen);
                    Assert.Contains("- Skin Care", screen);

                    screen = app.Run("tap Nutrition");
                    Assert.Contains("- Omega Balance Softgels", screen);
                    screen = app.Run("tap Vital Multi");
                    Assert.Contains("SKU: SL-120", screen);
                    Assert.Contains("[Added]", app.Run("tap $22.75"));
                    app.Run("back");
                    app.Run("tap Daily Greens Superfood");
                    app.Run("tap $37.95");

                    // Each add saves the cart and tells the pages waiting for it of all its lines.
                    Assert.Equal(2, updates.Count);
                    // The second message carries both lines in the order they were added.
                    Assert.Equal(new[] { "SL-120", "SL-100" }, updates[1].Select(c => c.ItemCode));
                    Assert.All(updates[1], c => Assert.Equal(ShoppingCartItemType.Order, c.Type));

                    screen = app.Run("tap Cart");
                    Assert.Contains("== < Your cart ==", screen);
                    // Two units: 22.75 + 37.95 = 60.70.
                    Assert.Contains("2 items  $60.70", screen);
                    Assert.Contains("> Vital Multi | $22.75 (18 BV)", screen);
                    Assert.Contains("> Daily Greens Superfood | $37.95 (30 BV)", screen);
                }
            }
            finally
            {
                MessagingCenter.Unsubscribe<object, ShoppingCartItem[]>(subscriber, "CartUpdated");
            }
        }

        [Fact]
        public void ChangeAQuantityAndRemoveALineInTheCart()
        {
            using (var app = WithTwoItemsInTheCart())
            {
                app.Run("tap Cart");
                // Setting the Vital Multi quantity to 3 gives 3 x 22.75 + 37.95 = 106.20 over 4
                // units.
                var screen = app.Run("pick \"Vital Multi\" 3");
                Assert.Contains("4 items  $106.20", screen);
                Assert.Contains("Vital Multi: 3", screen);

                // Deleting the second line leaves 3 x 22.75 = 68.25 over 3 units.
                screen = app.Run("tap Delete #2");
                Assert.Contains("3 items  $68.25", screen);
                Assert.DoesNotContain("Daily Greens", screen);

                // The cart is kept: it reads the same when opened again.
                app.Run("back");
                screen = app.Run("tap Cart");
                Assert.Contains("3 items  $68.25", screen);
                Assert.DoesNotContain("Daily Greens", screen);
            }
        }

        [Fact]
        public void CheckOutWithASavedCardAndFindTheOrderInTheHistory()
        {
            using (var app = WithTwoItemsInTheCart())
            {
                app.Run("tap Cart");
                app.Run("pick \"Vital Multi\" 3");
                var screen = app.Run("tap PROCEED TO CHECKOUT");
                Assert.Contains("== < Checkout ==", screen);
                Assert.Contains("> Shipping address | Anna Lindqvist | 1450 Canyon Rd | Provo, UT 84604", screen);
                Assert.Contains("> Ship method | Standard Ground", screen);
                Assert.Contains("> Payment method | Card ending in 1111", screen);
                // Each checkout line shows its unit price and BV, then its quantity.
                Assert.Contains("Vital Multi\n$22.75 (18 BV)\nQty: 3", screen);
                // Priced by the back office: 3 x 22.75 + 37.95, shipping for 4 units, Utah's tax.
                Assert.Contains("Items\n$106.20\nShipping total\n$9.95\nTax total\n$7.70\nOrder total\n$123.85", screen);

                // The stored order carries the screen's total: 106.20 + 9.95 + 7.70 = 123.85.
                var order = PlaceOrder(app);
                Assert.Equal(123.85m, (decimal)order["Total"]);
                // Status 7 is the one the history shows as Accepted further down.
                Assert.Equal(7, (int)order["OrderStatusID"]);
                var payment = SinglePayment(app, order);
                // A card payment is stored as type 2, for a saved card here and for a new card
                // below; a bank account is type 3.
                Assert.Equal(2, (int)payment["PaymentTypeID"]);
                // The stored card number keeps only its last four digits, the rest masked.
                Assert.Equal("************1111", (string)payment["CreditCardNumber"]);
                Assert.Equal(123.85m, (decimal)payment["Amount"]);
                var lines = Rows(app, "OrderDetails", "OrderID", (int)order["OrderID"]);
                // The quantity picked in the cart reaches the stored order line.
                Assert.Equal(3m, (decimal)lines.Single(l => (string)l["ItemCode"] == "SL-120")["Quantity"]);

                // A new order starts from an empty cart.
                app.Run("tap Create new order");
                Assert.Contains("[CART IS EMPTY] (disabled)", app.Run("tap Cart"));

                screen = app.Menu("Orders");
                var id = (int)order["OrderID"];
                // The history row shows the time, number, total, number of lines (2, although
                // there are 4 units) and status.
                Assert.Contains("- just now | #" + id + " | $123.85 (2 items) | Accepted", screen);
                screen = app.Run("tap #" + id);
                Assert.Contains("== < Order #" + id + " ==", screen);
                // Line total for 3 units: 3 x 22.75 = 68.25.
                Assert.Contains("Vital Multi\nQty: 3\n$68.25", screen);
                Assert.Contains("Daily Greens Superfood\nQty: 1\n$37.95", screen);
                Assert.Contains("Items\n$106.20\nShipping total\n$9.95\nTax total\n$7.70\nOrder total\n$123.85", screen);
            }
        }

        [Fact]
        public void ChooseAnotherShipMethod()
        {
            using (var app = AtCheckout())
            {
                var screen = app.Run("tap Ship method");
                // The ship method is chosen from an action sheet listing every method plus Cancel.
                Assert.Contains("answer: [Standard Ground] [Two-Day] [Overnight] [Cancel]", screen);
                screen = app.Run("answer Two-Day");
                Assert.Contains("> Ship method | Two-Day", screen);
                // Checkout is priced again for the chosen method, and shipping becomes 16.95.
                Assert.Contains("Shipping total\n$16.95", screen);

                var order = PlaceOrder(app);
                // Two-Day is stored as ship method 2 with the shipping the screen showed.
                Assert.Equal(2, (int)order["ShipMethodID"]);
                Assert.Equal(16.95m, (decimal)order["ShippingTotal"]);
            }
        }

        [Fact]
        public void ShipToANewAddressOnceItIsComplete()
        {
            using (var app = AtCheckout())
            {
                app.Run("tap Shipping address");
                app.Run("tap New address...");
                app.Run("type \"Address 1\" 9 Elm St");
                var screen = app.Run("tap Ship to this address");
                // An address with only its first line is refused with an alert instead of being
                // used.
                Assert.Contains("-- alert: Incomplete Address --", screen);
                Assert.Contains("Please provide a complete address before proceeding.", screen);

                app.Run("answer OK");
                app.Run("type City Austin");
                // The state is picked by name, but the summary and the stored order use its code,
                // TX.
                app.Run("pick State Texas");
                app.Run("type Zip 78701");
                screen = app.Run("tap Ship to this address");
                Assert.Contains("> Shipping address | Anna Lindqvist | 9 Elm St | Austin, TX 78701", screen);

                var order = PlaceOrder(app);
                Assert.Equal("9 Elm St", (string)order["Address1"]);
                Assert.Equal("Austin", (string)order["City"]);
                Assert.Equal("TX", (string)order["State"]);
                Assert.Equal("78701", (string)order["Zip"]);
            }
        }

        [Fact]
        public void PayWithANewCardThroughTheTokenizer()
        {
            using (var app = AtCheckout())
            {
                app.Run("tap Payment method");
                app.Run("tap New credit card...");
                app.Run("type \"Credit card name\" Anna Lindqvist");
                // The number is typed with spaces; only its last four digits, 1881, reach the
                // summary and the stored payment.
                app.Run("type \"Credit card number\" 4012 8888 8888 1881");
                app.Run("pick \"Expiration month\" March");
                app.Run("pick \"Expiration year\" 2029");
                var screen = app.Run("tap Choose payment method");
                Assert.Contains("> Payment method | Card ending in 1881", screen);

                // Charged by the tokenizer's token: the back office takes only tokens of its form.
                var payment = SinglePayment(app, PlaceOrder(app));
                Assert.Equal(2, (int)payment["PaymentTypeID"]);
                Assert.Equal("************1881", (string)payment["CreditCardNumber"]);
            }
        }

        [Fact]
        public void PayWithANewBankAccount()
        {
            using (var app = AtCheckout())
            {
                app.Run("tap Payment method");
                app.Run("tap New bank account...");
                app.Run("type \"Bank name\" First Bank");
                app.Run("type \"Name on bank account\" Anna Lindqvist");
                app.Run("type \"Bank routing number\" 011000015");
                app.Run("type \"Bank account number\" 55501234");
                var screen = app.Run("tap Choose payment method");
                Assert.Contains("> Payment method | Bank account ending in 1234", screen);

                var payment = SinglePayment(app, PlaceOrder(app));
                // A bank account is stored as type 3 and charged the whole total of the unchanged
                // two-unit cart.
                Assert.Equal(3, (int)payment["PaymentTypeID"]);
                Assert.Equal(73.05m, (decimal)payment["Amount"]);
            }
        }

        [Fact]
        public void ARefusedChargeShowsItsErrorAndPlacesNothing()
        {
            using (var app = AtCheckout())
            {
                app.Run("tap Payment method");
                // The card ending in 4444 is one the back office refuses as expired.
                app.Run("tap Card ending in 4444");
                app.Run("tap Choose payment method");
                // Orders counted before the attempt, to prove afterwards that none was added.
                var orders = Rows(app, "Orders", "CustomerID", 1).Length;

                var screen = app.Run("tap PLACE ORDER #1");
                // A refused charge keeps checkout on screen with the back office's message in the
                // alert.
                Assert.Contains("== < Checkout ==", screen);
                Assert.Contains("-- alert: Error --", screen);
                Assert.Contains("The card expired at the end of 03/2021.", screen);
                Assert.Equal(orders, Rows(app, "Orders", "CustomerID", 1).Length);
            }
        }

        /// <summary>With the back office gone, each shop, checkout and order page that loads shows the error alert instead of failing.</summary>
        [Fact]
        public void BackOfficeFailureShowsThePagesAlert()
        {
            using (var app = AtCheckout())
            {
                // A failed single-item load puts its error text after the colon, while a failed
                // list load shows a fixed message.
                const string LoadFailed = "-- alert: Error --\nSomething went wrong: ";
                const string ListFailed = "-- alert: Error --\nLoading list failed";
                app.BackOffice.Stop();
                // A failed page stays on its loading layout: settle no longer than its alert needs.
                app.Screen.SettleTimeout = System.TimeSpan.FromSeconds(2);

                // The methods on file once their cached copy is dropped, as when a card is saved.
                App.Cache.InvalidateAsync("PaymentMethods_1").Wait();
                Assert.Contains(ListFailed, app.Run("tap Payment method"));
                app.Run("answer OK");
                // Back at checkout, its pricing fails too.
                Assert.Contains("-- alert: Error --", app.Run("back"));
                app.Run("answer OK");
                // Three backs walk from checkout to the cart, the item page and the Nutrition
                // list, where the next item is tapped.
                app.Run("back");
                app.Run("back");
                app.Run("back");
                Assert.Contains(LoadFailed, app.Run("tap Omega Balance Softgels"));
                app.Run("answer OK");
                // Two backs return through the Nutrition list to the shop's categories.
                app.Run("back");
                app.Run("back");
                Assert.Contains(LoadFailed, app.Run("tap Skin Care"));
                app.Run("answer OK");
                // Two backs leave the failed category and the shop for the order list, where an
                // existing order is opened.
                app.Run("back");
                app.Run("back");
                Assert.Contains(LoadFailed, app.Run("tap #1005"));
                app.Run("answer OK");
                app.Run("back");
                // The pull reloads the list from the back office, which fails.
                PullDownTheOrderList();
                // show returns the current screen with the alert the pull raised.
                Assert.Contains(ListFailed, app.Run("show"));
                app.Run("answer OK");

                // The order list (dropped by the pull) and the shop's categories once their cached
                // copies run out; the drawer opens the list anew only from another page.
                App.Cache.InvalidateMatchingAsync("ItemCategories_").Wait();
                app.Menu("Dashboard");
                Assert.Contains(LoadFailed, app.Menu("Orders"));
                app.Run("answer OK");
                // The categories now have to come from the back office, so the shop fails to open
                // with the single-load alert.
                Assert.Contains(LoadFailed, app.Run("tap Create a new order"));
                // Platform.Errors must stay empty through all these failures.
                Assert.Empty(Platform.Errors);
            }
        }

        [Fact]
        public void TheOrderHistoryLoadsTheNextPageAndRefreshes()
        {
            using (var app = AppHarness.SignedIn())
            {
                // 20 older orders besides anna's 5: more than one page.
                lock (app.BackOffice.Store.Sync)
                {
                    // Order 1001 is the template, so each inserted row has a full set of fields
                    // and only its ID and date change.
                    var template = app.BackOffice.Store.Find("Orders", 1001);
                    for (var i = 1; i <= 20; i++)
                    {
                        // DeepClone leaves the stored template untouched when the copy changes.
                        var row = (JObject)template.DeepClone();
                        // IDs 3001 to 3020 are dated 1 to 20 days before the template, so 3020 is
                        // the oldest and comes last.
                        row["OrderID"] = 3000 + i;
                        row["OrderDate"] = ((System.DateTime)template["OrderDate"]).AddDays(-i);
                        app.BackOffice.Store.Insert("Orders", row);
                    }
                }

                var screen = app.Menu("Orders");
                Assert.Contains("#1005", screen);
                // The oldest order is not on the first page and appears only once the next page
                // loads.
                Assert.DoesNotContain("#3020", screen);
                // The last row of the first page, once on screen, asks for the next page.
                screen = app.Screen.WaitFor("#3020");
                Assert.Contains(" | #3020 | $120.33 (2 items) | Shipped", screen);
                // 5 + 20 = 25 rows once both pages are in.
                Assert.Equal(25, screen.Split('\n').Count(l => l.StartsWith("  - ")));

                // An order placed elsewhere shows once the list is pulled down.
                lock (app.BackOffice.Store.Sync)
                {
                    // A copy of order 1005 dated now, so it would sort first.
                    var row = (JObject)app.BackOffice.Store.Find("Orders", 1005).DeepClone();
                    row["OrderID"] = 4000;
                    row["OrderDate"] = System.DateTime.Now;
                    app.BackOffice.Store.Insert("Orders", row);
                }
                // Without a refresh the list keeps the rows it already loaded.
                Assert.DoesNotContain("#4000", app.Run("show"));
                PullDownTheOrderList();
                // The refresh loads in the background, so the test waits for the new order to
                // appear.
                Assert.Contains("#4000", app.Screen.WaitFor("#4000"));
            }
        }
    }
}
