using System;
using System.Linq;
using System.Threading.Tasks;
using Mobile.Core.Markets;
using Mobile.Core.Repositories;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SQLite;

namespace Mobile.Core.Models
{
    /// <summary>
    /// A shopping session kept on the device (table ShoppingCartSession), one per signed-in
    /// identity, customer and Type. The columns identify it; the checkout choices (ship method,
    /// shipping address, payment method) are kept as JSON in Data. The cart lines live in the
    /// ShoppingCartItem table (see SessionCart).
    /// </summary>
    public class ShoppingCartSession
    {
        SessionCart _cart;

        [PrimaryKey]
        public Guid ShoppingCartSessionID { get; set; }
        public ShoppingCartItemType Type { get; set; }
        [Indexed]
        public int IdentityCustomerID { get; set; }
        public int CustomerID { get; set; }

        [JsonIgnore]
        public string Data { get; set; }

        [Ignore]
        public int ShipMethodID { get; set; }
        [Ignore]
        public ShippingAddress ShippingAddress { get; set; }
        [Ignore]
        public IPaymentMethod PaymentMethod { get; set; }

        /// <summary>
        /// The session's cart lines, loaded on first use.
        /// </summary>
        [Ignore, JsonIgnore]
        public SessionCart Cart
        {
            get
            {
                if (_cart == null)
                {
                    _cart = new SessionCart(this);
                    _cart.Load();
                }
                return _cart;
            }
        }

        /// <summary>
        /// The order settings of the signed-in customer's market for this kind of session.
        /// </summary>
        public virtual IOrderConfiguration GetConfiguration()
        {
            var market = App.Identity != null ? App.Identity.Market : MarketManager.GetMarket(null);
            return Type == ShoppingCartItemType.AutoOrder
                ? market.Configurations.AutoOrders
                : market.Configurations.Orders;
        }

        /// <summary>
        /// Sets up a new session: the default ship method, the customer's main address and name
        /// as the shipping address, and the first complete payment method on file. A lookup that
        /// fails leaves that part empty for the user to fill in.
        /// </summary>
        public virtual async Task InitializeAsync()
        {
            var configuration = GetConfiguration();
            ShipMethodID = configuration.DefaultShipMethodID;
            ShippingAddress = new ShippingAddress { Type = AddressType.New, Country = configuration.DefaultCountryCode };

            try
            {
                var customer = await App.DataService.GetCustomerAsync(CustomerID);
                if (customer != null)
                {
                    var address = customer.CompleteAddresses.FirstOrDefault();
                    if (address != null)
                        ShippingAddress.SetAddress(address);
                    ShippingAddress.FirstName = customer.FirstName;
                    ShippingAddress.LastName = customer.LastName;
                    ShippingAddress.Company = customer.Company;
                    ShippingAddress.Email = customer.Email;
                    ShippingAddress.Phone = customer.Phone;
                }
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex);
            }

            try
            {
                var paymentMethods = await App.DataService.GetCustomerPaymentMethodsAsync(CustomerID);
                PaymentMethod = paymentMethods.FirstOrDefault(c => c.IsComplete);
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Writes the checkout choices into Data.
        /// </summary>
        public void Serialize()
        {
            Data = JsonConvert.SerializeObject(this, SerializerSettings);
        }

        /// <summary>
        /// Saves the session (not the cart lines: see Cart.SaveChanges).
        /// </summary>
        public void SaveChanges()
        {
            new ShoppingCartSessionRepository().SaveSession(this);
        }

        /// <summary>
        /// Reads a session of type T back from its Data.
        /// </summary>
        public static T Parse<T>(string data) where T : ShoppingCartSession, new()
        {
            var session = string.IsNullOrEmpty(data)
                ? new T()
                : JsonConvert.DeserializeObject<T>(data, SerializerSettings) ?? new T();
            session.Data = data;
            if (session.ShippingAddress == null)
                session.ShippingAddress = new ShippingAddress();
            return session;
        }

        /// <summary>
        /// PaymentMethod is an interface, so its concrete type is written into the JSON. Only
        /// this app's own types are read back.
        /// </summary>
        static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new AppTypesBinder()
        };

        class AppTypesBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (assemblyName != typeof(ShoppingCartSession).Assembly.GetName().Name)
                    throw new JsonSerializationException("Type " + typeName + " is not allowed in a shopping session.");
                return base.BindToType(assemblyName, typeName);
            }
        }
    }

    /// <summary>
    /// The session of a normal order.
    /// </summary>
    public class OrderSession : ShoppingCartSession
    {
        public OrderSession()
        {
            Type = ShoppingCartItemType.Order;
        }
    }

    /// <summary>
    /// The session of an auto order.
    /// </summary>
    public class AutoOrderSession : ShoppingCartSession
    {
        public AutoOrderSession()
        {
            Type = ShoppingCartItemType.AutoOrder;
        }
    }
}
