/*
 * Extends the service order screen with a pricing layer whose settings are looked up per current
 * branch and which acts only when those settings pass VerifyRPMPricing. Unit price defaulting is
 * wrapped so that the line, its adjustments view, the graph and the order currency sit in
 * PXContext slots while the base handler runs, and are cleared afterwards. A recalculation action
 * adds further slots and re-defaults every line. Editing an adjustment amount, or reverting to the
 * original amounts, pushes the change in amount into the line's unit prices and, for
 * margin-affecting adjustments, into its margin fields. Other handlers copy the location's price
 * class onto new lines and send a single line out for a price preview.
 */
using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Objects.AR;
using PX.Objects.CM;
using PX.Objects.CR;
using PX.Objects.EP;
using PX.Objects.IN;
using PX.Objects.CT;
using PX.Objects.SO;
using PX.Objects.TX;
using IxraTia;
using IxraTia.DACs;
using IxraTia.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PX.Common;
using PX.Data.WorkflowAPI;
using System.Xml;
using PX.Objects.SM;

namespace PX.Objects.FS
{
    public class RPMServiceOrderEntryExtension : PXGraphExtension<ServiceOrderEntry>
    {
        /// <summary>
        /// Adjustment rows for the current detail line, matched on its reference number and line
        /// number.
        /// </summary>
        public SelectFrom<RPMLineAdjustment>.Where<RPMLineAdjustment.refNbr.IsEqual<FSSODet.refNbr.FromCurrent>.And<RPMLineAdjustment.lineNbr.IsEqual<FSSODet.lineNbr.FromCurrent>>>.View RPMLineAdjustments;

        public PXFilter<RPMCustomPanel> RPMHybridPromptPanel;

        public PXAction<FSServiceOrder> RPMRecalculatePrices;
        public PXAction<FSSODet> RPMViewDiagnostics;
        public PXAction<FSSODet> RPMRevertLinePrice;
        public PXAction<FSSODet> RPMPricePreview;

        /// <summary>
        /// The slots are filled only when empty and are cleared after the base handler returns, so
        /// they hold this call's values just while its defaulting runs. The line slot and the
        /// currency slot are read from the row and the current order before the base handler is
        /// invoked.
        /// </summary>
        protected virtual void FSSODet_CuryUnitPrice_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e, PXFieldDefaulting InvokeBaseHandler)
        {
            FSSODet line = e.Row as FSSODet;
            IBqlTable documentLine = PXContext.GetSlot<IBqlTable>("RPMDocumentLine");
            if (documentLine == null) {
                PXContext.SetSlot<IBqlTable>("RPMDocumentLine", line);
            }
            var rpmLineAdjustmentsSlot = PXContext.GetSlot<object>("RPMLineAdjustmentsDataView");
            if (rpmLineAdjustmentsSlot == null) {
                PXContext.SetSlot<SelectFrom<RPMLineAdjustment>.Where<RPMLineAdjustment.refNbr.IsEqual<FSSODet.refNbr.FromCurrent>.And<RPMLineAdjustment.lineNbr.IsEqual<FSSODet.lineNbr.FromCurrent>>>.View>("RPMLineAdjustmentsDataView", RPMLineAdjustments);
            }
            var currentGraph = PXContext.GetSlot<PXGraph>("RPMCurrentGraph");
            if (currentGraph == null) {
                PXContext.SetSlot<ServiceOrderEntry>("RPMCurrentGraph", Base);
            }
            string currentCurrencyCode = PXContext.GetSlot<string>("RPMCurrencyCode");
            if (currentCurrencyCode == null) {
                PXContext.SetSlot<string>("RPMCurrencyCode", Base.CurrentServiceOrder.Current.CuryID);
            }
            // The slots must already be set here, because they are what the base handler gets to
            // see from this graph.
            InvokeBaseHandler(sender, e);
            PXContext.ClearSlot("RPMCurrencyCode");
            PXContext.ClearSlot("RPMCurrentGraph");
            PXContext.ClearSlot("RPMLineAdjustmentsDataView");
            PXContext.ClearSlot("RPMDocumentLine");
        }

        [PXUIField(DisplayName = "Recalculate Prices - RPM", Enabled = true)]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable rPMRecalculatePrices(PXAdapter adapter)
        {
            PXCache cache = Base.ServiceOrderDetails.Cache;
            FSServiceOrder order = Base.CurrentServiceOrder.Current;
            PXContext.SetSlot<string>("RPMFullResponse", string.Empty);
            // A whole-document pass is marked with a multi-line flag and an empty response text,
            // and both are cleared after the loop.
            PXContext.SetSlot<bool>("RPMRecalcWithMultiLine", true);
            // The order's lines are read in ascending line number, and the same result set is put
            // in a slot so every line's defaulting sees the whole document.
            PXResultset<FSSODet> resultSet = PXSelect<FSSODet, Where<FSSODet.srvOrdType, Equal<Required<FSServiceOrder.srvOrdType>>, And<FSSODet.refNbr, Equal<Required<FSServiceOrder.refNbr>>>>,
                OrderBy<Asc<FSSODet.lineNbr>>>.Select(Base, order.SrvOrdType, order.RefNbr);
            PXContext.SetSlot<object>("RPMFullDocument", resultSet);
            foreach (FSSODet line in resultSet)
            {
                // Forcing the unit price default once per line sends each line through the wrapped
                // defaulting handler above while the document slots are set.
                cache.SetDefaultExt<FSAppointmentDet.curyUnitPrice>(line);
            }
            PXContext.ClearSlot("RPMFullDocument");
            PXContext.ClearSlot("RPMRecalcWithMultiLine");
            PXContext.ClearSlot("RPMFullResponse");
            return adapter.Get();
        }
        /// <summary>
        /// The base handler runs first, so the row is fully set up before the price class is
        /// written onto it.
        /// </summary>
        protected void FSSODet_RowInserting(PXCache cache, PXRowInsertingEventArgs e, PXRowInserting InvokeBaseHandler)
        {
            if(InvokeBaseHandler != null)
            {
                InvokeBaseHandler(cache, e);
            }
            FSSODet line = (FSSODet)e.Row;
            RPMSetting setup = PXSelect<RPMSetting, Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(this.Base);
            // The price class is copied only when pricing is verified and the mode is customer
            // price class. The order must then have a customer and a location, since .Value is
            // read on both.
            if (setup.VerifyRPMPricing() && setup.PricingModeID == PricingModeIDAttribute.CustomerPriceClass)
            {
                int customerID = Base.CurrentServiceOrder.Current.CustomerID.Value;
                int locationId = Base.CurrentServiceOrder.Current.LocationID.Value;
                LocationExtAddress locationResult = PXSelect<LocationExtAddress,
                    Where<LocationExtAddress.locationBAccountID, Equal<Required<Customer.bAccountID>>,
                    And<Where<LocationExtAddress.locationID, Equal<Required<Location.locationID>>>>>>.Select(Base, customerID, locationId);

                // The class comes from the order's customer location, so a new line begins with
                // that location's price class.
                line.GetExtension<RPMFSSODetExtension>().UsrRPMCustomerPriceClassID = locationResult.CPriceClassID;
            }
        }

        protected void FSSODet_DiscountID_FieldUpdated(PXCache cache, PXFieldUpdatedEventArgs e, PXFieldUpdated InvokeBaseHandler)
        {
            InvokeBaseHandler(cache, e);
            FSSODet line = (FSSODet)e.Row;
            string newDiscountCode = line.DiscountID;
            // A null old value is compared as an empty string. A line whose discount stays null
            // therefore still differs from "" and is re-priced.
            string oldDiscountCode = (e.OldValue == null) ? string.Empty : e.OldValue.ToString();
            if (newDiscountCode != oldDiscountCode)
            {
                // Any change of discount code re-runs unit price defaulting for the line.
                cache.SetDefaultExt<FSSODet.curyUnitPrice>(line);
            }
        }

        protected void RPMLineAdjustment_AdjustmentAmount_FieldUpdating(PXCache cache, PXFieldUpdatingEventArgs e, PXFieldUpdating InvokeBaseHandler)
        {
            // Nothing is checked or changed when pricing does not verify; the new amount is then
            // accepted without the base handler being run.
            RPMSetting setup = PXSelect<RPMSetting, Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(this.Base);
            if(setup.VerifyRPMPricing())
            {
                InvokeBaseHandler?.Invoke(cache, e);
                // The old amount comes from the adjustment being edited.
                RPMLineAdjustment currentAdjustment = e.Row as RPMLineAdjustment;
                decimal? oldValue = currentAdjustment?.AdjustmentAmount;
                decimal? newValue = (decimal?)e.NewValue;
                // Nullable Equals treats two nulls as equal, so only a real change leads to a
                // prompt.
                if (!newValue.Equals(oldValue))
                {
                    // Clearing an amount that had a value is refused without asking: the old value
                    // is put back and the update is cancelled.
                    if(!newValue.HasValue && oldValue.HasValue)
                    {
                        e.NewValue = oldValue;
                        e.Cancel = true;
                        return;
                    }
                    var dialogResult = Base.CurrentServiceOrder.Ask("Warning", "Editing a Price Adjustment will NOT recalculate other adjustment amounts that are dependent on this one." +
                        "Also, Diagnostics will not reflect any changes you make here." +
                        "Do you want to continue?", MessageButtons.YesNo, MessageIcon.Warning);
                    // On Yes the line is flagged as manually priced before its prices are
                    // adjusted, which marks the new price as one entered by hand.
                    if (dialogResult == WebDialogResult.Yes)
                    {
                        FSSODet currentLine = Base.ServiceOrderDetails.Current;
                        PXCache FSSODetCache = Base.ServiceOrderDetails.Cache;
                        FSSODetCache.SetValueExt<FSSODet.manualPrice>(currentLine, true);
                        // This runs before the field takes the new value, so the adjustment still
                        // holds the old amount and the difference is measured from it.
                        UpdateMarginAndUnitPrice(FSSODetCache, currentAdjustment, newValue.Value);
                        FSSODetCache.Update(currentLine);
                    } else if (dialogResult == WebDialogResult.No)
                    {
                        // On No the old amount is restored and the update is cancelled, leaving
                        // the line unchanged.
                        e.NewValue = oldValue;
                        e.Cancel = true;
                    }
                }
            }
        }

        [PXUIField(DisplayName = "View Diagnostics", Enabled = true)]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable rPMViewDiagnostics(PXAdapter adapter)
        {
            RPMSetting setup = PXSelect<RPMSetting, Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(this.Base);
            if (setup.VerifyRPMPricing())
            {
                FSSODet line = Base.ServiceOrderDetails.Current;
                int? diagnosticsID = line?.GetExtension<RPMFSSODetExtension>()?.UsrRPMDiagnosticsID;
                // The helper returns false when it has nothing to show, for example when the line
                // has no diagnostics ID; the user then gets a warning.
                if (!RPMFormHelper.viewDiagnostics(setup, diagnosticsID)) {
                    Base.CurrentServiceOrder.Ask("Warning", "Diagnostics are not available for the line selected.", MessageButtons.OK, MessageIcon.Warning);
                }
            }
            return adapter.Get();
        }

        [PXUIField(DisplayName = "Revert Price", Visible = false)]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable rPMRevertLinePrice(PXAdapter adapter)
        {
            RPMSetting setup = PXSelect<RPMSetting, Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(this.Base);
            if (setup.VerifyRPMPricing())
            {
                FSSODet currentLine = Base.ServiceOrderDetails.Current;
                // Reverting puts every adjustment of the current line back to its original amount
                // and re-prices the line to match.
                DefaultLinePricesToOriginal(currentLine);
            }
            return adapter.Get();
        }
        [PXUIField(DisplayName = "Price Preview", Enabled = true)]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable rPMPricePreview(PXAdapter adapter)
        {
            RPMSetting setup = PXSelect<RPMSetting, Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(this.Base);
            FSSODet currentLine = Base.ServiceOrderDetails.Current;
            // Nothing is sent when pricing does not verify or when no line is selected.
            if (!setup.VerifyRPMPricing() || currentLine == null)
            {
                return adapter.Get();
            }
            RPMPricingDiagnosticsInq service = PXGraph.CreateInstance<RPMPricingDiagnosticsInq>();
            XmlDocument doc = new XmlDocument();
            XmlNode root = doc.CreateElement("Document");
            doc.AppendChild(root);
            var currencyCode = Base.CurrentServiceOrder.Current.CuryID;
            int? customerId = Base.CurrentServiceOrder.Current.CustomerID;
            // Option 1 builds the XML line with friendly names and passes quantity, UOM, item and
            // site separately; any other value uses the plain document-line builder. In both cases
            // a null unit price is sent as 0.
            if (setup.UsrGetPriceOption == 1)
            {
                PricingHelper.AddDocumentLineFriendlyNames(service, setup, currentLine, "PRICEPREVIEW", customerId, currentLine.InventoryID, currentLine.SiteID, currencyCode, currentLine.Qty, currentLine.UOM, currentLine.CuryUnitPrice ?? 0, ref doc);
            }
            else
            {
                PricingHelper.AddDocumentLine(service, setup, currentLine, currencyCode, currentLine.CuryUnitPrice ?? 0, customerId, ref doc, "PRICEPREVIEW");
            }
            PricingHelper.CallPricePreview(setup, doc);
            return adapter.Get();
        }
        /// <summary>
        /// The price moves by the difference between the new amount and the adjustment's current
        /// one. For example, an adjustment going from 5 to 10 on a line priced at 50 gives a
        /// difference of 5 and a new price of 55. The method works on the details view's current
        /// line, not on any line passed in.
        /// </summary>
        private void UpdateMarginAndUnitPrice(PXCache FSSODetCache, RPMLineAdjustment currentAdjustment, decimal newAdjustmentAmount)
        {
            FSSODet line = Base.ServiceOrderDetails.Current;
            decimal oldAdjustmentAmount = currentAdjustment?.AdjustmentAmount ?? 0;
            decimal adjustmentAmountDiff = 0;
            if (oldAdjustmentAmount != newAdjustmentAmount)
            {
                adjustmentAmountDiff = newAdjustmentAmount - oldAdjustmentAmount;
            }
            decimal UnitPrice = line.CuryUnitPrice ?? 0;
            // Only margin-affecting adjustments move the margin price. With a margin price of 100,
            // a cost of 60 and a difference of 5, the new margin price is 105 and the margin is
            // (105 - 60) / 105, about 0.4286.
            if (currentAdjustment.AffectsMargin == true) { 
                decimal UnitCost = line.GetExtension<RPMFSSODetExtension>().UsrRPMItemCost ?? 0;
                decimal UnitPriceMarginCalcValue = line.GetExtension<RPMFSSODetExtension>().UsrRPMUnitPriceMarginCalculation ?? 0;

                decimal newMarginCalc = UnitPriceMarginCalcValue + adjustmentAmountDiff;
                // A margin price of zero would mean dividing by zero, so both margin fields are
                // then left as they were.
                if (newMarginCalc != 0)
                {
                    decimal marginPercent = (newMarginCalc - UnitCost) / newMarginCalc;
                    FSSODetCache.SetValueExt<RPMFSSODetExtension.usrRPMUnitPriceMarginCalculation>(line, newMarginCalc);
                    FSSODetCache.SetValueExt<RPMFSSODetExtension.usrRPMMarginPercent>(line, marginPercent);
                }
            }
            // The same value is written to the currency price and the modified price; the base
            // price takes it converted to the base currency.
            UnitPrice += adjustmentAmountDiff;
            FSSODetCache.SetValueExt<FSSODet.curyUnitPrice>(line, UnitPrice);
            PXCurrencyAttribute.CuryConvBase(FSSODetCache, line, UnitPrice, out decimal baseUnitPrice);
            FSSODetCache.SetValueExt<FSSODet.unitPrice>(line, baseUnitPrice);
            FSSODetCache.SetValueExt<RPMFSSODetExtension.usrRPMModifiedUnitPrice>(line, UnitPrice);

            // The cache is marked dirty so the changed values are saved along with the order.
            FSSODetCache.IsDirty = true;
        }

        private void DefaultLinePricesToOriginal(FSSODet currentLine)
        {
            // Lines without a diagnostics ID are left alone.
            if (currentLine.GetExtension<RPMFSSODetExtension>().UsrRPMDiagnosticsID != null) {
                PXCache FSSODetCache = Base.ServiceOrderDetails.Cache;
                PXResultset<RPMLineAdjustment> lineAdjustments = PXSelect<RPMLineAdjustment, Where<RPMLineAdjustment.refNbr, Equal<Required<FSServiceOrder.refNbr>>,
                    And<RPMLineAdjustment.lineNbr, Equal<Required<FSSODet.lineNbr>>>>>.Select(Base, currentLine.RefNbr, currentLine.LineNbr);
                foreach (RPMLineAdjustment adjustment in lineAdjustments)
                {
                    // Each adjustment is re-priced before its amount is reset, because the
                    // difference is taken from the amount still stored on it. An amount of 12 with
                    // an original of 10 takes 2 off the price; a null original counts as 0.
                    this.UpdateMarginAndUnitPrice(FSSODetCache, adjustment, adjustment.OriginalAdjustmentAmount ?? 0);
                    adjustment.AdjustmentAmount = adjustment.OriginalAdjustmentAmount;
                    RPMLineAdjustments.Update(adjustment);
                }
                // The detail line is updated once, after all adjustments have moved its price.
                FSSODetCache.Update(currentLine);
            }
        }
        private void ClearOutRPMLineValues(PXCache cache, FSSODet line)
        {
            // Each value is first set directly on the row and then set again through the cache.
            // SetValueExt raises the field events, while the manual-price flag goes through
            // SetValue, which does not.
            line.ManualPrice = false;
            line.GetExtension<RPMFSSODetExtension>().UsrRPMModifiedUnitPrice = null;
            line.GetExtension<RPMFSSODetExtension>().UsrRPMCustomerPriceClassID = null;
            line.GetExtension<RPMFSSODetExtension>().UsrRPMDiagnosticsID = null;
            line.GetExtension<RPMFSSODetExtension>().UsrRPMIsPriceFound = null;
            line.GetExtension<RPMFSSODetExtension>().UsrRPMUnitPriceMarginCalculation = null;
            line.GetExtension<RPMFSSODetExtension>().UsrRPMMarginPercent = null;
            line.GetExtension<RPMFSSODetExtension>().UsrRPMItemCost = null;

            cache.SetValue<FSSODet.manualPrice>(line, false);
            cache.SetValueExt<RPMFSSODetExtension.usrRPMModifiedUnitPrice>(line, null);
            cache.SetValueExt<RPMFSSODetExtension.usrRPMCustomerPriceClassID>(line, null);
            cache.SetValueExt<RPMFSSODetExtension.usrRPMDiagnosticsID>(line, null);
            cache.SetValueExt<RPMFSSODetExtension.usrRPMIsPriceFound>(line, null);
            cache.SetValueExt<RPMFSSODetExtension.usrRPMUnitPriceMarginCalculation>(line, null);
            cache.SetValueExt<RPMFSSODetExtension.usrRPMMarginPercent>(line, null);
            cache.SetValueExt<RPMFSSODetExtension.usrRPMItemCost>(line, null);
            cache.IsDirty = true;
        }
        /// <summary>
        /// The adjustments are chosen by the current detail line's reference number and the given
        /// line number. A null line number deletes nothing.
        /// </summary>
        private void DeleteAdjustmentLines(int? lineNumber)
        {
            if(lineNumber != null) { 
            PXResultset<RPMLineAdjustment> adjustmentsToRemove = PXSelect<RPMLineAdjustment, Where<RPMLineAdjustment.refNbr, Equal<Current<FSSODet.refNbr>>,
                            And<RPMLineAdjustment.lineNbr, Equal<Required<FSSODet.lineNbr>>>>>
                        .Select(Base, lineNumber);
            foreach (RPMLineAdjustment adjustment in adjustmentsToRemove)
            {
                RPMLineAdjustments.Delete(adjustment);
            }
            }
        }
    }
}
