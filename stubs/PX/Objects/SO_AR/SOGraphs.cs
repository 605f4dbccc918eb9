// Stand-in of the host ERP framework (plain, in memory), written from this package's calls: the sales order screen, the sales invoice screen.
using System;
using System.Collections;
using System.Collections.Generic;
using PX.Data;
using PX.Objects.AR;
using PX.Objects.Common;
using PX.Objects.Common.Discount;
using PX.Objects.IN;

namespace PX.Objects.SO
{
    /// <summary>
    /// The sales order screen: an order and its lines (numbered per order), prices defaulted through
    /// ARSalesPriceMaint.FindSalesPrice, Recalculate Prices, numbering per order type ("SO000001"...) at the first save.
    /// </summary>
    public class SOOrderEntry : PXGraph<SOOrderEntry>
    {
        public PXSave<SOOrder> Save;
        public PXCancel<SOOrder> Cancel;

        public PXSelect<SOOrder> Document;

        public PXSelect<SOLine, Where<SOLine.orderType, Equal<Current<SOOrder.orderType>>, And<SOLine.orderNbr, Equal<Current<SOOrder.orderNbr>>>>> Transactions;

        /// <summary>Options of Recalculate Prices (set them, then press the action).</summary>
        public PXFilter<RecalcDiscountsParamFilter> recalcdiscountsfilter;

        public PXAction<SOOrder> recalculateDiscountsAction;

        /// <summary>Recalculates the lines in scope of <c>recalcdiscountsfilter</c>, then saves the order.</summary>
        [PXUIField(DisplayName = "Recalculate Prices")]
        [PXButton]
        public virtual IEnumerable RecalculateDiscountsAction(PXAdapter adapter)
        {
            RecalculateDiscountsProc(true);
            Save.Press();
            return adapter.Get();
        }

        /// <summary>
        /// For the lines in scope (the current line for "LNE", all for "ALL"): re-defaults the unit price when
        /// RecalcUnitPrices is set, and runs RecalculateDiscounts when RecalcDiscounts is set.
        /// </summary>
        public virtual void RecalculateDiscountsProc(bool redirect)
        {
            PXOverrideChain.Invoke(this, nameof(RecalculateDiscountsProc), new[] { typeof(bool) }, new object[] { redirect }, a =>
            {
                RecalcDiscountsParamFilter filter = recalcdiscountsfilter.Current;
                List<SOLine> lines = new List<SOLine>();
                if (filter.RecalcTarget == RecalcDiscountsParamFilter.CurrentLine)
                {
                    if (Transactions.Current != null) lines.Add(Transactions.Current);
                }
                else
                {
                    foreach (SOLine line in Transactions.Select()) lines.Add(line);
                }
                foreach (SOLine line in lines)
                {
                    if (filter.RecalcUnitPrices == true && line.ManualPrice != true)
                        Transactions.Cache.SetDefaultExt<SOLine.curyUnitPrice>(line);
                    if (filter.RecalcDiscounts == true)
                        RecalculateDiscounts(Transactions.Cache, line);
                    Transactions.Cache.Update(line);
                }
                return null;
            });
        }

        private bool applyingDiscountCode;
        private string discountCodeToApply;

        /// <summary>
        /// The discount engine for one line: applies the discount code chosen on the line (this stand-in keeps
        /// no discount rules, so a line keeps its code unless one was just chosen).
        /// </summary>
        public virtual void RecalculateDiscounts(PXCache sender, SOLine line)
        {
            PXOverrideChain.Invoke(this, nameof(RecalculateDiscounts), new[] { typeof(PXCache), typeof(SOLine) }, new object[] { sender, line }, a =>
            {
                SOLine row = (SOLine)a[1];
                if (applyingDiscountCode) row.DiscountID = discountCodeToApply;
                return null;
            });
        }

        /// <summary>A discount code typed on a line is applied by the discount engine (RecalculateDiscounts).</summary>
        protected virtual void SOLine_DiscountID_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
        {
            SOLine line = (SOLine)e.Row;
            discountCodeToApply = line.DiscountID;
            line.DiscountID = (string)e.OldValue;
            applyingDiscountCode = true;
            try
            {
                RecalculateDiscounts(sender, line);
            }
            finally
            {
                applyingDiscountCode = false;
                discountCodeToApply = null;
            }
        }

        protected virtual void SOOrder_OrderNbr_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            e.NewValue = DocumentNumbering.NewTemporaryNumber();
        }

        protected virtual void SOOrder_OrderDate_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            e.NewValue = Accessinfo.BusinessDate;
        }

        protected virtual void SOOrder_RequestDate_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            e.NewValue = ((SOOrder)e.Row).OrderDate;
        }

        protected virtual void SOOrder_ShipDate_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            e.NewValue = ((SOOrder)e.Row).RequestDate;
        }

        protected virtual void SOOrder_CuryID_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            e.NewValue = ARSalesPriceMaint.BaseCurrency(this);
        }

        protected virtual void SOOrder_CustomerLocationID_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            e.NewValue = ARSalesPriceMaint.CustomerDefaultLocation(this, ((SOOrder)e.Row).CustomerID);
        }

        protected virtual void SOOrder_CustomerID_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
        {
            sender.SetDefaultExt<SOOrder.customerLocationID>(e.Row);
        }

        /// <summary>Gives a new order its number (per order type) at its first save.</summary>
        protected virtual void SOOrder_RowPersisting(PXCache sender, PXRowPersistingEventArgs e)
        {
            SOOrder order = (SOOrder)e.Row;
            if (e.Operation == PXDBOperation.Insert && DocumentNumbering.IsTemporary(order.OrderNbr))
            {
                List<string> used = new List<string>();
                foreach (SOOrder other in PXSelect<SOOrder, Where<SOOrder.orderType, Equal<Required<SOOrder.orderType>>>>.Select(DocumentNumbering.StoredRowsReader(), order.OrderType))
                    used.Add(other.OrderNbr);
                order.OrderNbr = DocumentNumbering.Next(order.OrderType, used);
            }
        }

        /// <summary>The line's price: FindSalesPrice for a line that is not ManualPrice (0 when no price); a manual price stays.</summary>
        protected virtual void SOLine_CuryUnitPrice_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            SOLine line = e.Row as SOLine;
            if (line == null) return;
            SOOrder order = Document.Current;
            e.NewValue = ARSalesPriceMaint.DefaultUnitPrice(sender, line.ManualPrice, line.CuryUnitPrice, order?.CustomerID ?? line.CustomerID,
                line.InventoryID, line.SiteID, order?.CuryID, line.OrderQty, line.UOM, order?.OrderDate);
        }

        protected virtual void SOLine_UOM_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e)
        {
            e.NewValue = InventoryItem.BaseUnitOf(this, ((SOLine)e.Row).InventoryID);
        }

        protected virtual void SOLine_InventoryID_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e)
        {
            SOLine line = (SOLine)e.Row;
            sender.SetValue<SOLine.uOM>(line, InventoryItem.BaseUnitOf(this, line.InventoryID));
            RedefaultPrice(sender, line);
        }

        protected virtual void SOLine_OrderQty_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e) => RedefaultPrice(sender, (SOLine)e.Row);

        protected virtual void SOLine_Qty_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e) => RedefaultPrice(sender, (SOLine)e.Row);

        protected virtual void SOLine_UOM_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e) => RedefaultPrice(sender, (SOLine)e.Row);

        private static void RedefaultPrice(PXCache sender, SOLine line)
        {
            if (line.ManualPrice != true) sender.SetDefaultExt<SOLine.curyUnitPrice>(line);
        }

        protected virtual void SOLine_CuryUnitPrice_FieldUpdated(PXCache sender, PXFieldUpdatedEventArgs e) => SetAmounts((SOLine)e.Row);

        protected virtual void SOLine_RowInserted(PXCache sender, PXRowInsertedEventArgs e)
        {
            SetAmounts((SOLine)e.Row);
            UpdateTotal();
        }

        protected virtual void SOLine_RowUpdated(PXCache sender, PXRowUpdatedEventArgs e)
        {
            SetAmounts((SOLine)e.Row);
            UpdateTotal();
        }

        protected virtual void SOLine_RowDeleted(PXCache sender, PXRowDeletedEventArgs e) => UpdateTotal();

        private static void SetAmounts(SOLine line)
        {
            line.UnitPrice = line.CuryUnitPrice;
            line.CuryExtPrice = (line.OrderQty ?? 0m) * (line.CuryUnitPrice ?? 0m);
        }

        private void UpdateTotal()
        {
            SOOrder order = Document.Current;
            if (order == null) return;
            decimal total = 0m;
            foreach (SOLine line in Transactions.Select()) total += line.CuryExtPrice ?? 0m;
            if (order.CuryOrderTotal != total)
            {
                order.CuryOrderTotal = total;
                Document.Update(order);
            }
        }
    }

    /// <summary>
    /// The sales invoice screen: a receivables invoice screen that also invoices saved sales orders
    /// (<see cref="InvoiceOrder(SOOrder)"/>). The extensions of the receivables invoice screen apply here too; where an
    /// extension of this screen declares a view or action of the same name, this screen uses that one (extensions of a
    /// base screen are created first, so the derived screen's member is the one left under the name).
    /// </summary>
    public class SOInvoiceEntry : ARInvoiceEntry
    {
        /// <summary>
        /// Invoices a saved sales order: inserts a new invoice for the order's customer and one line per order
        /// line, each carrying the order line's price, with SOOrderNbr/SOOrderLineNbr set before it is inserted.
        /// The invoice becomes the current document (unsaved; press Save).
        /// </summary>
        public virtual ARInvoice InvoiceOrder(SOOrder order)
        {
            ARInvoice doc = Document.Insert(new ARInvoice
            {
                DocType = ARDocType.Invoice,
                CustomerID = order.CustomerID,
                CustomerLocationID = order.CustomerLocationID,
                CuryID = order.CuryID,
                DocDesc = order.OrderDesc
            });
            Document.Current = doc;

            foreach (SOLine line in PXSelect<SOLine, Where<SOLine.orderType, Equal<Required<SOLine.orderType>>, And<SOLine.orderNbr, Equal<Required<SOLine.orderNbr>>>>,
                OrderBy<Asc<SOLine.lineNbr>>>.Select(this, order.OrderType, order.OrderNbr))
            {
                ARTran tran = new ARTran
                {
                    SOOrderType = line.OrderType,
                    SOOrderNbr = line.OrderNbr,
                    SOOrderLineNbr = line.LineNbr,
                    BranchID = line.BranchID,
                    InventoryID = line.InventoryID,
                    SiteID = line.SiteID,
                    UOM = line.UOM,
                    Qty = line.OrderQty,
                    CuryUnitPrice = line.CuryUnitPrice ?? 0m,
                    UnitPrice = line.UnitPrice,
                    CuryExtPrice = line.CuryExtPrice,
                    ManualPrice = line.ManualPrice,
                    DiscountID = line.DiscountID
                };
                Transactions.Insert(tran);
            }
            return doc;
        }

        /// <summary>Invoices the saved sales order of that type and number (see <see cref="InvoiceOrder(SOOrder)"/>).</summary>
        public virtual ARInvoice InvoiceOrder(string orderType, string orderNbr)
        {
            SOOrder order = PXSelect<SOOrder, Where<SOOrder.orderType, Equal<Required<SOOrder.orderType>>, And<SOOrder.orderNbr, Equal<Required<SOOrder.orderNbr>>>>>
                .Select(this, orderType, orderNbr);
            if (order == null) throw new PXException("Sales order " + orderType + " " + orderNbr + " is not found.");
            return InvoiceOrder(order);
        }
    }
}
