/*
 * Defines the XML request and response shapes for company news, a customer's volumes, rank
 * qualifications, real-time commissions with their per-source details, and a random message. Every
 * response that carries a list, and CommissionResponse with its bonuses, sets that array to empty
 * in its constructor, so code can loop over it without a null check when the answer leaves the
 * list out. Requests pass IDs such as CustomerID, PeriodType, PeriodID, RankID and BonusID, and
 * several response rows carry the same IDs, so each row can be matched to what was asked.
 */
using System;
using System.Xml.Serialization;

namespace TeltaLor.WebService
{
    #region Company news

    /// <summary>
    /// News headlines for one department (0: all departments), newest first, optionally only
    /// those created between StartDate and EndDate.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class GetCompanyNewsRequest : ApiRequest
    {
        public int CustomerID { get; set; }
        public int DepartmentType { get; set; }
        /// <summary>
        /// Nullable, unlike CreatedDate in the responses, so an unset bound stays distinct from
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class GetCompanyNewsResponse : ApiResponse
    {
        public CompanyNewsResponse[] CompanyNews { get; set; }

        public GetCompanyNewsResponse()
        {
            // Left as the empty array when the answer has no headlines element.
            CompanyNews = new CompanyNewsResponse[0];
        }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class CompanyNewsResponse
    {
        /// <summary>
        /// The key a headline is fetched by: it goes into GetCompanyNewsItemRequest.NewsID to read
        /// the full item.
        /// </summary>
        public int NewsID { get; set; }
        public string Description { get; set; }
        public DateTime CreatedDate { get; set; }
        /// <summary>Whether the request's customer has opened the item.</summary>
        public bool IsRead { get; set; }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class GetCompanyNewsItemRequest : ApiRequest
    {
        /// <summary>The customer reading the item; it counts as read for them from then on.</summary>
        public int CustomerID { get; set; }
        public int NewsID { get; set; }
    }

    /// <summary>
    /// One news item with its HTML Content.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class GetCompanyNewsItemResponse : ApiResponse
    {
        /// <summary>
        /// Description and CreatedDate repeat the headline's fields, so the item can be shown from
        /// this answer alone without keeping the list entry.
        /// </summary>
        public int NewsID { get; set; }
        public string Description { get; set; }
        public string Content { get; set; }
        public DateTime CreatedDate { get; set; }
    }

    #endregion

    #region Volumes

    /// <summary>
    /// A customer's volumes for one period type: the given period, or the current one when
    /// PeriodID is not set.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class GetVolumesRequest : ApiRequest
    {
        public int CustomerID { get; set; }
        public int PeriodType { get; set; }
        /// <summary>
        /// Nullable so that leaving it unset differs from asking for period 0.
        /// </summary>
        public int? PeriodID { get; set; }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class GetVolumesResponse : ApiResponse
    {
        public VolumeResponse[] Volumes { get; set; }

        public GetVolumesResponse()
        {
            // Empty until the XML supplies volume rows, so an answer without them enumerates as
            // nothing.
            Volumes = new VolumeResponse[0];
        }
    }

    /// <summary>
    /// One period's volume buckets; VolumeN is bucket N (see Mobile.Core.Volumes for their
    /// meaning).
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class VolumeResponse
    {
        public int CustomerID { get; set; }
        public int PeriodType { get; set; }
        /// <summary>
        /// Here PeriodID is a plain int, so each row names the period it belongs to even when the
        /// request left PeriodID unset.
        /// </summary>
        public int PeriodID { get; set; }
        public string PeriodDescription { get; set; }
        /// <summary>
        /// RankID and PaidRankID are two separate rank IDs, each with its own description text;
        /// this type ties no rule between them.
        /// </summary>
        public int RankID { get; set; }
        public string RankDescription { get; set; }
        public int PaidRankID { get; set; }
        public string PaidRankDescription { get; set; }
        /// <summary>
        /// Sixty decimal buckets, Volume1 through Volume60; any bucket missing from the XML keeps
        /// the decimal default 0.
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
    }

    #endregion

    #region Rank qualifications

    /// <summary>
    /// How far a customer is from a rank in the current period of PeriodType.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class GetRankQualificationsRequest : ApiRequest
    {
        public int CustomerID { get; set; }
        public int PeriodType { get; set; }
        /// <summary>
        /// The rank being checked; the response repeats it as RankID with its RankDescription.
        /// </summary>
        public int RankID { get; set; }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class GetRankQualificationsResponse : ApiResponse
    {
        public int CustomerID { get; set; }
        public int RankID { get; set; }
        public string RankDescription { get; set; }
        /// <summary>
        /// The overall answer for the rank; each entry of Qualifications has its own Qualifies for
        /// just that one requirement.
        /// </summary>
        public bool Qualifies { get; set; }
        public QualificationResponse[] Qualifications { get; set; }

        public GetRankQualificationsResponse()
        {
            // Empty until requirements are read, so a rank with none listed gives an empty loop,
            // not a null.
            Qualifications = new QualificationResponse[0];
        }
    }

    /// <summary>
    /// One requirement of a rank: what is Required, what the customer has (Actual), and the
    /// Completed share from 0 to 100.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class QualificationResponse
    {
        public string QualificationDescription { get; set; }
        /// <summary>
        /// Required and Actual are strings, so they are shown as given and would need parsing to be
        /// compared; Completed is the only numeric measure of progress.
        /// </summary>
        public string Required { get; set; }
        public string Actual { get; set; }
        public bool Qualifies { get; set; }
        public decimal Completed { get; set; }
    }

    #endregion

    #region Real-time commissions

    /// <summary>
    /// The commissions earned so far in the open periods, one per period.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class GetRealTimeCommissionsRequest : ApiRequest
    {
        public int CustomerID { get; set; }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class GetRealTimeCommissionsResponse : ApiResponse
    {
        public CommissionResponse[] Commissions { get; set; }

        public GetRealTimeCommissionsResponse()
        {
            // One entry per open period; empty when none are returned.
            Commissions = new CommissionResponse[0];
        }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class CommissionResponse
    {
        public int CustomerID { get; set; }
        public int PeriodType { get; set; }
        public int PeriodID { get; set; }
        public string PeriodDescription { get; set; }
        /// <summary>
        /// The only currency field in the row: CommissionTotal and the Amount of each bonus under
        /// it have no currency of their own.
        /// </summary>
        public string CurrencyCode { get; set; }
        /// <summary>
        /// Sent as its own field; this type does not add it up from Bonuses.
        /// </summary>
        public decimal CommissionTotal { get; set; }
        public CommissionBonusResponse[] Bonuses { get; set; }

        public CommissionResponse()
        {
            // Lets a period with no bonuses be looped over safely when the answer omits Bonuses.
            Bonuses = new CommissionBonusResponse[0];
        }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class CommissionBonusResponse
    {
        /// <summary>
        /// This BonusID, with the row's CustomerID, PeriodType and PeriodID, gives every field
        /// GetRealTimeCommissionDetailRequest needs to fetch the bonus's sources.
        /// </summary>
        public int BonusID { get; set; }
        public string Description { get; set; }
        public decimal Amount { get; set; }
    }

    /// <summary>
    /// Where one real-time bonus came from: one row per downline source.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class GetRealTimeCommissionDetailRequest : ApiRequest
    {
        public int CustomerID { get; set; }
        public int PeriodType { get; set; }
        public int PeriodID { get; set; }
        public int BonusID { get; set; }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class GetRealTimeCommissionDetailResponse : ApiResponse
    {
        public CommissionDetailResponse[] CommissionDetails { get; set; }

        public GetRealTimeCommissionDetailResponse()
        {
            // Empty until the XML supplies source rows.
            CommissionDetails = new CommissionDetailResponse[0];
        }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class CommissionDetailResponse
    {
        public int BonusID { get; set; }
        public int FromCustomerID { get; set; }
        public string FromCustomerName { get; set; }
        public int Level { get; set; }
        public decimal SourceAmount { get; set; }
        /// <summary>
        /// SourceAmount, Percentage and CommissionAmount all arrive as sent; this type does not
        /// compute CommissionAmount from the other two.
        /// </summary>
        public decimal Percentage { get; set; }
        public decimal CommissionAmount { get; set; }
    }

    #endregion

    #region Random message

    /// <summary>
    /// A message of the day, picked at random among those in LanguageID.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class GetRandomMessageRequest : ApiRequest
    {
        /// <summary>
        /// An int, so it is always written; left unset, it sends 0.
        /// </summary>
        public int LanguageID { get; set; }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class GetRandomMessageResponse : ApiResponse
    {
        /// <summary>
        /// No constructor sets it, so it stays null when the answer has no Content element.
        /// </summary>
        public string Content { get; set; }
    }

    #endregion
}
