/*
 * Tests sales-order pricing through a host that opens SOOrderEntry, inserts a document and lines,
 * presses actions, and reads back line fields, adjustment rows, messages and output text. Each
 * test first calls Settings to set the RPM options (price option, pricing mode, company). It then
 * builds an order with Order or with direct Host.Insert calls, and asserts against the values the
 * pricing service returns for items 1 and 2. BasePriceList overrides the host's sales-price lookup
 * with a static dictionary, so one test can supply a known base price per item. ServiceHost.Calls
 * records the requests, so a test can compare only the requests made by one action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxraTia.DACs;
using PX.Data;
using PX.Objects.AR;
using PX.Objects.SO;
using RPMService;
using Xunit;

namespace IxraTia.Tests
{
    /// <summary>The host's own sales prices by item, for the tests that set some (the stand-in keeps none).</summary>
    public class BasePriceList : PXGraphExtension<ARSalesPriceMaint>
    {
        /// <summary>
        /// Keyed by inventory ID. The dictionary is static, so it is shared by every graph instance
        /// and every test in the process. Entries left behind would change prices in later tests,
        /// which is why the test that fills it clears it in a finally block.
        /// </summary>
        public static readonly Dictionary<int, decimal> Prices = new Dictionary<int, decimal>();

        /// <summary>
        /// When the item has an entry in Prices, returns a SalesPriceItem with that price in the
        /// request's UOM and currency. Otherwise, including a null inventoryID, it passes every
        /// argument unchanged to baseMethod.
        /// </summary>
        [PXOverride]
        public ARSalesPriceMaint.SalesPriceItem FindSalesPrice(PXCache sender, string custPriceClass, int? customerID, int? inventoryID, string lotSerialNbr,
            int? siteID, string baseCuryID, string curyID, decimal? quantity, string UOM, DateTime date, bool isFairValue, string taxCalcMode,
            RPMARSalesPriceMaintExtension.FindSalesPriceDelegate baseMethod) =>
            inventoryID != null && Prices.TryGetValue(inventoryID.Value, out decimal price) ? new ARSalesPriceMaint.SalesPriceItem(UOM, price, curyID)
                : baseMethod(sender, custPriceClass, customerID, inventoryID, lotSerialNbr, siteID, baseCuryID, curyID, quantity, UOM, date, isFairValue, taxCalcMode);
    }

    /// <summary>Sales orders priced by RPM (SOOrderEntry with the package's extensions).</summary>
    public class SalesOrderTests : HostTest
    {
        public SalesOrderTests(ServiceFixture fixture) : base(fixture) { }

        /// <summary>
        /// Shortcut to a line's RPM extension fields, used by most assertions below.
        /// </summary>
        static RPMSOLineExtension Ext(SOLine line) => line.GetExtension<RPMSOLineExtension>();

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void LineIsPricedFromRpmWithItsFieldsAndAdjustments(int priceOption)
        {
            Settings(priceOption: priceOption);
            Order(1, 12);
            SOLine line = Line<SOLine>(1);
            Assert.Equal(10.75m, line.CuryUnitPrice);
            Assert.Equal(10.75m, Ext(line).UsrRPMModifiedUnitPrice);
            Assert.Equal("RETAIL", Ext(line).UsrRPMCustomerPriceClassID);
            Assert.True(Ext(line).UsrRPMIsPriceFound);
            Assert.NotNull(Ext(line).UsrRPMDiagnosticsID);
            Assert.Equal(10.25m, Ext(line).UsrRPMUnitPriceMarginCalculation);
            Assert.Equal(6m, Ext(line).UsrRPMItemCost);
            // Expects exactly these two adjustments in this order, each amount formatted to two
            // decimals.
            Assert.Equal(new[] { "Freight 1.25", "Rebate Accrual 0.50" }, Adjustments(1).Select(a => $"{a.Name} {a.AdjustmentAmount:0.00}"));
        }

        [Fact]
        public void PriceNotFoundWarnsOnTheLine()
        {
            // Builds the order by hand with an explicit order date instead of using Order. The
            // expected outcome is the not-found warning attached to the UsrRPMIsPriceFound field.
            Settings();
            Host.Open(nameof(SOOrderEntry));
            Host.Insert("Document", V("CustomerID", 1, "OrderDate", "2025-12-31"));
            Host.Insert("Transactions", V("InventoryID", 1, "OrderQty", 1));
            Assert.Contains("Warning UsrRPMIsPriceFound: RPM was unable to find a price", Messages(Line<SOLine>(1)));
        }

        [Fact]
        public void StaticModeWithoutPriceClassWarns()
        {
            // Pricing mode 1 with an order built by Order leaves the line without a price class,
            // and the line carries the requirement warning.
            Settings(pricingMode: 1);
            Order(1, 1);
            Assert.Contains("a Customer Price Class is required", Messages(Line<SOLine>(1)));
        }

        [Fact]
        public void ServiceErrorShowsOnThePriceClassField()
        {
            // An unknown company makes every pricing path fail with the service's message. On
            // insert the message is attached to the price-class field. The preview and recalculate
            // actions report it as an error in Output.
            Settings(company: "NOPE");
            Order(1, 1, 2, 1);
            Assert.Contains("UsrRPMCustomerPriceClassID: Unknown company 'NOPE'.", Messages(Line<SOLine>(1)));
            Host.Press("RPMPricePreview");
            Assert.Contains("[RPMPricePreview] error: Unknown company 'NOPE'.", Output);
            Host.Press("recalculateDiscountsAction");
            Assert.Contains("[recalculateDiscountsAction] error: Unknown company 'NOPE'.", Output);
        }

        [Fact]
        public void RecalculateAllSendsEachLineItsOwnBasePrice()
        {
            Settings();
            // Item 1 gets base price 5 and item 2 gets 7. After recalculation each line must show
            // its own value, so a request that reused one line's base price for both would fail.
            BasePriceList.Prices[1] = 5m;
            BasePriceList.Prices[2] = 7m;
            try
            {
                Host.Open(nameof(SOOrderEntry));
                Host.Insert("Document", V("CustomerID", 1, "OrderDate", "2025-12-31"));
                Host.Insert("Transactions", V("InventoryID", 1, "OrderQty", 1));
                Host.Insert("Transactions", V("InventoryID", 2, "OrderQty", 1));
                Host.Press("recalculateDiscountsAction");
                Assert.Equal(new decimal?[] { 5m, 7m }, new[] { Line<SOLine>(1).CuryUnitPrice, Line<SOLine>(2).CuryUnitPrice });
            }
            finally { BasePriceList.Prices.Clear(); }
        }

        [Fact]
        public void MappedDocumentAttributesGoWithTheRequest()
        {
            Settings();
            Host.Open(nameof(RPMDocumentAttributeMaint));
            // The mapping must be saved before SOOrderEntry is opened, so the order's OrderDesc
            // value "Rush" is sent under the attribute name "Purpose".
            Host.Insert("RPMDocumentAttributes", V("ScreenID", "Order", "DataClass", "SOOrder", "DataField", "OrderDesc", "DocumentAttributeName", "Purpose", "Active", true));
            Host.Press("Save");
            Host.Open(nameof(SOOrderEntry));
            Host.Insert("Document", V("CustomerID", 1, "OrderDesc", "Rush"));
            Host.Insert("Transactions", V("InventoryID", 1, "OrderQty", 1));
            Host.Press("recalculateDiscountsAction");
            // The diagnostics output of the recalculated line is where the sent attribute shows
            // up.
            Host.Press("RPMViewDiagnostics");
            Assert.Contains("Document attribute 'Purpose' = 'Rush'.", Output);
        }

        [Fact]
        public void HybridModeNewLineTakesTheLocationPriceClass()
        {
            // Pricing mode 2 gives a new line the location's WHOLESALE class, which prices item 1
            // at 8 instead of the RETAIL 10.75.
            Settings(pricingMode: 2);
            Order(1, 12);
            Assert.Equal("WHOLESALE", Ext(Line<SOLine>(1)).UsrRPMCustomerPriceClassID);
            Assert.Equal(8m, Line<SOLine>(1).CuryUnitPrice);
        }

        [Fact]
        public void RecalculateAllPricesEveryLineInOneRequest()
        {
            Settings();
            Order(1, 12, 2, 1);
            // Records how many calls exist so far, so that only the requests made by the
            // recalculate action are compared.
            int calls = ServiceHost.Calls.Count;
            Host.Press("recalculateDiscountsAction");
            // One POST carries both lines, two in and two out, rather than one request per line.
            Assert.Equal(new[] { "POST /api/RPMPrice CompanyID=IXR1 -> 200 2 line(s) in, 2 out" }, ServiceHost.Calls.Skip(calls));
            Assert.Equal(26.25m, Line<SOLine>(2).CuryUnitPrice);
        }

        [Theory]
        [InlineData("OK", "RETAIL", 10.75)]
        [InlineData("Cancel", "WHOLESALE", 8.0)]
        public void HybridRecalculateAsksWhetherToClearThePriceClasses(string answer, string priceClass, double price)
        {
            Settings(pricingMode: 2);
            Order(1, 12, 2, 1);
            Host.Press("recalculateDiscountsAction", answer);
            Assert.Contains("[recalculateDiscountsAction] dialog", Output);
            Assert.Equal(priceClass, Ext(Line<SOLine>(1)).UsrRPMCustomerPriceClassID);
            Assert.Equal((decimal)price, Line<SOLine>(1).CuryUnitPrice);
        }

        [Fact]
        public void HybridRecalculateCancelMarksLinesWithoutAPriceClass()
        {
            Settings(pricingMode: 2);
            Order(1, 12, 2, 1);
            Host.Update("Transactions", V("ManualPrice", true, "UsrRPMCustomerPriceClassID", null), V("LineNbr", 2));
            Host.Press("recalculateDiscountsAction", "Cancel");
            Assert.Contains("a Customer Price Class is required", Messages(Line<SOLine>(2)));
            Assert.DoesNotContain("a Customer Price Class is required", Messages(Line<SOLine>(1)));
        }

        [Fact]
        public void ChangingTheDiscountCodeRepricesTheLine()
        {
            Settings();
            Order(1, 12);
            // A changed diagnostics ID after the discount-code update shows that a new pricing run
            // took place.
            int? before = Ext(Line<SOLine>(1)).UsrRPMDiagnosticsID;
            Host.Update("Transactions", V("DiscountID", "VOL"));
            Assert.NotEqual(before, Ext(Line<SOLine>(1)).UsrRPMDiagnosticsID);
        }

        [Fact]
        public void EditingAnAdjustmentAsksThenMovesPriceAndMargin()
        {
            Settings();
            Order(1, 12);
            Adjustments(1);
            // Host.Run answers the confirmation dialog with "Yes". Raising Freight from 1.25 to
            // 2.25 moves the price from 10.75 to 11.75 and the margin from 10.25 to 11.25, each by
            // the same 1.00. The line is then marked ManualPrice.
            Host.Run("edit", () => Host.Update("RPMLineAdjustments", V("AdjustmentAmount", 2.25m), V("Name", "Freight")), "Yes");
            SOLine line = Line<SOLine>(1);
            Assert.Equal(11.75m, line.CuryUnitPrice);
            Assert.True(line.ManualPrice);
            Assert.Equal(11.25m, Ext(line).UsrRPMUnitPriceMarginCalculation);
            Assert.Equal(2.25m, Adjustments(1).First().AdjustmentAmount);
        }

        [Theory]
        [InlineData(5.0, "No")]
        [InlineData(null, null)]
        public void RefusedAdjustmentEditsKeepTheOldAmount(double? amount, string answer)
        {
            Settings();
            Order(1, 12);
            Adjustments(1);
            Host.Run("edit", () => Host.Update("RPMLineAdjustments", V("AdjustmentAmount", (decimal?)amount), V("Name", "Freight")), answer);
            Assert.Equal(1.25m, Adjustments(1).First().AdjustmentAmount);
            Assert.Equal(10.75m, Line<SOLine>(1).CuryUnitPrice);
        }

        [Fact]
        public void RevertPricePutsTheAdjustmentsBack()
        {
            Settings();
            Order(1, 12);
            Adjustments(1);
            Host.Run("edit", () => Host.Update("RPMLineAdjustments", V("AdjustmentAmount", 3m), V("Name", "Freight")), "Yes");
            // Saves the edited order before reverting. The revert must restore both the 10.75
            // price and the Freight amount of 1.25.
            Host.Press("Save");
            Host.Press("RPMRevertLinePrice");
            Assert.Equal(10.75m, Line<SOLine>(1).CuryUnitPrice);
            Assert.Equal(1.25m, Adjustments(1).First().AdjustmentAmount);
        }

        [Fact]
        public void PricePreviewShowsTheCandidatesAndTheirDiagnostics()
        {
            Settings();
            Order(1, 12);
            Host.Press("RPMPricePreview");
            // The preview redirects to another graph. Its RPMDocumentLines rows are the candidate
            // schedules, sorted as text so the order of the rows does not matter.
            var lines = Host.Redirected.Views["RPMDocumentLines"].SelectMulti().Cast<RPMDocumentLine>().ToList();
            Assert.Equal(new[] { "Retail 10.75 True", "Wholesale 8.00 False" },
                lines.Select(l => $"{l.PriceScheduleName} {l.ModifiedUnitPrice:0.00} {l.DynamicChoice}").OrderBy(s => s));
            // Switches the host to the redirected graph, so that the following Select, Rows and
            // Press calls act on the preview screen.
            Host.Graph = Host.Redirected;
            Host.Select("RPMDocumentLines", V("PriceScheduleName", "Wholesale"));
            // Selecting the Wholesale candidate shows only its own adjustment, Rebate Accrual.
            Assert.Equal("Rebate Accrual", Assert.Single(Host.Rows("RPMLineAdjustments").Cast<RPMLineAdjustment>()).Name);
            Host.Press("RPMViewDiagnostics");
            Assert.Contains("redirect to RPMPricingDiagnosticsInq", Output);
        }

        [Fact]
        public void ALineWithoutACustomerIsPricedAndPreviewedInACommaDecimalCulture()
        {
            Settings(priceOption: 1);
            // A comma-decimal culture is set while pricing and preview run.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            Host.Open(nameof(SOOrderEntry));
            Host.Insert("Document", V("OrderDesc", "No customer"));
            Host.Insert("Transactions", V("InventoryID", 1, "OrderQty", 12));
            Host.Press("RPMPricePreview");
            // Restored before the assertions, because the "0.00" formats below use the current
            // culture and would otherwise produce "8,00".
            System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            // With no customer, the line is priced at 8 and its first adjustment is 0.40. The
            // preview still lists both schedules.
            Assert.Equal((8m, 0.40m), (Line<SOLine>(1).CuryUnitPrice, Adjustments(1).First().AdjustmentAmount));
            var lines = Host.Redirected.Views["RPMDocumentLines"].SelectMulti().Cast<RPMDocumentLine>().ToList();
            Assert.Equal(new[] { "Retail 10.75", "Wholesale 8.00" }, lines.Select(l => $"{l.PriceScheduleName} {l.ModifiedUnitPrice:0.00}").OrderBy(s => s));
        }

        [Fact]
        public void ViewDiagnosticsShowsTheRunOrWarnsWithoutOne()
        {
            Settings();
            Order(1, 12);
            Host.Press("RPMViewDiagnostics");
            Assert.Contains("priced 10.75 USD by schedule RETAIL", Output);
            // With the diagnostics ID cleared, the same action reports that no diagnostics exist.
            Host.Update("Transactions", V("UsrRPMDiagnosticsID", null));
            Host.Press("RPMViewDiagnostics");
            Assert.Contains("Diagnostics are not available for the line selected.", Output);
        }

        [Fact]
        public void SaveKeepsTheOrderLinesAndAdjustmentsUnderItsNumber()
        {
            Settings();
            Order(1, 12, 2, 1);
            Host.Press("Save");
            Host.Open(nameof(SOOrderEntry));
            // Reopens the saved order by its number to prove the lines were stored and not just
            // kept in memory.
            Host.Select("Document", V("OrderNbr", "SO000001"));
            Assert.Equal(26.25m, Line<SOLine>(2).CuryUnitPrice);
            Assert.Equal("RETAIL", Ext(Line<SOLine>(2)).UsrRPMCustomerPriceClassID);
            Assert.All(Adjustments(2), a => Assert.Equal("SO000001", a.RefNbr));
            Assert.Equal(2, Adjustments(2).Count);
        }
    }
}
