/*
 * Reads and records the signed-in customer's recent report activity in the local SQLite store,
 * keyed by customer ID. Both methods complete synchronously even though they return tasks.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Mobile.Core.Models;
using Mobile.Core.Services;
using Mobile.Core.Services.Solnenia;
using Xamarin;
using Xamarin.Forms;

namespace Mobile.Core.Services
{
    public class ReportService : IDisposable
    {
        public async Task<RecentActivityReportRecord[]> GetRecentReportActivityAsync()
        {
            var customer = App.Identity;
            if (customer != null)
                return App.Sqlite.GetRecentReportActivity(customer.CustomerID).ToArray();
            // With no identity, an empty array is returned rather than null, so callers can
            // enumerate it directly.
            return new RecentActivityReportRecord[0];
        }

        public async Task InsertRecentReportActivityAsync(string name, Type pageType)
        {
            var customer = App.Identity;
            // With no identity, the insert is silently skipped.
            if (customer != null)
                App.Sqlite.InsertRecentReportActivity(customer.CustomerID, name, pageType);
        }

        public void Dispose()
        {

        }
    }
}
