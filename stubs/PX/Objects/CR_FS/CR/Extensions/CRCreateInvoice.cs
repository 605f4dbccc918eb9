// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: "Create Invoice" from a quote
// or an opportunity (QuoteMaint.CRCreateInvoiceExt, OpportunityMaint.CRCreateInvoiceExt).
using System;
using System.Collections;
using System.Collections.Generic;
using PX.Data;
using PX.Objects.AR;

namespace PX.Objects.CR.Extensions.CRCreateInvoice
{
    /// <summary>The header values of the quote or opportunity an invoice is created from.</summary>
    [Serializable]
    [PXHidden]
    public class Document : PXBqlTable, IBqlTable
    {
        [PXInt]
        public virtual int? BAccountID { get; set; }
        public abstract class bAccountID : PX.Data.BQL.BqlInt.Field<bAccountID> { }

        [PXInt]
        public virtual int? LocationID { get; set; }
        public abstract class locationID : PX.Data.BQL.BqlInt.Field<locationID> { }

        [PXString(5, IsUnicode = true)]
        public virtual string CuryID { get; set; }
        public abstract class curyID : PX.Data.BQL.BqlString.Field<curyID> { }
    }

    /// <summary>The options of "Create Invoice".</summary>
    [Serializable]
    [PXHidden]
    public class CreateInvoicesFilter : PXBqlTable, IBqlTable
    {
        /// <summary>False: the new lines keep the products' prices; true: the new lines are priced again.</summary>
        [PXBool]
        [PXDefault(false)]
        [PXUIField(DisplayName = "Recalculate Prices")]
        public virtual bool? RecalculatePrices { get; set; }
        public abstract class recalculatePrices : PX.Data.BQL.BqlBool.Field<recalculatePrices> { }
    }

    /// <summary>
    /// Creates an invoice from the products of a quote or an opportunity. DoCreateInvoice() creates the ARInvoiceEntry
    /// and calls DoCreateInvoice(docgraph, document, filter), which inserts the invoice, one line per product (with
    /// PXResult&lt;CROpportunityProducts&gt;.Current the product being copied) and saves it. Both are overridable.
    /// </summary>
    public abstract class CRCreateInvoice<TGraph, TMaster> : PXGraphExtension<TGraph>
        where TGraph : PXGraph, new()
        where TMaster : class, IBqlTable, new()
    {
        public PXFilter<CreateInvoicesFilter> CreateInvoicesParams;

        public PXAction<TMaster> CreateInvoice;

        /// <summary>The header values of the current quote or opportunity.</summary>
        protected abstract Document GetDocument();

        /// <summary>The products of the current quote or opportunity.</summary>
        protected abstract IEnumerable<CROpportunityProducts> GetProducts();

        [PXUIField(DisplayName = "Create Invoice")]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable createInvoice(PXAdapter adapter)
        {
            Base.Actions.PressSave();
            DoCreateInvoice();
            return adapter.Get();
        }

        /// <summary>Creates the invoice and redirects to it.</summary>
        public virtual void DoCreateInvoice()
        {
            PXOverrideChain.Invoke(this, nameof(DoCreateInvoice), Type.EmptyTypes, new object[0], a =>
            {
                ARInvoiceEntry docgraph = PXGraph.CreateInstance<ARInvoiceEntry>();
                DoCreateInvoice(docgraph, GetDocument(), CreateInvoicesParams.Current);
                throw new PXRedirectRequiredException(docgraph, "Invoice");
            });
        }

        public virtual void DoCreateInvoice(ARInvoiceEntry docgraph, Document masterEntity, CreateInvoicesFilter filter)
        {
            PXOverrideChain.Invoke(this, nameof(DoCreateInvoice),
                new[] { typeof(ARInvoiceEntry), typeof(Document), typeof(CreateInvoicesFilter) },
                new object[] { docgraph, masterEntity, filter },
                a =>
                {
                    ARInvoiceEntry graph = (ARInvoiceEntry)a[0];
                    Document document = (Document)a[1];
                    bool recalculate = ((CreateInvoicesFilter)a[2])?.RecalculatePrices == true;

                    ARInvoice invoice = new ARInvoice();
                    invoice.CustomerID = document.BAccountID;
                    invoice.CustomerLocationID = document.LocationID;
                    invoice.CuryID = document.CuryID;
                    graph.Document.Insert(invoice);

                    ProductLines.Insert(graph.Transactions.Cache, GetProducts(), recalculate);

                    graph.Actions.PressSave();
                    return null;
                });
        }
    }
}
