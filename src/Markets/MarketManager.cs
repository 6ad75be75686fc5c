namespace Mobile.Core.Markets
{
    /// <summary>
    /// A manager class that resolves the market of a user
    /// </summary>
    public static class MarketManager
    {
        #region Public Methods
        
        /// <summary>
        /// Returns the correct IMarket object for a given country code. Used during login when no market could be discerned for a given user.
        /// </summary>
        /// <param name="country"></param>
        /// <returns></returns>
        public static IMarket GetMarket(string country)
        {
            // You could add custom logic to handle more countries here.
            return (country == "US")
                ? new UnitedStatesMarket()
                : new UnitedStatesMarket();
        }

        #endregion
    }
}
