/*
 * Integer constants for subscription IDs, and only 6 and 7 are defined here.
 */
namespace Mobile.Core
{
    public static class Subscriptions
    {

        public const int IBOPremium = 6;
        public const int IBOVIP = 7;

    }

}
