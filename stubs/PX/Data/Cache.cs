// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: caches (working rows of a graph over the stored rows).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PX.Data
{
    /// <summary>The working rows of one DAC in one graph.</summary>
    public abstract class PXCache
    {
        private readonly List<object> items = new List<object>();
        private readonly Dictionary<object, PXEntryStatus> status = new Dictionary<object, PXEntryStatus>(ReferenceEqualityComparer.Instance);
        private readonly Dictionary<string, object> byKey = new Dictionary<string, object>();
        private readonly ConditionalWeakTable<object, Dictionary<string, (PXErrorLevel Level, string Message)>> messages =
            new ConditionalWeakTable<object, Dictionary<string, (PXErrorLevel Level, string Message)>>();
        private readonly HashSet<object> filterRows = new HashSet<object>(ReferenceEqualityComparer.Instance);
        private readonly Type itemType;
        private bool dirty;
        private int placeholder = int.MinValue;
        private object current;

        internal PXCache(PXGraph graph, Type itemType)
        {
            Graph = graph;
            this.itemType = itemType;
            Info = DacInfo.Of(itemType);
        }

        internal DacInfo Info { get; }
        internal bool IsVirtual { get; set; }
        internal bool IsPersistable => !IsVirtual && Info.Fields.Any(f => f.IsDBField);

        public PXGraph Graph { get; }
        public Type GetItemType() => itemType;
        public string DisplayName => itemType.GetCustomAttributes(typeof(PXCacheNameAttribute), true).OfType<PXCacheNameAttribute>().FirstOrDefault()?.Name ?? itemType.Name;

        /// <summary>Field names (extension fields included).</summary>
        public List<string> Fields => Info.Fields.Select(f => f.Name).ToList();
        public List<string> Keys => Info.Keys.Select(f => f.Name).ToList();
        public List<Type> BqlKeys => Info.Keys.Select(k => FieldClass(k)).Where(t => t != null).ToList();

        public virtual object Current
        {
            get
            {
                if (current == null && IsFilter && !creatingFilter)
                {
                    creatingFilter = true;
                    try
                    {
                        object row = Insert(CreateInstance());
                        MarkFilterRow(row);
                        current = row;
                    }
                    finally { creatingFilter = false; }
                }
                return current;
            }
            set => current = value;
        }

        /// <summary>A filter cache (PXFilter): Current is never null, its row is never saved.</summary>
        internal bool IsFilter { get; set; }
        private bool creatingFilter;

        public bool IsDirty
        {
            get => dirty || Changed().Count > 0;
            set => dirty = value;
        }

        public bool IsInsertedUpdatedDeleted => status.Values.Any(s => s == PXEntryStatus.Inserted || s == PXEntryStatus.Updated || s == PXEntryStatus.Deleted);
        public bool AllowInsert { get; set; } = true;
        public bool AllowUpdate { get; set; } = true;
        public bool AllowDelete { get; set; } = true;
        public bool AllowSelect { get; set; } = true;

        public IEnumerable<object> Inserted => WithStatus(PXEntryStatus.Inserted);
        public IEnumerable<object> Updated => WithStatus(PXEntryStatus.Updated);
        public IEnumerable<object> Deleted => WithStatus(PXEntryStatus.Deleted);
        public IEnumerable<object> Cached => items.Where(i => status[i] != PXEntryStatus.InsertedDeleted).ToList();

        private List<object> WithStatus(PXEntryStatus s) => items.Where(i => status[i] == s).ToList();

        public PXEntryStatus GetStatus(object item)
        {
            object located = Locate(item);
            return located != null && status.TryGetValue(located, out PXEntryStatus s) ? s : PXEntryStatus.Notchanged;
        }

        public void SetStatus(object item, PXEntryStatus s)
        {
            object located = Locate(item);
            if (located == null) { Add(item, s); return; }
            status[located] = s;
        }

        public object CreateInstance() => Activator.CreateInstance(itemType);
        public object CreateCopy(object item) => Info.Copy(item);
        public void RestoreCopy(object item, object copy) => Info.CopyValues(copy, item);

        public TNode InitNewRow<TNode>(TNode item) where TNode : class
        {
            if (item == null) item = (TNode)CreateInstance();
            ApplyDefaults(item);
            return item;
        }

        // ---------------- locating ----------------

        internal string KeyOf(object row)
        {
            if (Info.Keys.Count == 0) return null;
            return string.Join("\u0001", Info.Keys.Select(k => NormKey(k.Get(row))));
        }

        internal static string NormKey(object v)
        {
            if (v == null) return "\0";
            if (v is string s) return s.TrimEnd().ToUpperInvariant();
            if (v is DateTime d) return d.ToString("o");
            return Convert.ToString(v, CultureInfo.InvariantCulture).ToUpperInvariant();
        }

        /// <summary>The cached instance of the row (same instance, or same keys).</summary>
        public virtual object Locate(object item)
        {
            if (item == null) return null;
            if (status.ContainsKey(item)) return item;
            if (!itemType.IsInstanceOfType(item)) return null;
            string key = KeyOf(item);
            return key != null && byKey.TryGetValue(key, out object found) ? found : null;
        }

        internal object LocateOrLoad(object item)
        {
            object located = Locate(item);
            if (located != null) return located;
            if (Info.Keys.Count == 0) return null;
            object stored = PXDatabase.Find(itemType, item, Info);
            if (stored == null) return null;
            object copy = Info.Copy(stored);
            ApplyUnboundDefaults(copy);
            Add(copy, PXEntryStatus.Notchanged);
            return copy;
        }

        private void Add(object row, PXEntryStatus s)
        {
            items.Add(row);
            status[row] = s;
            string key = KeyOf(row);
            if (key != null) byKey[key] = row;
        }

        private void RemoveItem(object row)
        {
            items.Remove(row);
            status.Remove(row);
            string key = KeyOf(row);
            if (key != null && byKey.TryGetValue(key, out object r) && ReferenceEquals(r, row)) byKey.Remove(key);
        }

        internal void Reindex()
        {
            byKey.Clear();
            foreach (object row in items)
            {
                string key = KeyOf(row);
                if (key != null && status[row] != PXEntryStatus.InsertedDeleted) byKey[key] = row;
            }
        }

        internal void Hold(object row)
        {
            if (row == null || Locate(row) != null) return;
            Add(row, PXEntryStatus.Held);
        }

        public void Remove(object row)
        {
            object located = Locate(row);
            if (located != null) RemoveItem(located);
            if (ReferenceEquals(current, located)) current = null;
        }

        /// <summary>Stored rows merged with this cache: cached instances replace stored ones, deleted are left out, inserted are added.</summary>
        internal List<object> SelectRows()
        {
            List<object> result = new List<object>();
            HashSet<object> taken = new HashSet<object>(ReferenceEqualityComparer.Instance);
            if (Info.Keys.Count > 0)
            {
                List<object> stored = PXDatabase.Rows(itemType);
                stored.Sort((a, b) => CompareKeys(a, b));
                foreach (object s in stored)
                {
                    string key = KeyOf(s);
                    if (byKey.TryGetValue(key, out object cached))
                    {
                        PXEntryStatus st = status[cached];
                        if (st == PXEntryStatus.Deleted || st == PXEntryStatus.InsertedDeleted) { taken.Add(cached); continue; }
                        result.Add(cached);
                        taken.Add(cached);
                    }
                    else
                    {
                        object copy = Info.Copy(s);
                        ApplyUnboundDefaults(copy);
                        Add(copy, PXEntryStatus.Notchanged);
                        result.Add(copy);
                        taken.Add(copy);
                    }
                }
            }
            else if (!IsVirtual)
            {
                foreach (object s in PXDatabase.Rows(itemType)) result.Add(Info.Copy(s));
            }
            foreach (object row in items.ToList())
            {
                if (taken.Contains(row)) continue;
                PXEntryStatus st = status[row];
                if (st == PXEntryStatus.Deleted || st == PXEntryStatus.InsertedDeleted) continue;
                if (st == PXEntryStatus.Inserted || st == PXEntryStatus.Held || Info.Keys.Count == 0 || IsVirtual) result.Add(row);
            }
            return result;
        }

        private int CompareKeys(object a, object b)
        {
            foreach (DacField k in Info.Keys)
            {
                int? c = BqlEval.CompareValues(k.Get(a), k.Get(b));
                if (c == null) continue;
                if (c != 0) return c.Value;
            }
            return 0;
        }

        // ---------------- fields ----------------

        internal DacField FieldOf(string name)
        {
            DacField f = Info.Field(name);
            return f;
        }

        internal static Type FieldClass(DacField f)
        {
            Type owner = f.ExtensionType ?? f.Property.DeclaringType;
            for (Type t = owner; t != null; t = t.BaseType)
            {
                Type nested = t.GetNestedType(GraphMembers.LowerFirst(f.Name)) ?? t.GetNestedTypes().FirstOrDefault(n => string.Equals(n.Name, f.Name, StringComparison.OrdinalIgnoreCase));
                if (nested != null) return nested;
            }
            return null;
        }

        /// <summary>The field's value; null for a row of another DAC.</summary>
        public object GetValue(object data, string fieldName) => data == null || !itemType.IsInstanceOfType(data) ? null : FieldOf(fieldName)?.Get(data);
        public object GetValue<TField>(object data) where TField : IBqlField => GetValue(data, typeof(TField).Name);
        /// <summary>
        /// Returns the plain field value with no FieldSelecting event, unlike the real PXCache,
        /// where GetValueExt runs FieldSelecting and can hand back a PXFieldState wrapping the
        /// value.
        /// </summary>
        public object GetValueExt(object data, string fieldName) => GetValue(data, fieldName);
        public object GetValueExt<TField>(object data) where TField : IBqlField => GetValue(data, typeof(TField).Name);
        public object GetValueOriginal<TField>(object data) where TField : IBqlField
        {
            object stored = data == null ? null : PXDatabase.Find(itemType, data, Info);
            return stored == null ? null : GetValue(stored, typeof(TField).Name);
        }

        /// <summary>
        /// Returns the plain field value, unlike the real PXCache, where GetStateExt returns a
        /// PXFieldState describing the field.
        /// </summary>
        public object GetStateExt(object data, string fieldName) => GetValue(data, fieldName);
        public object GetStateExt<TField>(object data) where TField : IBqlField => GetValue(data, typeof(TField).Name);

        /// <summary>Assigns without events.</summary>
        public void SetValue(object data, string fieldName, object value)
        {
            if (data == null) return;
            DacField f = itemType.IsInstanceOfType(data) ? FieldOf(fieldName) : DacInfo.Of(data.GetType()).Field(fieldName);
            f?.Set(data, value);
        }

        public void SetValue<TField>(object data, object value) where TField : IBqlField => SetValue(data, typeof(TField).Name, value);

        /// <summary>Assigns as the UI does: FieldUpdating, FieldVerifying, the value, FieldUpdated.</summary>
        public void SetValueExt(object data, string fieldName, object value)
        {
            if (data == null) return;
            if (!itemType.IsInstanceOfType(data))
            {
                if (data is IBqlTable) Graph.Caches[data.GetType()].SetValueExt(data, fieldName, value);
                return;
            }
            DacField f = FieldOf(fieldName);
            if (f == null) return;
            object newValue = ConvertValue(value, f);
            object old = f.Get(data);
            try
            {
                PXFieldUpdatingEventArgs eu = new PXFieldUpdatingEventArgs(data, newValue);
                Graph.Events.Raise("FieldUpdating", this, f.Name, eu);
                newValue = ConvertValue(eu.NewValue, f);
                PXFieldVerifyingEventArgs ev = new PXFieldVerifyingEventArgs(data, newValue, true);
                Graph.Events.Raise("FieldVerifying", this, f.Name, ev);
                if (ev.Cancel) return;
                newValue = ConvertValue(ev.NewValue, f);
            }
            catch (PXSetPropertyException ex)
            {
                SetFieldMessage(data, f.Name, ex.ErrorLevel, ex.Message);
                if (ex.ErrorLevel == PXErrorLevel.Error || ex.ErrorLevel == PXErrorLevel.RowError) return;
            }
            ClearFieldError(data, f.Name);
            f.Set(data, newValue);
            try { Graph.Events.Raise("FieldUpdated", this, f.Name, new PXFieldUpdatedEventArgs(data, old, true)); }
            catch (PXDialogRequiredException) { f.Set(data, old); throw; } // the value is typed again with the answer
            MarkUpdated(data);
        }

        public void SetValueExt<TField>(object data, object value) where TField : IBqlField => SetValueExt(data, typeof(TField).Name, value);

        /// <summary>Host-side: types a value (string converted), then updates the row as the UI does.</summary>
        internal static object ConvertValue(object value, DacField f)
        {
            try { return DacInfo.Convert(value, f.FieldType); }
            catch (Exception) { return value; }
        }

        public void SetDefaultExt(object data, string fieldName)
        {
            if (data == null) return;
            if (!itemType.IsInstanceOfType(data))
            {
                if (data is IBqlTable) Graph.Caches[data.GetType()].SetDefaultExt(data, fieldName);
                return;
            }
            DacField f = FieldOf(fieldName);
            if (f == null) return;
            object old = f.Get(data);
            object value = RaiseFieldDefaulting(data, f);
            try
            {
                PXFieldVerifyingEventArgs ev = new PXFieldVerifyingEventArgs(data, value, false);
                Graph.Events.Raise("FieldVerifying", this, f.Name, ev);
                if (ev.Cancel) return;
                value = ConvertValue(ev.NewValue, f);
            }
            catch (PXSetPropertyException ex)
            {
                SetFieldMessage(data, f.Name, ex.ErrorLevel, ex.Message);
                if (ex.ErrorLevel == PXErrorLevel.Error) return;
            }
            f.Set(data, value);
            Graph.Events.Raise("FieldUpdated", this, f.Name, new PXFieldUpdatedEventArgs(data, old, false));
        }

        public void SetDefaultExt<TField>(object data) where TField : IBqlField => SetDefaultExt(data, typeof(TField).Name);

        public bool RaiseFieldDefaulting<TField>(object data, out object newValue) where TField : IBqlField
        {
            DacField f = FieldOf(typeof(TField).Name);
            newValue = f == null ? null : RaiseFieldDefaulting(data, f);
            return true;
        }

        public void RaiseFieldUpdated<TField>(object data, object oldValue) where TField : IBqlField =>
            Graph.Events.Raise("FieldUpdated", this, typeof(TField).Name, new PXFieldUpdatedEventArgs(data, oldValue, false));

        public void RaiseFieldUpdated(string fieldName, object data, object oldValue) =>
            Graph.Events.Raise("FieldUpdated", this, fieldName, new PXFieldUpdatedEventArgs(data, oldValue, false));

        public void RaiseRowSelected(object data)
        {
            if (data != null) Graph.Events.Raise("RowSelected", this, null, new PXRowSelectedEventArgs(data));
        }

        public void RaiseRowUpdated(object newRow, object oldRow) =>
            Graph.Events.Raise("RowUpdated", this, null, new PXRowUpdatedEventArgs(newRow, oldRow, false));

        /// <summary>FieldDefaulting with the attribute default at the bottom of the chain.</summary>
        internal object RaiseFieldDefaulting(object data, DacField f)
        {
            PXFieldDefaultingEventArgs e = new PXFieldDefaultingEventArgs(data);
            Graph.Events.Raise("FieldDefaulting", this, f.Name, e, (c, a) =>
            {
                PXFieldDefaultingEventArgs da = (PXFieldDefaultingEventArgs)a;
                object v = AttributeDefault(data, f);
                if (v != null) da.NewValue = v;
            });
            return ConvertValue(e.NewValue, f);
        }

        private object AttributeDefault(object row, DacField f)
        {
            PXLineNbrAttribute lineNbr = f.Attr<PXLineNbrAttribute>();
            if (lineNbr != null) return NextLineNbr(row, f, lineNbr);
            foreach (PXDBDefaultAttribute d in f.Attributes.OfType<PXDBDefaultAttribute>())
            {
                Type source = DacInfo.DacOfField(d.SourceType);
                if (source == null || !Graph.Caches.ContainsKey(source)) continue;
                object parent = Graph.Caches[source].Current;
                if (parent == null) continue;
                object v = Graph.Caches[source].GetValue(parent, d.SourceType.Name);
                if (v != null) return v;
            }
            PXDefaultAttribute def = f.Attributes.OfType<PXDefaultAttribute>().FirstOrDefault(a => !(a is PXDBDefaultAttribute));
            if (def == null) return null;
            return EvalDefault(def, row);
        }

        private object EvalDefault(PXDefaultAttribute def, object row)
        {
            if (def.Constant != null) return def.Constant;
            if (def.SourceType == null) return null;
            BqlContext ctx = new BqlContext { Graph = Graph, Currents = new Dictionary<Type, object> { { itemType, row } } };
            ctx.Rows.Add(row);
            Type t = def.SourceType;
            if (BqlEval.IsField(t)) return ctx.CurrentValue(t);
            if (typeof(BqlCommand).IsAssignableFrom(t))
            {
                QueryDef q = BqlCommand.DefOf(t);
                List<object> rows = BqlQuery.Run(Graph, q, new object[0], ctx.Currents);
                object first = rows.FirstOrDefault();
                if (first == null) return null;
                object mainRow = first is PXResult r ? r[0] : first;
                return q.SearchField == null ? null : Graph.Caches[q.Main].GetValue(mainRow, q.SearchField.Name);
            }
            return BqlEval.Cond(t, ctx);
        }

        private object NextLineNbr(object row, DacField f, PXLineNbrAttribute attr)
        {
            Type parentType = DacInfo.DacOfField(attr.CounterField);
            if (parentType != null && Graph.Caches.ContainsKey(parentType) && Graph.Caches[parentType].Current != null)
            {
                PXCache pc = Graph.Caches[parentType];
                object parent = pc.Current;
                int counter = Convert.ToInt32(pc.GetValue(parent, attr.CounterField.Name) ?? 0) + 1;
                pc.SetValue(parent, attr.CounterField.Name, counter);
                pc.MarkUpdated(parent);
                return counter;
            }
            int max = items.Select(i => f.Get(i)).Where(v => v != null).Select(v => Convert.ToInt32(v)).DefaultIfEmpty(0).Max();
            return max + 1;
        }

        internal void ApplyUnboundDefaults(object row)
        {
            foreach (DacField f in Info.Fields)
            {
                PXUnboundDefaultAttribute u = f.Attr<PXUnboundDefaultAttribute>();
                if (u == null || f.IsDBField) continue;
                try { f.Set(row, ConvertValue(EvalDefault(u, row), f)); } catch (Exception) { }
            }
        }

        /// <summary>Defaults of a new row: identity placeholder, note id, FieldDefaulting for empty fields.</summary>
        internal void ApplyDefaults(object row)
        {
            foreach (DacField f in Info.Fields)
            {
                object v = f.Get(row);
                if (f.IsIdentity)
                {
                    if (v == null || Convert.ToInt64(v) == 0) f.Set(row, ++placeholder);
                    continue;
                }
                if (v != null) continue;
                if (f.Attr<PXNoteAttribute>() != null || f.Attr<PXDBGuidAttribute>()?.WithDefaulting == true) { f.Set(row, Guid.NewGuid()); continue; }
                object d = RaiseFieldDefaulting(row, f);
                if (d != null) f.Set(row, d);
            }
        }

        // ---------------- rows ----------------

        public object Insert() => Insert(CreateInstance());

        public virtual object Insert(object item)
        {
            if (item == null) item = CreateInstance();
            if (!itemType.IsInstanceOfType(item)) return null;
            object located = Locate(item);
            if (located != null && status[located] != PXEntryStatus.Deleted && status[located] != PXEntryStatus.InsertedDeleted) return null;
            ApplyDefaults(item);
            PXRowInsertingEventArgs e = new PXRowInsertingEventArgs(item, false);
            Graph.Events.Raise("RowInserting", this, null, e);
            if (e.Cancel) return null;
            located = Locate(item);
            PXEntryStatus newStatus = PXEntryStatus.Inserted;
            if (located != null)
            {
                PXEntryStatus st = status[located];
                if (st != PXEntryStatus.Deleted && st != PXEntryStatus.InsertedDeleted) return null;
                if (st == PXEntryStatus.Deleted) newStatus = PXEntryStatus.Updated;
                RemoveItem(located);
            }
            else if (Info.Keys.Count > 0 && Info.Keys.All(k => k.Get(item) != null) && PXDatabase.Find(itemType, item, Info) != null)
            {
                return null;
            }
            Add(item, newStatus);
            Graph.Events.Raise("RowInserted", this, null, new PXRowInsertedEventArgs(item, false));
            current = item;
            return item;
        }

        public virtual object Update(object item)
        {
            if (item == null) return null;
            object located = LocateOrLoad(item);
            if (located == null) return Insert(item);
            PXEntryStatus st = status[located];
            if (st == PXEntryStatus.Deleted || st == PXEntryStatus.InsertedDeleted) return null;
            object old = Info.Copy(located);
            PXRowUpdatingEventArgs eu = new PXRowUpdatingEventArgs(located, item, false);
            Graph.Events.Raise("RowUpdating", this, null, eu);
            if (eu.Cancel) return null;
            if (!ReferenceEquals(item, located)) Info.CopyValues(item, located);
            MarkUpdated(located);
            Graph.Events.Raise("RowUpdated", this, null, new PXRowUpdatedEventArgs(located, old, false));
            current = located;
            return located;
        }

        public virtual object Delete(object item)
        {
            if (item == null) return null;
            object located = LocateOrLoad(item);
            if (located == null) return null;
            PXRowDeletingEventArgs e = new PXRowDeletingEventArgs(located, false);
            Graph.Events.Raise("RowDeleting", this, null, e);
            if (e.Cancel) return null;
            status[located] = status[located] == PXEntryStatus.Inserted ? PXEntryStatus.InsertedDeleted : PXEntryStatus.Deleted;
            Graph.Events.Raise("RowDeleted", this, null, new PXRowDeletedEventArgs(located, false));
            if (ReferenceEquals(current, located)) current = null;
            return located;
        }

        internal void MarkUpdated(object row)
        {
            object located = Locate(row);
            if (located == null)
            {
                if (!itemType.IsInstanceOfType(row)) return;
                located = LocateOrLoad(row);
                if (located == null) return;
                if (!ReferenceEquals(located, row)) Info.CopyValues(row, located);
            }
            PXEntryStatus st = status[located];
            if (st == PXEntryStatus.Notchanged || st == PXEntryStatus.Held) status[located] = PXEntryStatus.Updated;
        }

        /// <summary>Writes one row now.</summary>
        public bool Persist(object row, PXDBOperation operation)
        {
            object located = Locate(row) ?? row;
            PXPersister.PersistRow(this, located, operation);
            if (status.ContainsKey(located))
            {
                if (operation == PXDBOperation.Delete) RemoveItem(located);
                else status[located] = PXEntryStatus.Notchanged;
            }
            PXPersister.Completed(this, located, operation);
            Reindex();
            return true;
        }

        /// <summary>
        /// Saves every changed cache of the graph through PXPersister.Persist and ignores the
        /// operation argument, unlike the real PXCache, which persists only this cache's rows for
        /// the given operation.
        /// </summary>
        public void Persist(PXDBOperation operation) => PXPersister.Persist(Graph);

        /// <summary>A filter row (PXFilter) stays in the cache and is never saved.</summary>
        internal void MarkFilterRow(object row) { if (row != null) filterRows.Add(row); }

        public virtual void Clear()
        {
            filterRows.Clear();
            items.Clear();
            placeholder = int.MinValue;
            status.Clear();
            byKey.Clear();
            current = null;
            dirty = false;
        }

        /// <summary>
        /// Does nothing because this cache keeps no query results, unlike the real PXCache, which
        /// clears its cached query results here.
        /// </summary>
        public void ClearQueryCache() { }
        /// <summary>
        /// Does nothing here, for the same reason as ClearQueryCache.
        /// </summary>
        public void ClearQueryCacheObsolete() { }

        internal List<KeyValuePair<object, PXEntryStatus>> Changed() =>
            items.Where(i => !filterRows.Contains(i) && (status[i] == PXEntryStatus.Inserted || status[i] == PXEntryStatus.Updated || status[i] == PXEntryStatus.Deleted))
                 .Select(i => new KeyValuePair<object, PXEntryStatus>(i, status[i])).ToList();

        internal void AfterSave(List<object> saved, List<object> removed)
        {
            foreach (object r in removed) RemoveItem(r);
            foreach (object r in saved) if (status.ContainsKey(r)) status[r] = PXEntryStatus.Notchanged;
            foreach (object r in items.Where(i => status[i] == PXEntryStatus.InsertedDeleted).ToList()) RemoveItem(r);
            dirty = false;
            Reindex();
        }

        // ---------------- errors and warnings ----------------

        public bool RaiseExceptionHandling(string name, object row, object newValue, Exception exception)
        {
            // Raises no ExceptionHandling event, so no handler can react; the message is stored
            // for the field with the level taken from a PXSetPropertyException (Error for any
            // other exception), a null exception clears it, and the result is always false.
            if (row == null) return false;
            if (exception == null) { SetFieldMessage(row, name, PXErrorLevel.Undefined, null); return false; }
            PXErrorLevel level = exception is PXSetPropertyException sp ? sp.ErrorLevel : PXErrorLevel.Error;
            SetFieldMessage(row, name, level, exception.Message);
            return false;
        }

        public bool RaiseExceptionHandling<TField>(object row, object newValue, Exception exception) where TField : IBqlField =>
            RaiseExceptionHandling(typeof(TField).Name, row, newValue, exception);

        internal void SetFieldMessage(object row, string field, PXErrorLevel level, string message)
        {
            if (row == null) return;
            if (!itemType.IsInstanceOfType(row))
            {
                if (row is IBqlTable) Graph.Caches[row.GetType()].SetFieldMessage(row, field, level, message);
                return;
            }
            DacField f = FieldOf(field);
            string name = f?.Name ?? field;
            Dictionary<string, (PXErrorLevel Level, string Message)> map = messages.GetValue(row, r => new Dictionary<string, (PXErrorLevel, string)>(StringComparer.OrdinalIgnoreCase));
            if (string.IsNullOrEmpty(message) || level == PXErrorLevel.Undefined) map.Remove(name);
            else map[name] = (level, message);
        }

        private void ClearFieldError(object row, string field)
        {
            if (messages.TryGetValue(row, out Dictionary<string, (PXErrorLevel Level, string Message)> map)) map.Remove(field);
        }

        /// <summary>Errors and warnings per field of a row (host-side).</summary>
        public IDictionary<string, (PXErrorLevel Level, string Message)> GetFieldMessages(object row)
        {
            if (row != null && !itemType.IsInstanceOfType(row) && row is IBqlTable) return Graph.Caches[row.GetType()].GetFieldMessages(row);
            Dictionary<string, (PXErrorLevel Level, string Message)> result = new Dictionary<string, (PXErrorLevel Level, string Message)>(StringComparer.OrdinalIgnoreCase);
            if (row != null && messages.TryGetValue(row, out Dictionary<string, (PXErrorLevel Level, string Message)> map))
                foreach (KeyValuePair<string, (PXErrorLevel Level, string Message)> kv in map) result[kv.Key] = kv.Value;
            return result;
        }

        // ---------------- notes and parents ----------------

        internal Guid? GetNoteID(object row)
        {
            DacField f = Info.Fields.FirstOrDefault(x => x.Attr<PXNoteAttribute>() != null);
            return f == null || row == null ? null : (Guid?)f.Get(row);
        }

        internal Guid? EnsureNoteID(object row)
        {
            DacField f = Info.Fields.FirstOrDefault(x => x.Attr<PXNoteAttribute>() != null);
            if (f == null) return null;
            if (f.Get(row) == null) { f.Set(row, Guid.NewGuid()); MarkUpdated(row); }
            return (Guid?)f.Get(row);
        }

        internal void SetParentValues(object row, Type parentType, object parent)
        {
            foreach (DacField f in Info.Fields)
            {
                foreach (PXParentAttribute p in f.Attributes.OfType<PXParentAttribute>())
                {
                    if (!p.ParentType.IsAssignableFrom(parentType)) continue;
                    foreach (KeyValuePair<Type, Type> link in BqlLinksOf.ParentLinks(p.ParentSelect))
                    {
                        DacField child = FieldOf(link.Value.Name);
                        if (child == null) continue;
                        object v = DacInfo.Of(parent.GetType()).Field(link.Key.Name)?.Get(parent);
                        child.Set(row, ConvertValue(v, child));
                    }
                }
            }
            PXPersister.RememberParent(row, parent);
        }

        internal object SelectParentRow(object row, Type parentType)
        {
            foreach (PXParentAttribute p in Info.Fields.SelectMany(f => f.Attributes.OfType<PXParentAttribute>()))
            {
                if (parentType != null && !parentType.IsAssignableFrom(p.ParentType)) continue;
                List<object> rows = BqlQuery.Run(Graph, BqlCommand.DefOf(p.ParentSelect), new object[0], new Dictionary<Type, object> { { itemType, row } });
                object first = rows.FirstOrDefault();
                if (first != null) return first is PXResult r ? r[0] : first;
            }
            return null;
        }
    }

    /// <summary>The cache of one DAC type.</summary>
    public class PXCache<TNode> : PXCache where TNode : class, IBqlTable, new()
    {
        public PXCache(PXGraph graph) : base(graph, typeof(TNode)) { }

        public static TExtension GetExtension<TExtension>(TNode item) where TExtension : PXCacheExtension<TNode> =>
            item == null ? null : (TExtension)RowExtensions.Get(item, typeof(TExtension));

        public new TNode CreateInstance() => new TNode();
        public TNode Insert(TNode item) => (TNode)base.Insert(item);
        public TNode Update(TNode item) => (TNode)base.Update(item);
        public TNode Delete(TNode item) => (TNode)base.Delete(item);
        public TNode Locate(TNode item) => (TNode)base.Locate(item);
    }

    /// <summary>graph.Caches: one cache per DAC type, created on first use.</summary>
    public class PXCacheCollection : IEnumerable<KeyValuePair<Type, PXCache>>
    {
        private readonly PXGraph graph;
        private readonly Dictionary<Type, PXCache> caches = new Dictionary<Type, PXCache>();

        internal PXCacheCollection(PXGraph graph) { this.graph = graph; }

        public PXCache this[Type itemType]
        {
            get
            {
                if (itemType == null) return null;
                if (caches.TryGetValue(itemType, out PXCache c)) return c;
                if (typeof(PXCacheExtension).IsAssignableFrom(itemType)) return this[DacInfo.ExtensionTarget(itemType)];
                c = (PXCache)Activator.CreateInstance(typeof(PXCache<>).MakeGenericType(itemType), graph);
                caches[itemType] = c;
                return c;
            }
            set => caches[itemType] = value;
        }

        /// <summary>By the DAC's simple or full name; null when no such DAC.</summary>
        public PXCache this[string name]
        {
            get
            {
                if (string.IsNullOrEmpty(name)) return null;
                foreach (KeyValuePair<Type, PXCache> kv in caches)
                    if (kv.Key.Name == name || kv.Key.FullName == name) return kv.Value;
                Type t = TypeScan.AllTypes().FirstOrDefault(x => typeof(IBqlTable).IsAssignableFrom(x) && !x.IsAbstract && (x.FullName == name || x.Name == name));
                return t == null ? null : this[t];
            }
        }

        public bool ContainsKey(Type itemType) => caches.ContainsKey(itemType);
        public bool TryGetValue(Type itemType, out PXCache cache) => caches.TryGetValue(itemType, out cache);
        public IEnumerable<PXCache> Values => caches.Values.ToList();
        public IEnumerable<Type> Keys => caches.Keys.ToList();
        public int Count => caches.Count;
        public IEnumerator<KeyValuePair<Type, PXCache>> GetEnumerator() => caches.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
