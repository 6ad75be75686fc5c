// Back-office stand-in: pricing and orders. An order is priced from its items' stored prices for
// the currency and price type (the customer's price type when none is given), shipped by the ship
// method's rule (base charge plus a charge per extra unit, free over a subtotal where the method
// says so) and taxed at the ship-to region's rate on the subtotal. Orders and auto orders are stored
// with new IDs and show in OData at once; counted orders post their volume to the current periods.
using System;
using System.Collections.Generic;
using System.Linq;
using BackOffice.Data;
using Newtonsoft.Json.Linq;
using TeltaLor.WebService;

namespace BackOffice.Soap
{
    public sealed partial class Operations
    {
        sealed class PricedLine
        {
            public JObject Item;
            public decimal Quantity, PriceEach, BusinessVolumeEach, CommissionableVolumeEach;
            public decimal PriceTotal => Money(PriceEach * Quantity);
            public decimal BusinessVolumeTotal => BusinessVolumeEach * Quantity;
            public decimal CommissionableVolumeTotal => CommissionableVolumeEach * Quantity;
        }

        sealed class PricedOrder
        {
            public List<PricedLine> Lines = new List<PricedLine>();
            public int PriceTypeID, WarehouseID, ShipMethodID;
            public string CurrencyCode, Country, State;
            public decimal SubTotal, ShippingTotal, TaxTotal, BusinessVolumeTotal, CommissionableVolumeTotal;
            public decimal Total => SubTotal + ShippingTotal + TaxTotal;
            public decimal Units => Lines.Sum(l => l.Quantity);
        }

        PricedOrder Price(JObject customer, int priceType, string currency, int warehouseID, int shipMethodID, string country, string state, OrderDetailRequest[] details)
        {
            var order = new PricedOrder();
            if (details == null || details.Length == 0) throw new ApiFault("An order needs at least one item.");
            order.PriceTypeID = priceType > 0 ? priceType : customer != null ? Int(customer["PriceTypeID"], 1) : 1;
            if (_store.Find("PriceTypes", order.PriceTypeID) == null) throw new ApiFault("PriceType " + order.PriceTypeID + " is not a price type.");
            order.CurrencyCode = (Blank(currency) ? Str(customer?["CurrencyCode"]) ?? "usd" : currency.Trim()).ToLowerInvariant();
            if (_store.Find("Currencies", order.CurrencyCode) == null) throw new ApiFault("Currency '" + order.CurrencyCode + "' is not one the back office takes.");
            order.WarehouseID = warehouseID > 0 ? warehouseID : Int(customer?["DefaultWarehouseID"], 1);
            if (_store.Find("Warehouses", order.WarehouseID) == null) throw new ApiFault("Warehouse " + order.WarehouseID + " was not found.");

            foreach (var d in details)
            {
                if (d == null || Blank(d.ItemCode)) throw new ApiFault("Every order line needs an ItemCode.");
                if (d.Quantity <= 0) throw new ApiFault("Item " + d.ItemCode + ": the quantity must be more than 0.");
                var item = _store.Rows("Items").FirstOrDefault(i => string.Equals(Str(i["ItemCode"]), d.ItemCode.Trim(), StringComparison.OrdinalIgnoreCase));
                if (item == null) throw new ApiFault("Item code '" + d.ItemCode + "' was not found.");
                var price = _store.Find("ItemPrices", (int)item["ItemID"], order.CurrencyCode, order.PriceTypeID);
                if (price == null) throw new ApiFault("Item " + d.ItemCode + " has no price in " + order.CurrencyCode + " for price type " + order.PriceTypeID + ".");
                order.Lines.Add(new PricedLine
                {
                    Item = item,
                    Quantity = d.Quantity,
                    PriceEach = Dec(price["Price"]),
                    BusinessVolumeEach = Dec(price["BusinessVolume"]),
                    CommissionableVolumeEach = Dec(price["CommissionableVolume"])
                });
            }
            order.SubTotal = Money(order.Lines.Sum(l => l.PriceTotal));
            order.BusinessVolumeTotal = order.Lines.Sum(l => l.BusinessVolumeTotal);
            order.CommissionableVolumeTotal = order.Lines.Sum(l => l.CommissionableVolumeTotal);

            var methods = ShipMethodsOf(order.WarehouseID);
            if (methods.Count == 0) throw new ApiFault("Warehouse " + order.WarehouseID + " has no ship methods.");
            JObject method;
            if (shipMethodID > 0)
            {
                method = methods.FirstOrDefault(m => (int)m["ShipMethodID"] == shipMethodID);
                if (method == null) throw new ApiFault("Ship method " + shipMethodID + " is not offered from warehouse " + order.WarehouseID + ".");
            }
            else method = methods[0];
            order.ShipMethodID = (int)method["ShipMethodID"];
            order.ShippingTotal = ShippingCharge(method, order);

            order.Country = Blank(country) ? null : country.Trim().ToUpperInvariant();
            order.State = Blank(state) ? null : state.Trim().ToUpperInvariant();
            CheckPlace("Ship-to address", order.Country, order.State);
            decimal rate = 0m;
            if (order.Country != null && order.State != null)
            {
                var region = _store.Find("CountryRegions", order.Country, order.State);
                if (region != null) rate = Dec(region["TaxRate"]);
            }
            order.TaxTotal = Money(order.SubTotal * rate / 100m);
            return order;
        }

        List<JObject> ShipMethodsOf(int warehouseID)
        {
            return _store.Rows("ShipMethods").Where(m => Int(m["WarehouseID"], 1) == warehouseID).OrderBy(m => (int)m["ShipMethodID"]).ToList();
        }

        static decimal ShippingCharge(JObject method, PricedOrder order)
        {
            var freeOver = method["FreeOver"];
            if (freeOver != null && freeOver.Type != JTokenType.Null && order.SubTotal >= (decimal)freeOver) return 0m;
            var extraUnits = Math.Max(Math.Ceiling(order.Units) - 1, 0);
            return Money(Dec(method["BaseCharge"]) + Dec(method["ChargePerExtraUnit"]) * extraUnits);
        }

        CalculateOrderResponse CalculateOrder(CalculateOrderRequest r)
        {
            JObject customer = r.CustomerID > 0 ? RequireCustomer(r.CustomerID) : null;
            var country = r.Country;
            var state = r.State;
            if (Blank(country) && customer != null) { country = Str(customer["MainCountry"]); state = Str(customer["MainState"]); }
            var o = Price(customer, r.PriceType, r.CurrencyCode, r.WarehouseID, r.ShipMethodID, country, state, r.Details);
            var response = new CalculateOrderResponse
            {
                ShipMethodID = o.ShipMethodID,
                SubTotal = o.SubTotal,
                ShippingTotal = o.ShippingTotal,
                TaxTotal = o.TaxTotal,
                Total = o.Total,
                BusinessVolumeTotal = o.BusinessVolumeTotal,
                CommissionableVolumeTotal = o.CommissionableVolumeTotal,
                Details = o.Lines.Select(l => new OrderDetailResponse
                {
                    ItemCode = Str(l.Item["ItemCode"]),
                    Description = Str(l.Item["ItemDescription"]),
                    Quantity = l.Quantity,
                    PriceEach = l.PriceEach,
                    PriceTotal = l.PriceTotal,
                    BusinessVolumeEach = l.BusinessVolumeEach,
                    BusinessVolume = l.BusinessVolumeTotal,
                    CommissionableVolumeEach = l.CommissionableVolumeEach,
                    CommissionableVolume = l.CommissionableVolumeTotal
                }).ToArray()
            };
            if (r.ReturnShipMethods)
            {
                response.ShipMethods = ShipMethodsOf(o.WarehouseID).Select(m => new ShipMethodResponse
                {
                    ShipMethodID = (int)m["ShipMethodID"],
                    Description = Str(m["ShipMethodDescription"]),
                    ShippingAmount = ShippingCharge(m, o)
                }).ToArray();
            }
            return response;
        }

        /// <summary>The ship-to fields: the request's, else the customer's main address.</summary>
        static JObject Recipient(JObject customer, string first, string last, string company, string email, string phone, string a1, string a2, string city, string state, string zip, string country)
        {
            bool useMain = Blank(a1) && Blank(city) && Blank(country);
            return new JObject
            {
                ["FirstName"] = Blank(first) ? Str(customer["FirstName"]) : first.Trim(),
                ["LastName"] = Blank(last) ? Str(customer["LastName"]) : last.Trim(),
                ["Company"] = Blank(company) ? Str(customer["Company"]) : company.Trim(),
                ["Email"] = Blank(email) ? Str(customer["Email"]) : email.Trim(),
                ["Phone"] = Blank(phone) ? Str(customer["Phone"]) : phone.Trim(),
                ["Address1"] = useMain ? Str(customer["MainAddress1"]) : a1?.Trim(),
                ["Address2"] = useMain ? Str(customer["MainAddress2"]) : (Blank(a2) ? null : a2.Trim()),
                ["City"] = useMain ? Str(customer["MainCity"]) : city?.Trim(),
                ["State"] = useMain ? Str(customer["MainState"]) : state?.Trim(),
                ["Zip"] = useMain ? Str(customer["MainZip"]) : zip?.Trim(),
                ["Country"] = useMain ? Str(customer["MainCountry"]) : country?.Trim().ToUpperInvariant()
            };
        }

        CreateOrderResponse CreateOrder(CreateOrderRequest r)
        {
            var customer = RequireCustomer(r.CustomerID);
            if (!Enum.IsDefined(typeof(OrderStatusType), r.OrderStatus)) throw new ApiFault("OrderStatus " + (int)r.OrderStatus + " is not an order status.");
            CheckEmail(r.Email);
            var ship = Recipient(customer, r.FirstName, r.LastName, r.Company, r.Email, r.Phone, r.Address1, r.Address2, r.City, r.State, r.Zip, r.Country);
            if (Blank(Str(ship["Address1"])) || Blank(Str(ship["City"])) || Blank(Str(ship["Country"])))
                throw new ApiFault("The order needs a ship-to address (Address1, City, Country).");
            var o = Price(customer, r.PriceType, r.CurrencyCode, r.WarehouseID, r.ShipMethodID, Str(ship["Country"]), Str(ship["State"]), r.Details);
            var orderDate = r.OrderDate == DateTime.MinValue ? DateTime.Now : r.OrderDate;

            var row = new JObject
            {
                ["OrderID"] = null,
                ["CustomerID"] = r.CustomerID,
                ["OrderDate"] = orderDate,
                ["OrderStatusID"] = (int)r.OrderStatus,
                ["OrderTypeID"] = 1,
                ["CurrencyCode"] = o.CurrencyCode,
                ["WarehouseID"] = o.WarehouseID,
                ["PriceTypeID"] = o.PriceTypeID,
                ["ShipMethodID"] = o.ShipMethodID,
                ["SubTotal"] = o.SubTotal,
                ["ShippingTotal"] = o.ShippingTotal,
                ["TaxTotal"] = o.TaxTotal,
                ["Total"] = o.Total,
                ["BusinessVolumeTotal"] = o.BusinessVolumeTotal,
                ["CommissionableVolumeTotal"] = o.CommissionableVolumeTotal
            };
            foreach (var p in ship.Properties()) row[p.Name] = p.Value;
            row["Notes"] = Blank(r.Notes) ? null : r.Notes.Trim();
            row["AutoOrderID"] = null;
            row["VolumesPosted"] = false;
            row["DetailCount"] = o.Lines.Count;
            _store.Insert("Orders", row);
            var orderID = (int)row["OrderID"];
            AddDetails("OrderDetails", "OrderID", orderID, "OrderLine", o);
            SyncVolumes(row);
            if (_transaction != null) { _transaction.LastOrderID = orderID; _transaction.LastCreated = "order"; }
            return new CreateOrderResponse
            {
                OrderID = orderID,
                SubTotal = o.SubTotal,
                ShippingTotal = o.ShippingTotal,
                TaxTotal = o.TaxTotal,
                Total = o.Total,
                BusinessVolumeTotal = o.BusinessVolumeTotal,
                CommissionableVolumeTotal = o.CommissionableVolumeTotal
            };
        }

        CreateAutoOrderResponse CreateAutoOrder(CreateAutoOrderRequest r)
        {
            var customer = RequireCustomer(r.CustomerID);
            if (_store.Find("AutoOrderFrequencyTypes", (int)r.Frequency) == null) throw new ApiFault("Frequency " + (int)r.Frequency + " is not an auto-order frequency.");
            if (r.StartDate.Date < DateTime.Today.AddDays(-1)) throw new ApiFault(string.Format("StartDate {0:yyyy-MM-dd} is in the past; an auto order starts today or later.", r.StartDate));
            CheckEmail(r.Email);
            var ship = Recipient(customer, r.FirstName, r.LastName, r.Company, r.Email, r.Phone, r.Address1, r.Address2, r.City, r.State, r.Zip, r.Country);
            if (Blank(Str(ship["Address1"])) || Blank(Str(ship["City"])) || Blank(Str(ship["Country"])))
                throw new ApiFault("The auto order needs a ship-to address (Address1, City, Country).");
            var o = Price(customer, r.PriceType, r.CurrencyCode, r.WarehouseID, r.ShipMethodID, Str(ship["Country"]), Str(ship["State"]), r.Details);

            // Paid by the first method on file until a payment request in the same transaction says otherwise.
            int paymentType = OnFile(r.CustomerID, "PrimaryCreditCard") != null ? 1
                            : OnFile(r.CustomerID, "BankAccount") != null ? 3
                            : OnFile(r.CustomerID, "PrimaryWalletAccount") != null ? 4 : 1;
            var start = r.StartDate.Date < DateTime.Today ? DateTime.Today : r.StartDate;
            var row = new JObject
            {
                ["AutoOrderID"] = null,
                ["CustomerID"] = r.CustomerID,
                ["AutoOrderDescription"] = Blank(r.Description) ? "Autoship from " + start.ToString("MMM d, yyyy", System.Globalization.CultureInfo.InvariantCulture) : r.Description.Trim(),
                ["AutoOrderStatusID"] = 0,
                ["FrequencyTypeID"] = (int)r.Frequency,
                ["StartDate"] = start,
                ["LastRunDate"] = null,
                ["NextRunDate"] = start,
                ["AutoOrderPaymentTypeID"] = paymentType,
                ["CurrencyCode"] = o.CurrencyCode,
                ["WarehouseID"] = o.WarehouseID,
                ["PriceTypeID"] = o.PriceTypeID,
                ["ShipMethodID"] = o.ShipMethodID,
                ["SubTotal"] = o.SubTotal,
                ["ShippingTotal"] = o.ShippingTotal,
                ["TaxTotal"] = o.TaxTotal,
                ["Total"] = o.Total,
                ["BusinessVolumeTotal"] = o.BusinessVolumeTotal,
                ["CommissionableVolumeTotal"] = o.CommissionableVolumeTotal
            };
            foreach (var p in ship.Properties()) row[p.Name] = p.Value;
            row["DetailCount"] = o.Lines.Count;
            _store.Insert("AutoOrders", row);
            var autoOrderID = (int)row["AutoOrderID"];
            AddDetails("AutoOrderDetails", "AutoOrderID", autoOrderID, "AutoOrderDetailID", o);
            if (_transaction != null) { _transaction.LastAutoOrderID = autoOrderID; _transaction.LastCreated = "autoorder"; }
            return new CreateAutoOrderResponse
            {
                AutoOrderID = autoOrderID,
                SubTotal = o.SubTotal,
                ShippingTotal = o.ShippingTotal,
                TaxTotal = o.TaxTotal,
                Total = o.Total,
                BusinessVolumeTotal = o.BusinessVolumeTotal,
                CommissionableVolumeTotal = o.CommissionableVolumeTotal
            };
        }

        ChangeOrderStatusResponse ChangeOrderStatus(ChangeOrderStatusRequest r)
        {
            var order = RequireOrder(r.OrderID);
            if (!Enum.IsDefined(typeof(OrderStatusType), r.OrderStatus)) throw new ApiFault("OrderStatus " + (int)r.OrderStatus + " is not an order status.");
            var current = (OrderStatusType)Int(order["OrderStatusID"]);
            if ((current == OrderStatusType.Shipped || current == OrderStatusType.Canceled) && r.OrderStatus != current)
                throw new ApiFault("Order " + r.OrderID + " is " + current + " and can't change to " + r.OrderStatus + ".");
            order["OrderStatusID"] = (int)r.OrderStatus;
            SyncVolumes(order);
            return new ChangeOrderStatusResponse();
        }

        JObject RequireOrder(int orderID)
        {
            if (orderID <= 0) throw new ApiFault("Invalid request", "OrderID is required.");
            var order = _store.Find("Orders", orderID);
            if (order == null) throw new ApiFault("Order " + orderID + " was not found.");
            return order;
        }

        IEnumerable<int> CountedStatuses()
        {
            var counted = _store.Extras["CountedOrderStatuses"] as JArray;
            return counted != null ? counted.Select(t => (int)t) : new[] { (int)OrderStatusType.Accepted, (int)OrderStatusType.Printed, (int)OrderStatusType.Shipped };
        }

        /// <summary>
        /// Posts an order's volume to the periods its date falls in when it becomes a counted order
        /// (accepted, printed, shipped) and takes it back when it stops being one: personal volume
        /// (Volume5) and personal CV (Volume7) for the customer, group volume (Volume2) for the
        /// customer and everyone above in the enrolment tree, retail CV (Volume8) for a retail
        /// customer's enroller.
        /// </summary>
        void SyncVolumes(JObject order)
        {
            bool counted = CountedStatuses().Contains(Int(order["OrderStatusID"]));
            bool posted = order["VolumesPosted"] != null && order["VolumesPosted"].Type == JTokenType.Boolean && (bool)order["VolumesPosted"];
            if (counted == posted) return;
            decimal sign = counted ? 1m : -1m;
            var bv = Dec(order["BusinessVolumeTotal"]) * sign;
            var cv = Dec(order["CommissionableVolumeTotal"]) * sign;
            var customer = _store.Customer(Int(order["CustomerID"]));
            var date = Date(order["OrderDate"]) ?? DateTime.Now;
            foreach (var type in _store.Rows("PeriodTypes").Select(t => (int)t["PeriodTypeID"]))
            {
                var period = _store.PeriodAt(type, date);
                if (period == null) continue;
                var pid = (int)period["PeriodID"];
                var own = VolumeRow(customer, type, pid);
                own["Volume5"] = Dec(own["Volume5"]) + bv;
                own["Volume7"] = Dec(own["Volume7"]) + cv;
                var seen = new HashSet<int>();
                for (var c = customer; c != null && seen.Add((int)c["CustomerID"]); c = c["EnrollerID"]?.Type == JTokenType.Integer ? _store.Customer((int)c["EnrollerID"]) : null)
                {
                    var v = VolumeRow(c, type, pid);
                    v["Volume2"] = Dec(v["Volume2"]) + bv;
                }
                if (Int(customer["CustomerTypeID"]) == 2 && customer["EnrollerID"]?.Type == JTokenType.Integer)
                {
                    var enroller = _store.Customer((int)customer["EnrollerID"]);
                    if (enroller != null)
                    {
                        var v = VolumeRow(enroller, type, pid);
                        v["Volume8"] = Dec(v["Volume8"]) + cv;
                    }
                }
            }
            order["VolumesPosted"] = counted;
        }

        JObject VolumeRow(JObject customer, int periodTypeID, int periodID)
        {
            var id = (int)customer["CustomerID"];
            var row = _store.Find("PeriodVolumes", id, periodTypeID, periodID);
            if (row != null) return row;
            row = new JObject
            {
                ["CustomerID"] = id,
                ["PeriodTypeID"] = periodTypeID,
                ["PeriodID"] = periodID,
                ["RankID"] = customer["RankID"],
                ["PaidRankID"] = customer["RankID"]
            };
            for (int i = 1; i <= 100; i++) row["Volume" + i] = 0m;
            row["Volume9"] = customer["RankID"];
            _store.Rows("PeriodVolumes").Add(row);
            return row;
        }

        /// <summary>Stores the priced lines of an order or autoship under its ID, numbered from 1.</summary>
        void AddDetails(string setName, string idName, int id, string lineName, PricedOrder o)
        {
            int line = 1;
            foreach (var l in o.Lines)
            {
                _store.Rows(setName).Add(new JObject
                {
                    [idName] = id,
                    [lineName] = line++,
                    ["ItemID"] = l.Item["ItemID"],
                    ["ItemCode"] = l.Item["ItemCode"],
                    ["ItemDescription"] = l.Item["ItemDescription"],
                    ["ImageUrl"] = l.Item["ImageUrl"],
                    ["Quantity"] = l.Quantity,
                    ["PriceEach"] = l.PriceEach,
                    ["PriceTotal"] = l.PriceTotal,
                    ["BusinessVolumeEach"] = l.BusinessVolumeEach,
                    ["BusinessVolumeTotal"] = l.BusinessVolumeTotal,
                    ["CommissionableVolumeEach"] = l.CommissionableVolumeEach,
                    ["CommissionableVolumeTotal"] = l.CommissionableVolumeTotal
                });
            }
        }
    }
}
