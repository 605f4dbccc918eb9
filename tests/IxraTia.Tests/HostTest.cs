using System;
using System.Collections.Generic;
using System.IO;
using Example;
using IxraTia;
using IxraTia.DACs;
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
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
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
    }
}
