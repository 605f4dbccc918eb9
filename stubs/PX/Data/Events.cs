// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: event delegates, arguments, Events.X<> handler arguments.
using System;
using System.Collections.Generic;

namespace PX.Data
{
    public delegate void PXRowSelecting(PXCache sender, PXRowSelectingEventArgs e);
    public delegate void PXRowSelected(PXCache sender, PXRowSelectedEventArgs e);
    public delegate void PXRowInserting(PXCache sender, PXRowInsertingEventArgs e);
    public delegate void PXRowInserted(PXCache sender, PXRowInsertedEventArgs e);
    public delegate void PXRowUpdating(PXCache sender, PXRowUpdatingEventArgs e);
    public delegate void PXRowUpdated(PXCache sender, PXRowUpdatedEventArgs e);
    public delegate void PXRowDeleting(PXCache sender, PXRowDeletingEventArgs e);
    public delegate void PXRowDeleted(PXCache sender, PXRowDeletedEventArgs e);
    public delegate void PXRowPersisting(PXCache sender, PXRowPersistingEventArgs e);
    public delegate void PXRowPersisted(PXCache sender, PXRowPersistedEventArgs e);
    public delegate void PXFieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e);
    public delegate void PXFieldUpdating(PXCache sender, PXFieldUpdatingEventArgs e);
    public delegate void PXFieldVerifying(PXCache sender, PXFieldVerifyingEventArgs e);
    public delegate void PXFieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e);
    public delegate void PXFieldSelecting(PXCache sender, PXFieldSelectingEventArgs e);

    /// <summary>
    /// Every argument type here takes Row, Cancel and ExternalCall from this one shared base. In
    /// the framework each argument class declares its own members, and some, such as
    /// PXRowSelectedEventArgs, have no Cancel, so a handler that compiles against this stub can
    /// fail to compile against the framework.
    /// </summary>
    public abstract class PXEventArgsBase : EventArgs
    {
        public object Row { get; internal set; }
        public bool Cancel { get; set; }
        public bool ExternalCall { get; internal set; }
    }

    public class PXRowSelectingEventArgs : PXEventArgsBase { }
    public class PXRowSelectedEventArgs : PXEventArgsBase { public PXRowSelectedEventArgs(object row) { Row = row; } }
    public class PXRowInsertingEventArgs : PXEventArgsBase { public PXRowInsertingEventArgs(object row, bool externalCall) { Row = row; ExternalCall = externalCall; } }
    public class PXRowInsertedEventArgs : PXEventArgsBase { public PXRowInsertedEventArgs(object row, bool externalCall) { Row = row; ExternalCall = externalCall; } }
    public class PXRowUpdatingEventArgs : PXEventArgsBase
    {
        public PXRowUpdatingEventArgs(object row, object newRow, bool externalCall) { Row = row; NewRow = newRow; ExternalCall = externalCall; }
        public object NewRow { get; internal set; }
    }
    public class PXRowUpdatedEventArgs : PXEventArgsBase
    {
        public PXRowUpdatedEventArgs(object row, object oldRow, bool externalCall) { Row = row; OldRow = oldRow; ExternalCall = externalCall; }
        public object OldRow { get; internal set; }
    }
    public class PXRowDeletingEventArgs : PXEventArgsBase { public PXRowDeletingEventArgs(object row, bool externalCall) { Row = row; ExternalCall = externalCall; } }
    public class PXRowDeletedEventArgs : PXEventArgsBase { public PXRowDeletedEventArgs(object row, bool externalCall) { Row = row; ExternalCall = externalCall; } }
    public class PXRowPersistingEventArgs : PXEventArgsBase
    {
        public PXRowPersistingEventArgs(PXDBOperation operation, object row) { Operation = operation; Row = row; }
        public PXDBOperation Operation { get; }
    }
    public class PXRowPersistedEventArgs : PXEventArgsBase
    {
        public PXRowPersistedEventArgs(object row, PXDBOperation operation, PXTranStatus tranStatus, Exception exception)
        { Row = row; Operation = operation; TranStatus = tranStatus; Exception = exception; }
        public PXDBOperation Operation { get; }
        public PXTranStatus TranStatus { get; }
        public Exception Exception { get; }
    }
    public class PXFieldDefaultingEventArgs : PXEventArgsBase
    {
        public PXFieldDefaultingEventArgs(object row) { Row = row; }
        public object NewValue { get; set; }
    }
    public class PXFieldUpdatingEventArgs : PXEventArgsBase
    {
        public PXFieldUpdatingEventArgs(object row, object newValue) { Row = row; NewValue = newValue; }
        public object NewValue { get; set; }
    }
    public class PXFieldVerifyingEventArgs : PXEventArgsBase
    {
        public PXFieldVerifyingEventArgs(object row, object newValue, bool externalCall) { Row = row; NewValue = newValue; ExternalCall = externalCall; }
        public object NewValue { get; set; }
    }
    public class PXFieldUpdatedEventArgs : PXEventArgsBase
    {
        public PXFieldUpdatedEventArgs(object row, object oldValue, bool externalCall) { Row = row; OldValue = oldValue; ExternalCall = externalCall; }
        public object OldValue { get; }
    }
    public class PXFieldSelectingEventArgs : PXEventArgsBase
    {
        public PXFieldSelectingEventArgs(object row, object returnValue) { Row = row; ReturnValue = returnValue; }
        public object ReturnValue { get; set; }
        public object ReturnState { get; set; }
    }

    /// <summary>Typed handler arguments for handlers written as <c>_(Events.X&lt;DAC, field&gt; e)</c>.</summary>
    public sealed class Events
    {
        public abstract class EventArgsOf<TDac, TArgs> where TDac : class, IBqlTable where TArgs : PXEventArgsBase
        {
            internal EventArgsOf(PXCache cache, TArgs args) { Cache = cache; Args = args; }
            public PXCache Cache { get; }
            public TArgs Args { get; }
            public TDac Row => Args.Row as TDac;
            public bool ExternalCall => Args.ExternalCall;
            public bool Cancel { get => Args.Cancel; set => Args.Cancel = value; }
        }

        public sealed class RowSelected<TDac> : EventArgsOf<TDac, PXRowSelectedEventArgs> where TDac : class, IBqlTable
        { public RowSelected(PXCache cache, PXRowSelectedEventArgs args) : base(cache, args) { } }
        public sealed class RowInserting<TDac> : EventArgsOf<TDac, PXRowInsertingEventArgs> where TDac : class, IBqlTable
        { public RowInserting(PXCache cache, PXRowInsertingEventArgs args) : base(cache, args) { } }
        public sealed class RowInserted<TDac> : EventArgsOf<TDac, PXRowInsertedEventArgs> where TDac : class, IBqlTable
        { public RowInserted(PXCache cache, PXRowInsertedEventArgs args) : base(cache, args) { } }
        public sealed class RowUpdating<TDac> : EventArgsOf<TDac, PXRowUpdatingEventArgs> where TDac : class, IBqlTable
        {
            public RowUpdating(PXCache cache, PXRowUpdatingEventArgs args) : base(cache, args) { }
            public TDac NewRow => Args.NewRow as TDac;
        }
        public sealed class RowUpdated<TDac> : EventArgsOf<TDac, PXRowUpdatedEventArgs> where TDac : class, IBqlTable
        {
            public RowUpdated(PXCache cache, PXRowUpdatedEventArgs args) : base(cache, args) { }
            public TDac OldRow => Args.OldRow as TDac;
        }
        public sealed class RowDeleting<TDac> : EventArgsOf<TDac, PXRowDeletingEventArgs> where TDac : class, IBqlTable
        { public RowDeleting(PXCache cache, PXRowDeletingEventArgs args) : base(cache, args) { } }
        public sealed class RowDeleted<TDac> : EventArgsOf<TDac, PXRowDeletedEventArgs> where TDac : class, IBqlTable
        { public RowDeleted(PXCache cache, PXRowDeletedEventArgs args) : base(cache, args) { } }
        public sealed class RowPersisting<TDac> : EventArgsOf<TDac, PXRowPersistingEventArgs> where TDac : class, IBqlTable
        {
            public RowPersisting(PXCache cache, PXRowPersistingEventArgs args) : base(cache, args) { }
            public PXDBOperation Operation => Args.Operation;
        }
        public sealed class RowPersisted<TDac> : EventArgsOf<TDac, PXRowPersistedEventArgs> where TDac : class, IBqlTable
        {
            public RowPersisted(PXCache cache, PXRowPersistedEventArgs args) : base(cache, args) { }
            public PXTranStatus TranStatus => Args.TranStatus;
            public PXDBOperation Operation => Args.Operation;
        }
        public sealed class FieldDefaulting<TDac, TField> : EventArgsOf<TDac, PXFieldDefaultingEventArgs> where TDac : class, IBqlTable where TField : IBqlField
        {
            public FieldDefaulting(PXCache cache, PXFieldDefaultingEventArgs args) : base(cache, args) { }
            public object NewValue { get => Args.NewValue; set => Args.NewValue = value; }
        }
        public sealed class FieldUpdating<TDac, TField> : EventArgsOf<TDac, PXFieldUpdatingEventArgs> where TDac : class, IBqlTable where TField : IBqlField
        {
            public FieldUpdating(PXCache cache, PXFieldUpdatingEventArgs args) : base(cache, args) { }
            public object NewValue { get => Args.NewValue; set => Args.NewValue = value; }
            public object OldValue => Cache.GetValue(Args.Row, typeof(TField).Name);
        }
        public sealed class FieldVerifying<TDac, TField> : EventArgsOf<TDac, PXFieldVerifyingEventArgs> where TDac : class, IBqlTable where TField : IBqlField
        {
            public FieldVerifying(PXCache cache, PXFieldVerifyingEventArgs args) : base(cache, args) { }
            public object NewValue { get => Args.NewValue; set => Args.NewValue = value; }
            public object OldValue => Cache.GetValue(Args.Row, typeof(TField).Name);
        }
        public sealed class FieldUpdated<TDac, TField> : EventArgsOf<TDac, PXFieldUpdatedEventArgs> where TDac : class, IBqlTable where TField : IBqlField
        {
            public FieldUpdated(PXCache cache, PXFieldUpdatedEventArgs args) : base(cache, args) { }
            public object OldValue => Args.OldValue;
            public object NewValue => Cache.GetValue(Args.Row, typeof(TField).Name);
        }
        public sealed class FieldSelecting<TDac, TField> : EventArgsOf<TDac, PXFieldSelectingEventArgs> where TDac : class, IBqlTable where TField : IBqlField
        {
            public FieldSelecting(PXCache cache, PXFieldSelectingEventArgs args) : base(cache, args) { }
            public object ReturnValue { get => Args.ReturnValue; set => Args.ReturnValue = value; }
        }
    }
}
