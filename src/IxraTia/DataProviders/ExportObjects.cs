/*
 * Plain data carriers for exporting records. Each nested class holds only auto-implemented
 * properties and has no behaviour of its own. Most values are strings, including amounts, flags
 * and quantities in some classes, so whoever fills them decides the text format. Only
 * HistoricalSalesExport holds typed numbers and a date. Records point to one another through
 * string properties ending in ERPID, not through object references.
 */
using System;
using PX.Common;
using PX.Data;
using PX.Objects.CS;
using PX.Objects.CR;
using PX.Objects.SO;
using CRLocation = PX.Objects.CR.Standalone.Location;
using PX.SM;
using PX.Data.BQL.Fluent;
using PX.Data.BQL;
using IxraTia.DACs;

namespace IxraTia.DataProviders
{
    /// <summary>
    /// Serves only as a container that groups the export shapes; it has no members besides the
    /// nested classes.
    /// </summary>
    public class ExportObjects
    {
        public class CurrencyExport
        {
            public string Name { get; set; }
            public string AlphaCode { get; set; }
            public string NumericCode { get; set; }
            public string ERPID { get; set; }
        }

        public class CustomerExport
        {
            public string Name { get; set; }
            public string Number { get; set; }
            public string ERPID { get; set; }
        }

        /// <summary>
        /// Each instance is one name and value pair tied to a customer by the CustomerERPID string,
        /// so a customer with several attributes needs several instances.
        /// </summary>
        public class CustomerAttributeValueExport
        {
            public string CustomerERPID { get; set; }
            public string CustomerAttributeName { get; set; }
            public string Value { get; set; }
        }

        public class GLAccountExport
        {
            public string Name { get; set; }
            public string Number { get; set; }
            public string ERPID { get; set; }
        }

        /// <summary>
        /// The only shape with non-string values. Its quantity and amount are decimals and its sale
        /// date is a DateTime, so when left unset they default to zero and DateTime.MinValue, while
        /// its string properties default to null.
        /// </summary>
        public class HistoricalSalesExport
        {
            public string ERPID { get; set; }
            public string DocReference { get; set; }
            public string DocLineReference { get; set; }
            public string CustomerERPID { get; set; }
            public string ItemERPID { get; set; }
            public decimal QuantityInBase { get; set; }
            public decimal ExtendedPriceAmount { get; set; }
            public DateTime DateSold { get; set; }
        }

        public class ItemExport
        {
            public string Name { get; set; }
            public string Number { get; set; }
            public string Description { get; set; }
            public string UofMScheduleERPID { get; set; }
            public string ERPID { get; set; }
        }

        public class ItemAttributeValueExport
        {
            public string ItemERPID { get; set; }
            public string ItemAttributeName { get; set; }
            public string Value { get; set; }
        }

        /// <summary>
        /// Cost and list price are strings here, unlike the decimal amounts in
        /// HistoricalSalesExport, so any number formatting must happen before these values are set.
        /// </summary>
        public class ItemCurrencyExport
        {
            public string ItemERPID { get; set; }
            public string UnitOfMeasureERPID { get; set; }
            public string CurrencyERPID { get; set; }
            public string UofMScheduleERPID { get; set; }
            public string CostAmount { get; set; }
            public string ListPriceAmount { get; set; }
        }

        public class LocationExport
        {
            public string Name { get; set; }
            public string ERPID { get; set; }
        }

        public class PriceScheduleExport
        {
            public string Name { get; set; }
            public string ERPID { get; set; }
        }

        public class SyncQueueExport
        {
            public string SyncQueueNoteID { get; set; }
        }

        /// <summary>
        /// IsBase and QuantityInBase are strings in this shape, whereas HistoricalSalesExport
        /// carries its QuantityInBase as a decimal.
        /// </summary>
        public class UofMExport
        {
            public string Name { get; set; }
            public string UnitOfMeasureScheduleERPID { get; set; }
            public string IsBase { get; set; }
            public string QuantityInBase { get; set; }
            public string ERPID { get; set; }
        }

        public class UofMScheduleExport
        {
            public string Name { get; set; }
            public string ERPID { get; set; }
        }
    }
}
