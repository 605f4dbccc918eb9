// Replacement of the RPM pricing service: the HTTP endpoints and the kept data, written from this package's calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RPMService
{
    /// <summary>A service started in-process; Dispose stops it.</summary>
    public sealed class RunningService : IDisposable
    {
        private readonly WebApplication _app;

        internal RunningService(WebApplication app)
        {
            _app = app;
        }

        /// <summary>The address it listens on (the real port when started on port 0).</summary>
        public string Url => _app.Urls.First();

        public void Dispose()
        {
            _app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)_app).Dispose();
        }
    }

    public static class ServiceHost
    {
        /// <summary>
        /// What sync-queue and replication calls sent, for the process lifetime: company → entity type → rows.
        /// Replication rows are kept under their EntityType query value, sync-queue posts under "RPMSyncQueue".
        /// </summary>
        public static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, List<JToken>>> Replicated =
            new ConcurrentDictionary<string, ConcurrentDictionary<string, List<JToken>>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Every call as its console line logs it (without the time), for the process lifetime.</summary>
        public static readonly List<string> Calls = new List<string>();

        private static readonly ConcurrentDictionary<int, JObject> Runs = new ConcurrentDictionary<int, JObject>();
        private static int _lastRunID;

        /// <summary>Builds and starts the service on <paramref name="url"/> (e.g. http://127.0.0.1:0) with the given data file.</summary>
        public static RunningService Start(string url, string dataPath)
        {
            WebApplication app = Build(url, dataPath);
            app.StartAsync().GetAwaiter().GetResult();
            return new RunningService(app);
        }

        public static WebApplication Build(string url, string dataPath)
        {
            PriceData data = PriceData.Load(dataPath);
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            WebApplication app = builder.Build();

            // Every call: check the CompanyID header, then log one line.
            app.Use(async (HttpContext ctx, Func<Task> next) =>
            {
                string company = ctx.Request.Headers["CompanyID"].ToString();
                if (!data.HasCompany(company))
                    await WriteError(ctx, StatusCodes.Status401Unauthorized, $"Unknown company '{company}'.");
                else
                    await next();
                string call = $"{ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString} CompanyID={company} -> {ctx.Response.StatusCode} {ctx.Items["note"]}";
                lock (Calls) Calls.Add(call);
                Console.WriteLine($"[RPMService] {DateTime.Now:HH:mm:ss} {call}");
            });

            app.MapGet("/api/RPMPing", (RequestDelegate)(ctx => ctx.Response.WriteAsync("OK")));
            app.MapPost("/api/RPMPrice", (RequestDelegate)(ctx => Price(ctx, data, false)));
            app.MapPost("/api/RPMPricePreview", (RequestDelegate)(ctx => Price(ctx, data, true)));
            app.MapGet("/api/RPMPricingDiagnostics", (RequestDelegate)Diagnostics);
            app.MapPost("/api/RPMSyncQueues", (RequestDelegate)(ctx => Keep(ctx, "RPMSyncQueue")));
            app.MapPost("/api/RPMReplication", (RequestDelegate)(ctx => Keep(ctx, ctx.Request.Query["EntityType"].ToString())));
            return app;
        }

        private static async Task Price(HttpContext ctx, PriceData data, bool preview)
        {
            XDocument request;
            try
            {
                request = XDocument.Parse(Unquote(await new StreamReader(ctx.Request.Body).ReadToEndAsync()));
            }
            catch (Exception e)
            {
                await WriteError(ctx, StatusCodes.Status400BadRequest, "The body is not a quoted Document XML: " + e.Message);
                return;
            }

            XElement response = new XElement("Document");
            foreach (XElement element in request.Root.Elements("DocumentLine"))
            {
                RequestLine line = ReadLine(element, data);
                List<string> trace = new List<string>();
                Quote chosen = Pricer.Choose(data, line, trace);
                if (!preview)
                {
                    response.Add(LineElement(line, chosen, Record(line, chosen, trace)));
                    continue;
                }
                // Preview: one line per schedule that prices the item, marking the one pricing would choose.
                List<Quote> quotes = data.PriceSchedules.OrderBy(s => s.Rank).Select(s => Pricer.QuoteFor(s, line)).Where(q => q != null).ToList();
                if (quotes.Count == 0)
                    response.Add(LineElement(line, null, Record(line, null, trace)));
                foreach (Quote quote in quotes)
                {
                    List<string> previewTrace = new List<string> { $"Price preview of schedule '{quote.Schedule.ID}'." };
                    previewTrace.AddRange(trace);
                    XElement lineElement = LineElement(line, quote, Record(line, quote, previewTrace));
                    lineElement.Element("PriceScheduleID").AddAfterSelf(
                        new XElement("PriceScheduleName", quote.Schedule.Name),
                        new XElement("Rank", quote.Schedule.Rank),
                        new XElement("DynamicChoice", chosen?.Schedule == quote.Schedule ? "1" : "0"));
                    response.Add(lineElement);
                }
            }
            ctx.Items["note"] = $"{request.Root.Elements("DocumentLine").Count()} line(s) in, {response.Elements().Count()} out";
            ctx.Response.ContentType = "application/xml; charset=utf-8";
            await ctx.Response.WriteAsync(response.ToString(SaveOptions.DisableFormatting));
        }

        private static async Task Diagnostics(HttpContext ctx)
        {
            if (!int.TryParse(ctx.Request.Query["Filter_ID"].ToString(), out int id))
            {
                await WriteError(ctx, StatusCodes.Status400BadRequest, "Filter_ID must be a diagnostic run id.");
                return;
            }
            JArray result = Runs.TryGetValue(id, out JObject run) ? new JArray(run) : new JArray();
            ctx.Items["note"] = result.Count == 0 ? "no such run" : "1 run";
            ctx.Response.ContentType = "application/json; charset=utf-8";
            await ctx.Response.WriteAsync(result.ToString(Formatting.None));
        }

        private static async Task Keep(HttpContext ctx, string entityType)
        {
            List<JToken> rows;
            try
            {
                if (string.IsNullOrWhiteSpace(entityType))
                    throw new InvalidOperationException("EntityType is required.");
                // Replication sends the array serialized twice (a JSON string holding the array text); sync sends an object.
                JToken token = JToken.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync());
                while (token.Type == JTokenType.String)
                    token = JToken.Parse((string)token);
                rows = token is JArray array ? array.ToList() : new List<JToken> { token };
            }
            catch (Exception e)
            {
                await WriteError(ctx, StatusCodes.Status400BadRequest, e.Message);
                return;
            }
            string company = ctx.Request.Headers["CompanyID"].ToString();
            List<JToken> kept = Replicated.GetOrAdd(company, c => new ConcurrentDictionary<string, List<JToken>>(StringComparer.OrdinalIgnoreCase))
                                          .GetOrAdd(entityType, t => new List<JToken>());
            lock (kept)
                kept.AddRange(rows);
            ctx.Items["note"] = $"{rows.Count} row(s) kept for {entityType}";
            await ctx.Response.WriteAsync("OK");
        }

        /// <summary>The package sends the XML as a '...' string literal with \, ' and " escaped by a backslash; a raw or double-quoted body is read too.</summary>
        private static string Unquote(string body)
        {
            string text = body.Trim();
            if (text.StartsWith("<"))
                return text;
            return JsonConvert.DeserializeObject<string>(text);
        }

        private static RequestLine ReadLine(XElement element, PriceData data)
        {
            // Standard names first, then the friendly ones.
            string Value(string standard, string friendly) =>
                (element.Element(standard)?.Value ?? element.Element(friendly)?.Value ?? string.Empty).Trim();

            RequestLine line = new RequestLine
            {
                LineID = Value("DocumentLineID", "DocumentLineID"),
                ScheduleID = Value("PriceScheduleID", "PriceScheduleID"),
                CustomerText = Value("CustomerID", "CustomerNumber"),
                Item = data.ItemNumber(Value("ItemID", "ItemNumber")),
                Currency = Value("CurrencyID", "CurrencyAlphaCode"),
                Quantity = ParseDecimal(Value("Quantity", "Quantity")),
                OriginatingUnitPrice = ParseDecimal(Value("OriginatingUnitPrice", "OriginatingUnitPrice")),
                Date = ParseDate(Value("Date", "Date"))
            };
            foreach (XElement attribute in element.Descendants("DocumentAttribute"))
                line.Attributes.Add($"Document attribute '{(string)attribute.Attribute("name")}' = '{attribute.Value}'.");
            line.Customer = data.FindCustomer(line.CustomerText);
            line.Unit = data.UnitName(line.Item, Value("UofMID", "UofMName"));
            return line;
        }

        private static XElement LineElement(RequestLine line, Quote quote, int runID)
        {
            XElement element = new XElement("DocumentLine",
                new XElement("DocumentLineID", line.LineID),
                new XElement("PriceScheduleID", quote?.Schedule.ID ?? string.Empty),
                new XElement("ModifiedUnitPrice", Pricer.Num(quote?.UnitPrice ?? line.OriginatingUnitPrice)),
                new XElement("PriceWasFound", quote != null ? "1" : "0"),
                new XElement("PricingDiagnosticRunID", runID),
                new XElement("StatusCode", quote != null ? 200 : 404),
                new XElement("ErrorMessage", quote != null ? string.Empty : $"No price found for item '{line.Item}', unit '{line.Unit}', currency '{line.Currency}'."));
            if (quote != null)
                element.Add(new XElement("PriceAdjustments", (quote.Schedule.Adjustments ?? new List<Adjustment>()).Select(a =>
                    new XElement("PriceAdjustment",
                        new XElement("PriceAdjustmentName", a.Name),
                        new XElement("PriceAdjustmentAmount", Pricer.Num(a.Amount)),
                        new XElement("DebitGLAccount", a.DebitGLAccount ?? string.Empty),
                        new XElement("CreditGLAccount", a.CreditGLAccount ?? string.Empty),
                        new XElement("UserCanEdit", a.UserCanEdit ? "1" : "0"),
                        new XElement("AdjustmentAffectsMargins", a.AffectsMargin ? "1" : "0"),
                        new XElement("AdjustmentModifiesUnitPrice", a.ModifiesUnitPrice ? "1" : "0")))));
            return element;
        }

        private static int Record(RequestLine line, Quote quote, List<string> trace)
        {
            int id = System.Threading.Interlocked.Increment(ref _lastRunID);
            DateTime now = DateTime.Now;
            List<string> data = new List<string>(trace);
            data.AddRange(Pricer.Describe(line, quote));
            data.AddRange(line.Attributes);
            string summary = quote == null
                ? $"Line {line.LineID}: no price found for {line.Item} {line.Unit} {line.Currency}."
                : $"Line {line.LineID}: {line.Item} {line.Unit} x {Pricer.Num(line.Quantity)} priced {Pricer.Num(quote.UnitPrice)} {line.Currency} by schedule {quote.Schedule.ID}.";
            Runs[id] = new JObject
            {
                ["id"] = id,
                ["runDateTime"] = now,
                ["resultData"] = string.Join("\n", data),
                ["resultSummary"] = summary,
                ["createdOn"] = now,
                ["createdBy"] = "RPMService",
                ["modifiedOn"] = now,
                ["modifiedBy"] = "RPMService"
            };
            return id;
        }

        private static Task WriteError(HttpContext ctx, int status, string reason)
        {
            ctx.Items["note"] = reason;
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            return ctx.Response.WriteAsync(JsonConvert.SerializeObject(new { errors = new Dictionary<string, string[]> { [""] = new[] { reason } } }));
        }

        // Numbers and dates come as .ToString() in the package's current culture.
        private static decimal ParseDecimal(string text)
        {
            if (decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal value)
                || decimal.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value)
                || decimal.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return value;
            return 0m;
        }

        private static DateTime ParseDate(string text)
        {
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value)
                || DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out value))
                return value;
            return DateTime.Today;
        }
    }
}
