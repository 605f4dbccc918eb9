// The example host: plays the host ERP's part for the package (log in, load data, publish, open screens,
// type values, press buttons, answer dialogs, save, show rows). Tests drive the package through it too.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Customization;
using Newtonsoft.Json.Linq;
using PX.Api;
using PX.BusinessProcess.DAC;
using PX.BusinessProcess.UI;
using PX.Data;
using PX.Objects.SO;

namespace Example
{
    public class ExampleHost
    {
        public TextWriter Out = Console.Out;
        public PXGraph Graph;
        /// <summary>The graph the last redirect opened.</summary>
        public PXGraph Redirected;

        public void Login(int? branchID, DateTime businessDate) => PXHost.Login(branchID, businessDate);

        /// <summary>Stores host rows: { "DacName": [ { "Field": value, ... }, ... ], ... }.</summary>
        public void LoadData(JObject data)
        {
            foreach (var table in data.Properties())
            {
                Type dac = PXHost.FindType(table.Name) ?? throw new ArgumentException("Unknown DAC " + table.Name);
                foreach (JObject row in table.Value)
                    PXHost.LoadRow(dac, row.Properties().ToDictionary(p => p.Name, p => (object)((JValue)p.Value).Value));
            }
        }

        public PXGraph Open(string graphName)
        {
            Type type = PXHost.FindType(graphName) ?? throw new ArgumentException("Unknown screen " + graphName);
            Graph = PXHost.CreateGraph(type);
            Out.WriteLine($"== {type.Name}");
            return Graph;
        }

        /// <summary>Inserts a row into a view and types its values one by one, as the UI does.</summary>
        public object Insert(string view, IDictionary<string, object> values) => Request(() =>
        {
            PXCache cache = Graph.Views[view].Cache;
            object row = cache.Insert(Activator.CreateInstance(cache.GetItemType()));
            cache.Current = row;
            return Type(cache, row, values);
        });

        /// <summary>One user request: the request's slots end with it.</summary>
        static T Request<T>(Func<T> act)
        {
            try { return act(); }
            finally { PXHost.EndRequest(); }
        }

        /// <summary>Types values into the view's row matching the keys (or its current row).</summary>
        public object Update(string view, IDictionary<string, object> values, IDictionary<string, object> keys = null) => Request(() =>
        {
            PXCache cache = Graph.Views[view].Cache;
            object row = keys == null ? cache.Current ?? Rows(view).FirstOrDefault() : Find(view, keys);
            if (row == null) throw new PXException("No row to update in " + view);
            cache.Current = row;
            return Type(cache, row, values);
        });

        object Type(PXCache cache, object row, IDictionary<string, object> values)
        {
            foreach (var v in values ?? new Dictionary<string, object>())
                cache.SetValueExt(row, v.Key, v.Value);
            row = cache.Update(row) ?? row;
            cache.Current = row;
            return row;
        }

        public object Select(string view, IDictionary<string, object> keys) => Request(() =>
        {
            object row = Find(view, keys) ?? throw new PXException("No row found in " + view);
            Graph.Views[view].Cache.Current = row;
            return row;
        });

        public object Delete(string view, IDictionary<string, object> keys) => Request(() =>
        {
            PXCache cache = Graph.Views[view].Cache;
            return cache.Delete(keys == null ? cache.Current : Find(view, keys));
        });

        public object Find(string view, IDictionary<string, object> keys)
        {
            PXView v = Graph.Views[view];
            return Rows(view).FirstOrDefault(r => keys.All(k =>
                string.Equals(Convert.ToString(v.Cache.GetValue(r, k.Key)), Convert.ToString(k.Value), StringComparison.OrdinalIgnoreCase)));
        }

        public List<object> Rows(string view) =>
            Graph.Views[view].SelectMulti().Select(r => r is PXResult res ? res[0] : r).ToList();

        /// <summary>Presses an action (unless the screen shows it disabled), answering each dialog it raises with the next answer and pressing again.</summary>
        public void Press(string action, params string[] answers) => Run(action, () =>
        {
            PXAction button = Graph.Actions[action] ?? throw new PXException("No action " + action);
            PXCache cache = Graph.Caches[button.GetRowType()];
            if (cache.Current != null) cache.RaiseRowSelected(cache.Current);
            if (!button.Enabled) throw new PXException(action + " is disabled");
            button.Press();
        }, answers);

        /// <summary>Runs a user step; a dialog it raises is printed, answered with the next answer and the step repeated.</summary>
        public void Run(string step, Action act, params string[] answers)
        {
            var queue = new Queue<string>(answers ?? new string[0]);
            PXProcessing.Results.Clear();
            for (int attempt = 0; attempt < 10; attempt++)
            {
                try
                {
                    act();
                    Out.WriteLine($"[{step}] done");
                    break;
                }
                catch (PXDialogRequiredException e)
                {
                    Out.WriteLine($"[{step}] dialog \"{e.Header}\": {e.Message?.Trim()} ({e.Buttons})");
                    if (queue.Count == 0) break;
                    string answer = queue.Dequeue();
                    Out.WriteLine($"  answer {answer}");
                    Graph.Views[e.ViewName].Answer = (WebDialogResult)Enum.Parse(typeof(WebDialogResult), answer, true);
                }
                catch (PXRedirectRequiredException e)
                {
                    Out.WriteLine($"[{step}] redirect to {e.Graph?.GetType().Name}: {e.Message}");
                    Redirected = e.Graph;
                    ShowGraph(e.Graph);
                    break;
                }
                catch (Exception e)
                {
                    Out.WriteLine($"[{step}] error: {(e.InnerException ?? e).Message}");
                    break;
                }
                finally { PXHost.EndRequest(); }
            }
            if (Graph != null) PXHost.EndDialogRound(Graph);
            foreach (var r in PXProcessing.Results)
                Out.WriteLine($"  {Describe(r.Row)}: {(r.IsError ? "error " : "")}{r.Message}");
        }

        /// <summary>Prints every row of each view of the graph that has rows.</summary>
        public void ShowGraph(PXGraph graph)
        {
            if (graph == null) return;
            PXGraph saved = Graph;
            Graph = graph;
            foreach (string view in graph.Views.Keys.ToList())
                if (Rows(view).Count > 0) Show(view, null);
            Graph = saved;
        }

        /// <summary>The following steps act on the screen that the last redirect or popup opened.</summary>
        public void Popup()
        {
            Graph = Redirected ?? throw new PXException("No screen was opened");
            Out.WriteLine($"== {Graph.GetType().Name}");
        }

        /// <summary>Prints the view's rows (the current row is marked *) with the chosen fields (all set fields when none), and their errors and warnings.</summary>
        public void Show(string view, IList<string> fields)
        {
            PXCache cache = Graph.Views[view].Cache;
            Out.WriteLine($"-- {view}");
            foreach (object row in Rows(view))
            {
                var names = fields ?? cache.Fields.Where(f => cache.GetValue(row, f) != null && !Audit(f)).ToList();
                Out.WriteLine((ReferenceEquals(row, cache.Current) ? "* " : "  ") + string.Join(", ", names.Select(f => $"{f}={Format(cache.GetValue(row, f))}")));
                foreach (var m in cache.GetFieldMessages(row))
                    Out.WriteLine($"    {m.Value.Level} on {m.Key}: {m.Value.Message}");
            }
        }

        static bool Audit(string f) => f == "Tstamp" || f.StartsWith("Created") || f.StartsWith("LastModified");

        static string Format(object v) => v is decimal d ? d.ToString("0.####") : v is DateTime t ? t.ToString("yyyy-MM-dd") : Convert.ToString(v);

        string Describe(object row)
        {
            if (row == null) return "";
            PXCache cache = Graph.Caches[row.GetType()];
            return string.Join(" ", cache.Keys.Select(k => Format(cache.GetValue(row, k))));
        }
    
        /// <summary>The host's step that invoices a saved sales order on the open sales invoice screen.</summary>
        public void InvoiceOrder(string orderType, string orderNbr) =>
            Run("invoice order " + orderNbr, () => ((SOInvoiceEntry)Graph).InvoiceOrder(orderType, orderNbr));

        /// <summary>Publishing: runs every customization plug-in's UpdateDatabase and prints its log.</summary>
        public void Publish()
        {
            Out.WriteLine("== publish");
            foreach (Type t in AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .Where(t => t.IsSubclassOf(typeof(CustomizationPlugin)) && !t.IsAbstract))
            {
                var plugin = (CustomizationPlugin)Activator.CreateInstance(t);
                plugin.UpdateDatabase();
                foreach (string line in plugin.Log) Out.WriteLine("  " + line);
            }
        }

        /// <summary>Lists every business event subscriber type with its handlers.</summary>
        public void ShowHandlers()
        {
            foreach (var factory in BusinessEvents.FindFactories())
            {
                Out.WriteLine($"-- subscriber type {factory.Type} \"{factory.TypeName}\"");
                foreach (BPHandler h in BusinessEvents.GetHandlers(factory)) Out.WriteLine($"  {h.Id} {h.Name}");
            }
        }

        /// <summary>Fires a business event for a subscriber of the given type with the matched rows' field values.</summary>
        public void RaiseEvent(string subscriberType, Guid handlerID, IEnumerable<IDictionary<string, object>> rows)
        {
            Out.WriteLine($"[event {subscriberType} {handlerID}]");
            BusinessEvents.RaiseEvent(subscriberType, handlerID,
                rows.Select(r => r.Select(v => new KeyValuePair<string, object>(v.Key, v.Value is long l ? (object)(int)l : v.Value))));
        }

        /// <summary>Opens a handler of the subscriber type (the business event screen's link); the redirect shows the screen.</summary>
        public void OpenHandler(string subscriberType, Guid handlerID) =>
            Run($"open handler {subscriberType} {handlerID}", () => BusinessEvents.OpenHandler(subscriberType, handlerID));

        /// <summary>Opens the business event screen on a new event of the screen and presses the subscriber type's create button; the popup it opens is left to the next steps.</summary>
        public void CreateSubscriber(string subscriberType, string eventName, string screenID)
        {
            var graph = PXGraph.CreateInstance<BusinessProcessEventMaint>();
            graph.Events.Current = graph.Events.Insert(new BPEvent { Name = eventName, ScreenID = screenID });
            Graph = graph;
            try { BusinessEvents.PressCreateAction(graph, subscriberType); }
            catch (PXRedirectRequiredException e)
            {
                Out.WriteLine($"[create {subscriberType}] popup {e.Graph.GetType().Name}");
                Redirected = e.Graph;
                ShowGraph(e.Graph);
            }
        }

        /// <summary>Runs an export scenario of the provider's object over the given rows and prints each row's result.</summary>
        public void Export(IPXSYProvider provider, string objectName, IList<string> columns, IEnumerable<IList<string>> rows, bool breakOnError)
        {
            Out.WriteLine($"[export {objectName}]");
            try
            {
                foreach (var r in ExportScenario.Export(provider, objectName, columns, rows, breakOnError))
                    Out.WriteLine($"  row {r.RowNumber}: {(r.IsProcessed ? "processed" : "not processed")}{(r.Reported ? ", reported" : "")}");
            }
            catch (Exception e) { Out.WriteLine("  error: " + (e.InnerException ?? e).Message); }
        }

        /// <summary>Lists the provider's objects and their fields.</summary>
        public void ShowObjects(IPXSYProvider provider)
        {
            foreach (string obj in ExportScenario.GetObjects(provider))
                Out.WriteLine($"  {obj}: {string.Join(", ", ExportScenario.GetFields(provider, obj).Select(f => f.Name))}");
        }
    }
}
