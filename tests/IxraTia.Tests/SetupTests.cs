/*
 * Tests package setup through the same host: repeated publishing, saving settings per branch with
 * Ping Server, and reading and writing the maintenance screens. Each test opens a graph, changes
 * rows, saves, and reopens the graph to check what was stored.
 */
using System.Linq;
using IxraTia.DACs;
using PX.Data;
using Xunit;

namespace IxraTia.Tests
{
    /// <summary>Publish, RPM settings with Ping Server, and the package's maintenance screens.</summary>
    public class SetupTests : HostTest
    {
        public SetupTests(ServiceFixture fixture) : base(fixture) { }

        [Fact]
        public void PublishSeedsTheSixSubscribersOnce()
        {
            // Publishes twice. The second run must add no duplicates and must log a skip message.
            Host.Publish();
            Host.Publish();
            Host.Open(nameof(RPMSyncSubscriberMaint));
            var names = Host.Rows("RPMSyncSubscribers").Cast<RPMSyncSubscriber>().Select(s => s.Name).ToList();
            Assert.Equal(new[] { "Currency Sync", "Customer Sync", "GL Account Sync", "Item Sync", "Location Sync", "Schedule Sync" }, names.OrderBy(n => n));
            Assert.Contains("RPM Sync Subscriber 'Item Sync' already exists – skipping", Output);
        }

        [Fact]
        public void SettingsAreSavedPerBranchAndPingAnswersSuccess()
        {
            Settings(pricingMode: 2);
            Host.Open(nameof(RPMSettingMaint));
            // Reads back the branch 1 settings row to confirm that the pricing mode saved by
            // Settings is 2.
            var row = (RPMSetting)Host.Select("RPMSettings", V("BranchID", 1));
            Assert.Equal(2, row.PricingModeID);
            // The ping dialog is answered "OK" and must report Success.
            Host.Press("RPMPingSQLService", "OK");
            Assert.Contains("dialog \"Success\"", Output);
        }

        [Theory]
        [InlineData("NOPE", null, "Unknown company 'NOPE'.")]
        [InlineData("IXR1", "http://127.0.0.1:1", "Connection refused")]
        public void PingFailsWithTheReason(string company, string url, string reason)
        {
            Settings(company: company, url: url);
            Host.Press("RPMPingSQLService", "OK");
            Assert.Contains("dialog \"Failed\"", Output);
            Assert.Contains(reason, Output);
        }

        [Fact]
        public void SubscribersAreAddedEditedNavigatedAndDeleted()
        {
            Host.Open(nameof(RPMSyncSubscriberMaint));
            Host.Insert("RPMSyncSubscribers", V("Name", "A Sync", "SyncEntityType", "Vendor", "PrimaryRecordFieldName", "AcctCD"));
            Host.Insert("RPMSyncSubscribers", V("Name", "B Sync", "SyncEntityType", "Item"));
            Host.Press("Save");
            Host.Update("RPMSyncSubscribers", V("SyncSetName", "Nightly"), V("Name", "A Sync"));
            Host.Press("Save");
            // Next moves the current record from A Sync to B Sync in the order the rows are
            // navigated.
            Host.Press("Next");
            Assert.Equal("B Sync", ((RPMSyncSubscriber)Host.Graph.Views["RPMSyncSubscribers"].Cache.Current).Name);
            Host.Delete("RPMSyncSubscribers", V("Name", "B Sync"));
            Host.Select("RPMSyncSubscribers", V("Name", "A Sync"));
            // The copy of A Sync is renamed to C Sync. After saving, it still holds A's
            // SyncSetName "Nightly" but must get its own Noteid.
            Host.Press("CopyPaste");
            Host.Update("RPMSyncSubscribers", V("Name", "C Sync"));
            Host.Press("Save");

            Host.Open(nameof(RPMSyncSubscriberMaint));
            var rows = Host.Rows("RPMSyncSubscribers").Cast<RPMSyncSubscriber>().OrderBy(r => r.Name).ToList();
            Assert.Equal(new[] { "A Sync Nightly", "C Sync Nightly" }, rows.Select(r => $"{r.Name} {r.SyncSetName}"));
            Assert.NotEqual(rows[0].Noteid, rows[1].Noteid);
        }

        [Fact]
        public void PriceMessageWithoutSeverityIsRefused()
        {
            Host.Open(nameof(RPMPriceMessageMaint));
            // Inserts a message without a Severity. Saving must fail with the empty-field message,
            // and reopening the screen must find no rows.
            Host.Insert("RPMPriceMessageMaints", V("Name", "NOPRICE", "MessageText", "No price"));
            Host.Press("Save");
            Assert.Contains("'Severity' cannot be empty", Output);
            Host.Open(nameof(RPMPriceMessageMaint));
            Assert.Empty(Host.Rows("RPMPriceMessageMaints"));
        }

        [Theory]
        [InlineData(nameof(RPMDocumentAttributeMaint), "RPMDocumentAttributes", "DataField", "OrderDesc")]
        [InlineData(nameof(RPMSyncQueueMaint), "RPMSyncQueues", "EntityRecordID", "'USD'")]
        [InlineData(nameof(RPMLineAdjustmentMaint), "RPMLineAdjustments", "Name", "Manual Rebate", "TranType", "INV", "RefNbr", "AR000001", "LineNbr", "1")]
        public void MaintenanceRowsAreSavedAndReadBack(string graph, string view, string field, string value, params string[] more)
        {
            Host.Open(graph);
            // Joins the checked pair and the extra pairs into one alternating name/value array for
            // V.
            Host.Insert(view, V(new object[] { field, value }.Concat(more).ToArray()));
            Host.Press("Save");
            Host.Open(graph);
            Assert.Equal(value, Host.Graph.Views[view].Cache.GetValue(Assert.Single(Host.Rows(view)), field));
        }
    }
}
