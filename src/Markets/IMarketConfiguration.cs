namespace Mobile.Core.Markets
{
    /// <summary>
    /// The order settings of a market, one set for normal orders and one for auto orders.
    /// </summary>
    public interface IMarketConfiguration
    {
        IOrderConfiguration Orders { get; }
        IOrderConfiguration AutoOrders { get; }
    }
}
