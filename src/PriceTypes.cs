/*
 * Integer constants for price type IDs, numbered 1 through 3.
 */
namespace Mobile.Core
{
    public static class PriceTypes
    {

        public const int Retail = 1;
        public const int Wholesale = 2;
        public const int PreferredWholesale = 3;

    }

}
