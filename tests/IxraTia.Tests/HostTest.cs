using System;
using System.Collections.Generic;
using System.IO;
using Example;
using IxraTia;
using System.Linq;
using IxraTia.DACs;
using PX.Objects.SO;
using Newtonsoft.Json.Linq;
using PX.Data;
using RPMService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxraTia.Tests
{
    /// <summary>The pricing service replacement, started once on a loopback port.</summary>
    public sealed class ServiceFixture : IDisposable
    {
        public readonly RunningService Service = ServiceHost.Start("http://127.0.0.1:0", Path.Combine(AppContext.BaseDirectory, "data.json"));
        public void Dispose() => Service.Dispose();
    }

    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<ServiceFixture> { }

    /// <summary>Each test starts from an empty host database holding the example's ERP rows, logged in to branch 1.</summary>
    [Collection("host")]
    public abstract class HostTest
    {
        protected readonly ExampleHost Host = new ExampleHost { Out = new StringWriter() };
        protected readonly string Url;

        protected HostTest(ServiceFixture fixture)
        {
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            Url = fixture.Service.Url;
            PXHost.Reset();
            Host.Login(1, new DateTime(2026, 12, 1));
            Host.LoadData(JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "erp-data.json"))));
        }

        protected string Output => Host.Out.ToString();

        protected static Dictionary<string, object> V(params object[] pairs)
        {
            var d = new Dictionary<string, object>();
            for (int i = 0; i < pairs.Length; i += 2) d[(string)pairs[i]] = pairs[i + 1];
            return d;
        }

        /// <summary>Saves the branch's RPM settings through RPMSettingMaint.</summary>
        protected void Settings(int pricingMode = 0, int priceOption = 0, string company = "IXR1", string url = null)
        {
            Host.Open(nameof(RPMSettingMaint));
            Host.Insert("RPMSettings", V("BranchID", 1, "ActivatePricing", true, "RPMCompanyID", company,
                "WebServiceURL", url ?? Url, "PricingModeID", pricingMode, "UsrGetPriceOption", priceOption));
            Host.Press("Save");
        }
    
        /// <summary>Opens a new sales order of customer C001 with lines of (item, quantity).</summary>
        protected void Order(params int[] itemQty)
        {
            Host.Open(nameof(SOOrderEntry));
            Host.Insert("Document", V("CustomerID", 1));
            for (int i = 0; i < itemQty.Length; i += 2)
                Host.Insert("Transactions", V("InventoryID", itemQty[i], "OrderQty", itemQty[i + 1]));
        }

        /// <summary>The current screen's line of that number (view "Transactions" unless named).</summary>
        protected T Line<T>(int lineNbr, string view = "Transactions") =>
            Host.Rows(view).Cast<T>().Single(l => (int?)Host.Graph.Views[view].Cache.GetValue(l, "LineNbr") == lineNbr);

        /// <summary>The adjustments of a line, through the screen's RPMLineAdjustments view.</summary>
        protected List<RPMLineAdjustment> Adjustments(int lineNbr, string view = "Transactions")
        {
            Host.Select(view, V("LineNbr", lineNbr));
            return Host.Rows("RPMLineAdjustments").Cast<RPMLineAdjustment>().OrderBy(a => a.Name).ToList();
        }

        /// <summary>The saved rows of a table, read by a graph of their own.</summary>
        protected static List<T> Stored<T>() where T : class, IBqlTable, new()
        {
            var rows = new List<T>();
            foreach (T row in PXSelect<T>.Select(PXGraph.CreateInstance<PXGraph>())) rows.Add(row);
            return rows;
        }

        /// <summary>The messages (errors and warnings) on a row's fields.</summary>
        protected string Messages(object row, string view = "Transactions") =>
            string.Join("; ", Host.Graph.Views[view].Cache.GetFieldMessages(row).Select(m => $"{m.Value.Level} {m.Key}: {m.Value.Message}"));
    }
}
