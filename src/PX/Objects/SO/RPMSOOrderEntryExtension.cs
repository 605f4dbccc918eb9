/*
 * Extends the sales order entry graph so that a branch-level RPMSetting controls line pricing,
 * price adjustments and the related dialogs. Discount recalculation and unit price defaulting pass
 * context to the pricing code through PXContext slots. The recalculation override stores the
 * target and the full line set, and the price defaulting handler stores the line, the adjustments
 * view, the graph and the currency. Each clears its slots after the base logic runs. Pricing
 * errors come back through the RPMPricingError slot and appear on the line's customer price class
 * field. Adjustment edits and the Revert Price action shift the current line's unit price and
 * margin by the change in amount, through one shared helper.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using PX.Data;
using PX.Data.BQL;
using PX.Data.BQL.Fluent;
using IxraTia;
using IxraTia.DACs;
using IxraTia.Common;
using System.Collections;
using PX.Objects.SO;
using PX.Objects.AR;
using System.Collections.Generic;
using PX.Objects.CS;
using System.Xml.Serialization;
using PX.Common;
using PX.Objects.CA;
using Newtonsoft.Json;
using PX.Objects.IN;
using PX.Objects.CM;
using PX.Objects.CR;

namespace PX.Objects.SO
{
    public class RPMSOOrderEntryExtension: PXGraphExtension<SOOrderEntry>
    {
        private bool _recalcInProgress = false;
        private bool _useMultiLine = false;
        private int? _currentLine = null;
        private string _fullDocumentResponse = null;

        /// <summary>
        /// Lists the price adjustment records of the current sales line, matched on order type,
        /// order number and line number. The price defaulting handler passes this view on through
        /// the RPMLineAdjustmentsDataView slot, and edits, reverts and copies update or insert
        /// through it.
        /// </summary>
        public SelectFrom<RPMLineAdjustment>
            .Where<RPMLineAdjustment.tranType.IsEqual<SOLine.orderType.FromCurrent>
            .And<RPMLineAdjustment.refNbr.IsEqual<SOLine.orderNbr.FromCurrent>>
            .And<RPMLineAdjustment.lineNbr.IsEqual<SOLine.lineNbr.FromCurrent>>>
            .View RPMLineAdjustments;

        /// <summary>
        /// Backs the dialog raised by AskExt during Hybrid-mode recalculation. Its answer decides
        /// whether customer price classes are cleared or required.
        /// </summary>
        public PXFilter<RPMCustomPanel> RPMHybridPromptPanel;

        public PXAction<SOOrder> RPMViewDiagnostics;
        public PXAction<SOLine> RPMRevertLinePrice;
        public PXAction<SOLine> RPMPricePreview;

        /// <summary>
        /// Wraps the base Recalculate Prices processing. When the branch setting passes
        /// VerifyRPMPricing, an ALL target publishes the whole line set in slots, and Hybrid mode
        /// asks the user whether to drop the lines' customer price classes. The base method runs in
        /// every case. The three slots it can read are cleared afterwards so they do not carry over
        /// into later calls in the same context.
        /// </summary>
        [PXOverride]
        public virtual void RecalculateDiscountsProc(bool redirect, RecalculateDiscountsProcDelegate baseMethod)
        {
            // Starts the response slot empty for this run. It is cleared with the other slots once
            // the base method returns.
            PXContext.SetSlot<string>("RPMFullResponse", string.Empty);

            // The setting is looked up by the current branch. With no row for the branch, none of
            // the custom steps run and only the base recalculation happens.
            RPMSetting rpmSetting = SelectFrom<RPMSetting>
             .Where<RPMSetting.branchID.IsEqual<AccessInfo.branchID.FromCurrent>>
             .View.Select(Base);

            if(rpmSetting != null)
            {
                if (rpmSetting.VerifyRPMPricing())
                {
                    // The branches below treat "LNE" as the current line only and any other target
                    // as every line of the order. Only "ALL" also sets the multi-line slots.
                    var recalcTarget = Base?.recalcdiscountsfilter?.Current.RecalcTarget;

                    if (recalcTarget == "ALL")
                    {
                        PXContext.SetSlot<bool>("RPMRecalcWithMultiLine", true);

                        // Lines are read in ascending line number order, so whatever reads
                        // RPMFullDocument sees them in document order.
                        var fullRecords = SelectFrom<SOLine>.Where<SOLine.orderType.IsEqual<SOOrder.orderType.FromCurrent>.And<SOLine.orderNbr.IsEqual<SOOrder.orderNbr.FromCurrent>>>.OrderBy<SOLine.lineNbr.Asc>.View.Select(Base);
                        PXContext.SetSlot<object>("RPMFullDocument", fullRecords);

                        _useMultiLine = true;
                    }

                    if (rpmSetting.PricingModeID == RPMPricingMode.Hybrid)
                    {
                        // happens first
                        if (!PXContext.GetSlot<bool?>("RPMRecalculatePrice").HasValue)
                        { 
                            // AskExt shows the panel, and the action runs again once the user
                            // answers; on that pass the answer is returned here.
                            var result = RPMHybridPromptPanel.AskExt(); //true = recalc, false = do not recalc 

                            // OK clears the customer price class through SetValueExt, so the
                            // field's events run for each affected line.
                            if (result == WebDialogResult.OK)
                            {
                                if (recalcTarget.Equals("LNE"))
                                {
                                    SOLine currentLine = Base.Transactions.Current;
                                    Base.Transactions.Cache.SetValueExt<RPMSOLineExtension.usrRPMCustomerPriceClassID>(currentLine, null);
                                }
                                else
                                {
                                    foreach (SOLine line in Base.Transactions.Select())
                                    {
                                        Base.Transactions.Cache.SetValueExt<RPMSOLineExtension.usrRPMCustomerPriceClassID>(line, null);
                                    }
                                }
                            }
                            else if (result == WebDialogResult.Cancel)
                            {
                                if (recalcTarget.Equals("LNE"))
                                {
                                    SOLine line = Base.Transactions.Current;

                                    // A null current line is skipped here, while the all-lines
                                    // branch reads the extension of every selected line.
                                    if (line != null && line.GetExtension<RPMSOLineExtension>().UsrRPMCustomerPriceClassID == null)
                                    {
                                        Base.Transactions.Cache.RaiseExceptionHandling<RPMSOLineExtension.usrRPMCustomerPriceClassID>(line, null, new PXSetPropertyException("When using Static pricing with RPM, a Customer Price Class is required.", PXErrorLevel.Error));
                                    }
                                }
                                else
                                {
                                    foreach (SOLine line in Base.Transactions.Select())
                                    {
                                        if (line.GetExtension<RPMSOLineExtension>().UsrRPMCustomerPriceClassID == null)
                                        {
                                            Base.Transactions.Cache.RaiseExceptionHandling<RPMSOLineExtension.usrRPMCustomerPriceClassID>(line, null, new PXSetPropertyException("When using Static pricing with RPM, a Customer Price Class is required.", PXErrorLevel.Error));
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }

            // Runs whether or not any of the custom steps above ran.
            baseMethod.Invoke(redirect);

            PXContext.ClearSlot("RPMFullDocument");
            PXContext.ClearSlot("RPMFullResponse");
            PXContext.ClearSlot("RPMRecalcWithMultiLine");
        }

        public delegate void RecalculateDiscountsProcDelegate(bool redirect);

        /// <summary>
        /// After the base discount recalculation, the unit price is re-defaulted only if the line's
        /// discount code changed, and that re-default runs SOLine_CuryUnitPrice_FieldDefaulting
        /// below. For example, a line that had no discount and gets one from recalculation is
        /// priced again, while a line whose discount stays the same keeps its price.
        /// </summary>
        [PXOverride]
        public void RecalculateDiscounts(PXCache sender, SOLine line, RecalculateDiscountsDelegate baseMethod)
        {
            string prevDiscountCode = line.DiscountID;
            baseMethod.Invoke(sender, line);

            string newDiscountCode = line.DiscountID;

            if (prevDiscountCode != newDiscountCode)
            {
                sender.SetDefaultExt<SOLine.curyUnitPrice>(line);
            }
        }

        public delegate void RecalculateDiscountsDelegate(PXCache sender, SOLine line);

        /// <summary>
        /// Wraps unit price defaulting. Before the base handler runs, it fills four slots with the
        /// line, the adjustments view, this graph and the order currency. Each slot is filled only
        /// if it is still empty, so a value placed earlier in the same context is kept. After the
        /// base handler, it reports any error left in RPMPricingError on the line and clears the
        /// four slots.
        /// </summary>
        protected void SOLine_CuryUnitPrice_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e, PXFieldDefaulting InvokeBaseHandler)
        {
            var line = e.Row as SOLine;


            IBqlTable documentLine = PXContext.GetSlot<IBqlTable>("RPMDocumentLine");
            if (documentLine == null) { PXContext.SetSlot<IBqlTable>("RPMDocumentLine", line); }

            object dataView = PXContext.GetSlot<object>("RPMLineAdjustmentsDataView");
            if (dataView == null) { PXContext.SetSlot("RPMLineAdjustmentsDataView", RPMLineAdjustments); }

            PXGraph graph = PXContext.GetSlot<PXGraph>("RPMCurrentGraph");
            if (graph == null) { PXContext.SetSlot<SOOrderEntry>("RPMCurrentGraph", Base); }

            // setting the current currency in cache to the slot, in case there are multiple currencies in a document
            string currencyCode = PXContext.GetSlot<string>("RPMCurrencyCode");
            // Requires a current order, since its CuryID is read directly.
            if (currencyCode == null) { PXContext.SetSlot<string>("RPMCurrencyCode", Base.Document.Current.CuryID); }

            InvokeBaseHandler.Invoke(sender, e);

            (string ErrorType, string ErrorMessage)? err = PXContext.GetSlot<(string ErrorType, string ErrorMessage)>("RPMPricingError");
            HandleSlotErrors(sender, line, err);
            // Clearing comes after the base handler, so each slot holds its value only for this
            // one defaulting call.
            PXContext.ClearSlot("RPMCurrencyCode");
            PXContext.ClearSlot("RPMCurrentGraph");
            PXContext.ClearSlot("RPMLineAdjustmentsDataView");
            PXContext.ClearSlot("RPMDocumentLine");
        }

        /// <summary>
        /// Runs the base insert handler first. Then, outside copy-paste and only in Hybrid mode, it
        /// gives the new line the price class of the order's customer location before the row
        /// enters the cache.
        /// </summary>
        protected void SOLine_RowInserting(PXCache cache, PXRowInsertingEventArgs e, PXRowInserting InvokeBaseHandler)
        {
            if (InvokeBaseHandler is null)
            {
                
            }
            else
            {
                InvokeBaseHandler(cache, e);
            }

            // Copy-paste inserts keep whatever price class the pasted line carries.
            if (!Base.IsCopyPasteContext)
            {
                var currentLine = (SOLine)e.Row;
                RPMSetting rpmSetting = SelectFrom<RPMSetting>
                .Where<RPMSetting.branchID.IsEqual<AccessInfo.branchID.FromCurrent>>
                .View.Select(Base);
                bool isRPMPricing = rpmSetting.VerifyRPMPricing();
                //try to assign the price class here
                if (isRPMPricing)
                {
                    if (rpmSetting.PricingModeID == RPMPricingMode.Hybrid)
                    {
                        //this is stupid, haven't found a different way to just get PriceClassID
                        LocationExtAddress address = 
                            SelectFrom<LocationExtAddress>
                            .Where<LocationExtAddress.locationBAccountID.IsEqual<Customer.bAccountID.Required>
                            .And<LocationExtAddress.locationID.IsEqual<Location.locationID.Required>>>
                            .View.Select(Base, Base.Document.Current.CustomerID.Value, Base.Document.Current.CustomerLocationID.Value);
                        currentLine.GetExtension<RPMSOLineExtension>().UsrRPMCustomerPriceClassID = address.CPriceClassID;

                    }
                }
            }

        }

        /// <summary>
        /// Guards manual edits of an adjustment amount when pricing is enabled. A change to null
        /// puts back the old amount and cancels, so an amount cannot be blanked once it has one.
        /// Any other change asks for confirmation: Yes applies it and shifts the line's price by
        /// the difference, and No puts back the old amount.
        /// </summary>
        protected void RPMLineAdjustment_AdjustmentAmount_FieldUpdating(PXCache cache, PXFieldUpdatingEventArgs e, PXFieldUpdating InvokeBaseHandler)
        {
            if (!Base.IsCopyPasteContext)
            {
                RPMSetting rpmSetting = SelectFrom<RPMSetting>
                    .Where<RPMSetting.branchID.IsEqual<AccessInfo.branchID.FromCurrent>>
                    .View.Select(Base);
                if (rpmSetting.VerifyRPMPricing())
                {
                    RPMLineAdjustment priceAdjustment = e.Row as RPMLineAdjustment;
                    var currentAmount = priceAdjustment?.AdjustmentAmount;
                    var newAmount = (decimal?)e.NewValue;
                    if (currentAmount != newAmount)
                    {
                        if (newAmount == null && currentAmount != null)
                        {
                            e.NewValue = currentAmount;
                            e.Cancel = true;
                        }
                        else
                        {
                            // Reaching here means newAmount is not null. A null new value with a
                            // non-null old one took the branch above, and two nulls compare equal,
                            // so the cast further down cannot fail.
                            var editResult = Base.Document.Ask("Warning", "Editing a Price Adjustment will NOT recalculate other adjustment amounts that are dependent on this one. " +
                                                                         "Also, Diagnostics will not reflect any changes you make here. " +
                                                                         "Do you want to continue?", MessageButtons.YesNo, MessageIcon.Warning);
                            if (editResult == WebDialogResult.Yes)
                            {
                                InvokeBaseHandler?.Invoke(cache, e);
                                SOLine currentLine = Base.Transactions.Current;
                                PXCache lineCache = Base.Transactions.Cache;
                                lineCache.SetValueExt<SOLine.manualPrice>(currentLine, true);
                                // The record still holds the old amount during FieldUpdating, so
                                // the helper adds new minus old; for example, an amount raised
                                // from 5 to 8 adds 3 to the unit price. The helper works on
                                // Base.Transactions.Current, which must be this adjustment's
                                // parent line.
                                UpdateMarginAndUnitPrice(lineCache, priceAdjustment, (decimal)newAmount);
                                lineCache.Update(currentLine);
                            }
                            else if (editResult == WebDialogResult.No)
                            {
                                e.NewValue = currentAmount;
                                e.Cancel = true;
                            }
                        }
                    }
                }
            }
            
        }

        #region Buttons
        /// <summary>
        /// Opens the diagnostics record whose ID is stored on the current line, through
        /// RPMFormHelper.viewDiagnostics. A false result shows a warning instead.
        /// </summary>
        [PXUIField(DisplayName = "View Diagnostics", Enabled = true)]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable rPMViewDiagnostics(PXAdapter adapter)
        {
            RPMSetting rpmSetting = SelectFrom<RPMSetting>
                .Where<RPMSetting.branchID.IsEqual<AccessInfo.branchID.FromCurrent>>
                .View.Select(Base);
            SOLine currentLine = Base.Transactions.Current;
            int? diagnosticsRecordID = currentLine?.GetExtension<RPMSOLineExtension>()?.UsrRPMDiagnosticsID;
            if(!RPMFormHelper.viewDiagnostics(rpmSetting, diagnosticsRecordID))
            {
                Base.Document.Ask("Warning", "Diagnostics are not available for the line selected.", MessageButtons.OK, MessageIcon.Warning);
            }
            return adapter.Get();
        }

        /// <summary>
        /// Hidden action that puts every adjustment of the current line back to its original amount
        /// and moves the price by the same amounts. Nothing happens when pricing is not enabled or
        /// there is no current line.
        /// </summary>
        [PXUIField(DisplayName = "Revert Price", Visible = false)]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable rPMRevertLinePrice(PXAdapter adapter)
        {
            RPMSetting rpmSetting = SelectFrom<RPMSetting>
                .Where<RPMSetting.branchID.IsEqual<AccessInfo.branchID.FromCurrent>>
                .View.Select(Base);
            if (rpmSetting.VerifyRPMPricing())
            {
                SOLine currentLine = Base.Transactions.Current;

                if (currentLine != null)
                {
                    DefaultLinePricesToOriginal(currentLine);
                }
            }
            return adapter.Get();

        }
        /// <summary>
        /// Builds an XML request with a Document root for the current line, fills it through one of
        /// two PricingHelper builders using a separate RPMPricingDiagnosticsInq graph, and hands it
        /// to CallPricePreview. With pricing not enabled or no current line, it returns at once.
        /// </summary>
        [PXUIField(DisplayName = "Price Preview", Enabled =true)]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable rPMPricePreview(PXAdapter adapter)
        {
            RPMSetting rpmSetting = SelectFrom<RPMSetting>
                .Where<RPMSetting.branchID.IsEqual<AccessInfo.branchID.FromCurrent>>
                .View.Select(Base);
            SOLine currentLine = Base.Transactions.Current;
            if (!rpmSetting.VerifyRPMPricing() || currentLine == null)
            {
                return adapter.Get();
            }
            RPMPricingDiagnosticsInq inqGraph = PXGraph.CreateInstance<RPMPricingDiagnosticsInq>();
            XmlDocument doc = new XmlDocument();
            XmlNode docNode = doc.CreateElement("Document");
            doc.AppendChild(docNode);
            string curyID = Base.Document.Current.CuryID;

            // Option 1 builds the request with readable field names. Any other value builds the
            // standard line request. A null CuryUnitPrice is sent as 0.
            if (rpmSetting.UsrGetPriceOption == 1)
            {
                // The request is tagged "PRICEPREVIEW" and carries the line's customer, item,
                // site, quantity and UOM along with the order currency.
                PricingHelper.AddDocumentLineFriendlyNames(inqGraph, rpmSetting, currentLine, "PRICEPREVIEW", currentLine.CustomerID, currentLine.InventoryID, currentLine.SiteID, 
                                                                curyID, currentLine.Qty, currentLine.UOM, currentLine.CuryUnitPrice ?? 0, ref doc);
            }
            else
            {
                PricingHelper.AddDocumentLine(inqGraph, rpmSetting, currentLine, curyID, currentLine.CuryUnitPrice ?? 0, currentLine.CustomerID, ref doc, "PRICEPREVIEW");
            }

            PricingHelper.CallPricePreview(rpmSetting, doc);

            return adapter.Get();
        }

        #endregion

        #region Helper Methods
        /// <summary>
        /// Lines without a diagnostics ID are left untouched. For each adjustment, the price shift
        /// must run before AdjustmentAmount is overwritten, because the shift is computed from the
        /// amount still on the record. For example, amount 8 and original 5 lower the unit price by
        /// 3, and then the amount becomes 5. A null original counts as 0 for the price shift but is
        /// stored as null.
        /// </summary>
        private void DefaultLinePricesToOriginal(SOLine currentLine)
        {
            if (currentLine.GetExtension<RPMSOLineExtension>().UsrRPMDiagnosticsID != null)
            {
                PXCache cache = Base.Transactions.Cache;
                PXResultset<RPMLineAdjustment> priceAdjustments = SelectFrom<RPMLineAdjustment>
                             .Where<RPMLineAdjustment.tranType.IsEqual<SOOrder.orderType.Required>
                             .And<RPMLineAdjustment.refNbr.IsEqual<SOOrder.orderNbr.Required>>
                             .And<RPMLineAdjustment.lineNbr.IsEqual<SOLine.lineNbr.Required>>>
                             .View.Select(Base, currentLine.OrderType, currentLine.OrderNbr, currentLine.LineNbr);
                foreach (RPMLineAdjustment priceAdjustment in priceAdjustments)
                {
                    UpdateMarginAndUnitPrice(cache, priceAdjustment, priceAdjustment.OriginalAdjustmentAmount ?? 0);
                    priceAdjustment.AdjustmentAmount = priceAdjustment.OriginalAdjustmentAmount;
                    RPMLineAdjustments.Update(priceAdjustment);
                }
                
                // Raises the line's update events once all adjustments have been applied to its
                // price and margin fields.
                cache.Update(currentLine);
            }
        }

        /// <summary>
        /// Applies a change in one adjustment amount to the current transaction line, not to a line
        /// looked up from the adjustment, so the current line must be the adjustment's parent. The
        /// difference, new minus old, is added to the unit price. When the adjustment affects
        /// margin, it is also added to the stored margin base price, and the margin percent is
        /// recomputed from that base against the item cost.
        /// </summary>
        private void UpdateMarginAndUnitPrice(PXCache soLineCache, RPMLineAdjustment currentAdjustment, decimal newAdjustmentAmount)
        {
            SOLine currentLine = Base.Transactions.Current;
            decimal currentAmount = currentAdjustment?.AdjustmentAmount ?? 0;
            decimal amountDiff = 0;
            if (currentAmount != newAdjustmentAmount)
            {
                amountDiff = (newAdjustmentAmount - currentAmount);
            }

            decimal unitPrice = currentLine.CuryUnitPrice ?? 0;
            if (currentAdjustment.AffectsMargin == true)
            { 
                decimal itemCost = currentLine.GetExtension<RPMSOLineExtension>().UsrRPMItemCost ?? 0;
                decimal unitPriceMargin = (currentLine.GetExtension<RPMSOLineExtension>().UsrRPMUnitPriceMarginCalculation ?? 0) + amountDiff;
                if (unitPriceMargin != 0)
                {
                    // Example: a margin base of 100 plus a difference of 20 gives 120, and with an
                    // item cost of 60 the margin is (120 - 60) / 120 = 0.5. A base of zero skips
                    // this step and leaves both margin fields as they were, which avoids a
                    // division by zero.
                    decimal margin = ((unitPriceMargin - itemCost) / unitPriceMargin);
                    soLineCache.SetValueExt<RPMSOLineExtension.usrRPMUnitPriceMarginCalculation>(currentLine, unitPriceMargin);
                    soLineCache.SetValueExt<RPMSOLineExtension.usrRPMMarginPercent>(currentLine, margin);
                }
            }
            // The unit price moves by the difference whether or not the adjustment affects margin.
            // For example, 50 plus 3 becomes 53, written alike to the currency price, the base
            // price and the modified price.
            unitPrice = unitPrice + amountDiff;
            soLineCache.SetValueExt<SOLine.curyUnitPrice>(currentLine, unitPrice);
            soLineCache.SetValueExt<SOLine.unitPrice>(currentLine, unitPrice);
            soLineCache.SetValueExt<RPMSOLineExtension.usrRPMModifiedUnitPrice>(currentLine, unitPrice);
            soLineCache.IsDirty = true; //trigger frontloading
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Reads a loosely formatted boolean. After trimming and lowercasing, "true" or "1" give
        /// true and "false" or "0" give false. Blank text or any other text, such as "yes", gives
        /// null rather than throwing.
        /// </summary>
        public static bool? CustomBoolParse(string value)
        {
            if (String.IsNullOrWhiteSpace(value))
            {
                return null;
            }
            value = value.Trim().ToLower();
            if (value == "true" || value == "1")
            {
                return true;
            }
            else if (value == "false" || value == "0")
            {
                return false;
            }
            return null;
        }
        #endregion

        #region Slot Helper Methods
        /// <summary>
        /// Shows a pricing message on the line's customer price class field: ErrorType "Warning"
        /// sets a warning and "Error" sets an error. Any other type, or a blank type or message,
        /// shows nothing. The slot is cleared in every case, so a message is shown for at most the
        /// one line being priced.
        /// </summary>
        private void HandleSlotErrors(PXCache sender, SOLine row, (string ErrorType, string ErrorMessage)? errTuple)
        {
            if (errTuple.HasValue && !String.IsNullOrWhiteSpace(errTuple.Value.ErrorType) && !String.IsNullOrWhiteSpace(errTuple.Value.ErrorMessage))
            {
                switch (errTuple.Value.ErrorType)
                {
                    case "Warning":
                        PXUIFieldAttribute.SetWarning<RPMSOLineExtension.usrRPMCustomerPriceClassID>(sender, row, errTuple.Value.ErrorMessage);
                        break;
                    case "Error":
                        PXUIFieldAttribute.SetError<RPMSOLineExtension.usrRPMCustomerPriceClassID>(sender, row, errTuple.Value.ErrorMessage);
                        break;
                }
            }
            PXContext.ClearSlot("RPMPricingError");
        }
        #endregion

        #region misc helper methods
        /// <summary>
        /// Resets the line's manual price flag and all custom pricing fields. Each value is first
        /// written to the row directly and then through the cache. The manual price flag uses
        /// SetValue, which raises no field events, while the custom fields use SetValueExt, which
        /// does.
        /// </summary>
        private void ClearOutRPMLineValues(PXCache cache, SOLine line)
        {
            line.ManualPrice = false;
            line.GetExtension<RPMSOLineExtension>().UsrRPMModifiedUnitPrice = null;
            line.GetExtension<RPMSOLineExtension>().UsrRPMCustomerPriceClassID = null;
            line.GetExtension<RPMSOLineExtension>().UsrRPMDiagnosticsID = null;
            line.GetExtension<RPMSOLineExtension>().UsrRPMIsPriceFound = null;
            line.GetExtension<RPMSOLineExtension>().UsrRPMUnitPriceMarginCalculation = null;
            line.GetExtension<RPMSOLineExtension>().UsrRPMMarginPercent = null;
            line.GetExtension<RPMSOLineExtension>().UsrRPMItemCost = null;

            cache.SetValue<SOLine.manualPrice>(line, false);
            cache.SetValueExt<RPMSOLineExtension.usrRPMModifiedUnitPrice>(line, null);
            cache.SetValueExt<RPMSOLineExtension.usrRPMCustomerPriceClassID>(line, null);
            cache.SetValueExt<RPMSOLineExtension.usrRPMDiagnosticsID>(line, null);
            cache.SetValueExt<RPMSOLineExtension.usrRPMIsPriceFound>(line, null);
            cache.SetValueExt<RPMSOLineExtension.usrRPMUnitPriceMarginCalculation>(line, null);
            cache.SetValueExt<RPMSOLineExtension.usrRPMMarginPercent>(line, null);
            cache.SetValueExt<RPMSOLineExtension.usrRPMItemCost>(line, null);
            cache.IsDirty = true;
        }

        /// <summary>
        /// A null line number deletes nothing. Matching uses the current line's order type and number.
        /// </summary>
        private void DeleteAdjustmentLines(int? lineNumber)
        {
            if (lineNumber != null)
            {
                // Deletion goes through RPMLineAdjustments, so the records are marked deleted in
                // that view's cache rather than removed directly in the database.
                var adjustments = SelectFrom<RPMLineAdjustment>
                        .Where<RPMLineAdjustment.tranType.IsEqual<SOLine.orderType.FromCurrent>
                        .And<RPMLineAdjustment.refNbr.IsEqual<SOLine.orderNbr.FromCurrent>>
                        .And<RPMLineAdjustment.lineNbr.IsEqual<SOLine.lineNbr.Required>>>
                        .View.Select(Base, lineNumber);
                foreach (RPMLineAdjustment adjustment in adjustments)
                {
                    RPMLineAdjustments.Delete(adjustment);
                }
            }
        }

        /// <summary>
        /// Copies the custom pricing fields from one line to another and persists the target line
        /// with an update operation at once, before its adjustments are copied. The original line's
        /// adjustments are then selected by that line's own order type, number and line number, and
        /// each is duplicated onto the new line.
        /// </summary>
        private void CopyRPMFields(SOLine newsoLine, SOLine originalLine)
        {
            Base.Transactions.Cache.SetValueExt<RPMSOLineExtension.usrRPMModifiedUnitPrice>(newsoLine, originalLine.GetExtension<RPMSOLineExtension>().UsrRPMModifiedUnitPrice);
            Base.Transactions.Cache.SetValueExt<RPMSOLineExtension.usrRPMCustomerPriceClassID>(newsoLine, originalLine.GetExtension<RPMSOLineExtension>().UsrRPMCustomerPriceClassID);
            Base.Transactions.Cache.SetValueExt<RPMSOLineExtension.usrRPMDiagnosticsID>(newsoLine, originalLine.GetExtension<RPMSOLineExtension>().UsrRPMDiagnosticsID);
            Base.Transactions.Cache.SetValueExt<RPMSOLineExtension.usrRPMIsPriceFound>(newsoLine, originalLine.GetExtension<RPMSOLineExtension>().UsrRPMIsPriceFound);
            Base.Transactions.Cache.SetValueExt<RPMSOLineExtension.usrRPMUnitPriceMarginCalculation>(newsoLine, originalLine.GetExtension<RPMSOLineExtension>().UsrRPMUnitPriceMarginCalculation);
            Base.Transactions.Cache.SetValueExt<RPMSOLineExtension.usrRPMMarginPercent>(newsoLine, originalLine.GetExtension<RPMSOLineExtension>().UsrRPMMarginPercent);
            Base.Transactions.Cache.SetValueExt<RPMSOLineExtension.usrRPMItemCost>(newsoLine, originalLine.GetExtension<RPMSOLineExtension>().UsrRPMItemCost);
            Base.Transactions.Cache.IsDirty = true;
            Base.Transactions.Cache.Persist(newsoLine, PXDBOperation.Update);
            
            PXResultset<RPMLineAdjustment> priceAdjustments = SelectFrom<RPMLineAdjustment>
                            .Where<RPMLineAdjustment.tranType.IsEqual<SOOrder.orderType.Required>
                            .And<RPMLineAdjustment.refNbr.IsEqual<SOOrder.orderNbr.Required>>
                            .And<RPMLineAdjustment.lineNbr.IsEqual<SOLine.lineNbr.Required>>>
                            .View.Select(Base, originalLine.OrderType, originalLine.OrderNbr, originalLine.LineNbr);
            foreach (RPMLineAdjustment priceAdjustment in priceAdjustments)
            {
                //copy these DACs
                CopyAdjustmentLines(newsoLine, priceAdjustment);
            }
        }

        /// <summary>
        /// Builds a fresh adjustment record for the new line from the given one and inserts it
        /// through RPMLineAdjustments, then sets the new line as its parent in that cache. The
        /// copy's original amount is taken from the source's current amount, so reverting the copy
        /// returns to the amount at copy time, not to the source's original. For example, a source
        /// edited from 5 to 8 yields a copy with both amounts at 8.
        /// </summary>
        private void CopyAdjustmentLines(SOLine newSOLine, RPMLineAdjustment adjustmentLine)
        {
            RPMLineAdjustmentMaint newGraph  = PXGraph.CreateInstance<RPMLineAdjustmentMaint>();
            RPMLineAdjustment priceAdjustment = new RPMLineAdjustment();
                priceAdjustment.AdjustmentAmount = adjustmentLine.AdjustmentAmount;
                priceAdjustment.OriginalAdjustmentAmount = adjustmentLine.AdjustmentAmount;
                priceAdjustment.AffectsMargin = adjustmentLine.AffectsMargin;
                priceAdjustment.CreditGLAccountID = adjustmentLine.CreditGLAccountID;
                priceAdjustment.CreditSubaccount = adjustmentLine.CreditSubaccount;
                priceAdjustment.DebitGLAccountID = adjustmentLine.DebitGLAccountID;
                priceAdjustment.DebitSubaccount = adjustmentLine.DebitSubaccount;
                priceAdjustment.IsEditable = adjustmentLine.IsEditable;
                priceAdjustment.LineNbr = newSOLine.LineNbr;
                priceAdjustment.ModifyUnitPrice = adjustmentLine.ModifyUnitPrice;
                priceAdjustment.Name = adjustmentLine.Name;
                // The reference number and type come from the target document, and the line
                // number from the new line.
                priceAdjustment.RefNbr = Base.Document.Current.RefNbr;
                priceAdjustment.TranType = Base.Document.Current.DocType;
                priceAdjustment.TrackAdjustments = adjustmentLine.TrackAdjustments;

                RPMLineAdjustments.Insert(priceAdjustment);

                PXParentAttribute.SetParent(RPMLineAdjustments.Cache, priceAdjustment, typeof(SOLine), newSOLine);
        }

        #endregion
    }
}
