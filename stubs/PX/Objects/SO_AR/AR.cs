// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: receivables documents, lines, customers, price classes.
using System;
using PX.Data;

namespace PX.Objects.AR
{
    /// <summary>Receivables document types.</summary>
    public static class ARDocType
    {
        public const string Invoice = "INV";
        public const string CreditMemo = "CRM";
    }

    /// <summary>Customer statuses.</summary>
    public static class CustomerStatus
    {
        public const string Active = "A";
        public const string Inactive = "I";

        public class active : PX.Data.BQL.BqlString.Constant<active> { public active() : base(Active) { } }
    }

    [Serializable]
    [PXCacheName("Customer")]
    public class Customer : PXBqlTable, IBqlTable
    {
        /// <summary>Primary key lookup.</summary>
        public class PK
        {
            public static Customer Find(PXGraph graph, int? bAccountID) =>
                PXSelect<Customer, Where<Customer.bAccountID, Equal<Required<Customer.bAccountID>>>>.Select(graph, bAccountID);
        }

        [PXDBIdentity(IsKey = true)]
        [PXUIField(DisplayName = "Customer ID")]
        public virtual int? BAccountID { get; set; }
        public abstract class bAccountID : PX.Data.BQL.BqlInt.Field<bAccountID> { }

        [PXDBString(30, IsUnicode = true)]
        [PXUIField(DisplayName = "Customer")]
        public virtual string AcctCD { get; set; }
        public abstract class acctCD : PX.Data.BQL.BqlString.Field<acctCD> { }

        [PXDBString(255, IsUnicode = true)]
        [PXUIField(DisplayName = "Customer Name")]
        public virtual string AcctName { get; set; }
        public abstract class acctName : PX.Data.BQL.BqlString.Field<acctName> { }

        [PXDBString(1, IsFixed = true)]
        [PXDefault(CustomerStatus.Active)]
        [PXUIField(DisplayName = "Status")]
        public virtual string Status { get; set; }
        public abstract class status : PX.Data.BQL.BqlString.Field<status> { }

        /// <summary>Business account type (PX.Objects.CR.BAccountType: "CU" customer, "CV" customer and vendor).</summary>
        [PXDBString(2, IsFixed = true)]
        [PXDefault("CU")]
        [PXUIField(DisplayName = "Type")]
        public virtual string Type { get; set; }
        public abstract class type : PX.Data.BQL.BqlString.Field<type> { }

        /// <summary>The default location, given to new documents of the customer.</summary>
        [PXDBInt]
        [PXUIField(DisplayName = "Default Location")]
        public virtual int? DefLocationID { get; set; }
        public abstract class defLocationID : PX.Data.BQL.BqlInt.Field<defLocationID> { }
    }

    [Serializable]
    [PXCacheName("Customer Price Class")]
    public class ARPriceClass : PXBqlTable, IBqlTable
    {
        [PXDBString(10, IsKey = true, IsUnicode = true)]
        [PXUIField(DisplayName = "Price Class ID")]
        public virtual string PriceClassID { get; set; }
        public abstract class priceClassID : PX.Data.BQL.BqlString.Field<priceClassID> { }

        [PXDBString(255, IsUnicode = true)]
        [PXUIField(DisplayName = "Description")]
        public virtual string Description { get; set; }
        public abstract class description : PX.Data.BQL.BqlString.Field<description> { }
    }

    /// <summary>A receivables document (invoice, credit memo). Numbered "AR000001"... at its first save.</summary>
    [Serializable]
    [PXCacheName("AR Invoice")]
    public class ARInvoice : PXBqlTable, IBqlTable
    {
        [PXDBString(3, IsKey = true, IsFixed = true)]
        [PXDefault(ARDocType.Invoice)]
        [PXUIField(DisplayName = "Type")]
        public virtual string DocType { get; set; }
        public abstract class docType : PX.Data.BQL.BqlString.Field<docType> { }

        /// <summary>
        /// This key carries no numbering attribute, unlike the framework's receivables document,
        /// which numbers itself from the receivables setup; here a new row gets a temporary
        /// "&lt;NEW…&gt;" value and the invoice screen replaces it with the next "AR" number when
        /// the row is first inserted on save.
        /// </summary>
        [PXDBString(15, IsKey = true, IsUnicode = true)]
        [PXUIField(DisplayName = "Reference Nbr.")]
        public virtual string RefNbr { get; set; }
        public abstract class refNbr : PX.Data.BQL.BqlString.Field<refNbr> { }

        [PXDBInt]
        [PXDefault(typeof(AccessInfo.branchID), PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Branch")]
        public virtual int? BranchID { get; set; }
        public abstract class branchID : PX.Data.BQL.BqlInt.Field<branchID> { }

        /// <summary>
        /// A plain int with no selector here, so any value is stored unchecked; the framework's
        /// document customer field looks up the customer and rejects unknown or inactive ones.
        /// </summary>
        [PXDBInt]
        [PXUIField(DisplayName = "Customer")]
        public virtual int? CustomerID { get; set; }
        public abstract class customerID : PX.Data.BQL.BqlInt.Field<customerID> { }

        [PXDBInt]
        [PXUIField(DisplayName = "Location")]
        public virtual int? CustomerLocationID { get; set; }
        public abstract class customerLocationID : PX.Data.BQL.BqlInt.Field<customerLocationID> { }

        [PXDBDate]
        [PXUIField(DisplayName = "Date")]
        public virtual DateTime? DocDate { get; set; }
        public abstract class docDate : PX.Data.BQL.BqlDateTime.Field<docDate> { }

        [PXDBDate]
        [PXUIField(DisplayName = "Invoice Date")]
        public virtual DateTime? InvoiceDate { get; set; }
        public abstract class invoiceDate : PX.Data.BQL.BqlDateTime.Field<invoiceDate> { }

        [PXDBDate]
        [PXUIField(DisplayName = "Due Date")]
        public virtual DateTime? DueDate { get; set; }
        public abstract class dueDate : PX.Data.BQL.BqlDateTime.Field<dueDate> { }

        [PXDBDate]
        [PXUIField(DisplayName = "Cash Discount Date")]
        public virtual DateTime? DiscDate { get; set; }
        public abstract class discDate : PX.Data.BQL.BqlDateTime.Field<discDate> { }

        [PXDBString(5, IsUnicode = true)]
        [PXUIField(DisplayName = "Currency")]
        public virtual string CuryID { get; set; }
        public abstract class curyID : PX.Data.BQL.BqlString.Field<curyID> { }

        [PXDBString(255, IsUnicode = true)]
        [PXUIField(DisplayName = "Description")]
        public virtual string DocDesc { get; set; }
        public abstract class docDesc : PX.Data.BQL.BqlString.Field<docDesc> { }

        /// <summary>"N" open (a new document is open), "C" closed.</summary>
        [PXDBString(1, IsFixed = true)]
        [PXDefault("N")]
        [PXUIField(DisplayName = "Status")]
        public virtual string Status { get; set; }
        public abstract class status : PX.Data.BQL.BqlString.Field<status> { }

        [PXDBDecimal]
        [PXDefault(TypeCode.Decimal, "0.0")]
        [PXUIField(DisplayName = "Detail Total")]
        public virtual decimal? CuryLineTotal { get; set; }
        public abstract class curyLineTotal : PX.Data.BQL.BqlDecimal.Field<curyLineTotal> { }

        [PXDBInt]
        [PXDefault(0)]
        public virtual int? LineCntr { get; set; }
        public abstract class lineCntr : PX.Data.BQL.BqlInt.Field<lineCntr> { }
    }

    /// <summary>A receivables document line, numbered per document.</summary>
    [Serializable]
    [PXCacheName("AR Transaction")]
    public class ARTran : PXBqlTable, IBqlTable
    {
        [PXDBString(3, IsKey = true, IsFixed = true)]
        [PXDBDefault(typeof(ARInvoice.docType))]
        [PXUIField(DisplayName = "Tran. Type")]
        public virtual string TranType { get; set; }
        public abstract class tranType : PX.Data.BQL.BqlString.Field<tranType> { }

        [PXDBString(15, IsKey = true, IsUnicode = true)]
        [PXDBDefault(typeof(ARInvoice.refNbr))]
        [PXParent(typeof(Select<ARInvoice, Where<ARInvoice.docType, Equal<Current<ARTran.tranType>>, And<ARInvoice.refNbr, Equal<Current<ARTran.refNbr>>>>>))]
        [PXUIField(DisplayName = "Reference Nbr.")]
        public virtual string RefNbr { get; set; }
        public abstract class refNbr : PX.Data.BQL.BqlString.Field<refNbr> { }

        [PXDBInt(IsKey = true)]
        [PXLineNbr(typeof(ARInvoice.lineCntr))]
        [PXUIField(DisplayName = "Line Nbr.")]
        public virtual int? LineNbr { get; set; }
        public abstract class lineNbr : PX.Data.BQL.BqlInt.Field<lineNbr> { }

        [PXDBInt]
        [PXDBDefault(typeof(ARInvoice.branchID), PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Branch")]
        public virtual int? BranchID { get; set; }
        public abstract class branchID : PX.Data.BQL.BqlInt.Field<branchID> { }

        [PXDBInt]
        [PXDBDefault(typeof(ARInvoice.customerID), PersistingCheck = PXPersistingCheck.Nothing)]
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

        [PXDBString(6, IsUnicode = true)]
        [PXUIField(DisplayName = "UOM")]
        public virtual string UOM { get; set; }
        public abstract class uOM : PX.Data.BQL.BqlString.Field<uOM> { }

        [PXDBDecimal(6)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        [PXUIField(DisplayName = "Quantity")]
        public virtual decimal? Qty { get; set; }
        public abstract class qty : PX.Data.BQL.BqlDecimal.Field<qty> { }

        [PXDBBool]
        [PXDefault(false)]
        [PXUIField(DisplayName = "Manual Price")]
        public virtual bool? ManualPrice { get; set; }
        public abstract class manualPrice : PX.Data.BQL.BqlBool.Field<manualPrice> { }

        /// <summary>
        /// Plain decimal here, unlike the framework's currency fields, which convert through a
        /// currency info row; in this stub nothing converts, and the invoice screen copies
        /// CuryUnitPrice into UnitPrice as is, so for example 12.5 in the document currency is also
        /// stored as 12.5 base.
        /// </summary>
        [PXDBDecimal(6)]
        [PXUIField(DisplayName = "Unit Price")]
        public virtual decimal? CuryUnitPrice { get; set; }
        public abstract class curyUnitPrice : PX.Data.BQL.BqlDecimal.Field<curyUnitPrice> { }

        [PXDBDecimal(6)]
        [PXUIField(DisplayName = "Unit Price (Base Currency)")]
        public virtual decimal? UnitPrice { get; set; }
        public abstract class unitPrice : PX.Data.BQL.BqlDecimal.Field<unitPrice> { }

        [PXDBDecimal]
        [PXUIField(DisplayName = "Ext. Price")]
        public virtual decimal? CuryExtPrice { get; set; }
        public abstract class curyExtPrice : PX.Data.BQL.BqlDecimal.Field<curyExtPrice> { }

        [PXDBString(10, IsUnicode = true)]
        [PXUIField(DisplayName = "Discount Code")]
        public virtual string DiscountID { get; set; }
        public abstract class discountID : PX.Data.BQL.BqlString.Field<discountID> { }

        /// <summary>The sales order line this line invoices (set by the sales invoice screen).</summary>
        [PXDBString(2, IsFixed = true)]
        [PXUIField(DisplayName = "SO Order Type")]
        public virtual string SOOrderType { get; set; }
        public abstract class sOOrderType : PX.Data.BQL.BqlString.Field<sOOrderType> { }

        [PXDBString(15, IsUnicode = true)]
        [PXUIField(DisplayName = "SO Order Nbr.")]
        public virtual string SOOrderNbr { get; set; }
        public abstract class sOOrderNbr : PX.Data.BQL.BqlString.Field<sOOrderNbr> { }

        [PXDBInt]
        [PXUIField(DisplayName = "SO Line Nbr.")]
        public virtual int? SOOrderLineNbr { get; set; }
        public abstract class sOOrderLineNbr : PX.Data.BQL.BqlInt.Field<sOOrderLineNbr> { }

        /// <summary>The document's dates, read by name by the pricing code (invoice basis date).</summary>
        [PXDBDate]
        [PXDBDefault(typeof(ARInvoice.docDate), PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Document Date")]
        public virtual DateTime? DocDate { get; set; }
        public abstract class docDate : PX.Data.BQL.BqlDateTime.Field<docDate> { }

        [PXDBDate]
        [PXDBDefault(typeof(ARInvoice.dueDate), PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Due Date")]
        public virtual DateTime? DueDate { get; set; }
        public abstract class dueDate : PX.Data.BQL.BqlDateTime.Field<dueDate> { }

        [PXDBDate]
        [PXDBDefault(typeof(ARInvoice.discDate), PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Cash Discount Date")]
        public virtual DateTime? DiscDate { get; set; }
        public abstract class discDate : PX.Data.BQL.BqlDateTime.Field<discDate> { }
    }
}
