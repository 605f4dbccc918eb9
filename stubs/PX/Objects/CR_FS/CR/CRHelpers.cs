// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: price defaulting shared by the
// CR and FS screens of this stand-in.
using System;
using System.Collections.Generic;
using PX.Data;
using PX.Objects.AR;
using PX.Objects.Common.Discount;
using PX.Objects.IN;

namespace PX.Objects.CR
{
    /// <summary>The host's price defaulting of a document line: ARSalesPriceMaint.FindSalesPrice.</summary>
    internal static class CRPricing
    {
        /// <summary>The default unit price of a line: a manual price is kept, a line without item is 0, else ARSalesPriceMaint's price.</summary>
        public static decimal DefaultUnitPrice(PXCache sender, bool? manualPrice, decimal? currentPrice, int? customerID, int? inventoryID,
            int? siteID, string curyID, decimal? quantity, string uom, DateTime? date)
        {
            if (manualPrice == true) return currentPrice ?? 0m;
            if (inventoryID == null) return 0m;
            return ARSalesPriceMaint.DefaultUnitPrice(sender, customerID, inventoryID, siteID, curyID, quantity, uom,
                date ?? sender.Graph.Accessinfo.BusinessDate ?? DateTime.Today);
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
            if (filter.RecalcTarget == RecalcDiscountsParamFilter.CurrentLine)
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
