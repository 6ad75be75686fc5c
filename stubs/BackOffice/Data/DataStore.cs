// Back-office stand-in: the data store. It loads seed.json into memory, one list of JSON rows per
// entity set, and keeps what clients write for as long as the process lives. Every read and write
// takes the store's lock, so SOAP and OData calls see each other's changes at once.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BackOffice.Data
{
    public sealed class DataStore
    {
        readonly Dictionary<string, List<JObject>> _sets = new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The seed's other sections (settings, billing on file, messages, rules): not OData sets.</summary>
        public JObject Extras { get; } = new JObject();

        /// <summary>Held while reading or writing any row.</summary>
        public object Sync { get; } = new object();

        /// <summary>Moment the seed's relative dates were resolved against.</summary>
        public DateTime Today { get; }

        public DataStore(string seedPath)
        {
            Today = DateTime.Today;
            JObject seed;
            using (var reader = new JsonTextReader(new StreamReader(seedPath)) { DateParseHandling = DateParseHandling.None })
            {
                seed = JObject.Load(reader);
            }

            foreach (var prop in seed.Properties())
            {
                if (prop.Name.StartsWith("//")) continue; // comments in the seed
                var set = Schema.Get(prop.Name);
                if (set != null && prop.Value is JArray rows)
                {
                    _sets[set.Name] = rows.OfType<JObject>().Select(r => (JObject)ResolveValues(r)).ToList();
                }
                else
                {
                    Extras[prop.Name] = ResolveValues(prop.Value);
                }
            }
            foreach (var set in Schema.Sets.Values)
            {
                if (!_sets.ContainsKey(set.Name)) _sets[set.Name] = new List<JObject>();
            }

            BuildPeriods();
            foreach (var order in Rows("Orders")) order["DetailCount"] = Rows("OrderDetails").Count(d => Same(d["OrderID"], order["OrderID"]));
            foreach (var order in Rows("AutoOrders")) order["DetailCount"] = Rows("AutoOrderDetails").Count(d => Same(d["AutoOrderID"], order["AutoOrderID"]));
            foreach (var customer in Rows("Customers"))
            {
                var plain = (string)customer["Password"];
                customer.Remove("Password");
                Passwords.Set(customer, plain);
            }
            // Every volume bucket the back office keeps (1 to 100), zero unless the seed says otherwise.
            foreach (var v in Rows("PeriodVolumes"))
                for (int i = 1; i <= 100; i++)
                    if (v["Volume" + i] == null) v["Volume" + i] = 0m;
            // A subscription whose time has run out reads as expired.
            foreach (var sub in Rows("CustomerSubscriptions"))
                if ((int)sub["SubscriptionStatusID"] == SubscriptionRules.ActiveStatusID && sub["ExpireDate"]?.Type == JTokenType.Date && (DateTime)sub["ExpireDate"] < Today)
                    sub["SubscriptionStatusID"] = SubscriptionRules.ExpiredStatusID;
            Derived.BuildDownlineRankScores(this);
        }

        #region Rows

        /// <summary>The live list of a set's rows (call under Sync).</summary>
        public List<JObject> Rows(string setName)
        {
            List<JObject> rows;
            if (!_sets.TryGetValue(setName, out rows)) throw new ArgumentException("Unknown entity set " + setName);
            return rows;
        }

        public JObject Find(string setName, params object[] keyValues)
        {
            var set = Schema.Get(setName);
            var keys = keyValues.Select(v => JToken.FromObject(v)).ToArray();
            return Rows(setName).FirstOrDefault(r => set.Keys.Select((k, i) => Same(r[k], keys[i])).All(b => b));
        }

        public JObject Customer(int customerID)
        {
            return Find("Customers", customerID);
        }

        /// <summary>Gives the row the next free integer key (or a new GUID) when its single key is empty, then adds it.</summary>
        public JObject Insert(string setName, JObject row)
        {
            var set = Schema.Get(setName);
            var rows = Rows(setName);
            if (set.GeneratedKey && set.Keys.Length == 1)
            {
                var key = set.Keys[0];
                var current = row[key];
                var sample = rows.Select(r => r[key]).FirstOrDefault(v => v != null && v.Type != JTokenType.Null);
                bool isGuid = sample != null && sample.Type == JTokenType.String && Guid.TryParse((string)sample, out _);
                if (isGuid)
                {
                    if (current == null || current.Type == JTokenType.Null || ((string)current == Guid.Empty.ToString()) || string.IsNullOrEmpty((string)current))
                        row[key] = Guid.NewGuid().ToString();
                }
                else if (current == null || current.Type == JTokenType.Null || (current.Type == JTokenType.Integer && (long)current == 0))
                {
                    row[key] = NextID(setName, key);
                }
            }
            if (set.Keys.All(k => row[k] != null) && FindByKeyOf(setName, row) != null)
                throw new InvalidOperationException(setName + ": a row with this key already exists.");
            rows.Add(row);
            return row;
        }

        public int NextID(string setName, string key)
        {
            var rows = Rows(setName);
            var max = rows.Select(r => r[key]).Where(v => v != null && v.Type == JTokenType.Integer).Select(v => (int)v).DefaultIfEmpty(0).Max();
            return max + 1;
        }

        public JObject FindByKeyOf(string setName, JObject row)
        {
            var set = Schema.Get(setName);
            return Rows(setName).FirstOrDefault(r => set.Keys.All(k => Same(r[k], row[k])));
        }

        /// <summary>Rows reached from row by one navigation property.</summary>
        public IEnumerable<JObject> Navigate(string setName, JObject row, Navigation nav)
        {
            var local = nav.LocalKeys.Select(k => row[k]).ToArray();
            if (local.Any(v => v == null || v.Type == JTokenType.Null)) return Enumerable.Empty<JObject>();
            return Rows(nav.Target).Where(t => nav.TargetKeys.Select((k, i) => Same(t[k], local[i])).All(b => b));
        }

        /// <summary>Whether two JSON values mean the same key value (numbers by value, strings and GUIDs without case).</summary>
        public static bool Same(JToken a, JToken b)
        {
            if (a == null || b == null) return a == null && b == null;
            if (a.Type == JTokenType.Null || b.Type == JTokenType.Null) return a.Type == b.Type;
            bool aNum = a.Type == JTokenType.Integer || a.Type == JTokenType.Float;
            bool bNum = b.Type == JTokenType.Integer || b.Type == JTokenType.Float;
            if (aNum && bNum) return (decimal)a == (decimal)b;
            if (aNum || bNum)
            {
                decimal n;
                var s = (string)(aNum ? b : a);
                return decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out n) && n == (decimal)(aNum ? a : b);
            }
            return string.Equals(a.ToString(Formatting.None).Trim('"'), b.ToString(Formatting.None).Trim('"'), StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Transactions

        /// <summary>A deep copy of every set and section, for undoing a failed transaction (call under Sync).</summary>
        public object Snapshot()
        {
            var sets = _sets.ToDictionary(kv => kv.Key, kv => kv.Value.Select(r => (JObject)r.DeepClone()).ToList(), StringComparer.OrdinalIgnoreCase);
            return Tuple.Create(sets, (JObject)Extras.DeepClone());
        }

        /// <summary>Puts back what Snapshot copied (call under Sync).</summary>
        public void Restore(object snapshot)
        {
            var s = (Tuple<Dictionary<string, List<JObject>>, JObject>)snapshot;
            foreach (var kv in s.Item1)
            {
                var rows = _sets[kv.Key];
                rows.Clear();
                rows.AddRange(kv.Value);
            }
            Extras.RemoveAll();
            foreach (var p in s.Item2.Properties()) Extras[p.Name] = p.Value;
        }

        #endregion

        #region Relative dates

        static readonly Regex RelativeDate = new Regex(@"^(today|month|week)([+-]\d+)?(?:@(\d{1,2}):(\d{2}))?$");
        static readonly Regex AbsoluteDate = new Regex(@"^\d{4}-\d{2}-\d{2}(T\d{2}:\d{2}(:\d{2}(\.\d+)?)?(Z|[+-]\d{2}:\d{2})?)?$");

        /// <summary>
        /// Seed strings like "today-3", "today+2@14:30", "month-1" (first day of a month) and
        /// "week+0" (Monday of a week) become dates relative to the day the store starts, so the
        /// current periods, recent orders and coming events stay current whenever it runs. ISO
        /// date strings become dates.
        /// </summary>
        JToken ResolveValues(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var obj = new JObject();
                    foreach (var p in ((JObject)token).Properties()) obj[p.Name] = ResolveValues(p.Value);
                    return obj;
                case JTokenType.Array:
                    return new JArray(((JArray)token).Select(ResolveValues));
                case JTokenType.String:
                    var s = (string)token;
                    var m = RelativeDate.Match(s);
                    if (m.Success)
                    {
                        var offset = m.Groups[2].Success ? int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) : 0;
                        DateTime d;
                        switch (m.Groups[1].Value)
                        {
                            case "month": d = new DateTime(Today.Year, Today.Month, 1).AddMonths(offset); break;
                            case "week": d = WeekStart(Today).AddDays(7 * offset); break;
                            default: d = Today.AddDays(offset); break;
                        }
                        if (m.Groups[3].Success) d = d.AddHours(int.Parse(m.Groups[3].Value)).AddMinutes(int.Parse(m.Groups[4].Value));
                        return new JValue(d);
                    }
                    if (AbsoluteDate.IsMatch(s))
                    {
                        return new JValue(DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
                    }
                    return token.DeepClone();
                default:
                    return token.DeepClone();
            }
        }

        public static DateTime WeekStart(DateTime day)
        {
            int diff = ((int)day.DayOfWeek + 6) % 7; // Monday first
            return day.Date.AddDays(-diff);
        }

        /// <summary>
        /// Periods in the seed give an Offset from the current one (0 current, -1 the one before);
        /// this fills their dates, description and IsCurrentPeriod. Type 1 is weekly, type 2 monthly, type 10 (qualification) quarterly.
        /// </summary>
        void BuildPeriods()
        {
            foreach (var p in Rows("Periods"))
            {
                var offset = p["Offset"] != null ? (int)p["Offset"] : 0;
                p.Remove("Offset");
                var type = (int)p["PeriodTypeID"];
                DateTime start, end;
                string description;
                if (type == 2)
                {
                    start = new DateTime(Today.Year, Today.Month, 1).AddMonths(offset);
                    end = start.AddMonths(1).AddSeconds(-1);
                    description = "Month of " + start.ToString("MMMM yyyy", CultureInfo.InvariantCulture);
                }
                else if (type == 10)
                {
                    start = new DateTime(Today.Year, (Today.Month - 1) / 3 * 3 + 1, 1).AddMonths(3 * offset);
                    end = start.AddMonths(3).AddSeconds(-1);
                    description = "Quarter " + ((start.Month - 1) / 3 + 1) + " " + start.Year;
                }
                else
                {
                    start = WeekStart(Today).AddDays(7 * offset);
                    end = start.AddDays(7).AddSeconds(-1);
                    description = "Week of " + start.ToString("MMMM d, yyyy", CultureInfo.InvariantCulture);
                }
                p["StartDate"] = start;
                p["EndDate"] = end;
                if (p["PeriodDescription"] == null) p["PeriodDescription"] = description;
                p["IsCurrentPeriod"] = offset == 0;
            }
        }

        /// <summary>The period of a type that holds a moment, or null.</summary>
        public JObject PeriodAt(int periodTypeID, DateTime when)
        {
            return Rows("Periods").FirstOrDefault(p => (int)p["PeriodTypeID"] == periodTypeID
                && (DateTime)p["StartDate"] <= when && when <= (DateTime)p["EndDate"]);
        }

        public JObject CurrentPeriod(int periodTypeID)
        {
            return Rows("Periods").FirstOrDefault(p => (int)p["PeriodTypeID"] == periodTypeID && (bool)p["IsCurrentPeriod"]);
        }

        #endregion
    }
}
