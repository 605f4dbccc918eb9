// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: the service order screen.
using System;
using System.Collections.Generic;
using PX.Data;
using PX.Objects.AR;
using PX.Objects.Common;
using PX.Objects.IN;
using PX.Objects.CR;

namespace PX.Objects.FS
{
    /// <summary>
    /// Service orders and their lines. A line's unit price is defaulted through ARSalesPriceMaint.FindSalesPrice, again when
    /// its item, quantity or unit changes; the order is numbered at save.
    /// </summary>
    public class ServiceOrderEntry : PXGraph<ServiceOrderEntry>
    {
        public PXSave<FSServiceOrder> Save;
        public PXCancel<FSServiceOrder> Cancel;

        public PXSelect<FSServiceOrder> ServiceOrderRecords;

        public PXSelect<FSServiceOrder, Where<FSServiceOrder.srvOrdType, Equal<Current<FSServiceOrder.srvOrdType>>,
            And<FSServiceOrder.refNbr, Equal<Current<FSServiceOrder.refNbr>>>>> CurrentServiceOrder;

        public PXSelect<FSSODet, Where<FSSODet.srvOrdType, Equal<Current<FSServiceOrder.srvOrdType>>,
            And<FSSODet.refNbr, Equal<Current<FSServiceOrder.refNbr>>>>, OrderBy<Asc<FSSODet.lineNbr>>> ServiceOrderDetails;

        protected virtual void FSServiceOrder_RefNbr_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            e.NewValue = DocumentNumbering.NewTemporaryNumber();
        }

        /// <summary>Gives a new order its number ("SV000001"...) at its first save.</summary>
        protected virtual void FSServiceOrder_RowPersisting(PXCache sender, PXRowPersistingEventArgs e)
        {
            FSServiceOrder order = (FSServiceOrder)e.Row;
            // The new number here is the next free one after the prefix among the stored orders,
            // unlike the real screen, which takes it from the numbering sequence of the order's
            // service order type.
            if (e.Operation == PXDBOperation.Insert && DocumentNumbering.IsTemporary(order.RefNbr))
            {
                List<string> used = new List<string>();
                foreach (FSServiceOrder other in PXSelect<FSServiceOrder>.Select(DocumentNumbering.StoredRowsReader())) used.Add(other.RefNbr);
                order.RefNbr = DocumentNumbering.Next("SV", used);
            }
        }

        protected virtual void FSSODet_CuryUnitPrice_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            FSSODet line = e.Row as FSSODet;
            FSServiceOrder order = CurrentServiceOrder.Current;
            if (line == null || order == null) return;
            e.NewValue = ARSalesPriceMaint.DefaultUnitPrice(sender, line.ManualPrice, line.CuryUnitPrice, order.CustomerID,
                line.InventoryID, line.SiteID, order.CuryID, line.EstimatedQty, line.UOM, order.OrderDate);
        }

        protected virtual void FSSODet_UOM_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            FSSODet line = e.Row as FSSODet;
            if (line != null) e.NewValue = InventoryItem.BaseUnitOf(this, line.InventoryID);
        }

        protected virtual void FSSODet_InventoryID_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
        {
            FSSODet line = (FSSODet)e.Row;
            line.UOM = InventoryItem.BaseUnitOf(this, line.InventoryID) ?? line.UOM;
            sender.SetDefaultExt<FSSODet.curyUnitPrice>(line);
        }

        protected virtual void FSSODet_EstimatedQty_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
        {
            sender.SetDefaultExt<FSSODet.curyUnitPrice>(e.Row);
        }

        protected virtual void FSSODet_Qty_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
        {
            sender.SetDefaultExt<FSSODet.curyUnitPrice>(e.Row);
        }

        protected virtual void FSSODet_UOM_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
        {
            sender.SetDefaultExt<FSSODet.curyUnitPrice>(e.Row);
        }

        /// <summary>The host's discount handling of a changed discount code: nothing to do in this stand-in.</summary>
        protected virtual void FSSODet_DiscountID_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
        {
        }

        protected virtual void FSSODet_RowInserting(PXCache sender, PXRowInsertingEventArgs e)
        {
            FSSODet line = (FSSODet)e.Row;
            line.UnitPrice = line.CuryUnitPrice;
        }

        protected virtual void FSSODet_CuryUnitPrice_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
        {
            FSSODet line = (FSSODet)e.Row;
            line.UnitPrice = line.CuryUnitPrice;
        }
    }
}
