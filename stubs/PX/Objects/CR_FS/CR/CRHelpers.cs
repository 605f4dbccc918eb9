// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: numbering and price defaulting
// shared by the CR and FS screens of this stand-in.
using System;
using System.Collections.Generic;
using PX.Data;
using PX.Objects.AR;
using PX.Objects.Common.Discount;
using PX.Objects.IN;

namespace PX.Objects.CR
{
    /// <summary>Document numbers: "&lt;NEW&gt;" until the document is saved, then prefix + 6 digits.</summary>
    internal static class CRNumbering
    {
        public const string NewNumber = "<NEW>";

        /// <summary>The number after the highest one of the stored and cached rows of TDac with this prefix.</summary>
        public static string Next<TDac>(PXGraph graph, Func<TDac, string> number, string prefix)
            where TDac : class, IBqlTable, new()
        {
            int last = 0;
            foreach (TDac row in PXSelect<TDac>.Select(graph))
            {
                string value = number(row);
                if (value != null && value.StartsWith(prefix) && int.TryParse(value.Substring(prefix.Length), out int n) && n > last)
                    last = n;
            }
            return prefix + (last + 1).ToString("000000");
        }
    }

    /// <summary>The host's price defaulting of a document line: ARSalesPriceMaint.FindSalesPrice.</summary>
    internal static class CRPricing
    {
        /// <summary>
        /// The default unit price of a line: a manual price is kept, a line without item is 0, otherwise the price
        /// FindSalesPrice returns for the customer location's price class (0 when it finds none).
        /// </summary>
        public static decimal? DefaultUnitPrice(PXCache sender, bool? manualPrice, decimal? currentPrice, int? customerID,
            int? locationID, int? inventoryID, int? siteID, string curyID, decimal? quantity, string uom, DateTime? date)
        {
            if (manualPrice == true) return currentPrice;
            if (inventoryID == null) return 0m;

            string priceClass = null;
            if (customerID != null && locationID != null)
            {
                LocationExtAddress location = PXSelect<LocationExtAddress,
                    Where<LocationExtAddress.locationBAccountID, Equal<Required<LocationExtAddress.locationBAccountID>>,
                    And<LocationExtAddress.locationID, Equal<Required<LocationExtAddress.locationID>>>>>
                    .Select(sender.Graph, customerID, locationID);
                priceClass = location?.CPriceClassID;
            }

            ARSalesPriceMaint priceMaint = PXGraph.CreateInstance<ARSalesPriceMaint>();
            ARSalesPriceMaint.SalesPriceItem item = priceMaint.FindSalesPrice(sender, priceClass, customerID, inventoryID, null, siteID,
                curyID, curyID, quantity, uom, date ?? sender.Graph.Accessinfo.BusinessDate ?? DateTime.Today, false, null);
            return item?.Price ?? 0m;
        }

        /// <summary>The base unit of an item (null when the item is not found).</summary>
        public static string BaseUnit(PXGraph graph, int? inventoryID)
        {
            if (inventoryID == null) return null;
            InventoryItem item = PXSelect<InventoryItem, Where<InventoryItem.inventoryID, Equal<Required<InventoryItem.inventoryID>>>>
                .Select(graph, inventoryID);
            return item?.BaseUnit;
        }

        /// <summary>
        /// The base of the quote's and the opportunity's "Recalculate Prices": with RecalcUnitPrices set, the unit price of the
        /// current product ("LNE") or of every product ("ALL") is defaulted again.
        /// </summary>
        public static void RecalculateUnitPrices(PXSelectBase<CROpportunityProducts> products, RecalcDiscountsParamFilter filter)
        {
            if (filter == null || filter.RecalcUnitPrices != true) return;

            List<CROpportunityProducts> lines = new List<CROpportunityProducts>();
            if (filter.RecalcTarget == "LNE")
            {
                if (products.Current != null) lines.Add(products.Current);
            }
            else
            {
                foreach (CROpportunityProducts line in products.Select()) lines.Add(line);
            }

            foreach (CROpportunityProducts line in lines)
            {
                products.Cache.SetDefaultExt<CROpportunityProducts.curyUnitPrice>(line);
                products.Cache.Update(line);
            }
        }
    }
}
