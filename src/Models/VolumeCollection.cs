/*
 * Holds one customer's sixty numbered volume buckets for a single period, along with that period,
 * the customer's rank and the paid rank. Empty builds a collection whose numbers are all zero and
 * whose Period, Rank and PaidRank are placeholder objects instead of null.
 */
namespace Mobile.Core.Models
{
    /// <summary>
    /// A customer's volume buckets for one period. VolumeN is bucket N (see Mobile.Core.Volumes
    /// for what each holds).
    /// </summary>
    public class VolumeCollection
    {
        /// <summary>
        /// The owning customer. It is 0 in a collection made by Empty.
        /// </summary>
        public int CustomerID { get; set; }
        public Period Period { get; set; }
        /// <summary>
        /// Rank and PaidRank are separate objects and can hold different ranks for the same period.
        /// </summary>
        public Rank Rank { get; set; }
        public Rank PaidRank { get; set; }

        /// <summary>
        /// Each bucket is its own property and there is no indexer. Reading bucket N by its number
        /// means naming the matching property or using reflection, and adding a bucket means adding
        /// a property after Volume60.
        /// </summary>
        public decimal Volume1 { get; set; }
        public decimal Volume2 { get; set; }
        public decimal Volume3 { get; set; }
        public decimal Volume4 { get; set; }
        public decimal Volume5 { get; set; }
        public decimal Volume6 { get; set; }
        public decimal Volume7 { get; set; }
        public decimal Volume8 { get; set; }
        public decimal Volume9 { get; set; }
        public decimal Volume10 { get; set; }
        public decimal Volume11 { get; set; }
        public decimal Volume12 { get; set; }
        public decimal Volume13 { get; set; }
        public decimal Volume14 { get; set; }
        public decimal Volume15 { get; set; }
        public decimal Volume16 { get; set; }
        public decimal Volume17 { get; set; }
        public decimal Volume18 { get; set; }
        public decimal Volume19 { get; set; }
        public decimal Volume20 { get; set; }
        public decimal Volume21 { get; set; }
        public decimal Volume22 { get; set; }
        public decimal Volume23 { get; set; }
        public decimal Volume24 { get; set; }
        public decimal Volume25 { get; set; }
        public decimal Volume26 { get; set; }
        public decimal Volume27 { get; set; }
        public decimal Volume28 { get; set; }
        public decimal Volume29 { get; set; }
        public decimal Volume30 { get; set; }
        public decimal Volume31 { get; set; }
        public decimal Volume32 { get; set; }
        public decimal Volume33 { get; set; }
        public decimal Volume34 { get; set; }
        public decimal Volume35 { get; set; }
        public decimal Volume36 { get; set; }
        public decimal Volume37 { get; set; }
        public decimal Volume38 { get; set; }
        public decimal Volume39 { get; set; }
        public decimal Volume40 { get; set; }
        public decimal Volume41 { get; set; }
        public decimal Volume42 { get; set; }
        public decimal Volume43 { get; set; }
        public decimal Volume44 { get; set; }
        public decimal Volume45 { get; set; }
        public decimal Volume46 { get; set; }
        public decimal Volume47 { get; set; }
        public decimal Volume48 { get; set; }
        public decimal Volume49 { get; set; }
        public decimal Volume50 { get; set; }
        public decimal Volume51 { get; set; }
        public decimal Volume52 { get; set; }
        public decimal Volume53 { get; set; }
        public decimal Volume54 { get; set; }
        public decimal Volume55 { get; set; }
        public decimal Volume56 { get; set; }
        public decimal Volume57 { get; set; }
        public decimal Volume58 { get; set; }
        public decimal Volume59 { get; set; }
        public decimal Volume60 { get; set; }

        /// <summary>
        /// A fresh collection with every volume 0.
        /// </summary>
        public static VolumeCollection Empty
        {
            // Period.Empty and Rank.Default each return a new object on every call. That makes
            // Rank and PaidRank two separate instances, so changing one leaves the other alone.
            // The Volume properties are not set, so they keep decimal's default of 0.
            get { return new VolumeCollection { Period = Period.Empty, Rank = Rank.Default, PaidRank = Rank.Default }; }
        }
    }
}
