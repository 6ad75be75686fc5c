/*
 * Drives the calendar pages of the signed-in app through AppHarness's text commands (tap, type,
 * pick, toggle, answer, back) and reads each rendered screen as plain text. It checks both what
 * the month and detail pages show and what ends up in the back office's CalendarItems rows. Seed
 * writes rows straight into the back office store, and every test that seeds does so before
 * opening the calendar so the first load includes those rows. Stored reads rows back by title, and
 * Day cuts the screen text down to the entries listed under one day. Error tests stop the back
 * office and then check the alert and that Platform.Errors stays empty.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Mobile.Core.Views.Events;
using Mobile.Stubs.Phone;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mobile.Core.Tests
{
    /// <summary>The calendar from the drawer: the month, an event's detail, create, edit, delete.</summary>
    public class EventsTests
    {
        /// <summary>
        /// The shared base date for seeding, the date pickers and the expected stored times.
        /// </summary>
        static readonly DateTime Today = DateTime.Today;

        /// <summary>
        /// Signs in, opens the calendar from the menu, and waits until the year picker is drawn,
        /// which means the month page is on screen.
        /// </summary>
        static AppHarness Calendar()
        {
            var app = AppHarness.SignedIn();
            app.Menu("Calendar");
            app.Screen.WaitFor("picker 2:");
            return app;
        }

        static string Month(DateTime day)
        {
            // The invariant culture gives the English month name, which is what the month picker's
            // text is compared with.
            return day.ToString("MMMM", CultureInfo.InvariantCulture);
        }

        /// <summary>The rows of the back office's calendar items with this title.</summary>
        static JObject[] Stored(AppHarness app, string title)
        {
            // Title is the only filter, so tests use titles that are unique.
            return app.StoredRows("CalendarItems", r => (string)r["Title"] == title);
        }

        /// <summary>An event written by another device before the calendar opens.</summary>
        static void Seed(AppHarness app, int customerID, string title, DateTime start, DateTime end)
        {
            // The insert runs under store.Sync so it does not interleave with other store access
            // guarded by that lock.
            var store = app.BackOffice.Store;
            lock (store.Sync)
                store.Insert("CalendarItems", new JObject
                {
                    ["CalendarID"] = customerID == 1 ? 2 : customerID == 5 ? 1 : 3, ["CustomerID"] = customerID, ["Title"] = title,
                    ["Description"] = "Bring samples", ["Location"] = "Room 4", ["StartDate"] = start, ["EndDate"] = end,
                    ["CalendarItemRepeatTypeID"] = 3, ["AllDay"] = false, ["CalendarPrivacyTypeID"] = 1
                });
        }

        /// <summary>The text listed under a day of the month.</summary>
        static string Day(string screen, DateTime day)
        {
            // A day's header is its number and upper-case short weekday, each on its own line, for
            // example "\n5\nTUE\n". The surrounding newlines keep day 1 from matching inside day
            // 11.
            var head = "\n" + day.Day + "\n" + day.ToString("ddd").ToUpperInvariant() + "\n";
            var at = screen.IndexOf(head, StringComparison.Ordinal);
            // A day that is not on screen gives an empty string, so Contains checks against it
            // fail.
            if (at < 0) return "";
            var rest = screen.Substring(at + head.Length);
            // The day's entries run up to the next header of the same shape, or to the end of the
            // screen for the last day.
            var next = Regex.Match(rest, @"\n\d+\n[A-Z]{3}\n");
            return next.Success ? rest.Substring(0, next.Index) : rest;
        }

        [Fact]
        public void CalendarOpensOnTheCurrentMonthWithTheMembersAndCorporateEvents()
        {
            using (var app = AppHarness.SignedIn())
            {
                // The member's own event, a corporate event from customer 5, another member's
                // event and one a month later.
                Seed(app, 1, "Own planning", Today.AddHours(9), Today.AddHours(10));
                Seed(app, 5, "Corporate call", Today.AddHours(11), Today.AddHours(12));
                Seed(app, 10, "Ben's own call", Today.AddHours(11), Today.AddHours(12));
                Seed(app, 1, "Later planning", Today.AddMonths(1).AddHours(9), Today.AddMonths(1).AddHours(10));
                app.Menu("Calendar");
                // Waits until the seeded event is drawn, so the month has loaded before the screen
                // is checked.
                var screen = app.Screen.WaitFor("Own planning");

                Assert.Contains("picker 1: " + Month(Today) + "\n", screen);
                Assert.Contains("picker 2: " + Today.Year + "\n", screen);
                Assert.Contains("> Own planning", Day(screen, Today));
                Assert.Contains("> Corporate call", Day(screen, Today));
                // Another member's event must not show, and next month's event must not appear in
                // this month.
                Assert.DoesNotContain("Ben's own call", screen);
                Assert.DoesNotContain("Later planning", screen);
            }
        }

        [Fact]
        public async Task NewEventIsStoredAndShownOnItsDay()
        {
            using (var app = Calendar())
            {
                app.Run("tap Add");
                // Reads the pushed edit page on the platform thread and keeps it so its view model
                // can be checked after saving.
                var page = Platform.Invoke(() => (EventEditView)App.Navigation.NavigationStack.Last());
                app.Run("type Title Board meeting");
                app.Run("type Description Quarterly numbers");
                app.Run("type Location Room 4");
                // "date 1"/"time 2" are the start and "date 3"/"time 4" the end, as the stored
                // StartDate and EndDate checked below show.
                app.Run("pick \"date 1\" " + Today.ToString("yyyy-MM-dd"));
                app.Run("pick \"date 3\" " + Today.ToString("yyyy-MM-dd"));
                app.Run("pick \"time 2\" 10:00");
                app.Run("pick \"time 4\" 11:30");
                app.Run("pick Repeat Weekly");
                var screen = app.Run("tap Done");

                var stored = Assert.Single(Stored(app, "Board meeting"));
                Assert.Equal(1, (int)stored["CustomerID"]);
                Assert.Equal("Quarterly numbers", (string)stored["Description"]);
                Assert.Equal("Room 4", (string)stored["Location"]);
                Assert.Equal(Today.AddHours(10), (DateTime)stored["StartDate"]);
                Assert.Equal(Today.AddHours(11.5), (DateTime)stored["EndDate"]);
                // Picking Weekly stores repeat type 3.
                Assert.Equal(3, (int)stored["CalendarItemRepeatTypeID"]);
                Assert.Contains("> Board meeting", Day(screen, Today));
                // The page's event keeps the ID the back office gave it: saving again updates it.
                Assert.Equal((int)stored["CalendarItemID"], Platform.Invoke(() => page.ViewModel.CalendarItemID));
                await Platform.Invoke(() => page.ViewModel.SaveAsync());
                Assert.Single(Stored(app, "Board meeting"));
            }
        }

        [Fact]
        public void EventDetailShowsTheEventAndOnlyItsOwnerMayChangeIt()
        {
            using (var app = AppHarness.SignedIn())
            {
                Seed(app, 1, "Own planning", Today.AddHours(9), Today.AddHours(10.5));
                Seed(app, 5, "Corporate call", Today.AddHours(11), Today.AddHours(12));
                app.Menu("Calendar");
                app.Screen.WaitFor("Own planning");

                var screen = app.Run("tap Own planning");
                // The owner's event shows a toolbar with Edit and Delete right under its title.
                Assert.Contains("== < Own planning ==\ntoolbar: [Edit] [Delete]\nBring samples\n", screen);
                // The detail shows the long date, the start and end in h:mm tt joined by "  -  ",
                // then the location and the repeat.
                Assert.Contains(Today.ToString("D") + " " + Today.AddHours(9).ToString("h:mm tt") + "  -  " + Today.AddHours(10.5).ToString("h:mm tt") + "\nRoom 4\nWeekly", screen);

                app.Run("back");
                screen = app.Run("tap Corporate call");
                // The corporate event shows no toolbar line between its title and description, so
                // it cannot be edited or deleted.
                Assert.Contains("== < Corporate call ==\nBring samples", screen);
            }
        }

        [Fact]
        public void EditedEventIsStoredAndShown()
        {
            using (var app = AppHarness.SignedIn())
            {
                Seed(app, 1, "Own planning", Today.AddHours(9), Today.AddHours(10));
                app.Menu("Calendar");
                app.Screen.WaitFor("Own planning");
                app.Run("tap Own planning");
                app.Run("tap Edit");
                app.Run("type Title Own review");
                // Turning on All day must save both start and end as midnight of the day, as
                // checked below.
                app.Run("toggle All day");
                var screen = app.Run("tap Done");

                Assert.Contains("== < Own review ==", screen);
                Assert.Contains("All day " + Today.ToString("D"), screen);
                // Renaming updates the existing row, so no row remains under the old title.
                Assert.Empty(Stored(app, "Own planning"));
                var stored = Assert.Single(Stored(app, "Own review"));
                Assert.True((bool)stored["AllDay"]);
                Assert.Equal(Today, (DateTime)stored["StartDate"]);
                Assert.Equal(Today, (DateTime)stored["EndDate"]);
                // Going back shows the month with the new title under today.
                Assert.Contains("> Own review", Day(app.Run("back"), Today));
            }
        }

        [Fact]
        public void EventOverNightKeepsItsTimesWhenEdited()
        {
            using (var app = AppHarness.SignedIn())
            {
                // Its end time of day is before its start time of day.
                Seed(app, 1, "Night shift", Today.AddHours(20), Today.AddHours(33));
                app.Menu("Calendar");
                app.Screen.WaitFor("Night shift");
                app.Run("tap Night shift");
                var screen = app.Run("tap Edit");
                // The editor shows the end time 09:00 even though it is earlier in the day than
                // the start time 20:00.
                Assert.Contains("time 2: 20:00", screen);
                Assert.Contains("time 4: 09:00", screen);

                // Saving without changes must keep the end on the next day and not move it to the
                // start's day.
                app.Run("tap Done");
                var stored = Assert.Single(Stored(app, "Night shift"));
                Assert.Equal(Today.AddHours(20), (DateTime)stored["StartDate"]);
                Assert.Equal(Today.AddHours(33), (DateTime)stored["EndDate"]);
            }
        }

        [Fact]
        public void NextMonthAndBackShowEachMonthsEvents()
        {
            using (var app = AppHarness.SignedIn())
            {
                // The 15th of next month, which is in the next month whatever today's day is.
                var next = new DateTime(Today.Year, Today.Month, 1).AddMonths(1).AddDays(14);
                Seed(app, 1, "Own planning", Today.AddHours(9), Today.AddHours(10));
                Seed(app, 1, "Later planning", next.AddHours(9), next.AddHours(10));
                app.Menu("Calendar");
                app.Screen.WaitFor("Own planning");

                // image 2 moves forward one month and image 1 moves back; each move reloads that
                // month's events.
                var screen = app.Run("tap image 2");
                Assert.Contains("picker 1: " + Month(next) + "\npicker 2: " + next.Year + "\n", screen);
                Assert.Contains("> Later planning", Day(screen, next));
                Assert.DoesNotContain("Own planning", screen);

                screen = app.Run("tap image 1");
                Assert.Contains("picker 1: " + Month(Today) + "\npicker 2: " + Today.Year + "\n", screen);
                Assert.Contains("> Own planning", Day(screen, Today));
                Assert.DoesNotContain("Later planning", screen);
            }
        }

        [Fact]
        public void AMonthThatCannotLoadSaysSoAndThePageIsNotLeftBusy()
        {
            using (var app = Calendar())
            {
                // The back office is stopped so loading the next month fails.
                app.BackOffice.Stop();

                // Carriage returns are removed so the check holds when the message uses CRLF.
                Assert.Contains("-- alert: Error --\nLoading list failed", app.Run("tap image 2").Replace("\r", ""));
                // After the alert is dismissed the page must no longer be marked busy, and no
                // unhandled error may have been recorded.
                Assert.DoesNotContain("(busy)", app.Run("answer OK"));
                Assert.Empty(Platform.Errors);
            }
        }

        [Fact]
        public void DeletedEventLeavesTheBackOfficeAndTheMonth()
        {
            using (var app = AppHarness.SignedIn())
            {
                Seed(app, 1, "Own planning", Today.AddHours(9), Today.AddHours(10));
                app.Menu("Calendar");
                app.Screen.WaitFor("Own planning");
                app.Run("tap Own planning");
                app.Run("tap Delete");
                // Answering No must leave the row in place.
                app.Run("answer No");
                Assert.Single(Stored(app, "Own planning"));

                app.Run("tap Delete");
                app.Run("answer Yes");
                // The detail page closes only once the back office has deleted the event.
                var screen = app.Screen.WaitFor("== Events ==");

                Assert.Empty(Stored(app, "Own planning"));
                Assert.Contains("== Events ==", screen);
                Assert.DoesNotContain("Own planning", screen);
            }
        }

        [Fact]
        public void SavingWithoutATitleOrEndingBeforeItStartsShowsThePagesMessage()
        {
            using (var app = Calendar())
            {
                var day = Today.ToString("yyyy-MM-dd");
                app.Run("tap Add");
                app.Run("pick \"date 1\" " + day);
                app.Run("pick \"date 3\" " + day);
                app.Run("pick \"time 2\" 10:00");
                // Dates and start time are set but the title is empty, so saving is refused with
                // the title message.
                var screen = app.Run("tap Done");
                Assert.Contains("An event needs a title.", screen);
                app.Run("answer OK");

                // Ending 09:00 the next day, then moving the end back to the same day.
                app.Run("type Title Board meeting");
                // The end is set to 09:00 tomorrow, then the end date is moved back to today, so
                // the end (09:00) is before the start (10:00) on the same day.
                app.Run("pick \"date 3\" " + Today.AddDays(1).ToString("yyyy-MM-dd"));
                app.Run("pick \"time 4\" 09:00");
                app.Run("pick \"date 3\" " + day);
                screen = app.Run("tap Done");
                Assert.Contains("An event cannot end before it starts.", screen);
                app.Run("answer OK");

                // Ending the day before it starts.
                app.Run("pick \"date 3\" " + Today.AddDays(-1).ToString("yyyy-MM-dd"));
                screen = app.Run("tap Done");
                Assert.Contains("An event cannot end before it starts.", screen);
                app.Run("answer OK");

                // None of the refused saves may have written a row.
                Assert.Empty(Stored(app, "Board meeting"));
            }
        }
    }
}
