using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Mobile.Core.Controls;
using Mobile.Core.Repositories;
using Mobile.Core.ViewModels.Account;
using Mobile.Stubs.Phone;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;
using Program = Mobile.Stubs.Phone.Program;

namespace Mobile.Core.Tests
{
    /// <summary>Settings (AccountPortalView) and the pages it opens, from sign-in on the text screen.</summary>
    public class AccountSettingsTests
    {
        /// <summary>
        /// Reads one field of the stored customer with this id as a string; the tests take null to
        /// mean a field the app cleared, as after deleting the mail address.
        /// </summary>
        static string CustomerField(AppHarness app, int id, string field)
        {
            return (string)app.Stored(s => s.Customer(id)[field]);
        }

        /// <summary>
        /// Depth-first search of the logical tree: the element itself if it is a T, otherwise the
        /// first match among its logical children in order, or null when there is none. The element
        /// must not be null, since reading LogicalChildren on it would then throw.
        /// </summary>
        static T Find<T>(Element element) where T : Element
        {
            return element as T ?? ((IElementController)element).LogicalChildren.Select(Find<T>).FirstOrDefault(e => e != null);
        }

        /// <summary>
        /// Counts the {Delete} marks in the screen text; the inbox test counts one mark per listed
        /// notification as one row.
        /// </summary>
        static int Rows(string screen)
        {
            return Regex.Matches(screen, @"\{Delete\}").Count;
        }

        /// <summary>
        /// Signs in and opens Settings from the menu; most tests use the default account, and the
        /// payments test passes the other one.
        /// </summary>
        static AppHarness Settings(string username = "anna", string password = "Sunrise-2024")
        {
            var app = AppHarness.SignedIn(username, password);
            app.Menu("Settings");
            return app;
        }

        [Fact]
        public async Task AvatarIsUploadedCroppedThenRemoved()
        {
            // The back office answers over HTTPS with its own certificate, so this client accepts
            // a server certificate only when its thumbprint equals that one, which lets the test
            // fetch the avatar bytes directly.
            using (var app = Settings())
            using (var http = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (m, c, ch, e) => c.Thumbprint == app.BackOffice.Certificate.Thumbprint }))
            {
                var avatarUrl = app.BackOffice.BaseAddress + "/customerimages/1/avatar";
                // The drawer's Avatar is found once and its ImageUrl is read before the upload, so
                // the change after the upload can be compared.
                var drawerAvatar = Platform.Invoke(() => Find<Avatar>(Application.Current.MainPage));
                var before = Platform.Invoke(() => drawerAvatar.ImageUrl);

                app.Run("tap Avatar");
                app.Run("answer Take photo");

                // The avatar served back is a 500 by 500 square whatever shape the photo had;
                // given the drawn 640 by 480 picture, the picker's CropImage would take its
                // centred 480 square, starting at x 80.
                using (var uploaded = SKBitmap.Decode(await http.GetByteArrayAsync(avatarUrl)))
                {
                    Assert.Equal(500, uploaded.Width);
                    Assert.Equal(500, uploaded.Height);
                }
                // The drawer picks up the upload: its avatar address now differs from the one read
                // before.
                Assert.NotEqual(before, Platform.Invoke(() => drawerAvatar.ImageUrl));

                app.Run("tap Avatar");
                app.Run("answer Remove current photo");

                // After removal, the avatar address serves the same bytes as the default image
                // requested with type=default.
                Assert.Equal(await http.GetByteArrayAsync(avatarUrl + "?type=default"), await http.GetByteArrayAsync(avatarUrl));
                // No error may have been recorded on the phone during either flow.
                Assert.Empty(Platform.Errors);
            }
        }

        [Fact]
        public void ProfileIsSavedAndTheDrawerShowsTheNewName()
        {
            using (var app = Settings())
            {
                app.Run("tap General");
                app.Run("type \"First name\" Annie");
                app.Run("type Email annie-at-example");
                // A malformed address is refused before anything is saved: the alert names it, and
                // the stored email is still the old one.
                var refused = app.Run("tap Done");

                Assert.Contains("'annie-at-example' is not an e-mail address.", refused);
                Assert.Equal("anna@example.com", CustomerField(app, 1, "Email"));

                app.Run("answer OK");
                app.Run("type Email annie@example.com");
                app.Run("tap Done");
                var drawer = app.Run("menu");

                // The drawer shows the new first name with the unchanged last name, so the saved
                // profile reaches the menu without signing in again.
                Assert.Contains("> Annie Lindqvist", drawer);
                Assert.Equal("Annie", CustomerField(app, 1, "FirstName"));
                Assert.Equal("annie@example.com", CustomerField(app, 1, "Email"));
            }
        }

        [Fact]
        public void EditedMailAddressKeepsItsTypeAndDeletingItRefreshesTheList()
        {
            using (var app = Settings())
            {
                app.Run("tap Addresses");
                app.Run("tap PO Box 220");
                // An empty first address line is refused on save with an Error alert, and the form
                // stays open for another try.
                app.Run("type \"Address 1\" \"\"");
                Assert.Contains("-- alert: Error --", app.Run("tap Done"));
                app.Run("answer OK");
                app.Run("type \"Address 1\" PO Box 999");
                // The edited mail address keeps its type: the row ends in Mail, and only
                // MailAddress1 changes while the main address stays as it was.
                var list = app.Run("tap Done");

                Assert.Contains("PO Box 999 | Provo, UT 84603 | US | Mail", list);
                Assert.Equal("PO Box 999", CustomerField(app, 1, "MailAddress1"));
                Assert.Equal("1450 Canyon Rd", CustomerField(app, 1, "MainAddress1"));

                // Once the mail row is deleted, the page reloads to the Addresses list with only
                // the main row left, and MailAddress1 is null in the store.
                list = app.Run("tap Delete");

                Assert.Contains("== < Addresses ==", list);
                Assert.DoesNotContain("PO Box 999", list);
                Assert.Contains("1450 Canyon Rd | Provo, UT 84604 | US | Main", list);
                Assert.Null(CustomerField(app, 1, "MailAddress1"));
                Assert.Empty(Platform.Errors);
            }
        }

        [Fact]
        public void AddressInACountryWithoutRegionsIsSavedWithoutAState()
        {
            using (var app = Settings())
            {
                // Adds a country that has no regions directly to the back office's store, holding
                // the store's Sync lock while it does so.
                lock (app.BackOffice.Store.Sync)
                    app.BackOffice.Store.Insert("Countries", new JObject { ["CountryCode"] = "SG", ["CountryDescription"] = "Singapore" });
                app.Run("tap Addresses");
                app.Run("tap PO Box 220");
                app.Run("pick Country Singapore");
                app.Run("tap Done");

                // The saved address has MailState null instead of the old address's state.
                Assert.Equal("SG", CustomerField(app, 1, "MailCountry"));
                Assert.Null(CustomerField(app, 1, "MailState"));
            }
        }

        [Fact]
        public void AddressSaveFailureShowsTheAlertAndKeepsTheFormReady()
        {
            using (var app = Settings())
            {
                app.Run("tap Addresses");
                app.Run("tap PO Box 220");
                // The back office stops only after the form has loaded, so the request that fails
                // is the save itself.
                app.BackOffice.Stop();
                var screen = app.Run("tap Done").Replace("\r", "");

                Assert.Contains("== < MailAddress ==", screen);
                Assert.Contains("-- alert: Error --\nSave address", screen);
                // The screen stays on the MailAddress form with the Save address alert, and the
                // view model's IsBusy is false again, so the form can be saved once more.
                Assert.False(Platform.Invoke(() => ((ViewModels.ViewModel)Platform.DisplayedPages(Application.Current).Last().BindingContext).IsBusy));
            }
        }

        [Fact]
        public void BackOfficeFailureShowsThePagesAlert()
        {
            using (var app = Settings())
            {
                app.Run("tap Addresses");
                // With the back office stopped after the list is shown, each following page must
                // fail with its own alert and then let the user go back.
                app.BackOffice.Stop();

                Assert.Contains("-- alert: Error --", app.Run("tap Delete"));
                app.Run("answer OK");
                app.Run("back");
                Assert.Contains("-- alert: Error --", app.Run("tap Payments"));
                app.Run("answer OK");
                app.Run("back");
                Assert.Contains("-- alert: Error --", app.Run("tap Commissions"));
                app.Run("answer OK");
                app.Run("back");
                // The avatar flow fails at the upload with its own message, and after OK no page
                // is left marked (busy).
                app.Run("tap Avatar");
                Assert.Contains("Unable to upload new avatar photo", app.Run("answer Take photo"));
                Assert.DoesNotContain("(busy)", app.Run("answer OK"));
                Assert.Empty(Platform.Errors);
            }
        }

        [Fact]
        public void NewCardIsTokenisedAndSavedAndNewBankAccountSaved()
        {
            using (var app = Settings("ben", "Harbor-2024"))
            {
                app.Run("tap Payments");
                app.Run("tap Secondary credit card");
                app.Run("type \"Name on bank account\" Ben Carter");
                app.Run("type \"Credit card number\" 4111111111111112");
                // The first number is refused with this alert; the second, which differs only in
                // its last digit, is accepted.
                Assert.Contains("Method missing card number", app.Run("tap Done"));
                app.Run("answer OK");
                app.Run("type \"Credit card number\" 4111111111111111");
                app.Run("pick \"Expiration month\" June");
                app.Run("pick \"Expiration year\" 2031");
                var list = app.Run("tap Done");

                Assert.Contains("************1111 | 06/2031 | Ben Carter | Secondary credit card", list);
                var card = app.Stored(s => s.Extras["Billing"]["10"]["SecondaryCreditCard"]);
                Assert.Equal(new TeltaLor.Payments.SolneniaPaymentService().GenerateCreditCardToken("4111111111111111", 6, 2031), (string)card["CreditCardToken"]);
                Assert.Equal("Ben Carter", (string)card["BillingName"]);

                app.Run("tap Primary bank account");
                app.Run("type \"Name on bank account\" Ben Carter");
                app.Run("type \"Bank name\" Harbor Credit Union");
                app.Run("type \"Bank account number\" 5550001234");
                app.Run("type \"Bank routing number\" 011000015");
                list = app.Run("tap Done");

                Assert.Contains("Harbor Credit Union | ******1234 | Ben Carter | Primary bank account", list);
                // The bank details are stored as typed, in the same billing record under key "10"
                // as the card, while the list masks all but the last four digits.
                var bank = app.Stored(s => s.Extras["Billing"]["10"]["BankAccount"]);
                Assert.Equal("5550001234", (string)bank["BankAccountNumber"]);
                Assert.Equal("011000015", (string)bank["BankRoutingNumber"]);
            }
        }

        [Fact]
        public void CommissionsArePaidByCheckOrByDirectDeposit()
        {
            using (var app = Settings())
            {
                app.Run("tap Commissions");
                app.Run("type \"Pay to the order of\" Lindqvist Wellness");
                // Saving the check payee returns to Settings, and reopening Commissions shows the
                // saved name.
                Assert.Contains("== < Settings ==", app.Run("tap Done"));
                Assert.Equal("Lindqvist Wellness", CustomerField(app, 1, "PayableToName"));

                Assert.Contains("Pay to the order of: Lindqvist Wellness", app.Run("tap Commissions"));
                // The page's picker offers checks only; direct deposit is chosen on its view model.
                Platform.Invoke(() => ((ManageCommissionsViewModel)Platform.DisplayedPages(Application.Current).Last().BindingContext).SelectedPayableType = ManageCommissionsViewModel.DirectDepositPayableType);
                // Direct deposit needs an account number, so saving without one gives this alert.
                Assert.Contains("Method missing account number", app.Run("tap Done"));
                app.Run("answer OK");
                app.Run("type \"Bank account number\" 1112223334");
                app.Run("tap Done");

                var deposit = app.Stored(s => s.Extras["DirectDeposits"]["1"]);
                Assert.Equal("1112223334", (string)deposit["BankAccountNumber"]);
                // The bank name is never typed in this test, yet it is stored with the deposit.
                Assert.Equal("Zions Bank", (string)deposit["BankName"]);
            }
        }

        [Fact]
        public void PrivacyChoiceIsKeptOnThePhone()
        {
            using (var app = Settings())
            {
                app.Run("tap Privacy");
                // The choice survives leaving and reopening the page, and it is kept in the
                // phone's SQLite data in two places: App.Sqlite's AllowActivityLogging and the
                // stored identity's configuration.
                app.Run("toggle App improvement program");
                app.Run("back");
                var page = app.Run("tap Privacy");

                Assert.Contains("switch App improvement program: off", page);
                Assert.False(App.Sqlite.AllowActivityLogging);
                Assert.False(App.Sqlite.GetIdentity().Configuration.AllowActivityLogging);
            }
        }

        [Fact]
        public void PushInboxKeepsTheNewestTenListsDeletesAndClears()
        {
            using (var app = AppHarness.SignedIn())
            {
                // Eleven pushes in all: the oldest note, one order update with an action, then
                // Note 3 through Note 11. Since the inbox keeps only ten, the oldest one drops
                // out.
                app.Run("push {\"Message\":\"Oldest note\"}");
                app.Run("push {\"Message\":\"Your order shipped\",\"MessageActionType\":1,\"ActionID\":1005}");
                for (int i = 3; i <= 11; i++)
                    app.Run("push {\"Message\":\"Note " + i + "\"}");
                app.Menu("Settings");
                var inbox = app.Run("tap Push notifications");

                Assert.Equal(10, Rows(inbox));
                Assert.DoesNotContain("| Oldest note |", inbox);
                Assert.Contains("Order update | Your order shipped | just now | View >", inbox);
                // Only the order message has an action type, so it alone shows View >, and tapping
                // it opens the order from its ActionID, 1005.
                Assert.Single(Regex.Matches(inbox, "View >"));
                Assert.Contains("== < Order #1005 ==", app.Run("tap Your order shipped"));

                app.Run("back");
                // Delete removes the top row, which is the newest, Note 11, leaving nine rows on
                // screen and nine in the phone's repository.
                inbox = app.Run("tap Delete");

                Assert.Equal(9, Rows(inbox));
                Assert.DoesNotContain("| Note 11 |", inbox);
                Assert.Equal(9, new PushNotificationRepository(Program.Services.Sqlite).GetAll().Count);

                // Clear asks first; answering Yes empties both the list and the repository.
                app.Run("tap Clear");
                Assert.Contains("No notifications found", app.Run("answer Yes"));
                Assert.Empty(new PushNotificationRepository(Program.Services.Sqlite).GetAll());
            }
        }

        [Fact]
        public void AboutShowsTheVersionAndOpensTheDeveloperSite()
        {
            using (var app = Settings())
            {
                // Carriage returns are removed so that the expected "\n" matches the screen text;
                // the About page shows the build's version name.
                Assert.Contains("Version\n" + App.Build.VersionName, app.Run("tap About").Replace("\r", ""));
                app.Run("tap Developer");

                Assert.Contains(Platform.OpenedUris, u => u.Host == "www.solnenia.com");
            }
        }
    }
}
