/*
 * Runs the RPM pricing scenarios against both QuoteMaint and OpportunityMaint through theories
 * that take the graph name, and checks the documents a quote or opportunity creates. Document
 * opens either screen and fills its Products grid; Product, Ext and Described read back prices,
 * extension fields and adjustments. The expected figures recur: item 1 x12 prices at 10.75 with
 * Freight 1.25 and Rebate Accrual 0.50, item 2 x1 at 26.25, and WHOLESALE at 8. Service calls are
 * counted from a mark taken just before the action under test.
 */
using System.Collections.Generic;
using System.Linq;
using IxraTia.DACs;
using PX.Data;
using PX.Objects.CR;
using RPMService;
using Xunit;

namespace IxraTia.Tests
{
    /// <summary>Quotes and opportunities priced by RPM (QuoteMaint, OpportunityMaint with the package's extensions), and the documents created from them.</summary>
    public class QuoteOpportunityTests : HostTest
    {
        public QuoteOpportunityTests(ServiceFixture fixture) : base(fixture) { }

        /// <summary>
        /// The graph names serve as InlineData values and as the key that chooses the header view
        /// in Document.
        /// </summary>
        const string Quote = nameof(QuoteMaint), Opportunity = nameof(OpportunityMaint);

        static RPMCROpportunityProductsExtensions Ext(CROpportunityProducts line) => line.GetExtension<RPMCROpportunityProductsExtensions>();

        /// <summary>Opens a new quote or opportunity of customer C001 (location MAIN) with products of (item, quantity).</summary>
        void Document(string graph, params int[] itemQty)
        {
            Host.Open(graph);
            // The header view is Quote on QuoteMaint; any other graph name gets the Opportunity
            // view.
            Host.Insert(graph == Quote ? "Quote" : "Opportunity", V("BAccountID", 1, "LocationID", 1, "CuryID", "USD"));
            // Takes pairs of (item, quantity); an empty array leaves the Products grid empty.
            for (int i = 0; i < itemQty.Length; i += 2)
                Host.Insert("Products", V("InventoryID", itemQty[i], "Quantity", itemQty[i + 1]));
        }

        /// <summary>
        /// Line lookup on the Products view, which these graphs use instead of Transactions.
        /// </summary>
        CROpportunityProducts Product(int lineNbr) => Line<CROpportunityProducts>(lineNbr, "Products");

        /// <summary>
        /// One string per adjustment in the form RefNbr LineNbr Name Amount, so the key and the
        /// amount are checked together.
        /// </summary>
        static IEnumerable<string> Described(IEnumerable<RPMLineAdjustment> adjustments) =>
            adjustments.Select(a => $"{a.RefNbr} {a.LineNbr} {a.Name} {a.AdjustmentAmount:0.00}");

        [Theory]
        [InlineData(Quote, "QT000001")]
        [InlineData(Opportunity, "OP000001")]
        public void ProductIsPricedFromRpmWithAdjustmentsUnderTheDocumentNumber(string graph, string nbr)
        {
            Settings();
            Document(graph, 1, 12);
            // Saving assigns QT000001 or OP000001, and the adjustments must carry that number.
            Host.Press("Save");
            CROpportunityProducts line = Product(1);
            Assert.Equal(10.75m, line.CuryUnitPrice);
            Assert.Equal("RETAIL", Ext(line).UsrRPMCustomerPriceClassID);
            // The margin figure matches 10.75 less the 0.50 Rebate Accrual.
            Assert.Equal(10.25m, Ext(line).UsrRPMUnitPriceMarginCalculation);
            Assert.NotNull(Ext(line).UsrRPMDiagnosticsID);
            Assert.Equal(new[] { nbr + " 1 Freight 1.25", nbr + " 1 Rebate Accrual 0.50" }, Described(Adjustments(1, "Products")));
        }

        [Theory]
        [InlineData(Quote)]
        [InlineData(Opportunity)]
        public void StaticModeNewProductTakesTheLocationPriceClass(string graph)
        {
            Settings(pricingMode: 1);
            Document(graph, 1, 12);
            // Static mode takes WHOLESALE for the new product, priced at 8.
            Assert.Equal("WHOLESALE", Ext(Product(1)).UsrRPMCustomerPriceClassID);
            Assert.Equal(8m, Product(1).CuryUnitPrice);
        }

        [Theory]
        [InlineData(Quote, "graphRecalculateDiscountsAction")]
        [InlineData(Opportunity, "recalculatePrices")]
        public void RecalculateAllPricesEveryProductInOneRequest(string graph, string action)
        {
            Settings();
            Document(graph, 1, 12, 2, 1);
            int calls = ServiceHost.Calls.Count;
            // The button name differs by graph; either way, both products go in one POST.
            Host.Press(action);
            Assert.Equal(new[] { "POST /api/RPMPrice CompanyID=IXR1 -> 200 2 line(s) in, 2 out" }, ServiceHost.Calls.Skip(calls));
            Assert.Equal(26.25m, Product(2).CuryUnitPrice);
        }

        [Theory]
        [InlineData(Quote, "graphRecalculateDiscountsAction")]
        [InlineData(Opportunity, "recalculatePrices")]
        public void RecalculateAllOnAnEmptyGridRunsWithoutAProductLine(string graph, string action)
        {
            Settings();
            Document(graph);
            Host.Press(action);
            // With no products the action still completes, shown by the done marker.
            Assert.Contains($"[{action}] done", Output);
        }

        [Theory]
        [InlineData(Quote, "graphRecalculateDiscountsAction", "OK", "RETAIL", 10.75)]
        [InlineData(Quote, "graphRecalculateDiscountsAction", "Ignore", "WHOLESALE", 8.0)]
        [InlineData(Opportunity, "recalculatePrices", "OK", "RETAIL", 10.75)]
        [InlineData(Opportunity, "recalculatePrices", "Ignore", "WHOLESALE", 8.0)]
        public void HybridRecalculateAsksWhetherToClearThePriceClasses(string graph, string action, string answer, string priceClass, double price)
        {
            Settings(pricingMode: 2);
            Document(graph, 1, 12);
            // Forces the class to WHOLESALE before recalculating.
            Host.Update("Products", V("UsrRPMCustomerPriceClassID", "WHOLESALE"));
            // OK clears the class so pricing returns to RETAIL at 10.75; Ignore keeps WHOLESALE at
            // 8.
            Host.Press(action, answer);
            Assert.Contains($"[{action}] dialog", Output);
            Assert.Equal(priceClass, Ext(Product(1)).UsrRPMCustomerPriceClassID);
            Assert.Equal((decimal)price, Product(1).CuryUnitPrice);
        }

        [Theory]
        [InlineData(Quote)]
        [InlineData(Opportunity)]
        public void EditingAnAdjustmentAsksThenMovesPriceAndMargin(string graph)
        {
            Settings();
            Document(graph, 1, 12);
            Adjustments(1, "Products");
            // Answers the Warning with Yes while Freight goes from 1.25 to 2.25.
            Host.Run("edit", () => Host.Update("RPMLineAdjustments", V("AdjustmentAmount", 2.25m), V("Name", "Freight")), "Yes");
            Assert.Contains("[edit] dialog \"Warning\"", Output);
            CROpportunityProducts line = Product(1);
            // The extra 1.00 on Freight gives a price of 11.75 and a margin of 11.25, with
            // ManualPrice set.
            Assert.Equal(11.75m, line.CuryUnitPrice);
            Assert.True(line.ManualPrice);
            Assert.Equal(11.25m, Ext(line).UsrRPMUnitPriceMarginCalculation);
            Assert.Equal(2.25m, Adjustments(1, "Products").First().AdjustmentAmount);
        }

        [Theory]
        [InlineData(Quote, 5.0, "No")]
        [InlineData(Quote, null, null)]
        [InlineData(Opportunity, 5.0, "No")]
        [InlineData(Opportunity, null, null)]
        public void RefusedAdjustmentEditsKeepTheOldAmount(string graph, double? amount, string answer)
        {
            Settings();
            Document(graph, 1, 12);
            Adjustments(1, "Products");
            // Two refusals: an amount of 5 answered No, and a null amount with no answer. Both
            // leave Freight at 1.25 and the price at 10.75.
            Host.Run("edit", () => Host.Update("RPMLineAdjustments", V("AdjustmentAmount", (decimal?)amount), V("Name", "Freight")), answer);
            Assert.Equal(1.25m, Adjustments(1, "Products").First().AdjustmentAmount);
            Assert.Equal(10.75m, Product(1).CuryUnitPrice);
        }

        [Theory]
        [InlineData(Quote)]
        [InlineData(Opportunity)]
        public void RevertPricePutsTheAdjustmentsBack(string graph)
        {
            Settings();
            Document(graph, 1, 12);
            Adjustments(1, "Products");
            Host.Run("edit", () => Host.Update("RPMLineAdjustments", V("AdjustmentAmount", 3m), V("Name", "Freight")), "Yes");
            // Saved between the edit and the revert, so the revert has to restore the stored
            // adjustments as well.
            Host.Press("Save");
            Host.Press("RPMRevertLinePrice");
            Assert.Equal(10.75m, Product(1).CuryUnitPrice);
            Assert.Equal(1.25m, Adjustments(1, "Products").First().AdjustmentAmount);
        }

        [Theory]
        [InlineData(Quote, true)]
        [InlineData(Opportunity, true)]
        [InlineData(Quote, false)]
        [InlineData(Opportunity, false)]
        public void PricePreviewShowsTheCandidates(string graph, bool saved)
        {
            Settings();
            Document(graph, 1, 12);
            // Runs both with and without a save, so the preview must also work on an unsaved
            // document.
            if (saved) Host.Press("Save");
            Host.Press("RPMPricePreview");
            var lines = Host.Redirected.Views["RPMDocumentLines"].SelectMulti().Cast<RPMDocumentLine>().ToList();
            Assert.Equal(new[] { "Retail 10.75 True", "Wholesale 8.00 False" },
                lines.Select(l => $"{l.PriceScheduleName} {l.ModifiedUnitPrice:0.00} {l.DynamicChoice}").OrderBy(s => s));
        }

        [Theory]
        [InlineData(Quote, false)]
        [InlineData(Opportunity, false)]
        [InlineData(Quote, true)]
        [InlineData(Opportunity, true)]
        public void PricePreviewWithoutSettingsOrProductLineDoesNothing(string graph, bool settings)
        {
            if (settings) Settings();
            // Without settings the document has a product; with settings it has none. The preview
            // must finish and open nothing in both cases.
            Document(graph, settings ? new int[0] : new[] { 1, 12 });
            Host.Press("RPMPricePreview");
            Assert.Contains("[RPMPricePreview] done", Output);
            Assert.Null(Host.Redirected);
        }

        [Theory]
        [InlineData(Quote)]
        [InlineData(Opportunity)]
        public void ViewDiagnosticsShowsTheRunOrWarnsWithoutOne(string graph)
        {
            Settings();
            Document(graph, 1, 12);
            Host.Press("RPMViewDiagnostics");
            Assert.Contains("priced 10.75 USD by schedule RETAIL", Output);
            // Clearing the product's diagnostics id turns the button into a warning.
            Host.Update("Products", V("UsrRPMDiagnosticsID", null));
            Host.Press("RPMViewDiagnostics");
            Assert.Contains("Diagnostics are not available for the line selected.", Output);
        }

        [Fact]
        public void CreateQuoteKeepsTheOpportunityPricesAsManualPrices()
        {
            Settings();
            Document(Opportunity, 1, 12);
            int calls = ServiceHost.Calls.Count;
            // Creating a quote from the opportunity copies the 10.75 price as a manual price
            // without any service call.
            Host.Press("createQuote");
            CROpportunityProducts product = Assert.Single(Host.Redirected.Views["Products"].SelectMulti().Cast<CROpportunityProducts>());
            Assert.Equal(10.75m, product.CuryUnitPrice);
            Assert.True(product.ManualPrice);
            Assert.Equal(calls, ServiceHost.Calls.Count);
        }

        [Theory]
        [InlineData(Quote, "CreateSalesOrder", "SO000001")]
        [InlineData(Quote, "CreateInvoice", "AR000001")]
        [InlineData(Opportunity, "CreateSalesOrder", "SO000001")]
        [InlineData(Opportunity, "CreateInvoice", "AR000001")]
        public void CreatedDocumentKeepsThePricesFieldsAndAdjustments(string graph, string action, string nbr)
        {
            Settings();
            Document(graph, 2, 3, 1, 12, 2, 1);
            Host.Delete("Products", V("LineNbr", 1));
            int? diagnosticsID = Ext(Product(3)).UsrRPMDiagnosticsID;
            int calls = ServiceHost.Calls.Count;
            Host.Press(action);
            // No service calls are made, so prices, fields and adjustments are copied rather than
            // re-priced.
            Assert.Equal(calls, ServiceHost.Calls.Count);
            // Switches the host to the created document so Rows and Adjustments read its views.
            Host.Graph = Host.Redirected;
            PXCache lines = Host.Graph.Views["Transactions"].Cache;
            object line = Host.Rows("Transactions").Single(l => (int?)lines.GetValue(l, "LineNbr") == 2);
            // Margin 25.75 matches 26.25 less the 0.50 Rebate Accrual; ManualPrice true shows the
            // price was kept rather than recomputed.
            Assert.Equal(new object[] { true, 26.25m, "RETAIL", 25.75m, diagnosticsID },
                new[] { "ManualPrice", "CuryUnitPrice", "UsrRPMCustomerPriceClassID", "UsrRPMUnitPriceMarginCalculation", "UsrRPMDiagnosticsID" }
                    .Select(f => lines.GetValue(line, f)));
            Assert.Equal(new[] { nbr + " 1 Freight 1.25", nbr + " 1 Rebate Accrual 0.50" }, Described(Adjustments(1)));
            Assert.Equal(new[] { nbr + " 2 Freight 1.25", nbr + " 2 Rebate Accrual 0.50" }, Described(Adjustments(2)));
        }

        [Theory]
        [InlineData(Quote, "QT000001")]
        [InlineData(Opportunity, "OP000001")]
        public void DeletingAProductTakesItsOwnAdjustmentsAlone(string graph, string first)
        {
            Settings();
            Document(graph, 1, 12);
            Host.Press("Save");
            // A second document of the same graph, numbered after the first.
            Document(graph, 1, 12);
            Host.Press("Save");
            Host.Delete("Products", V("LineNbr", 1));
            Host.Press("Save");
            // Sorted by Name so the comparison does not depend on storage order.
            Assert.Equal(new[] { first + " 1 Freight 1.25", first + " 1 Rebate Accrual 0.50" },
                Described(Stored<RPMLineAdjustment>().OrderBy(a => a.Name)));
        }

        [Theory]
        [InlineData(Quote, "CreateSalesOrder", "CreateOrderParams")]
        [InlineData(Opportunity, "CreateInvoice", "CreateInvoicesParams")]
        public void CreatedDocumentIsPricedByRpmWhenPricesAreRecalculated(string graph, string action, string options)
        {
            Settings();
            Document(graph, 1, 12, 2, 1);
            // Turning on RecalculatePrices in the create options makes the created document get
            // its prices from RPM instead of copying them.
            Host.Update(options, V("RecalculatePrices", true));
            int calls = ServiceHost.Calls.Count;
            Host.Press(action);
            // Two pricing POSTs; any other calls in the log are not counted.
            Assert.Equal(2, ServiceHost.Calls.Skip(calls).Count(c => c.StartsWith("POST /api/RPMPrice ")));
            Host.Graph = Host.Redirected;
            PXCache lines = Host.Graph.Views["Transactions"].Cache;
            object line = Host.Rows("Transactions").Single(l => (int?)lines.GetValue(l, "LineNbr") == 2);
            // ManualPrice is false because the price came from the service, which still gives
            // 26.25.
            Assert.Equal(false, lines.GetValue(line, "ManualPrice"));
            Assert.Equal(26.25m, lines.GetValue(line, "CuryUnitPrice"));
            Assert.Equal(2, Adjustments(2).Count);
        }
    }
}
