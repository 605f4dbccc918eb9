// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: graphs, graph extensions, overrides, events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace PX.Data
{
    /// <summary>A screen: caches, views, actions, extensions, event handlers.</summary>
    public class PXGraph
    {
        internal readonly List<PXGraphExtension> Extensions;
        private readonly EventHub events;

        public PXGraph()
        {
            Caches = new PXCacheCollection(this);
            Views = new PXViewCollection();
            Actions = new PXActionCollection(this);
            Accessinfo = PXHost.NewAccessInfo();
            Caches[typeof(AccessInfo)].Current = Accessinfo;
            RowSelected = new PXRowEventCollection<PXRowSelected>(this);
            RowInserting = new PXRowEventCollection<PXRowInserting>(this);
            RowInserted = new PXRowEventCollection<PXRowInserted>(this);
            RowUpdating = new PXRowEventCollection<PXRowUpdating>(this);
            RowUpdated = new PXRowEventCollection<PXRowUpdated>(this);
            RowDeleting = new PXRowEventCollection<PXRowDeleting>(this);
            RowDeleted = new PXRowEventCollection<PXRowDeleted>(this);
            RowPersisting = new PXRowEventCollection<PXRowPersisting>(this);
            RowPersisted = new PXRowEventCollection<PXRowPersisted>(this);
            FieldDefaulting = new PXFieldEventCollection<PXFieldDefaulting>(this);
            FieldUpdating = new PXFieldEventCollection<PXFieldUpdating>(this);
            FieldVerifying = new PXFieldEventCollection<PXFieldVerifying>(this);
            FieldUpdated = new PXFieldEventCollection<PXFieldUpdated>(this);
            events = new EventHub(this);
            Extensions = GraphExtensionScan.Create(this);
            GraphMembers.Create(this, this);
            foreach (PXGraphExtension ext in Extensions) GraphMembers.Create(this, ext);
        }

        public PXCacheCollection Caches { get; }
        public PXViewCollection Views { get; }
        public PXActionCollection Actions { get; }
        public AccessInfo Accessinfo { get; }
        public bool IsCopyPasteContext { get; set; }
        public bool IsImport { get; set; }
        public bool IsExport { get; set; }
        public bool IsContractBasedAPI { get; set; }
        public bool IsMobile { get; set; }
        public bool IsProcessing { get; set; }
        public bool UnattendedMode { get; set; }
        public virtual bool IsDirty => Caches.Values.Any(c => c.IsDirty);

        public PXRowEventCollection<PXRowSelected> RowSelected { get; }
        public PXRowEventCollection<PXRowInserting> RowInserting { get; }
        public PXRowEventCollection<PXRowInserted> RowInserted { get; }
        public PXRowEventCollection<PXRowUpdating> RowUpdating { get; }
        public PXRowEventCollection<PXRowUpdated> RowUpdated { get; }
        public PXRowEventCollection<PXRowDeleting> RowDeleting { get; }
        public PXRowEventCollection<PXRowDeleted> RowDeleted { get; }
        public PXRowEventCollection<PXRowPersisting> RowPersisting { get; }
        public PXRowEventCollection<PXRowPersisted> RowPersisted { get; }
        public PXFieldEventCollection<PXFieldDefaulting> FieldDefaulting { get; }
        public PXFieldEventCollection<PXFieldUpdating> FieldUpdating { get; }
        public PXFieldEventCollection<PXFieldVerifying> FieldVerifying { get; }
        public PXFieldEventCollection<PXFieldUpdated> FieldUpdated { get; }

        public static readonly PXInstanceCreatedCollection InstanceCreated = new PXInstanceCreatedCollection();

        public static TGraph CreateInstance<TGraph>() where TGraph : PXGraph, new()
        {
            TGraph graph = new TGraph();
            graph.AfterCreated();
            return graph;
        }

        public static PXGraph CreateInstance(Type graphType)
        {
            PXGraph graph = (PXGraph)Activator.CreateInstance(graphType);
            graph.AfterCreated();
            return graph;
        }

        internal void AfterCreated()
        {
            foreach (PXGraphExtension ext in Extensions) ext.Initialize();
            InstanceCreated.Raise(this);
        }

        public TExt GetExtension<TExt>() where TExt : PXGraphExtension => (TExt)GetExtension(typeof(TExt));

        public PXGraphExtension GetExtension(Type extType) => Extensions.FirstOrDefault(e => extType.IsInstanceOfType(e));

        public IEnumerable<PXGraphExtension> GetExtensions() => Extensions.ToList();

        /// <summary>Name of the first view declared on the graph.</summary>
        public string PrimaryView => Views.Keys.FirstOrDefault();

        public Type PrimaryItemType => PrimaryView == null ? null : Views[PrimaryView].GetItemType();

        public PXCache GetPrimaryCache() => PrimaryView == null ? null : Views[PrimaryView].Cache;

        /// <summary>Writes every changed cache: parents before children, deletions children first.</summary>
        public virtual void Persist()
        {
            PXPersister.Persist(this);
        }

        /// <summary>
        /// Both arguments are ignored, so every changed cache is written, where the framework
        /// persists only the given cache for the given operation.
        /// </summary>
        public virtual void Persist(Type cacheType, PXDBOperation operation)
        {
            PXPersister.Persist(this);
        }

        public virtual void Clear()
        {
            foreach (PXCache c in Caches.Values.ToList())
                if (c.GetItemType() != typeof(AccessInfo)) c.Clear();
        }

        /// <summary>
        /// The option is ignored and everything but AccessInfo is cleared, unlike the framework,
        /// where options such as PreserveData keep parts of the graph's state.
        /// </summary>
        public virtual void Clear(PXClearOption option) => Clear();

        /// <summary>
        /// Empty in this stub, unlike the framework, which reads the database timestamp here for
        /// later concurrency checks.
        /// </summary>
        public void SelectTimeStamp() { }

        internal EventHub Events => events;

        internal IEnumerable<object> Owners()
        {
            yield return this;
            foreach (PXGraphExtension e in Extensions) yield return e;
        }
    }

    public enum PXClearOption { ClearAll, PreserveData, PreserveTimeStamp, ClearQueriesOnly }

    /// <summary>Graph with a self-referencing type argument.</summary>
    public class PXGraph<TGraph> : PXGraph where TGraph : PXGraph
    {
    }

    /// <summary>
    /// The body is empty in this stub, while the framework's two-argument graph declares the
    /// standard record actions such as Save, Cancel, Insert, Delete and the navigation buttons, so
    /// those actions don't appear in Actions here.
    /// </summary>
    public class PXGraph<TGraph, TPrimary> : PXGraph<TGraph> where TGraph : PXGraph where TPrimary : class, IBqlTable, new()
    {
    }

    /// <summary>Handlers run after a graph of the type (or a subtype) is created.</summary>
    public sealed class PXInstanceCreatedCollection
    {
        public delegate void InstanceCreatedDelegate<TGraph>(TGraph graph) where TGraph : PXGraph;

        private readonly List<KeyValuePair<Type, Action<PXGraph>>> handlers = new List<KeyValuePair<Type, Action<PXGraph>>>();

        public void AddHandler<TGraph>(InstanceCreatedDelegate<TGraph> handler) where TGraph : PXGraph
        {
            lock (handlers) handlers.Add(new KeyValuePair<Type, Action<PXGraph>>(typeof(TGraph), g => handler((TGraph)g)));
        }

        /// <summary>
        /// Empty in this stub, so a handler once added keeps running until Clear, unlike the
        /// framework, where RemoveHandler takes it off.
        /// </summary>
        public void RemoveHandler<TGraph>(InstanceCreatedDelegate<TGraph> handler) where TGraph : PXGraph { }

        /// <summary>Drops the handlers: they live for the request that added them.</summary>
        internal void Clear()
        {
            lock (handlers) handlers.Clear();
        }

        internal void Raise(PXGraph graph)
        {
            List<KeyValuePair<Type, Action<PXGraph>>> list;
            lock (handlers) list = handlers.ToList();
            foreach (KeyValuePair<Type, Action<PXGraph>> h in list)
                if (h.Key.IsInstanceOfType(graph)) h.Value(graph);
        }
    }

    /// <summary>graph.RowInserting.AddHandler&lt;TDac&gt;(handler) and the like.</summary>
    public sealed class PXRowEventCollection<TDelegate> where TDelegate : Delegate
    {
        private readonly PXGraph graph;
        internal readonly List<KeyValuePair<Type, TDelegate>> Handlers = new List<KeyValuePair<Type, TDelegate>>();
        internal PXRowEventCollection(PXGraph graph) { this.graph = graph; }

        public void AddHandler<TDac>(TDelegate handler) where TDac : class, IBqlTable => AddHandler(typeof(TDac), handler);
        public void AddHandler(Type dac, TDelegate handler) { Handlers.Add(new KeyValuePair<Type, TDelegate>(dac, handler)); graph.Events.Reset(); }
        public void RemoveHandler<TDac>(TDelegate handler) where TDac : class, IBqlTable
        {
            Handlers.RemoveAll(h => h.Key == typeof(TDac) && h.Value == handler);
            graph.Events.Reset();
        }
    }

    /// <summary>graph.FieldUpdated.AddHandler&lt;TField&gt;(handler) and the like.</summary>
    public sealed class PXFieldEventCollection<TDelegate> where TDelegate : Delegate
    {
        private readonly PXGraph graph;
        internal readonly List<Tuple<Type, string, TDelegate>> Handlers = new List<Tuple<Type, string, TDelegate>>();
        internal PXFieldEventCollection(PXGraph graph) { this.graph = graph; }

        public void AddHandler<TField>(TDelegate handler) where TField : IBqlField => AddHandler(DacInfo.DacOfField(typeof(TField)), typeof(TField).Name, handler);
        public void AddHandler<TDac>(string field, TDelegate handler) where TDac : class, IBqlTable => AddHandler(typeof(TDac), field, handler);
        public void AddHandler(Type dac, string field, TDelegate handler) { Handlers.Add(Tuple.Create(dac, field, handler)); graph.Events.Reset(); }
        /// <summary>
        /// TField is ignored, so the delegate is removed from every field and DAC it was added for,
        /// where the framework removes it only for that field.
        /// </summary>
        public void RemoveHandler<TField>(TDelegate handler) where TField : IBqlField
        {
            Handlers.RemoveAll(h => h.Item3 == handler);
            graph.Events.Reset();
        }
    }

    // ---------------- graph extensions ----------------

    public abstract class PXGraphExtension
    {
        internal PXGraph OwnerGraph;
        public virtual void Initialize() { }
        internal static TExt Find<TExt>(PXGraph graph) where TExt : PXGraphExtension => graph?.GetExtension<TExt>();
    }

    public abstract class PXGraphExtension<TGraph> : PXGraphExtension where TGraph : PXGraph
    {
        public TGraph Base => (TGraph)OwnerGraph;
    }

    public abstract class PXGraphExtension<TExt, TGraph> : PXGraphExtension<TGraph> where TExt : PXGraphExtension where TGraph : PXGraph
    {
        public TExt Base1 => Find<TExt>(OwnerGraph);
    }

    public abstract class PXGraphExtension<TExt1, TExt, TGraph> : PXGraphExtension<TGraph>
        where TExt1 : PXGraphExtension where TExt : PXGraphExtension where TGraph : PXGraph
    {
        public TExt Base1 => Find<TExt>(OwnerGraph);
        public TExt1 Base2 => Find<TExt1>(OwnerGraph);
    }

    public abstract class PXGraphExtension<TExt2, TExt1, TExt, TGraph> : PXGraphExtension<TGraph>
        where TExt2 : PXGraphExtension where TExt1 : PXGraphExtension where TExt : PXGraphExtension where TGraph : PXGraph
    {
        public TExt Base1 => Find<TExt>(OwnerGraph);
        public TExt1 Base2 => Find<TExt1>(OwnerGraph);
        public TExt2 Base3 => Find<TExt2>(OwnerGraph);
    }

    public abstract class PXGraphExtension<TExt3, TExt2, TExt1, TExt, TGraph> : PXGraphExtension<TGraph>
        where TExt3 : PXGraphExtension where TExt2 : PXGraphExtension where TExt1 : PXGraphExtension where TExt : PXGraphExtension where TGraph : PXGraph
    {
        public TExt Base1 => Find<TExt>(OwnerGraph);
        public TExt1 Base2 => Find<TExt1>(OwnerGraph);
        public TExt2 Base3 => Find<TExt2>(OwnerGraph);
        public TExt3 Base4 => Find<TExt3>(OwnerGraph);
    }

    /// <summary>Finds and creates the extensions of a graph (lower before higher, IsActive honoured).</summary>
    internal static class GraphExtensionScan
    {
        private static readonly Type[] defs =
        {
            typeof(PXGraphExtension<>), typeof(PXGraphExtension<,>), typeof(PXGraphExtension<,,>),
            typeof(PXGraphExtension<,,,>), typeof(PXGraphExtension<,,,,>)
        };

        private static readonly Dictionary<Type, List<Type>> cache = new Dictionary<Type, List<Type>>();

        public static Type[] TypeArgs(Type ext)
        {
            for (Type b = ext.BaseType; b != null; b = b.BaseType)
                if (b.IsGenericType && defs.Contains(b.GetGenericTypeDefinition())) return b.GetGenericArguments();
            return null;
        }

        public static List<PXGraphExtension> Create(PXGraph graph)
        {
            List<Type> types;
            lock (cache)
            {
                if (!cache.TryGetValue(graph.GetType(), out types))
                {
                    types = Find(graph.GetType());
                    cache[graph.GetType()] = types;
                }
            }
            List<PXGraphExtension> list = new List<PXGraphExtension>();
            foreach (Type t in types)
            {
                PXGraphExtension ext = (PXGraphExtension)Activator.CreateInstance(t, true);
                ext.OwnerGraph = graph;
                list.Add(ext);
            }
            return list;
        }

        private static List<Type> Find(Type graphType)
        {
            List<Type> candidates = TypeScan.AllTypes()
                .Where(t => !t.IsAbstract && !t.ContainsGenericParameters && typeof(PXGraphExtension).IsAssignableFrom(t))
                .Where(t => { Type[] a = TypeArgs(t); return a != null && a[a.Length - 1].IsAssignableFrom(graphType); })
                .ToList();
            Dictionary<Type, int> level = new Dictionary<Type, int>();
            HashSet<Type> active = new HashSet<Type>();
            bool changed = true;
            while (changed)
            {
                changed = false;
                foreach (Type t in candidates)
                {
                    if (level.ContainsKey(t)) continue;
                    Type[] args = TypeArgs(t);
                    Type[] deps = args.Take(args.Length - 1).ToArray();
                    if (deps.Any(d => !level.ContainsKey(d) && candidates.Contains(d))) continue;
                    if (deps.Any(d => !candidates.Contains(d) || !active.Contains(d))) { level[t] = -1; changed = true; continue; }
                    level[t] = deps.Length == 0 ? 1 : deps.Max(d => level[d]) + 1;
                    if (IsActive(t)) active.Add(t);
                    changed = true;
                }
            }
            // Within a level: the host's own first, then extensions of a base screen before those of the screen
            // derived from it (so the derived screen's extension declares a member of the same name last, and wins).
            return active.OrderBy(t => level[t])
                .ThenBy(t => t.Assembly == typeof(PXGraph).Assembly ? 0 : 1)
                .ThenBy(t => Depth(TypeArgs(t).Last()))
                .ThenBy(t => t.FullName, StringComparer.Ordinal).ToList();
        }

        private static int Depth(Type t) => t.BaseType == null ? 0 : 1 + Depth(t.BaseType);

        private static bool IsActive(Type t)
        {
            MethodInfo m = t.GetMethod("IsActive", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
            return m == null || m.ReturnType != typeof(bool) || (bool)m.Invoke(null, null);
        }
    }

    /// <summary>Creates the public view and action fields of a graph or extension and binds delegates by name.</summary>
    internal static class GraphMembers
    {
        public static string LowerFirst(string s) => string.IsNullOrEmpty(s) ? s : char.ToLowerInvariant(s[0]) + s.Substring(1);

        public static void Create(PXGraph graph, object owner)
        {
            foreach (FieldInfo f in owner.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(f => f.MetadataToken))
            {
                if (typeof(PXSelectBase).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
                {
                    PXSelectBase view = f.GetValue(owner) as PXSelectBase;
                    if (view == null)
                    {
                        view = (PXSelectBase)Activator.CreateInstance(f.FieldType, graph);
                        f.SetValue(owner, view);
                    }
                    view.View.Name = f.Name;
                    if (f.GetCustomAttribute<PXVirtualDACAttribute>() != null) view.View.Cache.IsVirtual = true;
                    if (view.View.Delegate == null)
                    {
                        MethodInfo m = FindMethod(graph, null, f.Name, mi => typeof(IEnumerable).IsAssignableFrom(mi.ReturnType)
                            && !mi.GetParameters().Any(p => p.ParameterType == typeof(PXAdapter) || typeof(Delegate).IsAssignableFrom(p.ParameterType)), out object target);
                        if (m != null) view.View.SetDelegate(target, m);
                    }
                    graph.Views.Add(f.Name, view.View);
                }
                else if (typeof(PXAction).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
                {
                    PXAction action = f.GetValue(owner) as PXAction;
                    if (action == null)
                    {
                        action = (PXAction)Activator.CreateInstance(f.FieldType, graph, f.Name);
                        f.SetValue(owner, action);
                    }
                    action.Name = f.Name;
                    MethodInfo m = FindMethod(graph, owner, f.Name, mi =>
                    {
                        ParameterInfo[] ps = mi.GetParameters();
                        return ps.Length == 0 || (ps.Length == 1 && ps[0].ParameterType == typeof(PXAdapter));
                    }, out object target);
                    if (m != null) action.SetHandler(target, m);
                    graph.Actions.Add(f.Name, action);
                }
            }
        }

        /// <summary>A method named like the member with the other first-letter case: on the owner first (when given), then the highest extension down to the graph.</summary>
        private static MethodInfo FindMethod(PXGraph graph, object owner, string member, Func<MethodInfo, bool> fits, out object target)
        {
            List<object> order = new List<object>();
            if (owner != null) order.Add(owner);
            order.AddRange(graph.Extensions.AsEnumerable().Reverse().Cast<object>());
            order.Add(graph);
            foreach (object o in order)
            {
                foreach (MethodInfo m in o.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    if (m.Name == member || !string.Equals(m.Name, member, StringComparison.OrdinalIgnoreCase)) continue;
                    if (m.IsSpecialName || m.ContainsGenericParameters || !fits(m)) continue;
                    target = o;
                    return m;
                }
            }
            target = null;
            return null;
        }
    }

    /// <summary>Runs [PXOverride] chains (see the contract).</summary>
    public static class PXOverrideChain
    {
        public static object Invoke(object owner, string methodName, Type[] parameterTypes, object[] args, Func<object[], object> baseBody)
        {
            PXGraph graph = owner as PXGraph ?? (owner as PXGraphExtension)?.OwnerGraph;
            if (graph == null) return baseBody(args);
            parameterTypes = parameterTypes ?? Type.EmptyTypes;
            args = args ?? new object[0];
            int start = owner is PXGraphExtension ext ? graph.Extensions.IndexOf(ext) + 1 : 0;
            Func<object[], object> next = baseBody;
            for (int i = start; i < graph.Extensions.Count; i++)
            {
                PXGraphExtension e = graph.Extensions[i];
                foreach (MethodInfo m in e.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (m.Name != methodName || m.GetCustomAttribute<PXOverrideAttribute>() == null) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != parameterTypes.Length + 1 || !typeof(Delegate).IsAssignableFrom(ps[ps.Length - 1].ParameterType)) continue;
                    bool same = true;
                    for (int k = 0; k < parameterTypes.Length; k++) if (ps[k].ParameterType != parameterTypes[k]) same = false;
                    if (!same) continue;
                    Func<object[], object> inner = next;
                    Type delegateType = ps[ps.Length - 1].ParameterType;
                    MethodInfo method = m;
                    object target = e;
                    next = a =>
                    {
                        object[] full = new object[a.Length + 1];
                        Array.Copy(a, full, a.Length);
                        full[a.Length] = DelegateFactory.Make(delegateType, inner);
                        return Reflect.Invoke(method, target, full);
                    };
                }
            }
            return next(args);
        }
    }

    internal static class Reflect
    {
        public static object Invoke(MethodInfo m, object target, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }

    /// <summary>Builds a delegate of any declared type that runs a Func&lt;object[], object&gt;.</summary>
    internal static class DelegateFactory
    {
        private static readonly Dictionary<Type, Func<Func<object[], object>, Delegate>> makers = new Dictionary<Type, Func<Func<object[], object>, Delegate>>();

        public static Delegate Make(Type delegateType, Func<object[], object> body)
        {
            Func<Func<object[], object>, Delegate> maker;
            lock (makers)
            {
                if (!makers.TryGetValue(delegateType, out maker))
                {
                    maker = Build(delegateType);
                    makers[delegateType] = maker;
                }
            }
            return maker(body);
        }

        private static Func<Func<object[], object>, Delegate> Build(Type delegateType)
        {
            MethodInfo invoke = delegateType.GetMethod("Invoke");
            ParameterExpression f = Expression.Parameter(typeof(Func<object[], object>), "f");
            ParameterExpression[] ps = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            Expression call = Expression.Invoke(f, Expression.NewArrayInit(typeof(object), ps.Select(p => (Expression)Expression.Convert(p, typeof(object)))));
            Expression body = invoke.ReturnType == typeof(void)
                ? (Expression)Expression.Block(typeof(void), call)
                : Expression.Convert(call, invoke.ReturnType);
            LambdaExpression inner = Expression.Lambda(delegateType, body, ps);
            Expression<Func<Func<object[], object>, Delegate>> outer = Expression.Lambda<Func<Func<object[], object>, Delegate>>(Expression.Convert(inner, typeof(Delegate)), f);
            return outer.Compile();
        }
    }

    // ---------------- events ----------------

    /// <summary>Finds the handlers of an event (named DAC_Field_Event and _(Events.X&lt;&gt;) on the graph and its extensions) and chains them.</summary>
    internal sealed class EventHub
    {
        private readonly PXGraph graph;
        private readonly Dictionary<string, Chain> chains = new Dictionary<string, Chain>();
        internal delegate void Chain(PXCache cache, PXEventArgsBase args, Action<PXCache, PXEventArgsBase> bottom);
        private static readonly Dictionary<Type, List<MethodInfo>> methodCache = new Dictionary<Type, List<MethodInfo>>();

        public EventHub(PXGraph graph) { this.graph = graph; }

        public void Reset() { lock (chains) chains.Clear(); }

        /// <summary>Raises an event; bottom runs first (attribute level), then handlers by the wrapping rules.</summary>
        public void Raise(string eventName, PXCache cache, string field, PXEventArgsBase args, Action<PXCache, PXEventArgsBase> bottom = null)
        {
            Type dac = cache.GetItemType();
            DacField df = field == null ? null : cache.Info.Field(field);
            string fieldName = df?.Name ?? field;
            string key = eventName + "|" + dac.FullName + "|" + fieldName;
            Chain chain;
            lock (chains)
            {
                if (!chains.TryGetValue(key, out chain))
                {
                    chain = Build(eventName, dac, fieldName);
                    chains[key] = chain;
                }
            }
            chain(cache, args, bottom);
        }

        private Chain Build(string eventName, Type dac, string field)
        {
            // The bottom (attribute-level) action is the innermost link, and each plain handler
            // runs only after the links below it. So here the attribute level always runs first,
            // for every event. In the framework, for the -ing events such as FieldDefaulting,
            // FieldVerifying and RowInserting, graph handlers run before the attribute handlers
            // and can cancel them through e.Cancel. Here, setting Cancel doesn't stop the bottom,
            // because it has already run.
            Chain chain = (c, a, b) => b?.Invoke(c, a);
            string named = field == null ? dac.Name + "_" + eventName : dac.Name + "_" + field + "_" + eventName;
            foreach (object owner in graph.Owners())
            {
                foreach (MethodInfo m in Candidates(owner.GetType()))
                {
                    ParameterInfo[] ps = m.GetParameters();
                    bool generic = m.Name == "_";
                    if (generic)
                    {
                        if (!MatchesGeneric(ps[0].ParameterType, eventName, dac, field)) continue;
                    }
                    else if (!string.Equals(m.Name, named, StringComparison.OrdinalIgnoreCase)) continue;
                    chain = Wrap(chain, owner, m, generic);
                }
            }
            chain = AddRuntime(chain, eventName, dac, field);
            return chain;
        }

        private static bool MatchesGeneric(Type argType, string eventName, Type dac, string field)
        {
            if (!argType.IsGenericType || argType.DeclaringType != typeof(Events)) return false;
            string name = argType.Name.Substring(0, argType.Name.IndexOf('`'));
            if (name != eventName) return false;
            Type[] a = argType.GetGenericArguments();
            if (!a[0].IsAssignableFrom(dac)) return false;
            if (field == null) return a.Length == 1;
            return a.Length == 2 && string.Equals(a[1].Name, field, StringComparison.OrdinalIgnoreCase);
        }

        private static List<MethodInfo> Candidates(Type t)
        {
            lock (methodCache)
            {
                if (methodCache.TryGetValue(t, out List<MethodInfo> list)) return list;
                list = new List<MethodInfo>();
                HashSet<string> seen = new HashSet<string>();
                for (Type x = t; x != null && x != typeof(object); x = x.BaseType)
                {
                    foreach (MethodInfo m in x.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    {
                        ParameterInfo[] ps = m.GetParameters();
                        if (ps.Length < 1 || ps.Length > 3 || m.ContainsGenericParameters) continue;
                        bool classic = ps.Length >= 2 && ps[0].ParameterType == typeof(PXCache) && typeof(PXEventArgsBase).IsAssignableFrom(ps[1].ParameterType);
                        bool generic = m.Name == "_" && ps[0].ParameterType.DeclaringType == typeof(Events) && ps.Length <= 2;
                        if (!classic && !generic) continue;
                        string sig = m.Name + "(" + string.Join(",", ps.Select(p => p.ParameterType.FullName)) + ")";
                        if (!seen.Add(sig)) continue;
                        list.Insert(0, m);
                    }
                }
                methodCache[t] = list;
                return list;
            }
        }

        private static Chain Wrap(Chain prev, object owner, MethodInfo m, bool generic)
        {
            ParameterInfo[] ps = m.GetParameters();
            int argCount = generic ? 1 : 2;
            bool wraps = ps.Length == argCount + 1;
            Type argsType = generic ? ps[0].ParameterType : null;
            if (!wraps)
            {
                return (c, a, b) =>
                {
                    prev(c, a, b);
                    if (generic) Reflect.Invoke(m, owner, new[] { Activator.CreateInstance(argsType, c, a) });
                    else Reflect.Invoke(m, owner, new object[] { c, a });
                };
            }
            Type delegateType = ps[ps.Length - 1].ParameterType;
            return (c, a, b) =>
            {
                Delegate baseDelegate = EventDelegates.Make(delegateType, (x, y) => prev(x, y, b));
                if (generic) Reflect.Invoke(m, owner, new[] { Activator.CreateInstance(argsType, c, a), baseDelegate });
                else Reflect.Invoke(m, owner, new object[] { c, a, baseDelegate });
            };
        }

        private Chain AddRuntime(Chain chain, string eventName, Type dac, string field)
        {
            List<Delegate> extra = new List<Delegate>();
            object collection = typeof(PXGraph).GetProperty(eventName)?.GetValue(graph);
            if (collection == null) return chain;
            if (field == null)
            {
                IEnumerable list = (IEnumerable)collection.GetType().GetField("Handlers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(collection);
                foreach (object o in list)
                {
                    Type key = (Type)o.GetType().GetProperty("Key").GetValue(o);
                    if (key.IsAssignableFrom(dac)) extra.Add((Delegate)o.GetType().GetProperty("Value").GetValue(o));
                }
            }
            else
            {
                IEnumerable list = (IEnumerable)collection.GetType().GetField("Handlers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(collection);
                foreach (object o in list)
                {
                    Type key = (Type)o.GetType().GetProperty("Item1").GetValue(o);
                    string f = (string)o.GetType().GetProperty("Item2").GetValue(o);
                    if (key.IsAssignableFrom(dac) && string.Equals(f, field, StringComparison.OrdinalIgnoreCase))
                        extra.Add((Delegate)o.GetType().GetProperty("Item3").GetValue(o));
                }
            }
            foreach (Delegate d in extra)
            {
                Chain prev = chain;
                Delegate h = d;
                chain = (c, a, b) => { prev(c, a, b); Reflect.Invoke(h.Method, h.Target, new object[] { c, a }); };
            }
            return chain;
        }
    }

    /// <summary>Base delegates (PXFieldDefaulting etc.) over a chain.</summary>
    internal static class EventDelegates
    {
        private sealed class Thunk<TArgs> where TArgs : PXEventArgsBase
        {
            public Action<PXCache, PXEventArgsBase> Next;
            public void Run(PXCache cache, TArgs e) => Next(cache, e);
        }

        public static Delegate Make(Type delegateType, Action<PXCache, PXEventArgsBase> next)
        {
            Type argsType = delegateType.GetMethod("Invoke").GetParameters()[1].ParameterType;
            Type thunkType = typeof(Thunk<>).MakeGenericType(argsType);
            object thunk = Activator.CreateInstance(thunkType);
            thunkType.GetField("Next").SetValue(thunk, next);
            return Delegate.CreateDelegate(delegateType, thunk, thunkType.GetMethod("Run"));
        }
    }
}
