// Back-office stand-in: company news, volumes, rank qualifications, real-time commissions and the
// message of the day. Real-time commissions are worked out from the orders counted in each open
// period, by the seed's RealTimeBonusRules (a percentage of the orders' volume of the customers at
// one level of the enrolment tree, of the given customer types).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BackOffice.Data;
using Newtonsoft.Json.Linq;
using TeltaLor.WebService;

namespace BackOffice.Soap
{
    public sealed partial class Operations
    {
        GetCompanyNewsResponse GetCompanyNews(GetCompanyNewsRequest r)
        {
            var read = NewsRead(r.CustomerID);
            var news = _store.Rows("CompanyNewsItems")
                .Where(n => r.DepartmentType <= 0 || Int(n["DepartmentType"]) == r.DepartmentType)
                .Where(n => r.StartDate == null || Date(n["CreatedDate"]) >= r.StartDate)
                .Where(n => r.EndDate == null || Date(n["CreatedDate"]) <= r.EndDate)
                .OrderByDescending(n => Date(n["CreatedDate"]))
                .Select(n => new CompanyNewsResponse
                {
                    NewsID = (int)n["CompanyNewsItemID"],
                    Description = Str(n["Title"]),
                    CreatedDate = Date(n["CreatedDate"]) ?? DateTime.MinValue,
                    IsRead = read.Any(id => (int)id == (int)n["CompanyNewsItemID"])
                }).ToArray();
            return new GetCompanyNewsResponse { CompanyNews = news };
        }

        GetCompanyNewsItemResponse GetCompanyNewsItem(GetCompanyNewsItemRequest r)
        {
            var n = _store.Find("CompanyNewsItems", r.NewsID);
            if (n == null) throw new ApiFault("News item " + r.NewsID + " was not found.");
            var read = NewsRead(r.CustomerID);
            if (r.CustomerID > 0 && !read.Any(id => (int)id == r.NewsID)) read.Add(r.NewsID);
            return new GetCompanyNewsItemResponse
            {
                NewsID = r.NewsID,
                Description = Str(n["Title"]),
                Content = Str(n["Body"]),
                CreatedDate = Date(n["CreatedDate"]) ?? DateTime.MinValue
            };
        }

        /// <summary>The news items a customer has opened, kept with the store's extras.</summary>
        JArray NewsRead(int customerID)
        {
            var all = Section("NewsRead");
            return (JArray)(all[customerID.ToString()] ?? (all[customerID.ToString()] = new JArray()));
        }

        GetVolumesResponse GetVolumes(GetVolumesRequest r)
        {
            var customer = RequireCustomer(r.CustomerID);
            if (_store.Find("PeriodTypes", r.PeriodType) == null) throw new ApiFault("PeriodType " + r.PeriodType + " is not a period type.");
            var period = PeriodOrCurrent(r.PeriodType, r.PeriodID);
            var row = _store.Find("PeriodVolumes", r.CustomerID, r.PeriodType, (int)period["PeriodID"]);
            if (row == null) return new GetVolumesResponse();
            var rank = _store.Find("Ranks", Int(row["RankID"]));
            var paid = _store.Find("Ranks", Int(row["PaidRankID"]));
            var v = new VolumeResponse
            {
                CustomerID = r.CustomerID,
                PeriodType = r.PeriodType,
                PeriodID = (int)period["PeriodID"],
                PeriodDescription = Str(period["PeriodDescription"]),
                RankID = Int(row["RankID"]),
                RankDescription = Str(rank?["RankDescription"]),
                PaidRankID = Int(row["PaidRankID"]),
                PaidRankDescription = Str(paid?["RankDescription"])
            };
            for (int i = 1; i <= 60; i++)
                typeof(VolumeResponse).GetProperty("Volume" + i).SetValue(v, Dec(row["Volume" + i]));
            return new GetVolumesResponse { Volumes = new[] { v } };
        }

        GetRankQualificationsResponse GetRankQualifications(GetRankQualificationsRequest r)
        {
            RequireCustomer(r.CustomerID);
            var rank = _store.Find("Ranks", r.RankID);
            if (rank == null) throw new ApiFault("Rank " + r.RankID + " was not found.");
            var periodType = r.PeriodType > 0 ? r.PeriodType : 10;
            if (_store.Find("PeriodTypes", periodType) == null) throw new ApiFault("PeriodType " + periodType + " is not a period type.");
            var period = PeriodOrCurrent(periodType, null);
            var volumes = _store.Find("PeriodVolumes", r.CustomerID, periodType, (int)period["PeriodID"]);
            var requirements = (_store.Extras["RankRequirements"] as JObject)?[r.RankID.ToString(CultureInfo.InvariantCulture)] as JArray ?? new JArray();
            var qualifications = requirements.OfType<JObject>().Select(q =>
            {
                var required = Dec(q["Required"]);
                var actual = volumes == null ? 0m : Dec(volumes[Str(q["Volume"])]);
                return new QualificationResponse
                {
                    QualificationDescription = Str(q["Description"]),
                    Required = required.ToString("0.##", CultureInfo.InvariantCulture),
                    Actual = actual.ToString("0.##", CultureInfo.InvariantCulture),
                    Qualifies = actual >= required,
                    Completed = required <= 0 ? 1m : Math.Round(Math.Min(actual / required, 1m), 4)
                };
            }).ToArray();
            return new GetRankQualificationsResponse
            {
                CustomerID = r.CustomerID,
                RankID = r.RankID,
                RankDescription = Str(rank["RankDescription"]),
                Qualifies = qualifications.All(q => q.Qualifies),
                Qualifications = qualifications
            };
        }

        sealed class BonusSource
        {
            public JObject Order;
            public JObject From;
            public int Level;
            public decimal Source, Percent, Amount;
        }

        /// <summary>The orders that earn customerID a bonus in a period, one entry per order, by the real-time rules.</summary>
        List<BonusSource> BonusSources(int customerID, JObject rule, JObject period)
        {
            var level = Int(rule["Level"], 1);
            var types = (rule["CustomerTypes"] as JArray)?.Select(t => (int)t).ToList() ?? new List<int>();
            var basis = Str(rule["Basis"]) ?? "BusinessVolumeTotal";
            var percent = Dec(rule["Percent"]);
            var start = (DateTime)period["StartDate"];
            var end = (DateTime)period["EndDate"];
            var counted = CountedStatuses().ToList();
            var members = Derived.Downline(_store, customerID, level).Where(m => m.Value == level && (types.Count == 0 || types.Contains(Int(m.Key["CustomerTypeID"])))).ToList();
            var result = new List<BonusSource>();
            foreach (var m in members)
            {
                var id = (int)m.Key["CustomerID"];
                foreach (var o in _store.Rows("Orders").Where(o => Int(o["CustomerID"]) == id && counted.Contains(Int(o["OrderStatusID"]))))
                {
                    var date = Date(o["OrderDate"]);
                    if (date == null || date < start || date > end) continue;
                    var source = Dec(o[basis]);
                    result.Add(new BonusSource { Order = o, From = m.Key, Level = level, Source = source, Percent = percent, Amount = Money(source * percent / 100m) });
                }
            }
            return result;
        }

        IEnumerable<JObject> Rules()
        {
            return (_store.Extras["RealTimeBonusRules"] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>();
        }

        string BonusDescription(int bonusID)
        {
            return Str(_store.Find("Bonuses", bonusID)?["BonusDescription"]);
        }

        GetRealTimeCommissionsResponse GetRealTimeCommissions(GetRealTimeCommissionsRequest r)
        {
            var customer = RequireCustomer(r.CustomerID);
            var commissions = new List<CommissionResponse>();
            foreach (var group in Rules().GroupBy(rule => Int(rule["PeriodTypeID"])).OrderBy(g => g.Key))
            {
                var period = _store.CurrentPeriod(group.Key);
                if (period == null) continue;
                var bonuses = group
                    .Select(rule => new CommissionBonusResponse
                    {
                        BonusID = Int(rule["BonusID"]),
                        Description = BonusDescription(Int(rule["BonusID"])),
                        Amount = BonusSources(r.CustomerID, rule, period).Sum(s => s.Amount)
                    })
                    .GroupBy(b => b.BonusID)
                    .Select(g => new CommissionBonusResponse { BonusID = g.Key, Description = g.First().Description, Amount = g.Sum(b => b.Amount) })
                    .Where(b => b.Amount != 0)
                    .ToArray();
                commissions.Add(new CommissionResponse
                {
                    CustomerID = r.CustomerID,
                    PeriodType = group.Key,
                    PeriodID = (int)period["PeriodID"],
                    PeriodDescription = Str(period["PeriodDescription"]),
                    CurrencyCode = Str(customer["CurrencyCode"]) ?? "usd",
                    CommissionTotal = bonuses.Sum(b => b.Amount),
                    Bonuses = bonuses
                });
            }
            return new GetRealTimeCommissionsResponse { Commissions = commissions.ToArray() };
        }

        GetRealTimeCommissionDetailResponse GetRealTimeCommissionDetail(GetRealTimeCommissionDetailRequest r)
        {
            RequireCustomer(r.CustomerID);
            var period = PeriodOrCurrent(r.PeriodType, r.PeriodID > 0 ? r.PeriodID : (int?)null);
            var rules = Rules().Where(rule => Int(rule["PeriodTypeID"]) == r.PeriodType && (r.BonusID <= 0 || Int(rule["BonusID"]) == r.BonusID)).ToList();
            var details = rules.SelectMany(rule => BonusSources(r.CustomerID, rule, period).Select(s => new CommissionDetailResponse
            {
                BonusID = Int(rule["BonusID"]),
                FromCustomerID = (int)s.From["CustomerID"],
                FromCustomerName = string.Join(" ", new[] { Str(s.From["FirstName"]), Str(s.From["LastName"]) }.Where(x => !Blank(x))),
                Level = s.Level,
                SourceAmount = s.Source,
                Percentage = s.Percent,
                CommissionAmount = s.Amount
            })).ToArray();
            return new GetRealTimeCommissionDetailResponse { CommissionDetails = details };
        }

        GetRandomMessageResponse GetRandomMessage(GetRandomMessageRequest r)
        {
            var all = (_store.Extras["Messages"] as JArray)?.OfType<JObject>().ToList() ?? new List<JObject>();
            var messages = all.Where(m => Int(m["LanguageID"]) == r.LanguageID).ToList();
            if (messages.Count == 0) messages = all.Where(m => Int(m["LanguageID"]) == 0).ToList();
            if (messages.Count == 0) throw new ApiFault("There are no messages.");
            return new GetRandomMessageResponse { Content = Str(messages[_random.Next(messages.Count)]["Content"]) };
        }
    }
}
