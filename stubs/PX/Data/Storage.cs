// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: stored rows, query execution, saving.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PX.Data
{
    /// <summary>Saved rows per DAC type (copies keyed by the key fields), identity counters, notes.</summary>
    public static class PXDatabase
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<Type, List<object>> tables = new Dictionary<Type, List<object>>();
        private static readonly Dictionary<Type, long> identities = new Dictionary<Type, long>();
        internal static readonly Dictionary<Guid, string> Notes = new Dictionary<Guid, string>();

        internal static List<object> Rows(Type t)
        {
            lock (sync) return tables.TryGetValue(t, out List<object> l) ? l.ToList() : new List<object>();
        }

        internal static object Find(Type t, object row, DacInfo info)
        {
            if (info.Keys.Count == 0) return null;
            string key = PXCacheKey(info, row);
            lock (sync)
            {
                if (!tables.TryGetValue(t, out List<object> l)) return null;
                return l.FirstOrDefault(r => PXCacheKey(info, r) == key);
            }
        }

        private static string PXCacheKey(DacInfo info, object row) => string.Join("\u0001", info.Keys.Select(k => PXCache.NormKey(k.Get(row))));

        /// <summary>Stores a copy (replacing the row with the same keys).</summary>
        internal static void Store(object row, object oldKeysRow = null)
        {
            DacInfo info = DacInfo.Of(row.GetType());
            object copy = info.Copy(row);
            lock (sync)
            {
                if (!tables.TryGetValue(row.GetType(), out List<object> l)) tables[row.GetType()] = l = new List<object>();
                if (info.Keys.Count > 0)
                {
                    string key = PXCacheKey(info, oldKeysRow ?? row);
                    int i = l.FindIndex(r => PXCacheKey(info, r) == key);
                    if (i < 0 && oldKeysRow != null) { key = PXCacheKey(info, row); i = l.FindIndex(r => PXCacheKey(info, r) == key); }
                    if (i >= 0) { l[i] = copy; return; }
                }
                l.Add(copy);
                DacField id = info.Identity;
                if (id != null && id.Get(copy) != null)
                {
                    long v = Convert.ToInt64(id.Get(copy));
                    identities.TryGetValue(row.GetType(), out long cur);
                    if (v > cur) identities[row.GetType()] = v;
                }
            }
        }

        internal static void Remove(object row)
        {
            DacInfo info = DacInfo.Of(row.GetType());
            string key = PXCacheKey(info, row);
            lock (sync)
            {
                if (tables.TryGetValue(row.GetType(), out List<object> l)) l.RemoveAll(r => PXCacheKey(info, r) == key);
            }
        }

        /// <summary>The tables' row lists, so that a refused save can be undone (a stored row is replaced, never changed).</summary>
        internal static Dictionary<Type, List<object>> Snapshot()
        {
            lock (sync) return tables.ToDictionary(t => t.Key, t => t.Value.ToList());
        }

        internal static void Restore(Dictionary<Type, List<object>> snapshot)
        {
            lock (sync)
            {
                tables.Clear();
                foreach (KeyValuePair<Type, List<object>> t in snapshot) tables[t.Key] = t.Value;
            }
        }

        internal static long NextIdentity(Type t)
        {
            lock (sync)
            {
                identities.TryGetValue(t, out long cur);
                identities[t] = cur + 1;
                return cur + 1;
            }
        }

        internal static void Reset()
        {
            lock (sync)
            {
                tables.Clear();
                identities.Clear();
                Notes.Clear();
            }
        }

        private static bool Matches(object row, DacInfo info, IEnumerable<PXDataFieldParam> restricts)
        {
            foreach (PXDataFieldParam p in restricts)
            {
                DacField f = info.Field(p.Column);
                if (f == null) return false;
                object v = f.Get(row);
                if (p.Value == null ? v != null : !BqlEval.ValuesEqual(v, p.Value)) return false;
            }
            return true;
        }

        public static bool Delete<TTable>(params PXDataFieldRestrict[] pars) where TTable : IBqlTable
        {
            DacInfo info = DacInfo.Of(typeof(TTable));
            lock (sync)
            {
                if (!tables.TryGetValue(typeof(TTable), out List<object> l)) return false;
                return l.RemoveAll(r => Matches(r, info, pars)) > 0;
            }
        }

        public static bool Update<TTable>(params PXDataFieldParam[] pars) where TTable : IBqlTable
        {
            DacInfo info = DacInfo.Of(typeof(TTable));
            List<PXDataFieldParam> restricts = pars.Where(p => p is PXDataFieldRestrict).ToList();
            List<PXDataFieldParam> assigns = pars.Where(p => p is PXDataFieldAssign).ToList();
            bool any = false;
            lock (sync)
            {
                if (!tables.TryGetValue(typeof(TTable), out List<object> l)) return false;
                for (int i = 0; i < l.Count; i++)
                {
                    if (!Matches(l[i], info, restricts)) continue;
                    object copy = info.Copy(l[i]);
                    // A column that names no field of the table is skipped here, whereas the real
                    // framework writes the column to the database, and an unknown column there
                    // fails the statement.
                    foreach (PXDataFieldParam a in assigns) info.Field(a.Column)?.Set(copy, a.Value);
                    l[i] = copy;
                    any = true;
                }
            }
            return any;
        }

        public static bool Insert<TTable>(params PXDataFieldAssign[] pars) where TTable : IBqlTable, new()
        {
            DacInfo info = DacInfo.Of(typeof(TTable));
            TTable row = new TTable();
            foreach (PXDataFieldAssign a in pars) info.Field(a.Column)?.Set(row, a.Value);
            DacField id = info.Identity;
            if (id != null && id.Get(row) == null) id.Set(row, NextIdentity(typeof(TTable)));
            // A row whose keys match a stored row replaces that row here, whereas a real insert
            // with a duplicate primary key fails in the database.
            Store(row);
            // Insert always reports success in this stub, unlike the real call, which reports
            // whether the database inserted a row.
            return true;
        }
    }

    /// <summary>Runs a query over the graph's merged rows.</summary>
    internal static class BqlQuery
    {
        /// <summary>Runs the query over the graph's rows of its main table, or over the given main rows only.</summary>
        public static List<object> Run(PXGraph graph, QueryDef q, object[] parameters, Dictionary<Type, object> currents = null, List<object> mainRows = null)
        {
            BqlContext ctx = new BqlContext { Graph = graph, Parameters = parameters ?? new object[0], Currents = currents };
            List<int> joinOffsets = new List<int>();
            int offset = 0;
            foreach (JoinDef j in q.Joins) { joinOffsets.Add(offset); offset += ParamCount(j.On); }
            List<int> whereOffsets = new List<int>();
            foreach (Type w in q.Wheres) { whereOffsets.Add(offset); offset += ParamCount(w); }

            List<List<object>> combos = (mainRows ?? graph.Caches[q.Main].SelectRows()).Select(r => new List<object> { r }).ToList();
            for (int k = 0; k < q.Joins.Count; k++)
            {
                JoinDef j = q.Joins[k];
                List<object> candidates = graph.Caches[j.Table].SelectRows();
                List<List<object>> next = new List<List<object>>();
                foreach (List<object> combo in combos)
                {
                    bool found = false;
                    foreach (object c in candidates)
                    {
                        ctx.Rows = combo.Concat(new[] { c }).ToList();
                        ctx.ParamIndex = joinOffsets[k];
                        if (BqlEval.Cond(j.On, ctx)) { next.Add(ctx.Rows); found = true; }
                    }
                    if (!found && j.Left) next.Add(combo.Concat(new object[] { null }).ToList());
                }
                combos = next;
            }
            List<List<object>> result = new List<List<object>>();
            foreach (List<object> combo in combos)
            {
                ctx.Rows = combo;
                bool ok = true;
                for (int w = 0; w < q.Wheres.Count; w++)
                {
                    ctx.ParamIndex = whereOffsets[w];
                    if (!BqlEval.Cond(q.Wheres[w], ctx)) ok = false;
                }
                if (ok) result.Add(combo);
            }
            if (q.Order.Count > 0)
            {
                result.Sort((a, b) =>
                {
                    foreach (KeyValuePair<Type, bool> o in q.Order)
                    {
                        BqlContext ca = new BqlContext { Graph = graph, Rows = a, Currents = currents };
                        BqlContext cb = new BqlContext { Graph = graph, Rows = b, Currents = currents };
                        object va = ca.FieldValue(o.Key), vb = cb.FieldValue(o.Key);
                        int c = va == null ? (vb == null ? 0 : -1) : (vb == null ? 1 : BqlEval.CompareValues(va, vb) ?? 0);
                        if (c != 0) return o.Value ? -c : c;
                    }
                    return 0;
                });
            }
            Type[] tables = q.Tables;
            if (tables.Length == 1) return result.Select(c => c[0]).ToList();
            Type resultType = PXResult.ResultType(tables);
            return result.Select(c => Activator.CreateInstance(resultType, c.ToArray())).ToList();
        }

        /// <summary>Number of positional parameters a condition takes (Required, Optional, P.As*, field.Required).</summary>
        public static int ParamCount(Type t)
        {
            if (t == null) return 0;
            if (t.IsGenericType)
            {
                Type def = t.GetGenericTypeDefinition();
                if (def == typeof(Required<>) || def == typeof(Optional<>) || def == typeof(Optional2<>)) return 1;
                if (t.DeclaringType != null && t.DeclaringType.IsGenericType && (t.Name == "Required" || t.Name == "AsOptional") &&
                    t.DeclaringType.GetGenericTypeDefinition() == typeof(PX.Data.BQL.BqlField<,>)) return 1;
            }
            if (t.DeclaringType == typeof(PX.Data.BQL.P)) return 1;
            if (!t.IsGenericType) return 0;
            int n = 0;
            foreach (Type a in t.GetGenericArguments()) n += ParamCount(a);
            return n;
        }
    }

    /// <summary>Field pairs of a parent select: Parent.x = Current&lt;Child.y&gt;.</summary>
    internal static class BqlLinksOf
    {
        public static List<KeyValuePair<Type, Type>> ParentLinks(Type select)
        {
            List<KeyValuePair<Type, Type>> list = new List<KeyValuePair<Type, Type>>();
            Walk(select, list);
            return list;
        }

        private static void Walk(Type t, List<KeyValuePair<Type, Type>> list)
        {
            if (t == null || !t.IsGenericType) return;
            Type[] a = t.GetGenericArguments();
            Type def = t.GetGenericTypeDefinition();
            bool opComp = def == typeof(Where<,>) || def == typeof(Where<,,>) || def == typeof(And<,>) || def == typeof(And<,,>) ||
                          def == typeof(On<,>) || def == typeof(On<,,>);
            if (opComp && a[1].IsGenericType && a[1].GetGenericTypeDefinition() == typeof(Equal<>))
            {
                Type value = a[1].GetGenericArguments()[0];
                if (BqlEval.IsField(a[0]) && value.IsGenericType && value.GetGenericTypeDefinition() == typeof(Current<>))
                    list.Add(new KeyValuePair<Type, Type>(a[0], value.GetGenericArguments()[0]));
            }
            foreach (Type x in a) Walk(x, list);
        }
    }

    /// <summary>Saving a graph: deletions (children first, cascading through PXParent), then inserts and updates (parents first).</summary>
    internal static class PXPersister
    {
        private static readonly ConditionalWeakTable<object, object> parents = new ConditionalWeakTable<object, object>();

        public static void RememberParent(object child, object parent)
        {
            parents.Remove(child);
            parents.Add(child, parent);
        }

        [ThreadStatic] private static Dictionary<string, object> keyMap;

        public static void Persist(PXGraph graph)
        {
            List<PXCache> caches = graph.Caches.Values.Where(c => c.IsPersistable && c.GetItemType() != typeof(AccessInfo)).ToList();
            foreach (PXCache c in caches.ToList())
                foreach (KeyValuePair<object, PXEntryStatus> kv in c.Changed().Where(x => x.Value == PXEntryStatus.Deleted))
                    Cascade(graph, c, kv.Key, 0);
            caches = graph.Caches.Values.Where(c => c.IsPersistable && c.GetItemType() != typeof(AccessInfo) && c.Changed().Count > 0).ToList();
            caches = Order(caches);
            Dictionary<string, object> outerMap = keyMap;
            keyMap = new Dictionary<string, object>();
            Dictionary<PXCache, List<object>> saved = new Dictionary<PXCache, List<object>>();
            Dictionary<PXCache, List<object>> removed = new Dictionary<PXCache, List<object>>();
            List<Tuple<PXCache, object, PXDBOperation>> done = new List<Tuple<PXCache, object, PXDBOperation>>();
            Dictionary<Type, List<object>> stored = PXDatabase.Snapshot();
            try
            {
                foreach (PXCache c in Enumerable.Reverse(caches))
                {
                    removed[c] = new List<object>();
                    foreach (KeyValuePair<object, PXEntryStatus> kv in c.Changed().Where(x => x.Value == PXEntryStatus.Deleted))
                    {
                        PersistRow(c, kv.Key, PXDBOperation.Delete);
                        removed[c].Add(kv.Key);
                        done.Add(Tuple.Create(c, kv.Key, PXDBOperation.Delete));
                    }
                }
                foreach (PXCache c in caches)
                {
                    saved[c] = new List<object>();
                    foreach (KeyValuePair<object, PXEntryStatus> kv in c.Changed().Where(x => x.Value != PXEntryStatus.Deleted))
                    {
                        PXDBOperation op = kv.Value == PXEntryStatus.Inserted ? PXDBOperation.Insert : PXDBOperation.Update;
                        PersistRow(c, kv.Key, op);
                        saved[c].Add(kv.Key);
                        done.Add(Tuple.Create(c, kv.Key, op));
                    }
                }
            }
            catch
            {
                PXDatabase.Restore(stored);
                throw;
            }
            finally
            {
                keyMap = outerMap;
            }
            foreach (PXCache c in caches)
                c.AfterSave(saved.TryGetValue(c, out List<object> s) ? s : new List<object>(), removed.TryGetValue(c, out List<object> r) ? r : new List<object>());
            foreach (Tuple<PXCache, object, PXDBOperation> d in done) Completed(d.Item1, d.Item2, d.Item3);
            foreach (PXCache c in graph.Caches.Values) c.IsDirty = false;
        }

        public static void Completed(PXCache c, object row, PXDBOperation op) =>
            c.Graph.Events.Raise("RowPersisted", c, null, new PXRowPersistedEventArgs(row, op, PXTranStatus.Completed, null));

        private static List<PXCache> Order(List<PXCache> caches)
        {
            List<PXCache> result = new List<PXCache>();
            HashSet<PXCache> visiting = new HashSet<PXCache>();
            void Visit(PXCache c)
            {
                if (result.Contains(c) || visiting.Contains(c)) return;
                visiting.Add(c);
                foreach (Type p in ParentTypes(c.Info))
                    foreach (PXCache pc in caches.Where(x => x != c && x.GetItemType() == p)) Visit(pc);
                result.Add(c);
            }
            foreach (PXCache c in caches) Visit(c);
            return result;
        }

        private static IEnumerable<Type> ParentTypes(DacInfo info)
        {
            foreach (DacField f in info.Fields)
            {
                foreach (PXParentAttribute p in f.Attributes.OfType<PXParentAttribute>()) yield return p.ParentType;
                foreach (PXDBDefaultAttribute d in f.Attributes.OfType<PXDBDefaultAttribute>()) yield return DacInfo.DacOfField(d.SourceType);
            }
        }

        private static readonly Dictionary<Type, List<Type>> childTypes = new Dictionary<Type, List<Type>>();

        private static List<Type> ChildTypes(Type parent)
        {
            lock (childTypes)
            {
                if (childTypes.TryGetValue(parent, out List<Type> l)) return l;
                l = TypeScan.AllTypes().Where(t => typeof(IBqlTable).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters)
                    .Where(t => DacInfo.Of(t).Fields.SelectMany(f => f.Attributes.OfType<PXParentAttribute>())
                        .Any(p => !p.LeaveChildren && SafeParentType(p) == parent)).ToList();
                childTypes[parent] = l;
                return l;
            }
        }

        private static Type SafeParentType(PXParentAttribute p)
        {
            try { return p.ParentType; } catch (Exception) { return null; }
        }

        /// <summary>Deletes the children (PXParent) of a deleted row, recursively.</summary>
        private static void Cascade(PXGraph graph, PXCache cache, object row, int depth)
        {
            if (depth > 10) return;
            Type parentType = cache.GetItemType();
            foreach (Type childType in ChildTypes(parentType))
            {
                PXCache cc = graph.Caches[childType];
                List<PXParentAttribute> links = cc.Info.Fields.SelectMany(f => f.Attributes.OfType<PXParentAttribute>())
                    .Where(p => !p.LeaveChildren && SafeParentType(p) == parentType).ToList();
                foreach (object child in cc.SelectRows())
                {
                    if (!links.Any(p => IsChildOf(graph, child, p, row))) continue;
                    if (cc.Delete(child) != null) Cascade(graph, cc, child, depth + 1);
                }
            }
        }

        /// <summary>Whether the parent select of the child, joins included, finds this parent row.</summary>
        private static bool IsChildOf(PXGraph graph, object child, PXParentAttribute p, object parent) =>
            BqlQuery.Run(graph, BqlCommand.DefOf(p.ParentSelect), new object[0],
                new Dictionary<Type, object> { { child.GetType(), child } }, new List<object> { parent }).Count > 0;

        /// <summary>Writes one row: re-keys from parents, checks defaults, gives identities and audit values, stores, raises events.</summary>
        public static void PersistRow(PXCache c, object row, PXDBOperation op)
        {
            DacInfo info = c.Info;
            PXGraph graph = c.Graph;
            if (op == PXDBOperation.Delete)
            {
                PXRowPersistingEventArgs ed = new PXRowPersistingEventArgs(op, row);
                graph.Events.Raise("RowPersisting", c, null, ed);
                if (ed.Cancel) return;
                PXDatabase.Remove(row);
                graph.Events.Raise("RowPersisted", c, null, new PXRowPersistedEventArgs(row, op, PXTranStatus.Open, null));
                return;
            }
            object before = info.Copy(row);
            ReKey(c, row);
            PXRowPersistingEventArgs ep = new PXRowPersistingEventArgs(op, row);
            graph.Events.Raise("RowPersisting", c, null, ep);
            if (ep.Cancel) return;
            foreach (DacField f in info.Fields.Where(x => x.IsDBField))
            {
                PXDefaultAttribute d = f.Attr<PXDefaultAttribute>();
                if (d == null || d is PXUnboundDefaultAttribute || d.PersistingCheck == PXPersistingCheck.Nothing || f.IsIdentity) continue;
                object v = f.Get(row);
                if (v == null || (d.PersistingCheck == PXPersistingCheck.NullOrBlank && v is string s && s.Trim().Length == 0))
                {
                    string display = f.Attr<PXUIFieldAttribute>()?.DisplayName ?? f.Name;
                    string message = "'" + display + "' cannot be empty.";
                    c.SetFieldMessage(row, f.Name, PXErrorLevel.Error, message);
                    throw new PXRowPersistingException(f.Name, null, message);
                }
            }
            DacField id = info.Identity;
            if (id != null)
            {
                object v = id.Get(row);
                if (v == null || Convert.ToInt64(v) <= 0) id.Set(row, PXDatabase.NextIdentity(row.GetType()));
            }
            DateTime now = PXHost.Now;
            foreach (DacField f in info.Fields)
            {
                foreach (Attribute a in f.Attributes)
                {
                    if (op == PXDBOperation.Insert && a is PXDBCreatedByIDAttribute) f.Set(row, PXHost.UserID);
                    else if (op == PXDBOperation.Insert && a is PXDBCreatedDateTimeAttribute) f.Set(row, now);
                    else if (op == PXDBOperation.Insert && a is PXDBCreatedByScreenIDAttribute) f.Set(row, "00000000");
                    else if (a is PXDBLastModifiedByIDAttribute) f.Set(row, PXHost.UserID);
                    else if (a is PXDBLastModifiedDateTimeAttribute) f.Set(row, now);
                    else if (a is PXDBLastModifiedByScreenIDAttribute) f.Set(row, "00000000");
                    else if (a is PXDBTimestampAttribute) f.Set(row, BitConverter.GetBytes(now.Ticks));
                    else if (a is PXNoteAttribute && f.Get(row) == null) f.Set(row, Guid.NewGuid());
                }
            }
            PXDatabase.Store(row, op == PXDBOperation.Update ? before : null);
            if (keyMap != null)
            {
                foreach (DacField f in info.Fields)
                {
                    object o = f.Get(before), n = f.Get(row);
                    if (o != null && n != null && !BqlEval.ValuesEqual(o, n))
                        keyMap[row.GetType().FullName + "|" + f.Name.ToLowerInvariant() + "|" + PXCache.NormKey(o)] = n;
                }
            }
            graph.Events.Raise("RowPersisted", c, null, new PXRowPersistedEventArgs(row, op, PXTranStatus.Open, null));
        }

        /// <summary>PXDBDefault: a child field holding a parent's old key (identity placeholder, temporary number) takes the new one.</summary>
        private static void ReKey(PXCache c, object row)
        {
            foreach (DacField f in c.Info.Fields)
            {
                foreach (PXDBDefaultAttribute d in f.Attributes.OfType<PXDBDefaultAttribute>())
                {
                    Type source = DacInfo.DacOfField(d.SourceType);
                    object v = f.Get(row);
                    if (v != null && keyMap != null &&
                        keyMap.TryGetValue(source.FullName + "|" + d.SourceType.Name.ToLowerInvariant() + "|" + PXCache.NormKey(v), out object n))
                    {
                        f.Set(row, PXCache.ConvertValue(n, f));
                        break;
                    }
                    if (parents.TryGetValue(row, out object parent) && source.IsInstanceOfType(parent))
                    {
                        object pv = DacInfo.Of(parent.GetType()).Field(d.SourceType.Name)?.Get(parent);
                        if (pv != null && (v == null || Convert.ToString(v).StartsWith("-"))) { f.Set(row, PXCache.ConvertValue(pv, f)); break; }
                    }
                    if (v == null && c.Graph.Caches.ContainsKey(source) && c.Graph.Caches[source].Current != null)
                    {
                        object pv = c.Graph.Caches[source].GetValue(c.Graph.Caches[source].Current, d.SourceType.Name);
                        if (pv != null) { f.Set(row, PXCache.ConvertValue(pv, f)); break; }
                    }
                }
            }
        }
    }
}
