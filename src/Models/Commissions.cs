namespace Mobile.Core.Models
{
    /// <summary>
    /// What the commission list shows for either kind of commission.
    /// </summary>
    public interface ICommission
    {
        int CustomerID { get; set; }
        string CurrencyCode { get; set; }
        decimal Total { get; set; }
        Rank PaidRank { get; set; }
        Period Period { get; set; }
    }

    /// <summary>
    /// Earnings so far in an open period, with the bonuses that make them up.
    /// </summary>
    public class RealTimeCommission : ICommission
    {
        public RealTimeCommission()
        {
            Bonuses = new CommissionBonus[0];
        }

        public int CustomerID { get; set; }
        public string CurrencyCode { get; set; }
        public decimal Total { get; set; }
        public Rank PaidRank { get; set; }
        public VolumeCollection Volumes { get; set; }
        public Period Period { get; set; }
        public CommissionBonus[] Bonuses { get; set; }
    }

    /// <summary>
    /// A commission paid by a closed commission run.
    /// </summary>
    public class HistoricalCommission : ICommission
    {
        public int CustomerID { get; set; }
        public string CurrencyCode { get; set; }
        public decimal Total { get; set; }
        public int CommissionRunID { get; set; }
        public decimal Earnings { get; set; }
        public decimal PreviousBalance { get; set; }
        public decimal BalanceForward { get; set; }
        public decimal Fee { get; set; }
        public Rank PaidRank { get; set; }
        public Period Period { get; set; }
    }

    public class CommissionBonus
    {
        public int BonusID { get; set; }
        public string BonusDescription { get; set; }
        public decimal Amount { get; set; }
    }

    /// <summary>
    /// A bonus paid by one commission run to one customer.
    /// </summary>
    public class HistoricalCommissionBonus : CommissionBonus
    {
        public int CustomerID { get; set; }
        public int CommissionRunID { get; set; }
    }

    /// <summary>
    /// Bonus IDs as the back office numbers them.
    /// </summary>
    public enum Bonus
    {
        RetailCustomerProfit = 1,
        FastStart1 = 2,
        Binary1 = 3,
        Lifestyle1 = 4,
        Matching1 = 5,
        FastStart = 6,
        Binary = 7,
        Matching = 8,
        PayLeg = 9,
        BinaryMatching = 10,
        ColumbiaTaxAdj = 11,
        Lifestyle = 12
    }
}
