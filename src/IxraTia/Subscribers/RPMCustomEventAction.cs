using PX.BusinessProcess.Subscribers.ActionHandlers;
using PX.BusinessProcess.DAC;
using PX.BusinessProcess.UI;
using PX.Common;
using PX.Data;
using PX.Data.WorkflowAPI;
using PX.Objects.FS;
using PX.PushNotifications;
using PX.SM;
using IxraTia.DACs;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace IxraTia.Subscribers
{
    /// <summary>
    /// Represents a custom event action that processes matched business process rows,
    /// creates synchronization queue entries, and inserts them for further processing.
    /// </summary>
    public class RPMCustomEventAction :
        PX.BusinessProcess.Subscribers.ActionHandlers.IEventAction
    {
        /// <inheritdoc />
        /// <summary>
        /// Gets or sets the unique identifier for this event action instance.
        /// </summary>
        public Guid Id { get; set; }

        /// <inheritdoc />
        /// <summary>
        /// Gets the display name of this event action, derived from the subscriber configuration.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// The subscriber configuration DAC containing sync entity settings.
        /// </summary>
        private readonly IxraTia.DACs.RPMSyncSubscriber _syncSubscriber;

        /// <inheritdoc />
        /// <summary>
        /// Processes a batch of matched business process rows by creating synchronization
        /// queue entries and persisting them to the database.
        /// </summary>
        /// <param name="eventRows">Array of matched rows from business process event evaluation.</param>
        /// <param name="cancellation">Cancellation token for long-running operations.</param>
        /// <remarks>
        /// For each event row with a non-null NewRow dictionary, this method:
        /// - Extracts the key-value pairs from the row
        /// - Creates a sync queue entry via CreateSyncQueue
        /// - Inserts the queue entry into the RPMSyncQueues graph
        /// - Persists all entries to the database via graph actions
        /// </remarks>
        public void Process(
            PX.Data.BusinessProcess.MatchedRow[] eventRows,
            CancellationToken cancellation)
        {
            // Create a collection to store the queue entries
            var rPMSyncQueues = new List<RPMSyncQueue>();

            // For each row iterate and append to the mapping
            foreach (var row in eventRows)
            {
                // Rows without new values, such as deletions, produce no queue entry.
                if (row.NewRow != null)
                {
                    // Extract all key-value pairs of filtered row and convert dictionary
                    IDictionary<string, object> dictValues = row.NewRow
                        .GroupBy(c => c.Key.FieldName)
                        .ToDictionary(g => g.Key, g => g.First().Value);
                    // Keys are field names only, so of two fields with the same name from
                    // different tables the first one in row order is kept.

                    // We don't care about the key name, we just get the first value from the row.
                    object entityRecordID = dictValues.First().Value;

                    // Use the configured primary record field name if available
                    var primaryRecordField = _syncSubscriber.PrimaryRecordFieldName ?? string.Empty;

                    // ensure camel-case
                    if (primaryRecordField.Length > 0)
                        primaryRecordField = char.ToLowerInvariant(primaryRecordField[0]) + primaryRecordField.Substring(1);

                    // Without a configured field the first value in the row is used, which depends
                    // on the order the event supplies its fields.
                    if (!string.IsNullOrWhiteSpace(primaryRecordField))
                    {
                        // The key must be the camel-cased name or end with it after the table
                        // prefix ("BAccount_acctCD"); the first match in row order wins.
                        var matchedEntry = dictValues.FirstOrDefault(a => a.Key == primaryRecordField || a.Key.EndsWith("_" + primaryRecordField));
                        // A KeyValuePair is a struct, so "not found" is detected by comparing
                        // against the default pair with a null key.
                        if (matchedEntry.Equals(default(KeyValuePair<string, object>)))
                        {
                            // Throwing here aborts the whole batch before anything is queued.
                            throw new PXException($"Primary record field '{primaryRecordField}' was not found in the new row values.");
                        }

                        if (matchedEntry.Value == null)
                        {
                            throw new PXException($"Primary record field '{primaryRecordField}' was found but its value is null.");
                        }

                        entityRecordID = matchedEntry.Value;
                    }

                    // Entity id used for the queue
                    int? entityID = (int)CustomEventAction.EntityType.CustomEntity;

                    // Use configured subscriber metadata for entity type and sync set
                    string entityType = _syncSubscriber.SyncEntityType;
                    // The sync set may be null; the seeded subscribers always leave it null.
                    string syncSetName = _syncSubscriber.SyncSetName;

                    // Add the item to the list
                    rPMSyncQueues.Add(CreateSyncQueue(entityID, entityRecordID, entityType, syncSetName));
                }
            }

            // If the list contains any entries
            if (rPMSyncQueues.Any())
            {
                // Create the graph
                RPMSyncQueueMaint graph = PXGraph.CreateInstance<RPMSyncQueueMaint>();

                // Loop through the entries and add
                foreach (var entry in rPMSyncQueues)
                {
                    // Entries are only held in the cache until the save below, so one failing
                    // insert or save stores none of the batch.
                    graph.RPMSyncQueues.Insert(entry);
                }
                // Commit the changes outside the loop. 
                graph.Actions.PressSave();
            }
        }

        /// <summary>
        /// Creates a new RPMSyncQueue instance with the complete sync metadata.
        /// </summary>
        /// <param name="entityID">The system entity type identifier.</param>
        /// <param name="entityRecordID">The record identifier; values other than integers are wrapped in single quotes.</param>
        /// <param name="entityType">The entity type to synchronize (e.g., "Item", "Currency", "GL Account").</param>
        /// <param name="syncSetName">Optional name of a predefined sync set to use.</param>
        /// <returns>A configured RPMSyncQueue instance ready for persistence.</returns>
        public RPMSyncQueue CreateSyncQueue(int? entityID, object entityRecordID, string entityType, string syncSetName)
        {
            // Values that carry both a display and an internal form are reduced to the internal
            // value before they are formatted.
            if (entityRecordID is ValueWithInternal valueWithInternalEntityRecordID)
            {
                entityRecordID = valueWithInternalEntityRecordID.InternalValue;
            }
            // Every value that is not an int is quoted, so a string "EUR" becomes 'EUR' while 42
            // stays 42.
            if (!(entityRecordID is int))
            {
                // Null becomes '' because concatenating null yields an empty string.
                entityRecordID = "'" + entityRecordID + "'";
            }
            // use object property initializer to set all values at once
            return new RPMSyncQueue
            {
                EntityID = entityID,
                EntityRecordID = entityRecordID.ToString(),
                Status = 0,
                UsrEntityType = entityType,
                UsrSyncSetName = syncSetName
            };
        }

        /// <summary>
        /// Initializes a new instance of the RPMCustomEventAction class.
        /// </summary>
        /// <param name="id">The unique identifier for this event action.</param>
        /// <param name="syncSubscriber">The subscriber configuration containing sync entity settings.</param>
        public RPMCustomEventAction(Guid id,
            RPMSyncSubscriber syncSubscriber)
        {
            // The subscriber must not be null; reading its name here throws when the handler ID
            // was not found.
            Id = id;
            Name = syncSubscriber.Name;
            _syncSubscriber = syncSubscriber;
        }
    }
}
