// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: "Create Sales Order" from a quote
// or an opportunity (QuoteMaint.CRCreateSalesOrderExt, OpportunityMaint.CRCreateSalesOrderExt).
using System;
using System.Collections;
using System.Collections.Generic;
using PX.Data;
using PX.Objects.SO;

namespace PX.Objects.CR.Extensions.CRCreateSalesOrder
{
    /// <summary>The header values of the quote or opportunity a sales order is created from.</summary>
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

    /// <summary>The options of "Create Sales Order".</summary>
    [Serializable]
    [PXHidden]
    public class CreateSalesOrderFilter : PXBqlTable, IBqlTable
    {
        /// <summary>False: the new lines keep the products' prices; true: the new lines are priced again.</summary>
        [PXBool]
        [PXDefault(false)]
        [PXUIField(DisplayName = "Recalculate Prices")]
        public virtual bool? RecalculatePrices { get; set; }
        public abstract class recalculatePrices : PX.Data.BQL.BqlBool.Field<recalculatePrices> { }
    }

    /// <summary>
    /// Creates a sales order from the products of a quote or an opportunity. DoCreateSalesOrder() creates the SOOrderEntry
    /// and calls DoCreateSalesOrder(docgraph, document, filter), which inserts the order, one line per product (with
    /// PXResult&lt;CROpportunityProducts&gt;.Current the product being copied) and saves it. Both are overridable.
    /// </summary>
    public abstract class CRCreateSalesOrder<TGraph, TMaster> : PXGraphExtension<TGraph>
        where TGraph : PXGraph, new()
        where TMaster : class, IBqlTable, new()
    {
        public PXFilter<CreateSalesOrderFilter> CreateOrderParams;

        public PXAction<TMaster> CreateSalesOrder;

        /// <summary>The header values of the current quote or opportunity.</summary>
        protected abstract Document GetDocument();

        /// <summary>The products of the current quote or opportunity.</summary>
        protected abstract IEnumerable<CROpportunityProducts> GetProducts();

        [PXUIField(DisplayName = "Create Sales Order")]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable createSalesOrder(PXAdapter adapter)
        {
            Base.Actions.PressSave();
            DoCreateSalesOrder();
            return adapter.Get();
        }

        /// <summary>Creates the sales order and redirects to it.</summary>
        public virtual void DoCreateSalesOrder()
        {
            PXOverrideChain.Invoke(this, nameof(DoCreateSalesOrder), Type.EmptyTypes, new object[0], a =>
            {
                SOOrderEntry docgraph = PXGraph.CreateInstance<SOOrderEntry>();
                DoCreateSalesOrder(docgraph, GetDocument(), CreateOrderParams.Current);
                throw new PXRedirectRequiredException(docgraph, "Sales Order");
            });
        }

        public virtual void DoCreateSalesOrder(SOOrderEntry docgraph, Document masterEntity, CreateSalesOrderFilter filter)
        {
            PXOverrideChain.Invoke(this, nameof(DoCreateSalesOrder),
                new[] { typeof(SOOrderEntry), typeof(Document), typeof(CreateSalesOrderFilter) },
                new object[] { docgraph, masterEntity, filter },
                a =>
                {
                    SOOrderEntry graph = (SOOrderEntry)a[0];
                    Document document = (Document)a[1];
                    bool recalculate = ((CreateSalesOrderFilter)a[2])?.RecalculatePrices == true;

                    SOOrder order = new SOOrder();
                    order.CustomerID = document.BAccountID;
                    order.CustomerLocationID = document.LocationID;
                    order.CuryID = document.CuryID;
                    graph.Document.Insert(order);

                    ProductLines.Insert(graph.Transactions.Cache, GetProducts(), recalculate);

                    graph.Actions.PressSave();
                    return null;
                });
        }
    }
}
