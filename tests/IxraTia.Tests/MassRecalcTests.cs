/*
 * Saves sales orders, lists them on the mass recalculation screen under various filters, and
 * checks which orders the grid shows and how processing reprices them. SavedOrder types a unit
 * price of 5 over the priced one, so a recalculated order shows as a change to the service prices.
 * Listed opens the process screen, applies a filter and returns the sorted order numbers, leaving
 * that screen open for the Process buttons.
 */
using System.Linq;
using IxraTia.DACs;
using PX.Data;
using PX.Objects.SO;
using RPMService;
using Xunit;

namespace IxraTia.Tests
{
    /// <summary>Mass recalculation of sales order prices (RPMMassRecalcProcess).</summary>
    public class MassRecalcTests : HostTest
    {
        public MassRecalcTests(ServiceFixture fixture) : base(fixture) { }

        /// <summary>Saves an order of customer C001 with one line (item, quantity) typed at that unit price, and the header values.</summary>
        void SavedOrder(int item, int qty, decimal unitPrice, params object[] header)
        {
            Order(item, qty);
            // Overrides the priced unit price with the given one, so recalculation is visible
            // afterwards.
            Host.Update("Transactions", V("CuryUnitPrice", unitPrice));
            if (header.Length > 0) Host.Update("Document", V(header));
            Host.Press("Save");
        }

        string Listed(params object[] filter)
        {
            Host.Open(nameof(RPMMassRecalcProcess));
            Host.Update("Filter", V(filter));
            // Numbers are sorted and space-joined, so an empty grid gives an empty string.
            return string.Join(" ", Host.Rows("Documents").Cast<RPMMassRecalcDocument>().Select(d => d.RefNbr).OrderBy(n => n));
        }

        [Theory]
        [InlineData("SO000001 SO000002 SO000003", "DocumentType", "SO")]
        [InlineData("SO000002", "DocumentType", "SO", "FromDate", "2026-11-15", "ToDate", "2026-11-15")]
        [InlineData("SO000001 SO000002", "DocumentType", "SO", "ToDate", "2026-11-30")]
        [InlineData("SO000006", "DocumentType", "SO", "BranchID", 2)]
        [InlineData("", "DocumentType", "SO", "OrderType", "RO")]
        [InlineData("", "DocumentType", "AR")]
        public void GridListsTheOpenOrdersMatchingTheFilter(string expected, params object[] filter)
        {
            Settings();
            // Saved in this order, the orders are numbered SO000001 to SO000006: two dated, one
            // with no date given, one on hold, one completed and one on branch 2.
            SavedOrder(1, 1, 5m, "OrderDate", "2026-11-01");
            SavedOrder(1, 1, 5m, "OrderDate", "2026-11-15");
            SavedOrder(1, 1, 5m);
            SavedOrder(1, 1, 5m, "Hold", true);
            SavedOrder(1, 1, 5m, "Completed", true);
            SavedOrder(1, 1, 5m, "BranchID", 2);
            // Hold and completed orders are not listed in any row; SO000006 appears only when
            // branch 2 is the filter.
            Assert.Equal(expected, Listed(filter));
        }

        [Theory]
        [InlineData("Process")]
        [InlineData("ProcessAll")]
        public void RecalculateRepricesEachOrderInOneRequestAndSavesIt(string action)
        {
            Settings();
            SavedOrder(1, 12, 5m);
            // SO000002 holds item 1 x12 and item 2 x1, with a price typed down to 5 before saving.
            Order(1, 12, 2, 1);
            Host.Update("Transactions", V("CuryUnitPrice", 5m));
            Host.Press("Save");
            Listed("DocumentType", "SO");
            if (action == "Process")
                Host.Update("Documents", V("Selected", true), V("RefNbr", "SO000002"));
            int calls = ServiceHost.Calls.Count;
            Host.Press(action);
            Assert.Contains("SO SO SO000002: Recalculated Successful", Output);
            // One service call per order: one for Process, two for ProcessAll, with both lines of
            // SO000002 in the same call.
            Assert.Equal(action == "Process" ? 1 : 2, ServiceHost.Calls.Count - calls);
            Host.Open(nameof(SOOrderEntry));
            Host.Select("Document", V("OrderNbr", "SO000002"));
            Assert.Equal(new decimal?[] { 10.75m, 26.25m }, new[] { Line<SOLine>(1).CuryUnitPrice, Line<SOLine>(2).CuryUnitPrice });
            Host.Select("Document", V("OrderNbr", "SO000001"));
            // ProcessAll reprices SO000001 too, from 5 to 10.75.
            Assert.Equal(action == "Process" ? 5m : 10.75m, Line<SOLine>(1).CuryUnitPrice);
        }

        [Fact]
        public void AnOrderThatFailsShowsItsErrorWhileTheOthersGoOn()
        {
            Settings();
            Host.Open(nameof(RPMSettingMaint));
            // Branch 2 gets its own settings with a different company id, and the order placed on
            // it is the one expected to fail.
            Host.Insert("RPMSettings", V("BranchID", 2, "ActivatePricing", true, "RPMCompanyID", "NOPE", "WebServiceURL", Url));
            Host.Press("Save");
            SavedOrder(1, 12, 5m);
            Host.Open(nameof(SOOrderEntry));
            Host.Insert("Document", V("CustomerID", 1, "BranchID", 2));
            Host.Insert("Transactions", V("InventoryID", 1, "OrderQty", 12, "CuryUnitPrice", 5m));
            Host.Press("Save");
            // A null branch filter lists orders of both branches.
            Listed("DocumentType", "SO", "BranchID", null);
            Host.Press("ProcessAll");
            Assert.Contains("SO SO SO000001: Recalculated Successful", Output);
            // SO000002 reports an error while SO000001 still reports success, so one failure does
            // not stop the run.
            Assert.Contains("SO SO SO000002: error ", Output);
        }
    }
}
