// Back-office stand-in: data the back office works out from other data rather than storing: the
// enrolment tree below a customer and the downline rank-score report (custom reports context).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackOffice.Data
{
    public static class Derived
    {
        /// <summary>Customers enrolled below topID, level 1 being personally enrolled, down to maxLevel.</summary>
        public static List<KeyValuePair<JObject, int>> Downline(DataStore store, int topID, int maxLevel = int.MaxValue)
        {
            var result = new List<KeyValuePair<JObject, int>>();
            var frontier = new List<int> { topID };
            var seen = new HashSet<int> { topID };
            for (int level = 1; level <= maxLevel && frontier.Count > 0; level++)
            {
                var next = new List<int>();
                foreach (var c in store.Rows("Customers"))
                {
                    var enroller = c["EnrollerID"];
                    if (enroller == null || enroller.Type != JTokenType.Integer) continue;
                    var id = (int)c["CustomerID"];
                    if (frontier.Contains((int)enroller) && seen.Add(id))
                    {
                        result.Add(new KeyValuePair<JObject, int>(c, level));
                        next.Add(id);
                    }
                }
                frontier = next;
            }
            return result;
        }

        /// <summary>
        /// DownlinePeriodRankScores: for every customer (TopCustomerID) and everyone in their
        /// enrolment tree including themselves, per period with rank scores, the next rank they are
        /// working toward (RankID), their score toward it (RankScore) and that score as a percentage
        /// of the rank's qualification volume (TotalScore).
        /// </summary>
        public static void BuildDownlineRankScores(DataStore store)
        {
            var rows = store.Rows("DownlinePeriodRankScores");
            rows.Clear();
            var ranks = store.Rows("Ranks");
            var scores = store.Rows("PeriodRankScores");
            foreach (var top in store.Rows("Customers"))
            {
                var topID = (int)top["CustomerID"];
                var members = new List<KeyValuePair<JObject, int>> { new KeyValuePair<JObject, int>(top, 0) };
                members.AddRange(Downline(store, topID));
                foreach (var member in members)
                {
                    var c = member.Key;
                    var id = (int)c["CustomerID"];
                    var rankID = c["RankID"]?.Type == JTokenType.Integer ? (int)c["RankID"] : 0;
                    var nextRank = ranks.FirstOrDefault(r => (int)r["RankID"] == rankID + 1) ?? ranks.FirstOrDefault(r => (int)r["RankID"] == rankID);
                    if (nextRank == null) continue;
                    var nextID = (int)nextRank["RankID"];
                    var qv = (decimal)nextRank["QualificationVolume"];
                    var periods = scores.Where(s => (int)s["CustomerID"] == id)
                        .Select(s => new { Type = (int)s["PeriodTypeID"], ID = (int)s["PeriodID"] }).Distinct();
                    foreach (var p in periods)
                    {
                        var score = scores.FirstOrDefault(s => (int)s["CustomerID"] == id && (int)s["PeriodTypeID"] == p.Type && (int)s["PeriodID"] == p.ID && (int)s["PaidRankID"] == nextID);
                        var rankScore = score != null ? (decimal)score["Score"] : 0m;
                        rows.Add(new JObject
                        {
                            ["TopCustomerID"] = topID,
                            ["CustomerID"] = id,
                            ["PeriodTypeID"] = p.Type,
                            ["PeriodID"] = p.ID,
                            ["Level"] = member.Value,
                            ["FirstName"] = c["FirstName"],
                            ["LastName"] = c["LastName"],
                            ["Company"] = c["Company"],
                            ["Phone"] = c["Phone"],
                            ["Phone2"] = c["Phone2"],
                            ["MobilePhone"] = c["MobilePhone"],
                            ["Email"] = c["Email"],
                            ["RankID"] = nextID,
                            ["RankScore"] = rankScore,
                            ["TotalScore"] = qv == 0 ? 100m : Math.Round(rankScore / qv * 100m, 2)
                        });
                    }
                }
            }
        }
    }
}
