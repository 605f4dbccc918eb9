/*
 * Carries the customer, item, site, currency, quantity, unit of measure, date and price of one
 * priced line as plain settable values.
 */
using PX.Data;
using System;

namespace IxraTia.Common
{
    public class AlrovanDocument
    {
        public string CustomerID { get; set; }

        public string ItemID { get; set; }

        public string SiteID { get; set; }

        public string CurrencyID { get; set; }

        public int Quantity { get; set; }

        public string UofMID { get; set; }

        public DateTime Date { get; set; }

        public decimal Price { get; set; }
    }
}
