using System;

namespace Mobile.Core.Models
{
    public class Period
    {
        public int PeriodID { get; set; }
        public int PeriodTypeID { get; set; }
        public string PeriodDescription { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool IsCurrentPeriod { get; set; }

        /// <summary>
        /// A fresh "no period" (IDs 0) each time, so callers may change it.
        /// </summary>
        public static Period Empty
        {
            get { return new Period { PeriodDescription = string.Empty }; }
        }
    }

    /// <summary>
    /// Period type IDs as the back office numbers them.
    /// </summary>
    public static class PeriodType
    {
        public const int Weekly = 1;
        public const int Monthly = 2;
        public const int QualificationPeriod = 10;
    }
}
