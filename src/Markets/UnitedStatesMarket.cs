using System.Collections.Generic;

namespace Mobile.Core.Markets
{
    public class UnitedStatesConfiguration : IMarketConfiguration
    {
        /// <summary>
        /// Orders and AutoOrders both return a new object on every read.
        /// </summary>
        public IOrderConfiguration Orders
        {
            get
            {
                return new OrderConfiguration();
            }
        }

        public IOrderConfiguration AutoOrders
        {
            get
            {
                return new AutoOrderConfiguration();
            }
        }

        public class OrderConfiguration : IOrderConfiguration
        {
            public int WarehouseID
            {
                get { return Warehouses.Default; }
            }

            public string CurrencyCode
            {
                get { return CurrencyCodes.DollarsUS; }
            }

            public int PriceTypeID
            {
                get { return PriceTypes.PreferredWholesale; }
            }

            public int LanguageID
            {
                get { return Languages.English; }
            }

            public string DefaultCountryCode
            {
                get { return "US"; }
            }

            public int DefaultShipMethodID
            {
                get { return 1; }
            }

            public int CategoryID
            {
                get { return 1; }
            }
        }

        /// <summary>
        /// Inherits every value unchanged, so auto orders use the same warehouse, currency, price
        /// type, language, country, ship method and category as normal orders.
        /// </summary>
        public class AutoOrderConfiguration : OrderConfiguration
        {

        }
    }

    public class UnitedStatesMarket : Market
    {
        public UnitedStatesMarket()
        {
            // Description of the market (can appear if this market appears in a marketpicker)
            Description = "United States";

            // Culture to be assigned when the user is in this market
            CultureCode = "en-US";

            // Set wether or not this market is the default. Should only be used on a single market.
            IsDefault = true;

            // A collection of country codes to associate to this market, in the event a cookie can't be found for this market
            Countries = new List<string> { "US" };
        }

        /// <summary>
        /// Called from the Market constructor before the constructor body above runs, so it must
        /// not rely on Description, CultureCode or Countries.
        /// </summary>
        public override IMarketConfiguration GetConfigurations()
        {
            return new UnitedStatesConfiguration();
        }
    }
}
