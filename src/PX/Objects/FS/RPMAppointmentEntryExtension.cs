/*
 * Adds pricing behaviour to the appointment entry graph, controlled by the RPMSetting row for the
 * current branch. Unit price defaulting puts the line, the line adjustments view, the graph and
 * the currency into PXContext slots, runs the base handler, and then clears those slots.
 * Recalculation adds whole-document slots and re-defaults each line, so that handler runs once per
 * line. Other actions show diagnostics, send a one-line XML price preview, and revert a line's
 * adjustments. Editing an adjustment amount, once confirmed, shifts the line's unit price and
 * margin by the difference. Private helpers copy priced values and adjustments from a service
 * order line.
 */
using PX.Common;
using PX.Data;
using PX.Data.BQL.Fluent;
using PX.Objects.AR;
using PX.Objects.CM;
using PX.Objects.CR;
using PX.Objects.SO;
using IxraTia;
using IxraTia.Common;
using IxraTia.DACs;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace PX.Objects.FS
{
    public class RPMAppointmentEntryExtension : PXGraphExtension<AppointmentEntry>
    {
        public PXFilter<RPMCustomPanel> RPMHybridPromptPanel;
        /// <summary>
        /// Each PXAction field is bound by name to the handler method below that has the same name
        /// with a lower-case first letter.
        /// </summary>
        public PXAction<FSAppointment> RPMRecalculatePrices;
        public PXAction<FSAppointment> RPMViewDiagnostics;
        public PXAction<FSAppointmentDet> RPMRevertLinePrice;
        public PXAction<FSAppointmentDet> RPMPricePreview;

        /// <summary>
        /// Each slot is filled only if it is empty, so a value an outer caller already placed there
        /// is kept while the base handler runs. The slots make the line, the adjustments view, the
        /// graph and the currency reachable through PXContext during InvokeBaseHandler.
        /// </summary>
        protected virtual void FSAppointmentDet_CuryUnitPrice_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e, PXFieldDefaulting InvokeBaseHandler)
        {
            FSAppointmentDet line = e.Row as FSAppointmentDet;

            IBqlTable docLine = PXContext.GetSlot<IBqlTable>("RPMDocumentLine");

            if (docLine == null)
            {
                PXContext.SetSlot<IBqlTable>("RPMDocumentLine", line);
            }

            object dataView = PXContext.GetSlot<object>("RPMLineAdjustmentsDataView");

            if (dataView == null)
            {
                PXContext.SetSlot<object>("RPMLineAdjustmentsDataView", RPMLineAdjustments);
            }

            PXGraph currentGraph = PXContext.GetSlot<PXGraph>("RPMCurrentGraph");

            if (currentGraph == null)
            {
                PXContext.SetSlot<PXGraph>("RPMCurrentGraph", this.Base);
            }

            string currency = PXContext.GetSlot<string>("RPMCurrencyCode");

            if (currency == null)
            {
                // AppointmentRecords.Current must not be null here, or this access throws
                // before the base handler runs.
                PXContext.SetSlot<string>("RPMCurrencyCode", this.Base.AppointmentRecords.Current.CuryID);
            }

            // The actual unit price defaulting happens here, with all four slots set.
            InvokeBaseHandler(sender, e);

            // These four slots are cleared whether this call set them or an outer caller did.
            // During rPMRecalculatePrices, each line's defaulting therefore sets them again for
            // its own line.
            PXContext.ClearSlot("RPMCurrencyCode");
            PXContext.ClearSlot("RPMCurrentGraph");
            PXContext.ClearSlot("RPMLineAdjustmentsDataView");
            PXContext.ClearSlot("RPMDocumentLine");
        }

        #region Actions
        #region RPMRecalculatePrices Click
        /// <summary>
        /// Re-defaults the unit price of every line of the current appointment in one pass, with
        /// multi-line context held in PXContext.
        /// </summary>
        [PXUIField(DisplayName = "Recalculate Prices - RPM", Enabled = true)]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable rPMRecalculatePrices(PXAdapter adapter)
        {
            PXCache cache = this.Base.AppointmentDetails.Cache;

            FSAppointment appointment = this.Base.AppointmentRecords.Current;

            // The response slot is reset before any line is priced, and the multi-line flag stays
            // set for the whole loop.
            PXContext.SetSlot<string>("RPMFullResponse", string.Empty);
            PXContext.SetSlot<bool>("RPMRecalcWithMultiLine", true);

            // Lines are selected by the appointment's service order type and RefNbr.
            PXResultset<FSAppointmentDet> fsAppointmentDetail = PXSelect<FSAppointmentDet, Where<FSAppointmentDet.srvOrdType,
                                                     Equal<Required<FSAppointment.srvOrdType>>, And<FSAppointmentDet.refNbr,
                                                     Equal<Required<FSAppointment.refNbr>>>>,
                                                        OrderBy<Asc<FSAppointmentDet.lineNbr>>>.Select(this.Base, appointment.SrvOrdType, appointment.RefNbr);

            // The whole ordered result set is exposed for the duration of the loop, so each line's
            // defaulting can see the full document.
            PXContext.SetSlot<object>("RPMFullDocument", fsAppointmentDetail);

            foreach (PXResult<FSAppointmentDet> item in fsAppointmentDetail)
            {
                FSAppointmentDet fsAppointmentDetailItem = item;
                // SetDefaultExt raises FieldDefaulting for curyUnitPrice, which runs
                // FSAppointmentDet_CuryUnitPrice_FieldDefaulting above for this line.
                cache.SetDefaultExt<FSAppointmentDet.curyUnitPrice>(fsAppointmentDetailItem);
            }

            // Cleared only after the last line, so every line in the loop sees the same document
            // and flag.
            PXContext.ClearSlot("RPMFullDocument");
            PXContext.ClearSlot("RPMRecalcWithMultiLine");
            PXContext.ClearSlot("RPMFullResponse");

            return adapter.Get();
        }
        #endregion

        #region RPMViewDiagnostics Click

        [PXUIField(DisplayName = "View Diagnostics", Enabled = true)]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable rPMViewDiagnostics(PXAdapter adapter)
        {
            // The implicit conversion from the result set yields the first RPMSetting row for the
            // current branch.
            RPMSetting rpmSetting = PXSelect<RPMSetting, Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(this.Base);

            if (rpmSetting.VerifyRPMPricing())
            {
                // The null-conditional chain gives a null id when there is no current line or no
                // extension, and viewDiagnostics receives that null.
                int? diagnosticsId = this.Base.AppointmentDetails.Current?.GetExtension<RPMFSAppointmentDetExtension>()?.UsrRPMDiagnosticsID;

                // A false return means no diagnostics could be shown for the current line, so a
                // warning dialog is shown instead.
                if (!RPMFormHelper.viewDiagnostics(rpmSetting, diagnosticsId))
                {
                    this.Base.AppointmentRecords.Ask("Warning", "Diagnostics are not available for the line selected.",
                        MessageButtons.OK, MessageIcon.Warning);
                }
            }

            return adapter.Get();
        }

        #endregion


        #region Revert Price
        /// <summary>
        /// Hidden in the UI. When pricing is verified, it restores the current line's adjustments
        /// to their original amounts.
        /// </summary>
        [PXUIField(DisplayName = "Revert Price", Visible = false)]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable rPMRevertLinePrice(PXAdapter adapter)
        {
            RPMSetting rpmSetting = PXSelect<RPMSetting, Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(this.Base);

            if (rpmSetting.VerifyRPMPricing())
            {
                FSAppointmentDet currentLine = this.Base.AppointmentDetails.Current;

                DefaultLinePricesToOriginal(currentLine);
            }

            return adapter.Get();
        }

        #endregion

        #region Price Preview
        [PXUIField(DisplayName = "Price Preview", Enabled = true)]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable rPMPricePreview(PXAdapter adapter)
        {
            RPMSetting rpmSetting = PXSelect<RPMSetting, Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(this.Base);

            FSAppointmentDet currentLine = this.Base.AppointmentDetails.Current;

            // Exits without building a request when pricing is not verified for the branch or no
            // detail line is selected.
            if (!rpmSetting.VerifyRPMPricing() || currentLine == null)
            {
                return adapter.Get();
            }
            RPMPricingDiagnosticsInq pricingDiagInq = PXGraph.CreateInstance<RPMPricingDiagnosticsInq>();

            // The request is an XML document with a single "Document" root, and one line is
            // appended to it under the "PRICEPREVIEW" tag.
            XmlDocument doc = new XmlDocument();
            XmlNode docNode = doc.CreateElement("Document");
            doc.AppendChild(docNode);
            string currency = this.Base.AppointmentRecords.Current.CuryID;
            int? customerId = this.Base.AppointmentRecords.Current.CustomerID;

            // When UsrGetPriceOption equals 1, the line is added with explicit customer,
            // inventory, site, currency, quantity and UOM values. Any other value uses
            // AddDocumentLine. A null unit price is sent as 0 in both cases.
            if (rpmSetting.UsrGetPriceOption == 1)
            {
                PricingHelper.AddDocumentLineFriendlyNames(pricingDiagInq, rpmSetting, currentLine, "PRICEPREVIEW", customerId, currentLine.InventoryID, currentLine.SiteID, currency,
                                                            currentLine.Qty, currentLine.UOM, currentLine.CuryUnitPrice ?? 0.0m, ref doc);
            }
            else
            {
                PricingHelper.AddDocumentLine(pricingDiagInq, rpmSetting, currentLine, currency, currentLine.CuryUnitPrice ?? 0.0m, customerId, ref doc, "PRICEPREVIEW");
            }

            PricingHelper.CallPricePreview(rpmSetting, doc);

            return adapter.Get();
        }

        #endregion

        #endregion Actions

        #region Events

        /// <summary>
        /// The base handler runs first. When the branch prices by customer price class, the new
        /// line is then stamped with the price class of the appointment's customer and service
        /// order location.
        /// </summary>
        protected void FSAppointmentDet_RowInserting(PXCache cache, PXRowInsertingEventArgs e, PXRowInserting InvokeBaseHandler)
        {
            if (InvokeBaseHandler != null)
            {
                InvokeBaseHandler(cache, e);
            }

            FSAppointmentDet row = (FSAppointmentDet)e.Row;

            RPMSetting rpmSetting = PXSelect<RPMSetting, Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(this.Base);

            if (rpmSetting.VerifyRPMPricing())
            {
                if (rpmSetting.PricingModeID == PricingModeIDAttribute.CustomerPriceClass)
                {
                    int? customerAccount = this.Base.AppointmentRecords.Current.CustomerID;
                    int? customerLocation = this.Base.ServiceOrderRelated.Current.LocationID;

                    // The price class is looked up for the pair of the appointment's customer and
                    // the related service order's location.
                    LocationExtAddress customerAndLocation = PXSelect<LocationExtAddress, Where<LocationExtAddress.locationBAccountID, Equal<Required<Customer.bAccountID>>,
                                                                                    And<LocationExtAddress.locationID, Equal<Required<Location.locationID>>>>>
                                                            .Select(this.Base, customerAccount, customerLocation);

                    row.GetExtension<RPMFSAppointmentDetExtension>().UsrRPMCustomerPriceClassID = customerAndLocation.CPriceClassID;
                }
            }
        }

        /// <summary>
        /// When the discount changes, the unit price is re-defaulted, which runs the
        /// FieldDefaulting handler above and reprices the line.
        /// </summary>
        protected void FSAppointmentDet_DiscountID_FieldUpdated(PXCache cache, PXFieldUpdatedEventArgs e, PXFieldUpdated InvokeBaseHandler)
        {
            InvokeBaseHandler(cache, e);

            FSAppointmentDet row = (FSAppointmentDet)e.Row;

            string newDiscount = row.DiscountID;

            // A null old value is compared as an empty string, so the comparison is done on
            // strings.
            string oldDiscount = e.OldValue?.ToString() ?? string.Empty;

            if (newDiscount != oldDiscount)
            {
                cache.SetDefaultExt<FSAppointmentDet.curyUnitPrice>(row);
            }
        }

        /// <summary>
        /// This whole handler, including the base handler, runs only when pricing is verified for
        /// the branch. It runs before the new amount is stored, so the row still holds the old
        /// amount.
        /// </summary>
        protected void RPMLineAdjustment_AdjustmentAmount_FieldUpdating(PXCache cache, PXFieldUpdatingEventArgs e, PXFieldUpdating InvokeBaseHandler)
        {
            RPMSetting rpmSetting = PXSelect<RPMSetting, Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(this.Base);

            if (rpmSetting.VerifyRPMPricing())
            {
                if (InvokeBaseHandler != null)
                {
                    InvokeBaseHandler(cache, e);
                }

                // The original amount is read from the adjustment being edited.
                RPMLineAdjustment currentAdjustment = e.Row as RPMLineAdjustment;

                decimal? originalAdjustAmount = currentAdjustment?.AdjustmentAmount;

                decimal? newAdjustAmount = (decimal?)e.NewValue;

                if (newAdjustAmount != originalAdjustAmount)
                {
                    // Clearing an amount that had a value is refused: the old amount is restored
                    // and the update is cancelled.
                    if (newAdjustAmount == null && originalAdjustAmount != null)
                    {
                        e.NewValue = originalAdjustAmount;
                        e.Cancel = true;
                    }
                    else
                    {
                        // In the else branch, the new amount cannot be null: a null new value with
                        // a null original counts as equal, and a null new value with a non-null
                        // original is handled above.
                        WebDialogResult editResult = this.Base.AppointmentRecords.Ask("Warning", "Editing a Price Adjustment will NOT recalculate other adjustment amounts that are dependent on this one." +
                            "Also, Diagnostics will not reflect any changes you make here." +
                            "Do you want to continue?",
                            MessageButtons.YesNo, MessageIcon.Warning);

                        if (editResult == WebDialogResult.Yes)
                        {
                            var currentLine = this.Base.AppointmentDetails.Current;
                            PXCache detailCache = this.Base.AppointmentDetails.Cache;

                            // The line is flagged as manual price before its unit price is changed
                            // here.
                            detailCache.SetValueExt<FSAppointmentDet.manualPrice>(currentLine, true);

                            // The adjustment still carries its old amount at this point, and
                            // UpdateMarginAndUnitPrice uses it to work out the increment.
                            UpdateMarginAndUnitPrice(detailCache, currentAdjustment, newAdjustAmount.Value);

                            detailCache.Update(currentLine);
                        }
                        else if (editResult == WebDialogResult.No)
                        {
                            // On No the edit is undone. Any other answer leaves the new value in
                            // place without changing the line's price.
                            e.NewValue = originalAdjustAmount;
                            e.Cancel = true;
                        }
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Moves AppointmentDetails.Current's unit price by the difference between the adjustment's
        /// stored amount and newAdjustmentAmount. When the adjustment affects margin, it also
        /// updates the margin figures. Example: stored amount 5, new amount 8, unit price 100 gives
        /// an increment of 3 and a new unit price of 103.
        /// </summary>
        private void UpdateMarginAndUnitPrice(PXCache FSAppointmentDetCache, RPMLineAdjustment currentAdjustment, decimal newAdjustmentAmount)
        {
            FSAppointmentDet currentLine = this.Base.AppointmentDetails.Current;

            // A null stored amount counts as 0, so the whole new amount becomes the increment.
            var currentAmount = currentAdjustment?.AdjustmentAmount ?? 0.0m;
            decimal adjustmentIncrement = 0.0m;

            if (currentAmount != newAdjustmentAmount)
            {
                adjustmentIncrement = newAdjustmentAmount - currentAmount;
            }

            var modifiedUnitPrice = currentLine.CuryUnitPrice ?? 0.0m;

            if (currentAdjustment.AffectsMargin.GetValueOrDefault())
            {
                var itemCost = currentLine.GetExtension<RPMFSAppointmentDetExtension>().UsrRPMItemCost ?? 0.0m;
                // Example: a margin basis of 100 plus the increment 3 gives 103. With an item cost
                // of 60, the margin becomes (103 - 60) / 103, about 0.4175, stored as that ratio.
                var unitPriceMarginCalculation = (currentLine.GetExtension<RPMFSAppointmentDetExtension>().UsrRPMUnitPriceMarginCalculation ?? 0.0m) + adjustmentIncrement;

                // A basis of exactly 0 would divide by zero, so in that case both margin fields
                // are left unchanged while the unit price is still moved.
                if (unitPriceMarginCalculation != 0)
                {
                    var newMargin = (unitPriceMarginCalculation - itemCost) / unitPriceMarginCalculation;

                    FSAppointmentDetCache.SetValueExt<RPMFSAppointmentDetExtension.usrRPMUnitPriceMarginCalculation>(currentLine, unitPriceMarginCalculation);

                    FSAppointmentDetCache.SetValueExt<RPMFSAppointmentDetExtension.usrRPMMarginPercent>(currentLine, newMargin);
                }
            }

            modifiedUnitPrice = modifiedUnitPrice + adjustmentIncrement;

            FSAppointmentDetCache.SetValueExt<FSAppointmentDet.curyUnitPrice>(currentLine, modifiedUnitPrice);
            // The new currency price is converted to base currency through the row's currency
            // settings, so CuryUnitPrice and UnitPrice stay consistent.
            PXCurrencyAttribute.CuryConvBase(FSAppointmentDetCache, currentLine, modifiedUnitPrice, out decimal baseUnitPrice);
            FSAppointmentDetCache.SetValueExt<FSAppointmentDet.unitPrice>(currentLine, baseUnitPrice);
            FSAppointmentDetCache.SetValueExt<RPMFSAppointmentDetExtension.usrRPMModifiedUnitPrice>(currentLine, modifiedUnitPrice);
            // Marks the detail cache as changed so the graph treats these field updates as pending
            // changes.
            FSAppointmentDetCache.IsDirty = true;
        }

        /// <summary>
        /// Acts only on lines that have a diagnostics id. It restores each of the line's
        /// adjustments to its original amount and reverses their effect on the price.
        /// </summary>
        private void DefaultLinePricesToOriginal(FSAppointmentDet currentLine)
        {
            if (currentLine.GetExtension<RPMFSAppointmentDetExtension>().UsrRPMDiagnosticsID != null)
            {
                PXCache<FSAppointmentDet> FSAppointmentDetCache = (PXCache<FSAppointmentDet>)this.Base.AppointmentDetails.Cache;

                // Adjustments are matched by the line's RefNbr and LineNbr only.
                PXResultset<RPMLineAdjustment> selLineAdj = PXSelect<RPMLineAdjustment, Where<RPMLineAdjustment.refNbr, Equal<Required<FSAppointment.refNbr>>,
                                                                                    And<RPMLineAdjustment.lineNbr, Equal<Required<FSAppointmentDet.lineNbr>>>>>
                                                            .Select(this.Base, currentLine.RefNbr, currentLine.LineNbr);

                foreach (RPMLineAdjustment adjustment in selLineAdj)
                {
                    // This must run before the amount is overwritten below, because the increment
                    // is computed from the current amount. Example: amount 8 and original 5 give
                    // -3. It updates AppointmentDetails.Current, which is the line that
                    // rPMRevertLinePrice passes in.
                    UpdateMarginAndUnitPrice(FSAppointmentDetCache, adjustment, adjustment.OriginalAdjustmentAmount.GetValueOrDefault());

                    adjustment.AdjustmentAmount = adjustment.OriginalAdjustmentAmount;

                    RPMLineAdjustments.Update(adjustment);
                }

                FSAppointmentDetCache.Update(currentLine);
            }
        }

        /// <summary>
        /// Copies a service order line's price, base price, RPM pricing fields and adjustments onto
        /// an appointment line, and flags that line as manual price.
        /// </summary>
        private void CopyRPMValues(PXCache cache, FSAppointmentDet row, FSSODet serviceOrderDet)
        {
            this.Base.AppointmentDetails.Cache.SetValueExt<FSAppointmentDet.manualPrice>(row, true);

            decimal modifiedUnitPrice = serviceOrderDet.CuryUnitPrice ?? 0.0m;

            this.Base.AppointmentDetails.Cache.SetValueExt<FSAppointmentDet.curyUnitPrice>(row, modifiedUnitPrice);
            PXCurrencyAttribute.CuryConvBase(this.Base.AppointmentDetails.Cache, row, modifiedUnitPrice, out decimal baseUnitPrice);
            this.Base.AppointmentDetails.Cache.SetValueExt<FSAppointmentDet.unitPrice>(row, baseUnitPrice);
            this.Base.AppointmentDetails.Cache.SetValueExt<RPMFSAppointmentDetExtension.usrRPMModifiedUnitPrice>(row, serviceOrderDet.GetExtension<RPMFSSODetExtension>().UsrRPMModifiedUnitPrice);
            this.Base.AppointmentDetails.Cache.SetValueExt<RPMFSAppointmentDetExtension.usrRPMCustomerPriceClassID>(row, serviceOrderDet.GetExtension<RPMFSSODetExtension>().UsrRPMCustomerPriceClassID);
            this.Base.AppointmentDetails.Cache.SetValueExt<RPMFSAppointmentDetExtension.usrRPMDiagnosticsID>(row, serviceOrderDet.GetExtension<RPMFSSODetExtension>().UsrRPMDiagnosticsID);
            this.Base.AppointmentDetails.Cache.SetValueExt<RPMFSAppointmentDetExtension.usrRPMIsPriceFound>(row, serviceOrderDet.GetExtension<RPMFSSODetExtension>().UsrRPMIsPriceFound);
            this.Base.AppointmentDetails.Cache.SetValueExt<RPMFSAppointmentDetExtension.usrRPMUnitPriceMarginCalculation>(row, serviceOrderDet.GetExtension<RPMFSSODetExtension>().UsrRPMUnitPriceMarginCalculation);
            this.Base.AppointmentDetails.Cache.SetValueExt<RPMFSAppointmentDetExtension.usrRPMMarginPercent>(row, serviceOrderDet.GetExtension<RPMFSSODetExtension>().UsrRPMMarginPercent);
            this.Base.AppointmentDetails.Cache.SetValueExt<RPMFSAppointmentDetExtension.usrRPMItemCost>(row, serviceOrderDet.GetExtension<RPMFSSODetExtension>().UsrRPMItemCost);

            this.Base.AppointmentDetails.Cache.IsDirty = true;

            // The source adjustments are those stored under the service order line's RefNbr and
            // LineNbr. SOLine fields only type the query parameters here.
            PXResultset<RPMLineAdjustment> selLineAdj = PXSelect<RPMLineAdjustment, Where<RPMLineAdjustment.refNbr, Equal<Required<SOLine.orderNbr>>,
                                                                                And<RPMLineAdjustment.lineNbr, Equal<Required<SOLine.lineNbr>>>>>
                                                        .Select(this.Base, serviceOrderDet.RefNbr, serviceOrderDet.LineNbr);

            foreach (PXResult<RPMLineAdjustment> item in selLineAdj)
            {
                RPMLineAdjustment adjustmentLine = (RPMLineAdjustment)item;

                CopyAdjustmentLines(row, adjustmentLine);
            }
        }

        /// <summary>
        /// Creates an adjustment for the appointment line with the appointment's RefNbr, LineNbr
        /// and TranType. OriginalAdjustmentAmount takes the source's current amount, so a later
        /// revert on the appointment returns to the value at copy time.
        /// </summary>
        private void CopyAdjustmentLines(FSAppointmentDet row, RPMLineAdjustment adjustmentLine)
        {
            RPMLineAdjustment lineToAdd = new RPMLineAdjustment()
            {
                AdjustmentAmount = adjustmentLine.AdjustmentAmount,
                OriginalAdjustmentAmount = adjustmentLine.AdjustmentAmount,
                AffectsMargin = adjustmentLine.AffectsMargin,
                CreditGLAccountID = adjustmentLine.CreditGLAccountID,
                CreditSubaccount = adjustmentLine.CreditSubaccount,
                DebitGLAccountID = adjustmentLine.DebitGLAccountID,
                DebitSubaccount = adjustmentLine.DebitSubaccount,
                IsEditable = adjustmentLine.IsEditable,
                LineNbr = row.LineNbr,
                ModifyUnitPrice = adjustmentLine.ModifyUnitPrice,
                Name = adjustmentLine.Name,
                RefNbr = row.RefNbr,
                TranType = row.TranType,
                TrackAdjustments = adjustmentLine.TrackAdjustments
            };

            RPMLineAdjustments.Insert(lineToAdd);
            // Links the inserted adjustment to the appointment line as its parent in the
            // adjustments cache.
            PXParentAttribute.SetParent(RPMLineAdjustments.Cache, lineToAdd, typeof(FSAppointmentDet), row);
        }

        #endregion Private Methods

        #region Selects Declaration        

        /// <summary>
        /// Adjustments for the currently selected detail line, matched on RefNbr and LineNbr from
        /// Current. The defaulting handler places this view in a PXContext slot, and the revert and
        /// copy helpers update and insert through it.
        /// </summary>
        public SelectFrom<RPMLineAdjustment>
            .Where<RPMLineAdjustment.refNbr.IsEqual<FSAppointmentDet.refNbr.FromCurrent>
            .And<RPMLineAdjustment.lineNbr.IsEqual<FSAppointmentDet.lineNbr.FromCurrent>>>.View RPMLineAdjustments;
        #endregion Selects Declarations
    }
}
