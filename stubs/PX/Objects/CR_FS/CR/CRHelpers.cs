// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: the price recalculation shared by
// the quote and opportunity screens of this stand-in.
using System.Collections.Generic;
using PX.Data;
using PX.Objects.Common.Discount;

namespace PX.Objects.CR
{
    /// <summary>The host's price recalculation of quote and opportunity products.</summary>
    internal static class CRPricing
    {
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
