// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: the lines that "Create
// Invoice" and "Create Sales Order" copy from the products of a quote or an opportunity.
using System.Collections.Generic;
using PX.Data;

namespace PX.Objects.CR.Extensions
{
    internal static class ProductLines
    {
        /// <summary>
        /// Inserts one line per product into the lines cache (with PXResult&lt;CROpportunityProducts&gt;.Current the
        /// product being copied). The lines keep the products' prices, or with recalculate are priced again.
        /// </summary>
        public static void Insert(PXCache lines, IEnumerable<CROpportunityProducts> products, bool recalculate)
        {
            foreach (CROpportunityProducts product in products)
            {
                object line = lines.CreateInstance();
                lines.SetValue(line, "InventoryID", product.InventoryID);
                lines.SetValue(line, "SiteID", product.SiteID);
                lines.SetValue(line, "UOM", product.UOM);
                lines.SetValue(line, "Qty", product.Quantity);
                if (recalculate)
                {
                    // Priced once inserted, so that the price sees what the line's RowInserting handlers set.
                    lines.SetValue(line, "ManualPrice", true);
                }
                else
                {
                    lines.SetValue(line, "CuryUnitPrice", product.CuryUnitPrice);
                    lines.SetValue(line, "ManualPrice", product.ManualPrice);
                }

                PXResult<CROpportunityProducts> previous = PXResult<CROpportunityProducts>.Current;
                PXResult<CROpportunityProducts>.Current = new PXResult<CROpportunityProducts>(product);
                try
                {
                    object inserted = lines.Insert(line);
                    if (recalculate && inserted != null)
                    {
                        lines.SetValue(inserted, "ManualPrice", false);
                        lines.SetDefaultExt(inserted, "CuryUnitPrice");
                        lines.Update(inserted);
                    }
                }
                finally
                {
                    PXResult<CROpportunityProducts>.Current = previous;
                }
            }
        }
    }
}
