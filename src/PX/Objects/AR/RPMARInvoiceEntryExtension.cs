using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PX.Data;
using PX.Common;
using PX.Data.BQL.Fluent;
using PX.Objects.AR;
using PX.Objects.Common.Discount;
using PX.Objects.IN;
using System.Xml;
using PX.Objects.CR;
using PX.Objects.SO;
using IxraTia.DACs;
using IxraTia.Common;
using Newtonsoft.Json.Linq;
using IxraTia;

namespace PX.Objects.AR
{
    public class RPMARInvoiceEntryExtension : PXGraphExtension<ARInvoiceEntry>
    {
        private bool _recalcInProgress = false;


        /// <summary>
        /// Indicator to determine if the multiline call should be made to Price Management.
        /// </summary>
        private bool _useMultiLine = false;

        /// <summary>
        /// Indicates that we are recalculating using the option provide in the Recalculate panel.
        /// </summary>
        private bool _recalcFromDialog = false;

        /// <summary>
        /// Keep track of the current line beign processed
        /// </summary>
        private int? _currentLine = null;

        /// <summary>
        /// Global variable that stores the multiline call in one place for all the lines to use.
        /// </summary>
        private string _fullDocumentResponse = null;

        /// <summary>
        /// DataView to allow updating and deleting of Line Adjustment rows from within this screen
        /// </summary>
        public SelectFrom<RPMLineAdjustment>.Where<RPMLineAdjustment.tranType.IsEqual<ARTran.tranType.FromCurrent>.And<RPMLineAdjustment.refNbr.IsEqual<ARTran.refNbr.FromCurrent>>.And<RPMLineAdjustment.lineNbr.IsEqual<ARTran.lineNbr.FromCurrent>>>.View RPMLineAdjustments;

        /// <summary>
        /// Prompt window used to ask the user what to do when using static pricing with RPM.
        /// </summary>
        public PXFilter<RPMCustomPanel> RPMHybridPromptPanel;

        public PXAction<ARInvoice> RPMViewDiagnostics;
        public PXAction<ARTran> RPMRevertLinePrice;
        public PXAction<ARTran> RPMPricePreview;

        public delegate void RecalculateDiscountsProcDelegate(bool redirect);

        #region overrided methods

        /// <summary>
        /// Allows for calling the RPM price manager recalculation method instead of the default Acumatica.  
        /// 
        /// This also addresses when RPM is turned on and Static pricing is used, allow the user to decide if they still want to recalculate 
        /// prices from RPM or leave them at their current static price.
        /// </summary>
        [PXOverride]
        public virtual void RecalculateDiscountsProc(bool redirect, RecalculateDiscountsProcDelegate baseMethod)
        {
            // Resets the shared multiline response before any line is priced, so lines in this
            // pass never reuse a response left over from an earlier recalculation. The slot is
            // cleared again after the base method returns.
            PXContext.SetSlot("RPMFullResponse", string.Empty);

            RPMSetting settings = PXSelect<RPMSetting,
                                           Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>
                                           .Select(Base);

            if (settings.VerifyRPMPricing())
            {
                _recalcFromDialog = true;

                // RecalcTarget comes from the standard Recalculate Prices dialog. "ALL" means
                // every line and "LNE" means only the current line; any other value gets neither
                // the multiline setup nor the line-only branches below.
                string recalculationOption = Base.recalcdiscountsfilter.Current.RecalcTarget;
                if (recalculationOption.Equals("ALL"))
                {
                    // The slots set here are context-wide. They let pricing code running inside
                    // the base recalculation see the whole document and make one multiline call,
                    // instead of pricing each line on its own.
                    PXContext.SetSlot("RPMRecalcWithMultiLine", true);
                    // Selects the lines of this document, by its type and reference number.
                    PXResultset<ARTran> fullDocument = PXSelect<ARTran,
                                                                Where<ARTran.tranType, Equal<Required<ARInvoice.docType>>,
                                                                    And<ARTran.refNbr, Equal<Required<ARInvoice.refNbr>>>>>
                                                                .Select(Base, Base.Document.Current.DocType, Base.Document.Current.RefNbr);

                    PXContext.SetSlot<object>("RPMFullDocument", fullDocument);
                    _useMultiLine = true;
                }

                // Since RPM is turned on, and the pricing option is set to static, we want to determine 
                // if the user wants to recalculate pricing from the RPM web service.
                if (settings.PricingModeID == RPMPricingMode.Hybrid)
                {
                    // The prompt is shown only while the "RPMRecalculatePrice" slot has no value.
                    // Once that slot holds a value, the choice stands and the user is not asked
                    // again.
                    if (!PXContext.GetSlot<bool?>("RPMRecalculatePrice").HasValue)
                    {
                        // AskExt shows the panel and returns the user's button. OK means reprice
                        // from the service, and Ignore means keep the static prices.
                        WebDialogResult result = this.RPMHybridPromptPanel.AskExt();
                        if (result == WebDialogResult.OK)
                        {
                            if(recalculationOption.Equals("LNE"))
                            {
                                ARTran line = Base.Transactions.Current;
                                if(line != null)
                                {
                                    // Clearing the price class on the line being repriced keeps
                                    // the recalculation from writing over the customer's price
                                    // class.
                                    Base.Transactions.Cache.SetValueExt<RPMARTranExtension.usrRPMCustomerPriceClassID>(line, null);
                                }
                            }
                            else
                            {
                                //using static pricing.  We need to clear out CustomerPriceClassID on each line
                                //before passing it back to avoid overwriting the Customer's price class when
                                //doing a recalculate on all lines.
                                foreach (PXResult<ARTran> lineResult in Base.Transactions.Select())
                                {
                                    ARTran line = (ARTran)lineResult;
                                    // Every line is cleared before the base recalculation runs, so
                                    // the service prices all lines without a stale class on any of
                                    // them.
                                    Base.Transactions.Cache.SetValueExt<RPMARTranExtension.usrRPMCustomerPriceClassID>(line, null);
                                }
                            }
                           
                        }
                        else if(result == WebDialogResult.Ignore)
                        {
                            if(recalculationOption.Equals("LNE"))
                            {
                                ARTran line = Base.Transactions.Current;
                                if(line != null && line.GetExtension<RPMARTranExtension>().UsrRPMCustomerPriceClassID == null)
                                {
                                    // Keeping static prices needs a Customer Price Class on the
                                    // line. The error marks the field but does not stop the base
                                    // recalculation below.
                                    PXUIFieldAttribute.SetError<RPMARTranExtension.usrRPMCustomerPriceClassID>(Base.Transactions.Cache, line, "When using Static pricing with RPM, a Customer Price Class is required.");
                                }
                            }
                            else
                            {
                                foreach (PXResult<ARTran> lineResult in Base.Transactions.Select())
                                {
                                    ARTran line = (ARTran)lineResult;
                                    if (line.GetExtension<RPMARTranExtension>()?.UsrRPMCustomerPriceClassID == null)
                                    {
                                        PXUIFieldAttribute.SetError<RPMARTranExtension.usrRPMCustomerPriceClassID>(Base.Transactions.Cache, line, "When using Static pricing with RPM, a Customer Price Class is required.");
                                    }
                                }
                            }                            
                        }
                    }
                }
            }

            // The base recalculation always runs, whatever the prompt result, and the slots are
            // cleared only after it finishes. If it throws, the slots stay set for the rest of the
            // context.
            baseMethod(redirect);
            PXContext.ClearSlot("RPMFullDocument");
            PXContext.ClearSlot("RPMFullResponse");
            PXContext.ClearSlot("RPMRecalcWithMultiLine");
        }

        /// <summary>
        /// Allows for manipulating the UnitPrice set on the invoice line
        /// </summary>
        protected virtual void ARTran_CuryUnitPrice_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e,
                                                                     PXFieldDefaulting InvokeBaseHandler)
        {
            ARTran line = e.Row as ARTran;
            // Each slot is filled only when it is empty, so a value an outer caller has already
            // placed stays in use for this defaulting pass.
            IBqlTable documentLine = PXContext.GetSlot<IBqlTable>("RPMDocumentLine");
            if (documentLine == null)
            {
                PXContext.SetSlot<IBqlTable>("RPMDocumentLine", line);
            }
            object dataView = PXContext.GetSlot<object>("RPMLineAdjustmentsDataView");
            if (dataView == null)
            {
                PXContext.SetSlot("RPMLineAdjustmentsDataView", this.RPMLineAdjustments);
            }
            PXGraph currentGraph = PXContext.GetSlot<PXGraph>("RPMCurrentGraph");
            if (currentGraph == null)
            {
                PXContext.SetSlot("RPMCurrentGraph", this.Base);
            }
            string currencyCode = PXContext.GetSlot<string>("RPMCurrencyCode");
            if (currencyCode == null)
            {
                PXContext.SetSlot("RPMCurrencyCode", Base.Document.Current.CuryID);
            }

            // The base defaulting logic reads these slots while it computes the price, so they
            // must be set before this call. They are cleared afterwards so a later row never sees
            // this row, graph or currency.
            InvokeBaseHandler(sender, e);
            // The slots are cleared without checking who set them, so any outer caller's values
            // are removed here as well.
            PXContext.ClearSlot("RPMCurrencyCode");
            PXContext.ClearSlot("RPMCurrentGraph");
            PXContext.ClearSlot("RPMLineAdjustmentsDataView");
            PXContext.ClearSlot("RPMDocumentLine");
        }

        /// <summary>
        /// Copies the ship to address customer class to the ARTran line Customer Price Class extension.
        /// 
        /// Note: The UnitPrice was overwritten by RPM happens on the method ARTran_CuryUnitPrice_FieldDefaulting above.
        /// </summary>
        protected void ARTran_RowInserting(PXCache cache, PXRowInsertingEventArgs e, PXRowInserting InvokeBaseHandler)
        {
            if(InvokeBaseHandler != null)
            {
                // The base handler runs first, so the row is already initialised before the price
                // class is added.
                InvokeBaseHandler(cache, e);
            }

            ARTran line = (ARTran)e.Row;
            RPMSetting settings = PXSelect<RPMSetting,
                                            Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>
                                            .Select(Base);
            bool isSetupCorrectly = settings.VerifyRPMPricing();

            if (isSetupCorrectly)
            {
                // Mode 1 takes the price class from the ship-to location. Mode 2 is static
                // pricing, where the class is handled by the recalculation prompt instead.
                if (settings.PricingModeID == PricingModeIDAttribute.CustomerPriceClass)
                {
                    // .Value throws when the document has no customer or location yet, so lines
                    // are expected to be inserted only after both are set.
                    int customerID = Base.Document.Current.CustomerID.Value;
                    int locationID = Base.Document.Current.CustomerLocationID.Value;

                    LocationExtAddress shipToAddress = PXSelect<LocationExtAddress,
                                                 Where<LocationExtAddress.locationBAccountID, Equal<Required<Customer.bAccountID>>,
                                                       And<Where<LocationExtAddress.locationID, Equal<Required<Location.locationID>>>>>>
                                                 .Select(Base, customerID, locationID);
                    // Throws a null reference when no LocationExtAddress matches the customer and
                    // location pair.
                    var customerPriceClassID = shipToAddress.CPriceClassID;

                    //populate the customer price class on each line
                    line.GetExtension<RPMARTranExtension>().UsrRPMCustomerPriceClassID = customerPriceClassID;
                }
            }
        }
        #endregion

        #region Field Events

        /// <summary>
        /// Adds in additional logic to the method that updates the Unit Price and Margin on the ARTran screen
        /// when the AdjustmentAmount on the Line Adjustment screen changes.
        /// </summary>
        protected void RPMLineAdjustment_AdjustmentAmount_FieldUpdating(PXCache cache, PXFieldUpdatingEventArgs e, PXFieldUpdating InvokeBaseHandler)
        {
            RPMSetting settings = PXSelect<RPMSetting,
                                            Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>
                                            .Select(Base);
            bool isSetupCorrectly = settings.VerifyRPMPricing();

            if (isSetupCorrectly)
            {
                // The old value is read from the adjustment row being edited.
                RPMLineAdjustment adjustmentLine = e.Row as RPMLineAdjustment;
                decimal? oldValue = adjustmentLine?.AdjustmentAmount;
                decimal? newValue = (decimal?)e.NewValue;

                if (newValue != oldValue)
                {
                    // Clearing the field is turned back into the old value instead of being
                    // accepted, so an amount that was set cannot become null through this editor.
                    if(newValue is null && oldValue is decimal)
                    {
                        e.NewValue = oldValue;
                        e.Cancel = true;
                        return;
                    }

                    // The final true makes the answer cached, so the same answer is reused when
                    // this handler runs again on the postback that follows the dialog.
                    WebDialogResult result = Base.Document.Ask("Warning", "Editing a Price Adjustment will NOT recalculate other adjustment amounts that are dependent on this one.Also, Diagnostics will not reflect any changes you make here.Do you want to continue?", MessageButtons.YesNo, MessageIcon.Warning, true);
                    if (result == WebDialogResult.Yes)
                    {
                        // The base handler runs only after the user confirms, so a declined edit
                        // never reaches it.
                        if (InvokeBaseHandler != null) { InvokeBaseHandler(cache, e); }

                        ARTran invoiceLine = Base.Transactions.Current;
                        PXCache lineCache = Base.Transactions.Cache;
                        // ManualPrice is set first so that the engine does not default the price
                        // again and overwrite the adjusted unit price written below.
                        lineCache.SetValueExt<ARTran.manualPrice>(invoiceLine, true);
                        // newValue cannot be null at this point, because a null paired with an
                        // existing value returned earlier and null equal to null never passes the
                        // change check.
                        UpdateMarginAndUnitPrice(lineCache, adjustmentLine, (decimal)newValue);
                        lineCache.Update(invoiceLine);
                    }
                    else if (result == WebDialogResult.No)
                    {
                        // Declining restores the old amount and cancels the update, so the
                        // adjustment row stays unchanged.
                        e.NewValue = oldValue;
                        e.Cancel = true;
                    }
                }
            }
        }

        #endregion

        #region Button Event Handlers



        /// <summary>
        /// Method is called by Diagnostics button to view diagnostics page.  Will only do this if the line
        /// is from RPM pricing.  If a message is displayed if there are no RPM pricing diagnostics to view.
        /// </summary>
        [PXUIField(DisplayName = "View Diagnostics", Enabled = true)]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable rPMViewDiagnostics(PXAdapter adapter)
        {
            RPMSetting settings = PXSelect<RPMSetting,
                                            Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>
                                            .Select(Base);
            bool isSetupCorrectly = settings.VerifyRPMPricing();
            if (isSetupCorrectly)
            {
                ARTran tran = Base.Transactions.Current;
                // The diagnostics ID links the line to its pricing diagnostics. With no current
                // line or no ID, a null is passed and the helper decides whether anything can be
                // shown.
                int? diagnosticsID = tran?.GetExtension<RPMARTranExtension>()?.UsrRPMDiagnosticsID;
                // The warning is shown only when the helper returns false. The dialog result is
                // not used.
                if (!RPMFormHelper.viewDiagnostics(settings, diagnosticsID))
                {
                    //no diagnostics
                    Base.Document.Ask("Warning", "Diagnostics are not available for the line selected.", MessageButtons.OK, MessageIcon.Warning, true);
                }
            }
            return adapter.Get();
        }

        /// <summary>
        /// Reverts the line back to the original price if it was modified from its original state.
        /// </summary>
        [PXUIField(DisplayName = "Revert Price")]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable rPMRevertLinePrice(PXAdapter adapter)
        {
            RPMSetting settings = PXSelect<RPMSetting,
                                            Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>
                                            .Select(Base);
            bool isSetupCorrectly = settings.VerifyRPMPricing();

            if (isSetupCorrectly)
            {
                ARTran currentLine = Base.Transactions.Current;
                // Reverting relies on the diagnostics ID on the line. Lines without one, or no
                // line, are left untouched.
                if (currentLine != null)
                {
                    DefaultLinePricesToOriginal(currentLine);
                }
            }

            return adapter.Get();
        }

        /// <summary>
        /// Method is called by Price Preview button to call RPM to return a new price for the line
        /// owhtout having to hit Save in an edit scenario.
        /// </summary>
        [PXUIField(DisplayName = "Price Preview", Enabled = true)]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable rPMPricePreview(PXAdapter adapter)
        {
            RPMSetting settings = PXSelect<RPMSetting,
                                            Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>
                                            .Select(Base);
            ARTran tran = Base.Transactions.Current;
            if (!settings.VerifyRPMPricing() || tran == null)
            {
                return adapter.Get();
            }

            RPMPricingDiagnosticsInq graph = PXGraph.CreateInstance<RPMPricingDiagnosticsInq>();
            XmlDocument doc = new XmlDocument();
            XmlNode rootElement = doc.CreateElement("Document");
            doc.AppendChild(rootElement);
            String curyId = Base.Document.Current.CuryID;

            // Option 1 sends the line with friendly names and explicit customer, item, site,
            // quantity and UOM values. Any other value sends the plain document line.
            if (settings.UsrGetPriceOption == 1)
            {
                // Both builders receive the document-currency CuryUnitPrice, with null treated as
                // 0, together with the document's CuryID.
                PricingHelper.AddDocumentLineFriendlyNames(graph, settings, tran, "PRICEPREVIEW", tran.CustomerID, tran.InventoryID, tran.SiteID, curyId, tran.Qty, tran.UOM, tran.CuryUnitPrice.GetValueOrDefault(), ref doc);
            }
            else
            {
                PricingHelper.AddDocumentLine(graph, settings, tran, curyId, tran.CuryUnitPrice.GetValueOrDefault(), tran.CustomerID, ref doc, "PRICEPREVIEW");
            }

            // Preview only calls the service. The line is not updated from the result here.
            PricingHelper.CallPricePreview(settings, doc);

            return adapter.Get();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Calculates new unit price and margin for the ARTran line each time row is inserted or adjustment
        /// Amount field is updated.
        /// </summary>
        private void UpdateMarginAndUnitPrice(PXCache invoiceLineCache, RPMLineAdjustment currentAdjustment, decimal newAdjustmentValue)
        {
            ARTran tran = Base.Transactions.Current;
            // The delta is measured against the amount the adjustment holds right now, so this
            // must run before the new amount is stored on the adjustment row.
            decimal oldValue = currentAdjustment?.AdjustmentAmount ?? 0;
            decimal changeInValue = 0;
            if (oldValue != newAdjustmentValue)
            {
                changeInValue = newAdjustmentValue - oldValue;
            }

            decimal invoiceLinePrice = tran.CuryUnitPrice ?? 0;
            // Only adjustments flagged AffectsMargin move the margin base. Every adjustment,
            // flagged or not, moves the unit price.
            if (currentAdjustment.AffectsMargin.GetValueOrDefault())
            {
                decimal itemCost = tran.GetExtension<RPMARTranExtension>().UsrRPMItemCost ?? 0;
                // Example: a margin base of 100, item cost of 60 and a change of +10 give a
                // denominator of 110, so the margin is (110 - 60) / 110, about 0.4545.
                decimal newMarginDenominator = (tran.GetExtension<RPMARTranExtension>().UsrRPMUnitPriceMarginCalculation ?? 0) + changeInValue;
                // A zero denominator would divide by zero, so in that case the margin fields keep
                // their previous values.
                if (newMarginDenominator != 0)
                {
                    decimal newMargin = (newMarginDenominator - itemCost) / newMarginDenominator;
                    invoiceLineCache.SetValueExt<RPMARTranExtension.usrRPMUnitPriceMarginCalculation>(tran, newMarginDenominator);
                    invoiceLineCache.SetValueExt<RPMARTranExtension.usrRPMMarginPercent>(tran, newMargin);
                }
            }

            invoiceLinePrice += changeInValue;
            // SetValue is used instead of SetValueExt so that no field-updated events fire and
            // default the price again. The same value is then recorded as the modified unit price.
            invoiceLineCache.SetValue<ARTran.curyUnitPrice>(tran, invoiceLinePrice);
            invoiceLineCache.SetValueExt<RPMARTranExtension.usrRPMModifiedUnitPrice>(tran, invoiceLinePrice);

            // The cache is marked dirty because SetValue alone does not flag the change for
            // saving.
            invoiceLineCache.IsDirty = true;
        }

        /// <summary>
        /// Defaults all adjustment amounts from Line Adjustment back to the original amount.
        /// Base price is also defaulted back to ARTran.UnitPrice and CuryLineAmt is re-calculated.
        /// </summary>
        private void DefaultLinePricesToOriginal(ARTran currentLine)
        {
            // Only lines priced by the service carry a diagnostics ID. Lines without one have no
            // adjustments of their own to revert.
            if (currentLine.GetExtension<RPMARTranExtension>().UsrRPMDiagnosticsID != null)
            {
                PXCache invoiceLineCache = Base.Transactions.Cache;
                PXResultset<RPMLineAdjustment> adjustmentLines = PXSelect<RPMLineAdjustment,
                                                                           Where<RPMLineAdjustment.tranType, Equal<Required<ARTran.tranType>>,
                                                                               And<RPMLineAdjustment.refNbr, Equal<Required<ARTran.refNbr>>,
                                                                               And<RPMLineAdjustment.lineNbr, Equal<Required<ARTran.lineNbr>>>>>>
                                                                           .Select(Base, currentLine.TranType, currentLine.RefNbr, currentLine.LineNbr);
                foreach (PXResult<RPMLineAdjustment> result in adjustmentLines)
                {
                    RPMLineAdjustment adjustmentLine = (RPMLineAdjustment)result;
                    // The price is moved by (original - current) for each adjustment before the
                    // amount is reset. Resetting first would make the delta zero and leave the
                    // price where it was.
                    UpdateMarginAndUnitPrice(invoiceLineCache, adjustmentLine, adjustmentLine.OriginalAdjustmentAmount.GetValueOrDefault());
                    adjustmentLine.AdjustmentAmount = adjustmentLine.OriginalAdjustmentAmount;
                    RPMLineAdjustments.Update(adjustmentLine);
                }
                // The line is updated once, after all the deltas have been applied to its price.
                invoiceLineCache.Update(currentLine);
            }
        }

        private void CopyRPMFields(ARTran newARTranLine, SOLine originalLine)
        {
            Base.Transactions.Cache.SetValueExt<RPMARTranExtension.usrRPMModifiedUnitPrice>(newARTranLine, originalLine.GetExtension<RPMSOLineExtension>().UsrRPMModifiedUnitPrice);
            Base.Transactions.Cache.SetValueExt<RPMARTranExtension.usrRPMCustomerPriceClassID>(newARTranLine, originalLine.GetExtension<RPMSOLineExtension>().UsrRPMCustomerPriceClassID);
            Base.Transactions.Cache.SetValueExt<RPMARTranExtension.usrRPMDiagnosticsID>(newARTranLine, originalLine.GetExtension<RPMSOLineExtension>().UsrRPMDiagnosticsID);
            Base.Transactions.Cache.SetValueExt<RPMARTranExtension.usrRPMIsPriceFound>(newARTranLine, originalLine.GetExtension<RPMSOLineExtension>().UsrRPMIsPriceFound);
            Base.Transactions.Cache.SetValueExt<RPMARTranExtension.usrRPMUnitPriceMarginCalculation>(newARTranLine, originalLine.GetExtension<RPMSOLineExtension>().UsrRPMUnitPriceMarginCalculation);
            Base.Transactions.Cache.SetValueExt<RPMARTranExtension.usrRPMMarginPercent>(newARTranLine, originalLine.GetExtension<RPMSOLineExtension>().UsrRPMMarginPercent);
            Base.Transactions.Cache.SetValueExt<RPMARTranExtension.usrRPMItemCost>(newARTranLine, originalLine.GetExtension<RPMSOLineExtension>().UsrRPMItemCost);
            Base.Transactions.Cache.IsDirty = true;
            Base.Transactions.Cache.Persist(newARTranLine, PXDBOperation.Update);

            PXResultset<RPMLineAdjustment> lineAdjustments = PXSelect<RPMLineAdjustment,
                                                                      Where<RPMLineAdjustment.tranType, Equal<Required<SOLine.orderType>>,
                                                                          And<RPMLineAdjustment.refNbr, Equal<Required<SOLine.orderNbr>>,
                                                                          And<RPMLineAdjustment.lineNbr, Equal<Required<SOLine.lineNbr>>>>>>
                                                                         .Select(Base, originalLine.OrderType, originalLine.OrderNbr, originalLine.LineNbr);

            foreach (PXResult<RPMLineAdjustment> result in lineAdjustments)
            {
                RPMLineAdjustment adjustmentLine = (RPMLineAdjustment)result;
                CopyAdjustmentLines(newARTranLine, adjustmentLine);
            }
        }

        /// <summary>
        /// Copies a Line Adjustment from the sales order line to the current invoice and links it to the invoice line.
        /// </summary>
        private void CopyAdjustmentLines(ARTran newARTranLine, RPMLineAdjustment adjustmentLine)
        {
            RPMLineAdjustmentMaint graph = PXGraph.CreateInstance<RPMLineAdjustmentMaint>();
            RPMLineAdjustment adjustmentLineCopy = new RPMLineAdjustment();

            adjustmentLineCopy.AdjustmentAmount = adjustmentLine.AdjustmentAmount;
            // The copied amount becomes the invoice's original, so a later revert returns to the
            // amount taken from the sales order, not to the order's own original.
            adjustmentLineCopy.OriginalAdjustmentAmount = adjustmentLine.AdjustmentAmount;
            adjustmentLineCopy.AffectsMargin = adjustmentLine.AffectsMargin;
            adjustmentLineCopy.CreditGLAccountID = adjustmentLine.CreditGLAccountID;
            adjustmentLineCopy.CreditSubaccount = adjustmentLine.CreditSubaccount;
            adjustmentLineCopy.DebitGLAccountID = adjustmentLine.DebitGLAccountID;
            adjustmentLineCopy.DebitSubaccount = adjustmentLine.DebitSubaccount;
            adjustmentLineCopy.IsEditable = adjustmentLine.IsEditable;
            adjustmentLineCopy.LineNbr = newARTranLine.LineNbr;
            adjustmentLineCopy.ModifyUnitPrice = adjustmentLine.ModifyUnitPrice;
            adjustmentLineCopy.Name = adjustmentLine.Name;
            // Key fields come from the current invoice and its new line, so the copy belongs to
            // them rather than to the order.
            adjustmentLineCopy.RefNbr = Base.Document.Current.RefNbr;
            adjustmentLineCopy.TranType = Base.Document.Current.DocType;
            adjustmentLineCopy.TrackAdjustments = adjustmentLine.TrackAdjustments;
            adjustmentLineCopy = graph.RPMLineAdjustments.Insert(adjustmentLineCopy);
            // The copy is saved in its own graph right away, apart from the invoice's save.
            graph.Actions.PressSave();

            PXParentAttribute.SetParent(RPMLineAdjustments.Cache, adjustmentLineCopy, typeof(ARTran), newARTranLine);

        }

        /// <summary>
        /// This method is used when pricing is successful on a line to clear out the RPM fields in the extension
        /// and sets the line back to not being a manual price in case if it was loved from the SalesOrder.
        /// </summary>
        private void ClearOutRPMLineValues(PXCache cache, ARTran line)
        {
            line.ManualPrice = false;
            line.GetExtension<RPMARTranExtension>().UsrRPMModifiedUnitPrice = null;
            line.GetExtension<RPMARTranExtension>().UsrRPMCustomerPriceClassID = null;
            line.GetExtension<RPMARTranExtension>().UsrRPMDiagnosticsID = null;
            line.GetExtension<RPMARTranExtension>().UsrRPMIsPriceFound = null;
            line.GetExtension<RPMARTranExtension>().UsrRPMUnitPriceMarginCalculation = null;
            line.GetExtension<RPMARTranExtension>().UsrRPMMarginPercent = null;
            line.GetExtension<RPMARTranExtension>().UsrRPMItemCost = null;

            cache.SetValue<ARTran.manualPrice>(line, false);
            cache.SetValueExt<RPMARTranExtension.usrRPMModifiedUnitPrice>(line, null);
            cache.SetValueExt<RPMARTranExtension.usrRPMCustomerPriceClassID>(line, null);
            cache.SetValueExt<RPMARTranExtension.usrRPMDiagnosticsID>(line, null);
            cache.SetValueExt<RPMARTranExtension.usrRPMIsPriceFound>(line, null);
            cache.SetValueExt<RPMARTranExtension.usrRPMUnitPriceMarginCalculation>(line, null);
            cache.SetValueExt<RPMARTranExtension.usrRPMMarginPercent>(line, null);
            cache.SetValueExt<RPMARTranExtension.usrRPMItemCost>(line, null);
            cache.IsDirty = true;
        }

        /// <summary>
        /// Delete all the RPMLineAdjustments associated with this row from being re-used again
        /// when the price is adjusted.
        /// </summary>
        private void DeleteAdjustmentLines(int? lineNumber)
        {
            if (lineNumber != null)
            {
                PXResultset<RPMLineAdjustment> lineAdjustments = PXSelect<RPMLineAdjustment,
                                                                      Where<RPMLineAdjustment.tranType, Equal<Current<ARTran.tranType>>,
                                                                          And<RPMLineAdjustment.refNbr, Equal<Current<ARTran.refNbr>>,
                                                                          And<RPMLineAdjustment.lineNbr, Equal<Required<ARTran.lineNbr>>>>>>
                                                                         .Select(Base, lineNumber);

                foreach (PXResult<RPMLineAdjustment> result in lineAdjustments)
                {
                    RPMLineAdjustment adjustmentLine = (RPMLineAdjustment)result;
                    RPMLineAdjustments.Delete(adjustmentLine);
                }
            }
        }

        #endregion

    }
}
