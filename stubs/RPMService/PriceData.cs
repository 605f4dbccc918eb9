// Replacement of the RPM pricing service: the data file model and the pricing rules, written from this package's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace RPMService
{
    public class PriceData
    {
        public List<string> Companies { get; set; } = new List<string>();
        public List<CustomerEntry> Customers { get; set; } = new List<CustomerEntry>();
        public List<ItemEntry> Items { get; set; } = new List<ItemEntry>();
        public List<PriceSchedule> PriceSchedules { get; set; } = new List<PriceSchedule>();

        public static PriceData Load(string path)
        {
            return JsonConvert.DeserializeObject<PriceData>(File.ReadAllText(path));
        }

        public bool HasCompany(string companyID)
        {
            return companyID != null && Companies.Any(c => Same(c, companyID));
        }

        // Friendly requests send the codes (CustomerNumber, ItemNumber, UofMName); standard ones the ERP ids.
        public CustomerEntry FindCustomer(string text)
        {
            return Customers.FirstOrDefault(c => Same(c.Number, text) || Same(c.ERPID, text));
        }

        public string ItemNumber(string text)
        {
            ItemEntry item = Items.FirstOrDefault(i => Same(i.Number, text) || Same(i.ERPID, text));
            return item?.Number ?? text;
        }

        public string UnitName(string itemNumber, string text)
        {
            ItemEntry item = Items.FirstOrDefault(i => Same(i.Number, itemNumber));
            UnitEntry unit = item?.Units?.FirstOrDefault(u => Same(u.Name, text) || Same(u.ERPID, text));
            return unit?.Name ?? text;
        }

        public PriceSchedule FindSchedule(string id)
        {
            return PriceSchedules.FirstOrDefault(s => Same(s.ID, id));
        }

        public static bool Same(string a, string b)
        {
            return !string.IsNullOrWhiteSpace(a) && !string.IsNullOrWhiteSpace(b)
                && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }

    public class CustomerEntry
    {
        public string Number { get; set; }
        public string ERPID { get; set; }
        public string PriceScheduleID { get; set; }
    }

    public class ItemEntry
    {
        public string Number { get; set; }
        public string ERPID { get; set; }
        public List<UnitEntry> Units { get; set; } = new List<UnitEntry>();
    }

    public class UnitEntry
    {
        public string Name { get; set; }
        public string ERPID { get; set; }
    }

    public class PriceSchedule
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public int Rank { get; set; }
        public List<PriceEntry> Prices { get; set; } = new List<PriceEntry>();
        public List<Adjustment> Adjustments { get; set; } = new List<Adjustment>();
    }

    public class PriceEntry
    {
        public string Item { get; set; }
        public string Unit { get; set; }
        public string Currency { get; set; }
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }
        public List<QuantityBreak> Breaks { get; set; } = new List<QuantityBreak>();
    }

    public class QuantityBreak
    {
        public decimal MinQuantity { get; set; }
        public decimal UnitPrice { get; set; }
    }

    public class Adjustment
    {
        public string Name { get; set; }
        public decimal Amount { get; set; }
        public bool ModifiesUnitPrice { get; set; }
        public bool AffectsMargin { get; set; }
        public bool UserCanEdit { get; set; }
        public string DebitGLAccount { get; set; }
        public string CreditGLAccount { get; set; }
    }

    /// <summary>One DocumentLine of a request, read from either the standard or the friendly element names.</summary>
    public class RequestLine
    {
        public string LineID;
        public string ScheduleID;
        public CustomerEntry Customer;
        public string CustomerText;
        public string Item;
        public string Unit;
        public string Currency;
        public decimal Quantity;
        public DateTime Date;
        public decimal OriginatingUnitPrice;
        public List<string> Attributes = new List<string>();
    }

    /// <summary>The price one schedule gives one line.</summary>
    public class Quote
    {
        public PriceSchedule Schedule;
        public QuantityBreak Break;
        public decimal BasePrice;
        public decimal UnitPrice;
    }

    public static class Pricer
    {
        public const string PreviewSchedule = "PRICEPREVIEW";

        public static Quote QuoteFor(PriceSchedule schedule, RequestLine line)
        {
            PriceEntry entry = (schedule.Prices ?? new List<PriceEntry>()).FirstOrDefault(p =>
                PriceData.Same(p.Item, line.Item) && PriceData.Same(p.Unit, line.Unit) && PriceData.Same(p.Currency, line.Currency)
                && (p.From == null || p.From.Value.Date <= line.Date.Date) && (p.To == null || p.To.Value.Date >= line.Date.Date));
            QuantityBreak brk = entry?.Breaks?.Where(b => b.MinQuantity <= line.Quantity).OrderByDescending(b => b.MinQuantity).FirstOrDefault();
            if (brk == null)
                return null;
            decimal modifying = (schedule.Adjustments ?? new List<Adjustment>()).Where(a => a.ModifiesUnitPrice).Sum(a => a.Amount);
            return new Quote { Schedule = schedule, Break = brk, BasePrice = brk.UnitPrice, UnitPrice = brk.UnitPrice + modifying };
        }

        /// <summary>
        /// The schedule pricing uses: the one named in PriceScheduleID (price class modes), else the customer's
        /// assigned schedule when it prices the line, else the best-ranked (lowest Rank) schedule that prices it.
        /// </summary>
        public static Quote Choose(PriceData data, RequestLine line, List<string> trace)
        {
            if (!string.IsNullOrWhiteSpace(line.ScheduleID) && !PriceData.Same(line.ScheduleID, PreviewSchedule))
            {
                PriceSchedule named = data.FindSchedule(line.ScheduleID);
                trace.Add(named == null ? $"Requested price schedule '{line.ScheduleID}' does not exist."
                                        : $"Requested price schedule '{named.ID}' ({named.Name}).");
                return named == null ? null : QuoteFor(named, line);
            }
            if (line.Customer?.PriceScheduleID != null)
            {
                PriceSchedule assigned = data.FindSchedule(line.Customer.PriceScheduleID);
                Quote quote = assigned == null ? null : QuoteFor(assigned, line);
                trace.Add($"Customer '{line.Customer.Number}' is assigned price schedule '{line.Customer.PriceScheduleID}'"
                          + (quote == null ? ", which does not price this line." : "."));
                if (quote != null)
                    return quote;
            }
            Quote best = data.PriceSchedules.OrderBy(s => s.Rank).Select(s => QuoteFor(s, line)).FirstOrDefault(q => q != null);
            trace.Add(best == null ? "No price schedule prices this line." : $"Best-ranked schedule pricing this line: '{best.Schedule.ID}' (rank {best.Schedule.Rank}).");
            return best;
        }

        public static List<string> Describe(RequestLine line, Quote quote)
        {
            List<string> data = new List<string>
            {
                $"Line {line.LineID}: customer '{line.CustomerText}', item '{line.Item}', unit '{line.Unit}', quantity {Num(line.Quantity)}, "
                + $"currency '{line.Currency}', date {line.Date:yyyy-MM-dd}, originating unit price {Num(line.OriginatingUnitPrice)}."
            };
            if (quote == null)
            {
                data.Add($"No price found; the originating unit price {Num(line.OriginatingUnitPrice)} is returned.");
                return data;
            }
            data.Add($"Schedule '{quote.Schedule.ID}': quantity break from {Num(quote.Break.MinQuantity)} gives unit price {Num(quote.BasePrice)}.");
            foreach (Adjustment a in quote.Schedule.Adjustments ?? new List<Adjustment>())
                data.Add($"Adjustment '{a.Name}' {Num(a.Amount)}: " + (a.ModifiesUnitPrice ? "modifies the unit price" : "does not modify the unit price")
                         + (a.AffectsMargin ? ", affects margin" : "") + $", debit {a.DebitGLAccount}, credit {a.CreditGLAccount}.");
            data.Add($"Modified unit price {Num(quote.UnitPrice)}.");
            return data;
        }

        public static string Num(decimal value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
