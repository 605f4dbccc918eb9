// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: enums, exceptions, helpers, context.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PX.Data
{
    /// <summary>
    /// Enums, exceptions and helpers that imitate the framework's API in memory; where they behave
    /// differently (long operations run at once, features always installed, a fixed user name, one
    /// shared slot store), the comments below say so.
    /// </summary>
    public enum PXErrorLevel { Undefined, RowInfo, RowWarning, RowError, Warning, Error }
    public enum PXPersistingCheck { Null, NullOrBlank, Nothing }
    public enum PXUIVisibility { Undefined, Invisible, Visible, SelectorVisible, Dynamic, Service, HiddenByAccessRights }
    public enum PXCacheRights { Denied, Select, Update, Insert, Delete }
    [Flags] public enum PXDBOperation { Select = 0, Update = 1, Insert = 2, Delete = 3, Command = 3 }
    public enum PXTranStatus { Open, Completed, Aborted }
    public enum PXSpecialButtonType { Default, Refresh, Save, Cancel, Insert, Delete, First, Previous, Next, Last, Report, Approve }
    public enum PXEntryStatus { Notchanged, Updated, Inserted, Deleted, InsertedDeleted, Held }
    public enum MessageButtons { OK, OKCancel, AbortRetryIgnore, YesNoCancel, YesNo, RetryCancel, None }
    public enum MessageIcon { None, Error, Question, Warning, Information }
    public enum WebDialogResult { None, OK, Cancel, Abort, Retry, Ignore, Yes, No }

    public class PXException : Exception
    {
        public PXException() { }
        public PXException(string message) : base(message) { }
        public PXException(string format, params object[] args) : base(args == null || args.Length == 0 ? format : string.Format(format, args)) { }
        public PXException(Exception inner, string message) : base(message, inner) { }
        public PXException(string message, Exception inner) : base(message, inner) { }
        public virtual string MessageNoPrefix => Message;
    }

    public class PXSetPropertyException : PXException
    {
        public PXSetPropertyException(string message) : base(message) { ErrorLevel = PXErrorLevel.Error; }
        public PXSetPropertyException(string message, PXErrorLevel errorLevel) : base(message) { ErrorLevel = errorLevel; }
        public PXSetPropertyException(string message, PXErrorLevel errorLevel, params object[] args) : base(message, args) { ErrorLevel = errorLevel; }
        public PXSetPropertyException(IBqlTable row, string message, PXErrorLevel errorLevel) : base(message) { Row = row; ErrorLevel = errorLevel; }
        public PXErrorLevel ErrorLevel { get; }
        public IBqlTable Row { get; }
    }

    public class PXSetPropertyException<TField> : PXSetPropertyException where TField : IBqlField
    {
        public PXSetPropertyException(string message) : base(message) { }
        public PXSetPropertyException(string message, PXErrorLevel errorLevel) : base(message, errorLevel) { }
    }

    public class PXRowPersistingException : PXSetPropertyException
    {
        public PXRowPersistingException(string fieldName, object value, string message) : base(message) { FieldName = fieldName; }
        public string FieldName { get; }
    }

    public class PXBaseRedirectException : PXException
    {
        public enum WindowMode { Same, New, NewWindow, Popup, InlineWindow, Layer }
        public PXBaseRedirectException(string message) : base(message) { }
        public WindowMode Mode { get; set; } = WindowMode.Same;
    }

    /// <summary>Carries the graph the host should show.</summary>
    public class PXRedirectRequiredException : PXBaseRedirectException
    {
        public PXRedirectRequiredException(PXGraph graph, string message) : base(message) { Graph = graph; }
        public PXRedirectRequiredException(PXGraph graph, bool newWindow, string message) : base(message)
        {
            Graph = graph;
            if (newWindow) Mode = WindowMode.New;
        }
        public PXGraph Graph { get; }
    }

    /// <summary>Thrown by Ask/AskExt when the host has not answered yet (host-side API).</summary>
    public class PXDialogRequiredException : PXException
    {
        public PXDialogRequiredException(string viewName, string header, string message, MessageButtons buttons) : base(message ?? header ?? "")
        {
            ViewName = viewName; Header = header; DialogMessage = message; Buttons = buttons;
        }
        public string ViewName { get; }
        public string Header { get; }
        public string DialogMessage { get; }
        public MessageButtons Buttons { get; }
    }

    public class PXOperationCompletedException : PXException
    {
        public PXOperationCompletedException(string message) : base(message) { }
    }

    public static class PXRedirectHelper
    {
        public enum WindowMode { Same, New, NewWindow, Popup, InlineWindow, Layer }

        /// <summary>Opens the graph (with its Current): throws the redirect the host shows.</summary>
        public static void TryRedirect(PXGraph graph, WindowMode mode)
        {
            PXRedirectRequiredException ex = new PXRedirectRequiredException(graph, "Redirect");
            ex.Mode = (PXBaseRedirectException.WindowMode)Enum.Parse(typeof(PXBaseRedirectException.WindowMode), mode.ToString());
            throw ex;
        }
    }

    public static class PXTrace
    {
        public static readonly List<string> Messages = new List<string>();
        public static void WriteInformation(string message) { lock (Messages) Messages.Add(message); }
        public static void WriteInformation(string format, params object[] args) => WriteInformation(string.Format(format, args));
        /// <summary>
        /// Warnings, errors and verbose lines all go into the same list with no level kept, unlike
        /// the framework's trace, which records each message's level.
        /// </summary>
        public static void WriteWarning(string message) => WriteInformation(message);
        public static void WriteError(string message) => WriteInformation(message);
        public static void WriteError(Exception e) => WriteInformation(e?.Message);
        public static void WriteVerbose(string message) => WriteInformation(message);
    }

    public static class PXAccess
    {
        /// <summary>
        /// Always true in this stub, so code behind any feature check runs; the framework answers
        /// from the features enabled for the tenant.
        /// </summary>
        public static bool FeatureInstalled<TFeature>() where TFeature : IBqlField => true;
        /// <summary>The name the host set, else the code of the first stored company row.</summary>
        public static string GetCompanyName() => PXHost.CompanyName ?? PXHost.StoredValue("PX.Objects.GL.Company", "CompanyCD", null, null) as string;
        public static int? GetBranchID() => PXHost.BranchID;
        public static string GetBranchCD(int? branchID)
        {
            if (branchID == null) return null;
            if (PXHost.BranchCDs.TryGetValue(branchID.Value, out string cd)) return cd;
            return PXHost.StoredValue("PX.Objects.GL.Branch", "BranchCD", "BranchID", branchID) as string ?? branchID.Value.ToString();
        }
        public static string GetBranchCD() => GetBranchCD(PXHost.BranchID);
        public static Guid GetUserID() => PXHost.UserID;
        /// <summary>
        /// A fixed name in this stub; the framework returns the name of the logged-in user.
        /// </summary>
        public static string GetUserName() => "admin";
    }

    public delegate void PXToggleAsyncDelegate();

    /// <summary>Runs the operation at once (synchronously).</summary>
    public static class PXLongOperation
    {
        /// <summary>
        /// Calls the delegate at once on the caller's thread, so its exceptions reach the caller
        /// directly; the framework starts it as a background operation tied to the key.
        /// </summary>
        public static void StartOperation(PXGraph graph, PXToggleAsyncDelegate method) => method();
        public static void StartOperation(object key, PXToggleAsyncDelegate method) => method();
        /// <summary>
        /// Returns at once, and Exists is always false in this stub, since nothing runs in the
        /// background; the framework waits for and reports a running operation.
        /// </summary>
        public static void WaitCompletion(object key) { }
        public static bool Exists(object key) => false;
    }

    public static class GraphHelper
    {
        /// <summary>Keeps the row in the cache unchanged (held).</summary>
        public static void Hold(PXCache cache, object item) => cache?.Hold(item);
        public static IEnumerable<T> RowCast<T>(IEnumerable rows) where T : class
        {
            foreach (object o in rows)
            {
                if (o is PXResult r) yield return r[typeof(T)] as T ?? r[0] as T;
                else yield return o as T;
            }
        }
        public static PXCache<T> Caches<T>(this PXGraph graph) where T : class, IBqlTable, new() => (PXCache<T>)graph.Caches[typeof(T)];
    }

    /// <summary>Value of an assignment or restriction for PXDatabase.Update/Delete.</summary>
    public abstract class PXDataFieldParam
    {
        protected PXDataFieldParam(string column, object value) { Column = column; Value = value; }
        public string Column { get; }
        public object Value { get; }
    }

    public class PXDataFieldAssign : PXDataFieldParam
    {
        public PXDataFieldAssign(string column, object value) : base(column, value) { }
    }

    public class PXDataFieldAssign<TField> : PXDataFieldAssign where TField : IBqlField
    {
        public PXDataFieldAssign(object value) : base(typeof(TField).Name, value) { }
    }

    public class PXDataFieldRestrict : PXDataFieldParam
    {
        public PXDataFieldRestrict(string column, object value) : base(column, value) { }
    }

    public class PXDataFieldRestrict<TField> : PXDataFieldRestrict where TField : IBqlField
    {
        public PXDataFieldRestrict(object value) : base(typeof(TField).Name, value) { }
    }

    /// <summary>Row states of the loaded DACs (audit fields), user information.</summary>
    [Serializable]
    [PXCacheName("Access Info")]
    public class AccessInfo : PXBqlTable, IBqlTable
    {
        [PXDBInt]
        public virtual int? BranchID { get; set; }
        public abstract class branchID : PX.Data.BQL.BqlInt.Field<branchID> { }
        [PXDBDate]
        public virtual DateTime? BusinessDate { get; set; }
        public abstract class businessDate : PX.Data.BQL.BqlDateTime.Field<businessDate> { }
        [PXDBGuid]
        public virtual Guid? UserID { get; set; }
        public abstract class userID : PX.Data.BQL.BqlGuid.Field<userID> { }
        [PXDBString(60)]
        public virtual string UserName { get; set; }
        public abstract class userName : PX.Data.BQL.BqlString.Field<userName> { }
        [PXDBString(8)]
        public virtual string ScreenID { get; set; }
        public abstract class screenID : PX.Data.BQL.BqlString.Field<screenID> { }
        [PXDBString(50)]
        public virtual string CompanyName { get; set; }
        public abstract class companyName : PX.Data.BQL.BqlString.Field<companyName> { }
    }

    /// <summary>Field description used by the SY provider.</summary>
    public class PXFieldState
    {
        public object Value { get; set; }
        public Type DataType { get; set; }
        public bool? IsKey { get; set; }
        public bool? Nullable { get; set; }
        public int? Required { get; set; }
        public int? Precision { get; set; }
        public int? Length { get; set; }
        public object DefaultValue { get; set; }
        public string Name { get; set; }
        public string DescriptionName { get; set; }
        public string DisplayName { get; set; }
        public string Error { get; set; }
        public PXErrorLevel ErrorLevel { get; set; }
        public bool? Enabled { get; set; }
        public bool? Visible { get; set; }
        public bool? IsReadOnly { get; set; }
        public PXUIVisibility Visibility { get; set; }
        public string ViewName { get; set; }
        public string[] FieldList { get; set; }
        public string[] HeaderList { get; set; }

        public static PXFieldState CreateInstance(object value, Type dataType, bool? isKey, bool? nullable, int? required, int? precision,
            int? length, object defaultValue, string fieldName, string descriptionName, string displayName, string error,
            PXErrorLevel errorLevel, bool? enabled, bool? visible, bool? readOnly, PXUIVisibility visibility, string viewName,
            string[] fieldList, string[] headerList)
        {
            return new PXFieldState
            {
                Value = value, DataType = dataType, IsKey = isKey, Nullable = nullable, Required = required, Precision = precision,
                Length = length, DefaultValue = defaultValue, Name = fieldName, DescriptionName = descriptionName,
                DisplayName = displayName, Error = error, ErrorLevel = errorLevel, Enabled = enabled, Visible = visible,
                IsReadOnly = readOnly, Visibility = visibility, ViewName = viewName, FieldList = fieldList, HeaderList = headerList
            };
        }
    }

    public class PXStringState : PXFieldState
    {
        public string InputMask { get; set; }
        public string[] AllowedValues { get; set; }
        public string[] AllowedLabels { get; set; }
    }
}

namespace PX.Common
{
    /// <summary>Slots of the current request (the host clears them at the end of each request, PXHost.EndRequest).</summary>
    public static class PXContext
    {
        /// <summary>
        /// One static dictionary for the whole process, shared by all threads and requests until
        /// PXHost.EndRequest clears it, whereas the framework keeps slots in the context of the
        /// current request.
        /// </summary>
        private static readonly Dictionary<string, object> slots = new Dictionary<string, object>();

        public static T GetSlot<T>(string key)
        {
            object value;
            lock (slots) { if (key == null || !slots.TryGetValue(key, out value)) return default(T); }
            if (value == null) return default(T);
            if (value is T t) return t;
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target.IsInstanceOfType(value)) return (T)value;
            try { return (T)System.Convert.ChangeType(value, target); }
            catch { return default(T); }
        }

        public static T SetSlot<T>(string key, T value)
        {
            lock (slots) slots[key] = value;
            return value;
        }

        public static void ClearSlot(string key) { lock (slots) slots.Remove(key); }

        public static void ClearSlot<T>() => ClearSlot(typeof(T).FullName);
        public static T GetSlot<T>() => GetSlot<T>(typeof(T).FullName);
        public static T SetSlot<T>(T value) => SetSlot(typeof(T).FullName, value);

        internal static void ClearAll() { lock (slots) slots.Clear(); }
    }

    /// <summary>Type arrays used as generic arguments of the expanded fluent BQL forms.</summary>
    public abstract class TypeArrayOf<T>
    {
        public sealed class Empty : TypeArrayOf<T> { }
        public sealed class FilledWith<T1> : TypeArrayOf<T> { }
        public sealed class FilledWith<T1, T2> : TypeArrayOf<T> { }
        public sealed class FilledWith<T1, T2, T3> : TypeArrayOf<T> { }
        public sealed class FilledWith<T1, T2, T3, T4> : TypeArrayOf<T> { }
    }

}

namespace PX.Data.Description { public static class NamespaceMarker { } }
namespace PX.Data.EP { public static class NamespaceMarker { } }
namespace PX.Data.Wiki.Parser { public static class NamespaceMarker { } }
namespace PX.Data.WorkflowAPI { public static class NamespaceMarker { } }
