// Stand-in of the host ERP framework (plain, in memory), written from this package's calls.
using System;
using System.Collections.Generic;
using System.Threading;
using PX.BusinessProcess.DAC;
using PX.BusinessProcess.Event;
using PX.BusinessProcess.Subscribers.ActionHandlers;
using PX.BusinessProcess.UI;
using PX.Data;
using PX.Data.BusinessProcess;

namespace PX.Data.BusinessProcess
{
    /// <summary>A row that matched a business event: its new values by field.</summary>
    public class MatchedRow
    {
        public MatchedRow(List<KeyValuePair<EventField, object>> newRow)
        {
            NewRow = newRow;
        }

        /// <summary>The row's values in field order; null when the row has no new values (a deletion).</summary>
        public List<KeyValuePair<EventField, object>> NewRow { get; }
    }

    /// <summary>Key of a value in MatchedRow.NewRow, e.g. "Currency_curyID".</summary>
    public class EventField
    {
        public EventField(string fieldName)
        {
            FieldName = fieldName;
        }

        public string FieldName { get; }
    }
}

namespace PX.BusinessProcess.Event
{
    /// <summary>Gives a handler the event definitions (nothing the package's handlers read).</summary>
    public interface IEventDefinitionsProvider
    {
    }
}

namespace PX.BusinessProcess.Subscribers.ActionHandlers
{
    /// <summary>What a subscriber does when its business event fires.</summary>
    public interface IEventAction
    {
        Guid Id { get; set; }
        string Name { get; }
        void Process(MatchedRow[] eventRows, CancellationToken cancellation);
    }

    /// <summary>A value of an event row that has a display form and an internal form.</summary>
    public class ValueWithInternal
    {
        public ValueWithInternal(object value, object internalValue)
        {
            Value = value;
            InternalValue = internalValue;
        }

        public object Value { get; }

        public object InternalValue { get; }
    }
}

namespace PX.BusinessProcess.Subscribers.Factories
{
    /// <summary>
    /// A subscriber type of the business events: lists its handlers, creates the action of a handler,
    /// opens a handler, and gives the business event screen a button creating a new handler.
    /// </summary>
    public interface IBPSubscriberActionHandlerFactoryWithCreateAction
    {
        IEventAction CreateActionHandler(Guid handlerId, bool stopOnError, IEventDefinitionsProvider eventDefinitionsProvider);
        IEnumerable<BPHandler> GetHandlers(PXGraph graph);
        void RedirectToHandler(Guid? handlerId);
        string Type { get; }
        string TypeName { get; }
        string CreateActionName { get; }
        string CreateActionLabel { get; }
        Tuple<PXButtonDelegate, PXEventSubscriberAttribute[]> getCreateActionDelegate(BusinessProcessEventMaint maintGraph);
    }
}

namespace PX.BusinessProcess.DAC
{
    /// <summary>A handler a subscriber type offers.</summary>
    public class BPHandler
    {
        public Guid? Id { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }
    }

    [Serializable]
    [PXCacheName("Business Event")]
    public class BPEvent : PXBqlTable, IBqlTable
    {
        // A new event gets a new Guid, which its subscriber rows default from.
        [PXDBGuid(true, IsKey = true)]
        public virtual Guid? EventID { get; set; }
        public abstract class eventID : PX.Data.BQL.BqlGuid.Field<eventID> { }

        [PXDBString(255, IsUnicode = true)]
        [PXUIField(DisplayName = "Name")]
        public virtual string Name { get; set; }
        public abstract class name : PX.Data.BQL.BqlString.Field<name> { }

        [PXDBString(8)]
        [PXUIField(DisplayName = "Screen ID")]
        public virtual string ScreenID { get; set; }
        public abstract class screenID : PX.Data.BQL.BqlString.Field<screenID> { }
    }

    [Serializable]
    [PXCacheName("Business Event Subscriber")]
    public class BPEventSubscriber : PXBqlTable, IBqlTable
    {
        // Defaults from the business event the screen shows, so a new subscriber row is linked to it.
        [PXDBGuid(IsKey = true)]
        [PXDefault(typeof(BPEvent.eventID))]
        public virtual Guid? EventID { get; set; }
        public abstract class eventID : PX.Data.BQL.BqlGuid.Field<eventID> { }

        [PXDBGuid(IsKey = true)]
        [PXUIField(DisplayName = "Handler ID")]
        public virtual Guid? HandlerID { get; set; }
        public abstract class handlerID : PX.Data.BQL.BqlGuid.Field<handlerID> { }

        [PXDBString(50)]
        [PXUIField(DisplayName = "Type")]
        public virtual string Type { get; set; }
        public abstract class type : PX.Data.BQL.BqlString.Field<type> { }
    }
}

namespace PX.BusinessProcess.UI
{
    /// <summary>The business event screen: the event and its subscribers.</summary>
    public class BusinessProcessEventMaint : PXGraph<BusinessProcessEventMaint>
    {
        public PXSelect<BPEvent> Events;

        public PXSelect<BPEventSubscriber, Where<BPEventSubscriber.eventID, Equal<Current<BPEvent.eventID>>>> Subscribers;
    }
}
