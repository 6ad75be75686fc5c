/*
 * Data shapes for the event calendar: a Calendar owned by a customer, the CalendarItem events on
 * it, and CalendarDay, which groups the events of one date. Every value-type field of CalendarItem
 * except its ID is nullable, so any of them may be absent.
 */
using System;
using System.Collections.Generic;

namespace Mobile.Core.Models
{
    public class Calendar
    {
        public int CalendarID { get; set; }
        public int CustomerID { get; set; }
        public string Description { get; set; }
        public int CalendarTypeID { get; set; }
    }

    /// <summary>
    /// An event. CalendarItemRepeatTypeID 1 to 6 is never, daily, weekly, biweekly, monthly,
    /// yearly.
    /// </summary>
    public class CalendarItem
    {
        public int CalendarItemID { get; set; }
        /// <summary>
        /// Nullable, unlike the IDs on Calendar, so an item can exist without naming a customer or
        /// a calendar.
        /// </summary>
        public int? CustomerID { get; set; }
        public int? CalendarID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int? CalendarItemTypeID { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int? CalendarItemStatusID { get; set; }
        public int? CalendarItemRepeatTypeID { get; set; }
        public string Location { get; set; }
        public bool? AllDay { get; set; }
        public int? CalendarPrivacyTypeID { get; set; }
        public bool? IsCorporate { get; set; }
        public string TimeZoneOffset { get; set; }
        public string TimeZoneID { get; set; }
    }

    /// <summary>
    /// One day of the event calendar and its events.
    /// </summary>
    public class CalendarDay
    {
        public CalendarDay()
        {
            // Starts as an empty list, not null, so events can be added to a new day without a
            // check.
            Events = new List<CalendarItem>();
        }

        public DateTime Day { get; set; }
        public List<CalendarItem> Events { get; set; }
    }
}
