// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: appointments and their lines.
using System;
using PX.Data;

namespace PX.Objects.FS
{
    [Serializable]
    [PXCacheName("Appointment")]
    public class FSAppointment : PXBqlTable, IBqlTable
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

        /// <summary>A temporary number until the appointment is saved, then numbered (AppointmentEntry).</summary>
        [PXDBString(15, IsKey = true, IsUnicode = true)]
        [PXUIField(DisplayName = "Appointment Nbr.")]
        public virtual string RefNbr { get; set; }
        public abstract class refNbr : PX.Data.BQL.BqlString.Field<refNbr> { }

        /// <summary>The RefNbr of the appointment's service order.</summary>
        [PXDBString(15, IsUnicode = true)]
        [PXUIField(DisplayName = "Service Order Nbr.")]
        public virtual string SORefNbr { get; set; }
        public abstract class sORefNbr : PX.Data.BQL.BqlString.Field<sORefNbr> { }

        /// <summary>Defaults to the service order's customer.</summary>
        [PXDBInt]
        [PXUIField(DisplayName = "Customer")]
        public virtual int? CustomerID { get; set; }
        public abstract class customerID : PX.Data.BQL.BqlInt.Field<customerID> { }

        /// <summary>Defaults to the service order's currency.</summary>
        [PXDBString(5, IsUnicode = true)]
        [PXUIField(DisplayName = "Currency")]
        public virtual string CuryID { get; set; }
        public abstract class curyID : PX.Data.BQL.BqlString.Field<curyID> { }

        [PXDBDate(PreserveTime = true)]
        [PXDefault(typeof(AccessInfo.businessDate))]
        [PXUIField(DisplayName = "Scheduled Start")]
        public virtual DateTime? ScheduledDateTimeBegin { get; set; }
        public abstract class scheduledDateTimeBegin : PX.Data.BQL.BqlDateTime.Field<scheduledDateTimeBegin> { }

        [PXDBDate]
        [PXDefault(typeof(AccessInfo.businessDate))]
        [PXUIField(DisplayName = "Execution Date")]
        public virtual DateTime? ExecutionDate { get; set; }
        public abstract class executionDate : PX.Data.BQL.BqlDateTime.Field<executionDate> { }

        /// <summary>Counter of the appointment's lines.</summary>
        [PXDBInt]
        [PXDefault(0)]
        public virtual int? LineCntr { get; set; }
        public abstract class lineCntr : PX.Data.BQL.BqlInt.Field<lineCntr> { }
    }

    [Serializable]
    [PXCacheName("Appointment Detail")]
    public class FSAppointmentDet : PXBqlTable, IBqlTable
    {
        [PXDBString(4, IsKey = true, IsFixed = true)]
        [PXDBDefault(typeof(FSAppointment.srvOrdType))]
        public virtual string SrvOrdType { get; set; }
        public abstract class srvOrdType : PX.Data.BQL.BqlString.Field<srvOrdType> { }

        [PXDBString(15, IsKey = true, IsUnicode = true)]
        [PXDBDefault(typeof(FSAppointment.refNbr))]
        [PXParent(typeof(Select<FSAppointment, Where<FSAppointment.srvOrdType, Equal<Current<FSAppointmentDet.srvOrdType>>,
            And<FSAppointment.refNbr, Equal<Current<FSAppointmentDet.refNbr>>>>>))]
        [PXUIField(DisplayName = "Appointment Nbr.")]
        public virtual string RefNbr { get; set; }
        public abstract class refNbr : PX.Data.BQL.BqlString.Field<refNbr> { }

        [PXDBInt(IsKey = true)]
        [PXLineNbr(typeof(FSAppointment.lineCntr))]
        [PXUIField(DisplayName = "Line Nbr.")]
        public virtual int? LineNbr { get; set; }
        public abstract class lineNbr : PX.Data.BQL.BqlInt.Field<lineNbr> { }

        /// <summary>The appointment's service order type.</summary>
        [PXDBString(4, IsFixed = true)]
        [PXDBDefault(typeof(FSAppointment.srvOrdType))]
        public virtual string TranType { get; set; }
        public abstract class tranType : PX.Data.BQL.BqlString.Field<tranType> { }

        [PXDBDate(PreserveTime = true)]
        [PXDefault(typeof(FSAppointment.scheduledDateTimeBegin))]
        [PXUIField(DisplayName = "Scheduled Start")]
        public virtual DateTime? ScheduledDateTimeBegin { get; set; }
        public abstract class scheduledDateTimeBegin : PX.Data.BQL.BqlDateTime.Field<scheduledDateTimeBegin> { }

        [PXDBDate]
        [PXDefault(typeof(FSAppointment.executionDate))]
        [PXUIField(DisplayName = "Execution Date")]
        public virtual DateTime? ExecutionDate { get; set; }
        public abstract class executionDate : PX.Data.BQL.BqlDateTime.Field<executionDate> { }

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

        /// <summary>Defaulted by AppointmentEntry (ARSalesPriceMaint.FindSalesPrice).</summary>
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
}
