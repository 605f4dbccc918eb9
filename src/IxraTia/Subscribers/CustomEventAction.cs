/*
 * Turns business event rows into RPMSyncQueue records. Process walks each matched row, flattens
 * its new values into a field-name dictionary, and picks an entity ID and record ID. It reads them
 * from the template's Subject and NTo for a custom entity, or otherwise from the subscriber's
 * Name. Queued records are then inserted and saved through an RPMSyncQueueMaint graph. The "RPM
 * Sync Queue" subscriber instead rebuilds a queue record from the row and posts it as JSON through
 * RPMWebServicesHelper with a branch-matched RPMSetting, then deletes the stored queue row on
 * success or marks it failed with a note. The notification passed to the constructor supplies
 * Name, Subject, NTo and Body for every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json;
using PX.BusinessProcess.Subscribers.ActionHandlers;
using PX.Common;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using PX.Data.BusinessProcess;
using PX.Objects.CR;
using IxraTia.Common;
using IxraTia.DACs;
using PX.SM;

namespace IxraTia.Subscribers
{
    public class CustomEventAction : IEventAction
    {
        #region Enum
        /// <summary>
        /// Values are stored in RPMSyncQueue.EntityID. The custom-entity path can store any integer
        /// parsed from NTo, so stored IDs are not limited to these members.
        /// </summary>
        public enum EntityType
        {
            Currency = 0,
            Customer = 1,
            GLAccount = 3,
            HistoricalSales = 4,
            Item = 5,
            Location = 9,
            PriceSchedule = 10,
            CustomEntity = 13
        }
        #endregion

        #region Fields
        /// <summary>
        /// Kept for the object's lifetime; Process reads its Subject, NTo and Body again on every
        /// row.
        /// </summary>
        private readonly Notification _notificationTemplate;
        #endregion
        #region Ctors
           /// <summary>
           /// Name is taken from the notification once here and later selects the branch of the
           /// legacy switch in Process; a null notification fails on the next line.
           /// </summary>
           public CustomEventAction(Guid id, Notification notification)
           {
               Id = id;
               Name = notification.Name;
               _notificationTemplate = notification;

           }
           #endregion
        #region Properties
        public Guid Id { get; set; }
        public string Name { get; protected set; }
        #endregion
        #region Methods
        public void Process(MatchedRow[] eventRows, CancellationToken cancellation)
        {
            foreach (MatchedRow row in eventRows)
            {
                // A new graph per row keeps one row's cached inserts and updates from carrying
                // into the next; records saved for earlier rows stay saved if a later row throws.
                RPMSyncQueueMaint graph = PXGraph.CreateInstance<RPMSyncQueueMaint>();
               

                // Rows without NewRow are skipped and queue nothing.
                if (row.NewRow != null)
                {
                    // Keys are field names; of two fields with the same name the first one is kept.
                    // Every lookup below uses Contains, so a partial name can match, and the first
                    // matching key wins.
                    IDictionary<string, object> dict = row.NewRow.GroupBy(c => c.Key.FieldName).ToDictionary(g => g.Key, g => g.First().Value);

                    // Starts at 13 (CustomEntity); TryParse below overwrites it, leaving 0 when
                    // parsing fails, but that case throws right after.
                    int entityID = (int)EntityType.CustomEntity;
                    string entityRecordID = string.Empty;
                    List<RPMSyncQueue> InsertQueues = new List<RPMSyncQueue>();

                    #region When using a Custom Entity, allow setter to use Sync Set Entity Type ID in To Field of Business Event.
                    // A non-blank Subject chooses the custom-entity path and is stored as
                    // UsrEntityType. Example: Subject "Vendor" and NTo "20" queue entity 20 with
                    // the first dictionary value as record ID.
                    if (!string.IsNullOrWhiteSpace(_notificationTemplate.Subject))
                    {
                        // Check to see if the "To" in the Subscriber is an integer (EntityType) and if so, use it.
                        if (int.TryParse(_notificationTemplate.NTo, out entityID))
                        {
                            // Uses the first dictionary entry in grouping order; an empty
                            // dictionary makes First throw, and a null value leaves the record ID
                            // null, which throws later in the insert loop.
                            entityRecordID = dict.First().Value?.ToString();
                            InsertQueues.Add(CreateSyncQueue(graph, entityID, entityRecordID, _notificationTemplate.Subject));
                        }
                        else
                        {
                            throw new PXException("When usign a Custom Entity, add the Sync Set Entity ID to the body of the subscriber.");
                        }
                    }
                    #endregion
                    #region When subscribing to a predefined entity, pull out the required information from the MatchedRow (Legacy).
                    else
                    {
                        // Matching is exact and case-sensitive, so a renamed subscriber falls
                        // through to the default case and throws.
                        switch (Name)
                        {
                            case "RPM Data Sync - Currency":
                                entityID = (int)EntityType.Currency;
                                // The currency code is wrapped in single quotes, so USD is queued
                                // as 'USD'. If no key matches, FirstOrDefault yields a pair with a
                                // null Value and ToString throws.
                                entityRecordID = "'" + dict.FirstOrDefault(a => a.Key.Contains("Currency_curyID")).Value.ToString() + "'";
                                InsertQueues.Add(CreateSyncQueue(graph, entityID, entityRecordID));
                                break;

                            case "RPM Data Sync - Customer":
                                entityID = (int)EntityType.Customer;
                                entityRecordID = dict.FirstOrDefault(a => a.Key.Contains("bAccountID")).Value.ToString();
                                // A record ID of "0" triggers a lookup of the business account by
                                // the row's note ID. If the note ID is not a GUID or no account
                                // matches, the ID stays "0".
                                if (entityRecordID == "0")
                                {
                                    string noteID = dict.FirstOrDefault(a => a.Key.Contains("NoteIdFieldOfTheRecord")).Value.ToString();
                                    if (Guid.TryParse(noteID, out var noteIDsearchable))
                                    {
                                        BAccount account = PXSelect<BAccount,
                                                    Where<BAccount.noteID, Equal<Required<BAccount.noteID>>>>
                                                .Select(graph, noteIDsearchable);
                                        if (account != null)
                                        {
                                            entityRecordID = account.BAccountID.ToString();
                                        }
                                    }
                                }

                                InsertQueues.Add(CreateSyncQueue(graph, entityID, entityRecordID));
                                break;

                            case "RPM Data Sync - Location":
                                entityID = (int)EntityType.Location;
                                entityRecordID = dict.FirstOrDefault(a => a.Key.Contains("INSite_siteID")).Value.ToString();
                                InsertQueues.Add(CreateSyncQueue(graph, entityID, entityRecordID));
                                break;

                            case "RPM Data Sync - GL Account":
                                // At most one GL account row is queued while any exists. Its
                                // record ID stays the empty string, which still passes the null
                                // check below.
                                PXResultset<RPMSyncQueue> accounts = PXSelect<RPMSyncQueue, Where<RPMSyncQueue.entityID, Equal<Required<RPMSyncQueue.entityID>>>>.Select(graph, (int)EntityType.GLAccount);

                                // Checks the whole queue for any GL account entry, whatever its
                                // status.
                                if (!accounts.Any())
                                {
                                    entityID = (int)EntityType.GLAccount;
                                    InsertQueues.Add(CreateSyncQueue(graph, entityID, entityRecordID));
                                }
                                break;

                            case "RPM Data Sync - Item":
                                entityID = (int)EntityType.Item;
                                // The partial key matches both "InventoryID" and "inventoryID"
                                // field names.
                                entityRecordID = dict.FirstOrDefault(a => a.Key.Contains("nventoryID")).Value.ToString();
                                InsertQueues.Add(CreateSyncQueue(graph, entityID, entityRecordID));
                                break;

                            case "RPM Data Sync - Price Schedule":
                                entityID = (int)EntityType.PriceSchedule;
                                entityRecordID = "'" + dict.FirstOrDefault(a => a.Key.Contains("ARPriceClass_priceClassID")).Value.ToString() + "'";
                                InsertQueues.Add(CreateSyncQueue(graph, entityID, entityRecordID));
                                break;

                            // This case posts directly and adds nothing to InsertQueues, so the
                            // insert loop below does nothing for it.
                            case "RPM Sync Queue":
                                RPMSyncQueue newSyncQueue = new RPMSyncQueue();
                                string entityIDReference = dict.FirstOrDefault(a => a.Key.Contains("RPMSyncQueue_entityID"))
                                              .Value?.ToString()
                                          ?? string.Empty;

                                string entityRecordReference = dict.FirstOrDefault(a => a.Key.Contains("RPMSyncQueue_entityRecordID"))
                                                                    .Value?.ToString()
                                                                ?? string.Empty;

                                string createdDateTime = dict.FirstOrDefault(a => a.Key.Contains("RPMSyncQueue_createdDateTime"))
                                                             .Value?.ToString()
                                                         ?? string.Empty;

                                // Falls back from a key containing "NoteIdFieldOfTheRecord" to one
                                // containing the lowercase "noteid", and then to the empty string.
                                string noteIDReference = dict.FirstOrDefault(a => a.Key.Contains("NoteIdFieldOfTheRecord"))
                                                             .Value?.ToString()
                                                         ?? dict.FirstOrDefault(a => a.Key.Contains("noteid"))
                                                             .Value?.ToString()
                                                         ?? string.Empty;

                                string branchIDReference = dict.FirstOrDefault(a => a.Key.Contains("RPMSyncQueue_branchID"))
                                                               .Value?.ToString()
                                                           ?? string.Empty;

                                string statusReference = dict.FirstOrDefault(a => a.Key.Contains("RPMSyncQueue_status"))
                                                             .Value?.ToString()
                                                         ?? string.Empty;

                                // Parsing uses the current culture; an empty or unparsable value
                                // throws, as do the Guid.Parse and int.Parse calls below on empty
                                // input.
                                DateTime createdDateTimeAsDateTime = DateTime.Parse(createdDateTime);
                                // Names map to fixed codes, e.g. "Customer" becomes 98; any other
                                // text must be numeric, e.g. "55" becomes 55.
                                newSyncQueue.EntityID = GetSyncQueueEntityIDForRPM(entityIDReference);
                                // An unrecognised status becomes -1, which is not 2, so the record
                                // is still posted.
                                newSyncQueue.Status = GetSyncQueueStatusForRPM(statusReference);
                                newSyncQueue.EntityRecordID = entityRecordReference;
                                newSyncQueue.CreatedDateTime = createdDateTimeAsDateTime;
                                newSyncQueue.Noteid = Guid.Parse(noteIDReference);
                                newSyncQueue.BranchID = int.Parse(branchIDReference);

                                PostToSyncQueueInRPM(graph, newSyncQueue);
                                break;

                            default:
                                throw new PXException("The name of the Business Event Subscriber does not match any predefined names. If using Custom Entity, be sure to set the Subscriber's Subject as the Name of the Entity, and the To field as the matching Sync Set Entity ID.");
                        }
                    }
                    #endregion

                    if (InsertQueues.Any())
                    {
                        foreach (RPMSyncQueue item in InsertQueues)
                        {
                            string noteText = string.Empty;

                            // Throwing here stops the remaining items and rows, but items already
                            // saved in this loop stay saved.
                            if (item?.EntityRecordID == null)
                            {
                                throw new PXException("A Sync Queue was Created without a Record ID.");
                            }

                            // Reached by a custom entity, or by NTo parsing to 13. With a blank
                            // Body, the record is stored as failed (status 2) with an explanatory
                            // note instead of as pending.
                            if (item.EntityID == (int)EntityType.CustomEntity && string.IsNullOrWhiteSpace(_notificationTemplate.Body))
                            {
                                item.Status = 2;
                                noteText = "Currently, if you are using a Custom Entity you must set the Sync Set Entity Type ID as the To of the Business Event Custom Subscriber Template.";
                            }

                            // The row is saved first, then the note is attached to the inserted
                            // row and saved again, so a note costs a second save.
                            RPMSyncQueue insertedQueue = graph.RPMSyncQueues.Insert(item);
                            graph.Actions.PressSave();

                            if (!string.IsNullOrWhiteSpace(noteText))
                            {
                                PXNoteAttribute.SetNote(graph.GetPrimaryCache(), insertedQueue, noteText);
                                graph.RPMSyncQueues.Update(insertedQueue);
                                graph.Actions.PressSave();
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Builds an unsaved record with status 0; the caller inserts and saves it. entityType
        /// defaults to empty for the predefined entities.
        /// </summary>
        public RPMSyncQueue CreateSyncQueue(RPMSyncQueueMaint syncQueueGraph, int? entityID, string entityRecordID, string entityType = "")
        {
            RPMSyncQueue syncQueue = new RPMSyncQueue();
            syncQueue.EntityID = entityID;
            syncQueue.EntityRecordID = entityRecordID;
            syncQueue.Status = 0;
            syncQueue.UsrEntityType = entityType;

            return syncQueue;
        }

        /// <summary>
        /// Records already marked failed (status 2) are not posted; any other status, including -1,
        /// is.
        /// </summary>
        private void PostToSyncQueueInRPM(RPMSyncQueueMaint syncQueueGraph, RPMSyncQueue newSyncQueue)
        {
            //if the status of the record is NOT Failed, post to RPM Web Services for processing.
            if (newSyncQueue.Status != 2)
            {
                // The stored queue row with the same note ID is the one later updated or deleted,
                // not the newSyncQueue object itself.
                RPMSyncQueue syncQueueRecord = SelectFrom<RPMSyncQueue>.Where<RPMSyncQueue.noteid.IsEqual<P.AsGuid>>.View
                    .Select(syncQueueGraph, newSyncQueue.Noteid)
                    .TopFirst;

                //check to see if the settings exist for the queue row's branch in the ERP
                var setting = SelectFrom<RPMSetting>.Where<RPMSetting.branchID.IsEqual<P.AsInt>>
                    .View
                    .Select(syncQueueGraph, newSyncQueue.BranchID)
                    .TopFirst;

                //if the alrovan setting don't exist for the branch, try to default to the any alrovan settings where branch ID = null
                if (setting == null || setting.RPMCompanyID == null || setting?.WebServiceURL == null)
                {
                    // The fallback takes the first RPMSetting row with no branch filter. It is
                    // used only if it has both a company ID and a web service URL.
                    setting = SelectFrom<RPMSetting>.View
                        .Select(syncQueueGraph)
                        .TopFirst;
                }

                //if the alrovan settings exist at all for a given branch within Acumatica
                if (setting != null && setting.RPMCompanyID != null && setting?.WebServiceURL != null)
                {
                    // Entity IDs 100 (GL Account) and 141 (All) get entity type 92; every other ID
                    // gets 89.
                    int createdForEntityType;
                    switch (newSyncQueue.EntityID)
                    {
                        case 100:
                        case 141:
                            createdForEntityType = 92;
                            break;
                        default:
                            createdForEntityType = 89;
                            break;
                    }
                    //build new SyncQueue object to push to web service
                    var detailLine = new
                    {
                        createdDateTime = newSyncQueue.CreatedDateTime,
                        entityID = newSyncQueue.EntityID,
                        entityType = createdForEntityType,
                        entityRecordID = newSyncQueue.EntityRecordID,
                        status = 93
                    };

                    // Serialises to camel-case JSON, e.g.
                    // {"createdDateTime":…,"entityID":98,"entityType":89,"entityRecordID":"42","status":93},
                    // with status always 93.
                    string jsonRequest = JsonConvert.SerializeObject(detailLine);

                    //use webservice to push to RPM syncqueue
                    HttpResponseMessage response = RPMWebServicesHelper.PostSyncQueueService(jsonRequest, setting).Result;

                    // A null response or a non-success status code counts as failure. The call
                    // blocks on .Result, so this runs synchronously inside Process.
                    if (response == null || response.IsSuccessStatusCode == false)
                    {
                        // With a null response the body is null and the note ends right after the
                        // colon.
                        string responseBody = response?.Content.ReadAsStringAsync().Result;
                        PXNoteAttribute.SetNote(syncQueueGraph.GetPrimaryCache(), syncQueueRecord, "Error occurred calling the web service: " + responseBody);

                        //Error occurred processing from Acumatica to RPM, set status to Failed.
                        syncQueueRecord.Status = 2;
                        // Marks the local queue row failed so it is not posted again by this path.
                        syncQueueGraph.RPMSyncQueues.Update(syncQueueRecord);
                        syncQueueGraph.Actions.PressSave();
                    }
                    else
                    {
                        //Delete synchvalue if it was successful in RPM.
                        syncQueueGraph.RPMSyncQueues.Delete(syncQueueRecord);
                        // On success the local queue row is removed, so a posted entry exists only
                        // on the remote side.
                        syncQueueGraph.Actions.PressSave();
                    }
                }
                else
                {
                    // The note names the queue row's branch by its code.
                    string branchCD = PXAccess.GetBranchCD(newSyncQueue.BranchID);
                    // The note is written on the queue row found by note ID and names the branch
                    // by its code.
                    PXNoteAttribute.SetNote(syncQueueGraph.GetPrimaryCache(), syncQueueRecord, "Alrovan Settings found for Branch named " + branchCD + " could not be found or are incomplete.");
                    //RPM Settings not initialized properly, either settings missing or company ID missing.
                    syncQueueRecord.Status = 2;
                    syncQueueGraph.RPMSyncQueues.Update(syncQueueRecord);
                    syncQueueGraph.Actions.PressSave();
                }
            }
        }

        /// <summary>
        /// Maps a display name to the code expected by the remote service, e.g. "All" to 141; any
        /// other text goes through int.Parse, so non-numeric text throws FormatException.
        /// </summary>
        private int GetSyncQueueEntityIDForRPM(string syncQueueEntityValue)
        {
            int entityID = -1;
            switch (syncQueueEntityValue)
            {
                case "Customer":
                    entityID = 98;
                    break;
                case "Location":
                    entityID = 105;
                    break;
                case "Item":
                    entityID = 102;
                    break;
                case "Currency":
                    entityID = 97;
                    break;
                case "Price Schedule":
                    entityID = 106;
                    break;
                case "GL Account":
                    entityID = 100;
                    break;
                case "Historical Sales":
                    entityID = 101;
                    break;
                case "All":
                    entityID = 141;
                    break;
                default:
                    entityID = int.Parse(syncQueueEntityValue);
                    break;
            }
            return entityID;
        }

        /// <summary>
        /// Returns 0, 1 or 2 for the three known names and -1 otherwise; it never returns null
        /// despite the nullable return type.
        /// </summary>
        private int? GetSyncQueueStatusForRPM(string syncQueueStatus)
        {
            int status = -1;
            switch (syncQueueStatus)
            {
                case "Processing":
                    status = 0;
                    break;
                case "Completed":
                    status = 1;
                    break;
                case "Failed":
                    status = 2;
                    break;
            }
            return status;
        }
        #endregion
    }
}
