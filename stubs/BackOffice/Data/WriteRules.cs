// Back-office stand-in: the checks and derived fields the back office applies when a client writes
// a lead or a calendar item through OData. A broken rule is answered as HTTP 400 with its message.
using System;
using System.Linq;
using BackOffice.OData;
using Newtonsoft.Json.Linq;

namespace BackOffice.Data
{
    public static class WriteRules
    {
        public const int CorporateCustomerID = 5;

        public static void Apply(DataStore store, string set, JObject row)
        {
            switch (set)
            {
                case "Leads": Lead(store, row); break;
                case "CalendarItems": CalendarItem(store, row); break;
            }
        }

        static int? Int(JToken t) { return t == null || t.Type == JTokenType.Null ? (int?)null : (int)t; }
        static bool Blank(JToken t) { return t == null || t.Type == JTokenType.Null || string.IsNullOrWhiteSpace((string)t); }

        static void Lead(DataStore store, JObject row)
        {
            var customerID = Int(row["CustomerID"]);
            if (customerID == null || store.Customer(customerID.Value) == null)
                throw new ODataException("Leads: CustomerID " + (customerID?.ToString() ?? "(none)") + " is not a customer.");
            if (Blank(row["FirstName"]) && Blank(row["LastName"]) && Blank(row["Company"]))
                throw new ODataException("Leads: a lead needs a first name, a last name or a company.");
            var email = (string)row["Email"];
            if (!string.IsNullOrWhiteSpace(email) && (!email.Contains('@') || email.Trim().Contains(' ')))
                throw new ODataException("Leads: '" + email + "' is not an e-mail address.");
        }

        static void CalendarItem(DataStore store, JObject row)
        {
            var customerID = Int(row["CustomerID"]);
            if (customerID == null || store.Customer(customerID.Value) == null)
                throw new ODataException("CalendarItems: CustomerID " + (customerID?.ToString() ?? "(none)") + " is not a customer.");
            if (Blank(row["Title"]))
                throw new ODataException("CalendarItems: Title is required.");
            var calendarID = Int(row["CalendarID"]);
            JObject calendar;
            if (calendarID == null)
            {
                // No calendar named: the customer's own (personal) calendar, made on first use.
                calendar = store.Rows("Calendars").FirstOrDefault(c => (int)c["CustomerID"] == customerID.Value && (int)c["CalendarTypeID"] == 1);
                if (calendar == null)
                {
                    var owner = store.Customer(customerID.Value);
                    calendar = store.Insert("Calendars", new JObject
                    {
                        ["CalendarID"] = null,
                        ["CustomerID"] = customerID.Value,
                        ["Description"] = ((string)owner["FirstName"] + "'s Calendar").Trim(),
                        ["CalendarTypeID"] = 1
                    });
                }
                row["CalendarID"] = calendar["CalendarID"];
            }
            else
            {
                calendar = store.Find("Calendars", calendarID.Value);
                if (calendar == null) throw new ODataException("CalendarItems: CalendarID " + calendarID + " is not a calendar.");
            }
            var start = row["StartDate"];
            var end = row["EndDate"];
            if (start == null || start.Type != JTokenType.Date) throw new ODataException("CalendarItems: StartDate is required.");
            if (end == null || end.Type == JTokenType.Null) row["EndDate"] = end = start;
            if ((DateTime)end < (DateTime)start) throw new ODataException("CalendarItems: EndDate is before StartDate.");
            var lookups = new[]
            {
                new[] { "CalendarItemTypeID", "CalendarItemTypes" },
                new[] { "CalendarItemStatusID", "CalendarItemStatuses" },
                new[] { "CalendarItemRepeatTypeID", "CalendarItemRepeatTypes" },
                new[] { "CalendarPrivacyTypeID", "CalendarPrivacyTypes" }
            };
            foreach (var pair in lookups)
            {
                var lookup = pair[0];
                var set = pair[1];
                var v = Int(row[lookup]);
                if (v != null && store.Find(set, v.Value) == null) throw new ODataException("CalendarItems: " + lookup + " " + v + " is not one of " + set + ".");
            }
            if (row["CalendarItemRepeatTypeID"] == null || row["CalendarItemRepeatTypeID"].Type == JTokenType.Null) row["CalendarItemRepeatTypeID"] = 1;
            if (row["CalendarItemStatusID"] == null || row["CalendarItemStatusID"].Type == JTokenType.Null) row["CalendarItemStatusID"] = 1;
            if (row["AllDay"] == null || row["AllDay"].Type == JTokenType.Null) row["AllDay"] = false;
            // An item is corporate when it sits on the corporate calendar; that is not the client's to say.
            row["IsCorporate"] = (int)calendar["CustomerID"] == CorporateCustomerID;
        }
    }
}
