using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TeltaLor.WebService;
using Mobile.Core.Markets;
using Mobile.Core.Models;
using Mobile.Core.Services.Solnenia;

namespace Mobile.Core.Services
{
    /// <summary>
    /// Countries and regions, the shop (categories, items, pricing a cart), orders and auto
    /// orders.
    /// </summary>
    public partial class TeltaLorService : IDataService
    {
        /// <summary>
        /// AutoOrderStatusID of an auto order the customer removed; it is no longer listed.
        /// </summary>
        private const int DeletedAutoOrderStatusID = 1;

        #region Countries and regions

        /// <summary>
        /// The countries the back office serves (OData Countries), cached for a day under
        /// Countries.
        /// </summary>
        public async Task<Country[]> GetCountriesAsync()
        {
            return await App.Cache.GetAsync("Countries", CacheInterval.Days(1), async () =>
            {
                var request = new ODataRequest(rowcount: 0)
                {
                    Entity = "Countries",
                    OrderBy = "CountryDescription",
                };

                var data = EnsureSuccess(await SolneniaApi.OData2().GetAsync(request));
                return data.Select(c => c.ToObject<Country>()).ToArray();
            });
        }

        /// <summary>
        /// The regions (states, provinces) of one country (OData CountryRegions), cached for a day
        /// under Regions_{countryCode}. A country without regions gives none.
        /// </summary>
        public async Task<CountryRegion[]> GetRegionsAsync(string countryCode)
        {
            return await App.Cache.GetAsync(string.Format("Regions_{0}", countryCode), CacheInterval.Days(1), async () =>
            {
                var request = new ODataRequest(rowcount: 0)
                {
                    Entity = "CountryRegions",
                    Where = new ODataFilter("CountryCode == {0}", countryCode),
                    OrderBy = "RegionDescription",
                };

                var data = EnsureSuccess(await SolneniaApi.OData2().GetAsync(request));
                return data.Select(c => c.ToObject<CountryRegion>()).ToArray();
            });
        }

        /// <summary>
        /// The countries with the regions of countryCode, from the two cached reads above.
        /// </summary>
        public async Task<CountryRegionCollection> GetCountryRegionsAsync(string countryCode)
        {
            return new CountryRegionCollection
            {
                CountryCode = countryCode,
                Countries = await GetCountriesAsync(),
                Regions = await GetRegionsAsync(countryCode),
            };
        }

        #endregion

        #region Items

        /// <summary>
        /// The subcategories of a shop category (OData WebCategories whose ParentID is
        /// categoryID), in their sort order, cached for six hours under ItemCategories_{id}.
        /// </summary>
        public async Task<WebCategory[]> GetItemCategoriesAsync(int categoryID)
        {
            return await App.Cache.GetAsync(string.Format("ItemCategories_{0}", categoryID), CacheInterval.Hours(6), async () =>
            {
                var request = new ODataRequest(rowcount: 0)
                {
                    Entity = "WebCategories",
                    Where = new ODataFilter("ParentID == {0}", categoryID),
                    OrderBy = "SortOrder",
                };

                var data = EnsureSuccess(await SolneniaApi.OData2().GetAsync(request));
                return data.Select(c => c.ToObject<WebCategory>()).ToArray();
            });
        }

        /// <summary>
        /// The items of a shop category (OData WebCategoryItems with each Item and its Prices), in
        /// the category's sort order, priced for the signed-in customer's market orders. Items
        /// without a price there are left out. Cached for an hour under
        /// ItemSummaries_{category}_{currency}_{priceType}.
        /// </summary>
        public async Task<ItemSummary[]> GetItemSummariesAsync(int categoryID)
        {
            var market = App.Identity != null ? App.Identity.Market : MarketManager.GetMarket(null);
            var configuration = market.Configurations.Orders;
            var cachekey = string.Format("ItemSummaries_{0}_{1}_{2}", categoryID, configuration.CurrencyCode, configuration.PriceTypeID);

            return await App.Cache.GetAsync(cachekey, CacheInterval.Hours(1), async () =>
            {
                var request = new ODataRequest(rowcount: 0)
                {
                    Entity = "WebCategoryItems",
                    Expand = "Item,Item.Prices",
                    Where = new ODataFilter("WebCategoryID == {0}", categoryID),
                    OrderBy = "SortOrder",
                };

                var data = EnsureSuccess(await SolneniaApi.OData2().GetAsync(request));
                return data
                    .Select(c => c["Item"])
                    .Where(item => item != null && item.Type == JTokenType.Object)
                    .Select(item => new { Item = item, Price = PriceOf(item, configuration) })
                    .Where(c => c.Price != null)
                    .Select(c => new ItemSummary
                    {
                        ItemID = (int)c.Item["ItemID"],
                        ItemCode = (string)c.Item["ItemCode"],
                        ItemDescription = (string)c.Item["ItemDescription"],
                        ImageUrl = (string)c.Item["ImageUrl"],
                        Price = (decimal)c.Price["Price"],
                    })
                    .ToArray();
            });
        }

        /// <summary>
        /// One item priced for configuration, or null when the back office does not sell it there.
        /// </summary>
        public async Task<Item> GetItemAsync(int itemID, IOrderConfiguration configuration)
        {
            var items = await GetItemsAsync(new[] { itemID }, configuration);
            return items.FirstOrDefault();
        }

        /// <summary>
        /// The items (OData Items with their Prices) priced in the configuration's currency and
        /// price type; an item without such a price is left out. Cached for an hour under
        /// Items_{warehouse}_{currency}_{priceType}_{ids}.
        /// </summary>
        public async Task<Item[]> GetItemsAsync(int[] itemIDs, IOrderConfiguration configuration)
        {
            var ids = (itemIDs ?? new int[0]).Distinct().OrderBy(c => c).ToArray();
            if (ids.Length == 0)
                return new Item[0];

            var cachekey = string.Format("Items_{0}_{1}_{2}_{3}", configuration.WarehouseID, configuration.CurrencyCode, configuration.PriceTypeID, string.Join("-", ids));
            return await App.Cache.GetAsync(cachekey, CacheInterval.Hours(1), async () =>
            {
                var request = new ODataRequest(rowcount: 0)
                {
                    Entity = "Items",
                    Expand = "Prices",
                    Where = string.Join(" or ", ids.Select(id => new ODataFilter("ItemID == {0}", id).Build())),
                    OrderBy = "ItemID",
                };

                var data = EnsureSuccess(await SolneniaApi.OData2().GetAsync(request));
                return data
                    .Select(item => new { Item = item, Price = PriceOf(item, configuration) })
                    .Where(c => c.Price != null)
                    .Select(c => new Item
                    {
                        ItemID = (int)c.Item["ItemID"],
                        ItemCode = (string)c.Item["ItemCode"],
                        ItemDescription = (string)c.Item["ItemDescription"],
                        ImageUrl = (string)c.Item["ImageUrl"],
                        ShortDetail = (string)c.Item["ShortDetail"],
                        LongDetail = (string)c.Item["LongDetail"],
                        Price = (decimal)c.Price["Price"],
                        BusinessVolume = (decimal?)c.Price["BusinessVolume"] ?? 0,
                        CommissionableVolume = (decimal?)c.Price["CommissionableVolume"] ?? 0,
                    })
                    .ToArray();
            });
        }

        /// <summary>
        /// The item's price row (from its expanded Prices) in the configuration's currency and
        /// price type; null when it has none.
        /// </summary>
        private static JToken PriceOf(JToken item, IOrderConfiguration configuration)
        {
            return Many(item["Prices"]).FirstOrDefault(p =>
                string.Equals((string)p["CurrencyCode"], configuration.CurrencyCode, StringComparison.OrdinalIgnoreCase)
                && (int?)p["PriceTypeID"] == configuration.PriceTypeID);
        }

        #endregion

        #region Orders

        /// <summary>
        /// Prices the cart lines for the configuration and address (SOAP CalculateOrder), with the
        /// ship methods that serve the address. Without a ship method the configuration's default
        /// is used; without an address the back office uses the customer's main address. Not
        /// cached.
        /// </summary>
        public async Task<CalculatedOrder> CalculateOrderAsync(IOrderConfiguration configuration, IShoppingCartItem[] items, Models.Address address, int? shipMethodID = null, int? customerID = null)
        {
            var request = new CalculateOrderRequest
            {
                CustomerID = customerID ?? 0,
                WarehouseID = configuration.WarehouseID,
                PriceType = configuration.PriceTypeID,
                CurrencyCode = configuration.CurrencyCode,
                ShipMethodID = shipMethodID.HasValue && shipMethodID.Value > 0 ? shipMethodID.Value : configuration.DefaultShipMethodID,
                Details = OrderDetails.From(items),
                ReturnShipMethods = true,
            };
            if (address != null)
            {
                request.Address1 = address.Address1;
                request.Address2 = address.Address2;
                request.City = address.City;
                request.State = address.State;
                request.Zip = address.Zip;
                request.Country = address.Country;
            }

            var response = EnsureSuccess(await SolneniaApi.WebService().CalculateOrderAsync(request));

            return new CalculatedOrder
            {
                ShipMethodID = response.ShipMethodID,
                ShipMethods = (response.ShipMethods ?? new ShipMethodResponse[0]).Select(c => new ShipMethod
                {
                    ShipMethodID = c.ShipMethodID,
                    ShipMethodDescription = c.Description,
                    ShippingTotal = c.ShippingAmount,
                }).ToArray(),
                SubTotal = response.SubTotal,
                ShippingTotal = response.ShippingTotal,
                TaxTotal = response.TaxTotal,
                Total = response.Total,
                BusinessVolumeTotal = response.BusinessVolumeTotal,
                CommissionableVolumeTotal = response.CommissionableVolumeTotal,
            };
        }

        /// <summary>
        /// A page of the customer's orders, newest first (OData Orders with OrderStatus): count
        /// orders placed on or before startDate, or the newest ones without it.
        /// Cached for fifteen minutes under OrderSummaries_{customer}_{count}_{startDate}.
        /// </summary>
        public async Task<OrderSummary[]> GetCustomerOrderSummariesAsync(int customerID, int count = 20, DateTime? startDate = null)
        {
            var cachekey = string.Format("OrderSummaries_{0}_{1}_{2}", customerID, count, startDate.HasValue ? startDate.Value.Ticks.ToString() : "latest");
            return await App.Cache.GetAsync(cachekey, CacheInterval.Minutes(15), async () =>
            {
                var request = new ODataRequest(page: 1, rowcount: count)
                {
                    Entity = "Orders",
                    Expand = "OrderStatus",
                    Where = startDate.HasValue
                        ? new ODataFilter("CustomerID == {0} && OrderDate <= {1}", customerID, startDate.Value)
                        : new ODataFilter("CustomerID == {0}", customerID),
                    OrderBy = "OrderDate desc, OrderID desc",
                };

                var data = EnsureSuccess(await SolneniaApi.OData2().GetAsync(request));
                return data.Select(c => new OrderSummary
                {
                    OrderID = (int)c["OrderID"],
                    OrderDate = (DateTime)c["OrderDate"],
                    OrderStatusID = (int)c["OrderStatusID"],
                    OrderStatus = As<OrderStatus>(c["OrderStatus"]),
                    Total = (decimal)c["Total"],
                    DetailCount = (int?)c["DetailCount"] ?? 0,
                }).ToArray();
            });
        }

        /// <summary>
        /// One of the customer's orders with its lines, payments and recipient (OData Orders),
        /// cached for fifteen minutes under Order_{customer}_{order}; null when the customer has
        /// no such order.
        /// </summary>
        public async Task<Order> GetCustomerOrderAsync(int customerID, int orderID)
        {
            return await App.Cache.GetAsync(string.Format("Order_{0}_{1}", customerID, orderID), CacheInterval.Minutes(15), async () =>
            {
                var request = new ODataRequest(rowcount: 1)
                {
                    Entity = "Orders",
                    Expand = "OrderStatus,Details,Payments,Payments.PaymentType",
                    Where = new ODataFilter("CustomerID == {0} && OrderID == {1}", customerID, orderID),
                };

                var data = EnsureSuccess(await SolneniaApi.OData2().GetAsync(request)).FirstOrDefault();
                if (data == null)
                    return null;

                return new Order
                {
                    OrderID = (int)data["OrderID"],
                    CustomerID = (int)data["CustomerID"],
                    OrderDate = (DateTime)data["OrderDate"],
                    OrderStatusID = (int)data["OrderStatusID"],
                    OrderStatus = As<OrderStatus>(data["OrderStatus"]),
                    CurrencyCode = (string)data["CurrencyCode"],
                    ShipMethodID = (int?)data["ShipMethodID"] ?? 0,
                    SubTotal = (decimal)data["SubTotal"],
                    ShippingTotal = (decimal)data["ShippingTotal"],
                    TaxTotal = (decimal)data["TaxTotal"],
                    Total = (decimal)data["Total"],
                    BusinessVolumeTotal = (decimal)data["BusinessVolumeTotal"],
                    CommissionableVolumeTotal = (decimal)data["CommissionableVolumeTotal"],
                    Details = Many(data["Details"]).Select(c => c.ToObject<OrderDetail>()).ToArray(),
                    Payments = Many(data["Payments"]).Select(c => c.ToObject<Payment>()).ToArray(),
                    Recipient = ToConsumer(data),
                };
            });
        }

        /// <summary>
        /// The ship-to recipient and address an order or auto order carries.
        /// </summary>
        private static Consumer ToConsumer(JToken data)
        {
            return new Consumer
            {
                FirstName = (string)data["FirstName"],
                LastName = (string)data["LastName"],
                Company = (string)data["Company"],
                Email = (string)data["Email"],
                Phone = (string)data["Phone"],
                Address1 = (string)data["Address1"],
                Address2 = (string)data["Address2"],
                City = (string)data["City"],
                State = (string)data["State"],
                Zip = (string)data["Zip"],
                Country = (string)data["Country"],
            };
        }

        #endregion

        #region Auto orders

        /// <summary>
        /// The customer's auto orders that are not deleted (OData AutoOrders with FrequencyType),
        /// cached for an hour under AutoOrderSummaries_{customer}.
        /// </summary>
        public async Task<AutoOrderSummary[]> GetCustomerAutoOrderSummariesAsync(int customerID)
        {
            return await App.Cache.GetAsync(string.Format("AutoOrderSummaries_{0}", customerID), CacheInterval.Hours(1), async () =>
            {
                var request = new ODataRequest(rowcount: 0)
                {
                    Entity = "AutoOrders",
                    Expand = "FrequencyType",
                    Where = new ODataFilter("CustomerID == {0} && AutoOrderStatusID != {1}", customerID, DeletedAutoOrderStatusID),
                    OrderBy = "NextRunDate",
                };

                var data = EnsureSuccess(await SolneniaApi.OData2().GetAsync(request));
                return data.Select(c => new AutoOrderSummary
                {
                    AutoOrderID = (int)c["AutoOrderID"],
                    AutoOrderDescription = (string)c["AutoOrderDescription"],
                    FrequencyTypeID = (int)c["FrequencyTypeID"],
                    FrequencyType = As<AutoOrderFrequencyType>(c["FrequencyType"]),
                    NextRunDate = (DateTime?)c["NextRunDate"],
                    Total = (decimal)c["Total"],
                    DetailCount = (int?)c["DetailCount"] ?? 0,
                }).ToArray();
            });
        }

        /// <summary>
        /// One of the customer's auto orders with its lines and recipient (OData AutoOrders),
        /// cached for an hour under AutoOrder_{customer}_{autoOrder}, and the payment method on
        /// file it is charged to (from the customer's payment methods, read after the cache so a
        /// changed card shows). Null when the customer has no such auto order.
        /// </summary>
        public async Task<AutoOrder> GetCustomerAutoOrderAsync(int customerID, int autoOrderID)
        {
            var autoOrder = await App.Cache.GetAsync(string.Format("AutoOrder_{0}_{1}", customerID, autoOrderID), CacheInterval.Hours(1), async () =>
            {
                var request = new ODataRequest(rowcount: 1)
                {
                    Entity = "AutoOrders",
                    Expand = "Details",
                    Where = new ODataFilter("CustomerID == {0} && AutoOrderID == {1}", customerID, autoOrderID),
                };

                var data = EnsureSuccess(await SolneniaApi.OData2().GetAsync(request)).FirstOrDefault();
                if (data == null)
                    return null;

                return new AutoOrder
                {
                    AutoOrderID = (int)data["AutoOrderID"],
                    CustomerID = (int)data["CustomerID"],
                    AutoOrderDescription = (string)data["AutoOrderDescription"],
                    AutoOrderStatusID = (int)data["AutoOrderStatusID"],
                    AutoOrderPaymentTypeID = (int?)data["AutoOrderPaymentTypeID"] ?? 0,
                    FrequencyTypeID = (int)data["FrequencyTypeID"],
                    StartDate = (DateTime)data["StartDate"],
                    LastRunDate = (DateTime?)data["LastRunDate"],
                    NextRunDate = (DateTime?)data["NextRunDate"],
                    CurrencyCode = (string)data["CurrencyCode"],
                    ShipMethodID = (int?)data["ShipMethodID"] ?? 0,
                    SubTotal = (decimal)data["SubTotal"],
                    ShippingTotal = (decimal)data["ShippingTotal"],
                    TaxTotal = (decimal)data["TaxTotal"],
                    Total = (decimal)data["Total"],
                    BusinessVolumeTotal = (decimal)data["BusinessVolumeTotal"],
                    CommissionableVolumeTotal = (decimal)data["CommissionableVolumeTotal"],
                    Details = Many(data["Details"]).Select(c => c.ToObject<AutoOrderDetail>()).ToArray(),
                    Recipient = ToConsumer(data),
                };
            });

            if (autoOrder != null)
            {
                var paymentMethods = await GetCustomerPaymentMethodsAsync(customerID);
                autoOrder.PaymentMethod = paymentMethods
                    .OfType<IAutoOrderPaymentMethod>()
                    .FirstOrDefault(c => (int)c.AutoOrderPaymentType == autoOrder.AutoOrderPaymentTypeID);
            }

            return autoOrder;
        }

        #endregion
    }
}
