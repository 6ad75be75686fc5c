/*
 * Drives the leads pages of a signed-in member who has the subscription that gates leads, using
 * AppHarness text commands, and checks both the screen text and the back office's Leads rows.
 * Phone actions such as calling, texting, mailing and navigating are recorded as text in
 * Program.Services.PhoneService.Actions, so tests compare the last recorded action. Import tests
 * open the contact picker from Add, select contacts, answer the duplicate-name question and
 * confirm the save. Search tests check that each search starts from the full list, and delete
 * tests cover both the lead's page and the row menu, including a back office that is stopped.
 */
using System.Linq;
using Mobile.Stubs.Phone;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mobile.Core.Tests
{
    /// <summary>Leads (behind the subscription gate) and the import of phone contacts as leads.</summary>
    public class LeadsTests
    {
        static AppHarness OnLeads()
        {
            // Leads are only reachable with a subscription, so the member is signed in as
            // subscribed.
            var app = AppHarness.SignedIn(subscribed: true);
            app.Menu("Leads");
            return app;
        }

        static JObject[] StoredLeads(AppHarness app, string firstName)
        {
            return app.StoredRows("Leads", r => (string)r["FirstName"] == firstName);
        }

        static string LastPhoneAction()
        {
            // Returns null when no phone action has been recorded yet.
            return Program.Services.PhoneService.Actions.LastOrDefault();
        }

        [Fact]
        public void AddALeadByHand()
        {
            using (var app = OnLeads())
            {
                app.Run("tap Add");
                // Add asks whether to make a new lead by hand or import from contacts.
                app.Run("answer New");
                app.Run("type \"First name\" Ada");
                app.Run("type \"Last name\" Byron");
                app.Run("type Mobile 801-555-0301");
                app.Run("type \"Address 1\" 1 Main St");
                // Country and state are picked by display name but stored as the codes US and UT.
                app.Run("pick Country United States");
                app.Run("pick State Utah");
                var screen = app.Run("tap Done");

                Assert.Contains("== Leads ==", screen);
                Assert.Contains("- Ada Byron", screen);
                var lead = Assert.Single(StoredLeads(app, "Ada"));
                Assert.Equal(1, (int)lead["CustomerID"]);
                Assert.Equal("Byron", (string)lead["LastName"]);
                Assert.Equal("801-555-0301", (string)lead["MobilePhone"]);
                Assert.Equal("1 Main St", (string)lead["Address1"]);
                Assert.Equal("US", (string)lead["Country"]);
                Assert.Equal("UT", (string)lead["State"]);

                // A new list reads the leads again from the back office.
                app.Menu("News");
                Assert.Contains("- Ada Byron", app.Menu("Leads"));
            }
        }

        [Fact]
        public void ALeadWithoutANameIsRefusedAndTheFormStays()
        {
            using (var app = OnLeads())
            {
                app.Run("tap Add");
                app.Run("answer New");
                app.Run("type Mobile 801-555-0301");
                app.Run("tap Done");
                // The refusal message appears after Done, so the test waits for it.
                var screen = app.Screen.WaitFor("a lead needs");

                // The form stays open, and customer 1 still has only the three seeded leads.
                Assert.Contains("== < New lead ==", screen);
                Assert.Contains("a lead needs a first name, a last name or a company", screen);
                Assert.Equal(3, app.StoredRows("Leads", r => (int)r["CustomerID"] == 1).Length);
            }
        }

        [Fact]
        public void FindALeadWithTheSearchAndResetIt()
        {
            using (var app = OnLeads())
            {
                // The search key, or emptying the bar, before any typing keeps every lead.
                app.Run("tap Search leads");
                var all = app.Run("type \"Search leads\" \"\"");
                Assert.Contains("- Jane Cooper", all);
                Assert.Contains("- Priya Shah", all);
                Assert.Empty(Platform.Errors);

                // Upper-case text still finds the lead, so matching ignores case.
                app.Run("type \"Search leads\" SHAH");
                var screen = app.Run("tap Search leads");
                Assert.Contains("- Priya Shah", screen);
                Assert.DoesNotContain("Jane Cooper", screen);

                // Each search starts from every lead: a phone number finds one the last search hid.
                app.Run("type \"Search leads\" 555-0210");
                screen = app.Run("tap Search leads");
                Assert.Contains("- Marcus O'Neil", screen);
                Assert.DoesNotContain("Priya Shah", screen);

                // Clearing the bar shows all three leads again.
                screen = app.Run("type \"Search leads\" \"\"");
                Assert.Contains("- Jane Cooper", screen);
                Assert.Contains("- Marcus O'Neil", screen);
                Assert.Contains("- Priya Shah", screen);
            }
        }

        [Fact]
        public void EditALead()
        {
            using (var app = OnLeads())
            {
                app.Run("tap Marcus O'Neil");
                app.Run("tap Edit");
                app.Run("type \"Last name\" Oneal");
                var screen = app.Run("tap Done");
                Assert.Contains("== < Marcus Oneal ==", screen);

                screen = app.Run("back");
                Assert.Contains("- Marcus Oneal", screen);
                Assert.DoesNotContain("O'Neil", screen);
                var lead = Assert.Single(StoredLeads(app, "Marcus"));
                Assert.Equal("Oneal", (string)lead["LastName"]);
                // What the form does not show is kept.
                Assert.Equal("O'Neil Fitness", (string)lead["Company"]);
                Assert.Equal("Wants a business presentation.", (string)lead["Notes"]);
                Assert.Equal("Suite 2", (string)lead["Address2"]);
            }
        }

        [Fact]
        public void CallTextMailAndNavigateToALead()
        {
            using (var app = OnLeads())
            {
                var screen = app.Run("tap Jane Cooper");
                // The mobile number is listed with its label.
                Assert.Contains("> 801-555-0202 | Mobile", screen);

                // Tapping a number places a call, and "area 1" starts an SMS to the mobile number.
                app.Run("tap 801-555-0201");
                Assert.Equal("call 801-555-0201", LastPhoneAction());
                app.Run("tap area 1");
                Assert.Equal("new sms to 801-555-0202", LastPhoneAction());
                app.Run("tap jane.cooper@example.com");
                Assert.Equal("new email to jane.cooper@example.com", LastPhoneAction());
                app.Run("tap 12 Elm St");
                // Navigation gets the address as street, city, state and zip, then country.
                Assert.Equal("navigate to 12 Elm St, Provo, UT 84601, US", LastPhoneAction());
            }
        }

        [Fact]
        public void ShareALinkBySmsOnlyToALeadWithAMobile()
        {
            using (var app = OnLeads())
            {
                app.Run("tap Jane Cooper");
                // Enroll asks for confirmation, then sends the link by SMS to the lead's mobile
                // number.
                var screen = app.Run("tap Enroll");
                Assert.Contains("Send this link to Jane Cooper?", screen);
                app.Run("answer Yes");
                Assert.Equal("send sms to 801-555-0202: https://shop.example/anna/enroll", LastPhoneAction());

                app.Run("back");
                app.Run("tap Marcus O'Neil");
                // The action count is taken first so the test can prove nothing is sent to a lead
                // without a mobile number.
                var count = Program.Services.PhoneService.Actions.Count;
                screen = app.Run("tap Shop");
                Assert.Contains("Mobile phone required for SMS", screen);
                Assert.Equal(count, Program.Services.PhoneService.Actions.Count);
            }
        }

        [Fact]
        public void ImportTwoContactsOneADuplicateName()
        {
            using (var app = OnLeads())
            {
                app.Run("tap Add");
                app.Run("answer Import from contacts");
                app.Run("tap Maria Lopez");
                // Picking a contact whose name matches an existing lead asks first; answering No
                // leaves the contact unselected, with no check mark.
                var screen = app.Run("tap Priya Shah");
                Assert.Contains("A lead with this name already exists.", screen);
                screen = app.Run("answer No");
                Assert.Contains("- Priya Shah | 385-555-0222", screen);
                Assert.DoesNotContain("385-555-0222 | ✓", screen);
                app.Run("tap Priya Shah");
                app.Run("answer Yes");
                screen = app.Run("tap Done");
                // The save prompt counts the selected contacts: the first one plus the duplicate
                // accepted on the second try.
                Assert.Contains("Save 2 new leads?", screen);
                screen = app.Run("answer Yes");

                Assert.Contains("== Leads ==", screen);
                Assert.Contains("- Maria Lopez", screen);
                var maria = Assert.Single(StoredLeads(app, "Maria"));
                Assert.Equal(1, (int)maria["CustomerID"]);
                // The import copies the contact's phone, company, city and notes into the new
                // lead.
                Assert.Equal("555-0101", (string)maria["MobilePhone"]);
                Assert.Equal("Lopez Bakery", (string)maria["Company"]);
                Assert.Equal("Dallas", (string)maria["City"]);
                Assert.Equal("Met at the spring fair", (string)maria["Notes"]);
                // The existing lead and the imported duplicate both remain.
                Assert.Equal(2, StoredLeads(app, "Priya").Length);
            }
        }

        [Fact]
        public void ContactsSelectedBeforeASearchAreSavedToo()
        {
            using (var app = OnLeads())
            {
                app.Run("tap Add");
                app.Run("answer Import from contacts");
                app.Run("tap Maria Lopez");
                // A selection made before searching must survive the search and be saved as well.
                app.Run("type \"Search contacts\" aiko");
                app.Run("tap Search contacts");
                app.Run("tap Aiko Tanaka");
                Assert.Contains("Save 2 new leads?", app.Run("tap Done"));
                app.Run("answer Yes");

                Assert.Single(StoredLeads(app, "Maria"));
                Assert.Single(StoredLeads(app, "Aiko"));
            }
        }

        [Fact]
        public void ContactSearchStartsFromEveryContactAndUnselectsTheTappedOne()
        {
            using (var app = OnLeads())
            {
                app.Run("tap Add");
                app.Run("answer Import from contacts");
                app.Run("tap Search contacts");
                // Clearing the bar before any search lists every contact without an error.
                var screen = app.Run("type \"Search contacts\" \"\"");
                Assert.Contains("- Maria Lopez", screen);
                Assert.Contains("- Peter Novak", screen);

                app.Run("type \"Search contacts\" pet");
                screen = app.Run("tap Search contacts");
                Assert.Contains("- Peter Novak", screen);
                Assert.DoesNotContain("Maria Lopez", screen);

                app.Run("type \"Search contacts\" aiko");
                screen = app.Run("tap Search contacts");
                Assert.Contains("- Aiko Tanaka", screen);
                Assert.DoesNotContain("Peter Novak", screen);

                // The first tap selects the contact and shows a check mark; a second tap clears
                // it.
                Assert.Contains("- Aiko Tanaka | 555-0103 | ✓", app.Run("tap Aiko Tanaka"));
                screen = app.Run("tap Aiko Tanaka");
                Assert.Contains("- Aiko Tanaka | 555-0103", screen);
                Assert.DoesNotContain("✓", screen);
                Assert.Empty(Platform.Errors);
            }
        }

        [Fact]
        public void DeleteLeadsFromTheirPageAndFromTheList()
        {
            using (var app = OnLeads())
            {
                app.Run("tap Jane Cooper");
                var screen = app.Run("tap Delete");
                Assert.Contains("-- alert: Delete lead --", screen);
                screen = app.Run("answer Delete");
                Assert.Contains("== Leads ==", screen);
                Assert.DoesNotContain("Jane Cooper", screen);
                Assert.Empty(StoredLeads(app, "Jane"));

                // The row's menu: Marcus O'Neil is the first row now.
                screen = app.Run("tap Delete #1");
                Assert.DoesNotContain("Marcus O'Neil", screen);
                Assert.Contains("- Priya Shah", screen);
                Assert.Empty(StoredLeads(app, "Marcus"));

                // A delete the back office cannot take shows its alert and keeps the row.
                app.BackOffice.Stop();
                screen = app.Run("tap Delete #1");
                Assert.Contains("-- alert: Error --", screen);
                Assert.Contains("- Priya Shah", screen);
                Assert.Empty(Platform.Errors);
            }
        }
    }
}
