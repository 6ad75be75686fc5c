// Back-office stand-in: the OData HTTP endpoint of each context. GET {context}/{Set} (and
// {Set}(key), {Set}/$count) reads; POST {Set}, PUT/MERGE/PATCH {Set}(key) and DELETE {Set}(key)
// write the sets the schema marks writable (leads, calendar items).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BackOffice.Data;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BackOffice.OData
{
    public sealed class ODataEndpoint
    {
        readonly DataStore _store;
        readonly BackOfficeSettings _settings;

        public ODataEndpoint(DataStore store, BackOfficeSettings settings)
        {
            _store = store;
            _settings = settings;
        }

        static readonly Regex Resource = new Regex(@"^(?<set>[A-Za-z_][A-Za-z0-9_]*)(\((?<key>[^)]*)\))?(/(?<count>\$count))?$");

        public async Task HandleAsync(HttpContext http, string context, string resource)
        {
            try
            {
                if (!_settings.BasicAuthorizationMatches(http.Request.Headers["Authorization"].ToString()))
                {
                    http.Response.Headers["WWW-Authenticate"] = "Basic realm=\"Solnenia OData\"";
                    await Write(http, 401, Json.Error("The API credentials were not accepted."));
                    return;
                }

                string[] sets;
                Schema.Contexts.TryGetValue(context, out sets);
                resource = (resource ?? "").Trim('/');
                if (resource == "")
                {
                    // Service document: the sets this context answers.
                    await Write(http, 200, new JObject { ["d"] = new JObject { ["EntitySets"] = new JArray(sets) } });
                    return;
                }
                var m = Resource.Match(resource);
                // $metadata and $batch fail this pattern and get a 404 here, whereas an OData
                // service answers both.
                if (!m.Success) throw new ODataException("Resource not found for the segment '" + resource + "'.", 404);
                var set = sets.FirstOrDefault(s => s == m.Groups["set"].Value);
                if (set == null) throw new ODataException("Resource not found for the segment '" + m.Groups["set"].Value + "' in this context.", 404);
                var es = Schema.Get(set);
                JObject key = m.Groups["key"].Success ? ParseKey(es, m.Groups["key"].Value) : null;

                var method = http.Request.Method.ToUpperInvariant();
                var tunnel = http.Request.Headers["X-HTTP-Method"].ToString();
                if (method == "POST" && !string.IsNullOrEmpty(tunnel)) method = tunnel.ToUpperInvariant();

                switch (method)
                {
                    case "GET":
                        await Read(http, set, key, m.Groups["count"].Success);
                        return;
                    case "POST":
                        if (key != null) throw new ODataException("POST goes to the set, not to one entry.", 405);
                        await Insert(http, es);
                        return;
                    case "PUT":
                    case "MERGE":
                    case "PATCH":
                        if (key == null) throw new ODataException(method + " needs a key: " + set + "(key).", 405);
                        await Update(http, es, key, replace: method == "PUT");
                        return;
                    case "DELETE":
                        if (key == null) throw new ODataException("DELETE needs a key: " + set + "(key).", 405);
                        Delete(es, key);
                        http.Response.StatusCode = 204;
                        return;
                }
                throw new ODataException("Method " + method + " is not supported.", 405);
            }
            catch (ODataException ex)
            {
                await Write(http, ex.StatusCode, Json.Error(ex.Message));
            }
        }

        async Task Read(HttpContext http, string set, JObject key, bool countOnly)
        {
            var q = http.Request.Query;
            var options = new QueryOptions
            {
                Filter = q["$filter"],
                OrderBy = q["$orderby"],
                Expand = q["$expand"],
                Select = q["$select"],
                InlineCount = q["$inlinecount"],
                Top = ParseInt(q["$top"], "$top"),
                Skip = ParseInt(q["$skip"], "$skip")
            };
            var query = new Query(_store);
            JObject answer = null;
            string countText = null;
            lock (_store.Sync)
            {
                if (key != null)
                {
                    var row = query.RunSingle(set, key, options);
                    if (row == null) throw new ODataException("Resource not found for the segment '" + set + "'.", 404);
                    answer = Json.Entry(row);
                }
                else
                {
                    int total;
                    var rows = query.Run(set, options, out total);
                    if (countOnly)
                    {
                        countText = rows.Count.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        bool inline = string.Equals(options.InlineCount, "allpages", StringComparison.OrdinalIgnoreCase);
                        answer = Json.Feed(rows, inline ? total : (int?)null);
                    }
                }
            }
            if (countText != null)
            {
                http.Response.StatusCode = 200;
                http.Response.ContentType = "text/plain; charset=utf-8";
                await http.Response.WriteAsync(countText);
                return;
            }
            await Write(http, 200, answer);
        }

        static int? ParseInt(string text, string option)
        {
            if (string.IsNullOrEmpty(text)) return null;
            int n;
            if (!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out n)) throw new ODataException("Bad value '" + text + "' for " + option + ".");
            return n;
        }

        async Task<JObject> ReadBody(HttpContext http)
        {
            string text;
            using (var reader = new StreamReader(http.Request.Body, Encoding.UTF8))
                text = await reader.ReadToEndAsync();
            try
            {
                using (var jr = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
                {
                    var body = JToken.ReadFrom(jr) as JObject;
                    if (body == null) throw new ODataException("The request body must be a JSON object.");
                    // A verbose-JSON body may be wrapped in "d".
                    if (body.Count == 1 && body["d"] is JObject inner) body = inner;
                    return body;
                }
            }
            catch (JsonException ex)
            {
                throw new ODataException("The request body is not valid JSON: " + ex.Message);
            }
        }

        /// <summary>Copies the written properties onto row, typed like the stored values of the set.</summary>
        void Apply(EntitySet es, JObject row, JObject body, bool keysToo)
        {
            var rows = _store.Rows(es.Name);
            // Property names and kinds come from the rows already stored, so a set with no rows
            // refuses every written property. An OData service takes them from its metadata.
            var known = new HashSet<string>(rows.SelectMany(r => r.Properties().Select(p => p.Name)), StringComparer.Ordinal);
            foreach (var p in body.Properties())
            {
                if (p.Name.StartsWith("__") || p.Name.StartsWith("odata.") || p.Name.StartsWith("@")) continue;
                if (es.Navigations.ContainsKey(p.Name)) continue; // related rows are not written through an entry
                if (!known.Contains(p.Name) || es.Hidden.Contains(p.Name))
                    throw new ODataException("The property '" + p.Name + "' does not exist on type '" + es.Name + "'.");
                if (!keysToo && es.Keys.Contains(p.Name)) continue;
                var sample = rows.Select(r => r[p.Name]).FirstOrDefault(v => v != null && v.Type != JTokenType.Null);
                row[p.Name] = Json.Coerce(p.Name, p.Value, sample);
            }
        }

        async Task Insert(HttpContext http, EntitySet es)
        {
            if (!es.Writable) throw new ODataException(es.Name + " can't be written through OData.", 403);
            var body = await ReadBody(http);
            JObject shaped;
            lock (_store.Sync)
            {
                var row = new JObject();
                // Every property the set has, null unless written.
                foreach (var name in _store.Rows(es.Name).SelectMany(r => r.Properties().Select(p => p.Name)).Distinct())
                    if (!es.Hidden.Contains(name)) row[name] = JValue.CreateNull();
                Apply(es, row, body, keysToo: true);
                Stamp(es, row, created: true);
                WriteRules.Apply(_store, es.Name, row);
                _store.Insert(es.Name, row);
                shaped = new Query(_store).RunSingle(es.Name, row, new QueryOptions());
            }
            http.Response.Headers["Location"] = http.Request.Scheme + "://" + http.Request.Host + http.Request.PathBase + http.Request.Path + "(" + KeyText(es, shaped) + ")";
            await Write(http, 201, Json.Entry(shaped));
        }

        async Task Update(HttpContext http, EntitySet es, JObject key, bool replace)
        {
            if (!es.Writable) throw new ODataException(es.Name + " can't be written through OData.", 403);
            var body = await ReadBody(http);
            lock (_store.Sync)
            {
                var row = _store.FindByKeyOf(es.Name, key);
                if (row == null) throw new ODataException("Resource not found for the segment '" + es.Name + "'.", 404);
                var before = (JObject)row.DeepClone();
                if (replace)
                {
                    foreach (var p in row.Properties().ToList())
                        if (!es.Keys.Contains(p.Name) && !es.Hidden.Contains(p.Name) && body[p.Name] == null && !IsStamp(p.Name)) row[p.Name] = JValue.CreateNull();
                }
                Apply(es, row, body, keysToo: false);
                Stamp(es, row, created: false);
                try
                {
                    WriteRules.Apply(_store, es.Name, row);
                }
                catch (ODataException)
                {
                    // A refused update leaves the row as it was.
                    row.RemoveAll();
                    foreach (var p in before.Properties()) row[p.Name] = p.Value;
                    throw;
                }
            }
            http.Response.StatusCode = 204;
        }

        void Delete(EntitySet es, JObject key)
        {
            if (!es.Writable) throw new ODataException(es.Name + " can't be written through OData.", 403);
            lock (_store.Sync)
            {
                var row = _store.FindByKeyOf(es.Name, key);
                if (row == null) throw new ODataException("Resource not found for the segment '" + es.Name + "'.", 404);
                _store.Rows(es.Name).Remove(row);
            }
        }

        static bool IsStamp(string name) { return name == "CreatedDate" || name == "LastModifiedDate" || name == "ModifiedDate"; }

        /// <summary>Sets the created/modified dates a set keeps, as the back office does.</summary>
        void Stamp(EntitySet es, JObject row, bool created)
        {
            var now = DateTime.Now;
            if (created && row.Property("CreatedDate") != null && (row["CreatedDate"] == null || row["CreatedDate"].Type == JTokenType.Null || (row["CreatedDate"].Type == JTokenType.Date && (DateTime)row["CreatedDate"] == DateTime.MinValue)))
                row["CreatedDate"] = now;
            if (row.Property("LastModifiedDate") != null) row["LastModifiedDate"] = now;
            if (row.Property("ModifiedDate") != null) row["ModifiedDate"] = now;
        }

        static string KeyText(EntitySet es, JObject row)
        {
            string one(JToken v)
            {
                var clr = Query.ToClr(v);
                if (clr is Guid g) return "guid'" + g + "'";
                if (clr is string s) return "'" + s.Replace("'", "''") + "'";
                return Values.ToText(clr);
            }
            if (es.Keys.Length == 1) return one(row[es.Keys[0]]);
            return string.Join(",", es.Keys.Select(k => k + "=" + one(row[k])));
        }

        /// <summary>Reads "(5)", "(guid'…')", "('US')" or "(A=1,B=2)" into a row holding the key values.</summary>
        static JObject ParseKey(EntitySet es, string text)
        {
            var parts = SplitKey(text);
            var key = new JObject();
            if (parts.Count == 1 && !parts[0].Contains('=') || (parts.Count == 1 && parts[0].StartsWith("'")))
            {
                if (es.Keys.Length != 1) throw new ODataException(es.Name + " has a key of " + es.Keys.Length + " parts: " + string.Join(",", es.Keys) + ".");
                key[es.Keys[0]] = KeyValue(parts[0]);
                return key;
            }
            foreach (var part in parts)
            {
                var eq = part.IndexOf('=');
                if (eq < 0) throw new ODataException("Bad key '" + text + "'.");
                var name = part.Substring(0, eq).Trim();
                if (!es.Keys.Contains(name)) throw new ODataException("'" + name + "' is not part of the key of " + es.Name + ".");
                key[name] = KeyValue(part.Substring(eq + 1).Trim());
            }
            if (es.Keys.Any(k => key[k] == null)) throw new ODataException("The key of " + es.Name + " is " + string.Join(",", es.Keys) + ".");
            return key;
        }

        static List<string> SplitKey(string text)
        {
            var parts = new List<string>();
            var sb = new StringBuilder();
            bool quoted = false;
            foreach (var c in text)
            {
                if (c == '\'') quoted = !quoted;
                if (c == ',' && !quoted) { parts.Add(sb.ToString().Trim()); sb.Clear(); continue; }
                sb.Append(c);
            }
            parts.Add(sb.ToString().Trim());
            return parts;
        }

        static JToken KeyValue(string text)
        {
            if (text.StartsWith("guid'", StringComparison.OrdinalIgnoreCase) && text.EndsWith("'"))
            {
                Guid g;
                if (!Guid.TryParse(text.Substring(5, text.Length - 6), out g)) throw new ODataException("Bad guid key " + text + ".");
                return g.ToString();
            }
            if (text.StartsWith("'") && text.EndsWith("'") && text.Length >= 2) return text.Substring(1, text.Length - 2).Replace("''", "'");
            long n;
            if (long.TryParse(text.TrimEnd('L'), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out n)) return n;
            Guid bare;
            if (Guid.TryParse(text, out bare)) return bare.ToString();
            throw new ODataException("Bad key value " + text + ".");
        }

        static async Task Write(HttpContext http, int status, JObject body)
        {
            http.Response.StatusCode = status;
            http.Response.ContentType = "application/json; charset=utf-8";
            await http.Response.WriteAsync(body.ToString(Formatting.None));
        }
    }
}
