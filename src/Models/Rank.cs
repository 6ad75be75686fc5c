namespace Mobile.Core.Models
{
    public class Rank
    {
        public int RankID { get; set; }
        public string RankDescription { get; set; }

        /// <summary>
        /// A fresh "no rank" (ID 0) each time, so callers may change it.
        /// </summary>
        public static Rank Default
        {
            get { return new Rank { RankID = 0, RankDescription = string.Empty }; }
        }
    }

    /// <summary>
    /// A downline member's rank score for the current qualification period.
    /// </summary>
    public class CustomerRankScore
    {
        public int CustomerID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Company { get; set; }
        public string Phone { get; set; }
        public string Phone2 { get; set; }
        public string MobilePhone { get; set; }
        public string Email { get; set; }
        public decimal RankScore { get; set; }
        public decimal TotalScore { get; set; }
        public int RankID { get; set; }
        public Rank Rank { get; set; }

        public string FullName
        {
            get { return string.Join(" ", FirstName, LastName).Trim(); }
        }
    }

    /// <summary>
    /// How far a customer is toward one rank, as a fraction (0.45 = 45%).
    /// </summary>
    public class CustomerRankProgress
    {
        public int CustomerID { get; set; }
        public int RankID { get; set; }
        public string RankDescription { get; set; }
        public decimal Progress { get; set; }
    }

    /// <summary>
    /// Whether a customer meets a rank, with each requirement.
    /// </summary>
    public class CustomerRankQualification
    {
        public CustomerRankQualification()
        {
            Requirements = new RankRequirement[0];
        }

        public int CustomerID { get; set; }
        public int RankID { get; set; }
        public string RankDescription { get; set; }
        public bool IsQualified { get; set; }
        public RankRequirement[] Requirements { get; set; }
    }

    public class RankRequirement
    {
        public string Description { get; set; }
        public string RequiredValue { get; set; }
        public string ActualValue { get; set; }

        /// <summary>
        /// How much of the requirement is met, 0 to 100.
        /// </summary>
        public decimal Completed { get; set; }
        public bool IsQualified { get; set; }
    }
}
