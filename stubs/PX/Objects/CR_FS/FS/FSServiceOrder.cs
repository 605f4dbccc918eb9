// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: service orders and their lines.
using System;
using PX.Data;

namespace PX.Objects.FS
{
    [Serializable]
    [PXCacheName("Service Order")]
    public class FSServiceOrder : PXBqlTable, IBqlTable
    {
        /// <summary>
        /// In this stub the type defaults to a fixed value. In Acumatica the default service order
        /// type comes from the service management setup.
        /// </summary>
        [PXDBString(4, IsKey = true, IsFixed = true)]
        [PXDefault(FSOrderType.Service)]
        [PXUIField(DisplayName = "Service Order Type")]
        public virtual string SrvOrdType { get; set; }
        public abstract class srvOrdType : PX.Data.BQL.BqlString.Field<srvOrdType> { }

        /// <summary>A temporary number until the order is saved, then numbered (ServiceOrderEntry).</summary>
        [PXDBString(15, IsKey = true, IsUnicode = true)]
        [PXUIField(DisplayName = "Service Order Nbr.")]
        public virtual string RefNbr { get; set; }
        public abstract class refNbr : PX.Data.BQL.BqlString.Field<refNbr> { }

        [PXDBInt]
        [PXUIField(DisplayName = "Customer")]
        public virtual int? CustomerID { get; set; }
        public abstract class customerID : PX.Data.BQL.BqlInt.Field<customerID> { }

        [PXDBInt]
        [PXUIField(DisplayName = "Location")]
        public virtual int? LocationID { get; set; }
        public abstract class locationID : PX.Data.BQL.BqlInt.Field<locationID> { }

        [PXDBString(5, IsUnicode = true)]
        [PXUIField(DisplayName = "Currency")]
        public virtual string CuryID { get; set; }
        public abstract class curyID : PX.Data.BQL.BqlString.Field<curyID> { }

        [PXDBDate]
        [PXDefault(typeof(AccessInfo.businessDate))]
        [PXUIField(DisplayName = "Date")]
        public virtual DateTime? OrderDate { get; set; }
        public abstract class orderDate : PX.Data.BQL.BqlDateTime.Field<orderDate> { }

        /// <summary>Counter of the order's lines.</summary>
        [PXDBInt]
        [PXDefault(0)]
        public virtual int? LineCntr { get; set; }
        public abstract class lineCntr : PX.Data.BQL.BqlInt.Field<lineCntr> { }
    }

    [Serializable]
    [PXCacheName("Service Order Detail")]
    public class FSSODet : PXBqlTable, IBqlTable
    {
        [PXDBString(4, IsKey = true, IsFixed = true)]
        [PXDBDefault(typeof(FSServiceOrder.srvOrdType))]
        public virtual string SrvOrdType { get; set; }
        public abstract class srvOrdType : PX.Data.BQL.BqlString.Field<srvOrdType> { }

        [PXDBString(15, IsKey = true, IsUnicode = true)]
        [PXDBDefault(typeof(FSServiceOrder.refNbr))]
        [PXParent(typeof(Select<FSServiceOrder, Where<FSServiceOrder.srvOrdType, Equal<Current<FSSODet.srvOrdType>>,
            And<FSServiceOrder.refNbr, Equal<Current<FSSODet.refNbr>>>>>))]
        [PXUIField(DisplayName = "Service Order Nbr.")]
        public virtual string RefNbr { get; set; }
        public abstract class refNbr : PX.Data.BQL.BqlString.Field<refNbr> { }

        [PXDBInt(IsKey = true)]
        [PXLineNbr(typeof(FSServiceOrder.lineCntr))]
        [PXUIField(DisplayName = "Line Nbr.")]
        public virtual int? LineNbr { get; set; }
        public abstract class lineNbr : PX.Data.BQL.BqlInt.Field<lineNbr> { }

        /// <summary>The order's type.</summary>
        [PXDBString(4, IsFixed = true)]
        [PXDBDefault(typeof(FSServiceOrder.srvOrdType))]
        public virtual string TranType { get; set; }
        public abstract class tranType : PX.Data.BQL.BqlString.Field<tranType> { }

        [PXDBDate]
        [PXDefault(typeof(FSServiceOrder.orderDate))]
        [PXUIField(DisplayName = "Date")]
        public virtual DateTime? OrderDate { get; set; }
        public abstract class orderDate : PX.Data.BQL.BqlDateTime.Field<orderDate> { }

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
        [PXUIField(DisplayName = "Estimated Quantity")]
        public virtual decimal? EstimatedQty { get; set; }
        public abstract class estimatedQty : PX.Data.BQL.BqlDecimal.Field<estimatedQty> { }

        /// <summary>The same value as EstimatedQty.</summary>
        [PXDecimal(6)]
        [PXUIField(DisplayName = "Quantity")]
        public virtual decimal? Qty { get => EstimatedQty; set => EstimatedQty = value; }
        public abstract class qty : PX.Data.BQL.BqlDecimal.Field<qty> { }

        [PXDBString(10, IsUnicode = true)]
        [PXUIField(DisplayName = "Discount Code")]
        public virtual string DiscountID { get; set; }
        public abstract class discountID : PX.Data.BQL.BqlString.Field<discountID> { }

        [PXDBBool]
        [PXDefault(false)]
        [PXUIField(DisplayName = "Manual Price")]
        public virtual bool? ManualPrice { get; set; }
        public abstract class manualPrice : PX.Data.BQL.BqlBool.Field<manualPrice> { }

        /// <summary>Defaulted by ServiceOrderEntry (ARSalesPriceMaint.FindSalesPrice).</summary>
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

    /// <summary>Values of FSServiceOrder.SrvOrdType.</summary>
    internal static class FSOrderType
    {
        public const string Service = "SRV";
    }
}
