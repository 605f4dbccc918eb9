// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: actions, adapters, collections of views and actions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PX.Data
{
    public delegate IEnumerable PXButtonDelegate(PXAdapter adapter);

    /// <summary>What an action handler gets: the primary view and its rows.</summary>
    public class PXAdapter
    {
        public PXAdapter(PXView view) { View = view; }
        public PXView View { get; }
        public int StartRow { get; set; }
        public int MaximumRows { get; set; }
        public object[] Parameters { get; set; } = new object[0];
        public object[] Searches { get; set; }
        public bool MassProcess { get; set; }
        public bool ExternalCall { get; set; }
        public object Menu { get; set; }

        /// <summary>The current row of the view (as the action result).</summary>
        public IEnumerable Get()
        {
            // This stub returns only the cache's current row and ignores StartRow, MaximumRows,
            // Searches and Parameters, whereas the framework's PXAdapter.Get selects the view's
            // records using them.
            List<object> list = new List<object>();
            object current = View?.Cache.Current;
            if (current != null) list.Add(current);
            return list;
        }

        public IEnumerable<T> Get<T>() where T : class => Get().OfType<T>().ToList();
    }

    /// <summary>A button of a graph, bound to its handler method by name.</summary>
    public abstract class PXAction
    {
        private object target;
        private MethodInfo method;
        private PXButtonDelegate handler;

        protected PXAction(PXGraph graph, string name) { Graph = graph; Name = name; }

        public PXGraph Graph { get; }
        public string Name { get; internal set; }
        public bool Enabled { get; private set; } = true;
        public bool Visible { get; private set; } = true;
        public string Caption { get; private set; }
        public abstract Type GetRowType();

        internal void SetHandler(object target, MethodInfo method) { this.target = target; this.method = method; }

        public void SetEnabled(bool enabled) { Enabled = enabled; }
        public void SetVisible(bool visible) { Visible = visible; }
        public void SetCaption(string caption) { Caption = caption; }
        /// <summary>
        /// This stub drops the tooltip, while the framework's SetTooltip sets the button's tooltip.
        /// </summary>
        public void SetTooltip(string tooltip) { }
        /// <summary>
        /// This stub keeps no pressed state, unlike the framework, which records it on the button.
        /// </summary>
        public void SetPressed(bool pressed) { }
        /// <summary>
        /// This stub records no menu item, while the framework's AddMenuAction adds the action to
        /// the button's drop-down menu.
        /// </summary>
        public void AddMenuAction(PXAction action) { }

        public void SetHandler(PXButtonDelegate handler) { this.handler = handler; }

        /// <summary>The view the action works on: the first view of the graph over the action's row type.</summary>
        internal PXView PrimaryView()
        {
            Type t = GetRowType();
            foreach (string key in Graph.Views.Keys)
                if (Graph.Views[key].GetItemType() == t) return Graph.Views[key];
            return Graph.PrimaryView == null ? null : Graph.Views[Graph.PrimaryView];
        }

        public void Press() => Press(new PXAdapter(PrimaryView())).Cast<object>().ToList();

        [ThreadStatic] private static int pressDepth;

        public IEnumerable Press(PXAdapter adapter)
        {
            pressDepth++;
            bool dialog = false;
            try
            {
                IEnumerable result = Run(adapter);
                List<object> list = new List<object>();
                if (result != null) foreach (object o in result) list.Add(o);
                return list;
            }
            catch (PXDialogRequiredException)
            {
                dialog = true;
                throw;
            }
            finally
            {
                pressDepth--;
                if (pressDepth == 0 && !dialog)
                    foreach (string key in Graph.Views.Keys) Graph.Views[key].EndDialogRound();
            }
        }

        /// <summary>The handler found by name, else the built-in behaviour.</summary>
        protected virtual IEnumerable Run(PXAdapter adapter)
        {
            if (handler != null) return handler(adapter);
            if (method != null)
            {
                object r = Reflect.Invoke(method, target, method.GetParameters().Length == 0 ? new object[0] : new object[] { adapter });
                return r as IEnumerable ?? adapter.Get();
            }
            return Builtin(adapter);
        }

        internal virtual IEnumerable Builtin(PXAdapter adapter) => adapter.Get();
    }

    public class PXAction<TNode> : PXAction where TNode : class, IBqlTable, new()
    {
        public PXAction(PXGraph graph, string name) : base(graph, name) { }
        public PXAction(PXGraph graph, Delegate handler) : base(graph, handler?.Method.Name)
        {
            if (handler != null) SetHandler(handler.Target, handler.Method);
        }
        public override Type GetRowType() => typeof(TNode);

        protected PXCache RowCache => Graph.Caches[typeof(TNode)];
    }

    public class PXSave<TNode> : PXAction<TNode> where TNode : class, IBqlTable, new()
    {
        public PXSave(PXGraph graph, string name) : base(graph, name) { }
        internal override IEnumerable Builtin(PXAdapter adapter)
        {
            Graph.Persist();
            return adapter.Get();
        }
    }

    public class PXCancel<TNode> : PXAction<TNode> where TNode : class, IBqlTable, new()
    {
        public PXCancel(PXGraph graph, string name) : base(graph, name) { }
        internal override IEnumerable Builtin(PXAdapter adapter)
        {
            object current = RowCache.Current;
            Graph.Clear();
            if (current != null) RowCache.Current = RowCache.LocateOrLoad(current);
            return adapter.Get();
        }
    }

    public class PXInsert<TNode> : PXAction<TNode> where TNode : class, IBqlTable, new()
    {
        public PXInsert(PXGraph graph, string name) : base(graph, name) { }
        internal override IEnumerable Builtin(PXAdapter adapter)
        {
            Graph.Clear();
            RowCache.Insert();
            return adapter.Get();
        }
    }

    public class PXDelete<TNode> : PXAction<TNode> where TNode : class, IBqlTable, new()
    {
        public PXDelete(PXGraph graph, string name) : base(graph, name) { }
        internal override IEnumerable Builtin(PXAdapter adapter)
        {
            if (RowCache.Current != null)
            {
                RowCache.Delete(RowCache.Current);
                Graph.Persist();
            }
            return adapter.Get();
        }
    }

    /// <summary>Navigation over the rows of the primary view.</summary>
    public abstract class PXNavigateAction<TNode> : PXAction<TNode> where TNode : class, IBqlTable, new()
    {
        protected PXNavigateAction(PXGraph graph, string name) : base(graph, name) { }
        protected abstract int Target(int index, int count);

        internal override IEnumerable Builtin(PXAdapter adapter)
        {
            PXView view = adapter.View ?? PrimaryView();
            if (view == null) return adapter.Get();
            List<object> rows = view.SelectMultiBound(null).Select(r => r is PXResult pr ? pr[0] : r).ToList();
            if (rows.Count == 0) return adapter.Get();
            object current = view.Cache.Current;
            int index = current == null ? -1 : rows.FindIndex(r => ReferenceEquals(r, current) || view.Cache.Info.SameKeys(r, current));
            int target = Target(index, rows.Count);
            if (target >= 0 && target < rows.Count) view.Cache.Current = rows[target];
            return adapter.Get();
        }
    }

    public class PXFirst<TNode> : PXNavigateAction<TNode> where TNode : class, IBqlTable, new()
    {
        public PXFirst(PXGraph graph, string name) : base(graph, name) { }
        protected override int Target(int index, int count) => 0;
    }

    public class PXPrevious<TNode> : PXNavigateAction<TNode> where TNode : class, IBqlTable, new()
    {
        public PXPrevious(PXGraph graph, string name) : base(graph, name) { }
        protected override int Target(int index, int count) => index <= 0 ? count - 1 : index - 1;
    }

    public class PXNext<TNode> : PXNavigateAction<TNode> where TNode : class, IBqlTable, new()
    {
        public PXNext(PXGraph graph, string name) : base(graph, name) { }
        protected override int Target(int index, int count) => index < 0 || index >= count - 1 ? 0 : index + 1;
    }

    public class PXLast<TNode> : PXNavigateAction<TNode> where TNode : class, IBqlTable, new()
    {
        public PXLast(PXGraph graph, string name) : base(graph, name) { }
        protected override int Target(int index, int count) => count - 1;
    }

    /// <summary>Copy and paste of the current record: a new record with its values (not its keys, identity or note), pasted in copy-paste context.</summary>
    public class PXCopyPasteAction<TNode> : PXAction<TNode> where TNode : class, IBqlTable, new()
    {
        public PXCopyPasteAction(PXGraph graph, string name) : base(graph, name) { }
        internal override IEnumerable Builtin(PXAdapter adapter)
        {
            object source = RowCache.Current;
            if (source == null) return adapter.Get();
            TNode copy = new TNode();
            foreach (DacField f in RowCache.Info.Fields)
                if (!f.IsKey && !f.IsIdentity && f.Attr<PXNoteAttribute>() == null) f.Set(copy, f.Get(source));
            Graph.IsCopyPasteContext = true;
            try { RowCache.Current = RowCache.Insert(copy); }
            finally { Graph.IsCopyPasteContext = false; }
            return adapter.Get();
        }
    }

    /// <summary>graph.Actions: by field name (case-insensitive).</summary>
    public class PXActionCollection : IEnumerable<PXAction>
    {
        private readonly PXGraph graph;
        private readonly List<KeyValuePair<string, PXAction>> actions = new List<KeyValuePair<string, PXAction>>();

        internal PXActionCollection(PXGraph graph) { this.graph = graph; }

        internal void Add(string name, PXAction action)
        {
            actions.RemoveAll(a => string.Equals(a.Key, name, StringComparison.OrdinalIgnoreCase));
            actions.Add(new KeyValuePair<string, PXAction>(name, action));
        }

        public PXAction this[string name] => actions.FirstOrDefault(a => string.Equals(a.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
        public IEnumerable<string> Keys => actions.Select(a => a.Key).ToList();
        public bool Contains(string name) => this[name] != null;

        /// <summary>Presses the graph's save action (or saves).</summary>
        public void PressSave()
        {
            PXAction save = actions.Select(a => a.Value).FirstOrDefault(a => a.GetType().IsGenericType && a.GetType().GetGenericTypeDefinition() == typeof(PXSave<>));
            if (save != null) save.Press();
            else graph.Persist();
        }

        public void PressCancel()
        {
            PXAction cancel = actions.Select(a => a.Value).FirstOrDefault(a => a.GetType().IsGenericType && a.GetType().GetGenericTypeDefinition() == typeof(PXCancel<>));
            if (cancel != null) cancel.Press();
            else graph.Clear();
        }

        public IEnumerator<PXAction> GetEnumerator() => actions.Select(a => a.Value).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>graph.Views: by view field name.</summary>
    public class PXViewCollection : IEnumerable<KeyValuePair<string, PXView>>
    {
        private readonly List<KeyValuePair<string, PXView>> views = new List<KeyValuePair<string, PXView>>();

        internal void Add(string name, PXView view)
        {
            views.RemoveAll(v => v.Key == name);
            views.Add(new KeyValuePair<string, PXView>(name, view));
        }

        public PXView this[string viewName] =>
            views.FirstOrDefault(v => v.Key == viewName).Value ?? views.FirstOrDefault(v => string.Equals(v.Key, viewName, StringComparison.OrdinalIgnoreCase)).Value;

        public IEnumerable<string> Keys => views.Select(v => v.Key).ToList();
        public bool ContainsKey(string name) => this[name] != null;
        public IEnumerator<KeyValuePair<string, PXView>> GetEnumerator() => views.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
