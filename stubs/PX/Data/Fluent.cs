// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: fluent BQL (SelectFrom<T>...View and the expanded FbqlSelect forms).
using System;
using System.Collections.Generic;
using PX.Common;

namespace PX.Data.BQL.Fluent
{
    public interface IFbqlJoin { }

    /// <summary>Joins accumulated by SelectFrom&lt;T&gt;.InnerJoin&lt;J&gt;.On&lt;C&gt;...</summary>
    public sealed class FbqlJoins<TPrevious, TJoin> : IFbqlJoin { }
    public sealed class FbqlInnerJoin<TTable, TOn> : IFbqlJoin { }
    public sealed class FbqlLeftJoin<TTable, TOn> : IFbqlJoin { }

    internal static class FbqlJoinList
    {
        public static void AddTo(Type joins, List<JoinDef> list)
        {
            if (joins == null || !joins.IsGenericType) return;
            Type def = joins.GetGenericTypeDefinition();
            Type[] a = joins.GetGenericArguments();
            if (def == typeof(FbqlJoins<,>)) { AddTo(a[0], list); AddTo(a[1], list); }
            else if (def == typeof(FbqlInnerJoin<,>)) list.Add(new JoinDef { Table = a[0], On = a[1] });
            else if (def == typeof(FbqlLeftJoin<,>)) list.Add(new JoinDef { Table = a[0], On = a[1], Left = true });
        }
    }

    /// <summary>A fluent command over TTable with its View type.</summary>
    public abstract class FbqlSelect<TCommand, TTable> : BqlCommand where TTable : class, IBqlTable, new()
    {
        public class View : PXSelectBase<TTable>
        {
            public View(PXGraph graph) : base(graph, (BqlCommand)Activator.CreateInstance(typeof(TCommand)), null) { }
            public View(PXGraph graph, Delegate handler) : base(graph, (BqlCommand)Activator.CreateInstance(typeof(TCommand)), handler) { }

            public static PXResultset<TTable> Select(PXGraph graph, params object[] pars) =>
                Run(graph, (BqlCommand)Activator.CreateInstance(typeof(TCommand)), pars);

            public static PXResultset<TTable> SelectSingleBound(PXGraph graph, object[] currents, params object[] pars) =>
                new PXResultset<TTable>(new PXView(graph, true, (BqlCommand)Activator.CreateInstance(typeof(TCommand))).SelectMultiBound(currents, pars));

            /// <summary>
            /// Unlike the framework, which pages inside the query, this reads every matching row
            /// through Select and keeps the window in memory. For example, startRow 2 and totalRows
            /// 3 keep rows 2, 3 and 4, and a totalRows of zero or less keeps everything from
            /// startRow on.
            /// </summary>
            public static PXResultset<TTable> SelectWindowed(PXGraph graph, int startRow, int totalRows, params object[] pars)
            {
                PXResultset<TTable> all = Select(graph, pars);
                PXResultset<TTable> r = new PXResultset<TTable>();
                int i = 0;
                foreach (PXResult<TTable> x in all) { if (i >= startRow && (totalRows <= 0 || i < startRow + totalRows)) r.Add(x); i++; }
                return r;
            }

            /// <summary>
            /// This behaves exactly like View here, whereas framework read-only views query without
            /// merging the cache's inserted and updated rows.
            /// </summary>
            public class ReadOnly : View
            {
                public ReadOnly(PXGraph graph) : base(graph) { }
                public ReadOnly(PXGraph graph, Delegate handler) : base(graph, handler) { }
            }
        }
    }

    /// <summary>SelectFrom&lt;T&gt; with its joins; Where/OrderBy/InnerJoin continue it.</summary>
    public class SelectFromBase<TTable, TJoins> : FbqlSelect<SelectFromBase<TTable, TJoins>, TTable> where TTable : class, IBqlTable, new()
    {
        public SelectFromBase()
        {
            Def.Main = typeof(TTable);
            FbqlJoinList.AddTo(typeof(TJoins), Def.Joins);
        }

        public class Where<TCondition> : FbqlSelect<Where<TCondition>, TTable>
        {
            public Where()
            {
                Def = new SelectFromBase<TTable, TJoins>().Def;
                Def.Wheres.Add(typeof(TCondition));
            }

            public class OrderBy<TSort> : FbqlSelect<OrderBy<TSort>, TTable>
            {
                public OrderBy()
                {
                    Def = new Where<TCondition>().Def;
                    ((IBqlSort)BqlEval.Node(typeof(TSort))).AddTo(Def.Order);
                }
            }

            public class OrderBy<TSort1, TSort2> : FbqlSelect<OrderBy<TSort1, TSort2>, TTable>
            {
                public OrderBy()
                {
                    Def = new Where<TCondition>().Def;
                    ((IBqlSort)BqlEval.Node(typeof(TSort1))).AddTo(Def.Order);
                    ((IBqlSort)BqlEval.Node(typeof(TSort2))).AddTo(Def.Order);
                }
            }
        }

        public class OrderBy<TSort> : FbqlSelect<OrderBy<TSort>, TTable>
        {
            public OrderBy()
            {
                Def = new SelectFromBase<TTable, TJoins>().Def;
                ((IBqlSort)BqlEval.Node(typeof(TSort))).AddTo(Def.Order);
            }
        }

        public class InnerJoin<TJoined> where TJoined : class, IBqlTable, new()
        {
            public class On<TCondition> : SelectFromBase<TTable, FbqlJoins<TJoins, FbqlInnerJoin<TJoined, TCondition>>> { }
        }

        public class LeftJoin<TJoined> where TJoined : class, IBqlTable, new()
        {
            public class On<TCondition> : SelectFromBase<TTable, FbqlJoins<TJoins, FbqlLeftJoin<TJoined, TCondition>>> { }
        }
    }

    public sealed class SelectFrom<TTable> : SelectFromBase<TTable, TypeArrayOf<IFbqlJoin>.Empty> where TTable : class, IBqlTable, new()
    {
    }
}
