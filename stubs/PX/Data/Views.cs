// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: views, results, filters, processing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PX.Data
{
    /// <summary>
    /// Views, result rows, dialog answers and the Process buttons are all kept in memory. Queries
    /// run through BqlQuery.Run or through a view's data delegate, with no database behind them.
    /// Several framework members are fixed values or empty bodies in this stub.
    /// </summary>
    public class PXFilterRow { }

    /// <summary>A query of a graph, with an optional data delegate and the dialog answer.</summary>
    public class PXView
    {
        private object delegateTarget;
        private MethodInfo delegateMethod;
        private Delegate handler;

        public PXView(PXGraph graph, bool isReadOnly, BqlCommand select)
        {
            Graph = graph; IsReadOnly = isReadOnly; BqlSelect = select;
        }

        public PXView(PXGraph graph, bool isReadOnly, BqlCommand select, Delegate handler) : this(graph, isReadOnly, select)
        {
            this.handler = handler;
        }

        public PXGraph Graph { get; }
        public bool IsReadOnly { get; }
        public BqlCommand BqlSelect { get; private set; }
        public string Name { get; internal set; }
        public WebDialogResult Answer { get; set; }
        public PXCache Cache => Graph.Caches[BqlSelect.Def.Main];
        public Type GetItemType() => BqlSelect.Def.Main;
        public Type[] GetItemTypes() => BqlSelect.Def.Tables;
        internal object Delegate => (object)handler ?? delegateMethod;

        internal void SetDelegate(object target, MethodInfo method) { delegateTarget = target; delegateMethod = method; }

        [ThreadStatic] private static int startRow;
        [ThreadStatic] private static int maximumRows;
        public static int StartRow { get => startRow; set => startRow = value; }
        public static int MaximumRows => maximumRows;
        /// <summary>
        /// The select-context properties from here on return fixed values: no reverse order, and no
        /// searches, sort columns, currents, parameters or filters. In the framework they carry the
        /// arguments of the select being run, so a data delegate that reads them here always sees
        /// this empty context.
        /// </summary>
        public static bool ReverseOrder => false;
        public static object[] Searches => null;
        public static string[] SortColumns => new string[0];
        public static bool[] Descendings => new bool[0];
        public static object[] Currents => null;
        public static object[] Parameters => new object[0];
        public static PXFilterRow[] Filters => new PXFilterRow[0];
        public static bool RetrieveTotalRowCount { get; set; }

        public void WhereAnd<TWhere>() where TWhere : new() { BqlSelect = BqlSelect.WhereAnd<TWhere>(); }
        public void WhereAnd(Type where) { BqlSelect = BqlSelect.WhereAnd(where); }

        /// <summary>Rows (or PXResult for joins); runs the data delegate if any.</summary>
        public List<object> SelectMulti(params object[] parameters)
        {
            int start = 0, total = 0;
            List<object> rows = Select(null, parameters, null, null, null, null, ref start, 0, ref total);
            foreach (object r in rows) Cache.RaiseRowSelected(r is PXResult pr ? pr[0] : r);
            return rows;
        }

        public List<object> SelectMultiBound(object[] currents, params object[] parameters)
        {
            int start = 0, total = 0;
            return Select(currents, parameters, null, null, null, null, ref start, 0, ref total);
        }

        public object SelectSingle(params object[] parameters)
        {
            int start = 0, total = 0;
            object first = Select(null, parameters, null, null, null, null, ref start, 1, ref total).FirstOrDefault();
            object row = first is PXResult r ? r[0] : first;
            if (row != null && Cache.Current == null) Cache.Current = row;
            return first;
        }

        public object SelectSingleBound(object[] currents, params object[] parameters)
        {
            int start = 0, total = 0;
            return Select(currents, parameters, null, null, null, null, ref start, 1, ref total).FirstOrDefault();
        }

        public List<object> Select(object[] currents, object[] parameters, object[] searches, string[] sortcolumns, bool[] descendings,
            PXFilterRow[] filters, ref int startRow, int maximumRows, ref int totalRows)
        {
            List<object> rows;
            if (delegateMethod != null || handler != null)
            {
                int savedStart = StartRow, savedMax = PXView.maximumRows;
                PXView.startRow = startRow;
                PXView.maximumRows = maximumRows;
                try
                {
                    rows = RunDelegate(parameters);
                    startRow = PXView.startRow;
                }
                finally { PXView.startRow = savedStart; PXView.maximumRows = savedMax; }
            }
            else
            {
                rows = BqlQuery.Run(Graph, BqlSelect.Def, parameters, CurrentsOf(currents));
            }
            totalRows = rows.Count;
            if (startRow > 0) rows = rows.Skip(startRow).ToList();
            if (maximumRows > 0) rows = rows.Take(maximumRows).ToList();
            return rows;
        }

        private static Dictionary<Type, object> CurrentsOf(object[] currents)
        {
            if (currents == null) return null;
            Dictionary<Type, object> map = new Dictionary<Type, object>();
            foreach (object c in currents) if (c != null) map[c.GetType()] = c;
            return map;
        }

        private List<object> RunDelegate(object[] parameters)
        {
            object result;
            if (handler != null) result = handler.DynamicInvoke(ArgsFor(handler.Method, parameters));
            else result = Reflect.Invoke(delegateMethod, delegateTarget, ArgsFor(delegateMethod, parameters));
            List<object> rows = new List<object>();
            PXCache cache = Cache;
            if (result is IEnumerable e)
            {
                foreach (object o in e)
                {
                    if (o == null) continue;
                    if (o is PXResult || !cache.GetItemType().IsInstanceOfType(o)) { rows.Add(o); continue; }
                    object located = cache.Locate(o);
                    if (located == null) { cache.Hold(o); located = o; }
                    rows.Add(located);
                }
            }
            return rows;
        }

        private static object[] ArgsFor(MethodInfo m, object[] parameters)
        {
            ParameterInfo[] ps = m.GetParameters();
            object[] args = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
                args[i] = parameters != null && i < parameters.Length ? DacInfo.Convert(parameters[i], ps[i].ParameterType) : null;
            return args;
        }

        /// <summary>
        /// Clear and RequestRefresh do nothing in this stub. In the framework, Clear drops the
        /// query results the view has stored, and RequestRefresh marks the view to be refreshed.
        /// </summary>
        public void Clear() { }
        public void RequestRefresh() { }
        public void ClearDialog() { Answer = WebDialogResult.None; }

        /// <summary>Dialogs answered during the current action round (an action pressed again after a dialog replays them).</summary>
        private readonly Dictionary<string, WebDialogResult> answered = new Dictionary<string, WebDialogResult>();

        internal void EndDialogRound() => answered.Clear();

        /// <summary>Returns the host's answer (resetting it) or asks the host for one.</summary>
        public WebDialogResult Ask(object row, string header, string message, MessageButtons buttons, MessageIcon icon)
        {
            string key = header + "\u0001" + message + "\u0001" + buttons;
            if (answered.TryGetValue(key, out WebDialogResult earlier)) return earlier;
            if (Answer != WebDialogResult.None)
            {
                WebDialogResult a = Answer;
                Answer = WebDialogResult.None;
                answered[key] = a;
                return a;
            }
            throw new PXDialogRequiredException(Name, header, message, buttons);
        }
    }

    // ---------------- results ----------------

    /// <summary>One result row (the rows of the joined tables).</summary>
    public class PXResult
    {
        private readonly object[] items;

        protected PXResult(params object[] items) { this.items = items ?? new object[0]; }

        public object this[int i] => i >= 0 && i < items.Length ? items[i] : null;
        public object this[Type t] => items.FirstOrDefault(x => x != null && t.IsInstanceOfType(x));
        public int TableCount => items.Length;
        public T GetItem<T>() where T : class => this[typeof(T)] as T;
        public Type GetItemType(int i) => this[i]?.GetType();

        internal static Type ResultType(Type[] tables)
        {
            switch (tables.Length)
            {
                case 1: return typeof(PXResult<>).MakeGenericType(tables);
                case 2: return typeof(PXResult<,>).MakeGenericType(tables);
                case 3: return typeof(PXResult<,,>).MakeGenericType(tables);
                case 4: return typeof(PXResult<,,,>).MakeGenericType(tables);
                // Joins of more than five tables are cut to the first five here, while the
                // framework's PXResult has generic forms for more tables.
                default: return typeof(PXResult<,,,,>).MakeGenericType(tables.Take(5).ToArray());
            }
        }
    }

    public class PXResult<T0> : PXResult where T0 : class, IBqlTable
    {
        [ThreadStatic] private static PXResult<T0> current;

        /// <summary>The row a host flow is currently working on (set by the stand-in flows).</summary>
        public static PXResult<T0> Current { get => current; set => current = value; }

        public PXResult(T0 i0) : base(i0) { }
        protected PXResult(params object[] items) : base(items) { }

        public static implicit operator T0(PXResult<T0> r) => r?[0] as T0;
    }

    public class PXResult<T0, T1> : PXResult<T0> where T0 : class, IBqlTable where T1 : class, IBqlTable
    {
        public PXResult(T0 i0, T1 i1) : base(new object[] { i0, i1 }) { }
        public static implicit operator T1(PXResult<T0, T1> r) => r?[1] as T1;
    }

    public class PXResult<T0, T1, T2> : PXResult<T0> where T0 : class, IBqlTable where T1 : class, IBqlTable where T2 : class, IBqlTable
    {
        public PXResult(T0 i0, T1 i1, T2 i2) : base(new object[] { i0, i1, i2 }) { }
        public static implicit operator T1(PXResult<T0, T1, T2> r) => r?[1] as T1;
        public static implicit operator T2(PXResult<T0, T1, T2> r) => r?[2] as T2;
    }

    public class PXResult<T0, T1, T2, T3> : PXResult<T0> where T0 : class, IBqlTable where T1 : class, IBqlTable where T2 : class, IBqlTable where T3 : class, IBqlTable
    {
        public PXResult(T0 i0, T1 i1, T2 i2, T3 i3) : base(new object[] { i0, i1, i2, i3 }) { }
        public static implicit operator T1(PXResult<T0, T1, T2, T3> r) => r?[1] as T1;
        public static implicit operator T2(PXResult<T0, T1, T2, T3> r) => r?[2] as T2;
        public static implicit operator T3(PXResult<T0, T1, T2, T3> r) => r?[3] as T3;
    }

    public class PXResult<T0, T1, T2, T3, T4> : PXResult<T0> where T0 : class, IBqlTable where T1 : class, IBqlTable where T2 : class, IBqlTable where T3 : class, IBqlTable where T4 : class, IBqlTable
    {
        public PXResult(T0 i0, T1 i1, T2 i2, T3 i3, T4 i4) : base(new object[] { i0, i1, i2, i3, i4 }) { }
        public static implicit operator T1(PXResult<T0, T1, T2, T3, T4> r) => r?[1] as T1;
        public static implicit operator T2(PXResult<T0, T1, T2, T3, T4> r) => r?[2] as T2;
        public static implicit operator T3(PXResult<T0, T1, T2, T3, T4> r) => r?[3] as T3;
        public static implicit operator T4(PXResult<T0, T1, T2, T3, T4> r) => r?[4] as T4;
    }

    /// <summary>The results of a select; converts to its first row.</summary>
    public class PXResultset<T0> : IEnumerable<PXResult<T0>> where T0 : class, IBqlTable
    {
        private readonly List<PXResult<T0>> rows = new List<PXResult<T0>>();

        public PXResultset() { }

        internal PXResultset(IEnumerable<object> items)
        {
            foreach (object o in items)
            {
                if (o is PXResult<T0> r) rows.Add(r);
                else if (o is T0 t) rows.Add(new PXResult<T0>(t));
                else if (o is PXResult pr && pr[0] is T0 t0) rows.Add(new PXResult<T0>(t0));
            }
        }

        public int Count => rows.Count;
        public PXResult<T0> this[int i] => rows[i];
        public void Add(PXResult<T0> r) => rows.Add(r);
        public T0 TopFirst => rows.Count == 0 ? null : (T0)rows[0];
        public IEnumerable<T0> FirstTableItems => rows.Select(r => (T0)r).ToList();
        public IEnumerable<T> RowCast<T>() where T : class, IBqlTable => rows.Select(r => r[typeof(T)] as T).ToList();

        public static implicit operator T0(PXResultset<T0> rs) => rs == null || rs.rows.Count == 0 ? null : (T0)rs.rows[0];

        public IEnumerator<PXResult<T0>> GetEnumerator() => rows.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // ---------------- views ----------------

    public abstract class PXSelectBase
    {
        public PXView View { get; set; }
        public PXCache Cache => View.Cache;
        public bool AllowInsert { get => Cache.AllowInsert; set => Cache.AllowInsert = value; }
        public bool AllowUpdate { get => Cache.AllowUpdate; set => Cache.AllowUpdate = value; }
        public bool AllowDelete { get => Cache.AllowDelete; set => Cache.AllowDelete = value; }
        public bool AllowSelect { get => Cache.AllowSelect; set => Cache.AllowSelect = value; }
    }

    /// <summary>A view over DAC T.</summary>
    public abstract class PXSelectBase<Table> : PXSelectBase where Table : class, IBqlTable, new()
    {
        protected PXSelectBase() { }

        protected PXSelectBase(PXGraph graph, BqlCommand command, Delegate handler)
        {
            View = new PXView(graph, false, command, handler);
        }

        internal static PXResultset<Table> Run(PXGraph graph, BqlCommand command, object[] parameters) =>
            new PXResultset<Table>(BqlQuery.Run(graph, command.Def, parameters));

        public virtual Table Current
        {
            get => Cache.Current as Table;
            set => Cache.Current = value;
        }

        public PXResultset<Table> Select(params object[] arguments) => new PXResultset<Table>(View.SelectMulti(arguments));

        public PXResultset<Table> SelectWindowed(int startRow, int totalRows, params object[] arguments)
        {
            int start = startRow, total = 0;
            return new PXResultset<Table>(View.Select(null, arguments, null, null, null, null, ref start, totalRows, ref total));
        }

        public Table SelectSingle(params object[] arguments)
        {
            object first = View.SelectSingle(arguments);
            return first is PXResult r ? r[0] as Table : first as Table;
        }

        public PXResultset<Table> Search<TField>(params object[] values) where TField : IBqlField => SearchBy(new[] { typeof(TField) }, values);
        public PXResultset<Table> Search<TField1, TField2>(params object[] values) where TField1 : IBqlField where TField2 : IBqlField =>
            SearchBy(new[] { typeof(TField1), typeof(TField2) }, values);

        private PXResultset<Table> SearchBy(Type[] fields, object[] values)
        {
            values = values ?? new object[0];
            object[] rest = values.Skip(fields.Length).ToArray();
            List<object> found = new List<object>();
            foreach (object o in View.SelectMultiBound(null, rest))
            {
                object row = o is PXResult r ? r[0] : o;
                bool ok = true;
                for (int i = 0; i < fields.Length && i < values.Length; i++)
                    if (!BqlEval.ValuesEqual(Cache.GetValue(row, fields[i].Name), values[i])) ok = false;
                if (ok) found.Add(o);
            }
            return new PXResultset<Table>(found);
        }

        public virtual Table Insert(Table item) => (Table)Cache.Insert(item);
        public virtual Table Insert() => (Table)Cache.Insert();
        public virtual Table Update(Table item) => (Table)Cache.Update(item);
        public virtual Table Delete(Table item) => (Table)Cache.Delete(item);
        public virtual Table Locate(Table item) => (Table)Cache.Locate(item);

        public void UpdateCurrent() { if (Current != null) Cache.Update(Current); }
        public void ClearDialog() => View.ClearDialog();
        public bool Any() => Select().Count > 0;

        public WebDialogResult Ask(string header, string message, MessageButtons buttons) => View.Ask(null, header, message, buttons, MessageIcon.None);
        public WebDialogResult Ask(string header, string message, MessageButtons buttons, MessageIcon icon) => View.Ask(null, header, message, buttons, icon);
        public WebDialogResult Ask(string header, string message, MessageButtons buttons, MessageIcon icon, bool refreshRequired) => View.Ask(null, header, message, buttons, icon);
        public WebDialogResult Ask(object row, string header, string message, MessageButtons buttons, MessageIcon icon) => View.Ask(row, header, message, buttons, icon);

        /// <summary>Shows the view as a panel: the host's answer, or a dialog request.</summary>
        public WebDialogResult AskExt() => View.Ask(null, Cache.DisplayName, null, MessageButtons.OKCancel, MessageIcon.None);
        /// <summary>
        /// The refreshRequired argument is dropped here, as it is in the five-argument Ask overload
        /// above. In the framework, passing true makes the panel's data reload before the panel is
        /// shown.
        /// </summary>
        public WebDialogResult AskExt(bool refreshRequired) => AskExt();

        public void WhereAnd<TWhere>() where TWhere : new() => View.WhereAnd<TWhere>();
    }

    /// <summary>Static select through a view's Config type.</summary>
    public abstract class PXSelectBase<Table, TConfig> : PXSelectBase<Table> where Table : class, IBqlTable, new() where TConfig : new()
    {
        public static PXResultset<Table> Select(PXGraph graph, params object[] pars) =>
            Run(graph, ((PXViewConfig)(object)new TConfig()).Command, pars);
    }

    /// <summary>Query description of a view type (nested Config of PXSelect&lt;...&gt;).</summary>
    public abstract class PXViewConfig
    {
        internal abstract BqlCommand Command { get; }
    }

    public class PXSelect<Table> : PXSelectBase<Table> where Table : class, IBqlTable, new()
    {
        public PXSelect(PXGraph graph) : base(graph, new Select<Table>(), null) { }
        public PXSelect(PXGraph graph, Delegate handler) : base(graph, new Select<Table>(), handler) { }
        public static PXResultset<Table> Select(PXGraph graph, params object[] pars) => Run(graph, new Select<Table>(), pars);
        public static PXResultset<Table> SelectWindowed(PXGraph graph, int startRow, int totalRows, params object[] pars) =>
            new PXResultset<Table>(Select(graph, pars).Skip(startRow).Take(totalRows > 0 ? totalRows : int.MaxValue));
        public sealed class Config : PXViewConfig { internal override BqlCommand Command => new Select<Table>(); }
    }

    public class PXSelect<Table, Where> : PXSelectBase<Table> where Table : class, IBqlTable, new()
    {
        public PXSelect(PXGraph graph) : base(graph, new Select<Table, Where>(), null) { }
        public PXSelect(PXGraph graph, Delegate handler) : base(graph, new Select<Table, Where>(), handler) { }
        public static PXResultset<Table> Select(PXGraph graph, params object[] pars) => Run(graph, new Select<Table, Where>(), pars);
        public static PXResultset<Table> SelectWindowed(PXGraph graph, int startRow, int totalRows, params object[] pars) =>
            new PXResultset<Table>(Select(graph, pars).Skip(startRow).Take(totalRows > 0 ? totalRows : int.MaxValue));
        public sealed class Config : PXViewConfig { internal override BqlCommand Command => new Select<Table, Where>(); }
    }

    public class PXSelect<Table, Where, OrderBy> : PXSelectBase<Table> where Table : class, IBqlTable, new()
    {
        public PXSelect(PXGraph graph) : base(graph, new Select<Table, Where, OrderBy>(), null) { }
        public PXSelect(PXGraph graph, Delegate handler) : base(graph, new Select<Table, Where, OrderBy>(), handler) { }
        public static PXResultset<Table> Select(PXGraph graph, params object[] pars) => Run(graph, new Select<Table, Where, OrderBy>(), pars);
        public sealed class Config : PXViewConfig { internal override BqlCommand Command => new Select<Table, Where, OrderBy>(); }
    }

    public class PXSelectJoin<Table, Join> : PXSelectBase<Table> where Table : class, IBqlTable, new()
    {
        public PXSelectJoin(PXGraph graph) : base(graph, new Select2<Table, Join>(), null) { }
        public PXSelectJoin(PXGraph graph, Delegate handler) : base(graph, new Select2<Table, Join>(), handler) { }
        public static PXResultset<Table> Select(PXGraph graph, params object[] pars) => Run(graph, new Select2<Table, Join>(), pars);
    }

    public class PXSelectJoin<Table, Join, Where> : PXSelectBase<Table> where Table : class, IBqlTable, new()
    {
        public PXSelectJoin(PXGraph graph) : base(graph, new Select2<Table, Join, Where>(), null) { }
        public PXSelectJoin(PXGraph graph, Delegate handler) : base(graph, new Select2<Table, Join, Where>(), handler) { }
        public static PXResultset<Table> Select(PXGraph graph, params object[] pars) => Run(graph, new Select2<Table, Join, Where>(), pars);
    }

    public class PXSelectJoin<Table, Join, Where, OrderBy> : PXSelectBase<Table> where Table : class, IBqlTable, new()
    {
        public PXSelectJoin(PXGraph graph) : base(graph, new Select2<Table, Join, Where, OrderBy>(), null) { }
        public PXSelectJoin(PXGraph graph, Delegate handler) : base(graph, new Select2<Table, Join, Where, OrderBy>(), handler) { }
        public static PXResultset<Table> Select(PXGraph graph, params object[] pars) => Run(graph, new Select2<Table, Join, Where, OrderBy>(), pars);
    }

    /// <summary>
    /// The read-only selects pass isReadOnly as false through PXSelect, so here they act like
    /// PXSelect. In the framework, read-only selects read from the database without merging the
    /// cache's changes.
    /// </summary>
    public class PXSelectReadonly<Table> : PXSelect<Table> where Table : class, IBqlTable, new()
    {
        public PXSelectReadonly(PXGraph graph) : base(graph) { }
        public PXSelectReadonly(PXGraph graph, Delegate handler) : base(graph, handler) { }
    }

    public class PXSelectReadonly<Table, Where> : PXSelect<Table, Where> where Table : class, IBqlTable, new()
    {
        public PXSelectReadonly(PXGraph graph) : base(graph) { }
        public PXSelectReadonly(PXGraph graph, Delegate handler) : base(graph, handler) { }
    }

    public class PXSelectReadonly<Table, Where, OrderBy> : PXSelect<Table, Where, OrderBy> where Table : class, IBqlTable, new()
    {
        public PXSelectReadonly(PXGraph graph) : base(graph) { }
        public PXSelectReadonly(PXGraph graph, Delegate handler) : base(graph, handler) { }
    }

    /// <summary>A one-row filter view whose Current is never null (not saved).</summary>
    public class PXFilter<Table> : PXSelectBase<Table> where Table : class, IBqlTable, new()
    {
        public PXFilter(PXGraph graph) : base(graph, new Select<Table>(), null) { Cache.IsFilter = true; }
        public PXFilter(PXGraph graph, Delegate handler) : base(graph, new Select<Table>(), handler) { Cache.IsFilter = true; }
    }

    /// <summary>Settings view (one row of a setup table).</summary>
    public class PXSetup<Table> : PXSelectBase<Table> where Table : class, IBqlTable, new()
    {
        public PXSetup(PXGraph graph) : base(graph, new Select<Table>(), null) { }
        public override Table Current
        {
            get
            {
                if (Cache.Current == null) Cache.Current = SelectSingle();
                return (Table)Cache.Current;
            }
            set => Cache.Current = value;
        }
    }

    // ---------------- processing ----------------

    /// <summary>Results of the last processing run (host-side), and the row being processed.</summary>
    public static class PXProcessing
    {
        public static readonly List<(object Row, bool IsError, string Message)> Results = new List<(object Row, bool IsError, string Message)>();
        [ThreadStatic] internal static object CurrentItem;

        internal static void Record(object row, bool isError, string message)
        {
            lock (Results)
            {
                int i = Results.FindIndex(r => ReferenceEquals(r.Row, row));
                if (i >= 0) Results[i] = (row, isError, message);
                else Results.Add((row, isError, message));
            }
        }

        public static void SetCurrentItem(object item) { CurrentItem = item; }
        public static void SetInfo(string message) => Record(CurrentItem, false, message);
        /// <summary>Marks the row processed; a message already set for it (SetInfo) stays.</summary>
        public static void SetProcessed()
        {
            lock (Results)
                if (!Results.Exists(r => ReferenceEquals(r.Row, CurrentItem))) Record(CurrentItem, false, "Processed");
        }
        public static void SetError(Exception e) => Record(CurrentItem, true, e?.Message);
        public static void SetError(string message) => Record(CurrentItem, true, message);
        public static void SetWarning(string message) => Record(CurrentItem, false, message);
    }

    public delegate void PXProcessingBase<Table>(List<Table> list);

    /// <summary>A processing view: the listed rows with a Selected flag, processed by a delegate.</summary>
    public class PXProcessing<Table> : PXSelectBase<Table> where Table : class, IBqlTable, new()
    {
        public delegate void ProcessListDelegate(List<Table> list);
        private ProcessListDelegate process;
        private Type selectedField;

        public PXProcessing(PXGraph graph) : this(graph, new Select<Table>(), null) { }
        public PXProcessing(PXGraph graph, Delegate handler) : this(graph, new Select<Table>(), handler) { }
        protected PXProcessing(PXGraph graph, BqlCommand command, Delegate handler) : base(graph, command, handler)
        {
            graph.Actions.Add("Process", new ProcessAction(graph, "Process", this, false));
            graph.Actions.Add("ProcessAll", new ProcessAction(graph, "ProcessAll", this, true));
        }

        /// <summary>The Process / Process All buttons of a processing screen.</summary>
        private sealed class ProcessAction : PXAction<Table>
        {
            private readonly PXProcessing<Table> view;
            private readonly bool all;
            public ProcessAction(PXGraph graph, string name, PXProcessing<Table> view, bool all) : base(graph, name) { this.view = view; this.all = all; }
            internal override IEnumerable Builtin(PXAdapter adapter)
            {
                // The process delegate runs on the calling thread, and the action returns only
                // after it finishes. The framework starts processing as a long-running operation
                // in the background.
                view.Process(all);
                return adapter.Get();
            }
        }

        public void SetProcessDelegate(ProcessListDelegate handler) { process = handler; }
        public void SetSelected<TField>() where TField : IBqlField { selectedField = typeof(TField); }
        /// <summary>
        /// The caption, visibility and enabled setters have empty bodies, so the Process and
        /// Process All buttons keep no such settings here. In the framework these setters change
        /// the buttons on the screen.
        /// </summary>
        public void SetProcessCaption(string caption) { }
        public void SetProcessAllCaption(string caption) { }
        public void SetProcessVisible(bool visible) { }
        public void SetProcessAllVisible(bool visible) { }
        public void SetProcessEnabled(bool enabled) { }
        public void SetProcessAllEnabled(bool enabled) { }

        /// <summary>Processes the selected rows (all rows when <paramref name="all"/>), recording each row's result.</summary>
        public void Process(bool all)
        {
            lock (PXProcessing.Results) PXProcessing.Results.Clear();
            List<Table> list = Select().Select(r => (Table)r).Where(r => all || IsSelected(r)).ToList();
            if (process == null) return;
            try { process(list); }
            catch (Exception e) { PXProcessing.Record(null, true, e.Message); }
        }

        private bool IsSelected(Table row)
        {
            string name = selectedField?.Name ?? "Selected";
            return Cache.GetValue(row, name) is bool b && b;
        }

        public static void SetCurrentItem(object item) => PXProcessing.SetCurrentItem(item);
        public static void SetInfo(string message) => PXProcessing.SetInfo(message);
        /// <summary>
        /// The overloads that take an index ignore it and record the result against the item last
        /// given to SetCurrentItem. In the framework the index picks the row of the processed list
        /// that the message belongs to.
        /// </summary>
        public static void SetInfo(int index, string message) => PXProcessing.SetInfo(message);
        public static void SetProcessed() => PXProcessing.SetProcessed();
        public static void SetError(Exception e) => PXProcessing.SetError(e);
        public static void SetError(string message) => PXProcessing.SetError(message);
        public static void SetError(int index, Exception e) => PXProcessing.SetError(e);
        public static void SetError(int index, string message) => PXProcessing.SetError(message);
        public static void SetWarning(string message) => PXProcessing.SetWarning(message);
    }

    public class PXFilteredProcessing<Table, FilterTable> : PXProcessing<Table>
        where Table : class, IBqlTable, new() where FilterTable : class, IBqlTable, new()
    {
        public PXFilteredProcessing(PXGraph graph) : base(graph) { }
        public PXFilteredProcessing(PXGraph graph, Delegate handler) : base(graph, handler) { }
    }
}
