// The example host's script runner: `dotnet run --project example -- example/script.json`.
// A script: { "login": { "branch": 1, "date": "2026-12-01" }, "data": "data.json", "steps": [ ... ] }
// Steps: { "publish": true } | { "open": "Graph" } | { "insert": "View", "values": {..} }
//  | { "update": "View", "values": {..}, "row": {keys}, "answers": [..] } | { "select": "View", "row": {keys} }
//  | { "delete": "View", "row": {keys} } | { "press": "Action", "answers": ["OK"] } | { "save": true }
//  | { "show": "View", "fields": [..] } | { "echo": "text" } | { "handlers": true }
//  | { "popup": true } (the next steps act on the screen that the last redirect or popup opened)
//  | { "event": "RPMS", "subscriber": "Currency Sync", "rows": [ { "Currency_curyID": "USD" } ] }
//  | { "createSubscriber": "RPMS", "event": "Name", "screen": "CM202000" } | { "openHandler": "RPMS", "subscriber": "Item Sync" }
//  | { "invoiceOrder": ["SO", "SO000001"] } (on SOInvoiceEntry) | { "objects": true } | { "export": "RPMCustomer", "columns": [..], "rows": [[..]], "breakOnError": true }
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxraTia.DACs;
using IxraTia.DataProviders;
using Newtonsoft.Json.Linq;
using PX.Data;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            string path = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "script.json");
            new ScriptRunner(new ExampleHost()).Run(JObject.Parse(File.ReadAllText(path)), Path.GetDirectoryName(Path.GetFullPath(path)));
            return 0;
        }
    }

    public class ScriptRunner
    {
        readonly ExampleHost host;
        public ScriptRunner(ExampleHost host) { this.host = host; }

        public void Run(JObject script, string folder)
        {
            System.Reflection.Assembly.Load("IxraTia");
            if (script["login"] is JObject login)
                host.Login((int?)login["branch"], (DateTime)login["date"]);
            if (script["data"] != null)
                host.LoadData(JObject.Parse(File.ReadAllText(Path.Combine(folder, (string)script["data"]))));
            foreach (JObject step in script["steps"])
            {
                try { Step(step); }
                catch (Exception e) { host.Out.WriteLine($"error: {(e.InnerException ?? e).Message}"); }
            }
        }

        static string[] Answers(JObject s) => s["answers"]?.Select(a => (string)a).ToArray();

        static IDictionary<string, object> Values(JToken t) =>
            (t as JObject)?.Properties().ToDictionary(p => p.Name, p => (object)((JValue)p.Value).Value);

        void Step(JObject s)
        {
            if (s["echo"] != null) host.Out.WriteLine("# " + s["echo"]);
            else if (s["publish"] != null) host.Publish();
            else if (s["handlers"] != null) host.ShowHandlers();
            else if (s["popup"] != null) host.Popup();
            else if (s["createSubscriber"] != null) host.CreateSubscriber((string)s["createSubscriber"], (string)s["event"], (string)s["screen"]);
            else if (s["openHandler"] != null) host.OpenHandler((string)s["openHandler"], SubscriberID((string)s["subscriber"]));
            else if (s["event"] != null) host.RaiseEvent((string)s["event"], SubscriberID((string)s["subscriber"]), s["rows"].Select(Values));
            else if (s["objects"] != null) host.ShowObjects(new RPMExportProvider());
            else if (s["export"] != null) host.Export(new RPMExportProvider(), (string)s["export"], s["columns"].Select(c => (string)c).ToList(),
                s["rows"].Select(r => (IList<string>)r.Select(c => (string)c).ToList()), (bool?)s["breakOnError"] ?? true);
            else if (s["open"] != null) host.Open((string)s["open"]);
            else if (s["insert"] != null) host.Insert((string)s["insert"], Values(s["values"]));
            else if (s["update"] != null && s["answers"] != null)
                host.Run("update", () => host.Update((string)s["update"], Values(s["values"]), Values(s["row"])), Answers(s));
            else if (s["update"] != null) host.Update((string)s["update"], Values(s["values"]), Values(s["row"]));
            else if (s["select"] != null) host.Select((string)s["select"], Values(s["row"]));
            else if (s["delete"] != null) host.Delete((string)s["delete"], Values(s["row"]));
            else if (s["press"] != null) host.Press((string)s["press"], Answers(s));
            else if (s["save"] != null) host.Press("Save");
            else if (s["invoiceOrder"] != null) host.InvoiceOrder((string)s["invoiceOrder"][0], (string)s["invoiceOrder"][1]);
            else if (s["show"] != null) host.Show((string)s["show"], s["fields"]?.Select(f => (string)f).ToList());
            else throw new ArgumentException("Unknown step " + s.ToString(Newtonsoft.Json.Formatting.None));
        }

        /// <summary>The note ID (handler ID) of the sync subscriber with that name.</summary>
        static Guid SubscriberID(string name) =>
            ((RPMSyncSubscriber)PXSelect<RPMSyncSubscriber, Where<RPMSyncSubscriber.name, Equal<Required<RPMSyncSubscriber.name>>>>
                .Select(PXGraph.CreateInstance<PXGraph>(), name)).Noteid.Value;
    }
}
