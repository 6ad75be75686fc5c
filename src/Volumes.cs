/*
 * Integer IDs for volume buckets, each a numbered slot holding one customer figure. The IDs are
 * not contiguous, so each constant must be used by name and not derived from a neighbour, except
 * where the left/right pairing below holds.
 */
namespace Mobile.Core
{
    public static class Volumes
    {

        public const int ActiveIBO = 1;
        public const int Active80 = 2;
        public const int Active120 = 3;
        public const int PersonalQV = 5;
        public const int PQV31day = 6;
        public const int PersonalCV = 7;
        public const int RetailCV = 8;
        /// <summary>
        /// A rank ID sits among the volume slots at 9.
        /// </summary>
        public const int CurrentPeriodRankID = 9;
        /// <summary>
        /// IDs jump from 9 to 20, and 4 and 10 through 19 have no constant.
        /// </summary>
        public const int BinaryQualified = 20;
        public const int ActiveIBOs = 21;
        public const int ActiveIBOsLeft = 22;
        /// <summary>
        /// Left/right pairs take consecutive IDs with the left one even, as 22 and 23 do here and
        /// 26 through 37 do below. For example, BinaryCarryoverLeft is 26 and BinaryCarryoverRight
        /// is 27, so each right ID is its left ID plus one.
        /// </summary>
        public const int ActiveIBOsRight = 23;
        public const int FlagWillnotbeflushed = 24;
        public const int BinaryBankable = 25;
        public const int BinaryCarryoverLeft = 26;
        public const int BinaryCarryoverRight = 27;
        public const int BinaryNewLeft = 28;
        public const int BinaryNewRight = 29;
        public const int BinaryTotalLeft = 30;
        public const int BinaryTotalRight = 31;
        public const int BinaryUsedLeft = 32;
        public const int BinaryUsedRight = 33;
        public const int BinaryRemainingLeft = 34;
        public const int BinaryRemainingRight = 35;
        public const int BinaryAdjustedLeft = 36;
        public const int BinaryAdjustedRight = 37;
        public const int BinaryWeakLegVolume = 38;
        public const int BinaryPayLegVolume = 39;
        public const int BinaryStrongLegVolume = 40;
        public const int BinaryPayLegPosition = 41;
        public const int BinaryMatches = 42;
        public const int BinaryandMatchingCommission = 43;
        public const int BinaryandMatchingCommissionCap = 44;
        public const int Binary4WeekPayLegVolume = 45;
        /// <summary>
        /// 46 and 47 are skipped, and no constant maps to them.
        /// </summary>
        public const int FirstOrderID = 48;
        public const int FirstOrderPeriod = 49;
        public const int GracePeriodRankID4PeriodsAgo = 50;

    }

}
