/*
 * Runs when the customization is published and seeds six sync subscribers, one each for currency,
 * customer, GL account, item, location and schedule. Each one gets a fixed handler GUID. All
 * inserts share one maintenance graph and are saved together at the end. Any exception is caught
 * and logged, so publishing continues without the subscribers.
 */
using PX.Data;
using System;
using System.Linq;
using Customization;
using IxraTia.DACs;
using System.Dynamic;

namespace IxraTia
{
    public class RPMCustomizationPluginExtension : CustomizationPlugin
    {

        /// <inheritdoc />
        public override void UpdateDatabase()
        {
            // Any failure before Persist completes is only logged. Rows already inserted into the
            // cache are then discarded along with the graph.
            try
            {
                PXTrace.WriteInformation("UpdateDatabase Event");

                // One graph holds all six inserts, so a single Persist writes them together.
                RPMSyncSubscriberMaint graph = PXGraph.CreateInstance<RPMSyncSubscriberMaint>();

                // The GUID becomes the row's Noteid, so it is the handler ID that the factory
                // later searches for.
                EnsureSubscriber(graph, "Currency Sync", "Currency", "CuryID",
                    new Guid("1ABC1736-BCD6-F011-BB0B-02FFE91C7B4F"));
                EnsureSubscriber(graph, "Customer Sync", "Customer", "AcctCD",
                    new Guid("4BC1A865-B9D6-F011-BB0B-02FFE91C7B4F"));
                EnsureSubscriber(graph, "GL Account Sync", "GL Account", "AccountCD",
                    new Guid("BF13564B-B5D6-F011-BB0B-02FFE91C7B4F"));
                EnsureSubscriber(graph, "Item Sync", "Item", "InventoryCD",
                    new Guid("76F7E3B7-B3D6-F011-BB0B-02FFE91C7B4F"));
                EnsureSubscriber(graph, "Location Sync", "Location", "SiteID",
                    new Guid("7DE9ECFA-B2D6-F011-BB0B-02FFE91C7B4F"));
                EnsureSubscriber(graph, "Schedule Sync", "Schedule", "PriceClassID",
                    new Guid("47A0EEA0-B2D6-F011-BB0B-02FFE91C7B4F"));

                // Without this call the inserted rows would exist only in the graph's cache.
                graph.Persist();
            }
            catch
            {
                // Log that the subscribers have to be added manually
                WriteLog("Issue attempting to add an RPM Sync Subscriber. Will need to manually add.");
            }

        }
        /// <summary>
        /// Inserts one subscriber into the graph's cache unless a row with the same name is found.
        /// Running it again therefore adds nothing for names already present.
        /// </summary>
        void EnsureSubscriber(RPMSyncSubscriberMaint graph,
            string name,
            string entityType,
            string primaryField,
            Guid handlerNoteID)
        {
            var existing = PXSelect<
                    RPMSyncSubscriber,
                    Where<RPMSyncSubscriber.name, Equal<Required<RPMSyncSubscriber.name>>>
                >
                .Select(graph, name)
                .FirstOrDefault();

            // A match on name alone is enough to skip, even when the entity type, field or GUID
            // differ from the values passed in.
            if (existing != null)
            {
                WriteLog($"RPM Sync Subscriber '{name}' already exists – skipping");
                return;
            }

            // Noteid is set explicitly, so the stored value is the given handler GUID rather than
            // one the note attribute would create.
            var row = new RPMSyncSubscriber
            {
                Name = name,
                SyncEntityType = entityType,
                SyncSetName = null,
                PrimaryRecordFieldName = primaryField,
                Active = true,
                Noteid = handlerNoteID
            };

            graph.RPMSyncSubscribers.Insert(row);
            WriteLog($"RPM Sync Inserted subscriber '{name}'");
        }

    }
}
