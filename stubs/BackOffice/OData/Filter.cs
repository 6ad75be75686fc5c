// Back-office stand-in: the OData $filter language, as far as the app's ODataFilter writes it
// (eq ne gt ge lt le and or not, parentheses, '/' paths into related rows, 'strings' with ''
// escaping, numbers, datetime'…', guid'…', true/false, null) plus the common v2 string and date
// functions. Parses the text into a tree and evaluates it against a stored row.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace BackOffice.OData
{
    /// <summary>A query the stand-in can't understand: answered as HTTP 400 with this message.</summary>
    public sealed class ODataException : Exception
    {
        public int StatusCode { get; }
        public ODataException(string message, int statusCode = 400) : base(message) { StatusCode = statusCode; }
    }

    public abstract class FilterNode
    {
        public abstract object Evaluate(RowContext row);
    }

    /// <summary>Resolves property paths against one row; implemented by the query engine.</summary>
    public abstract class RowContext
    {
        public abstract object Resolve(string[] path);
    }

    sealed class LiteralNode : FilterNode
    {
        public object Value;
        public override object Evaluate(RowContext row) { return Value; }
    }

    sealed class PathNode : FilterNode
    {
        public string[] Path;
        public override object Evaluate(RowContext row) { return row.Resolve(Path); }
    }

    sealed class NotNode : FilterNode
    {
        public FilterNode Operand;
        public override object Evaluate(RowContext row) { return !Values.IsTrue(Operand.Evaluate(row)); }
    }

    sealed class BinaryNode : FilterNode
    {
        public string Op;
        public FilterNode Left, Right;

        public override object Evaluate(RowContext row)
        {
            switch (Op)
            {
                case "and": return Values.IsTrue(Left.Evaluate(row)) && Values.IsTrue(Right.Evaluate(row));
                case "or": return Values.IsTrue(Left.Evaluate(row)) || Values.IsTrue(Right.Evaluate(row));
            }
            var l = Left.Evaluate(row);
            var r = Right.Evaluate(row);
            switch (Op)
            {
                case "eq": return Values.AreEqual(l, r);
                case "ne": return !Values.AreEqual(l, r);
                case "gt": { var c = Values.Compare(l, r); return c.HasValue && c.Value > 0; }
                case "ge": { var c = Values.Compare(l, r); return c.HasValue && c.Value >= 0; }
                case "lt": { var c = Values.Compare(l, r); return c.HasValue && c.Value < 0; }
                case "le": { var c = Values.Compare(l, r); return c.HasValue && c.Value <= 0; }
                case "add": return Arith(l, r, (a, b) => a + b);
                case "sub": return Arith(l, r, (a, b) => a - b);
                case "mul": return Arith(l, r, (a, b) => a * b);
                case "div": return Arith(l, r, (a, b) => b == 0 ? throw new ODataException("Division by zero in $filter.") : a / b);
                case "mod": return Arith(l, r, (a, b) => b == 0 ? throw new ODataException("Division by zero in $filter.") : a % b);
            }
            throw new ODataException("Unknown operator " + Op);
        }

        static object Arith(object l, object r, Func<decimal, decimal, decimal> f)
        {
            var a = Values.ToDecimal(l);
            var b = Values.ToDecimal(r);
            if (!a.HasValue || !b.HasValue) return null;
            return f(a.Value, b.Value);
        }
    }

    sealed class CallNode : FilterNode
    {
        public string Name;
        public FilterNode[] Args;

        public override object Evaluate(RowContext row)
        {
            var a = Args.Select(x => x.Evaluate(row)).ToArray();
            string S(int i) => a[i] == null ? null : Values.ToText(a[i]);
            DateTime? D(int i) => a[i] is DateTime dt ? dt : (DateTime?)null;
            switch (Name)
            {
                case "substringof": return S(0) != null && S(1) != null && S(1).IndexOf(S(0), StringComparison.OrdinalIgnoreCase) >= 0;
                case "contains": return S(0) != null && S(1) != null && S(0).IndexOf(S(1), StringComparison.OrdinalIgnoreCase) >= 0;
                case "startswith": return S(0) != null && S(1) != null && S(0).StartsWith(S(1), StringComparison.OrdinalIgnoreCase);
                case "endswith": return S(0) != null && S(1) != null && S(0).EndsWith(S(1), StringComparison.OrdinalIgnoreCase);
                case "indexof": return S(0) == null || S(1) == null ? (object)null : (decimal)S(0).IndexOf(S(1), StringComparison.OrdinalIgnoreCase);
                case "tolower": return S(0)?.ToLowerInvariant();
                case "toupper": return S(0)?.ToUpperInvariant();
                case "trim": return S(0)?.Trim();
                case "length": return S(0) == null ? (object)null : (decimal)S(0).Length;
                case "concat": return S(0) + S(1);
                case "year": return D(0)?.Year is int y ? (decimal)y : (object)null;
                case "month": return D(0)?.Month is int mo ? (decimal)mo : (object)null;
                case "day": return D(0)?.Day is int dd ? (decimal)dd : (object)null;
                case "hour": return D(0)?.Hour is int h ? (decimal)h : (object)null;
                case "minute": return D(0)?.Minute is int mi ? (decimal)mi : (object)null;
            }
            throw new ODataException("Unknown function " + Name + " in $filter.");
        }

        /// <summary>
        /// OData v2 also defines substring, replace, second, round, floor, ceiling, isof and cast,
        /// but this table does not list them, so ParsePrimary rejects them as unknown functions.
        /// contains comes from OData v4 and is accepted here alongside the v2 substringof.
        /// </summary>
        public static readonly Dictionary<string, int> Arity = new Dictionary<string, int>
        {
            {"substringof", 2}, {"contains", 2}, {"startswith", 2}, {"endswith", 2}, {"indexof", 2},
            {"tolower", 1}, {"toupper", 1}, {"trim", 1}, {"length", 1}, {"concat", 2},
            {"year", 1}, {"month", 1}, {"day", 1}, {"hour", 1}, {"minute", 1}
        };
    }

    /// <summary>Comparison rules shared by $filter and $orderby.</summary>
    public static class Values
    {
        public static bool IsTrue(object v) { return v is bool b && b; }

        public static decimal? ToDecimal(object v)
        {
            if (v is decimal d) return d;
            if (v is string s && decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var p)) return p;
            return null;
        }

        public static string ToText(object v)
        {
            switch (v)
            {
                case null: return null;
                case string s: return s;
                case decimal d: return d.ToString(CultureInfo.InvariantCulture);
                case DateTime dt: return dt.ToString("o", CultureInfo.InvariantCulture);
                case bool b: return b ? "true" : "false";
                default: return v.ToString();
            }
        }

        public static bool AreEqual(object a, object b)
        {
            if (a == null || b == null) return a == null && b == null;
            var c = Compare(a, b);
            return c.HasValue && c.Value == 0;
        }

        /// <summary>Orders two values of comparable kinds; null when they can't be compared.</summary>
        public static int? Compare(object a, object b)
        {
            if (a == null || b == null) return null;
            if (a is decimal da && b is decimal db) return da.CompareTo(db);
            if (a is DateTime || b is DateTime)
            {
                var x = ToDate(a); var y = ToDate(b);
                if (x.HasValue && y.HasValue) return x.Value.Ticks.CompareTo(y.Value.Ticks);
                return null;
            }
            if (a is Guid || b is Guid)
            {
                var x = ToGuid(a); var y = ToGuid(b);
                if (x.HasValue && y.HasValue) return x.Value.CompareTo(y.Value);
                return null;
            }
            if (a is bool ba && b is bool bb) return ba.CompareTo(bb);
            if (a is bool || b is bool)
            {
                bool pa, pb;
                if (bool.TryParse(ToText(a), out pa) && bool.TryParse(ToText(b), out pb)) return pa.CompareTo(pb);
                return null;
            }
            if (a is decimal || b is decimal)
            {
                var x = ToDecimal(a); var y = ToDecimal(b);
                if (x.HasValue && y.HasValue) return x.Value.CompareTo(y.Value);
                return null;
            }
            return string.Compare(ToText(a), ToText(b), StringComparison.OrdinalIgnoreCase);
        }

        static DateTime? ToDate(object v)
        {
            if (v is DateTime d) return d;
            if (v is string s && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var p)) return p;
            return null;
        }

        static Guid? ToGuid(object v)
        {
            if (v is Guid g) return g;
            if (v is string s && Guid.TryParse(s, out var p)) return p;
            return null;
        }
    }

    /// <summary>Turns $filter text into a FilterNode tree.</summary>
    public sealed class FilterParser
    {
        enum Kind { Ident, Literal, Open, Close, Comma, End }

        struct Token
        {
            public Kind Kind;
            public string Text;
            public object Value;
            public int Position;
        }

        readonly List<Token> _tokens = new List<Token>();
        int _pos;
        readonly string _text;

        FilterParser(string text)
        {
            _text = text;
            Tokenize();
        }

        public static FilterNode Parse(string text)
        {
            var p = new FilterParser(text);
            var node = p.ParseOr();
            if (p.Peek.Kind != Kind.End) throw p.Error("Unexpected '" + p.Peek.Text + "'");
            return node;
        }

        ODataException Error(string message)
        {
            return new ODataException("Syntax error in $filter at position " + Peek.Position + ": " + message + " (in \"" + _text + "\").");
        }

        Token Peek => _tokens[_pos];
        Token Next() { return _tokens[_pos++]; }

        bool IsKeyword(string word)
        {
            return Peek.Kind == Kind.Ident && string.Equals(Peek.Text, word, StringComparison.Ordinal);
        }

        FilterNode ParseOr()
        {
            var left = ParseAnd();
            while (IsKeyword("or")) { Next(); left = new BinaryNode { Op = "or", Left = left, Right = ParseAnd() }; }
            return left;
        }

        FilterNode ParseAnd()
        {
            var left = ParseComparison();
            while (IsKeyword("and")) { Next(); left = new BinaryNode { Op = "and", Left = left, Right = ParseComparison() }; }
            return left;
        }

        static readonly string[] Comparisons = { "eq", "ne", "gt", "ge", "lt", "le" };
        static readonly string[] Additive = { "add", "sub" };
        static readonly string[] Multiplicative = { "mul", "div", "mod" };

        /// <summary>
        /// OData ranks gt, ge, lt and le above eq and ne. Here all six share one level and cannot
        /// chain. So "A gt 1 eq true" stops with "Unexpected 'eq'" instead of parsing as "(A gt 1)
        /// eq true" as OData reads it.
        /// </summary>
        FilterNode ParseComparison()
        {
            var left = ParseAdditive();
            if (Peek.Kind == Kind.Ident && Comparisons.Contains(Peek.Text))
            {
                var op = Next().Text;
                left = new BinaryNode { Op = op, Left = left, Right = ParseAdditive() };
            }
            return left;
        }

        FilterNode ParseAdditive()
        {
            var left = ParseMultiplicative();
            while (Peek.Kind == Kind.Ident && Additive.Contains(Peek.Text))
            {
                var op = Next().Text;
                left = new BinaryNode { Op = op, Left = left, Right = ParseMultiplicative() };
            }
            return left;
        }

        FilterNode ParseMultiplicative()
        {
            var left = ParseUnary();
            while (Peek.Kind == Kind.Ident && Multiplicative.Contains(Peek.Text))
            {
                var op = Next().Text;
                left = new BinaryNode { Op = op, Left = left, Right = ParseUnary() };
            }
            return left;
        }

        FilterNode ParseUnary()
        {
            if (IsKeyword("not")) { Next(); return new NotNode { Operand = ParseUnary() }; }
            return ParsePrimary();
        }

        FilterNode ParsePrimary()
        {
            var t = Peek;
            switch (t.Kind)
            {
                case Kind.Open:
                    Next();
                    var inner = ParseOr();
                    if (Peek.Kind != Kind.Close) throw Error("Expected ')'");
                    Next();
                    return inner;
                case Kind.Literal:
                    Next();
                    return new LiteralNode { Value = t.Value };
                case Kind.Ident:
                    Next();
                    switch (t.Text)
                    {
                        case "null": return new LiteralNode { Value = null };
                        case "true": return new LiteralNode { Value = true };
                        case "false": return new LiteralNode { Value = false };
                    }
                    if (Peek.Kind == Kind.Open && !t.Text.Contains("/"))
                    {
                        if (!CallNode.Arity.ContainsKey(t.Text)) throw Error("Unknown function '" + t.Text + "'");
                        Next();
                        var args = new List<FilterNode>();
                        if (Peek.Kind != Kind.Close)
                        {
                            args.Add(ParseOr());
                            while (Peek.Kind == Kind.Comma) { Next(); args.Add(ParseOr()); }
                        }
                        if (Peek.Kind != Kind.Close) throw Error("Expected ')' after the arguments of " + t.Text);
                        Next();
                        if (args.Count != CallNode.Arity[t.Text]) throw Error(t.Text + " takes " + CallNode.Arity[t.Text] + " arguments");
                        return new CallNode { Name = t.Text, Args = args.ToArray() };
                    }
                    if (Comparisons.Contains(t.Text) || t.Text == "and" || t.Text == "or") throw Error("Operator '" + t.Text + "' where a value was expected");
                    return new PathNode { Path = t.Text.Split('/') };
                case Kind.End:
                    throw Error("Unexpected end of expression");
                default:
                    throw Error("Unexpected '" + t.Text + "'");
            }
        }

        void Tokenize()
        {
            int i = 0;
            var s = _text;
            while (true)
            {
                while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                if (i >= s.Length) { _tokens.Add(new Token { Kind = Kind.End, Text = "", Position = i }); return; }
                int start = i;
                char c = s[i];
                if (c == '(') { _tokens.Add(new Token { Kind = Kind.Open, Text = "(", Position = i }); i++; continue; }
                if (c == ')') { _tokens.Add(new Token { Kind = Kind.Close, Text = ")", Position = i }); i++; continue; }
                if (c == ',') { _tokens.Add(new Token { Kind = Kind.Comma, Text = ",", Position = i }); i++; continue; }
                if (c == '\'')
                {
                    var str = ReadQuoted(s, ref i);
                    _tokens.Add(new Token { Kind = Kind.Literal, Text = s.Substring(start, i - start), Value = str, Position = start });
                    continue;
                }
                // A minus sign is read only as the start of a numeric literal such as "-5".
                // OData's unary minus on other expressions, as in "-Price", is not taken here and
                // ends in the unexpected-character error.
                if (char.IsDigit(c) || (c == '-' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                {
                    i++;
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < s.Length && (s[i] == 'e' || s[i] == 'E') && i + 1 < s.Length && (char.IsDigit(s[i + 1]) || s[i + 1] == '+' || s[i + 1] == '-'))
                    {
                        i += 2;
                        while (i < s.Length && char.IsDigit(s[i])) i++;
                    }
                    var number = s.Substring(start, i - start);
                    // The type suffix is skipped, and every number becomes a decimal, so 12.5M,
                    // 3L, 2.0d and 1.5f all evaluate alike. OData v2 types these as Edm.Decimal,
                    // Edm.Int64, Edm.Double and Edm.Single.
                    if (i < s.Length && "mMdDfFlL".IndexOf(s[i]) >= 0) i++; // type suffix (12.5M, 3L)
                    decimal value;
                    if (!decimal.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                        throw new ODataException("Bad number '" + number + "' in $filter.");
                    _tokens.Add(new Token { Kind = Kind.Literal, Text = number, Value = value, Position = start });
                    continue;
                }
                if (char.IsLetter(c) || c == '_')
                {
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '/' || s[i] == '.')) i++;
                    var word = s.Substring(start, i - start);
                    if (i < s.Length && s[i] == '\'')
                    {
                        var raw = ReadQuoted(s, ref i);
                        _tokens.Add(new Token { Kind = Kind.Literal, Text = s.Substring(start, i - start), Value = TypedLiteral(word, raw), Position = start });
                        continue;
                    }
                    // OData separates navigation steps with '/', and a dotted name is a
                    // namespace-qualified name there. Here "Customer.Name" is taken as the path
                    // Customer/Name, unless the word already holds a '/', in which case its dots
                    // stay as they are.
                    if (word.Contains('.') && !word.Contains('/')) word = word.Replace('.', '/');
                    _tokens.Add(new Token { Kind = Kind.Ident, Text = word, Position = start });
                    continue;
                }
                throw new ODataException("Syntax error in $filter at position " + i + ": unexpected character '" + c + "' (in \"" + s + "\").");
            }
        }

        static string ReadQuoted(string s, ref int i)
        {
            var sb = new StringBuilder();
            i++; // opening quote
            while (true)
            {
                if (i >= s.Length) throw new ODataException("Unterminated string literal in $filter (in \"" + s + "\").");
                if (s[i] == '\'')
                {
                    if (i + 1 < s.Length && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                    i++;
                    return sb.ToString();
                }
                sb.Append(s[i]);
                i++;
            }
        }

        static object TypedLiteral(string prefix, string raw)
        {
            switch (prefix.ToLowerInvariant())
            {
                // A datetimeoffset'…' literal yields a plain DateTime here, not an offset-carrying
                // value. An offset written in the text is folded into that DateTime and not kept
                // apart as OData's Edm.DateTimeOffset would keep it.
                case "datetime":
                case "datetimeoffset":
                    DateTime d;
                    if (!DateTime.TryParse(raw, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out d))
                        throw new ODataException("Bad datetime literal '" + raw + "' in $filter.");
                    return d;
                case "guid":
                    Guid g;
                    if (!Guid.TryParse(raw, out g)) throw new ODataException("Bad guid literal '" + raw + "' in $filter.");
                    return g;
                // In OData v2, time'…' is an Edm.Time duration. Here it stays its raw text and is
                // compared like any other string.
                case "time":
                    return raw;
            }
            // OData v2 also has binary'…' and X'…' literals. Any such prefix lands here and is
            // rejected.
            throw new ODataException("Unknown literal type '" + prefix + "' in $filter.");
        }
    }
}
