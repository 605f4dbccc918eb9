// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: the host-side API the example host and tests use.
using System;
using System.Collections.Generic;
using System.Linq;
using PX.Common;

namespace PX.Data
{
    /// <summary>Log-in, data loading, reset and type lookup for the example host and the tests.</summary>
    public static class PXHost
    {
        public static readonly Guid DefaultUserID = new Guid("b5344897-037e-4d58-b5c3-1bdfd0f47bf9");

        internal static int? BranchID { get; private set; }
        internal static DateTime BusinessDate { get; private set; } = DateTime.Today;
        internal static Guid UserID => DefaultUserID;
        internal static string CompanyName { get; set; }
        internal static readonly Dictionary<int, string> BranchCDs = new Dictionary<int, string>();
        internal static DateTime Now => DateTime.Now;

        /// <summary>AccessInfo of every graph created after (BranchID, BusinessDate, UserID).</summary>
        public static void Login(int? branchID, DateTime businessDate)
        {
            BranchID = branchID;
            BusinessDate = businessDate;
        }

        public static void SetCompanyName(string name) { CompanyName = name; }

        /// <summary>A field of the first stored row of a DAC (optionally where another field has a value).</summary>
        internal static object StoredValue(string dacName, string field, string whereField, object whereValue)
        {
            Type t = TypeScan.AllTypes().FirstOrDefault(x => x.FullName == dacName);
            if (t == null) return null;
            DacInfo info = DacInfo.Of(t);
            foreach (object row in PXDatabase.Rows(t))
                if (whereField == null || BqlEval.ValuesEqual(info.Field(whereField)?.Get(row), whereValue)) return info.Field(field)?.Get(row);
            return null;
        }
        public static void SetBranchCD(int branchID, string branchCD) { BranchCDs[branchID] = branchCD; }

        internal static AccessInfo NewAccessInfo() => new AccessInfo
        {
            BranchID = BranchID, BusinessDate = BusinessDate, UserID = UserID, UserName = "admin", CompanyName = CompanyName
        };

        /// <summary>Clears stored rows, identity counters, slots, graph-creation handlers and processing results.</summary>
        public static void Reset()
        {
            PXDatabase.Reset();
            EndRequest();
            lock (PXProcessing.Results) PXProcessing.Results.Clear();
        }

        /// <summary>Ends a user step of the graph: the answers given to its dialogs are forgotten.</summary>
        public static void EndDialogRound(PXGraph graph)
        {
            foreach (string key in graph.Views.Keys) graph.Views[key].EndDialogRound();
        }

        /// <summary>Ends one user request (a step of the host): the request's slots and graph-creation handlers go with it.</summary>
        public static void EndRequest()
        {
            PXContext.ClearAll();
            PXGraph.InstanceCreated.Clear();
        }

        /// <summary>Stores a row from loose values (JSON strings, numbers, bools), extension fields by name; returns the stored copy.</summary>
        public static object LoadRow(Type dacType, IDictionary<string, object> values)
        {
            DacInfo info = DacInfo.Of(dacType);
            object row = Activator.CreateInstance(dacType);
            foreach (KeyValuePair<string, object> kv in values)
            {
                DacField f = info.Field(kv.Key);
                if (f == null) throw new PXException("Unknown field " + dacType.Name + "." + kv.Key);
                f.Set(row, ToPlain(kv.Value, f.FieldType));
            }
            foreach (DacField f in info.Fields)
            {
                PXDefaultAttribute d = f.Attributes.OfType<PXDefaultAttribute>().FirstOrDefault(a => !(a is PXDBDefaultAttribute) && !(a is PXUnboundDefaultAttribute));
                if (d != null && d.Constant != null && f.Get(row) == null) f.Set(row, d.Constant);
            }
            DacField id = info.Identity;
            if (id != null && id.Get(row) == null) id.Set(row, PXDatabase.NextIdentity(dacType));
            DacField note = info.Fields.FirstOrDefault(f => f.Attr<PXNoteAttribute>() != null);
            if (note != null && note.Get(row) == null) note.Set(row, Guid.NewGuid());
            PXDatabase.Store(row);
            return PXDatabase.Find(dacType, row, info) ?? row;
        }

        private static object ToPlain(object value, Type target)
        {
            if (value == null) return null;
            if (value is System.Text.Json.JsonElement je)
            {
                switch (je.ValueKind)
                {
                    case System.Text.Json.JsonValueKind.Null: return null;
                    case System.Text.Json.JsonValueKind.True: return true;
                    case System.Text.Json.JsonValueKind.False: return false;
                    case System.Text.Json.JsonValueKind.Number: return DacInfo.Convert(je.GetDecimal(), target);
                    default: return DacInfo.Convert(je.ToString(), target);
                }
            }
            Type vt = value.GetType();
            if (vt.FullName != null && vt.FullName.StartsWith("Newtonsoft.Json.Linq.", StringComparison.Ordinal))
            {
                object inner = vt.GetProperty("Value")?.GetValue(value);
                return DacInfo.Convert(inner ?? value.ToString(), target);
            }
            return DacInfo.Convert(value, target);
        }

        /// <summary>A graph or DAC type by full or simple name.</summary>
        public static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            List<Type> types = TypeScan.AllTypes();
            return types.FirstOrDefault(t => t.FullName == name)
                ?? types.FirstOrDefault(t => t.Name == name && (typeof(PXGraph).IsAssignableFrom(t) || typeof(IBqlTable).IsAssignableFrom(t)))
                ?? types.FirstOrDefault(t => t.Name == name);
        }

        public static PXGraph CreateGraph(Type graphType) => PXGraph.CreateInstance(graphType);
    }
}
