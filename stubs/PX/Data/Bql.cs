// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: classic BQL and its in-memory evaluation.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PX.Common;
using PX.Data.BQL;

namespace PX.Data
{
    internal interface IBqlValue { object Eval(BqlContext ctx); }
    internal interface IBqlCond { bool Eval(BqlContext ctx); }
    internal interface IBqlComp { bool Compare(object left, BqlContext ctx); }
    internal interface IBqlLink { void Collect(List<KeyValuePair<bool, bool>> list, BqlContext ctx); }
    internal interface IBqlJoin { void AddTo(List<JoinDef> joins); }
    internal interface IBqlSort { void AddTo(List<KeyValuePair<Type, bool>> order); }

    /// <summary>What a condition is evaluated against: the rows of one result, the graph, the parameters.</summary>
    internal sealed class BqlContext
    {
        public PXGraph Graph;
        public object[] Parameters;
        public int ParamIndex;
        public List<object> Rows = new List<object>();
        public Dictionary<Type, object> Currents;

        public object NextParam()
        {
            object v = Parameters != null && ParamIndex < Parameters.Length ? Parameters[ParamIndex] : null;
            ParamIndex++;
            return v;
        }

        public bool HasNextParam => Parameters != null && ParamIndex < Parameters.Length;

        public object FieldValue(Type field)
        {
            Type dac = DacInfo.DacOfField(field);
            object row = null;
            foreach (object r in Rows)
                if (r != null && dac != null && dac.IsInstanceOfType(r)) { row = r; break; }
            if (row == null) row = CurrentOf(dac);
            return row == null ? null : DacInfo.Of(row.GetType()).Field(field.Name)?.Get(row);
        }

        public object CurrentOf(Type dac)
        {
            if (dac == null) return null;
            if (Currents != null)
                foreach (KeyValuePair<Type, object> kv in Currents)
                    if (kv.Value != null && dac.IsInstanceOfType(kv.Value)) return kv.Value;
            if (Graph == null) return null;
            return Graph.Caches[dac].Current;
        }

        public object CurrentValue(Type field)
        {
            object row = CurrentOf(DacInfo.DacOfField(field));
            return row == null ? null : DacInfo.Of(row.GetType()).Field(field.Name)?.Get(row);
        }
    }

    /// <summary>Evaluates BQL types: operands (fields, constants, parameters), conditions and comparisons.</summary>
    internal static class BqlEval
    {
        private static readonly ConcurrentDictionary<Type, object> nodes = new ConcurrentDictionary<Type, object>();

        public static object Node(Type t) => nodes.GetOrAdd(t, x => Activator.CreateInstance(x));

        public static bool IsField(Type t) => typeof(IBqlField).IsAssignableFrom(t) && !typeof(IBqlValue).IsAssignableFrom(t) && t.DeclaringType != null;

        public static object Value(Type t, BqlContext ctx)
        {
            if (IsField(t)) return ctx.FieldValue(t);
            if (Node(t) is IBqlValue v) return v.Eval(ctx);
            throw new PXException("Not a BQL operand: " + t.Name);
        }

        public static bool Cond(Type t, BqlContext ctx)
        {
            if (t.IsGenericType && t.DeclaringType != null && t.DeclaringType.IsGenericType &&
                t.DeclaringType.GetGenericTypeDefinition() == typeof(TypeArrayOf<>) && t.Name.StartsWith("FilledWith", StringComparison.Ordinal))
            {
                List<KeyValuePair<bool, bool>> list = new List<KeyValuePair<bool, bool>>();
                foreach (Type link in t.GetGenericArguments().Skip(1)) Link(link, list, ctx);
                return Combine(list);
            }
            if (t.IsGenericType && t.DeclaringType != null && t.DeclaringType.IsGenericType &&
                t.DeclaringType.GetGenericTypeDefinition() == typeof(TypeArrayOf<>)) return true;
            object node = Node(t);
            if (node is IBqlCond c) return c.Eval(ctx);
            if (node is IBqlValue v) return Truth(v.Eval(ctx));
            throw new PXException("Not a BQL condition: " + t.Name);
        }

        public static void Link(Type t, List<KeyValuePair<bool, bool>> list, BqlContext ctx)
        {
            if (Node(t) is IBqlLink l) l.Collect(list, ctx);
            else list.Add(new KeyValuePair<bool, bool>(false, Cond(t, ctx)));
        }

        public static bool Compare(Type comparison, object left, BqlContext ctx) => ((IBqlComp)Node(comparison)).Compare(left, ctx);

        /// <summary>AND binds tighter than OR (as SQL reads the generated text).</summary>
        public static bool Combine(List<KeyValuePair<bool, bool>> list)
        {
            bool result = false, group = true;
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0 && list[i].Key) { result |= group; group = true; }
                group &= list[i].Value;
            }
            return result | group;
        }

        public static bool Truth(object v) => v is bool b ? b : v != null;

        public static bool ValuesEqual(object a, object b)
        {
            if (a == null || b == null) return a == null && b == null;
            return CompareValues(a, b) == 0;
        }

        public static int? CompareValues(object a, object b)
        {
            if (a == null || b == null) return null;
            if (a is Enum) a = System.Convert.ToInt32(a);
            if (b is Enum) b = System.Convert.ToInt32(b);
            if (IsNumber(a) && IsNumber(b)) return System.Convert.ToDecimal(a).CompareTo(System.Convert.ToDecimal(b));
            if (a is bool || b is bool)
            {
                bool? x = ToBool(a), y = ToBool(b);
                if (x == null || y == null) return null;
                return x.Value.CompareTo(y.Value);
            }
            if (a is DateTime || b is DateTime)
            {
                try
                {
                    DateTime x = a is DateTime da ? da : System.Convert.ToDateTime(a, CultureInfo.InvariantCulture);
                    DateTime y = b is DateTime db ? db : System.Convert.ToDateTime(b, CultureInfo.InvariantCulture);
                    return x.CompareTo(y);
                }
                catch (FormatException) { return null; }
            }
            if (a is Guid || b is Guid)
                return string.Compare(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
            string sa = System.Convert.ToString(a, CultureInfo.InvariantCulture).TrimEnd();
            string sb = System.Convert.ToString(b, CultureInfo.InvariantCulture).TrimEnd();
            if (IsNumber(a) && decimal.TryParse(sb, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal nb)) return System.Convert.ToDecimal(a).CompareTo(nb);
            if (IsNumber(b) && decimal.TryParse(sa, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal na)) return na.CompareTo(System.Convert.ToDecimal(b));
            return string.Compare(sa, sb, StringComparison.OrdinalIgnoreCase);
        }

        private static bool? ToBool(object v)
        {
            if (v is bool b) return b;
            if (IsNumber(v)) return System.Convert.ToDecimal(v) != 0;
            if (v is string s && bool.TryParse(s, out bool r)) return r;
            return null;
        }

        private static bool IsNumber(object v) =>
            v is int || v is long || v is short || v is decimal || v is double || v is float || v is byte || v is uint || v is ulong || v is ushort || v is sbyte;
    }

    /// <summary>A query: main table, joins, where conditions (ANDed), order.</summary>
    internal sealed class QueryDef
    {
        public Type Main;
        public List<JoinDef> Joins = new List<JoinDef>();
        public List<Type> Wheres = new List<Type>();
        public List<KeyValuePair<Type, bool>> Order = new List<KeyValuePair<Type, bool>>();
        public Type SearchField;

        public QueryDef Clone() => new QueryDef
        {
            Main = Main, Joins = Joins.ToList(), Wheres = Wheres.ToList(), Order = Order.ToList(), SearchField = SearchField
        };

        public Type[] Tables => new[] { Main }.Concat(Joins.Select(j => j.Table)).ToArray();
    }

    internal sealed class JoinDef
    {
        public Type Table;
        public Type On;
        public bool Left;
    }

    /// <summary>A select command (classic BqlCommand types and fluent commands).</summary>
    public abstract class BqlCommand
    {
        internal QueryDef Def = new QueryDef();

        public BqlCommand WhereAnd<TWhere>() where TWhere : new() => WhereAnd(typeof(TWhere));

        public BqlCommand WhereAnd(Type where)
        {
            BqlCommand copy = (BqlCommand)MemberwiseClone();
            copy.Def = Def.Clone();
            copy.Def.Wheres.Add(where);
            return copy;
        }

        public BqlCommand WhereNew<TWhere>() where TWhere : new()
        {
            BqlCommand copy = (BqlCommand)MemberwiseClone();
            copy.Def = Def.Clone();
            copy.Def.Wheres.Clear();
            copy.Def.Wheres.Add(typeof(TWhere));
            return copy;
        }

        public Type[] GetTables() => Def.Tables;

        /// <summary>
        /// Only the first type is used, and it must already be a closed command type; the rest of
        /// the array is ignored. In the framework, the call composes a generic command from all of
        /// the given types, for example a Select definition followed by its arguments.
        /// </summary>
        public static BqlCommand CreateInstance(params Type[] types) => (BqlCommand)Activator.CreateInstance(types[0]);

        internal static Type MainTableOf(Type command) => ((BqlCommand)Activator.CreateInstance(command)).Def.Main;

        internal static QueryDef DefOf(Type command) => ((BqlCommand)Activator.CreateInstance(command)).Def;

        internal void Build(Type main, Type join, Type where, Type order)
        {
            Def.Main = main;
            if (join != null) ((IBqlJoin)BqlEval.Node(join)).AddTo(Def.Joins);
            if (where != null) Def.Wheres.Add(where);
            if (order != null) ((IBqlSort)BqlEval.Node(order)).AddTo(Def.Order);
        }

        internal void BuildSearch(Type field, Type join, Type where, Type order)
        {
            Build(DacInfo.DacOfField(field), join, where, order);
            Def.SearchField = field;
        }
    }

    // ---- commands ----
    public sealed class Select<T> : BqlCommand where T : IBqlTable { public Select() { Build(typeof(T), null, null, null); } }
    public sealed class Select<T, TWhere> : BqlCommand where T : IBqlTable { public Select() { Build(typeof(T), null, typeof(TWhere), null); } }
    public sealed class Select<T, TWhere, TOrderBy> : BqlCommand where T : IBqlTable { public Select() { Build(typeof(T), null, typeof(TWhere), typeof(TOrderBy)); } }
    public sealed class Select2<T, TJoin> : BqlCommand where T : IBqlTable { public Select2() { Build(typeof(T), typeof(TJoin), null, null); } }
    public sealed class Select2<T, TJoin, TWhere> : BqlCommand where T : IBqlTable { public Select2() { Build(typeof(T), typeof(TJoin), typeof(TWhere), null); } }
    public sealed class Select2<T, TJoin, TWhere, TOrderBy> : BqlCommand where T : IBqlTable { public Select2() { Build(typeof(T), typeof(TJoin), typeof(TWhere), typeof(TOrderBy)); } }
    public sealed class Search<TField> : BqlCommand where TField : IBqlField { public Search() { BuildSearch(typeof(TField), null, null, null); } }
    public sealed class Search<TField, TWhere> : BqlCommand where TField : IBqlField { public Search() { BuildSearch(typeof(TField), null, typeof(TWhere), null); } }
    public sealed class Search<TField, TWhere, TOrderBy> : BqlCommand where TField : IBqlField { public Search() { BuildSearch(typeof(TField), null, typeof(TWhere), typeof(TOrderBy)); } }
    public sealed class Search2<TField, TJoin, TWhere> : BqlCommand where TField : IBqlField { public Search2() { BuildSearch(typeof(TField), typeof(TJoin), typeof(TWhere), null); } }

    // ---- joins ----
    public sealed class InnerJoin<TTable, TOn> : IBqlJoin
    {
        void IBqlJoin.AddTo(List<JoinDef> joins) => joins.Add(new JoinDef { Table = typeof(TTable), On = typeof(TOn) });
    }
    public sealed class InnerJoin<TTable, TOn, TNextJoin> : IBqlJoin
    {
        void IBqlJoin.AddTo(List<JoinDef> joins)
        {
            joins.Add(new JoinDef { Table = typeof(TTable), On = typeof(TOn) });
            ((IBqlJoin)BqlEval.Node(typeof(TNextJoin))).AddTo(joins);
        }
    }
    public sealed class LeftJoin<TTable, TOn> : IBqlJoin
    {
        void IBqlJoin.AddTo(List<JoinDef> joins) => joins.Add(new JoinDef { Table = typeof(TTable), On = typeof(TOn), Left = true });
    }
    public sealed class LeftJoin<TTable, TOn, TNextJoin> : IBqlJoin
    {
        void IBqlJoin.AddTo(List<JoinDef> joins)
        {
            joins.Add(new JoinDef { Table = typeof(TTable), On = typeof(TOn), Left = true });
            ((IBqlJoin)BqlEval.Node(typeof(TNextJoin))).AddTo(joins);
        }
    }

    // ---- sorting ----
    public sealed class OrderBy<TSort> : IBqlSort
    {
        void IBqlSort.AddTo(List<KeyValuePair<Type, bool>> order) => ((IBqlSort)BqlEval.Node(typeof(TSort))).AddTo(order);
    }
    public sealed class Asc<TField> : IBqlSort
    {
        void IBqlSort.AddTo(List<KeyValuePair<Type, bool>> order) => order.Add(new KeyValuePair<Type, bool>(typeof(TField), false));
    }
    public sealed class Asc<TField, TNext> : IBqlSort
    {
        void IBqlSort.AddTo(List<KeyValuePair<Type, bool>> order)
        {
            order.Add(new KeyValuePair<Type, bool>(typeof(TField), false));
            ((IBqlSort)BqlEval.Node(typeof(TNext))).AddTo(order);
        }
    }
    public sealed class Desc<TField> : IBqlSort
    {
        void IBqlSort.AddTo(List<KeyValuePair<Type, bool>> order) => order.Add(new KeyValuePair<Type, bool>(typeof(TField), true));
    }
    public sealed class Desc<TField, TNext> : IBqlSort
    {
        void IBqlSort.AddTo(List<KeyValuePair<Type, bool>> order)
        {
            order.Add(new KeyValuePair<Type, bool>(typeof(TField), true));
            ((IBqlSort)BqlEval.Node(typeof(TNext))).AddTo(order);
        }
    }

    // ---- conditions ----
    public sealed class Where<TCondition> : IBqlCond
    {
        bool IBqlCond.Eval(BqlContext ctx) => BqlEval.Cond(typeof(TCondition), ctx);
    }
    public sealed class Where<TOperand, TComparison> : IBqlCond
    {
        bool IBqlCond.Eval(BqlContext ctx) => BqlEval.Compare(typeof(TComparison), BqlEval.Value(typeof(TOperand), ctx), ctx);
    }
    public sealed class Where<TOperand, TComparison, TNextOperator> : IBqlCond
    {
        bool IBqlCond.Eval(BqlContext ctx)
        {
            List<KeyValuePair<bool, bool>> list = new List<KeyValuePair<bool, bool>>();
            list.Add(new KeyValuePair<bool, bool>(false, BqlEval.Compare(typeof(TComparison), BqlEval.Value(typeof(TOperand), ctx), ctx)));
            BqlEval.Link(typeof(TNextOperator), list, ctx);
            return BqlEval.Combine(list);
        }
    }
    public sealed class Where2<TCondition, TNextOperator> : IBqlCond
    {
        bool IBqlCond.Eval(BqlContext ctx)
        {
            List<KeyValuePair<bool, bool>> list = new List<KeyValuePair<bool, bool>>();
            list.Add(new KeyValuePair<bool, bool>(false, BqlEval.Cond(typeof(TCondition), ctx)));
            BqlEval.Link(typeof(TNextOperator), list, ctx);
            return BqlEval.Combine(list);
        }
    }
    public sealed class On<TCondition> : IBqlCond
    {
        bool IBqlCond.Eval(BqlContext ctx) => BqlEval.Cond(typeof(TCondition), ctx);
    }
    public sealed class On<TOperand, TComparison> : IBqlCond
    {
        bool IBqlCond.Eval(BqlContext ctx) => BqlEval.Compare(typeof(TComparison), BqlEval.Value(typeof(TOperand), ctx), ctx);
    }
    public sealed class On<TOperand, TComparison, TNextOperator> : IBqlCond
    {
        bool IBqlCond.Eval(BqlContext ctx)
        {
            List<KeyValuePair<bool, bool>> list = new List<KeyValuePair<bool, bool>>();
            list.Add(new KeyValuePair<bool, bool>(false, BqlEval.Compare(typeof(TComparison), BqlEval.Value(typeof(TOperand), ctx), ctx)));
            BqlEval.Link(typeof(TNextOperator), list, ctx);
            return BqlEval.Combine(list);
        }
    }

    /// <summary>Link helpers shared by And/Or.</summary>
    internal static class BqlLinks
    {
        public static void Collect(bool isOr, Type operand, Type comparison, Type next, List<KeyValuePair<bool, bool>> list, BqlContext ctx)
        {
            list.Add(new KeyValuePair<bool, bool>(isOr, BqlEval.Compare(comparison, BqlEval.Value(operand, ctx), ctx)));
            if (next != null) BqlEval.Link(next, list, ctx);
        }

        public static void CollectCond(bool isOr, Type condition, Type next, List<KeyValuePair<bool, bool>> list, BqlContext ctx)
        {
            list.Add(new KeyValuePair<bool, bool>(isOr, BqlEval.Cond(condition, ctx)));
            if (next != null) BqlEval.Link(next, list, ctx);
        }
    }

    public sealed class And<TWhere> : IBqlLink, IBqlBinary
    {
        void IBqlLink.Collect(List<KeyValuePair<bool, bool>> list, BqlContext ctx) => BqlLinks.CollectCond(false, typeof(TWhere), null, list, ctx);
    }
    public sealed class And<TOperand, TComparison> : IBqlLink, IBqlBinary
    {
        void IBqlLink.Collect(List<KeyValuePair<bool, bool>> list, BqlContext ctx) => BqlLinks.Collect(false, typeof(TOperand), typeof(TComparison), null, list, ctx);
    }
    public sealed class And<TOperand, TComparison, TNextOperator> : IBqlLink, IBqlBinary
    {
        void IBqlLink.Collect(List<KeyValuePair<bool, bool>> list, BqlContext ctx) => BqlLinks.Collect(false, typeof(TOperand), typeof(TComparison), typeof(TNextOperator), list, ctx);
    }
    public sealed class And2<TWhere, TNextOperator> : IBqlLink, IBqlBinary
    {
        void IBqlLink.Collect(List<KeyValuePair<bool, bool>> list, BqlContext ctx) => BqlLinks.CollectCond(false, typeof(TWhere), typeof(TNextOperator), list, ctx);
    }
    public sealed class Or<TWhere> : IBqlLink, IBqlBinary
    {
        void IBqlLink.Collect(List<KeyValuePair<bool, bool>> list, BqlContext ctx) => BqlLinks.CollectCond(true, typeof(TWhere), null, list, ctx);
    }
    public sealed class Or<TOperand, TComparison> : IBqlLink, IBqlBinary
    {
        void IBqlLink.Collect(List<KeyValuePair<bool, bool>> list, BqlContext ctx) => BqlLinks.Collect(true, typeof(TOperand), typeof(TComparison), null, list, ctx);
    }
    public sealed class Or<TOperand, TComparison, TNextOperator> : IBqlLink, IBqlBinary
    {
        void IBqlLink.Collect(List<KeyValuePair<bool, bool>> list, BqlContext ctx) => BqlLinks.Collect(true, typeof(TOperand), typeof(TComparison), typeof(TNextOperator), list, ctx);
    }
    public sealed class Or2<TWhere, TNextOperator> : IBqlLink, IBqlBinary
    {
        void IBqlLink.Collect(List<KeyValuePair<bool, bool>> list, BqlContext ctx) => BqlLinks.CollectCond(true, typeof(TWhere), typeof(TNextOperator), list, ctx);
    }

    // ---- comparisons ----
    public sealed class Equal<TOperand> : IBqlComp
    {
        bool IBqlComp.Compare(object left, BqlContext ctx) => BqlEval.CompareValues(left, BqlEval.Value(typeof(TOperand), ctx)) == 0;
    }
    public sealed class NotEqual<TOperand> : IBqlComp
    {
        bool IBqlComp.Compare(object left, BqlContext ctx) { int? c = BqlEval.CompareValues(left, BqlEval.Value(typeof(TOperand), ctx)); return c != null && c != 0; }
    }
    public sealed class Greater<TOperand> : IBqlComp
    {
        bool IBqlComp.Compare(object left, BqlContext ctx) => BqlEval.CompareValues(left, BqlEval.Value(typeof(TOperand), ctx)) > 0;
    }
    public sealed class GreaterEqual<TOperand> : IBqlComp
    {
        bool IBqlComp.Compare(object left, BqlContext ctx) => BqlEval.CompareValues(left, BqlEval.Value(typeof(TOperand), ctx)) >= 0;
    }
    public sealed class Less<TOperand> : IBqlComp
    {
        bool IBqlComp.Compare(object left, BqlContext ctx) => BqlEval.CompareValues(left, BqlEval.Value(typeof(TOperand), ctx)) < 0;
    }
    public sealed class LessEqual<TOperand> : IBqlComp
    {
        bool IBqlComp.Compare(object left, BqlContext ctx) => BqlEval.CompareValues(left, BqlEval.Value(typeof(TOperand), ctx)) <= 0;
    }
    public sealed class IsNull : IBqlComp
    {
        bool IBqlComp.Compare(object left, BqlContext ctx) => left == null;
    }
    public sealed class IsNotNull : IBqlComp
    {
        bool IBqlComp.Compare(object left, BqlContext ctx) => left != null;
    }

    // ---- operands ----
    /// <summary>Value of the field on the Current row of its DAC's cache (or the row the command is evaluated for).</summary>
    public sealed class Current<TField> : BqlOperand<Current<TField>, IBqlCastableTo>, IBqlValue where TField : IBqlField
    {
        object IBqlValue.Eval(BqlContext ctx) => ctx.CurrentValue(typeof(TField));
        public sealed class AsInt : IBqlValue { object IBqlValue.Eval(BqlContext ctx) => DacInfo.Convert(ctx.CurrentValue(typeof(TField)), typeof(int?)); }
        public sealed class AsString : IBqlValue { object IBqlValue.Eval(BqlContext ctx) => DacInfo.Convert(ctx.CurrentValue(typeof(TField)), typeof(string)); }
        public sealed class AsDecimal : IBqlValue { object IBqlValue.Eval(BqlContext ctx) => DacInfo.Convert(ctx.CurrentValue(typeof(TField)), typeof(decimal?)); }
        public sealed class AsBool : IBqlValue { object IBqlValue.Eval(BqlContext ctx) => DacInfo.Convert(ctx.CurrentValue(typeof(TField)), typeof(bool?)); }
        public sealed class AsGuid : IBqlValue { object IBqlValue.Eval(BqlContext ctx) => DacInfo.Convert(ctx.CurrentValue(typeof(TField)), typeof(Guid?)); }
        public sealed class AsDateTime : IBqlValue { object IBqlValue.Eval(BqlContext ctx) => DacInfo.Convert(ctx.CurrentValue(typeof(TField)), typeof(DateTime?)); }
    }

    public sealed class Current2<TField> : IBqlValue where TField : IBqlField
    {
        object IBqlValue.Eval(BqlContext ctx) => ctx.CurrentValue(typeof(TField));
    }

    /// <summary>Positional parameter of Select(graph, params object[]).</summary>
    public sealed class Required<TField> : IBqlValue where TField : IBqlField
    {
        object IBqlValue.Eval(BqlContext ctx) => ctx.NextParam();
    }

    /// <summary>The parameter when one is given, else the Current value.</summary>
    public sealed class Optional<TField> : IBqlValue where TField : IBqlField
    {
        object IBqlValue.Eval(BqlContext ctx)
        {
            bool has = ctx.HasNextParam;
            object p = ctx.NextParam();
            return has && p != null ? p : ctx.CurrentValue(typeof(TField));
        }
    }

    public sealed class Optional2<TField> : IBqlValue where TField : IBqlField
    {
        object IBqlValue.Eval(BqlContext ctx)
        {
            bool has = ctx.HasNextParam;
            object p = ctx.NextParam();
            return has && p != null ? p : ctx.CurrentValue(typeof(TField));
        }
    }

    public sealed class ConvertToStr<TField> : IBqlValue
    {
        object IBqlValue.Eval(BqlContext ctx) => BqlEval.Value(typeof(TField), ctx)?.ToString();
    }

    public sealed class True : IBqlValue, IBqlCond
    {
        object IBqlValue.Eval(BqlContext ctx) => true;
        bool IBqlCond.Eval(BqlContext ctx) => true;
    }

    public sealed class False : IBqlValue, IBqlCond
    {
        object IBqlValue.Eval(BqlContext ctx) => false;
        bool IBqlCond.Eval(BqlContext ctx) => false;
    }

    public sealed class Null : IBqlValue
    {
        object IBqlValue.Eval(BqlContext ctx) => null;
    }

    public sealed class Zero : IBqlValue
    {
        object IBqlValue.Eval(BqlContext ctx) => 0;
    }
}
