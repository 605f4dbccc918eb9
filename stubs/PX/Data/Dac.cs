// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: DACs, fields, cache extensions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace PX.Data
{
    public interface IBqlTable { }
    public interface IBqlTableSystemDataStorage { }
    public interface IBqlField { }
    public interface IBqlBinary { }

    [Serializable]
    public abstract class PXBqlTable { }

    public abstract class PXCacheExtension { }

    public abstract class PXCacheExtension<TDac> : PXCacheExtension where TDac : class, IBqlTable { }

    /// <summary>GetExtension on any row.</summary>
    public static class PXCacheExtensionMethods
    {
        public static TExt GetExtension<TExt>(this IBqlTable item) where TExt : PXCacheExtension
        {
            if (item == null) return null;
            return (TExt)RowExtensions.Get(item, typeof(TExt));
        }
    }

    /// <summary>Cache-extension instances kept per row.</summary>
    internal static class RowExtensions
    {
        private static readonly ConditionalWeakTable<object, Dictionary<Type, object>> table = new ConditionalWeakTable<object, Dictionary<Type, object>>();

        public static object Get(object row, Type extType)
        {
            Dictionary<Type, object> map = table.GetValue(row, r => new Dictionary<Type, object>());
            lock (map)
            {
                if (!map.TryGetValue(extType, out object ext))
                {
                    ext = Activator.CreateInstance(extType, true);
                    map[extType] = ext;
                }
                return ext;
            }
        }

        public static void CopyAll(object from, object to)
        {
            if (!table.TryGetValue(from, out Dictionary<Type, object> map)) return;
            List<KeyValuePair<Type, object>> items;
            lock (map) items = map.ToList();
            foreach (KeyValuePair<Type, object> kv in items)
            {
                object target = Get(to, kv.Key);
                foreach (PropertyInfo p in kv.Key.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0) p.SetValue(target, p.GetValue(kv.Value));
            }
        }
    }

    /// <summary>One field of a DAC (own property or cache-extension property).</summary>
    internal sealed class DacField
    {
        public string Name;
        public PropertyInfo Property;
        public Type ExtensionType;
        public List<Attribute> Attributes;
        public bool IsKey;
        public bool IsIdentity;
        public bool IsDBField;
        public Type FieldType => Property.PropertyType;

        public object Get(object row)
        {
            if (row == null) return null;
            object target = ExtensionType == null ? row : RowExtensions.Get(row, ExtensionType);
            return Property.GetValue(target);
        }

        public void Set(object row, object value)
        {
            object target = ExtensionType == null ? row : RowExtensions.Get(row, ExtensionType);
            if (!Property.CanWrite) return;
            Property.SetValue(target, DacInfo.Convert(value, Property.PropertyType));
        }

        public T Attr<T>() where T : Attribute => Attributes.OfType<T>().FirstOrDefault();
    }

    /// <summary>Metadata of a DAC: fields in declaration order, keys, extensions.</summary>
    internal sealed class DacInfo
    {
        private static readonly Dictionary<Type, DacInfo> infos = new Dictionary<Type, DacInfo>();
        public Type Type;
        public List<DacField> Fields = new List<DacField>();
        public Dictionary<string, DacField> ByName = new Dictionary<string, DacField>(StringComparer.OrdinalIgnoreCase);
        public List<DacField> Keys = new List<DacField>();
        public List<Type> Extensions = new List<Type>();

        static DacInfo()
        {
            AppDomain.CurrentDomain.AssemblyLoad += (s, e) =>
            {
                if (e.LoadedAssembly.IsDynamic || TypeScan.IsFramework(e.LoadedAssembly.GetName().Name)) return;
                lock (infos) infos.Clear();
                TypeScan.Reset();
            };
        }

        public static DacInfo Of(Type t)
        {
            lock (infos)
            {
                if (infos.TryGetValue(t, out DacInfo info)) return info;
                info = Build(t);
                infos[t] = info;
                return info;
            }
        }

        private static DacInfo Build(Type t)
        {
            DacInfo info = new DacInfo { Type = t };
            foreach (PropertyInfo p in OrderedProperties(t)) info.Add(p, null);
            // Every non-abstract extension of the row type is attached here, whatever it declares.
            // The real framework leaves out an extension whose static IsActive method returns
            // false, so a test that depends on an extension being switched off will still see that
            // extension's fields in this stub.
            foreach (Type ext in TypeScan.AllTypes().Where(x => !x.IsAbstract && IsExtensionOf(x, t)).OrderBy(x => x.FullName))
            {
                info.Extensions.Add(ext);
                foreach (PropertyInfo p in OrderedProperties(ext)) info.Add(p, ext);
            }
            return info;
        }

        private static IEnumerable<PropertyInfo> OrderedProperties(Type t)
        {
            List<Type> chain = new List<Type>();
            for (Type x = t; x != null && x != typeof(object); x = x.BaseType) chain.Insert(0, x);
            foreach (Type x in chain)
                foreach (PropertyInfo p in x.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).OrderBy(p => p.MetadataToken))
                    if (p.GetIndexParameters().Length == 0 && p.GetMethod != null) yield return p;
        }

        public static bool IsExtensionOf(Type ext, Type dac)
        {
            for (Type b = ext.BaseType; b != null; b = b.BaseType)
                if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(PXCacheExtension<>))
                    return b.GetGenericArguments()[0].IsAssignableFrom(dac);
            return false;
        }

        public static Type ExtensionTarget(Type ext)
        {
            for (Type b = ext; b != null; b = b.BaseType)
                if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(PXCacheExtension<>)) return b.GetGenericArguments()[0];
            return null;
        }

        private void Add(PropertyInfo p, Type ext)
        {
            // When an extension declares a property with the same name as a field already
            // collected, that property is skipped. The first declaration then keeps its
            // attributes. In the real framework, such a property in a cache extension is the usual
            // way to override a DAC field's attributes: the extension's attributes replace the
            // original ones by default, or are merged with them when PXMergeAttributes is applied.
            // Key, identity and DB-field flags in this stub therefore never reflect an extension's
            // override.
            if (ByName.ContainsKey(p.Name)) return;
            DacField f = new DacField { Name = p.Name, Property = p, ExtensionType = ext, Attributes = p.GetCustomAttributes(true).OfType<Attribute>().ToList() };
            foreach (PXEventSubscriberAttribute a in f.Attributes.OfType<PXEventSubscriberAttribute>())
            {
                if (a is PXFieldAttributeBase fa)
                {
                    if (fa.IsKey) f.IsKey = true;
                    if (fa.IsDBFieldAttribute) f.IsDBField = true;
                }
                if (a is PXDBIdentityAttribute) f.IsIdentity = true;
            }
            Fields.Add(f);
            ByName[p.Name] = f;
            if (f.IsKey) Keys.Add(f);
        }

        public DacField Field(string name)
        {
            if (name == null) return null;
            ByName.TryGetValue(name, out DacField f);
            return f;
        }

        public DacField Field(Type bqlField) => Field(bqlField?.Name);

        public DacField Identity => Fields.FirstOrDefault(f => f.IsIdentity);

        /// <summary>The DAC a BQL field class belongs to (the extension's target for extension fields).</summary>
        public static Type DacOfField(Type bqlField)
        {
            Type owner = bqlField.DeclaringType;
            if (owner == null) return null;
            return ExtensionTarget(owner) ?? owner;
        }

        public object[] KeyValues(object row) => Keys.Select(k => k.Get(row)).ToArray();

        public bool SameKeys(object a, object b)
        {
            if (Keys.Count == 0) return ReferenceEquals(a, b);
            foreach (DacField k in Keys)
                if (!BqlEval.ValuesEqual(k.Get(a), k.Get(b))) return false;
            return true;
        }

        public object Copy(object row)
        {
            if (row == null) return null;
            object copy = Activator.CreateInstance(row.GetType(), true);
            foreach (DacField f in Fields.Where(x => x.ExtensionType == null))
                if (f.Property.CanWrite) f.Property.SetValue(copy, f.Property.GetValue(row));
            RowExtensions.CopyAll(row, copy);
            return copy;
        }

        public void CopyValues(object from, object to)
        {
            foreach (DacField f in Fields.Where(x => x.ExtensionType == null))
                if (f.Property.CanWrite) f.Property.SetValue(to, f.Property.GetValue(from));
            RowExtensions.CopyAll(from, to);
        }

        public static object Convert(object value, Type target)
        {
            if (value == null) return null;
            Type t = Nullable.GetUnderlyingType(target) ?? target;
            if (t.IsInstanceOfType(value)) return value;
            if (value is string s)
            {
                if (t == typeof(string)) return s;
                if (s.Length == 0) return null;
                if (t == typeof(Guid)) return Guid.Parse(s);
                if (t == typeof(DateTime)) return DateTime.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
                if (t == typeof(bool))
                {
                    if (s == "1") return true;
                    if (s == "0") return false;
                    return bool.Parse(s);
                }
                if (t == typeof(byte[])) return System.Convert.FromBase64String(s);
                return System.Convert.ChangeType(s, t, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (t == typeof(string)) return System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            if (t == typeof(Guid)) return Guid.Parse(value.ToString());
            if (t.IsEnum) return Enum.ToObject(t, value);
            if (value is IConvertible) return System.Convert.ChangeType(value, t, System.Globalization.CultureInfo.InvariantCulture);
            return value;
        }
    }

    /// <summary>Types of the loaded assemblies (their references loaded too), for extension discovery.</summary>
    internal static class TypeScan
    {
        private static List<Type> types;
        private static readonly object sync = new object();

        public static void Reset() { lock (sync) types = null; }

        public static List<Type> AllTypes()
        {
            lock (sync)
            {
                if (types != null) return types;
                LoadReferences();
                List<Type> list = new List<Type>();
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (a.IsDynamic || IsFramework(a.GetName().Name)) continue;
                    Type[] ts;
                    try { ts = a.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { ts = e.Types.Where(x => x != null).ToArray(); }
                    list.AddRange(ts);
                }
                types = list;
                return types;
            }
        }

        private static bool loadedRefs;

        private static void LoadReferences()
        {
            if (loadedRefs) return;
            loadedRefs = true;
            HashSet<string> seen = new HashSet<string>();
            Queue<Assembly> queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && !IsFramework(a.GetName().Name)));
            while (queue.Count > 0)
            {
                Assembly a = queue.Dequeue();
                if (!seen.Add(a.FullName)) continue;
                foreach (AssemblyName r in a.GetReferencedAssemblies())
                {
                    if (IsFramework(r.Name) || seen.Contains(r.FullName)) continue;
                    try { queue.Enqueue(Assembly.Load(r)); } catch { }
                }
            }
        }

        internal static bool IsFramework(string name) =>
            name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft", StringComparison.Ordinal) ||
            name == "mscorlib" || name == "netstandard" || name.StartsWith("xunit", StringComparison.Ordinal) ||
            name.StartsWith("Newtonsoft", StringComparison.Ordinal) || name.StartsWith("testhost", StringComparison.Ordinal);
    }
}
