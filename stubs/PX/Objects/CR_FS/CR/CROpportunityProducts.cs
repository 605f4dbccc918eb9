// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: product lines of opportunities and quotes.
using System;
using PX.Data;

namespace PX.Objects.CR
{
    /// <summary>
    /// A product line. QuoteID is the CRQuote.QuoteID of a quote, or the CROpportunity.DefQuoteID of an opportunity.
    /// </summary>
    [Serializable]
    [PXCacheName("Opportunity Product")]
    public class CROpportunityProducts : PXBqlTable, IBqlTable
    {
        [PXDBGuid(IsKey = true)]
        [PXDBDefault(typeof(CRQuote.quoteID))]
        [PXDBDefault(typeof(CROpportunity.defQuoteID))]
        [PXParent(typeof(Select<CRQuote, Where<CRQuote.quoteID, Equal<Current<CROpportunityProducts.quoteID>>>>))]
        [PXParent(typeof(Select<CROpportunity, Where<CROpportunity.defQuoteID, Equal<Current<CROpportunityProducts.quoteID>>>>))]
        public virtual Guid? QuoteID { get; set; }
        public abstract class quoteID : PX.Data.BQL.BqlGuid.Field<quoteID> { }

        /// <summary>Numbered from the quote's counter (an opportunity's products: from the opportunity's, by OpportunityMaint).</summary>
        [PXDBInt(IsKey = true)]
        [PXLineNbr(typeof(CRQuote.productCntr))]
        [PXUIField(DisplayName = "Line Nbr.")]
        public virtual int? LineNbr { get; set; }
        public abstract class lineNbr : PX.Data.BQL.BqlInt.Field<lineNbr> { }

        [PXDBString(2, IsFixed = true)]
        [PXDefault(CRProductLineType.Inventory)]
        [PXUIField(DisplayName = "Line Type")]
        public virtual string LineType { get; set; }
        public abstract class lineType : PX.Data.BQL.BqlString.Field<lineType> { }

        /// <summary>The customer of the quote or opportunity.</summary>
        [PXDBInt]
        [PXUIField(DisplayName = "Customer")]
        public virtual int? CustomerID { get; set; }
        public abstract class customerID : PX.Data.BQL.BqlInt.Field<customerID> { }

        [PXDBInt]
        [PXUIField(DisplayName = "Inventory ID")]
        public virtual int? InventoryID { get; set; }
        public abstract class inventoryID : PX.Data.BQL.BqlInt.Field<inventoryID> { }

        [PXDBInt]
        [PXUIField(DisplayName = "Warehouse")]
        public virtual int? SiteID { get; set; }
        public abstract class siteID : PX.Data.BQL.BqlInt.Field<siteID> { }

        /// <summary>Defaults to the item's base unit.</summary>
        [PXDBString(6, IsUnicode = true)]
        [PXUIField(DisplayName = "UOM")]
        public virtual string UOM { get; set; }
        public abstract class uOM : PX.Data.BQL.BqlString.Field<uOM> { }

        [PXDBDecimal(6)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        [PXUIField(DisplayName = "Quantity")]
        public virtual decimal? Quantity { get; set; }
        public abstract class quantity : PX.Data.BQL.BqlDecimal.Field<quantity> { }

        /// <summary>The same value as Quantity.</summary>
        [PXDecimal(6)]
        [PXUIField(DisplayName = "Qty.")]
        public virtual decimal? Qty { get => Quantity; set => Quantity = value; }
        public abstract class qty : PX.Data.BQL.BqlDecimal.Field<qty> { }

        [PXDBBool]
        [PXDefault(false)]
        [PXUIField(DisplayName = "Manual Price")]
        public virtual bool? ManualPrice { get; set; }
        public abstract class manualPrice : PX.Data.BQL.BqlBool.Field<manualPrice> { }

        /// <summary>Defaulted by the graph's SalesPrice extension (ARSalesPriceMaint.FindSalesPrice).</summary>
        [PXDBDecimal(6)]
        [PXUIField(DisplayName = "Unit Price")]
        public virtual decimal? CuryUnitPrice { get; set; }
        public abstract class curyUnitPrice : PX.Data.BQL.BqlDecimal.Field<curyUnitPrice> { }

        /// <summary>The unit price in base currency: the same as CuryUnitPrice in this stand-in.</summary>
        [PXDBDecimal(6)]
        [PXUIField(DisplayName = "Base Unit Price")]
        public virtual decimal? UnitPrice { get; set; }
        public abstract class unitPrice : PX.Data.BQL.BqlDecimal.Field<unitPrice> { }
    }

    /// <summary>Values of CROpportunityProducts.LineType.</summary>
    internal static class CRProductLineType
    {
        public const string Inventory = "IN";
    }
}
