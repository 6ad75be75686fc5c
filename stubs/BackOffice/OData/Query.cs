// Back-office stand-in: runs one OData read against the store. $filter, $orderby (several keys,
// asc/desc, paths into related rows), $expand (nested with '/'), $select (including Nav/Prop),
// $top/$skip paging and $inlinecount, then writes the rows as OData v2 JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BackOffice.Data;
using Newtonsoft.Json.Linq;

namespace BackOffice.OData
{
    /// <summary>A tree of property paths, used for $expand and $select.</summary>
    public sealed class PathTree
    {
        public readonly Dictionary<string, PathTree> Children = new Dictionary<string, PathTree>(StringComparer.Ordinal);
        /// <summary>For $select: everything at this level is wanted ("*", or the whole navigation named).</summary>
        public bool All;

        public PathTree Add(string[] path)
        {
            var node = this;
            foreach (var seg in path)
            {
                PathTree child;
                if (!node.Children.TryGetValue(seg, out child)) node.Children[seg] = child = new PathTree();
                node = child;
            }
            return node;
        }

        /// <summary>Splits "A,B/C, D.E" into paths: items by comma, segments by '/' (or '.', as the app's Expand and Select strings use).</summary>
        public static IEnumerable<string[]> Split(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) yield break;
            foreach (var part in text.Split(','))
            {
                var p = part.Trim();
                if (p.Length == 0) continue;
                yield return p.Split('/', '.').Select(s => s.Trim()).ToArray();
            }
        }
    }

    public sealed class QueryOptions
    {
        public string Filter, OrderBy, Expand, Select, InlineCount;
        public int? Top, Skip;
    }

    public sealed class Query
    {
        readonly DataStore _store;

        public Query(DataStore store) { _store = store; }

        sealed class StoreRow : RowContext
        {
            public readonly Query Query;
            public readonly string Set;
            public readonly JObject Data;

            public StoreRow(Query query, string set, JObject data) { Query = query; Set = set; Data = data; }

            public override object Resolve(string[] path)
            {
                return Query.ResolvePath(Set, Data, path, 0);
            }
        }

        /// <summary>Names the properties a set's rows have (the union over its rows).</summary>
        HashSet<string> Properties(string set)
        {
            HashSet<string> names;
            if (_properties.TryGetValue(set, out names)) return names;
            names = new HashSet<string>(StringComparer.Ordinal);
            foreach (var r in _store.Rows(set)) foreach (var p in r.Properties()) names.Add(p.Name);
            _properties[set] = names;
            return names;
        }

        /// <summary>Property names by set, worked out once per query (a query runs under the store's lock).</summary>
        readonly Dictionary<string, HashSet<string>> _properties = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

        object ResolvePath(string set, JObject data, string[] path, int index)
        {
            var seg = path[index];
            var es = Schema.Get(set);
            Navigation nav;
            if (es.Navigations.TryGetValue(seg, out nav) && nav.Name == seg)
            {
                if (nav.Many) throw new ODataException("'" + seg + "' is a collection of " + nav.Target + "; it can't be used in a $filter or $orderby path.");
                var target = _store.Navigate(set, data, nav).FirstOrDefault();
                if (index == path.Length - 1) throw new ODataException("'" + seg + "' is a navigation property; name one of its properties (" + seg + "/Property).");
                if (target == null) return null;
                return ResolvePath(nav.Target, target, path, index + 1);
            }
            if (es.Hidden.Contains(seg) || !Properties(set).Contains(seg))
                throw new ODataException("No property '" + seg + "' exists in type '" + set + "'.");
            if (index != path.Length - 1) throw new ODataException("'" + seg + "' is not a navigation property of '" + set + "'.");
            return ToClr(data[seg]);
        }

        public static object ToClr(JToken token)
        {
            if (token == null) return null;
            switch (token.Type)
            {
                case JTokenType.Null:
                case JTokenType.Undefined: return null;
                case JTokenType.Integer:
                case JTokenType.Float: return (decimal)token;
                case JTokenType.Boolean: return (bool)token;
                case JTokenType.Date: return (DateTime)token;
                case JTokenType.Guid: return (Guid)token;
                case JTokenType.String:
                    var s = (string)token;
                    Guid g;
                    if (s.Length == 36 && Guid.TryParse(s, out g)) return g;
                    return s;
                default: return token.ToString();
            }
        }

        /// <summary>Runs a read of a whole set. Returns the page of rows and the count before paging.</summary>
        public List<JObject> Run(string set, QueryOptions options, out int totalCount)
        {
            var es = Schema.Get(set);
            IEnumerable<JObject> rows = _store.Rows(set);

            if (!string.IsNullOrWhiteSpace(options.Filter))
            {
                var filter = FilterParser.Parse(options.Filter);
                var list = new List<JObject>();
                foreach (var r in rows)
                {
                    var v = filter.Evaluate(new StoreRow(this, set, r));
                    if (v != null && !(v is bool)) throw new ODataException("$filter must be a true/false expression.");
                    if (Values.IsTrue(v)) list.Add(r);
                }
                rows = list;
            }

            var ordered = rows.ToList();
            var keys = ParseOrderBy(options.OrderBy);
            if (keys.Count > 0)
            {
                // Stable sort: rows equal on every key keep their stored order.
                var indexed = ordered.Select((r, i) => new { r, i, vals = keys.Select(k => ResolvePath(set, r, k.Path, 0)).ToArray() }).ToList();
                indexed.Sort((a, b) =>
                {
                    for (int k = 0; k < keys.Count; k++)
                    {
                        int c = CompareForSort(a.vals[k], b.vals[k]);
                        if (c != 0) return keys[k].Descending ? -c : c;
                    }
                    return a.i.CompareTo(b.i);
                });
                ordered = indexed.Select(x => x.r).ToList();
            }

            totalCount = ordered.Count;
            IEnumerable<JObject> page = ordered;
            if (options.Skip.HasValue) page = page.Skip(options.Skip.Value);
            if (options.Top.HasValue) page = page.Take(options.Top.Value);

            var expand = BuildExpand(set, options.Expand, options.Select);
            var select = BuildSelect(options.Select);
            return page.Select(r => Shape(set, r, expand, select)).ToList();
        }

        /// <summary>One row by key, shaped by $expand and $select; null when none has that key.</summary>
        public JObject RunSingle(string set, JObject keyRow, QueryOptions options)
        {
            var row = _store.FindByKeyOf(set, keyRow);
            if (row == null) return null;
            return Shape(set, row, BuildExpand(set, options.Expand, options.Select), BuildSelect(options.Select));
        }

        static int CompareForSort(object a, object b)
        {
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1; // nulls first
            var c = Values.Compare(a, b);
            return c ?? string.Compare(Values.ToText(a), Values.ToText(b), StringComparison.Ordinal);
        }

        sealed class SortKey { public string[] Path; public bool Descending; }

        List<SortKey> ParseOrderBy(string text)
        {
            var keys = new List<SortKey>();
            if (string.IsNullOrWhiteSpace(text)) return keys;
            foreach (var part in text.Split(','))
            {
                var words = part.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words.Length > 2) throw new ODataException("Bad $orderby item '" + part.Trim() + "'.");
                bool desc = false;
                if (words.Length == 2)
                {
                    if (words[1] == "desc") desc = true;
                    else if (words[1] != "asc") throw new ODataException("Bad $orderby direction '" + words[1] + "' (asc or desc).");
                }
                keys.Add(new SortKey { Path = words[0].Split('/', '.'), Descending = desc });
            }
            return keys;
        }

        PathTree BuildExpand(string set, string expand, string select)
        {
            var tree = new PathTree();
            foreach (var path in PathTree.Split(expand)) tree.Add(path);
            // A $select path through a navigation property expands it too.
            foreach (var path in PathTree.Split(select))
            {
                var es = Schema.Get(set);
                var navPath = new List<string>();
                var current = es;
                foreach (var seg in path)
                {
                    Navigation nav;
                    if (current == null || !current.Navigations.TryGetValue(seg, out nav) || nav.Name != seg) break;
                    navPath.Add(seg);
                    current = Schema.Get(nav.Target);
                }
                if (navPath.Count > 0) tree.Add(navPath.ToArray());
            }
            Validate(set, tree);
            return tree;
        }

        void Validate(string set, PathTree tree)
        {
            var es = Schema.Get(set);
            foreach (var child in tree.Children)
            {
                Navigation nav;
                if (!es.Navigations.TryGetValue(child.Key, out nav) || nav.Name != child.Key)
                    throw new ODataException("'" + child.Key + "' is not a navigation property of '" + set + "' ($expand).");
                Validate(nav.Target, child.Value);
            }
        }

        static PathTree BuildSelect(string select)
        {
            var paths = PathTree.Split(select).ToList();
            if (paths.Count == 0) return null;
            var tree = new PathTree();
            foreach (var path in paths)
            {
                if (path.Length == 1 && path[0] == "*") { tree.All = true; continue; }
                var leaf = tree.Add(path[path.Length - 1] == "*" ? path.Take(path.Length - 1).ToArray() : path);
                leaf.All = true;
            }
            return tree;
        }

        JObject Shape(string set, JObject row, PathTree expand, PathTree select)
        {
            var es = Schema.Get(set);
            var result = new JObject();
            var props = Properties(set);
            if (select != null && !select.All)
            {
                foreach (var name in select.Children.Keys)
                {
                    if (es.Navigations.ContainsKey(name) && es.Navigations[name].Name == name) continue;
                    if (es.Hidden.Contains(name) || !props.Contains(name))
                        throw new ODataException("No property '" + name + "' exists in type '" + set + "' ($select).");
                }
            }
            foreach (var p in row.Properties())
            {
                if (es.Hidden.Contains(p.Name)) continue;
                if (select != null && !select.All && !select.Children.ContainsKey(p.Name)) continue;
                result[p.Name] = Json.Format(p.Value);
            }
            // Properties that other rows of the set have but this one lacks are answered as null.
            foreach (var name in props)
            {
                if (es.Hidden.Contains(name) || result[name] != null || row[name] != null) continue;
                if (select != null && !select.All && !select.Children.ContainsKey(name)) continue;
                result[name] = JValue.CreateNull();
            }
            foreach (var child in expand.Children)
            {
                var nav = es.Navigations[child.Key];
                PathTree sub = null;
                if (select != null && !select.All)
                {
                    if (!select.Children.TryGetValue(child.Key, out sub)) continue;
                }
                if (sub != null && sub.All && sub.Children.Count == 0) sub = null;
                var targets = _store.Navigate(set, row, nav).Select(t => Shape(nav.Target, t, child.Value, sub)).ToList();
                if (nav.Many) result[child.Key] = Json.Collection(targets);
                else result[child.Key] = targets.Count > 0 ? (JToken)targets[0] : JValue.CreateNull();
            }
            return result;
        }
    }
}
