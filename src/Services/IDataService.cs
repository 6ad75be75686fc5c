/*
 * Declares the data contract for the mobile app: precaching, login and subscription checks, auto
 * orders, leads, company news, wall items, calendars, orders and order pricing, catalog items,
 * customer and country data, ranks, commissions, periods, reports, payment methods, a message of
 * the day and embedded web content. Nearly all members return a Task, and most take a customer ID.
 * IOrderConfiguration is taken by both order pricing and item lookups.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TeltaLor;
using TeltaLor.WebService;
using Xamarin.Forms;
using Mobile.Core.Models;
using Mobile.Core.Markets;
using Mobile.Core.Services.Solnenia;
using Mobile.Core.ViewModels.Reports;

namespace Mobile.Core.Services
{
    public interface IDataService
    {
        //precache
        void PrecacheGlobalData();
        /// <summary>
        /// Both precache methods return void, so callers cannot await them or see their completion
        /// or failure through this interface.
        /// </summary>
        void PrecacheCustomerData();

        //login and subscription related
        Task<bool> CheckSubscriptionStatus(int customerID, int validSubID);
        /// <summary>
        /// Takes several subscription IDs where the overload above takes one; the signature does
        /// not say whether any or all must match.
        /// </summary>
        Task<bool> CheckSubscriptionStatus(int customerID, int[] validSubIDs);
        Task<LoginResponse> LoginAsync(string username, string password, System.Threading.CancellationToken cancellationToken);
        Task LogoutAsync(System.Threading.CancellationToken cancellationToken);
        Task<bool> IsAuthenticatedAsync();

        //auto orders
        Task<AutoOrderSummary[]> GetCustomerAutoOrderSummariesAsync(int customerID);
        Task<AutoOrder> GetCustomerAutoOrderAsync(int customerID, int autoOrderID);

        //leads
        Task<Lead> GetLeadAsync(Guid leadID);
        Task<Lead[]> GetLeadsAsync(int customerID);
        Task<Lead> UpdateLeadAsync(Lead lead);
        Task<Lead> InsertLeadAsync(Lead lead);
        /// <summary>
        /// Update and insert return a Lead, while delete returns a Task with no result; calendar
        /// items below follow the same shape.
        /// </summary>
        Task DeleteLeadAsync(Lead lead);

        //CompanyNews
        Task<CompanyNewsItem[]> GetCompanyNewsSummariesAsync(int customerID);
        Task<CompanyNewsItem> GetCompanyNewsItemAsync(int customerID, int companyNewsItemID);

        //CustomerWall
        Task<CustomerWallItem[]> GetCustomerWallItemsAsync(int customerID, int batchSize = 50, DateTime? startDate = null);

        //CalendarEvents
        Task<CalendarItem> GetCalendarItemAsync(int calendarItemID);
        Task<List<Calendar>> GetCalendarsAsync(int customerID);
        /// <summary>
        /// Calendar items need both a start and an end date, unlike the optional start date of wall
        /// items and order summaries.
        /// </summary>
        Task<List<CalendarItem>> GetCalendarItemsAsync(int customerID, DateTime startDate, DateTime endDate);
        Task<CalendarItem> UpdateCalendarItemAsync(CalendarItem calendarEvent);
        Task<CalendarItem> InsertCalendarEventAsync(CalendarItem calendarEvent);
        Task DeleteEventAsync(CalendarItem calendarItem);

        //orders
        Task<OrderSummary[]> GetCustomerOrderSummariesAsync(int customerID, int count = 20, DateTime? startDate = null);
        Task<Order> GetCustomerOrderAsync(int customerID, int orderID);
        /// <summary>
        /// shipMethodID and customerID default to null; configuration, items and address have no
        /// defaults and must be passed.
        /// </summary>
        Task<CalculatedOrder> CalculateOrderAsync(IOrderConfiguration configuration, IShoppingCartItem[] items, Models.Address address, int? shipMethodID = null, int? customerID = null);

        //Items
        Task<WebCategory[]> GetItemCategoriesAsync(int categoryID);
        Task<ItemSummary[]> GetItemSummariesAsync(int categoryID);
        Task<Item> GetItemAsync(int itemID, IOrderConfiguration configuration);
        Task<Item[]> GetItemsAsync(int[] itemIDs, IOrderConfiguration configuration);

        //Customer
        Task<CountryRegionCollection> GetCountryRegionsAsync(string countryCode);
        Task<Country[]> GetCountriesAsync();
        /// <summary>
        /// Keyed by country code like GetCountryRegionsAsync, but returns a plain CountryRegion
        /// array instead of a CountryRegionCollection.
        /// </summary>
        Task<CountryRegion[]> GetRegionsAsync(string countryCode);
        /// <summary>
        /// includeEnroller and includeSponsor both default to false, so a call with only the ID
        /// passes false for each.
        /// </summary>
        Task<Customer> GetCustomerAsync(int customerID, bool includeEnroller = false, bool includeSponsor = false);
        Task UpdateCustomerAsync(UpdateCustomerRequest request);


        //Customer/Preview
        Task<CustomerSite> GetCustomerSiteAsync(int customerID);

        //ranks
        Task<VolumeCollection> GetCustomerVolumesAsync(int customerID, int periodTypeID, int? periodID = null);
        Task<Rank[]> GetRanksAsync();
        /// <summary>
        /// Like the volumes call above, periodID is optional and defaults to null while
        /// periodTypeID must be given.
        /// </summary>
        Task<Rank> GetCustomerPaidRankAsync(int customerID, int periodTypeID, int? periodID = null);
        Task<CustomerRankQualification> GetCustomerRankQualificationsAsync(int customerID, int rankID);
        /// <summary>
        /// page defaults to 1 and rowcount to 50; this and the two progress methods below return
        /// Tasks but lack the Async suffix.
        /// </summary>
        Task<CustomerRankScore[]> GetDownlineRankScores(int customerID, int page = 1, int rowcount = 50);
        Task<CustomerRankProgress[]> GetCustomerRanksProgress(int customerID);
        Task<CustomerRankProgress[]> TestCustomerRanksProgress(int customerID);

        //commissions
        Task<ICommission[]> GetCustomerCommissionsAsync(int customerID);
        Task<Models.RealTimeCommission[]> GetCustomerRealTimeCommissionsAsync(int customerID);
        Task<Models.HistoricalCommission[]> GetCustomerHistoricalCommissionsAsync(int customerID);
        /// <summary>
        /// Bonuses are requested per commission run, so the caller needs a commissionRunID
        /// alongside the customer ID.
        /// </summary>
        Task<HistoricalCommissionBonus[]> GetCustomerHistoricalCommissionBonusesAsync(int customerID, int commissionRunID);

        //periods
        Task<Period[]> GetCustomerPeriodsAsync(List<Models.Period> periods);
        Task<Period> GetCurrentPeriodAsync(int periodTypeID);

        // reports
        Task<List<ReportDefinition>> GetReportsAsync(int reportTypeID);

        //customer personalization
        Task SetDefaultCustomerAvatar(int customerID);

        //payments
        Task<IPaymentMethod[]> GetCustomerPaymentMethodsAsync(int customerID);

        //set payment methods
        Task<Mobile.Core.Models.PaymentMethods.DirectDeposit> GetAccountDirectDepositAsync(int customerID);
        /// <summary>
        /// Each of these three setters takes one request object and returns a Task with no result
        /// value.
        /// </summary>
        Task SetAccountDirectDepositAsync(SetAccountDirectDepositRequest request);
        Task SetAccountCreditCardTokenAsync(SetAccountCreditCardTokenRequest request);
        Task SetAccountCheckingAsync(SetAccountCheckingRequest request);

        //message of the day
        Task<string> GetMessageOfTheDayAsync();

        //web content
        WebViewContent GetPointAccountsContent(int customerID);
        /// <summary>
        /// Like GetPointAccountsContent above, this and the two getters below are synchronous and
        /// return WebViewContent directly, not a Task.
        /// </summary>
        WebViewContent GetShoppingContent(int customerID);
        WebViewContent GetEventsContent(int customerID);
        WebViewContent GetAutoOrdersContent(int customerID);
    }


}
