// Stand-in for the ALM client API (OTA): Command and Recordset. The statements are run against the
// project's own tables by a small SQL interpreter that knows the forms sent to the project database:
// SELECT [DISTINCT] [TOP n] columns|*|COUNT(*) [AS x] FROM t [alias], ... [LEFT JOIN t ON a = b]
// [WHERE ...] [ORDER BY ...], and UPDATE t SET c = v, ... [WHERE ...]; conditions use = <> < > <= >=,
// IN (...), LIKE, IS [NOT] NULL, AND, OR, NOT and brackets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mercury.TD.Client.Ota.QC9
{
    public class Command
    {
        readonly TDConnection _c;
        internal Command(TDConnection c) { _c = c; }
        public string CommandText { get; set; }

        public Recordset Execute()
        {
            var q = new Sql(_c.Project, CommandText);
            var rs = q.Run();
            return rs;
        }
    }

    /// <summary>Rows of a query; values come back as text (null stays null).</summary>
    public class Recordset
    {
        readonly List<string> _cols; readonly List<object[]> _rows; int _pos;
        internal Recordset(List<string> cols, List<object[]> rows) { _cols = cols; _rows = rows; }
        public int RecordCount => _rows.Count;
        public int ColCount => _cols.Count;
        public bool EOR => _pos >= _rows.Count;
        public int Position { get => _pos; set => _pos = value; }
        public void First() => _pos = 0;
        public void Next() => _pos++;
        public void Last() => _pos = _rows.Count - 1;
        /// <summary>[key] gives a field of the current record, as FieldValue does; ColName[i] the name of column i (0-based).</summary>
        [System.Runtime.CompilerServices.IndexerName("Item")]
        public dynamic this[object FieldKey] => get_FieldValue(FieldKey);
        public Indexer<int, string> ColName => new Indexer<int, string>(i => _cols[i], null);
        public Indexer<object, dynamic> FieldValue => new Indexer<object, dynamic>(get_FieldValue, null);

        public dynamic get_FieldValue(object FieldKey)
        {
            if (EOR) throw new InvalidOperationException("No current record");
            int i = FieldKey is string s ? _cols.FindIndex(c => AlmSite.Eq(c, s)) : Convert.ToInt32(FieldKey);
            if (i < 0) throw new ArgumentException("No column " + FieldKey);
            var v = _rows[_pos][i];
            return v is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss") : v?.ToString();
        }
    }

    internal class Sql
    {
        readonly AlmProject _p; readonly List<string> _t; int _i;
        internal int Affected;

        internal Sql(AlmProject p, string text)
        {
            _p = p;
            _t = Regex.Matches(text ?? "", @"\s*('(?:[^']|'')*'|\d+(?:\.\d+)?|[A-Za-z_][A-Za-z0-9_]*(?:\.[A-Za-z_*][A-Za-z0-9_]*)?|<>|<=|>=|!=|[(),=<>*])")
                .Cast<Match>().Select(m => m.Groups[1].Value).ToList();
        }

        string Peek => _i < _t.Count ? _t[_i] : "";
        bool Is(string w) => AlmSite.Eq(Peek, w);
        bool Take(string w) { if (!Is(w)) return false; _i++; return true; }
        string Next() => _t[_i++];
        void Expect(string w) { if (!Take(w)) throw new ArgumentException("SQL: expected " + w + " at '" + Peek + "'"); }

        /// <summary>A row of a FROM clause: the joined rows by alias.</summary>
        class Ctx : Dictionary<string, Row> { public Ctx() : base(StringComparer.OrdinalIgnoreCase) { } public Ctx(Ctx c) : base(c, StringComparer.OrdinalIgnoreCase) { } }

        internal Recordset Run()
        {
            if (Take("UPDATE")) return Update();
            Expect("SELECT");
            bool distinct = Take("DISTINCT");
            int top = Take("TOP") ? int.Parse(Next()) : int.MaxValue;
            var items = new List<(Func<Ctx, object> get, string name, bool star, bool count)>();
            do
            {
                if (Take("*")) { items.Add((null, "*", true, false)); continue; }
                if (Is("COUNT")) { _i++; Expect("("); while (!Take(")")) _i++; items.Add((null, Alias("COUNT"), false, true)); continue; }
                var tok = Peek == "(" && _i + 1 < _t.Count ? _t[_i + 1] : Peek; var e = Value();
                items.Add((e, Alias(tok.Contains(".") ? tok.Substring(tok.IndexOf('.') + 1) : tok.Trim('(', ')')), false, false));
            } while (Take(","));
            Expect("FROM");
            var ctxs = new List<Ctx> { new Ctx() };
            var tables = new List<(string alias, string table)>();
            do
            {
                var (alias, table) = TableRef(); tables.Add((alias, table));
                ctxs = ctxs.SelectMany(c => _p.Rows(table).Select(r => new Ctx(c) { [alias] = r })).ToList();
            } while (Take(","));
            while (Take("LEFT") || Is("INNER") || Is("JOIN"))
            {
                bool left = !Take("INNER") && AlmSite.Eq(_t[_i - 1], "LEFT"); Take("OUTER"); Expect("JOIN");
                var (alias, table) = TableRef(); tables.Add((alias, table)); Expect("ON"); var on = Cond();
                ctxs = ctxs.SelectMany(c =>
                {
                    var m = _p.Rows(table).Select(r => new Ctx(c) { [alias] = r }).Where(on).ToList();
                    return m.Count == 0 && left ? new List<Ctx> { new Ctx(c) { [alias] = new Row() } } : m;
                }).ToList();
            }
            if (Take("WHERE")) { var w = Cond(); ctxs = ctxs.Where(w).ToList(); }
            if (Take("ORDER"))
            {
                Expect("BY");
                var keys = new List<(Func<Ctx, object> get, bool desc)>();
                do { var k = Value(); bool d = Take("DESC"); Take("ASC"); keys.Add((k, d)); } while (Take(","));
                IOrderedEnumerable<Ctx> o = ctxs.OrderBy(c => 0);
                foreach (var k in keys) o = k.desc ? o.ThenByDescending(c => k.get(c), Comparer<object>.Create(Compare)) : o.ThenBy(c => k.get(c), Comparer<object>.Create(Compare));
                ctxs = o.ToList();
            }
            var cols = new List<string>(); var getters = new List<Func<Ctx, object>>();
            foreach (var it in items)
            {
                if (it.count) { cols.Add(it.name); getters.Add(null); }
                else if (it.star)
                    foreach (var t in tables)
                        foreach (var col in _p.Rows(t.table).SelectMany(r => r.Keys).Distinct(StringComparer.OrdinalIgnoreCase).ToList())
                        { var a = t.alias; cols.Add(col); getters.Add(c => c.TryGetValue(a, out var r) ? r.Get(col) : null); }
                else { cols.Add(it.name); getters.Add(it.get); }
            }
            List<object[]> rows;
            if (items.Any(x => x.count)) rows = new List<object[]> { getters.Select(g => g == null ? (object)ctxs.Count : ctxs.Count > 0 ? g(ctxs[0]) : null).ToArray() };
            else rows = ctxs.Select(c => getters.Select(g => g(c)).ToArray()).ToList();
            if (distinct) rows = rows.GroupBy(r => string.Join("\u0001", r.Select(v => v?.ToString()))).Select(g => g.First()).ToList();
            return new Recordset(cols, rows.Take(top).ToList());
        }

        Recordset Update()
        {
            var (alias, table) = TableRef(); Expect("SET");
            var sets = new List<(string col, Func<Ctx, object> val)>();
            do { var col = Next(); Expect("="); sets.Add((col.Contains(".") ? col.Substring(col.IndexOf('.') + 1) : col, Value())); } while (Take(","));
            Func<Ctx, bool> w = c => true;
            if (Take("WHERE")) w = Cond();
            foreach (var r in _p.Rows(table).ToList())
            {
                var c = new Ctx { [alias] = r };
                if (!w(c)) continue;
                var values = sets.Select(s => s.val(c)).ToList();
                for (int k = 0; k < sets.Count; k++) r[sets[k].col] = values[k];
                Affected++;
            }
            return new Recordset(new List<string>(), new List<object[]>());
        }

        (string alias, string table) TableRef()
        {
            var table = Next();
            string alias = table;
            if (Take("AS") || (Peek.Length > 0 && char.IsLetter(Peek[0]) && !new[] { "WHERE", "LEFT", "INNER", "JOIN", "ON", "ORDER", "SET" }.Any(Is))) alias = Next();
            return (alias, table);
        }

        string Alias(string dflt) => Take("AS") ? Next() : dflt;

        Func<Ctx, bool> Cond()
        {
            var l = And();
            while (Take("OR")) { var a = l; var b = And(); l = c => a(c) || b(c); }
            return l;
        }

        Func<Ctx, bool> And()
        {
            var l = Not();
            while (Take("AND")) { var a = l; var b = Not(); l = c => a(c) && b(c); }
            return l;
        }

        Func<Ctx, bool> Not()
        {
            if (Take("NOT")) { var e = Not(); return c => !e(c); }
            if (Is("(") && !IsValueBracket()) { _i++; var e = Cond(); Expect(")"); return e; }
            var left = Value();
            if (Take("IS")) { bool not = Take("NOT"); Expect("NULL"); return c => (left(c) == null || left(c).ToString() == "") != not; }
            bool neg = Take("NOT");
            if (Take("IN"))
            {
                Expect("("); var list = new List<Func<Ctx, object>>();
                do list.Add(Value()); while (Take(","));
                Expect(")");
                return c => list.Any(v => Kinds.Same(left(c), v(c))) != neg;
            }
            if (Take("LIKE"))
            {
                var pat = Value();
                return c => Regex.IsMatch(left(c)?.ToString() ?? "", "^" + Regex.Escape(pat(c)?.ToString() ?? "").Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase) != neg;
            }
            var op = Next(); var right = Value();
            return c =>
            {
                object a = left(c), b = right(c);
                if (op == "=") return Kinds.Same(a, b);
                if (op == "<>" || op == "!=") return !Kinds.Same(a, b);
                int cmp = Compare(a, b);
                return op == "<" ? cmp < 0 : op == ">" ? cmp > 0 : op == "<=" ? cmp <= 0 : cmp >= 0;
            };
        }

        bool IsValueBracket() => _i + 2 < _t.Count && _t[_i + 2] == ")" && !AlmSite.Eq(_t[_i + 1], "SELECT") && _t[_i + 1] != "(";

        Func<Ctx, object> Value()
        {
            var t = Next();
            if (t == "(") { var v = Value(); Expect(")"); return v; }
            if (t.StartsWith("'")) { var s = t.Substring(1, t.Length - 2).Replace("''", "'"); return c => s; }
            if (char.IsDigit(t[0])) { var n = decimal.Parse(t, System.Globalization.CultureInfo.InvariantCulture); return c => n; }
            if (AlmSite.Eq(t, "NULL")) return c => null;
            if (Is("(")) { _i++; var arg = Value(); Expect(")"); return c => arg(c); } // DISTINCT(x), UPPER(x) ...
            int dot = t.IndexOf('.');
            string alias = dot > 0 ? t.Substring(0, dot) : null, col = dot > 0 ? t.Substring(dot + 1) : t;
            return c =>
            {
                if (alias != null) return c.TryGetValue(alias, out var r) ? r.Get(col) : null;
                foreach (var r in c.Values) if (r.ContainsKey(col)) return r.Get(col);
                return null;
            };
        }

        static int Compare(object a, object b)
        {
            string sa = a?.ToString() ?? "", sb = b?.ToString() ?? "";
            if (decimal.TryParse(sa, out var da) && decimal.TryParse(sb, out var db)) return da.CompareTo(db);
            if (a is DateTime x && b is DateTime y) return x.CompareTo(y);
            return string.Compare(sa, sb, StringComparison.OrdinalIgnoreCase);
        }
    }
}
