// Back-office stand-in: what a customer subscription's status means. In the OData set
// CustomerSubscriptions, SubscriptionStatusID 0 is Active, 1 Expired, 2 Canceled; the SOAP
// GetSubscription answers the API's SubscriptionStatusType (None when the customer has no row).
using System;
using Newtonsoft.Json.Linq;

namespace BackOffice.Data
{
    public static class SubscriptionRules
    {
        public const int ActiveStatusID = 0;
        public const int ExpiredStatusID = 1;
        public const int CanceledStatusID = 2;

        /// <summary>Active: status Active and not past its expiry date.</summary>
        public static bool IsActive(JObject row, DateTime now)
        {
            if (row == null || (int)row["SubscriptionStatusID"] != ActiveStatusID) return false;
            var expire = row["ExpireDate"];
            return expire == null || expire.Type != JTokenType.Date || (DateTime)expire >= now.Date;
        }
    }
}
