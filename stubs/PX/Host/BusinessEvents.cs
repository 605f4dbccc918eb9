// Stand-in of the host ERP framework (plain, in memory), written from this package's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using PX.BusinessProcess.DAC;
using PX.BusinessProcess.Subscribers.ActionHandlers;
using PX.BusinessProcess.Subscribers.Factories;
using PX.Data;
using PX.Data.BusinessProcess;

namespace PX.BusinessProcess.UI
{
    /// <summary>
    /// The host's business events engine, as the example host and the tests drive it: finds the
    /// subscriber types (factories) in the loaded assemblies, lists their handlers, fires an event
    /// for a subscriber, and presses a subscriber type's create button on the business event screen.
    /// </summary>
    public static class BusinessEvents
    {
        /// <summary>One instance of every factory class (internal ones too) in the loaded assemblies.</summary>
        public static List<IBPSubscriberActionHandlerFactoryWithCreateAction> FindFactories()
        {
            var factories = new List<IBPSubscriberActionHandlerFactoryWithCreateAction>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type type in LoadableTypes(assembly))
                {
                    if (type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters
                        && typeof(IBPSubscriberActionHandlerFactoryWithCreateAction).IsAssignableFrom(type))
                    {
                        factories.Add((IBPSubscriberActionHandlerFactoryWithCreateAction)Activator.CreateInstance(type, nonPublic: true));
                    }
                }
            }
            return factories;
        }

        /// <summary>The factory whose Type is subscriberType (e.g. "RPMS"); an exception when there is none.</summary>
        public static IBPSubscriberActionHandlerFactoryWithCreateAction FindFactory(string subscriberType)
        {
            IBPSubscriberActionHandlerFactoryWithCreateAction factory = FindFactories().FirstOrDefault(f => f.Type == subscriberType);
            if (factory == null)
                throw new PXException($"No business event subscriber type '{subscriberType}' is loaded.");
            return factory;
        }

        /// <summary>The handlers the factory lists, read through a bare graph.</summary>
        public static List<BPHandler> GetHandlers(IBPSubscriberActionHandlerFactoryWithCreateAction factory)
        {
            return factory.GetHandlers(PXGraph.CreateInstance<PXGraph>()).ToList();
        }

        /// <summary>
        /// Fires a business event for the subscriber (type and handler): the factory of that type creates
        /// the handler's action, which processes one matched row per given row (field name/value pairs, in order).
        /// Returns the action that ran; its exceptions reach the caller.
        /// </summary>
        public static IEventAction RaiseEvent(string subscriberType, Guid handlerId, IEnumerable<IEnumerable<KeyValuePair<string, object>>> rows)
        {
            IEventAction action = FindFactory(subscriberType).CreateActionHandler(handlerId, true, null);
            MatchedRow[] matchedRows = rows
                .Select(row => new MatchedRow(row.Select(v => new KeyValuePair<EventField, object>(new EventField(v.Key), v.Value)).ToList()))
                .ToArray();
            action.Process(matchedRows, CancellationToken.None);
            return action;
        }

        /// <summary>Opens a handler of the subscriber type, as the business event screen's link does; the redirect reaches the caller.</summary>
        public static void OpenHandler(string subscriberType, Guid? handlerId)
        {
            FindFactory(subscriberType).RedirectToHandler(handlerId);
        }

        /// <summary>
        /// Presses the create button of the subscriber type on the business event screen (the event the
        /// screen shows is Events.Current). A redirect the button raises reaches the caller.
        /// </summary>
        public static void PressCreateAction(BusinessProcessEventMaint graph, string subscriberType)
        {
            PXButtonDelegate button = FindFactory(subscriberType).getCreateActionDelegate(graph).Item1;
            IEnumerable result = button(new PXAdapter(graph.Events.View));
            foreach (object row in result)
            {
            }
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
