/*
 * Integer constants for customer type codes, numbered 1 through 3.
 */
namespace Mobile.Core
{
    public static class CustomerTypes
    {

        public const int IBO = 1;
        public const int RetailCustomer = 2;
        public const int PreferredIBO = 3;

    }

}
