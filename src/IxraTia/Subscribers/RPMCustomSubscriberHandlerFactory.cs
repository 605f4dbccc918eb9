using PX.BusinessProcess.Event;
using PX.BusinessProcess.Subscribers.ActionHandlers;
using PX.BusinessProcess.DAC;
using PX.BusinessProcess.Subscribers.Factories;
using PX.BusinessProcess.UI;
using PX.Data;
using IxraTia.DACs;

using System;
using System.Collections.Generic;
using System.Linq;


namespace IxraTia.Subscribers
{
    /// <summary>
    /// Factory class responsible for creating and managing custom subscriber handlers for the IxraTia system.
    /// Implements both the base subscriber action handler factory and extended functionality for creating new handler actions.
    /// </summary>
    internal class RPMCustomSubscriberHandlerFactory
        : IBPSubscriberActionHandlerFactoryWithCreateAction
    {
        /// <summary>
        /// Creates an event action handler based on the specified handler ID and configuration.
        /// </summary>
        /// <param name="handlerId">The unique identifier of the handler to retrieve from the database.</param>
        /// <param name="stopOnError">Flag indicating whether processing should stop when an error occurs.</param>
        /// <param name="eventDefinitionsProvider">Provider for event definitions used in the business process.</param>
        /// <returns>An instance of <see cref="RPMCustomEventAction"/> configured with the retrieved handler data.</returns>
        /// <exception cref="System.NullReferenceException">Thrown when the handler with the specified ID is not found in the database.</exception>
        /// <remarks>
        /// This method retrieves the handler data from RPMSyncSubscriber table based on the provided handler ID,
        /// then creates and configures a new RPMCustomEventAction instance for use in the business process.
        /// </remarks>
        public IEventAction CreateActionHandler(
            Guid handlerId,
            bool stopOnError,
            IEventDefinitionsProvider eventDefinitionsProvider)
        {
            // A bare graph is enough for this read because nothing is saved.
            var graph = PXGraph.CreateInstance<PXGraph>();
            // SingleOrDefault throws if two subscribers share the same note ID, and returns null
            // when none does.
            var syncSubscriber = (RPMSyncSubscriber)PXSelect<
                RPMSyncSubscriber,
                Where<RPMSyncSubscriber.noteid, Equal<Required<RPMSyncSubscriber.noteid>>>
            >.Select(graph, handlerId).AsEnumerable().SingleOrDefault();
            return new RPMCustomEventAction(
                handlerId,
                syncSubscriber);
        }

        /// <summary>
        /// Retrieves all registered sync subscriber handlers.
        /// </summary>
        /// <param name="graph">The PXGraph instance used for data access.</param>
        /// <returns>An enumerable collection of <see cref="BPHandler"/> objects representing all available handlers.</returns>
        /// <remarks>
        /// This method queries the database for all RPMSyncSubscriber records and transforms them into
        /// BPHandler objects. This is typically used to populate subscriber selection dropdowns or in other part of the application.
        /// </remarks>
        public IEnumerable<BPHandler> GetHandlers(PXGraph graph)
        {
            // Every subscriber is listed, including inactive ones.
            return PXSelect<RPMSyncSubscriber>
                .Select(graph)
                .FirstTableItems
                .Where(c => c != null)
                .Select(c => new BPHandler
                {
                    Id = c.Noteid,
                    Name = c.Name,
                    Type = Type
                });
        }

        /// <summary>
        /// Redirects the user to edit a handler.
        /// </summary>
        /// <param name="handlerId">The GUID/UUID of the handler to edit.</param>
        /// <remarks>
        /// This method is typically called when a user wants to modify an existing handler configuration.
        /// It opens the RPMSyncSubscriberMaint screen with the specified handler ID.
        /// </remarks>
        public void RedirectToHandler(Guid? handlerId)
        {
            var maintGraph = PXGraph.CreateInstance<RPMSyncSubscriberMaint>();
            // When no subscriber has this note ID, Current is null and the screen opens with no
            // record selected.
            maintGraph.RPMSyncSubscribers.Current = maintGraph.RPMSyncSubscribers.Search<RPMSyncSubscriber.noteid>(handlerId);
            PXRedirectHelper.TryRedirect(maintGraph, PXRedirectHelper.WindowMode.New);
        }

        /// <summary>
        /// Gets the unique type identifier for this handler factory.
        /// </summary>
        /// <value>The string identifier "RPMS" used to identify this type of handler.</value>
        public string Type => "RPMS";

        /// <summary>
        /// Gets the display name of this handler type.
        /// </summary>
        /// <value>The human-readable name "RPM Custom Subscriber" shown in the user interface.</value>
        public string TypeName => "RPM Custom Subscriber";

        /// <summary>
        /// Gets the name of the action used to create new custom subscriber handlers.
        /// </summary>
        /// <value>The action name "New RPM Subscription" that can be invoked to create a new handler.</value>
        public string CreateActionName => "New RPM Subscription";

        /// <summary>
        /// Gets the label displayed in the user interface for the create handler action.
        /// </summary>
        /// <value>The action label "RPM Custom Subscriber" shown to users when creating new handlers.</value>
        public string CreateActionLabel => "RPM Custom Subscriber";

        /// <summary>
        /// Gets the delegate function and event attributes for creating a new custom subscriber handler.
        /// </summary>
        /// <param name="maintGraph">The business process event maintenance graph instance.</param>
        /// <returns>A tuple containing the button delegate function and associated event subscriber attributes for creating a new handler.</returns>
        /// <remarks>
        /// The returned delegate opens a new RPMSyncSubscriberMaint screen for creating a custom
        /// subscriber handler and links it to the business process event maintenance graph. The handler
        /// type is set to indicate it's a custom handler configuration.
        /// </remarks>
        public Tuple<PXButtonDelegate, PXEventSubscriberAttribute[]> getCreateActionDelegate(
            BusinessProcessEventMaint maintGraph)
        {
            // The button only runs once an event with a screen is selected; otherwise it returns
            // without doing anything.
            return Tuple.Create((PXButtonDelegate)(adapter =>
            {
                if (maintGraph.Events?.Current?.ScreenID == null)
                    return adapter.Get();

                var graph = PXGraph.CreateInstance<RPMSyncSubscriberMaint>();
                var subscriberCache = graph.Caches<RPMSyncSubscriber>();

                // The note ID is assigned while the row is initialized, so it is available below
                // as the handler ID for the event link.
                var newRow = subscriberCache.InitNewRow(subscriberCache.CreateInstance() as RPMSyncSubscriber);
                subscriberCache.Insert(newRow);

                var subscriber = maintGraph.Subscribers.Cache.InitNewRow(new BPEventSubscriber());
                subscriber.Type = Type;
                subscriber.HandlerID = newRow.Noteid;

                // The event subscriber row is inserted into the popup graph's cache, not the event
                // graph, so it is saved only when the popup saves.
                graph.Caches[typeof(BPEventSubscriber)].Insert(subscriber);
                
                PXRedirectHelper.TryRedirect(graph, PXRedirectHelper.WindowMode.Popup);

                // Refreshing when the popup closes makes the event screen show the new subscriber.
                return adapter.Get();
            }), new PXEventSubscriberAttribute[] { new PXButtonAttribute { OnClosingPopup = PXSpecialButtonType.Refresh } });
        }
    }
}
