using System.Collections.Generic;

namespace Mobile.Core.Markets
{
    /// <summary>
    /// A market: the culture, countries and order settings a group of customers shops with.
    /// </summary>
    public interface IMarket
    {
        string Description { get; set; }
        string CookieValue { get; set; }
        string CultureCode { get; set; }
        bool IsDefault { get; set; }
        IEnumerable<string> Countries { get; set; }
        IMarketConfiguration Configurations { get; set; }
        IMarketConfiguration GetConfigurations();
    }
}
