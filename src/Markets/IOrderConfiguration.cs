namespace Mobile.Core.Markets
{
    /// <summary>
    /// What an order is priced and shipped with: warehouse, currency, price type, language,
    /// default country and ship method, and the root shop category.
    /// </summary>
    public interface IOrderConfiguration
    {
        int WarehouseID { get; }
        string CurrencyCode { get; }
        int PriceTypeID { get; }
        int LanguageID { get; }
        string DefaultCountryCode { get; }
        int DefaultShipMethodID { get; }
        int CategoryID { get; }
    }
}
