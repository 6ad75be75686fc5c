// Back-office stand-in: how OData answers are written (OData v2 JSON: {"d":{"results":[...]}},
// expanded collections as {"results":[...]}, dates as ISO 8601 text) and how written bodies are
// read back into stored values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BackOffice.OData
{
    public static class Json
    {
        /// <summary>A stored value as it is answered.</summary>
        public static JToken Format(JToken value)
        {
            if (value == null) return JValue.CreateNull();
            if (value.Type == JTokenType.Date)
            {
                var d = (DateTime)value;
                return new JValue(d.ToString(d.Kind == DateTimeKind.Utc ? "yyyy-MM-ddTHH:mm:ss.fffZ" : "yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture));
            }
            if (value.Type == JTokenType.Guid) return new JValue(((Guid)value).ToString());
            return value.DeepClone();
        }

        public static JToken Collection(IEnumerable<JObject> rows)
        {
            return new JObject { ["results"] = new JArray(rows) };
        }

        /// <summary>The whole answer to a read of a set.</summary>
        public static JObject Feed(IEnumerable<JObject> rows, int? count)
        {
            var d = new JObject { ["results"] = new JArray(rows) };
            if (count.HasValue) d["__count"] = count.Value.ToString(CultureInfo.InvariantCulture);
            return new JObject { ["d"] = d };
        }

        public static JObject Entry(JObject row)
        {
            return new JObject { ["d"] = row };
        }

        public static JObject Error(string message)
        {
            return new JObject
            {
                ["error"] = new JObject
                {
                    ["code"] = "",
                    ["message"] = new JObject { ["lang"] = "en-US", ["value"] = message }
                }
            };
        }

        /// <summary>
        /// Reads a written value for a stored property whose existing values have the kind of
        /// sample (null sample: kept as written). Dates may come as ISO text or "/Date(ms)/".
        /// </summary>
        public static JToken Coerce(string property, JToken written, JToken sample)
        {
            if (written == null || written.Type == JTokenType.Null) return JValue.CreateNull();
            if (sample == null || sample.Type == JTokenType.Null) return written.Type == JTokenType.String ? ParseDateOrKeep((string)written) : written.DeepClone();
            try
            {
                switch (sample.Type)
                {
                    case JTokenType.Integer:
                        return new JValue(Convert.ToInt64(ToClr(written), CultureInfo.InvariantCulture));
                    case JTokenType.Float:
                        return new JValue(Convert.ToDecimal(ToClr(written), CultureInfo.InvariantCulture));
                    case JTokenType.Boolean:
                        return new JValue(Convert.ToBoolean(ToClr(written), CultureInfo.InvariantCulture));
                    case JTokenType.Date:
                        if (written.Type == JTokenType.Date) return new JValue((DateTime)written);
                        var parsed = ParseDateOrKeep(Convert.ToString(ToClr(written), CultureInfo.InvariantCulture));
                        if (parsed.Type != JTokenType.Date) throw new FormatException();
                        return parsed;
                    case JTokenType.String:
                        if (written.Type == JTokenType.Object || written.Type == JTokenType.Array) throw new FormatException();
                        var text = written.Type == JTokenType.Date ? ((DateTime)written).ToString("o", CultureInfo.InvariantCulture) : Convert.ToString(ToClr(written), CultureInfo.InvariantCulture);
                        Guid g;
                        if (Guid.TryParse((string)sample, out g))
                        {
                            if (!Guid.TryParse(text, out g)) throw new FormatException();
                            return new JValue(g.ToString());
                        }
                        return new JValue(text);
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                throw new ODataException("Property '" + property + "' can't take the value " + written.ToString(Formatting.None) + ".");
            }
            return written.DeepClone();
        }

        static object ToClr(JToken t)
        {
            return ((JValue)t).Value;
        }

        static JToken ParseDateOrKeep(string s)
        {
            if (s == null) return JValue.CreateNull();
            if (s.StartsWith("/Date(") && s.EndsWith(")/"))
            {
                var inner = s.Substring(6, s.Length - 8);
                var sign = inner.IndexOfAny(new[] { '+', '-' }, 1);
                if (sign > 0) inner = inner.Substring(0, sign);
                long ms;
                if (long.TryParse(inner, NumberStyles.Integer, CultureInfo.InvariantCulture, out ms))
                    return new JValue(DateTime.SpecifyKind(DateTime.UnixEpoch.AddMilliseconds(ms), DateTimeKind.Unspecified));
            }
            DateTime d;
            if (s.Length >= 10 && char.IsDigit(s[0]) && s[4] == '-' && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out d))
                return new JValue(d);
            return new JValue(s);
        }
    }
}
