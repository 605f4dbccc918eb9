/*
 * Repeats the sales-order pricing scenarios for service orders and appointments, running each
 * theory once per graph. Document always creates a service order first. For an appointment it
 * saves that order and opens an appointment that refers to SV000001. Priced reads a line by field
 * name through the view's cache and joins the fields into one text. Assertions match a prefix of
 * that text with StartsWith, because it ends with the diagnostics ID. Prices are recalculated with
 * the RPMRecalculatePrices action.
 */
using System.Linq;
using IxraTia.DACs;
using PX.Data;
using PX.Objects.FS;
using RPMService;
using Xunit;

namespace IxraTia.Tests
{
    /// <summary>Service orders and appointments priced by RPM (ServiceOrderEntry, AppointmentEntry with the package's extensions).</summary>
    public class ServiceOrderTests : HostTest
    {
        public ServiceOrderTests(ServiceFixture fixture) : base(fixture) { }

        /// <summary>
        /// The graph names serve both as theory data and as arguments to Host.Open.
        /// </summary>
        const string Order = nameof(ServiceOrderEntry), Appointment = nameof(AppointmentEntry);
        /// <summary>
        /// Any graph name other than Order maps to the appointment line view.
        /// </summary>
        static string Lines(string graph) => graph == Order ? "ServiceOrderDetails" : "AppointmentDetails";

        /// <summary>
        /// Opens a new service order of customer C001 (location MAIN), or a new appointment of such a saved, empty order, with
        /// lines of (item, quantity).
        /// </summary>
        void Document(string graph, params int[] itemQty)
        {
            Host.Open(Order);
            Host.Insert("ServiceOrderRecords", V("CustomerID", 1, "LocationID", 1, "CuryID", "USD"));
            // The order is saved first so it gets the number SV000001, which the new appointment
            // then refers to.
            if (graph == Appointment)
            {
                Host.Press("Save");
                Host.Open(Appointment);
                Host.Insert("AppointmentRecords", V("SORefNbr", "SV000001"));
            }
            // Reads the array in (item, quantity) pairs. For example, 1, 12, 2, 1 inserts item 1
            // with quantity 12 and item 2 with quantity 1. An empty array inserts no lines.
            for (int i = 0; i < itemQty.Length; i += 2)
                Host.Insert(Lines(graph), V("InventoryID", itemQty[i], "EstimatedQty", itemQty[i + 1]));
        }

        /// <summary>The price and RPM fields of a line of the current screen, as text.</summary>
        string Priced(string graph, int lineNbr)
        {
            // Works through the cache by field name because the two graphs use different line
            // types. Single throws unless exactly one line has the given number.
            PXCache cache = Host.Graph.Views[Lines(graph)].Cache;
            object line = Host.Rows(Lines(graph)).Single(l => (int?)cache.GetValue(l, "LineNbr") == lineNbr);
            // Produces text such as "CuryUnitPrice=10.75 ManualPrice=False …". UsrRPMDiagnosticsID
            // comes last, so a prefix match can skip it.
            return string.Join(" ", new[] { "CuryUnitPrice", "ManualPrice", "UsrRPMCustomerPriceClassID", "UsrRPMUnitPriceMarginCalculation", "UsrRPMDiagnosticsID" }
                .Select(f => f + "=" + cache.GetValue(line, f)));
        }

        [Theory]
        [InlineData(Order)]
        [InlineData(Appointment)]
        public void LineIsPricedFromRpmWithItsFieldsAndAdjustments(string graph)
        {
            Settings();
            Document(graph, 1, 12);
            Assert.StartsWith("CuryUnitPrice=10.75 ManualPrice=False UsrRPMCustomerPriceClassID=RETAIL UsrRPMUnitPriceMarginCalculation=10.25", Priced(graph, 1));
            Assert.Equal(new[] { "Freight 1.25", "Rebate Accrual 0.50" }, Adjustments(1, Lines(graph)).Select(a => $"{a.Name} {a.AdjustmentAmount:0.00}"));
        }

        [Theory]
        [InlineData(Order)]
        [InlineData(Appointment)]
        public void StaticModeNewLineTakesTheLocationPriceClass(string graph)
        {
            Settings(pricingMode: 1);
            Document(graph, 1, 12);
            Assert.StartsWith("CuryUnitPrice=8.00 ManualPrice=False UsrRPMCustomerPriceClassID=WHOLESALE", Priced(graph, 1));
        }

        [Theory]
        [InlineData(Order)]
        [InlineData(Appointment)]
        public void RecalculateAllPricesEveryLineInOneRequest(string graph)
        {
            Settings();
            Document(graph, 1, 12, 2, 1);
            int calls = ServiceHost.Calls.Count;
            Host.Press("RPMRecalculatePrices");
            Assert.Equal(new[] { "POST /api/RPMPrice CompanyID=IXR1 -> 200 2 line(s) in, 2 out" }, ServiceHost.Calls.Skip(calls));
            Assert.StartsWith("CuryUnitPrice=26.25", Priced(graph, 2));
        }

        [Theory]
        [InlineData(Order)]
        [InlineData(Appointment)]
        public void RecalculateOnADocumentWithoutLinesRunsWithoutError(string graph)
        {
            Settings();
            // No line pairs are given, so the action runs on an empty document and must still
            // report done.
            Document(graph);
            Host.Press("RPMRecalculatePrices");
            Assert.Contains("[RPMRecalculatePrices] done", Output);
        }

        [Theory]
        [InlineData(Order, typeof(FSServiceOrder), typeof(FSSODet), "SV000001")]
        [InlineData(Appointment, typeof(FSAppointment), typeof(FSAppointmentDet), "AP000001")]
        public void RecalculateLeavesTheLinesOfAnotherOrderTypeWithTheSameNumber(string graph, System.Type document, System.Type line, string nbr)
        {
            Settings();
            Document(graph, 1, 12);
            Host.Press("Save");
            // Loads a document and a line of order type MRO with the same number directly into the
            // store. Only the one line of the open document may be sent, which shows that lines
            // are matched on order type as well as number.
            PXHost.LoadRow(document, V("SrvOrdType", "MRO", "RefNbr", nbr));
            PXHost.LoadRow(line, V("SrvOrdType", "MRO", "RefNbr", nbr, "LineNbr", 1, "TranType", "MRO", "InventoryID", 2, "EstimatedQty", 1m));
            int calls = ServiceHost.Calls.Count;
            Host.Press("RPMRecalculatePrices");
            Assert.Equal(new[] { "POST /api/RPMPrice CompanyID=IXR1 -> 200 1 line(s) in, 1 out" }, ServiceHost.Calls.Skip(calls));
        }

        [Theory]
        [InlineData(Order)]
        [InlineData(Appointment)]
        public void ChangingTheDiscountCodeRepricesTheLine(string graph)
        {
            Settings();
            Document(graph, 1, 12);
            // The text includes the diagnostics ID, so a new pricing run changes it even if the
            // price stays the same.
            string before = Priced(graph, 1);
            Host.Update(Lines(graph), V("DiscountID", "VOL"));
            Assert.NotEqual(before, Priced(graph, 1));
        }

        [Theory]
        [InlineData(Order)]
        [InlineData(Appointment)]
        public void EditingAnAdjustmentAsksThenMovesPriceAndMargin(string graph)
        {
            Settings();
            Document(graph, 1, 12);
            Adjustments(1, Lines(graph));
            Host.Run("edit", () => Host.Update("RPMLineAdjustments", V("AdjustmentAmount", 2.25m), V("Name", "Freight")), "Yes");
            // The edit must first raise a "Warning" dialog, which is answered "Yes".
            Assert.Contains("[edit] dialog \"Warning\"", Output);
            // Freight rises from 1.25 to 2.25, which moves the price 10.75 to 11.75 and the margin
            // 10.25 to 11.25. The line turns manual.
            Assert.StartsWith("CuryUnitPrice=11.75 ManualPrice=True UsrRPMCustomerPriceClassID=RETAIL UsrRPMUnitPriceMarginCalculation=11.25", Priced(graph, 1));
            Assert.Equal(2.25m, Adjustments(1, Lines(graph)).First().AdjustmentAmount);
        }

        [Theory]
        [InlineData(Order, 5.0, "No")]
        [InlineData(Order, null, null)]
        [InlineData(Appointment, 5.0, "No")]
        [InlineData(Appointment, null, null)]
        public void RefusedAdjustmentEditsKeepTheOldAmount(string graph, double? amount, string answer)
        {
            Settings();
            Document(graph, 1, 12);
            Adjustments(1, Lines(graph));
            Host.Run("edit", () => Host.Update("RPMLineAdjustments", V("AdjustmentAmount", (decimal?)amount), V("Name", "Freight")), answer);
            Assert.Equal(1.25m, Adjustments(1, Lines(graph)).First().AdjustmentAmount);
            // A refused or empty edit must leave the price at 10.75 and the line not manual.
            Assert.StartsWith("CuryUnitPrice=10.75 ManualPrice=False", Priced(graph, 1));
        }

        [Theory]
        [InlineData(Order)]
        [InlineData(Appointment)]
        public void RevertPricePutsTheAdjustmentsBack(string graph)
        {
            Settings();
            Document(graph, 1, 12);
            Adjustments(1, Lines(graph));
            Host.Run("edit", () => Host.Update("RPMLineAdjustments", V("AdjustmentAmount", 3m), V("Name", "Freight")), "Yes");
            Host.Press("Save");
            // Reverts after saving, which must bring back both the price and the Freight amount of
            // 1.25.
            Host.Press("RPMRevertLinePrice");
            Assert.StartsWith("CuryUnitPrice=10.75", Priced(graph, 1));
            Assert.Equal(1.25m, Adjustments(1, Lines(graph)).First().AdjustmentAmount);
        }

        [Theory]
        [InlineData(Order)]
        [InlineData(Appointment)]
        public void PricePreviewShowsTheCandidates(string graph)
        {
            Settings();
            Document(graph, 1, 12);
            Host.Press("RPMPricePreview");
            var lines = Host.Redirected.Views["RPMDocumentLines"].SelectMulti().Cast<RPMDocumentLine>().ToList();
            Assert.Equal(new[] { "Retail 10.75 True", "Wholesale 8.00 False" },
                lines.Select(l => $"{l.PriceScheduleName} {l.ModifiedUnitPrice:0.00} {l.DynamicChoice}").OrderBy(s => s));
        }

        [Theory]
        [InlineData(Order, false)]
        [InlineData(Appointment, false)]
        [InlineData(Order, true)]
        [InlineData(Appointment, true)]
        public void PricePreviewWithoutSettingsOrLineDoesNothing(string graph, bool settings)
        {
            if (settings) Settings();
            // One case has settings but no lines, the other has a line but no settings. Either way
            // the preview must finish without redirecting.
            Document(graph, settings ? new int[0] : new[] { 1, 12 });
            Host.Press("RPMPricePreview");
            Assert.Contains("[RPMPricePreview] done", Output);
            Assert.Null(Host.Redirected);
        }

        [Theory]
        [InlineData(Order)]
        [InlineData(Appointment)]
        public void ViewDiagnosticsShowsTheRunOrWarnsWithoutOne(string graph)
        {
            Settings();
            Document(graph, 1, 12);
            Host.Press("RPMViewDiagnostics");
            Assert.Contains("priced 10.75 USD by schedule RETAIL", Output);
            Host.Update(Lines(graph), V("UsrRPMDiagnosticsID", null));
            Host.Press("RPMViewDiagnostics");
            Assert.Contains("Diagnostics are not available for the line selected.", Output);
        }

        [Theory]
        [InlineData(Order)]
        [InlineData(Appointment)]
        public void SaveKeepsTheLinesAndAdjustmentsUnderTheDocumentNumber(string graph)
        {
            Settings();
            Document(graph, 1, 12, 2, 1);
            Host.Press("Save");
            // The expected number depends on the graph, since the appointment is its own document
            // with its own number.
            string nbr = graph == Order ? "SV000001" : "AP000001";
            Host.Open(graph);
            Host.Select(graph == Order ? "ServiceOrderRecords" : "AppointmentRecords", V("RefNbr", nbr));
            Assert.StartsWith("CuryUnitPrice=26.25 ManualPrice=False UsrRPMCustomerPriceClassID=RETAIL", Priced(graph, 2));
            Assert.All(Adjustments(2, Lines(graph)), a => Assert.Equal(nbr, a.RefNbr));
            Assert.Equal(2, Adjustments(2, Lines(graph)).Count);
        }
    }
}
