// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: the opportunity screen.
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
    /// <summary>Opportunities (CROpportunity) and their products; the opportunity is numbered at save.</summary>
    public class OpportunityMaint : PXGraph<OpportunityMaint>
    {
        public PXSave<CROpportunity> Save;
        public PXCancel<CROpportunity> Cancel;

        public PXSelect<CROpportunity> Opportunity;

        public PXSelect<CROpportunityProducts, Where<CROpportunityProducts.quoteID, Equal<Current<CROpportunity.defQuoteID>>>> Products;

        /// <summary>The options of "Create Quote".</summary>
        public PXFilter<CreateQuotesFilter> QuoteInfo;

        public PXAction<CROpportunity> createQuote;

        /// <summary>The quote graph the last CreateNewQuote made (shown by CreateQuote).</summary>
        private QuoteMaint createdQuote;

        [Serializable]
        [PXHidden]
        public class CreateQuotesFilter : PXBqlTable, IBqlTable
        {
            /// <summary>False: the quote's products keep the opportunity's prices; true: they are priced again.</summary>
            [PXBool]
            [PXDefault(false)]
            [PXUIField(DisplayName = "Recalculate Prices")]
            public virtual bool? RecalculatePrices { get; set; }
            public abstract class recalculatePrices : PX.Data.BQL.BqlBool.Field<recalculatePrices> { }
        }

        protected virtual void CROpportunity_DefQuoteID_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            e.NewValue = Guid.NewGuid();
        }

        protected virtual void CROpportunity_OpportunityID_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            e.NewValue = DocumentNumbering.NewTemporaryNumber();
        }

        /// <summary>Gives a new opportunity its number ("OP000001"...) at its first save.</summary>
        protected virtual void CROpportunity_RowPersisting(PXCache sender, PXRowPersistingEventArgs e)
        {
            CROpportunity opportunity = (CROpportunity)e.Row;
            // This stub picks the next free number after a fixed "OP" prefix from the stored
            // opportunities. The platform instead takes the opportunity number from the numbering
            // sequence set in the CRM preferences.
            if (e.Operation == PXDBOperation.Insert && DocumentNumbering.IsTemporary(opportunity.OpportunityID))
            {
                List<string> used = new List<string>();
                foreach (CROpportunity other in PXSelect<CROpportunity>.Select(DocumentNumbering.StoredRowsReader())) used.Add(other.OpportunityID);
                opportunity.OpportunityID = DocumentNumbering.Next("OP", used);
            }
        }

        /// <summary>The opportunity's products are numbered from its own counter (the DAC's PXLineNbr counts a quote's products).</summary>
        protected virtual void CROpportunityProducts_LineNbr_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            CROpportunity opportunity = Opportunity.Current;
            if (opportunity == null) return;
            opportunity.ProductCntr = (opportunity.ProductCntr ?? 0) + 1;
            Opportunity.Cache.Update(opportunity);
            e.NewValue = opportunity.ProductCntr;
        }

        protected virtual void CROpportunityProducts_CustomerID_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            e.NewValue = Opportunity.Current?.BAccountID;
        }

        protected virtual void CROpportunityProducts_RowInserting(PXCache sender, PXRowInsertingEventArgs e)
        {
            CROpportunityProducts line = (CROpportunityProducts)e.Row;
            // This stub copies the price as it is, with no currency conversion. The platform
            // derives the base-currency UnitPrice from CuryUnitPrice through the document's
            // currency rate.
            line.UnitPrice = line.CuryUnitPrice;
        }

        protected virtual void CROpportunityProducts_CuryUnitPrice_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
        {
            CROpportunityProducts line = (CROpportunityProducts)e.Row;
            line.UnitPrice = line.CuryUnitPrice;
        }

        /// <summary>Saves the opportunity, creates a quote with its products (CreateNewQuote) and redirects to the quote.</summary>
        [PXUIField(DisplayName = "Create Quote")]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable CreateQuote(PXAdapter adapter)
        {
            return (IEnumerable)PXOverrideChain.Invoke(this, nameof(CreateQuote), new[] { typeof(PXAdapter) }, new object[] { adapter },
                a =>
                {
                    Actions.PressSave();
                    createdQuote = null;
                    // This stub creates the quote at once by passing WebDialogResult.OK. The
                    // platform's action first shows the QuoteInfo options in a dialog.
                    CreateNewQuote(Opportunity.Current, QuoteInfo.Current, WebDialogResult.OK);
                    if (createdQuote != null) throw new PXRedirectRequiredException(createdQuote, "Quote");
                    return ((PXAdapter)a[0]).Get();
                });
        }

        /// <summary>
        /// Creates and saves a quote of the opportunity in a new QuoteMaint, one product per opportunity product (with
        /// PXResult&lt;CROpportunityProducts&gt;.Current the product being copied); the prices are kept unless
        /// param.RecalculatePrices is set.
        /// </summary>
        public virtual void CreateNewQuote(CROpportunity opportunity, CreateQuotesFilter param, WebDialogResult result)
        {
            PXOverrideChain.Invoke(this, nameof(CreateNewQuote),
                new[] { typeof(CROpportunity), typeof(CreateQuotesFilter), typeof(WebDialogResult) },
                new object[] { opportunity, param, result },
                a =>
                {
                    CROpportunity source = (CROpportunity)a[0];
                    bool recalculate = ((CreateQuotesFilter)a[1])?.RecalculatePrices == true;

                    QuoteMaint graph = PXGraph.CreateInstance<QuoteMaint>();
                    CRQuote quote = new CRQuote();
                    quote.OpportunityID = source.OpportunityID;
                    quote.BAccountID = source.BAccountID;
                    quote.LocationID = source.LocationID;
                    quote.CuryID = source.CuryID;
                    graph.Quote.Insert(quote);

                    foreach (CROpportunityProducts product in PXSelect<CROpportunityProducts,
                        Where<CROpportunityProducts.quoteID, Equal<Required<CROpportunityProducts.quoteID>>>>.Select(this, source.DefQuoteID))
                    {
                        CROpportunityProducts line = new CROpportunityProducts();
                        line.LineType = product.LineType;
                        line.InventoryID = product.InventoryID;
                        line.SiteID = product.SiteID;
                        line.UOM = product.UOM;
                        line.Quantity = product.Quantity;
                        if (recalculate)
                        {
                            // Priced once inserted, so that the price sees what the line's RowInserting handlers set.
                            line.ManualPrice = true;
                        }
                        else
                        {
                            line.CuryUnitPrice = product.CuryUnitPrice;
                            line.ManualPrice = product.ManualPrice;
                        }

                        PXResult<CROpportunityProducts> previous = PXResult<CROpportunityProducts>.Current;
                        PXResult<CROpportunityProducts>.Current = new PXResult<CROpportunityProducts>(product);
                        try
                        {
                            CROpportunityProducts inserted = graph.Products.Insert(line);
                            if (recalculate && inserted != null)
                            {
                                graph.Products.Cache.SetValue<CROpportunityProducts.manualPrice>(inserted, false);
                                graph.Products.Cache.SetDefaultExt<CROpportunityProducts.curyUnitPrice>(inserted);
                                graph.Products.Update(inserted);
                            }
                        }
                        finally
                        {
                            PXResult<CROpportunityProducts>.Current = previous;
                        }
                    }

                    graph.Actions.PressSave();
                    createdQuote = graph;
                    return null;
                });
        }

        /// <summary>Price defaulting of the products: ARSalesPriceMaint.FindSalesPrice, again when the item, quantity or unit changes.</summary>
        public class SalesPrice : PXGraphExtension<OpportunityMaint>
        {
            protected virtual void CROpportunityProducts_CuryUnitPrice_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
            {
                CROpportunityProducts line = e.Row as CROpportunityProducts;
                CROpportunity opportunity = Base.Opportunity.Current;
                if (line == null || opportunity == null) return;
                e.NewValue = ARSalesPriceMaint.DefaultUnitPrice(sender, line.ManualPrice, line.CuryUnitPrice, opportunity.BAccountID,
                    line.InventoryID, line.SiteID, opportunity.CuryID, line.Quantity, line.UOM, opportunity.CloseDate);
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
        public class Discount : PXGraphExtension<OpportunityMaint>
        {
            public PXFilter<RecalcDiscountsParamFilter> recalcdiscountsfilter;

            public PXAction<CROpportunity> recalculatePrices;

            [PXUIField(DisplayName = "Recalculate Prices")]
            [PXButton(CommitChanges = true)]
            public virtual IEnumerable RecalculatePrices(PXAdapter adapter)
            {
                return (IEnumerable)PXOverrideChain.Invoke(this, nameof(RecalculatePrices), new[] { typeof(PXAdapter) },
                    new object[] { adapter },
                    a =>
                    {
                        CRPricing.RecalculateUnitPrices(Base.Products, recalcdiscountsfilter.Current);
                        return ((PXAdapter)a[0]).Get();
                    });
            }
        }

        public class CRCreateSalesOrderExt : SalesOrderCreation.CRCreateSalesOrder<OpportunityMaint, CROpportunity>
        {
            protected override SalesOrderCreation.Document GetDocument()
            {
                CROpportunity opportunity = Base.Opportunity.Current;
                SalesOrderCreation.Document document = new SalesOrderCreation.Document();
                document.BAccountID = opportunity.BAccountID;
                document.LocationID = opportunity.LocationID;
                document.CuryID = opportunity.CuryID;
                return document;
            }

            protected override IEnumerable<CROpportunityProducts> GetProducts()
            {
                foreach (CROpportunityProducts product in Base.Products.Select()) yield return product;
            }
        }

        public class CRCreateInvoiceExt : InvoiceCreation.CRCreateInvoice<OpportunityMaint, CROpportunity>
        {
            protected override InvoiceCreation.Document GetDocument()
            {
                CROpportunity opportunity = Base.Opportunity.Current;
                InvoiceCreation.Document document = new InvoiceCreation.Document();
                document.BAccountID = opportunity.BAccountID;
                document.LocationID = opportunity.LocationID;
                document.CuryID = opportunity.CuryID;
                return document;
            }

            protected override IEnumerable<CROpportunityProducts> GetProducts()
            {
                foreach (CROpportunityProducts product in Base.Products.Select()) yield return product;
            }
        }
    }
}
