/*
 * Integer language ID constants. The values are codes, not positions: English is 0, and gaps such
 * as 2, 4, 7 and 9 have no constant, so a list indexed by these IDs would not line up.
 */
namespace Mobile.Core
{
    public static class Languages
    {

        public const int English = 0;
        public const int Spanish = 1;
        public const int Korean = 3;
        public const int Japanese = 5;
        public const int French = 6;
        public const int ChineseTaiwan = 8;
        public const int TagalecPhillipino = 10;
        public const int Portuguese = 16;
        public const int Italian = 17;
        public const int Russian = 19;

    }

}
