/*
 * Integer constants for customer status codes, starting with Deleted at 0 rather than Active.
 */
namespace Mobile.Core
{
    public static class CustomerStatuses
    {

        public const int Deleted = 0;
        public const int Active = 1;
        public const int Terminated = 2;
        public const int Suspended = 3;

    }

}
