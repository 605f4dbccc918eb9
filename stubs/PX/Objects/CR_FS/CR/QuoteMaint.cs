// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: the quote screen.
using System;
using System.Collections;
using System.Collections.Generic;
using PX.Data;
using PX.Objects.AR;
using PX.Objects.Common;
using PX.Objects.IN;
using PX.Objects.Common.Discount;
using SalesOrderCreation = PX.Objects.CR.Extensions.CRCreateSalesOrder;
using InvoiceCreation = PX.Objects.CR.Extensions.CRCreateInvoice;

namespace PX.Objects.CR
{
    /// <summary>Quotes (CRQuote) and their products; the quote is numbered at save.</summary>
    public class QuoteMaint : PXGraph<QuoteMaint>
    {
        public PXSave<CRQuote> Save;
        public PXCancel<CRQuote> Cancel;

        public PXSelect<CRQuote> Quote;

        public PXSelect<CRQuote, Where<CRQuote.quoteNbr, Equal<Current<CRQuote.quoteNbr>>>> QuoteCurrent;

        public PXSelect<CROpportunityProducts, Where<CROpportunityProducts.quoteID, Equal<Current<CRQuote.quoteID>>>> Products;

        protected virtual void CRQuote_QuoteID_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            e.NewValue = Guid.NewGuid();
        }

        protected virtual void CRQuote_QuoteNbr_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            e.NewValue = DocumentNumbering.NewTemporaryNumber();
        }

        /// <summary>Gives a new quote its number ("QT000001"...) at its first save.</summary>
        protected virtual void CRQuote_RowPersisting(PXCache sender, PXRowPersistingEventArgs e)
        {
            CRQuote quote = (CRQuote)e.Row;
            // This stub picks the next free number after a fixed "QT" prefix from the stored
            // quotes. The platform instead takes the quote number from the numbering sequence set
            // in the CRM preferences.
            if (e.Operation == PXDBOperation.Insert && DocumentNumbering.IsTemporary(quote.QuoteNbr))
            {
                List<string> used = new List<string>();
                foreach (CRQuote other in PXSelect<CRQuote>.Select(DocumentNumbering.StoredRowsReader())) used.Add(other.QuoteNbr);
                quote.QuoteNbr = DocumentNumbering.Next("QT", used);
            }
        }

        protected virtual void CROpportunityProducts_CustomerID_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            e.NewValue = Quote.Current?.BAccountID;
        }

        protected virtual void CROpportunityProducts_RowInserting(PXCache sender, PXRowInsertingEventArgs e)
        {
            CROpportunityProducts line = (CROpportunityProducts)e.Row;
            // This stub copies the price as it is, with no currency conversion. The platform
            // converts CuryUnitPrice to the base-currency UnitPrice through the quote's currency
            // rate.
            line.UnitPrice = line.CuryUnitPrice;
        }

        protected virtual void CROpportunityProducts_CuryUnitPrice_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
        {
            CROpportunityProducts line = (CROpportunityProducts)e.Row;
            line.UnitPrice = line.CuryUnitPrice;
        }

        /// <summary>Price defaulting of the products: ARSalesPriceMaint.FindSalesPrice, again when the item, quantity or unit changes.</summary>
        public class SalesPrice : PXGraphExtension<QuoteMaint>
        {
            protected virtual void CROpportunityProducts_CuryUnitPrice_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
            {
                CROpportunityProducts line = e.Row as CROpportunityProducts;
                CRQuote quote = Base.Quote.Current;
                if (line == null || quote == null) return;
                e.NewValue = ARSalesPriceMaint.DefaultUnitPrice(sender, line.ManualPrice, line.CuryUnitPrice, quote.BAccountID,
                    line.InventoryID, line.SiteID, quote.CuryID, line.Quantity, line.UOM, quote.DocumentDate);
            }

            protected virtual void CROpportunityProducts_UOM_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
            {
                CROpportunityProducts line = e.Row as CROpportunityProducts;
                if (line != null) e.NewValue = InventoryItem.BaseUnitOf(Base, line.InventoryID);
            }

            protected virtual void CROpportunityProducts_InventoryID_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
            {
                CROpportunityProducts line = (CROpportunityProducts)e.Row;
                line.UOM = InventoryItem.BaseUnitOf(Base, line.InventoryID) ?? line.UOM;
                sender.SetDefaultExt<CROpportunityProducts.curyUnitPrice>(line);
            }

            protected virtual void CROpportunityProducts_Quantity_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
            {
                sender.SetDefaultExt<CROpportunityProducts.curyUnitPrice>(e.Row);
            }

            protected virtual void CROpportunityProducts_Qty_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
            {
                sender.SetDefaultExt<CROpportunityProducts.curyUnitPrice>(e.Row);
            }

            protected virtual void CROpportunityProducts_UOM_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
            {
                sender.SetDefaultExt<CROpportunityProducts.curyUnitPrice>(e.Row);
            }
        }

        /// <summary>"Recalculate Prices" with its options (recalcdiscountsfilter).</summary>
        public class Discount : PXGraphExtension<QuoteMaint>
        {
            public PXFilter<RecalcDiscountsParamFilter> recalcdiscountsfilter;

            public PXAction<CRQuote> graphRecalculateDiscountsAction;

            [PXUIField(DisplayName = "Recalculate Prices")]
            [PXButton(CommitChanges = true)]
            public virtual IEnumerable GraphRecalculateDiscountsAction(PXAdapter adapter)
            {
                return (IEnumerable)PXOverrideChain.Invoke(this, nameof(GraphRecalculateDiscountsAction), new[] { typeof(PXAdapter) },
                    new object[] { adapter },
                    a =>
                    {
                        CRPricing.RecalculateUnitPrices(Base.Products, recalcdiscountsfilter.Current);
                        return ((PXAdapter)a[0]).Get();
                    });
            }
        }

        public class CRCreateSalesOrderExt : SalesOrderCreation.CRCreateSalesOrder<QuoteMaint, CRQuote>
        {
            protected override SalesOrderCreation.Document GetDocument()
            {
                CRQuote quote = Base.Quote.Current;
                SalesOrderCreation.Document document = new SalesOrderCreation.Document();
                document.BAccountID = quote.BAccountID;
                document.LocationID = quote.LocationID;
                document.CuryID = quote.CuryID;
                return document;
            }

            protected override IEnumerable<CROpportunityProducts> GetProducts()
            {
                foreach (CROpportunityProducts product in Base.Products.Select()) yield return product;
            }
        }

        public class CRCreateInvoiceExt : InvoiceCreation.CRCreateInvoice<QuoteMaint, CRQuote>
        {
            protected override InvoiceCreation.Document GetDocument()
            {
                CRQuote quote = Base.Quote.Current;
                InvoiceCreation.Document document = new InvoiceCreation.Document();
                document.BAccountID = quote.BAccountID;
                document.LocationID = quote.LocationID;
                document.CuryID = quote.CuryID;
                return document;
            }

            protected override IEnumerable<CROpportunityProducts> GetProducts()
            {
                foreach (CROpportunityProducts product in Base.Products.Select()) yield return product;
            }
        }
    }
}
