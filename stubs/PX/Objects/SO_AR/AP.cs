// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: payables documents, lines, vendors, the bills screen.
using System;
using System.Collections.Generic;
using PX.Data;
using PX.Objects.Common;

namespace PX.Objects.AP
{
    /// <summary>Vendor statuses.</summary>
    public static class VendorStatus
    {
        public const string Active = "A";

        public class active : PX.Data.BQL.BqlString.Constant<active> { public active() : base(Active) { } }
    }

    [Serializable]
    [PXCacheName("Vendor")]
    public class Vendor : PXBqlTable, IBqlTable
    {
        [PXDBIdentity(IsKey = true)]
        [PXUIField(DisplayName = "Vendor ID")]
        public virtual int? BAccountID { get; set; }
        public abstract class bAccountID : PX.Data.BQL.BqlInt.Field<bAccountID> { }

        [PXDBString(30, IsUnicode = true)]
        [PXUIField(DisplayName = "Vendor")]
        public virtual string AcctCD { get; set; }
        public abstract class acctCD : PX.Data.BQL.BqlString.Field<acctCD> { }

        [PXDBString(255, IsUnicode = true)]
        [PXUIField(DisplayName = "Vendor Name")]
        public virtual string AcctName { get; set; }
        public abstract class acctName : PX.Data.BQL.BqlString.Field<acctName> { }

        /// <summary>Business account type (PX.Objects.CR.BAccountType: "VE" vendor, "CV" customer and vendor).</summary>
        [PXDBString(2, IsFixed = true)]
        [PXDefault("VE")]
        [PXUIField(DisplayName = "Type")]
        public virtual string Type { get; set; }
        public abstract class type : PX.Data.BQL.BqlString.Field<type> { }
    }

    /// <summary>A payables document (bill). Numbered "AP000001"... at its first save.</summary>
    [Serializable]
    [PXCacheName("AP Invoice")]
    public class APInvoice : PXBqlTable, IBqlTable
    {
        [PXDBString(3, IsKey = true, IsFixed = true)]
        [PXDefault("INV")]
        [PXUIField(DisplayName = "Type")]
        public virtual string DocType { get; set; }
        public abstract class docType : PX.Data.BQL.BqlString.Field<docType> { }

        [PXDBString(15, IsKey = true, IsUnicode = true)]
        [PXUIField(DisplayName = "Reference Nbr.")]
        public virtual string RefNbr { get; set; }
        public abstract class refNbr : PX.Data.BQL.BqlString.Field<refNbr> { }

        [PXDBInt]
        [PXDefault(typeof(AccessInfo.branchID), PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Branch")]
        public virtual int? BranchID { get; set; }
        public abstract class branchID : PX.Data.BQL.BqlInt.Field<branchID> { }

        [PXDBInt]
        [PXUIField(DisplayName = "Vendor")]
        public virtual int? VendorID { get; set; }
        public abstract class vendorID : PX.Data.BQL.BqlInt.Field<vendorID> { }

        [PXDBString(40, IsUnicode = true)]
        [PXUIField(DisplayName = "Vendor Ref.")]
        public virtual string InvoiceNbr { get; set; }
        public abstract class invoiceNbr : PX.Data.BQL.BqlString.Field<invoiceNbr> { }

        [PXDBDate]
        [PXUIField(DisplayName = "Date")]
        public virtual DateTime? DocDate { get; set; }
        public abstract class docDate : PX.Data.BQL.BqlDateTime.Field<docDate> { }

        [PXDBDate]
        [PXUIField(DisplayName = "Vendor Ref. Date")]
        public virtual DateTime? InvoiceDate { get; set; }
        public abstract class invoiceDate : PX.Data.BQL.BqlDateTime.Field<invoiceDate> { }

        [PXDBString(255, IsUnicode = true)]
        [PXUIField(DisplayName = "Description")]
        public virtual string DocDesc { get; set; }
        public abstract class docDesc : PX.Data.BQL.BqlString.Field<docDesc> { }

        [PXDBInt]
        [PXUIField(DisplayName = "Project")]
        public virtual int? ProjectID { get; set; }
        public abstract class projectID : PX.Data.BQL.BqlInt.Field<projectID> { }

        [PXDBBool]
        [PXDefault(false)]
        [PXUIField(DisplayName = "Apply Retainage")]
        public virtual bool? RetainageApply { get; set; }
        public abstract class retainageApply : PX.Data.BQL.BqlBool.Field<retainageApply> { }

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

    /// <summary>A payables document line, numbered per document.</summary>
    [Serializable]
    [PXCacheName("AP Transaction")]
    public class APTran : PXBqlTable, IBqlTable
    {
        [PXDBString(3, IsKey = true, IsFixed = true)]
        [PXDBDefault(typeof(APInvoice.docType))]
        [PXUIField(DisplayName = "Tran. Type")]
        public virtual string TranType { get; set; }
        public abstract class tranType : PX.Data.BQL.BqlString.Field<tranType> { }

        [PXDBString(15, IsKey = true, IsUnicode = true)]
        [PXDBDefault(typeof(APInvoice.refNbr))]
        [PXParent(typeof(Select<APInvoice, Where<APInvoice.docType, Equal<Current<APTran.tranType>>, And<APInvoice.refNbr, Equal<Current<APTran.refNbr>>>>>))]
        [PXUIField(DisplayName = "Reference Nbr.")]
        public virtual string RefNbr { get; set; }
        public abstract class refNbr : PX.Data.BQL.BqlString.Field<refNbr> { }

        [PXDBInt(IsKey = true)]
        [PXLineNbr(typeof(APInvoice.lineCntr))]
        [PXUIField(DisplayName = "Line Nbr.")]
        public virtual int? LineNbr { get; set; }
        public abstract class lineNbr : PX.Data.BQL.BqlInt.Field<lineNbr> { }

        [PXDBInt]
        [PXUIField(DisplayName = "Inventory ID")]
        public virtual int? InventoryID { get; set; }
        public abstract class inventoryID : PX.Data.BQL.BqlInt.Field<inventoryID> { }

        [PXDBDecimal(6)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        [PXUIField(DisplayName = "Quantity")]
        public virtual decimal? Qty { get; set; }
        public abstract class qty : PX.Data.BQL.BqlDecimal.Field<qty> { }

        [PXDBDecimal(6)]
        [PXUIField(DisplayName = "Unit Cost")]
        public virtual decimal? CuryUnitCost { get; set; }
        public abstract class curyUnitCost : PX.Data.BQL.BqlDecimal.Field<curyUnitCost> { }

        [PXDBDecimal(6)]
        [PXUIField(DisplayName = "Unit Cost (Base Currency)")]
        public virtual decimal? UnitCost { get; set; }
        public abstract class unitCost : PX.Data.BQL.BqlDecimal.Field<unitCost> { }

        [PXDBDecimal]
        [PXUIField(DisplayName = "Amount")]
        public virtual decimal? CuryLineAmt { get; set; }
        public abstract class curyLineAmt : PX.Data.BQL.BqlDecimal.Field<curyLineAmt> { }

        [PXDBBool]
        [PXDefault(false)]
        [PXUIField(DisplayName = "Manual Cost")]
        public virtual bool? ManualPrice { get; set; }
        public abstract class manualPrice : PX.Data.BQL.BqlBool.Field<manualPrice> { }

        [PXDBInt]
        [PXUIField(DisplayName = "Project")]
        public virtual int? ProjectID { get; set; }
        public abstract class projectID : PX.Data.BQL.BqlInt.Field<projectID> { }
    }

    /// <summary>The bills screen: a document with its lines, numbered at save.</summary>
    public class APInvoiceEntry : PXGraph<APInvoiceEntry>
    {
        public PXSave<APInvoice> Save;
        public PXCancel<APInvoice> Cancel;

        public PXSelect<APInvoice> Document;

        public PXSelect<APTran, Where<APTran.tranType, Equal<Current<APInvoice.docType>>, And<APTran.refNbr, Equal<Current<APInvoice.refNbr>>>>> Transactions;

        protected virtual void APInvoice_RefNbr_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            e.NewValue = DocumentNumbering.NewTemporaryNumber();
        }

        protected virtual void APInvoice_DocDate_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            e.NewValue = Accessinfo.BusinessDate;
        }

        protected virtual void APInvoice_RowPersisting(PXCache sender, PXRowPersistingEventArgs e)
        {
            APInvoice doc = (APInvoice)e.Row;
            // The new number here is the next free one after the prefix among the stored rows,
            // unlike the real bills screen, which takes it from the bill numbering sequence set in
            // the payables preferences.
            if (e.Operation == PXDBOperation.Insert && DocumentNumbering.IsTemporary(doc.RefNbr))
            {
                List<string> used = new List<string>();
                foreach (APInvoice other in PXSelect<APInvoice>.Select(DocumentNumbering.StoredRowsReader())) used.Add(other.RefNbr);
                doc.RefNbr = DocumentNumbering.Next("AP", used);
            }
        }

        protected virtual void APTran_RowUpdated(PXCache sender, PXRowUpdatedEventArgs e)
        {
            APTran tran = (APTran)e.Row;
            // The base-currency cost is copied here unconverted, and only while it is empty; the
            // real screen converts it from the line's currency cost at the document's currency
            // rate.
            if (tran.UnitCost == null) tran.UnitCost = tran.CuryUnitCost;
            UpdateTotal();
        }

        protected virtual void APTran_RowInserted(PXCache sender, PXRowInsertedEventArgs e) => UpdateTotal();

        protected virtual void APTran_RowDeleted(PXCache sender, PXRowDeletedEventArgs e) => UpdateTotal();

        private void UpdateTotal()
        {
            APInvoice doc = Document.Current;
            if (doc == null) return;
            decimal total = 0m;
            foreach (APTran tran in Transactions.Select()) total += tran.CuryLineAmt ?? 0m;
            if (doc.CuryLineTotal != total)
            {
                doc.CuryLineTotal = total;
                Document.Update(doc);
            }
        }
    }
}
