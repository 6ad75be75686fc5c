/*
 * Integer constants for point account IDs, numbered from 1.
 */
namespace Mobile.Core
{
    public static class PointAccounts
    {

        public const int TestPointAccount = 1;
        public const int MELTANIARewards = 2;

    }

}
