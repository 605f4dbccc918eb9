/*
 * Plain data shapes for a price request: a document with a number and a list of lines. Each line
 * carries schedule, customer, item, location, unit, quantity, currency and an optional effective
 * date, plus free-form name/value attributes.
 */
using System;
using System.Collections.Generic;

namespace IxraTia.Common
{
    public class PriceRequest
    {
        public PriceRequestDocument Document { get; set; }
    }

    public class PriceRequestDocument
    {
        public string DocumentNumber { get; set; }
        public List<PriceRequestLine> Lines { get; set; }
    }

    public class PriceRequestLine
    {
        public string LineNumber { get; set; }
        public string ScheduleERPID { get; set; }
        public string ScheduleName { get; set; }
        public string ScheduleID { get; set; }
        public string CustomerNumber { get; set; }
        public string ItemNumber { get; set; }
        public string LocationCode { get; set; }
        public string UofMName { get; set; }
        /// <summary>
        /// Decimal rather than floating point, so fractional quantities keep exact values.
        /// </summary>
        public decimal Quantity { get; set; }
        public string CurrencyAlphaCode { get; set; }
        /// <summary>
        /// Nullable, so a line may leave the effective date out.
        /// </summary>
        public DateTime? EffectiveDate { get; set; }

        public List<PriceRequestAttribute> Attributes { get; set; }
    }

    public class PriceRequestAttribute
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
