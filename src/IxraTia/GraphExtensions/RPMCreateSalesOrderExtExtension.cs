/*
 * Extends quote-to-order and quote-to-invoice creation on QuoteMaint so that RPM pricing data
 * follows each quote line when prices are not recalculated. The overrides that take a base
 * delegate store the filter's RecalculatePrices flag in the PXContext slot "RPMRecalculatePrice"
 * for the duration of the base call. The overrides that take an Action register a RowInserting
 * handler on every new SOOrderEntry or ARInvoiceEntry graph. When the slot reads false, that
 * handler marks each inserted line as manually priced, copies the RPM fields from the current
 * CROpportunityProducts row and clones that quote line's RPMLineAdjustment rows under the new
 * line.
 */
using PX.Common;
using PX.Data;
using PX.Objects.CR;
using PX.Objects.SO;
using PX.Objects.AR;
using IxraTia.DACs;
using System;
using CRCreateSalesOrder = PX.Objects.CR.Extensions.CRCreateSalesOrder;
using CRCreateInvoice = PX.Objects.CR.Extensions.CRCreateInvoice;
using PX.Objects.IN;
using PX.Objects.AR.CCPaymentProcessing.Helpers;
using CurrencyInfo = PX.Objects.CM.CurrencyInfo;
using PX.Objects.GL;

namespace IxraTia.GraphExtensions
{
    public class RPMCreateSalesOrderExtExtension : PXGraphExtension<QuoteMaint.CRCreateSalesOrderExt, QuoteMaint.CRCreateInvoiceExt, QuoteMaint>
    {
        /// <summary>
        /// Returns true unconditionally, so the extension is active regardless of enabled features.
        /// </summary>
        public static bool IsActive() => true;

        [PXOverride]
        public virtual void DoCreateInvoice(
            ARInvoiceEntry docgraph,
            CRCreateInvoice.Document masterEntity,
            CRCreateInvoice.CreateInvoicesFilter filter,
            DoCreateInvoiceDelegate baseMethod)
        {
            // Stores the flag only when no value is present yet, so a value placed in the slot
            // earlier is kept for this call. RecalculatePrices must have a value, because reading
            // .Value on a null bool? throws.
            if (!PXContext.GetSlot<bool?>("RPMRecalculatePrice").HasValue)
            {
                PXContext.SetSlot<bool>("RPMRecalculatePrice", filter.RecalculatePrices.Value);
            }
            // The line-level RowInserting handlers read the slot while the base method creates
            // lines, so the slot must be set before this call.
            baseMethod(docgraph, masterEntity, filter);
            // Clears the slot after the base call, so later document creation does not see a stale
            // flag. This happens even when the value had been set before this method ran.
            PXContext.ClearSlot("RPMRecalculatePrice");
        }

        public delegate void DoCreateInvoiceDelegate(
            ARInvoiceEntry docgraph,
            CRCreateInvoice.Document masterEntity,
            CRCreateInvoice.CreateInvoicesFilter filter);

        [PXOverride]
        public virtual void DoCreateInvoice(System.Action del)
        {
            // The handler runs for each ARInvoiceEntry graph created after registration, which
            // includes the invoice graph built inside del().
            PXGraph.InstanceCreated.AddHandler<ARInvoiceEntry>(g =>
            {
                g.RowInserting.AddHandler<ARTran>((cache, args) => 
                {
                    var recalculatePrice = PXContext.GetSlot<bool?>("RPMRecalculatePrice");

                    // Acts only when the slot holds false. A missing slot (null) or true leaves
                    // the inserted line to normal pricing. For example, when RecalculatePrices is
                    // unchecked the slot is false, so each ARTran gets manualPrice = true and the
                    // quote line's RPM values.
                    if (recalculatePrice != null && recalculatePrice == false)
                    {
                        ARTran row = (ARTran)args.Row;
                        // Setting manualPrice stops the invoice graph from repricing the line, so
                        // the copied RPM unit price survives.
                        cache.SetValue<ARTran.manualPrice>(row, true);
                        // Relies on PXResult<CROpportunityProducts>.Current being the quote line
                        // whose copy is being inserted at this moment.
                        CROpportunityProducts origLine = PXResult<CROpportunityProducts>.Current;
                        CopyRPMFieldsInvoice(cache, row, origLine);
                    }
                });
            });
            del();
        }

        [PXOverride]
        public virtual void DoCreateSalesOrder(SOOrderEntry docgraph, CRCreateSalesOrder.Document masterEntity, CRCreateSalesOrder.CreateSalesOrderFilter filter, DoCreateSalesOrderDelegate baseMethod)
        {
                // Same rule as the invoice path: the first stored value wins, and
                // RecalculatePrices must not be null.
                if (!PXContext.GetSlot<bool?>("RPMRecalculatePrice").HasValue)
                {
                    PXContext.SetSlot<bool>("RPMRecalculatePrice", filter.RecalculatePrices.Value);
                }
            baseMethod(docgraph, masterEntity, filter);
            PXContext.ClearSlot("RPMRecalculatePrice");
        }

        public delegate void DoCreateSalesOrderDelegate(
            SOOrderEntry docgraph, 
            CRCreateSalesOrder.Document masterEntity,
            CRCreateSalesOrder.CreateSalesOrderFilter filter);

        [PXOverride]
        public virtual void DoCreateSalesOrder(System.Action del)
        {
            // Mirrors the invoice path for SOOrderEntry graphs and SOLine rows.
            PXGraph.InstanceCreated.AddHandler<SOOrderEntry>(g =>
            {
                g.RowInserting.AddHandler<SOLine>((cache, args) =>
                {
                    var recalculatePrice = PXContext.GetSlot<bool?>("RPMRecalculatePrice");

                    if (recalculatePrice != null && recalculatePrice == false)
                    {
                        SOLine row = (SOLine)args.Row;
                        cache.SetValue<SOLine.manualPrice>(row, true);
                        CROpportunityProducts origLine = PXResult<CROpportunityProducts>.Current;
                        CopyRPMFieldsSalesOrder(cache, row, origLine);
                    }
                });
            });
            del();
        }

        /// <summary>
        /// Copies the RPM extension values with SetValueExt, so field events on the new line fire
        /// for each value. Then it clones every adjustment stored against the quote number and the
        /// original line number. This requires Base.Quote.Current to be set.
        /// </summary>
        private void CopyRPMFieldsInvoice(PXCache cache, ARTran newARTran, CROpportunityProducts originalLine)
        {
            RPMCROpportunityProductsExtensions ext = originalLine.GetExtension<RPMCROpportunityProductsExtensions>();
            cache.SetValueExt<RPMARTranExtension.usrRPMModifiedUnitPrice>(newARTran, ext.UsrRPMModifiedUnitPrice);
            cache.SetValueExt<RPMARTranExtension.usrRPMCustomerPriceClassID>(newARTran, ext.UsrRPMCustomerPriceClassID);
            cache.SetValueExt<RPMARTranExtension.usrRPMDiagnosticsID>(newARTran, ext.UsrRPMDiagnosticsID);
            cache.SetValueExt<RPMARTranExtension.usrRPMIsPriceFound>(newARTran, ext.UsrRPMIsPriceFound);
            cache.SetValueExt<RPMARTranExtension.usrRPMUnitPriceMarginCalculation>(newARTran, ext.UsrRPMUnitPriceMarginCalculation);
            cache.SetValueExt<RPMARTranExtension.usrRPMMarginPercent>(newARTran, ext.UsrRPMMarginPercent);
            cache.SetValueExt<RPMARTranExtension.usrRPMItemCost>(newARTran, ext.UsrRPMItemCost);
            // Marks the cache as changed so the copied values are treated as pending changes to
            // save.
            cache.IsDirty = true;

            PXResultset<RPMLineAdjustment> linesResult = PXSelect<RPMLineAdjustment,
                Where<RPMLineAdjustment.refNbr, Equal<Required<CRQuote.quoteNbr>>,
                And<RPMLineAdjustment.lineNbr,
                    Equal<Required<CROpportunityProducts.lineNbr>>>>>.Select(this.Base, this.Base.Quote.Current.QuoteNbr, originalLine.LineNbr);
            // Each matching adjustment produces one new row, so a quote line with two adjustments
            // gives two adjustment rows under the new line; with none, only the RPM fields are
            // copied.
            foreach (PXResult<RPMLineAdjustment> line in linesResult)
            {
                RPMLineAdjustment lineAdj = (RPMLineAdjustment)line;
                CopyAdjustmentLinesInvoice(cache, lineAdj, newARTran);
            }
        }

        /// <summary>
        /// Same steps as CopyRPMFieldsInvoice, but the values go to the SOLine extension fields and
        /// the adjustments go to the order graph.
        /// </summary>
        private void CopyRPMFieldsSalesOrder(PXCache cache, SOLine newSOLine, CROpportunityProducts originalLine)
        {
            RPMCROpportunityProductsExtensions ext = originalLine.GetExtension<RPMCROpportunityProductsExtensions>();
            cache.SetValueExt<RPMSOLineExtension.usrRPMModifiedUnitPrice>(newSOLine, ext.UsrRPMModifiedUnitPrice);
            cache.SetValueExt<RPMSOLineExtension.usrRPMCustomerPriceClassID>(newSOLine, ext.UsrRPMCustomerPriceClassID);
            cache.SetValueExt<RPMSOLineExtension.usrRPMDiagnosticsID>(newSOLine, ext.UsrRPMDiagnosticsID);
            cache.SetValueExt<RPMSOLineExtension.usrRPMIsPriceFound>(newSOLine, ext.UsrRPMIsPriceFound);
            cache.SetValueExt<RPMSOLineExtension.usrRPMUnitPriceMarginCalculation>(newSOLine, ext.UsrRPMUnitPriceMarginCalculation);
            cache.SetValueExt<RPMSOLineExtension.usrRPMMarginPercent>(newSOLine, ext.UsrRPMMarginPercent);
            cache.SetValueExt<RPMSOLineExtension.usrRPMItemCost>(newSOLine, ext.UsrRPMItemCost);
            cache.IsDirty = true;

            PXResultset<RPMLineAdjustment> linesResult = PXSelect<RPMLineAdjustment,
                Where<RPMLineAdjustment.refNbr, Equal<Required<CRQuote.quoteNbr>>,
                And<RPMLineAdjustment.lineNbr,
                    Equal<Required<CROpportunityProducts.lineNbr>>>>>.Select(this.Base, this.Base.Quote.Current.QuoteNbr, originalLine.LineNbr);
            foreach (PXResult<RPMLineAdjustment> line in linesResult)
            {
                RPMLineAdjustment lineAdj = (RPMLineAdjustment)line;
                CopyAdjustmentLinesSalesOrder(cache, lineAdj, newSOLine);
            }
        }

        /// <summary>
        /// The copy takes LineNbr, RefNbr and TranType from the new invoice line.
        /// OriginalAdjustmentAmount starts equal to the copied amount.
        /// </summary>
        private void CopyAdjustmentLinesInvoice(PXCache cache, RPMLineAdjustment adjustmentLine, ARTran newARTran)
        {
            // Uses the graph that owns the line cache, meaning the invoice graph being built, not
            // the quote graph, so the new rows land in that document.
            PXGraph thisGraph = cache.Graph;
            RPMARInvoiceEntryExtension ext = thisGraph.GetExtension<RPMARInvoiceEntryExtension>();
            // Inserts an empty row first and fills it afterwards, so the values pass through the
            // Update call below.
            RPMLineAdjustment lineAdjustment = ext.RPMLineAdjustments.Insert();
            lineAdjustment.AdjustmentAmount = adjustmentLine.AdjustmentAmount;
            lineAdjustment.OriginalAdjustmentAmount = adjustmentLine.AdjustmentAmount;
            lineAdjustment.AffectsMargin = adjustmentLine.AffectsMargin;
            lineAdjustment.CreditGLAccountID = adjustmentLine.CreditGLAccountID;
            lineAdjustment.CreditSubaccount = adjustmentLine.CreditSubaccount;
            lineAdjustment.DebitGLAccountID = adjustmentLine.DebitGLAccountID;
            lineAdjustment.DebitSubaccount = adjustmentLine.DebitSubaccount;
            lineAdjustment.IsEditable = adjustmentLine.IsEditable;
            lineAdjustment.LineNbr = newARTran.LineNbr;
            lineAdjustment.ModifyUnitPrice = adjustmentLine.ModifyUnitPrice;
            lineAdjustment.Name = adjustmentLine.Name;
            lineAdjustment.RefNbr = newARTran.RefNbr;
            lineAdjustment.TranType = newARTran.TranType;
            lineAdjustment.TrackAdjustments = adjustmentLine.TrackAdjustments;
            ext.RPMLineAdjustments.Update(lineAdjustment);
            // Links the adjustment to the new ARTran as its parent in the cache, so the framework
            // treats it as a child of that line.
            PXParentAttribute.SetParent(ext.RPMLineAdjustments.Cache, lineAdjustment, typeof(ARTran), newARTran);
        }

        /// <summary>
        /// LineNbr here comes from the new SOLine. RefNbr and TranType take the order number and
        /// order type.
        /// </summary>
        private void CopyAdjustmentLinesSalesOrder(PXCache cache, RPMLineAdjustment adjustmentLine, SOLine newSOLine)
        {
            PXGraph thisGraph = cache.Graph;
            RPMSOOrderEntryExtension ext = thisGraph.GetExtension<RPMSOOrderEntryExtension>();
            RPMLineAdjustment lineAdjustment = ext.RPMLineAdjustments.Insert();
            lineAdjustment.AdjustmentAmount = adjustmentLine.AdjustmentAmount;
            lineAdjustment.OriginalAdjustmentAmount = adjustmentLine.AdjustmentAmount;
            lineAdjustment.AffectsMargin = adjustmentLine.AffectsMargin;
            lineAdjustment.CreditGLAccountID = adjustmentLine.CreditGLAccountID;
            lineAdjustment.CreditSubaccount = adjustmentLine.CreditSubaccount;
            lineAdjustment.DebitGLAccountID = adjustmentLine.DebitGLAccountID;
            lineAdjustment.DebitSubaccount = adjustmentLine.DebitSubaccount;
            lineAdjustment.IsEditable = adjustmentLine.IsEditable;
            lineAdjustment.LineNbr = newSOLine.LineNbr;
            lineAdjustment.ModifyUnitPrice = adjustmentLine.ModifyUnitPrice;
            lineAdjustment.Name = adjustmentLine.Name;
            // The order number fills RefNbr and the order type fills TranType, so adjustments on
            // orders and on invoices share one key shape.
            lineAdjustment.RefNbr = newSOLine.OrderNbr;
            lineAdjustment.TranType = newSOLine.OrderType;
            lineAdjustment.TrackAdjustments = adjustmentLine.TrackAdjustments;
            ext.RPMLineAdjustments.Update(lineAdjustment);
            // Links the adjustment to the new SOLine as its parent in the order graph's cache.
            PXParentAttribute.SetParent(ext.RPMLineAdjustments.Cache, lineAdjustment, typeof(SOLine), newSOLine);
        }
    }
}
