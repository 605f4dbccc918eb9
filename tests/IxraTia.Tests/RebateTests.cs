/*
 * Builds rebate batches over the adjustments of saved priced invoices. The tests check which
 * adjustments a batch offers, how ticking links and totals them, numbering on save, the guards on
 * deleting and processing, the documents processing creates, and disassociation. Invoice saves the
 * source invoice, and Batch opens a new batch with GL filters. Tick moves an adjustment between
 * the candidate grid RPMAllLineAdjustments and the batch grid RPMBatchLineAdjustments. Ids,
 * Current and BatchOf read back the two grids, the batch header and an adjustment's stored batch
 * number.
 */
using System.Collections.Generic;
using System.Linq;
using IxraTia.DACs;
using PX.Data;
using PX.Objects.AR;
using Xunit;

namespace IxraTia.Tests
{
    /// <summary>
    /// Rebate batches (RPMProcessRebateMaint) over the adjustments of a priced receivables invoice of C001:
    /// line 1 (WIDGET x12) gives adjustment 1 Freight 1.25 (debit 1|1, credit 2|1) and 2 Rebate Accrual 0.50
    /// (debit 3|1, credit 4|1); line 2 (GADGET x1), when there, gives 3 Freight and 4 Rebate Accrual 0.50.
    /// </summary>
    public class RebateTests : HostTest
    {
        public RebateTests(ServiceFixture fixture) : base(fixture) { }

        /// <summary>Saves a priced receivables invoice of customer C001 with lines of (item, quantity).</summary>
        void Invoice(string status, params int[] itemQty)
        {
            Settings();
            Host.Open(nameof(ARInvoiceEntry));
            // Status is set on the header so the candidate tests can vary it.
            Host.Insert("Document", V("CustomerID", 1, "Status", status));
            for (int i = 0; i < itemQty.Length; i += 2)
                Host.Insert("Transactions", V("InventoryID", itemQty[i], "Qty", itemQty[i + 1]));
            Host.Press("Save");
        }

        /// <summary>Opens a new batch with these GL filters, debit/credit action and document to create.</summary>
        void Batch(int? account, int? sub, int action = 0, int document = 0)
        {
            Host.Open(nameof(RPMProcessRebateMaint));
            // Document 4 takes vendor 2 in place of customer 1; the description and item are the
            // same for every batch.
            var values = V("Description", "Q4 rebates", "DocumentToCreateID", document, "InventoryItemID", 1, "DebitCreditActionID", action,
                document == 4 ? "VendorID" : "CustomerID", document == 4 ? 2 : 1);
            // A null filter is left out of the insert, so the batch has no filter on that field.
            if (account != null) values["GLAccountFilterID"] = account;
            if (sub != null) values["GLSubAccountFilterID"] = sub;
            Host.Insert("MasterView", values);
        }

        void Tick(int id, bool on = true) =>
            Host.Update(on ? "RPMAllLineAdjustments" : "RPMBatchLineAdjustments", V("SelectedRebate", on), V("Id", id));

        /// <summary>
        /// Sorted, comma-joined ids; empty when the grid has no rows.
        /// </summary>
        string Ids(string view) => string.Join(",", Host.Rows(view).Cast<RPMLineAdjustment>().Select(a => a.Id).OrderBy(i => i));

        RPMRebateBatch Current => (RPMRebateBatch)Host.Graph.Views["MasterView"].Cache.Current;

        /// <summary>
        /// Single throws if the id is absent, so a missing adjustment fails the test.
        /// </summary>
        static string BatchOf(int adjustmentID) => Stored<RPMLineAdjustment>().Single(a => a.Id == adjustmentID).BatchNbrRef;

        [Theory]
        [InlineData("N", null, null, "1,2")]
        [InlineData("C", 4, null, "2")]
        [InlineData("N", null, 2, "")]
        [InlineData("N", 2, 1, "1")]
        [InlineData("N", 2, 2, "")]
        [InlineData("H", null, null, "")]
        public void CandidatesAreUnbatchedAdjustmentsOfOpenOrClosedInvoicesMatchingTheGLFilters(string status, int? account, int? sub, string ids)
        {
            // Adjustment 1 posts to 1|1 and 2|1, and adjustment 2 to 3|1 and 4|1. So account 4
            // finds 2, account 2 with sub 1 finds 1, sub 2 finds neither, and the H invoice offers
            // none.
            Invoice(status, 1, 12);
            Batch(account, sub);
            Assert.Equal(ids, Ids("RPMAllLineAdjustments"));
        }

        [Theory]
        [InlineData(3, 1, 0, 1.0)]
        [InlineData(3, 1, 1, -1.0)]
        [InlineData(4, 1, 0, -1.0)]
        [InlineData(4, 1, 1, 1.0)]
        [InlineData(4, null, 0, -1.0)]
        public void TickingLinksAdjustmentsAndTotalsThemByDebitCreditAction(int account, int? sub, int action, double total)
        {
            Invoice("N", 1, 12, 2, 1);
            // Adjustments 2 and 4 are the two 0.50 Rebate Accruals. On account 3 with action 0
            // they total +1.00, and action 1 or account 4 flips the sign.
            Batch(account, sub, action);
            Tick(2);
            Tick(4);
            Assert.Equal("2,4", Ids("RPMBatchLineAdjustments"));
            Assert.Equal("", Ids("RPMAllLineAdjustments"));
            Assert.Equal((decimal)total, Current.BatchTotal);
            // Switching the action negates the total without changing the links.
            Host.Update("MasterView", V("DebitCreditActionID", 1 - action));
            Assert.Equal(-(decimal)total, Current.BatchTotal);
            Tick(4, false);
            Assert.Equal("2", Ids("RPMBatchLineAdjustments"));
            Assert.Equal("4", Ids("RPMAllLineAdjustments"));
            // Unticking 4 moves it back to the candidates and halves the total.
            Assert.Equal(-(decimal)total / 2, Current.BatchTotal);
        }

        [Fact]
        public void FirstSaveNumbersTheBatchAndItsLines()
        {
            Invoice("N", 1, 12);
            Batch(3, 1);
            // A typed batch number is ignored; the key stays <NEW> until the save.
            Host.Update("MasterView", V("BatchNbr", "MINE"));
            Assert.Equal("<NEW>", Current.BatchNbr);
            Tick(2);
            Host.Press("Save");
            // The save numbers the batch BAT00001 with status Pending and a total of 0.50 from the
            // single tick.
            Assert.Equal(("BAT00001", "Pending"), (Current.BatchNbr, Current.Status));
            RPMRebateBatch stored = Stored<RPMRebateBatch>().Single();
            Assert.Equal(("BAT00001", "Pending", 0.5m), (stored.BatchNbr, stored.Status, stored.BatchTotal));
            Assert.Equal("BAT00001", BatchOf(2));
            // Unticked adjustment 1 carries no batch reference.
            Assert.Null(BatchOf(1));
            Host.Open(nameof(RPMProcessRebateMaint));
            Host.Select("MasterView", V("BatchNbr", "BAT00001"));
            // Reloading the batch shows its line still ticked.
            Assert.Equal(new bool?[] { true }, Host.Rows("RPMBatchLineAdjustments").Cast<RPMLineAdjustment>().Select(a => a.SelectedRebate));
        }

        [Theory]
        [InlineData("GLAccountFilterID", 4, "Yes", "")]
        [InlineData("GLSubAccountFilterID", 2, "Yes", "")]
        [InlineData("GLAccountFilterID", 4, "No", "2")]
        [InlineData("GLSubAccountFilterID", 2, "No", "2")]
        public void ChangingAGLFilterAsksBeforeUnlinkingTheLines(string field, int value, string answer, string linked)
        {
            Invoice("N", 1, 12);
            Batch(3, 1);
            Tick(2);
            // Changing a filter after a tick raises the confirmation. Yes takes the new value and
            // unlinks; No restores 3 or 1 and keeps adjustment 2 linked.
            Host.Run("update", () => Host.Update("MasterView", V(field, value)), answer);
            Assert.Contains("Changing the GL Account will remove all of the Line Adjustments", Output);
            Assert.Equal(answer == "No" ? (field == "GLAccountFilterID" ? 3 : 1) : value, Host.Graph.Views["MasterView"].Cache.GetValue(Current, field));
            Assert.Equal(linked, Ids("RPMBatchLineAdjustments"));
            // The total follows the links: 0 after unlinking, 0.50 otherwise.
            Assert.Equal(linked == "" ? 0m : 0.5m, Current.BatchTotal);
        }

        [Fact]
        public void DocumentToCreateClearsTheCustomerOrTheVendor()
        {
            Batch(3, 1);
            // Document 4 keeps the vendor and clears the customer; document 5 does the reverse.
            Host.Update("MasterView", V("DocumentToCreateID", 4, "VendorID", 2));
            Assert.Equal((null, 2), (Current.CustomerID, Current.VendorID));
            Host.Update("MasterView", V("DocumentToCreateID", 5, "CustomerID", 1));
            Assert.Equal((1, null), (Current.CustomerID, Current.VendorID));
        }

        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 0)]
        public void ABatchWithLinkedLinesCannotBeDeleted(bool linked, int left)
        {
            Invoice("N", 1, 12);
            Batch(3, 1);
            // Only the linked case should block the delete and leave the batch stored.
            if (linked) Tick(2);
            Host.Press("Save");
            Host.Press("Delete");
            Assert.Equal(linked, Output.Contains("Please Disassociate or remove any Associated Line Adjustments before deleting"));
            Assert.Equal(left, Stored<RPMRebateBatch>().Count);
        }

        [Theory]
        [InlineData(0, "INV", "AR000002", "ARInvoiceEntry")]
        [InlineData(5, "CRM", "AR000002", "ARInvoiceEntry")]
        [InlineData(1, "QT", "QT000001", "SOOrderEntry")]
        [InlineData(2, "SO", "SO000001", "SOOrderEntry")]
        [InlineData(3, "IN", "IN000001", "SOOrderEntry")]
        [InlineData(4, "INV", "AP000001", "APInvoiceEntry")]
        public void ProcessCreatesTheChosenDocumentWhichViewBatchDocumentOpens(int document, string type, string nbr, string screen)
        {
            Invoice("N", 1, 12, 2, 1);
            // Both 0.50 adjustments on account 3 with action 0 make a 1.00 batch, which becomes
            // one line of quantity 1 at 1.00 on the created document.
            Batch(3, 1, 0, document);
            Tick(2);
            Tick(4);
            Host.Press("Save");
            Host.Press("ProcessBatch");
            RPMRebateBatch stored = Stored<RPMRebateBatch>().Single();
            // AR000002 follows the source invoice AR000001 when the created document is a
            // receivables one.
            Assert.Equal(("Processed", type, nbr), (stored.Status, stored.BatchDocTranType, stored.BatchDocRefNbr));
            // A processed batch cannot be processed a second time.
            Host.Press("ProcessBatch");
            Assert.Contains("ProcessBatch is disabled", Output);
            Host.Press("ViewBatchDocument");
            Assert.Equal(screen, Host.Redirected?.GetType().Name);
            PXView doc = Host.Redirected.Views["Document"], lines = Host.Redirected.Views["Transactions"];
            Assert.Equal(nbr, doc.Cache.GetValue(doc.Cache.Current, "RefNbr"));
            object line = Assert.Single(lines.SelectMulti());
            // Sales orders call the quantity OrderQty, so Qty falls back to it; the vendor
            // document is read by unit cost.
            Assert.Equal((1m, 1m), (lines.Cache.GetValue(line, "Qty") ?? lines.Cache.GetValue(line, "OrderQty"),
                lines.Cache.GetValue(line, document == 4 ? "CuryUnitCost" : "CuryUnitPrice")));
        }

        [Fact]
        public void ANegativeTotalIsNotProcessed()
        {
            Invoice("N", 1, 12);
            // Account 4 is the credit side, so the single 0.50 tick totals -0.50; processing is
            // refused and the batch stays Pending.
            Batch(4, 1);
            Tick(2);
            Host.Press("Save");
            Host.Press("ProcessBatch");
            Assert.Contains("A Batch cannot be processed if the total is negative", Output);
            Assert.Equal("Pending", Stored<RPMRebateBatch>().Single().Status);
        }

        [Theory]
        [InlineData("OK", "Disassociated", null)]
        [InlineData("Cancel", "Processed", "BAT00001")]
        public void DisassociateAsksThenUnlinksEveryLine(string answer, string status, string batch)
        {
            Invoice("N", 1, 12);
            Batch(3, 1);
            Tick(2);
            Host.Press("Save");
            Host.Press("ProcessBatch");
            // OK removes the batch reference from the line and marks the batch Disassociated;
            // Cancel leaves it Processed and linked.
            Host.Press("DisassociateBatch", answer);
            Assert.Contains("This will remove the BatchRefNbr from the Adjustment Lines", Output);
            Assert.Equal(status, Stored<RPMRebateBatch>().Single().Status);
            Assert.Equal(batch, BatchOf(2));
        }

        [Fact]
        public void ViewAdjustmentDocumentOpensTheLinesInvoice()
        {
            Invoice("N", 1, 12);
            Batch(3, 1);
            Tick(2);
            // Selects linked adjustment 2 so the action opens its source invoice, AR000001.
            Host.Select("RPMBatchLineAdjustments", V("Id", 2));
            Host.Press("ViewAdjustmentDocument");
            Assert.Equal("ARInvoiceEntry", Host.Redirected?.GetType().Name);
            var doc = (ARInvoice)Host.Redirected.Views["Document"].Cache.Current;
            Assert.Equal(("INV", "AR000001"), (doc.DocType, doc.RefNbr));
        }
    }
}
