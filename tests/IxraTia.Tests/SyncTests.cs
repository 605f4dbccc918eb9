/*
 * Checks the RPM custom subscriber type and RPMExportProvider end to end through a test host.
 * Business events are raised against subscribers looked up by name. The queue rows they leave are
 * read back through the sync queue maintenance screen. Exports post to a service stub whose kept
 * rows are read from ServiceHost.Replicated under company "IXR1". Tests that look up the built-in
 * subscribers such as "Item Sync" call Host.Publish first, and tests that post call Settings
 * first, since posting needs a company ID and web service URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IxraTia.DACs;
using IxraTia.DataProviders;
using IxraTia.Subscribers;
using Newtonsoft.Json;
using PX.BusinessProcess.DAC;
using PX.BusinessProcess.Subscribers.ActionHandlers;
using PX.BusinessProcess.UI;
using PX.Data;
using PX.Data.BusinessProcess;
using PX.SM;
using RPMService;
using Xunit;

namespace IxraTia.Tests
{
    /// <summary>Business events queueing sync records (RPM subscriber type) and the export through RPMExportProvider.</summary>
    public class SyncTests : HostTest
    {
        public SyncTests(ServiceFixture fixture) : base(fixture)
        {
            // Replicated is static and outlives a test, while xUnit builds a new instance per
            // test, so clearing it here gives every test an empty map for Kept to read.
            ServiceHost.Replicated.Clear();
        }

        /// <summary>
        /// Selects the subscriber row by name through a throwaway graph and returns its Noteid,
        /// which the tests use as the handler ID; a name with no row leaves nothing for .Noteid to
        /// read.
        /// </summary>
        static Guid Handler(string name) =>
            ((RPMSyncSubscriber)PXSelect<RPMSyncSubscriber, Where<RPMSyncSubscriber.name, Equal<Required<RPMSyncSubscriber.name>>>>
                .Select(PXGraph.CreateInstance<PXGraph>(), name)).Noteid.Value;

        List<RPMSyncQueue> Queue()
        {
            // Reopening the screen on each call makes the view reread what earlier steps stored
            // instead of showing an older read.
            Host.Open(nameof(RPMSyncQueueMaint));
            return Host.Rows("RPMSyncQueues").Cast<RPMSyncQueue>().ToList();
        }

        /// <summary>What the service kept, as "type json" lines in ordinal order.</summary>
        static List<string> Kept() =>
            ServiceHost.Replicated.TryGetValue("IXR1", out var types)
                ? types.SelectMany(t => t.Value.Select(r => t.Key + " " + r.ToString(Formatting.None))).OrderBy(l => l, StringComparer.Ordinal).ToList()
                : new List<string>();

        // ---- business events ----

        [Fact]
        public void RPMSubscriberTypeListsEverySubscriberAndOpensIt()
        {
            Host.Publish();
            // Each handler line in Output is two spaces, the handler's note ID, a space and its
            // name, under the subscriber type header.
            Host.ShowHandlers();
            Assert.Contains("-- subscriber type RPMS \"RPM Custom Subscriber\"", Output);
            foreach (string name in new[] { "Currency Sync", "Customer Sync", "GL Account Sync", "Item Sync", "Location Sync", "Schedule Sync" })
                Assert.Contains($"  {Handler(name)} {name}", Output);

            // Opening an RPMS handler by note ID must redirect to the subscriber screen with that
            // very subscriber current.
            Host.Run("open handler", () => BusinessEvents.OpenHandler("RPMS", Handler("Item Sync")));
            var maint = Assert.IsType<RPMSyncSubscriberMaint>(Host.Redirected);
            Assert.Equal("Item Sync", maint.RPMSyncSubscribers.Current.Name);
        }

        [Theory]
        [InlineData("AP303000", 1)]
        [InlineData(null, 0)]
        public void CreateActionAddsASubscriberLinkedToTheEventOfAScreen(string screenID, int created)
        {
            // With a screen ID the create action redirects to a popup that must be saved; with a
            // null screen ID no redirect is expected and nothing is stored, hence the created
            // count of 0.
            Host.CreateSubscriber("RPMS", "Vendor changed", screenID);
            // The event's ID is kept so the stored link row can be matched against it below.
            Guid? eventID = ((BPEvent)Host.Graph.Views["Events"].Cache.Current).EventID;
            if (Host.Redirected != null)
            {
                Host.Popup();
                Host.Press("Save");
            }

            // A fresh graph reads what was saved rather than what the screen still holds in its
            // caches.
            var graph = PXGraph.CreateInstance<PXGraph>();
            var subscribers = PXSelect<RPMSyncSubscriber>.Select(graph).FirstTableItems.ToList();
            var links = PXSelect<BPEventSubscriber>.Select(graph).FirstTableItems.ToList();
            Assert.Equal(created, subscribers.Count);
            Assert.Equal(created, links.Count);
            // The link must join this event to the new subscriber: event ID, type "RPMS" and
            // handler ID equal to the subscriber's Noteid.
            if (created == 1)
                Assert.Equal($"{eventID} RPMS {subscribers[0].Noteid}", $"{links[0].EventID} {links[0].Type} {links[0].HandlerID}");
        }

        [Fact]
        public void EventQueuesOneSyncRecordPerMatchedRow()
        {
            Host.Publish();
            // Two matched rows give two queue rows in the order raised.
            Host.RaiseEvent("RPMS", Handler("Currency Sync"), new[]
            {
                V("Currency_description", "US Dollar", "Currency_curyID", "USD"),
                V("Currency_description", "Euro", "Currency_curyID", "EUR"),
            });
            // The record ID is the quoted curyID ('USD'), not the description that comes first in
            // the row, so Currency Sync keys on curyID.
            Assert.Equal(new[] { "13 'USD' 0 Currency", "13 'EUR' 0 Currency" },
                Queue().Select(q => $"{q.EntityID} {q.EntityRecordID} {q.Status} {q.UsrEntityType}"));
        }

        /// <summary>
        /// Cases for record IDs: with no configured field the first value "Widget" is used and
        /// quoted as a string; with InventoryID configured the int 1 stays unquoted; a
        /// ValueWithInternal of "WIDGET" and 1 also yields 1.
        /// </summary>
        public static IEnumerable<object[]> RecordIDs => new[]
        {
            new object[] { null, "InventoryItem_descr", "Widget", "'Widget'" },
            new object[] { "InventoryID", "InventoryItem_inventoryID", 1, "1" },
            new object[] { "InventoryID", "InventoryItem_inventoryID", new ValueWithInternal("WIDGET", 1), "1" },
        };

        [Theory]
        [MemberData(nameof(RecordIDs))]
        public void RecordIDIsTheConfiguredFieldOrTheFirstValueQuotedUnlessInt(string primaryField, string field, object value, string recordID)
        {
            Host.Open(nameof(RPMSyncSubscriberMaint));
            // A subscriber of the Item entity type and sync set "Nightly"; a null
            // PrimaryRecordFieldName leaves the first value as the record ID.
            Host.Insert("RPMSyncSubscribers", V("Name", "Nightly Items", "SyncEntityType", "Item", "SyncSetName", "Nightly", "PrimaryRecordFieldName", primaryField));
            Host.Press("Save");

            // The inventoryCD value comes second, so in the null case the first value "Widget"
            // must win; the configured "InventoryID" is matched to the field
            // InventoryItem_inventoryID.
            Host.RaiseEvent("RPMS", Handler("Nightly Items"), new[] { V(field, value, "InventoryItem_inventoryCD", "WIDGET") });
            RPMSyncQueue queued = Assert.Single(Queue());
            // The queued row also carries the entity type and sync set of the subscriber that
            // fired.
            Assert.Equal($"{recordID} Item Nightly", $"{queued.EntityRecordID} {queued.UsrEntityType} {queued.UsrSyncSetName}");
        }

        /// <summary>
        /// Item Sync keys on inventoryCD; the second row either lacks that field or holds null for
        /// it.
        /// </summary>
        [Theory]
        [InlineData("InventoryItem_descr", "Widget", "Primary record field 'inventoryCD' was not found in the new row values.")]
        [InlineData("InventoryItem_inventoryCD", null, "Primary record field 'inventoryCD' was found but its value is null.")]
        public void MissingOrNullConfiguredFieldIsRefusedAndQueuesNothing(string field, string value, string message)
        {
            Host.Publish();
            // The first row is valid, yet the failing second row throws for the whole event.
            var e = Assert.Throws<PXException>(() => Host.RaiseEvent("RPMS", Handler("Item Sync"), new[]
            {
                V("InventoryItem_inventoryCD", "GADGET"),
                V(field, value),
            }));
            Assert.Equal(message, e.Message);
            // Not even the valid first row is queued once the event is refused.
            Assert.Empty(Queue());
        }

        [Fact]
        public void EventRowNamingAFieldTwiceStillQueuesItsRecord()
        {
            Host.Publish();
            // Rows are built by hand from KeyValuePair so InventoryItem_descr can appear twice in
            // one row; the duplicate must not stop the row from being queued.
            BusinessEvents.RaiseEvent("RPMS", Handler("Item Sync"), new[]
            {
                new[] { KeyValuePair.Create("InventoryItem_inventoryCD", (object)"WIDGET"), KeyValuePair.Create("InventoryItem_descr", (object)"Widget"), KeyValuePair.Create("InventoryItem_descr", (object)"Widget") },
            });
            Assert.Equal("'WIDGET'", Assert.Single(Queue()).EntityRecordID);
        }

        /// <summary>Fires an "RPM Sync Queue" subscriber for a stored queue row of that branch; returns the row's note ID.</summary>
        static Guid ForwardQueueRow(int branchID)
        {
            Guid noteID = Guid.NewGuid();
            // Stores a queue row for the branch first, so the forwarded fields can point back to
            // it through its note ID.
            PXHost.LoadRow(typeof(RPMSyncQueue), V("EntityID", 97, "EntityRecordID", "'USD'", "Status", 0, "Noteid", noteID, "BranchID", branchID));
            // Fields shaped like a notification's matched row; NoteIdFieldOfTheRecord carries the
            // stored row's note ID and the branch ID decides which settings are used.
            var fields = V("RPMSyncQueue_entityID", "Currency", "RPMSyncQueue_entityRecordID", "'USD'", "RPMSyncQueue_createdDateTime", "2026-11-30 08:00",
                "NoteIdFieldOfTheRecord", noteID.ToString(), "RPMSyncQueue_branchID", branchID.ToString(), "RPMSyncQueue_status", "Processing");
            // Runs the custom event action for a notification named "RPM Sync Queue" over that
            // single matched row.
            new CustomEventAction(Guid.NewGuid(), new Notification { Name = "RPM Sync Queue" }).Process(
                new[] { new MatchedRow(fields.Select(f => new KeyValuePair<EventField, object>(new EventField(f.Key), f.Value)).ToList()) }, CancellationToken.None);
            return noteID;
        }

        [Fact]
        public void ForwardedQueueRowIsPostedWithTheSettingsOfItsOwnBranch()
        {
            // The settings of Settings carry a company the service refuses, so a post would fail
            // if they were used instead of branch 2's.
            Settings(company: "NOPE");
            Host.Insert("RPMSettings", V("BranchID", 2, "RPMCompanyID", "IXR1", "WebServiceURL", Url));
            Host.Press("Save");
            // Exactly one kept row under "IXR1" shows branch 2's settings were used, and the queue
            // row is removed once posted.
            ForwardQueueRow(2);
            Assert.Single(Kept());
            Assert.Empty(Queue());
        }

        [Fact]
        public void ForwardedQueueRowWithNoAnswerFromTheServiceIsMarkedFailed()
        {
            // A URL the test expects no answer from, so the call fails.
            Settings(url: "http://127.0.0.1:1");
            ForwardQueueRow(1);
            RPMSyncQueue row = Assert.Single(Queue());
            // A failed call leaves the row in the queue with status 2 and puts the error text in
            // the row's note.
            Assert.Equal(2, row.Status);
            Assert.StartsWith("Error occurred calling the web service: ", PXNoteAttribute.GetNote(Host.Graph.Views["RPMSyncQueues"].Cache, row));
        }

        // ---- export ----

        [Theory]
        [InlineData("RPMCurrency", new[] { "Currency ID" }, new[] { "USD" },
            "RPMCurrency {\"Name\":\"US Dollar\",\"AlphaCode\":\"USD\",\"NumericCode\":null,\"ERPID\":\"USD\"}")]
        [InlineData("RPMCustomer", new[] { "Customer ID" }, new[] { "C001" },
            "RPMCustomer {\"Name\":\"Contoso Retail\",\"Number\":\"C001\",\"ERPID\":\"1\"}")]
        [InlineData("RPMCustomerAttributeValue", new[] { "Customer ID", "Customer Attribute Name", "Value" }, new[] { "C001", "REGION", null },
            "RPMCustomerAttributeValue {\"CustomerERPID\":\"1\",\"CustomerAttributeName\":\"REGION\",\"Value\":\"\"}")]
        [InlineData("RPMGLAccount", new[] { "Account ID Or Sub. ID" }, new[] { "2" },
            "RPMGLAccount {\"Name\":\"Freight Income | Default\",\"Number\":\"41000|000000\",\"ERPID\":\"2|1\"}")]
        [InlineData("RPMHistoricalSales", new[] { "ERP ID", "Document Number", "Document Line Number", "Customer ID", "Inventory ID", "Quantity", "Extended Unit Price", "Date Sold" },
            new[] { null, "SO000001", "2", "C001", "GADGET", "5", "112.50", "2026-11-30" },
            "RPMHistoricalSales {\"ERPID\":\"SO000001 2\",\"DocReference\":\"SO000001\",\"DocLineReference\":\"2\",\"CustomerERPID\":\"1\",\"ItemERPID\":\"2\",\"QuantityInBase\":5.0,\"ExtendedPriceAmount\":112.5,\"DateSold\":\"2026-11-30T00:00:00\"}")]
        [InlineData("RPMItem", new[] { "Inventory ID", "Inventory Number - Optional" }, new[] { "WIDGET", null },
            "RPMItem {\"Name\":\"Widget\",\"Number\":\"WIDGET\",\"Description\":\"Widget\",\"UofMScheduleERPID\":\"1\",\"ERPID\":\"1\"}",
            "RPMUofM {\"Name\":\"BOX\",\"UnitOfMeasureScheduleERPID\":\"1\",\"IsBase\":\"False\",\"QuantityInBase\":\"10\",\"ERPID\":\"2\"}",
            "RPMUofM {\"Name\":\"EA\",\"UnitOfMeasureScheduleERPID\":\"1\",\"IsBase\":\"True\",\"QuantityInBase\":\"1.0\",\"ERPID\":\"1\"}",
            "RPMUofMSchedule {\"Name\":\"WIDGET\",\"ERPID\":\"1\"}")]
        [InlineData("RPMItemAttributeValue", new[] { "Inventory ID", "Item Attribute Name", "Value" }, new[] { "WIDGET", "COLOR", "Red" },
            "RPMItemAttributeValue {\"ItemERPID\":\"1\",\"ItemAttributeName\":\"COLOR\",\"Value\":\"Red\"}")]
        [InlineData("RPMItemCurrency", new[] { "Inventory ID", "Cost Amount", "List Price Amount" }, new[] { "WIDGET", "6.00", "10.00" },
            "RPMItemCurrency {\"ItemERPID\":\"1\",\"UnitOfMeasureERPID\":\"1\",\"CurrencyERPID\":\"USD\",\"UofMScheduleERPID\":null,\"CostAmount\":\"6.000\",\"ListPriceAmount\":\"10.000\"}",
            "RPMItemCurrency {\"ItemERPID\":\"1\",\"UnitOfMeasureERPID\":\"2\",\"CurrencyERPID\":\"USD\",\"UofMScheduleERPID\":null,\"CostAmount\":\"60.00\",\"ListPriceAmount\":\"100.00\"}")]
        [InlineData("RPMLocation", new[] { "Warehouse ID" }, new[] { "MAIN" },
            "RPMLocation {\"Name\":\"MAIN\",\"ERPID\":\"1\"}")]
        [InlineData("RPMPriceSchedule", new[] { "Price Class ID" }, new[] { "WHOLESALE" },
            "RPMPriceSchedule {\"Name\":\"Wholesale\",\"ERPID\":\"WHOLESALE\"}")]
        public void ExportSendsTheRowsBuiltFromErpRecordsAndMarksThemProcessed(string objectName, string[] columns, string[] row, params string[] kept)
        {
            Settings();
            // One row per case; the last argument is true here and false for the refused batch, as
            // the callers show.
            Host.Export(new RPMExportProvider(), objectName, columns, new[] { row }, true);
            Assert.Contains("row 0: processed, reported", Output);
            // Kept is sorted ordinally, so several kept lines compare in a fixed order. An item
            // also sends its unit schedule and units, and its currency prices go out once per
            // unit: BOX has 10 in base, so 6.00 and 10.00 become 60.00 and 100.00. A null
            // attribute value is sent as "", and a sales row with no ERP ID gets document number
            // and line, "SO000001 2".
            Assert.Equal(kept, Kept());
        }

        [Theory]
        [InlineData("RPMHistoricalSales", new[] { "ERP ID", "Document Number", "Document Line Number", "Customer ID", "Inventory ID", "Quantity", "Extended Unit Price", "Date Sold" },
            new[] { null, "SO000001", "2", "C001", "NOSUCH", "5", "112.50", "2026-11-30" }, new[] { null, "SO000001", "3", "C001", "GADGET", "5", "112.50", "2026-11-30" })]
        [InlineData("RPMItemCurrency", new[] { "Inventory ID", "Cost Amount", "List Price Amount" }, new[] { "NOSUCH", "6.00", "10.00" }, new[] { "GADGET", "6.00", "10.00" })]
        public void ExportLeavesOutRowsOfAnUnknownItem(string objectName, string[] columns, string[] unknown, string[] known)
        {
            Settings();
            // The first row names an item that does not exist and the second names GADGET.
            Host.Export(new RPMExportProvider(), objectName, columns, new[] { unknown, known }, true);
            // Only the known row is processed, and every kept line refers to GADGET's item ERP ID
            // 2.
            Assert.Contains("row 1: processed, reported", Output);
            Assert.NotEmpty(Kept());
            Assert.All(Kept(), k => Assert.Contains("\"ItemERPID\":\"2\"", k));
        }

        [Fact]
        public void ExportSendsBatchesOfAThousandRows()
        {
            Settings();
            // The count taken before the export lets only this export's calls be compared.
            int calls = ServiceHost.Calls.Count;
            // 1001 identical rows must be split into a batch of 1000 and a batch of 1.
            Host.Export(new RPMExportProvider(), "RPMLocation", new[] { "Warehouse ID" }, Enumerable.Repeat(new[] { "MAIN" }, 1001), true);
            // Each call line is cut to start at "-> " so only the answer and row count are
            // compared.
            Assert.Equal(new[] { "-> 200 1000 row(s) kept for RPMLocation", "-> 200 1 row(s) kept for RPMLocation" },
                ServiceHost.Calls.Skip(calls).Select(c => c.Substring(c.IndexOf("-> "))));
            // Index 1000 is the single row of the second batch, so it too is processed.
            Assert.Contains("row 1000: processed, reported", Output);
        }

        [Theory]
        [InlineData("RPMCurrency", "USD")]
        [InlineData("RPMItem", "WIDGET")]
        public void RejectedBatchLeavesItsRowsUnprocessed(string objectName, string key)
        {
            // The service refuses this company, so the whole batch is rejected.
            Settings(company: "NOPE");
            Host.Export(new RPMExportProvider(), objectName, new[] { "ID" }, new[] { new[] { key } }, false);
            // The newline right after "not processed" keeps a longer status line from matching.
            Assert.Contains("row 0: not processed" + Environment.NewLine, Output);
        }

        [Fact]
        public void ExportOfTheSyncQueueResendsFailedRowsAndDeletesThem()
        {
            Settings();
            Guid failed = Guid.NewGuid(), pending = Guid.NewGuid();
            // A failed row (status 2) that must be resent and then deleted.
            PXHost.LoadRow(typeof(RPMSyncQueue), V("EntityID", 1, "EntityRecordID", "'C001'", "Status", 2, "Noteid", failed, "CreatedDateTime", new DateTime(2026, 11, 30, 8, 0, 0)));
            // A pending row (status 0) that the export must leave alone.
            PXHost.LoadRow(typeof(RPMSyncQueue), V("EntityID", 0, "EntityRecordID", "'USD'", "Status", 0, "Noteid", pending));

            Host.Export(new RPMExportProvider(), "RPMSyncQueue", new[] { "Sync Queue Note ID" },
                new[] { new[] { failed.ToString() }, new[] { pending.ToString() }, new[] { "not a note id" } }, true);

            Assert.Contains("row 0: processed, reported", Output);
            Assert.Contains("row 1: not processed" + Environment.NewLine, Output);
            Assert.Contains("row 2: not processed" + Environment.NewLine, Output);
            // Only the failed row reaches the service.
            Assert.Equal(new[] { "RPMSyncQueue {\"CreatedDateTime\":\"2026-11-30T08:00:00\",\"EntityID\":1,\"EntityTypeId\":89,\"EntityRecordID\":\"'C001'\",\"Status\":93}" }, Kept());
            // The pending row is the only one left in the queue.
            Assert.Equal(pending, Assert.Single(Queue()).Noteid);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ExportWithoutCompanyAndUrlStopsWithTheMessage(bool settingsWithoutCompany)
        {
            // With false no settings exist at all; with true settings exist but with no company.
            if (settingsWithoutCompany)
                Settings(company: null);
            Host.Export(new RPMExportProvider(), "RPMCurrency", new[] { "Currency ID" }, new[] { new[] { "USD" } }, true);
            // Both cases stop with the same message and send nothing.
            Assert.Contains("error: Please configure your Company ID and the Web Service URL on the RPM Settings before exporting.", Output);
            Assert.Empty(Kept());
        }
    }
}
