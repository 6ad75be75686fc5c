/*
 * Keeps a selected year and month, steps them one month at a time, and turns the calendar items
 * loaded for that month into a date-ordered list of days. Every path that changes the month ends
 * in OnMonthChanged, which raises the bound properties and Refresh together: the two setters and
 * the previous and next methods. GetEventsAsync reads the selection at the moment it runs, so it
 * loads whichever month is selected then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Mobile.Core.Models;
using Mobile.Core.Views.Events;
using Xamarin.Forms;

namespace Mobile.Core.ViewModels.Events
{
    /// <summary>
    /// A month of calendar events, one CalendarDay per day that has any. The month can be moved
    /// within last year, this year and next year (the years the page offers). Every change of
    /// month raises Refresh once; the page then loads the events and redraws.
    /// </summary>
    public class EventListViewModel : ViewModel
    {
        private List<CalendarDay> _events = new List<CalendarDay>();
        private int _selectedMonth;
        private int _selectedYear;
        private ICommand _tapCommand;

        public EventListViewModel()
        {
            _selectedMonth = DateTime.Today.Month;
            _selectedYear = DateTime.Today.Year;
        }

        public event EventHandler Refresh;

        public List<CalendarDay> Events
        {
            get { return _events; }
            set
            {
                if (_events == value) return;
                _events = value;
                OnPropertyChanged();
            }
        }

        public int SelectedMonth
        {
            get { return _selectedMonth; }
            set
            {
                // Values outside 1 to 12 are dropped without notice, and so is a repeat of the
                // current month, so Refresh fires only for a real change. SelectedYear has no such
                // range check.
                if (_selectedMonth == value || value < 1 || value > 12) return;
                _selectedMonth = value;
                OnMonthChanged();
            }
        }

        public int SelectedYear
        {
            get { return _selectedYear; }
            set
            {
                if (_selectedYear == value) return;
                _selectedYear = value;
                OnMonthChanged();
            }
        }

        public bool IsPreviousMonthAvailable
        {
            // Going back is blocked only when the month is January and the year is last year or
            // earlier. For example, February of last year still allows one step back to January.
            get { return SelectedYear > DateTime.Today.Year - 1 || SelectedMonth > 1; }
        }

        public bool IsNextMonthAvailable
        {
            // Going forward is blocked only when the month is December and the year is next year
            // or later.
            get { return SelectedYear < DateTime.Today.Year + 1 || SelectedMonth < 12; }
        }

        /// <summary>
        /// Opens the event whose CalendarItemID is the parameter.
        /// </summary>
        public ICommand TapCommand => _tapCommand ?? (_tapCommand =
            new Command(async calendarItemID => await App.Navigation.PushAsync(new EventDetailView(calendarItemID))));

        public Task GotoPreviousMonth()
        {
            if (IsPreviousMonthAvailable)
            {
                // AddMonths crosses the year boundary, so January of this year becomes December of
                // last year.
                var month = new DateTime(SelectedYear, SelectedMonth, 1).AddMonths(-1);
                SetMonth(month.Year, month.Month);
            }
            // Nothing here awaits anything. The Task return only lets callers await these methods
            // like the loaders.
            return Task.CompletedTask;
        }

        public Task GotoNextMonth()
        {
            if (IsNextMonthAvailable)
            {
                var month = new DateTime(SelectedYear, SelectedMonth, 1).AddMonths(1);
                SetMonth(month.Year, month.Month);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Loads the selected month's events: every calendar item the member sees that touches
        /// the month, listed under each of its days within the month.
        /// </summary>
        public async Task GetEventsAsync()
        {
            IsBusy = true;
            try
            {
                // The range passed to the service runs from the selected month's first day to the
                // value EndOfMonth gives for it. The loop below uses the same range to clip each
                // item's days.
                var firstDay = new DateTime(SelectedYear, SelectedMonth, 1);
                var lastDay = firstDay.EndOfMonth();

                // A null answer is treated as no items.
                var items = await App.DataService.GetCalendarItemsAsync(App.Identity.CustomerID, firstDay, lastDay) ?? new List<CalendarItem>();

                // SortedDictionary keys the days by date, so the resulting list comes out in
                // calendar order whatever days the items span.
                var days = new SortedDictionary<DateTime, List<CalendarItem>>();
                // Items without a start date are skipped. Ordering by start puts each day's items
                // in the order they begin.
                foreach (var item in items.Where(c => c.StartDate.HasValue).OrderBy(c => c.StartDate))
                {
                    var start = item.StartDate.Value.Date;
                    // An item with no end date, or with an end date not after its start, counts as
                    // a one-day item.
                    var end = item.EndDate.HasValue && item.EndDate.Value.Date > start ? item.EndDate.Value.Date : start;

                    // The item is listed under each day from the later of its start and the
                    // month's first day up to the earlier of its end and the month's last day. For
                    // example, an item running from the 28th of the previous month to the 3rd is
                    // listed under the 1st, 2nd and 3rd.
                    for (var day = start < firstDay ? firstDay : start; day <= end && day <= lastDay; day = day.AddDays(1))
                    {
                        List<CalendarItem> dayItems;
                        if (!days.TryGetValue(day, out dayItems))
                            days[day] = dayItems = new List<CalendarItem>();
                        dayItems.Add(item);
                    }
                }

                Events = days.Select(c => new CalendarDay { Day = c.Key, Events = c.Value }).ToList();
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void SetMonth(int year, int month)
        {
            // The fields are written directly rather than through the setters. A move that changes
            // both year and month then raises the notifications and Refresh once, not twice.
            _selectedYear = year;
            _selectedMonth = month;
            OnMonthChanged();
        }

        private void OnMonthChanged()
        {
            // Both selection properties and both availability flags are raised together, because
            // each flag depends on both month and year.
            OnPropertyChanged(nameof(SelectedMonth));
            OnPropertyChanged(nameof(SelectedYear));
            OnPropertyChanged(nameof(IsPreviousMonthAvailable));
            OnPropertyChanged(nameof(IsNextMonthAvailable));

            Refresh?.Invoke(this, EventArgs.Empty);
        }
    }
}
