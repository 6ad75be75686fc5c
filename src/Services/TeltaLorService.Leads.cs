using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Mobile.Core.Models;
using Mobile.Core.Services.Solnenia;

namespace Mobile.Core.Services
{
    /// <summary>
    /// Leads and calendars: read through OData, and written through the OData sets the back office
    /// lets the app write (Leads, CalendarItems). Every write drops the cached reads it changes.
    /// </summary>
    public partial class TeltaLorService : IDataService
    {
        /// <summary>
        /// CalendarPrivacyTypeID of an item only its owner sees.
        /// </summary>
        private const int PrivateCalendarPrivacyTypeID = 2;

        #region Leads

        /// <summary>
        /// The customer's leads by name (OData Leads), cached for an hour under Leads_{customer}.
        /// </summary>
        public async Task<Lead[]> GetLeadsAsync(int customerID)
        {
            return await App.Cache.GetAsync(string.Format("Leads_{0}", customerID), CacheInterval.Hours(1), async () =>
            {
                var request = new ODataRequest(rowcount: 50)
                {
                    Entity = "Leads",
                    Where = new ODataFilter("CustomerID == {0}", customerID),
                    OrderBy = "LastName, FirstName",
                };

                return await SolneniaApi.SelectAllAsync(SolneniaApi.OData2(), request, async (ctx, req) =>
                {
                    var data = EnsureSuccess(await ctx.GetAsync(req));
                    return data.Select(c => c.ToObject<Lead>()).ToArray();
                });
            });
        }

        /// <summary>
        /// One lead (OData Leads by LeadID), cached for an hour under Lead_{leadID}; null when the
        /// back office holds none.
        /// </summary>
        public async Task<Lead> GetLeadAsync(Guid leadID)
        {
            return await App.Cache.GetAsync(LeadKey(leadID), CacheInterval.Hours(1), async () =>
            {
                var request = new ODataRequest(rowcount: 1)
                {
                    Entity = "Leads",
                    Where = new ODataFilter("LeadID == {0}", leadID),
                };

                var data = EnsureSuccess(await SolneniaApi.OData2().GetAsync(request)).FirstOrDefault();
                return data != null ? data.ToObject<Lead>() : null;
            });
        }

        /// <summary>
        /// Adds the lead (POST Leads) and answers it as the back office saved it. A lead without an
        /// ID or customer gets a new ID and the signed-in customer.
        /// </summary>
        public async Task<Lead> InsertLeadAsync(Lead lead)
        {
            if (lead.LeadID == Guid.Empty)
                lead.LeadID = Guid.NewGuid();
            if (lead.CustomerID == 0 && App.Identity != null)
                lead.CustomerID = App.Identity.CustomerID;

            var saved = await SolneniaApi.OData2().WriteAsync("POST", "Leads", lead);
            await InvalidateLeadAsync(lead);

            return saved != null ? saved.ToObject<Lead>() : lead;
        }

        /// <summary>
        /// Saves the lead's fields (MERGE Leads(guid'...')) and answers it as the back office now
        /// holds it.
        /// </summary>
        public async Task<Lead> UpdateLeadAsync(Lead lead)
        {
            await SolneniaApi.OData2().WriteAsync("MERGE", LeadResource(lead.LeadID), lead);
            await InvalidateLeadAsync(lead);

            return await GetLeadAsync(lead.LeadID) ?? lead;
        }

        /// <summary>
        /// Removes the lead (DELETE Leads(guid'...')).
        /// </summary>
        public async Task DeleteLeadAsync(Lead lead)
        {
            await SolneniaApi.OData2().WriteAsync("DELETE", LeadResource(lead.LeadID), null);
            await InvalidateLeadAsync(lead);
        }

        private static string LeadKey(Guid leadID)
        {
            return string.Format("Lead_{0}", leadID);
        }

        private static string LeadResource(Guid leadID)
        {
            return string.Format("Leads(guid'{0}')", leadID);
        }

        private static async Task InvalidateLeadAsync(Lead lead)
        {
            await App.Cache.InvalidateAsync(LeadKey(lead.LeadID));
            await App.Cache.InvalidateAsync("Leads_{0}", lead.CustomerID);
            if (App.Identity != null && App.Identity.CustomerID != lead.CustomerID)
                await App.Cache.InvalidateAsync("Leads_{0}", App.Identity.CustomerID);
        }

        #endregion

        #region Calendars

        /// <summary>
        /// The calendars the customer sees: their own and the corporate ones (OData Calendars),
        /// cached for six hours under Calendars_{customer}.
        /// </summary>
        public async Task<List<Calendar>> GetCalendarsAsync(int customerID)
        {
            return await App.Cache.GetAsync(string.Format("Calendars_{0}", customerID), CacheInterval.Hours(6), async () =>
            {
                var request = new ODataRequest(rowcount: 0)
                {
                    Entity = "Calendars",
                    Where = new ODataFilter("CustomerID == {0} || CustomerID == {1}", customerID, App.SolneniaApiConfiguration.CorporateCustomerId),
                    OrderBy = "CalendarID",
                };

                var data = EnsureSuccess(await SolneniaApi.OData2().GetAsync(request));
                return data.Select(c => c.ToObject<Calendar>()).ToList();
            });
        }

        /// <summary>
        /// The calendar items that touch startDate..endDate and that the customer sees: their own,
        /// and the items on the calendars they see that are not private to someone else (OData
        /// CalendarItems), by start. Cached for fifteen minutes under
        /// CalendarItems_{customer}_{start}_{end}.
        /// </summary>
        public async Task<List<CalendarItem>> GetCalendarItemsAsync(int customerID, DateTime startDate, DateTime endDate)
        {
            var cachekey = string.Format("CalendarItems_{0}_{1:yyyyMMddHHmm}_{2:yyyyMMddHHmm}", customerID, startDate, endDate);
            return await App.Cache.GetAsync(cachekey, CacheInterval.Minutes(15), async () =>
            {
                var calendars = await GetCalendarsAsync(customerID);
                var seen = string.Join(" or ", calendars
                    .Select(c => new ODataFilter("CalendarID == {0}", c.CalendarID).Build())
                    .Concat(new[] { new ODataFilter("CustomerID == {0}", customerID).Build() }));

                var request = new ODataRequest(rowcount: 50)
                {
                    Entity = "CalendarItems",
                    Where = "(" + seen + ") and " + new ODataFilter("(CustomerID == {0} || CalendarPrivacyTypeID != {1}) && StartDate <= {2} && EndDate >= {3}",
                        customerID, PrivateCalendarPrivacyTypeID, endDate, startDate).Build(),
                    OrderBy = "StartDate, CalendarItemID",
                };

                var items = await SolneniaApi.SelectAllAsync(SolneniaApi.OData2(), request, async (ctx, req) =>
                {
                    var data = EnsureSuccess(await ctx.GetAsync(req));
                    return data.Select(c => c.ToObject<CalendarItem>()).ToArray();
                });
                return items.ToList();
            });
        }

        /// <summary>
        /// One calendar item (OData CalendarItems by ID), cached for fifteen minutes under
        /// CalendarItem_{id}; null when the back office holds none.
        /// </summary>
        public async Task<CalendarItem> GetCalendarItemAsync(int calendarItemID)
        {
            return await App.Cache.GetAsync(CalendarItemKey(calendarItemID), CacheInterval.Minutes(15), async () =>
            {
                var request = new ODataRequest(rowcount: 1)
                {
                    Entity = "CalendarItems",
                    Where = new ODataFilter("CalendarItemID == {0}", calendarItemID),
                };

                var data = EnsureSuccess(await SolneniaApi.OData2().GetAsync(request)).FirstOrDefault();
                return data != null ? data.ToObject<CalendarItem>() : null;
            });
        }

        /// <summary>
        /// Adds the event (POST CalendarItems) and answers it as the back office saved it, with its
        /// new CalendarItemID. Without a calendar it goes on the customer's own.
        /// </summary>
        public async Task<CalendarItem> InsertCalendarEventAsync(CalendarItem calendarEvent)
        {
            if (calendarEvent.CustomerID == null && App.Identity != null)
                calendarEvent.CustomerID = App.Identity.CustomerID;

            // The back office numbers new items itself.
            var entry = JObject.FromObject(calendarEvent);
            entry.Remove("CalendarItemID");

            var saved = await SolneniaApi.OData2().WriteAsync("POST", "CalendarItems", entry);
            await InvalidateCalendarItemsAsync(calendarEvent.CalendarItemID);

            return saved != null ? saved.ToObject<CalendarItem>() : calendarEvent;
        }

        /// <summary>
        /// Saves the event's fields (MERGE CalendarItems(id)) and answers it as the back office now
        /// holds it.
        /// </summary>
        public async Task<CalendarItem> UpdateCalendarItemAsync(CalendarItem calendarEvent)
        {
            await SolneniaApi.OData2().WriteAsync("MERGE", CalendarItemResource(calendarEvent.CalendarItemID), calendarEvent);
            await InvalidateCalendarItemsAsync(calendarEvent.CalendarItemID);

            return await GetCalendarItemAsync(calendarEvent.CalendarItemID) ?? calendarEvent;
        }

        /// <summary>
        /// Removes the event (DELETE CalendarItems(id)).
        /// </summary>
        public async Task DeleteEventAsync(CalendarItem calendarItem)
        {
            await SolneniaApi.OData2().WriteAsync("DELETE", CalendarItemResource(calendarItem.CalendarItemID), null);
            await InvalidateCalendarItemsAsync(calendarItem.CalendarItemID);
        }

        private static string CalendarItemKey(int calendarItemID)
        {
            return string.Format("CalendarItem_{0}", calendarItemID);
        }

        private static string CalendarItemResource(int calendarItemID)
        {
            return string.Format("CalendarItems({0})", calendarItemID);
        }

        /// <summary>
        /// Drops the item and every cached date range: an item shows in the ranges of every
        /// customer who sees its calendar.
        /// </summary>
        private static async Task InvalidateCalendarItemsAsync(int calendarItemID)
        {
            await App.Cache.InvalidateAsync(CalendarItemKey(calendarItemID));
            await App.Cache.InvalidateMatchingAsync("CalendarItems_");
            // A first item may have made the customer's own calendar.
            await App.Cache.InvalidateMatchingAsync("Calendars_");
        }

        #endregion
    }
}
