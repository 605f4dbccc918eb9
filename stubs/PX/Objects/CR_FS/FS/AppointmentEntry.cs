// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: the appointment screen.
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
    /// Appointments of a service order and their lines. A line's unit price is defaulted through
    /// ARSalesPriceMaint.FindSalesPrice, again when its item, quantity or unit changes; the appointment is numbered at save.
    /// </summary>
    public class AppointmentEntry : PXGraph<AppointmentEntry>
    {
        public PXSave<FSAppointment> Save;
        public PXCancel<FSAppointment> Cancel;

        public PXSelect<FSAppointment> AppointmentRecords;

        public PXSelect<FSAppointmentDet, Where<FSAppointmentDet.srvOrdType, Equal<Current<FSAppointment.srvOrdType>>,
            And<FSAppointmentDet.refNbr, Equal<Current<FSAppointment.refNbr>>>>, OrderBy<Asc<FSAppointmentDet.lineNbr>>> AppointmentDetails;

        /// <summary>The appointment's service order.</summary>
        public PXSelect<FSServiceOrder, Where<FSServiceOrder.srvOrdType, Equal<Current<FSAppointment.srvOrdType>>,
            And<FSServiceOrder.refNbr, Equal<Current<FSAppointment.sORefNbr>>>>> ServiceOrderRelated;

        /// <summary>Makes the appointment's service order the Current of ServiceOrderRelated.</summary>
        private void SelectServiceOrderRelated()
        {
            ServiceOrderRelated.Current = ServiceOrderRelated.Select();
        }

        protected virtual void FSAppointment_RefNbr_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            e.NewValue = DocumentNumbering.NewTemporaryNumber();
        }

        /// <summary>Gives a new appointment its number ("AP000001"...) at its first save.</summary>
        protected virtual void FSAppointment_RowPersisting(PXCache sender, PXRowPersistingEventArgs e)
        {
            FSAppointment appointment = (FSAppointment)e.Row;
            if (e.Operation == PXDBOperation.Insert && DocumentNumbering.IsTemporary(appointment.RefNbr))
            {
                List<string> used = new List<string>();
                foreach (FSAppointment other in PXSelect<FSAppointment>.Select(DocumentNumbering.StoredRowsReader())) used.Add(other.RefNbr);
                appointment.RefNbr = DocumentNumbering.Next("AP", used);
            }
        }

        protected virtual void FSAppointment_CustomerID_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            FSAppointment appointment = (FSAppointment)e.Row;
            FSServiceOrder order = PXSelect<FSServiceOrder, Where<FSServiceOrder.srvOrdType, Equal<Required<FSServiceOrder.srvOrdType>>,
                And<FSServiceOrder.refNbr, Equal<Required<FSServiceOrder.refNbr>>>>>.Select(this, appointment.SrvOrdType, appointment.SORefNbr);
            e.NewValue = order?.CustomerID;
        }

        protected virtual void FSAppointment_CuryID_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            FSAppointment appointment = (FSAppointment)e.Row;
            FSServiceOrder order = PXSelect<FSServiceOrder, Where<FSServiceOrder.srvOrdType, Equal<Required<FSServiceOrder.srvOrdType>>,
                And<FSServiceOrder.refNbr, Equal<Required<FSServiceOrder.refNbr>>>>>.Select(this, appointment.SrvOrdType, appointment.SORefNbr);
            e.NewValue = order?.CuryID;
        }

        protected virtual void FSAppointment_SORefNbr_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
        {
            sender.SetDefaultExt<FSAppointment.customerID>(e.Row);
            sender.SetDefaultExt<FSAppointment.curyID>(e.Row);
        }

        protected virtual void FSAppointmentDet_CuryUnitPrice_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            FSAppointmentDet line = e.Row as FSAppointmentDet;
            FSAppointment appointment = AppointmentRecords.Current;
            if (line == null || appointment == null) return;
            e.NewValue = ARSalesPriceMaint.DefaultUnitPrice(sender, line.ManualPrice, line.CuryUnitPrice, appointment.CustomerID,
                line.InventoryID, line.SiteID, appointment.CuryID, line.EstimatedQty, line.UOM, appointment.ScheduledDateTimeBegin);
        }

        protected virtual void FSAppointmentDet_UOM_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            FSAppointmentDet line = e.Row as FSAppointmentDet;
            if (line != null) e.NewValue = InventoryItem.BaseUnitOf(this, line.InventoryID);
        }

        protected virtual void FSAppointmentDet_InventoryID_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
        {
            FSAppointmentDet line = (FSAppointmentDet)e.Row;
            line.UOM = InventoryItem.BaseUnitOf(this, line.InventoryID) ?? line.UOM;
            sender.SetDefaultExt<FSAppointmentDet.curyUnitPrice>(line);
        }

        protected virtual void FSAppointmentDet_EstimatedQty_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
        {
            sender.SetDefaultExt<FSAppointmentDet.curyUnitPrice>(e.Row);
        }

        protected virtual void FSAppointmentDet_Qty_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
        {
            sender.SetDefaultExt<FSAppointmentDet.curyUnitPrice>(e.Row);
        }

        protected virtual void FSAppointmentDet_UOM_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
        {
            sender.SetDefaultExt<FSAppointmentDet.curyUnitPrice>(e.Row);
        }

        /// <summary>The host's discount handling of a changed discount code: nothing to do in this stand-in.</summary>
        protected virtual void FSAppointmentDet_DiscountID_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
        {
        }

        /// <summary>A new line: its base unit price, and the appointment's service order made current (its location is read).</summary>
        protected virtual void FSAppointmentDet_RowInserting(PXCache sender, PXRowInsertingEventArgs e)
        {
            FSAppointmentDet line = (FSAppointmentDet)e.Row;
            line.UnitPrice = line.CuryUnitPrice;
            SelectServiceOrderRelated();
        }

        protected virtual void FSAppointmentDet_CuryUnitPrice_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
        {
            FSAppointmentDet line = (FSAppointmentDet)e.Row;
            line.UnitPrice = line.CuryUnitPrice;
        }
    }
}
