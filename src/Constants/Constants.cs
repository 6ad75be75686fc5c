namespace Mobile.Core.Constants
{
    public static class Constants
    {
        /// <summary>
        /// The subscription level stored in Identity.SubscriptionID. StarRating is the
        /// subscription ID the menu checks for the premium pages (Subscriptions.IBOPremium).
        /// </summary>
        public enum SubscriptionType
        {
            UnableToConnect = -1,
            None = 0,
            StarRating = Subscriptions.IBOPremium
        }
    }
}
