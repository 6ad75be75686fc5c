// Back-office stand-in: the shape of the stand-in's data. Which entity sets exist, their keys, the
// navigation properties between them, the fields never shown through OData (passwords, card numbers)
// and which sets the OData contexts expose and let a client write.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BackOffice.Data
{
    /// <summary>A navigation property: rows of Target whose TargetKeys equal this row's LocalKeys.</summary>
    public sealed class Navigation
    {
        public string Name;
        public string Target;
        public string[] LocalKeys;
        public string[] TargetKeys;
        public bool Many;
    }

    public sealed class EntitySet
    {
        public string Name;
        public string[] Keys;
        /// <summary>New rows get the next integer (or a new GUID) for a single key left empty.</summary>
        public bool GeneratedKey;
        public readonly Dictionary<string, Navigation> Navigations = new Dictionary<string, Navigation>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Fields kept in the store but never answered through OData.</summary>
        public readonly HashSet<string> Hidden = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Whether OData clients may insert, update and delete rows.</summary>
        public bool Writable;

        public EntitySet Nav(string name, string target, string localKeys, string targetKeys = null, bool many = false)
        {
            var local = localKeys.Split(',').Select(k => k.Trim()).ToArray();
            Navigations[name] = new Navigation
            {
                Name = name,
                Target = target,
                LocalKeys = local,
                TargetKeys = targetKeys == null ? local : targetKeys.Split(',').Select(k => k.Trim()).ToArray(),
                Many = many
            };
            return this;
        }

        public EntitySet Hide(params string[] fields)
        {
            foreach (var f in fields) Hidden.Add(f);
            return this;
        }
    }

    public static class Schema
    {
        public static readonly Dictionary<string, EntitySet> Sets = new Dictionary<string, EntitySet>(StringComparer.OrdinalIgnoreCase);

        /// <summary>OData context path (relative to the base address) to the entity sets it answers.</summary>
        public static readonly Dictionary<string, string[]> Contexts = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        static EntitySet Set(string name, string keys, bool generated = false, bool writable = false)
        {
            var set = new EntitySet
            {
                Name = name,
                Keys = keys.Split(',').Select(k => k.Trim()).ToArray(),
                GeneratedKey = generated,
                Writable = writable
            };
            Sets[name] = set;
            return set;
        }

        static Schema()
        {
            // Customers and lookups
            Set("Customers", "CustomerID", generated: true)
                .Nav("CustomerType", "CustomerTypes", "CustomerTypeID")
                .Nav("CustomerStatus", "CustomerStatuses", "CustomerStatusID")
                .Nav("Rank", "Ranks", "RankID")
                .Nav("Enroller", "Customers", "EnrollerID", "CustomerID")
                .Nav("Sponsor", "Customers", "SponsorID", "CustomerID")
                .Nav("Language", "Languages", "LanguageID")
                .Hide("Password", "PasswordHash", "PasswordSalt");
            Set("CustomerTypes", "CustomerTypeID");
            Set("CustomerStatuses", "CustomerStatusID");
            Set("Languages", "LanguageID");
            Set("CustomerSites", "CustomerID")
                .Nav("Customer", "Customers", "CustomerID");

            // Subscriptions
            Set("Subscriptions", "SubscriptionID");
            Set("SubscriptionStatuses", "SubscriptionStatusID");
            Set("CustomerSubscriptions", "CustomerID,SubscriptionID")
                .Nav("Customer", "Customers", "CustomerID")
                .Nav("Subscription", "Subscriptions", "SubscriptionID")
                .Nav("SubscriptionStatus", "SubscriptionStatuses", "SubscriptionStatusID");

            // Periods, ranks, volumes, commissions
            Set("PeriodTypes", "PeriodTypeID");
            Set("Periods", "PeriodTypeID,PeriodID")
                .Nav("PeriodType", "PeriodTypes", "PeriodTypeID");
            Set("Ranks", "RankID");
            Set("PeriodVolumes", "CustomerID,PeriodTypeID,PeriodID")
                .Nav("Customer", "Customers", "CustomerID")
                .Nav("Period", "Periods", "PeriodTypeID,PeriodID")
                .Nav("PaidRank", "Ranks", "PaidRankID", "RankID")
                .Nav("Rank", "Ranks", "RankID");
            Set("PeriodRankScores", "CustomerID,PeriodTypeID,PeriodID,PaidRankID")
                .Nav("Customer", "Customers", "CustomerID")
                .Nav("Period", "Periods", "PeriodTypeID,PeriodID")
                .Nav("PaidRank", "Ranks", "PaidRankID", "RankID");
            Set("DownlinePeriodRankScores", "TopCustomerID,CustomerID,PeriodTypeID,PeriodID")
                .Nav("Customer", "Customers", "CustomerID")
                .Nav("Period", "Periods", "PeriodTypeID,PeriodID")
                .Nav("Rank", "Ranks", "RankID");
            Set("CommissionRuns", "CommissionRunID")
                .Nav("Period", "Periods", "PeriodTypeID,PeriodID")
                .Nav("PeriodType", "PeriodTypes", "PeriodTypeID");
            Set("Commissions", "CommissionRunID,CustomerID")
                .Nav("Customer", "Customers", "CustomerID")
                .Nav("CommissionRun", "CommissionRuns", "CommissionRunID")
                .Nav("PaidRank", "Ranks", "PaidRankID", "RankID")
                .Nav("CommissionBonuses", "CommissionBonuses", "CommissionRunID,CustomerID", many: true);
            Set("Bonuses", "BonusID");
            Set("CommissionBonuses", "CommissionRunID,CustomerID,BonusID")
                .Nav("Customer", "Customers", "CustomerID")
                .Nav("CommissionRun", "CommissionRuns", "CommissionRunID")
                .Nav("Bonus", "Bonuses", "BonusID");

            // Items and categories
            Set("Items", "ItemID")
                .Nav("Prices", "ItemPrices", "ItemID", many: true)
                .Nav("WebCategories", "WebCategoryItems", "ItemID", many: true);
            Set("ItemPrices", "ItemID,CurrencyCode,PriceTypeID")
                .Nav("Item", "Items", "ItemID");
            Set("WebCategories", "WebCategoryID")
                .Nav("Parent", "WebCategories", "ParentID", "WebCategoryID")
                .Nav("Children", "WebCategories", "WebCategoryID", "ParentID", many: true)
                .Nav("Items", "WebCategoryItems", "WebCategoryID", many: true);
            Set("WebCategoryItems", "WebCategoryID,ItemID")
                .Nav("WebCategory", "WebCategories", "WebCategoryID")
                .Nav("Item", "Items", "ItemID");
            Set("ShipMethods", "ShipMethodID");
            Set("Warehouses", "WarehouseID");
            Set("PriceTypes", "PriceTypeID");
            Set("Currencies", "CurrencyCode");

            // Orders and auto orders
            Set("OrderStatuses", "OrderStatusID");
            Set("PaymentTypes", "PaymentTypeID");
            Set("Orders", "OrderID", generated: true)
                .Nav("Customer", "Customers", "CustomerID")
                .Nav("OrderStatus", "OrderStatuses", "OrderStatusID")
                .Nav("ShipMethod", "ShipMethods", "ShipMethodID")
                .Nav("Details", "OrderDetails", "OrderID", many: true)
                .Nav("Payments", "Payments", "OrderID", many: true)
                .Hide("VolumesPosted");
            Set("OrderDetails", "OrderID,OrderLine")
                .Nav("Order", "Orders", "OrderID")
                .Nav("Item", "Items", "ItemID");
            Set("Payments", "PaymentID", generated: true)
                .Nav("Order", "Orders", "OrderID")
                .Nav("PaymentType", "PaymentTypes", "PaymentTypeID");
            Set("AutoOrderStatuses", "AutoOrderStatusID");
            Set("AutoOrderFrequencyTypes", "AutoOrderFrequencyTypeID");
            Set("AutoOrderPaymentTypes", "AutoOrderPaymentTypeID");
            Set("AutoOrders", "AutoOrderID", generated: true)
                .Nav("Customer", "Customers", "CustomerID")
                .Nav("AutoOrderStatus", "AutoOrderStatuses", "AutoOrderStatusID")
                .Nav("FrequencyType", "AutoOrderFrequencyTypes", "FrequencyTypeID", "AutoOrderFrequencyTypeID")
                .Nav("AutoOrderPaymentType", "AutoOrderPaymentTypes", "AutoOrderPaymentTypeID")
                .Nav("ShipMethod", "ShipMethods", "ShipMethodID")
                .Nav("Details", "AutoOrderDetails", "AutoOrderID", many: true);
            Set("AutoOrderDetails", "AutoOrderID,AutoOrderDetailID")
                .Nav("AutoOrder", "AutoOrders", "AutoOrderID")
                .Nav("Item", "Items", "ItemID");

            // Countries
            Set("Countries", "CountryCode")
                .Nav("Regions", "CountryRegions", "CountryCode", many: true);
            Set("CountryRegions", "CountryCode,RegionCode")
                .Nav("Country", "Countries", "CountryCode")
                .Hide("TaxRate");

            // Leads and calendars: the sets the app writes through OData
            Set("Leads", "LeadID", generated: true, writable: true)
                .Nav("Customer", "Customers", "CustomerID");
            Set("CalendarTypes", "CalendarTypeID");
            Set("Calendars", "CalendarID", generated: true)
                .Nav("Customer", "Customers", "CustomerID")
                .Nav("CalendarType", "CalendarTypes", "CalendarTypeID")
                .Nav("CalendarItems", "CalendarItems", "CalendarID", many: true);
            Set("CalendarItemTypes", "CalendarItemTypeID");
            Set("CalendarItemStatuses", "CalendarItemStatusID");
            Set("CalendarItemRepeatTypes", "CalendarItemRepeatTypeID");
            Set("CalendarPrivacyTypes", "CalendarPrivacyTypeID");
            Set("CalendarItems", "CalendarItemID", generated: true, writable: true)
                .Nav("Calendar", "Calendars", "CalendarID")
                .Nav("Customer", "Customers", "CustomerID")
                .Nav("CalendarItemType", "CalendarItemTypes", "CalendarItemTypeID")
                .Nav("CalendarItemStatus", "CalendarItemStatuses", "CalendarItemStatusID")
                .Nav("CalendarItemRepeatType", "CalendarItemRepeatTypes", "CalendarItemRepeatTypeID")
                .Nav("CalendarPrivacyType", "CalendarPrivacyTypes", "CalendarPrivacyTypeID");

            // Corporate content
            Set("CompanyNewsItems", "CompanyNewsItemID", generated: true);
            Set("CustomerWallItems", "CustomerWallItemID", generated: true)
                .Nav("Customer", "Customers", "CustomerID");

            // Mobile reporting
            Set("ReportTypes", "ReportTypeID");
            Set("Reports", "ReportID")
                .Nav("ReportType", "ReportTypes", "ReportTypeID");

            var reportingSets = new[] { "Reports", "ReportTypes" };
            var customSets = new[] { "DownlinePeriodRankScores" };
            Contexts["odata2"] = Sets.Keys.Where(k => !reportingSets.Contains(k) && !customSets.Contains(k)).ToArray();
            Contexts["odata/customreports"] = customSets;
            Contexts["odata/mobilereporting"] = reportingSets;
        }

        public static EntitySet Get(string name)
        {
            EntitySet set;
            return Sets.TryGetValue(name, out set) ? set : null;
        }
    }
}
