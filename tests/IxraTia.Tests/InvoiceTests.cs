/*
 * Drives the receivables invoice and sales invoice screens and checks the RPM pricing they carry:
 * unit prices, the line extension fields, the per-line adjustments, the recalculate, revert,
 * preview and diagnostics actions, and how pricing passes from a saved sales order to its invoice.
 * Most tests call Settings first, build a document with Invoice or Order, then read lines back
 * through Line, Ext and Adjustments. Service traffic is checked by counting or slicing
 * ServiceHost.Calls from a mark taken just before the action. That way, calls made while the
 * document was being built are left out.
 */
using System.Linq;
using IxraTia.DACs;
using PX.Data;
using PX.Objects.AR;
using PX.Objects.SO;
using RPMService;
using Xunit;

namespace IxraTia.Tests
{
    /// <summary>Receivables invoices (ARInvoiceEntry) and sales invoices of priced orders (SOInvoiceEntry) priced by RPM.</summary>
    public class InvoiceTests : HostTest
    {
        public InvoiceTests(ServiceFixture fixture) : base(fixture) { }

        /// <summary>
        /// Reads the RPM fields of an invoice line from its cache extension, so tests can assert on
        /// them beside the base ARTran fields.
        /// </summary>
        static RPMARTranExtension Ext(ARTran line) => line.GetExtension<RPMARTranExtension>();

        /// <summary>Opens a new receivables invoice of customer C001 with lines of (item, quantity).</summary>
        void Invoice(params int[] itemQty)
        {
            Host.Open(nameof(ARInvoiceEntry));
            Host.Insert("Document", V("CustomerID", 1));
            // Reads itemQty as pairs, so (1, 12, 2, 1) inserts item 1 with quantity 12 and item 2
            // with quantity 1; the array must have an even length because itemQty[i + 1] is read
            // for every step.
            for (int i = 0; i < itemQty.Length; i += 2)
                Host.Insert("Transactions", V("InventoryID", itemQty[i], "Qty", itemQty[i + 1]));
        }

        [Fact]
        public void LineIsPricedFromRpmWithItsFieldsAndAdjustments()
        {
            Settings();
            Invoice(1, 12);
            ARTran line = Line<ARTran>(1);
            Assert.Equal(10.75m, line.CuryUnitPrice);
            Assert.Equal(10.75m, Ext(line).UsrRPMModifiedUnitPrice);
            Assert.Equal("RETAIL", Ext(line).UsrRPMCustomerPriceClassID);
            Assert.True(Ext(line).UsrRPMIsPriceFound);
            Assert.NotNull(Ext(line).UsrRPMDiagnosticsID);
            // The margin figure matches the unit price less the 0.50 Rebate Accrual: 10.75 - 0.50
            // = 10.25.
            Assert.Equal(10.25m, Ext(line).UsrRPMUnitPriceMarginCalculation);
            Assert.Equal(6m, Ext(line).UsrRPMItemCost);
            // Formatting amounts with 0.00 makes the comparison independent of the scale the
            // decimals are stored with.
            Assert.Equal(new[] { "Freight 1.25", "Rebate Accrual 0.50" }, Adjustments(1).Select(a => $"{a.Name} {a.AdjustmentAmount:0.00}"));
        }

        [Fact]
        public void StaticModeNewLineTakesTheLocationPriceClass()
        {
            Settings(pricingMode: 1);
            Invoice(1, 12);
            // With pricingMode 1 the new line takes WHOLESALE rather than RETAIL, and its price is
            // 8 instead of 10.75.
            Assert.Equal("WHOLESALE", Ext(Line<ARTran>(1)).UsrRPMCustomerPriceClassID);
            Assert.Equal(8m, Line<ARTran>(1).CuryUnitPrice);
        }

        [Fact]
        public void RecalculateAllPricesEveryLineInOneRequest()
        {
            Settings();
            Invoice(1, 12, 2, 1);
            // Marks the call log after the document is built, so only calls caused by the button
            // are compared.
            int calls = ServiceHost.Calls.Count;
            Host.Press("recalculateDiscountsAction");
            // Both lines travel in a single POST; a request per line would give two entries here.
            Assert.Equal(new[] { "POST /api/RPMPrice CompanyID=IXR1 -> 200 2 line(s) in, 2 out" }, ServiceHost.Calls.Skip(calls));
            Assert.Equal(26.25m, Line<ARTran>(2).CuryUnitPrice);
        }

        [Fact]
        public void RecalculateAllPricesOnlyTheLinesOfItsOwnDocumentType()
        {
            Settings();
            Invoice(1, 12, 2, 1);
            Host.Press("Save");
            Host.Open(nameof(ARInvoiceEntry));
            // A credit memo reusing the saved invoice's RefNbr AR000001, so recalculation must
            // pick lines by document type as well as by number.
            Host.Insert("Document", V("DocType", "CRM", "RefNbr", "AR000001", "CustomerID", 1));
            Host.Insert("Transactions", V("InventoryID", 1, "Qty", 1));
            int calls = ServiceHost.Calls.Count;
            Host.Press("recalculateDiscountsAction");
            // Only the credit memo's one line is sent, not the two invoice lines that share its
            // number.
            Assert.Equal(new[] { "POST /api/RPMPrice CompanyID=IXR1 -> 200 1 line(s) in, 1 out" }, ServiceHost.Calls.Skip(calls));
            Host.Open(nameof(ARInvoiceEntry));
            // The invoice's adjustments are still tagged INV, so recalculating the credit memo did
            // not take them over.
            Host.Select("Document", V("DocType", "INV", "RefNbr", "AR000001"));
            Assert.Equal(new[] { "INV Freight", "INV Rebate Accrual" }, Adjustments(1).Select(a => $"{a.TranType} {a.Name}"));
        }

        [Fact]
        public void HybridRecalculateOkClearsThePriceClasses()
        {
            Settings(pricingMode: 2);
            Invoice(1, 12);
            // Forces a different class before recalculating so the test can see whether OK resets
            // it.
            Host.Update("Transactions", V("UsrRPMCustomerPriceClassID", "WHOLESALE"));
            // OK answers the hybrid-mode dialog; the line goes back to RETAIL and the 10.75 price.
            Host.Press("recalculateDiscountsAction", "OK");
            Assert.Contains("[recalculateDiscountsAction] dialog", Output);
            Assert.Equal("RETAIL", Ext(Line<ARTran>(1)).UsrRPMCustomerPriceClassID);
            Assert.Equal(10.75m, Line<ARTran>(1).CuryUnitPrice);
        }

        [Fact]
        public void HybridRecalculateIgnoreMarksLinesWithoutAPriceClass()
        {
            Settings(pricingMode: 2);
            Invoice(1, 12, 2, 1);
            Host.Select("Transactions", V("LineNbr", 2));
            Host.Update("Transactions", V("ManualPrice", true, "UsrRPMCustomerPriceClassID", null));
            Host.Press("recalculateDiscountsAction", "Ignore");
            Assert.Contains("a Customer Price Class is required", Messages(Line<ARTran>(2)));
            Assert.DoesNotContain("a Customer Price Class is required", Messages(Line<ARTran>(1)));
        }

        [Fact]
        public void EditingAnAdjustmentAsksThenMovesPriceAndMargin()
        {
            Settings();
            Invoice(1, 12);
            Adjustments(1);
            // Answers the Warning dialog with Yes while Freight goes from 1.25 to 2.25.
            Host.Run("edit", () => Host.Update("RPMLineAdjustments", V("AdjustmentAmount", 2.25m), V("Name", "Freight")), "Yes");
            Assert.Contains("[edit] dialog \"Warning\": Editing a Price Adjustment", Output);
            ARTran line = Line<ARTran>(1);
            // The 1.00 Freight increase moves the price 10.75 -> 11.75 and the margin figure 10.25
            // -> 11.25, and the line becomes a manual price.
            Assert.Equal(11.75m, line.CuryUnitPrice);
            Assert.True(line.ManualPrice);
            Assert.Equal(11.25m, Ext(line).UsrRPMUnitPriceMarginCalculation);
            Assert.Equal(2.25m, Adjustments(1).First().AdjustmentAmount);
        }

        [Fact]
        public void RevertPricePutsTheAdjustmentsBack()
        {
            Settings();
            Invoice(1, 12);
            Adjustments(1);
            Host.Run("edit", () => Host.Update("RPMLineAdjustments", V("AdjustmentAmount", 3m), V("Name", "Freight")), "Yes");
            // Revert discards the 3.00 Freight edit, restoring the 10.75 price and the 1.25
            // amount.
            Host.Press("RPMRevertLinePrice");
            Assert.Equal(10.75m, Line<ARTran>(1).CuryUnitPrice);
            Assert.Equal(1.25m, Adjustments(1).First().AdjustmentAmount);
        }

        [Fact]
        public void PricePreviewShowsTheCandidates()
        {
            Settings();
            Invoice(1, 12);
            Host.Press("RPMPricePreview");
            // The preview redirects to another graph, whose RPMDocumentLines view holds one row
            // per candidate schedule.
            var lines = Host.Redirected.Views["RPMDocumentLines"].SelectMulti().Cast<RPMDocumentLine>();
            // Rows are sorted before comparing because their order is not part of the check; True
            // marks Retail as the dynamic choice.
            Assert.Equal(new[] { "Retail 10.75 True", "Wholesale 8.00 False" },
                lines.Select(l => $"{l.PriceScheduleName} {l.ModifiedUnitPrice:0.00} {l.DynamicChoice}").OrderBy(s => s));
        }

        [Theory]
        [InlineData(nameof(ARInvoiceEntry), "Qty")]
        [InlineData(nameof(SOInvoiceEntry), "Qty")]
        [InlineData(nameof(SOOrderEntry), "OrderQty")]
        public void PricePreviewWithoutSettingsOrLineDoesNothing(string screen, string qty)
        {
            // First pass has a line but no settings; the second pass has settings but no line. The
            // preview must stay silent in both.
            Host.Open(screen);
            Host.Insert("Document", V("CustomerID", 1));
            Host.Insert("Transactions", V("InventoryID", 1, qty, 1));
            Host.Press("RPMPricePreview");
            Settings();
            Host.Open(screen);
            Host.Insert("Document", V("CustomerID", 1));
            Host.Press("RPMPricePreview");
            // Neither press may report an error or leave a redirected graph behind.
            Assert.DoesNotContain("[RPMPricePreview] error", Output);
            Assert.Null(Host.Redirected);
        }

        [Fact]
        public void ViewDiagnosticsShowsTheRunOrWarnsWithoutOne()
        {
            Settings();
            Invoice(1, 12);
            Host.Press("RPMViewDiagnostics");
            Assert.Contains("priced 10.75 USD by schedule RETAIL", Output);
            // Clearing the current line's diagnostics id turns the same button into a warning.
            Host.Update("Transactions", V("UsrRPMDiagnosticsID", null));
            Host.Press("RPMViewDiagnostics");
            Assert.Contains("Diagnostics are not available for the line selected.", Output);
        }

        [Fact]
        public void SaveKeepsTheLinesAndAdjustmentsUnderTheInvoiceNumber()
        {
            Settings();
            Invoice(1, 12, 2, 1);
            Host.Press("Save");
            Host.Open(nameof(ARInvoiceEntry));
            // AR000001 is the number the save gave the invoice built above.
            Host.Select("Document", V("RefNbr", "AR000001"));
            Assert.Equal(26.25m, Line<ARTran>(2).CuryUnitPrice);
            Assert.Equal("RETAIL", Ext(Line<ARTran>(2)).UsrRPMCustomerPriceClassID);
            Assert.Equal(new[] { "AR000001", "AR000001" }, Adjustments(2).Select(a => a.RefNbr));
        }

        /// <summary>Saves a priced order SO000001 (WIDGET 12, GADGET 1) and invoices it on SOInvoiceEntry; returns the service calls made while invoicing.</summary>
        int InvoicePricedOrder()
        {
            Settings();
            Order(1, 12, 2, 1);
            Host.Press("Save");
            // Marks the call log after the order is saved, so the returned count covers invoicing
            // only.
            int calls = ServiceHost.Calls.Count;
            var graph = (SOInvoiceEntry)Host.Open(nameof(SOInvoiceEntry));
            Host.Run("invoice order", () => graph.InvoiceOrder("SO", "SO000001"));
            return ServiceHost.Calls.Count - calls;
        }

        [Fact]
        public void SalesInvoiceLinesCarryTheOrderPricing()
        {
            // Zero calls: the invoice lines take prices and adjustments from the order instead of
            // asking the service again.
            Assert.Equal(0, InvoicePricedOrder());
            Host.Press("Save");
            Host.Open(nameof(SOInvoiceEntry));
            Host.Select("Document", V("RefNbr", "AR000001"));
            ARTran line = Line<ARTran>(2);
            Assert.Equal(26.25m, line.CuryUnitPrice);
            Assert.Equal("RETAIL", Ext(line).UsrRPMCustomerPriceClassID);
            Assert.NotNull(Ext(line).UsrRPMDiagnosticsID);
            // Each adjustment is re-keyed to the invoice number and INV type, with its original
            // amount equal to the current one.
            Assert.Equal(new[] { "AR000001 INV Freight 1.25/1.25", "AR000001 INV Rebate Accrual 0.50/0.50" },
                Adjustments(2).Select(a => $"{a.RefNbr} {a.TranType} {a.Name} {a.AdjustmentAmount:0.00}/{a.OriginalAdjustmentAmount:0.00}"));
        }

        [Fact]
        public void SalesInvoiceLinesTakeThePricingOfTheirOwnOrderType()
        {
            Settings();
            Host.Open(nameof(SOOrderEntry));
            // A QT order also numbered SO000001, holding item 2; invoicing the SO order must not
            // pick up its line.
            Host.Insert("Document", V("OrderType", "QT", "OrderNbr", "SO000001", "CustomerID", 1));
            Host.Insert("Transactions", V("InventoryID", 2, "OrderQty", 1));
            Host.Press("Save");
            Order(1, 12);
            Host.Press("Save");
            var graph = (SOInvoiceEntry)Host.Open(nameof(SOInvoiceEntry));
            Host.Run("invoice order", () => graph.InvoiceOrder("SO", "SO000001"));
            // The invoice line carries item 1's 10.75 price and adjustments from the SO order, not
            // the QT order's item 2 pricing.
            Assert.Equal(10.75m, Ext(Line<ARTran>(1)).UsrRPMModifiedUnitPrice);
            Assert.Equal(new[] { "Freight 1.25", "Rebate Accrual 0.50" }, Adjustments(1).Select(a => $"{a.Name} {a.AdjustmentAmount:0.00}"));
        }

        [Fact]
        public void SalesInvoiceLinesRevertPreviewAndShowDiagnostics()
        {
            InvoicePricedOrder();
            Host.Select("Transactions", V("LineNbr", 1));
            Adjustments(1);
            Host.Run("edit", () => Host.Update("RPMLineAdjustments", V("AdjustmentAmount", 3m), V("Name", "Freight")), "Yes");
            // Freight 1.25 -> 3.00 adds 1.75, so 10.75 + 1.75 = 12.50.
            Assert.Equal(12.5m, Line<ARTran>(1).CuryUnitPrice);
            Host.Press("RPMRevertLinePrice");
            Assert.Equal(10.75m, Line<ARTran>(1).CuryUnitPrice);
            Host.Press("RPMPricePreview");
            // On a sales invoice, the preview shows up as a redirect message in the output.
            Assert.Contains("redirect to RPMPricePreviewInq", Output);
            Host.Press("RPMViewDiagnostics");
            Assert.Contains("priced 10.75 USD by schedule RETAIL", Output);
        }
    }
}
