// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: sales orders, their lines, order types.
using System;
using PX.Data;

namespace PX.Objects.SO
{
    [Serializable]
    [PXCacheName("Order Type")]
    public class SOOrderType : PXBqlTable, IBqlTable
    {
        [PXDBString(2, IsKey = true, IsFixed = true)]
        [PXUIField(DisplayName = "Order Type")]
        public virtual string OrderType { get; set; }
        public abstract class orderType : PX.Data.BQL.BqlString.Field<orderType> { }

        [PXDBString(60, IsUnicode = true)]
        [PXUIField(DisplayName = "Description")]
        public virtual string Descr { get; set; }
        public abstract class descr : PX.Data.BQL.BqlString.Field<descr> { }
    }

    /// <summary>
    /// A sales order. Numbered per order type ("SO000001", "QT000001"...) at its first save.
    /// RefNbr, DocType and DocDate read as OrderNbr, OrderType and OrderDate.
    /// </summary>
    [Serializable]
    [PXCacheName("Sales Order")]
    public class SOOrder : PXBqlTable, IBqlTable
    {
        /// <summary>
        /// The order type defaults to a fixed "SO" in this stub, unlike Acumatica, which defaults
        /// it from the sales order preferences.
        /// </summary>
        [PXDBString(2, IsKey = true, IsFixed = true)]
        [PXDefault("SO")]
        [PXUIField(DisplayName = "Order Type")]
        public virtual string OrderType { get; set; }
        public abstract class orderType : PX.Data.BQL.BqlString.Field<orderType> { }

        /// <summary>
        /// This stub has no numbering attribute on OrderNbr, unlike Acumatica, where an
        /// auto-numbering attribute assigns the number. Here the order screen gives a temporary
        /// number and replaces it with the next number for the order type at the first save.
        /// </summary>
        [PXDBString(15, IsKey = true, IsUnicode = true)]
        [PXUIField(DisplayName = "Order Nbr.")]
        public virtual string OrderNbr { get; set; }
        public abstract class orderNbr : PX.Data.BQL.BqlString.Field<orderNbr> { }

        [PXDBInt]
        [PXDefault(typeof(AccessInfo.branchID), PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Branch")]
        public virtual int? BranchID { get; set; }
        public abstract class branchID : PX.Data.BQL.BqlInt.Field<branchID> { }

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
        public virtual DateTime? OrderDate { get; set; }
        public abstract class orderDate : PX.Data.BQL.BqlDateTime.Field<orderDate> { }

        [PXDBDate]
        [PXUIField(DisplayName = "Requested On")]
        public virtual DateTime? RequestDate { get; set; }
        public abstract class requestDate : PX.Data.BQL.BqlDateTime.Field<requestDate> { }

        [PXDBDate]
        [PXUIField(DisplayName = "Scheduled Shipment")]
        public virtual DateTime? ShipDate { get; set; }
        public abstract class shipDate : PX.Data.BQL.BqlDateTime.Field<shipDate> { }

        [PXDBDate]
        [PXUIField(DisplayName = "Invoice Date")]
        public virtual DateTime? InvoiceDate { get; set; }
        public abstract class invoiceDate : PX.Data.BQL.BqlDateTime.Field<invoiceDate> { }

        [PXDBDate]
        [PXUIField(DisplayName = "Due Date")]
        public virtual DateTime? DueDate { get; set; }
        public abstract class dueDate : PX.Data.BQL.BqlDateTime.Field<dueDate> { }

        [PXDBString(5, IsUnicode = true)]
        [PXUIField(DisplayName = "Currency")]
        public virtual string CuryID { get; set; }
        public abstract class curyID : PX.Data.BQL.BqlString.Field<curyID> { }

        [PXDBString(255, IsUnicode = true)]
        [PXUIField(DisplayName = "Description")]
        public virtual string OrderDesc { get; set; }
        public abstract class orderDesc : PX.Data.BQL.BqlString.Field<orderDesc> { }

        /// <summary>"N" open, "C" completed.</summary>
        [PXDBString(1, IsFixed = true)]
        [PXDefault("N")]
        [PXUIField(DisplayName = "Status")]
        public virtual string Status { get; set; }
        public abstract class status : PX.Data.BQL.BqlString.Field<status> { }

        [PXDBBool]
        [PXDefault(false)]
        [PXUIField(DisplayName = "Hold")]
        public virtual bool? Hold { get; set; }
        public abstract class hold : PX.Data.BQL.BqlBool.Field<hold> { }

        [PXDBBool]
        [PXDefault(false)]
        [PXUIField(DisplayName = "Completed")]
        public virtual bool? Completed { get; set; }
        public abstract class completed : PX.Data.BQL.BqlBool.Field<completed> { }

        /// <summary>
        /// The total is a plain decimal in this stub, with no currency info link, unlike Acumatica,
        /// where CuryOrderTotal is a currency field paired with a base-currency total. Here the
        /// order screen keeps it as the sum of the lines' CuryExtPrice.
        /// </summary>
        [PXDBDecimal]
        [PXDefault(TypeCode.Decimal, "0.0")]
        [PXUIField(DisplayName = "Order Total")]
        public virtual decimal? CuryOrderTotal { get; set; }
        public abstract class curyOrderTotal : PX.Data.BQL.BqlDecimal.Field<curyOrderTotal> { }

        [PXDBInt]
        [PXDefault(0)]
        public virtual int? LineCntr { get; set; }
        public abstract class lineCntr : PX.Data.BQL.BqlInt.Field<lineCntr> { }

        /// <summary>The order number (documents are looked up by RefNbr and DocType).</summary>
        public virtual string RefNbr => OrderNbr;

        /// <summary>The order type.</summary>
        public virtual string DocType => OrderType;

        /// <summary>The order date.</summary>
        public virtual DateTime? DocDate
        {
            get { return OrderDate; }
            set { OrderDate = value; }
        }
    }

    /// <summary>A sales order line, numbered per order. Qty reads and sets OrderQty.</summary>
    [Serializable]
    [PXCacheName("Sales Order Line")]
    public class SOLine : PXBqlTable, IBqlTable
    {
        [PXDBString(2, IsKey = true, IsFixed = true)]
        [PXDBDefault(typeof(SOOrder.orderType))]
        [PXUIField(DisplayName = "Order Type")]
        public virtual string OrderType { get; set; }
        public abstract class orderType : PX.Data.BQL.BqlString.Field<orderType> { }

        [PXDBString(15, IsKey = true, IsUnicode = true)]
        [PXDBDefault(typeof(SOOrder.orderNbr))]
        [PXParent(typeof(Select<SOOrder, Where<SOOrder.orderType, Equal<Current<SOLine.orderType>>, And<SOOrder.orderNbr, Equal<Current<SOLine.orderNbr>>>>>))]
        [PXUIField(DisplayName = "Order Nbr.")]
        public virtual string OrderNbr { get; set; }
        public abstract class orderNbr : PX.Data.BQL.BqlString.Field<orderNbr> { }

        [PXDBInt(IsKey = true)]
        [PXLineNbr(typeof(SOOrder.lineCntr))]
        [PXUIField(DisplayName = "Line Nbr.")]
        public virtual int? LineNbr { get; set; }
        public abstract class lineNbr : PX.Data.BQL.BqlInt.Field<lineNbr> { }

        [PXDBInt]
        [PXDBDefault(typeof(SOOrder.branchID), PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Branch")]
        public virtual int? BranchID { get; set; }
        public abstract class branchID : PX.Data.BQL.BqlInt.Field<branchID> { }

        [PXDBInt]
        [PXDBDefault(typeof(SOOrder.customerID), PersistingCheck = PXPersistingCheck.Nothing)]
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
        public virtual decimal? OrderQty { get; set; }
        public abstract class orderQty : PX.Data.BQL.BqlDecimal.Field<orderQty> { }

        /// <summary>The ordered quantity (same value as OrderQty).</summary>
        [PXDecimal(6)]
        [PXUIField(DisplayName = "Quantity")]
        public virtual decimal? Qty
        {
            get { return OrderQty; }
            set { OrderQty = value; }
        }
        public abstract class qty : PX.Data.BQL.BqlDecimal.Field<qty> { }

        [PXDBBool]
        [PXDefault(false)]
        [PXUIField(DisplayName = "Manual Price")]
        public virtual bool? ManualPrice { get; set; }
        public abstract class manualPrice : PX.Data.BQL.BqlBool.Field<manualPrice> { }

        /// <summary>
        /// CuryUnitPrice and UnitPrice are not linked through currency info in this stub, unlike
        /// Acumatica, which converts between them. Here the order screen simply copies
        /// CuryUnitPrice into UnitPrice each time a line's amounts are set.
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

        /// <summary>The order's dates, read by name by the pricing code (sales order basis date).</summary>
        [PXDBDate]
        [PXDBDefault(typeof(SOOrder.orderDate), PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Order Date")]
        public virtual DateTime? OrderDate { get; set; }
        public abstract class orderDate : PX.Data.BQL.BqlDateTime.Field<orderDate> { }

        [PXDBDate]
        [PXDBDefault(typeof(SOOrder.requestDate), PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Requested On")]
        public virtual DateTime? RequestDate { get; set; }
        public abstract class requestDate : PX.Data.BQL.BqlDateTime.Field<requestDate> { }

        [PXDBDate]
        [PXDBDefault(typeof(SOOrder.shipDate), PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Ship On")]
        public virtual DateTime? ShipDate { get; set; }
        public abstract class shipDate : PX.Data.BQL.BqlDateTime.Field<shipDate> { }

        [PXDBDate]
        [PXDBDefault(typeof(SOOrder.dueDate), PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Due Date")]
        public virtual DateTime? DueDate { get; set; }
        public abstract class dueDate : PX.Data.BQL.BqlDateTime.Field<dueDate> { }

        [PXDBDate]
        [PXDBDefault(typeof(SOOrder.invoiceDate), PersistingCheck = PXPersistingCheck.Nothing)]
        [PXUIField(DisplayName = "Invoice Date")]
        public virtual DateTime? InvoiceDate { get; set; }
        public abstract class invoiceDate : PX.Data.BQL.BqlDateTime.Field<invoiceDate> { }
    }
}
