/*
 * Adds pricing actions and line-copy logic to the sales invoice entry graph. Each action loads the
 * pricing settings row for the user's current branch and works on the selected invoice line: it
 * shows diagnostics, reverts the price, or sends a price preview built as an XML document. When an
 * invoice line is inserted from a sales order line, the order line's pricing fields and adjustment
 * rows are copied onto it. Reverting walks the line's adjustment rows and moves the unit price,
 * and possibly the margin fields, back by each row's difference between current and original
 * amount.
 */
using System.Collections;
using System.Xml;
using PX.Objects.SO;
using IxraTia.DACs;
using PX.Common;
using PX.Data;
using PX.Data.BQL;
using IxraTia;
using IxraTia.Common;
using System.Collections.Generic;
using PX.Objects.AR;
using PX.Data.BQL.Fluent;

namespace PX.Objects.SO
{
    public class RPMSOInvoiceEntryExtension: PXGraphExtension<SOInvoiceEntry>
    {
        /// <summary>
        /// Adjustments for the current invoice line, matched by reference number, line number and type.
        /// </summary>
        public FbqlSelect<SelectFromBase<RPMLineAdjustment,TypeArrayOf<IFbqlJoin>.Empty>.Where<BqlChainableConditionBase<TypeArrayOf<IBqlBinary>.FilledWith<And<Compare<RPMLineAdjustment.refNbr,Equal<BqlField<ARTran.refNbr,IBqlString>.FromCurrent>>>>>.And<BqlOperand<RPMLineAdjustment.lineNbr,IBqlInt>.IsEqual<BqlField<ARTran.lineNbr,IBqlInt>.FromCurrent>>.And<BqlOperand<RPMLineAdjustment.tranType,IBqlString>.IsEqual<BqlField<ARTran.tranType,IBqlString>.FromCurrent>>>, RPMLineAdjustment>.View RPMLineAdjustments;

        /// <summary>
        /// Each action is bound to the handler method of the same name with a lower-case first
        /// letter, which runs when its button is pressed.
        /// </summary>
        public PXAction<ARTran> RPMViewDiagnostics;
        public PXAction<ARTran> RPMRevertLinePrice;
        public PXAction<ARTran> RPMPricePreview;

        [PXUIField(DisplayName = "View Diagnostics", Enabled = true)]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable rPMViewDiagnostics(PXAdapter adapter)
        {
            // Converting the result set to a single row gives the first match, or null when the
            // branch has no settings. The helper below receives it either way.
            RPMSetting settings = PXSelect<RPMSetting, Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(Base);

            var currLine = Base.Transactions.Current;

            // With no selected line, the code is null rather than an exception, so the helper
            // decides whether anything can be shown.
            int? diagnosticCode = currLine?.GetExtension<RPMARTranExtension>()?.UsrRPMDiagnosticsID;

            // A false result means nothing could be shown for this line, so a warning with a
            // single OK button is raised on the header view.
            if (!RPMFormHelper.viewDiagnostics(settings, diagnosticCode))
            {
                Base.Document.Ask("Warning", "Diagnostics are not available for the line selected.", MessageButtons.OK, MessageIcon.Warning, true);

            }

            return adapter.Get();
        }

        [PXUIField(DisplayName = "Revert Price")]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable rPMRevertLinePrice(PXAdapter adapter)
        {
            RPMSetting settings = PXSelect<RPMSetting, Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(Base);

            // Nothing is reverted unless the branch settings pass verification.
            if (RPMSettingExtensions.VerifyRPMPricing(settings))
            {
                var currLine = Base.Transactions.Current;

                if (currLine != null)
                {
                    DefaultLinePricesToOriginal(currLine);
                }
            }
            return adapter.Get();
        }

        [PXUIField(DisplayName = "Price Preview", Enabled = true)]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable rPMPricePreview(PXAdapter adapter)
        {
            RPMSetting settings = PXSelect<RPMSetting, Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(Base);

            var currLine = Base.Transactions.Current;
            // Without valid settings or a selected line, the action returns without building or
            // sending a request.
            if (!RPMSettingExtensions.VerifyRPMPricing(settings) || currLine == null)
            {
                return adapter.Get();
            }

            // A fresh diagnostics inquiry graph is handed to the line builders below.
            RPMPricingDiagnosticsInq graph = PXGraph.CreateInstance<RPMPricingDiagnosticsInq>();

            XmlDocument doc = new XmlDocument();

            // The request is an XML document with a root element named Document. The builders
            // below add the line to it by reference.
            XmlNode documentXml = doc.CreateElement("Document");
            doc.AppendChild(documentXml);

            // The currency comes from the invoice header, not from the line.
            var currencyID = Base.Document.Current.CuryID;

            // A setting value of 1 selects the builder that also takes site, quantity and unit of
            // measure. Any other value uses the shorter builder. Both receive the line's unit
            // price with null treated as 0.
            if (settings.UsrGetPriceOption == 1)
            {
                PricingHelper.AddDocumentLineFriendlyNames(graph, settings, currLine, "PRICEPREVIEW"
                    , currLine.CustomerID, currLine.InventoryID, currLine.SiteID, currencyID, currLine.Qty, currLine.UOM, currLine.CuryUnitPrice.GetValueOrDefault(), ref doc);
            }
            else
            {
                PricingHelper.AddDocumentLine(graph, settings, currLine, currencyID, currLine.CuryUnitPrice.GetValueOrDefault(), currLine.CustomerID, ref doc, "PRICEPREVIEW");
            }

            // The document is sent only after the line has been added to it.
            PricingHelper.CallPricePreview(settings, doc);
            return adapter.Get();
        }

        /// <summary>
        /// Runs after each invoice line is inserted into the cache. Pricing data is copied only for
        /// lines that came from a sales order line and have no diagnostics ID yet, so a line
        /// already carrying pricing is not overwritten. The settings are read only in that case.
        /// </summary>
        protected void ARTran_RowInserted(PXCache cache, PXRowInsertedEventArgs e)
        {
            ARTran invoiceLine = (ARTran)e.Row;

            if (invoiceLine == null)
                return;

            int? diagnosticCode = invoiceLine.GetExtension<RPMARTranExtension>().UsrRPMDiagnosticsID;

            if (invoiceLine.SOOrderLineNbr.HasValue && invoiceLine.SOOrderNbr != null && !diagnosticCode.HasValue)
            {
                // Get the Pricing Settings
                // Verify the Settings Are OK
                RPMSetting settings = PXSelect<RPMSetting, Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(Base);

                if (RPMSettingExtensions.VerifyRPMPricing(settings))
                {
                    //search the sales order line and copy pricing info
                    SOLine orderLine = PXSelect<SOLine,
                        Where<SOLine.orderType, Equal<Required<SOLine.orderType>>,
                         And<SOLine.orderNbr, Equal<Required<SOLine.orderNbr>>,
                         And<SOLine.lineNbr, Equal<Required<SOLine.lineNbr>>>>>
                        >.Select(Base, invoiceLine.SOOrderType, invoiceLine.SOOrderNbr, (int) invoiceLine.SOOrderLineNbr);

                    // An order line without a diagnostics ID carries no pricing data, so nothing
                    // is copied from it, not even its adjustments.
                    if (orderLine != null && orderLine.GetExtension<RPMSOLineExtension>().UsrRPMDiagnosticsID.HasValue)
                    {
                        CopyRPMFields(invoiceLine, orderLine);
                    }
                }

                
            }

        }

        /// <summary>
        /// Restores a priced line to its original adjustment amounts. For each adjustment row, the
        /// price change is applied first and the row's amount is reset second.
        /// UpdateMarginAndUnitPrice computes the change from the row's current amount, so resetting
        /// first would make every change zero and leave the price untouched. Lines without a
        /// diagnostics ID are left as they are.
        /// </summary>
        private void DefaultLinePricesToOriginal (ARTran currentLine)
        {
            if (currentLine.GetExtension<RPMARTranExtension>().UsrRPMDiagnosticsID.HasValue)
            {
                PXCache transactionCache = Base.Transactions.Cache;

                PXResultset<RPMLineAdjustment> lineAdjustments = PXSelect<
                    RPMLineAdjustment, 
                    Where<RPMLineAdjustment.tranType, Equal<Required<ARTran.tranType>>,
                          And<RPMLineAdjustment.refNbr, Equal<Required<ARTran.refNbr>>, 
                          And<RPMLineAdjustment.lineNbr, Equal<Required<ARTran.lineNbr>>>>>>
                    .Select(Base, currentLine.TranType, currentLine.RefNbr, currentLine.LineNbr);

                foreach (RPMLineAdjustment adjustmentLine in lineAdjustments)
                {
                    UpdateMarginAndUnitPrice(transactionCache, 
                        adjustmentLine, 
                        adjustmentLine.OriginalAdjustmentAmount.GetValueOrDefault()
                        );

                    adjustmentLine.AdjustmentAmount = adjustmentLine.OriginalAdjustmentAmount;
                    RPMLineAdjustments.Update(adjustmentLine);
                }

                // The line goes through the cache's Update once, after all rows have been applied.
                transactionCache.Update(currentLine);
            }
        }

        /// <summary>
        /// Shifts the current invoice line's unit price by the difference between the adjustment's
        /// current amount and the new one. For example, a current amount of 5 and a new amount of 2
        /// give a change of -3, so a unit price of 100 becomes 97. It works on
        /// Base.Transactions.Current rather than on a passed line, so callers must make the target
        /// line current first.
        /// </summary>
        private void UpdateMarginAndUnitPrice(PXCache invoiceLineCache, RPMLineAdjustment currentAdjustment, decimal newAdjustmentValue)
        {
            ARTran invoiceLine = Base.Transactions.Current;
            decimal currentAdjustmentValue = currentAdjustment?.AdjustmentAmount ?? 0;
            decimal changeInValue = 0;

            if (currentAdjustmentValue != newAdjustmentValue)
            {
                changeInValue = newAdjustmentValue - currentAdjustmentValue;
            }

            decimal currentLinePrice = invoiceLine.CuryUnitPrice.GetValueOrDefault();

            if (currentAdjustment.AffectsMargin == true)
            {
                decimal itemCost = invoiceLine.GetExtension<RPMARTranExtension>().UsrRPMItemCost.GetValueOrDefault();
                // The same change moves the margin price: 100 + (-3) = 97. With an item cost of
                // 70, the margin becomes (97 - 70) / 97, about 0.278.
                decimal unitPriceMargin = invoiceLine.GetExtension<RPMARTranExtension>().UsrRPMUnitPriceMarginCalculation.GetValueOrDefault() + changeInValue;

                if (unitPriceMargin != 0) // Prevent divide by zero error, if margin is zero then zero the margin % but leave the unit price alone
                {
                    decimal margin = (unitPriceMargin - itemCost) / unitPriceMargin;
                    invoiceLineCache.SetValueExt<RPMARTranExtension.usrRPMUnitPriceMarginCalculation>(invoiceLine, unitPriceMargin);
                    invoiceLineCache.SetValueExt<RPMARTranExtension.usrRPMMarginPercent>(invoiceLine, margin);
                }
            }

            currentLinePrice += changeInValue;
            // SetValue writes the unit price without raising field events. The modified unit price
            // is set with SetValueExt, which does raise them.
            invoiceLineCache.SetValue<ARTran.curyUnitPrice>(invoiceLine, currentLinePrice);
            invoiceLineCache.SetValueExt<RPMARTranExtension.usrRPMModifiedUnitPrice>(invoiceLine, currentLinePrice);
            // Marks the cache as changed so the edit counts as unsaved.
            invoiceLineCache.IsDirty = true;


        }

        /// <summary>
        /// Copies the seven pricing fields from the order line extension to the new invoice line
        /// through SetValueExt, then duplicates the order line's adjustment rows.
        /// </summary>
        private void CopyRPMFields(ARTran newARTranLine, SOLine originalLine)
        {
            Base.Transactions.Cache.SetValueExt<RPMARTranExtension.usrRPMModifiedUnitPrice>(newARTranLine, originalLine.GetExtension<RPMSOLineExtension>().UsrRPMModifiedUnitPrice);
            Base.Transactions.Cache.SetValueExt<RPMARTranExtension.usrRPMCustomerPriceClassID>(newARTranLine, originalLine.GetExtension<RPMSOLineExtension>().UsrRPMCustomerPriceClassID);
            Base.Transactions.Cache.SetValueExt<RPMARTranExtension.usrRPMDiagnosticsID>(newARTranLine, originalLine.GetExtension<RPMSOLineExtension>().UsrRPMDiagnosticsID);
            Base.Transactions.Cache.SetValueExt<RPMARTranExtension.usrRPMIsPriceFound>(newARTranLine, originalLine.GetExtension<RPMSOLineExtension>().UsrRPMIsPriceFound);
            Base.Transactions.Cache.SetValueExt<RPMARTranExtension.usrRPMUnitPriceMarginCalculation>(newARTranLine, originalLine.GetExtension<RPMSOLineExtension>().UsrRPMUnitPriceMarginCalculation);
            Base.Transactions.Cache.SetValueExt<RPMARTranExtension.usrRPMMarginPercent>(newARTranLine, originalLine.GetExtension<RPMSOLineExtension>().UsrRPMMarginPercent);
            Base.Transactions.Cache.SetValueExt<RPMARTranExtension.usrRPMItemCost>(newARTranLine, originalLine.GetExtension<RPMSOLineExtension>().UsrRPMItemCost);

            // also copy over any line adjustments
            PXResultset<RPMLineAdjustment> lineAdjustments = PXSelect<RPMLineAdjustment,
                        Where<RPMLineAdjustment.tranType, Equal<Required<SOLine.orderType>>,
                         And<RPMLineAdjustment.refNbr, Equal<Required<SOLine.orderNbr>>,
                         And<RPMLineAdjustment.lineNbr, Equal<Required<SOLine.lineNbr>>>>>
                        >.Select(Base, originalLine.OrderType, originalLine.OrderNbr, originalLine.LineNbr);

            foreach (RPMLineAdjustment adjustmentLine in lineAdjustments)
            {
                CopyAdjustmentLines(newARTranLine, adjustmentLine);
            }
        }

        /// <summary>
        /// Builds a new adjustment row for the invoice line. Both the amount and the original
        /// amount take the order row's current amount, so a later revert on the invoice returns to
        /// the amount at copy time, not to the order row's own original. The keys point to the
        /// invoice header's type and number and to the invoice line number.
        /// </summary>
        private void CopyAdjustmentLines(ARTran newARTranLine, RPMLineAdjustment adjustmentLine)
        {
            RPMLineAdjustment lineToAdd = new RPMLineAdjustment();

            lineToAdd.AdjustmentAmount = adjustmentLine.AdjustmentAmount;
            lineToAdd.OriginalAdjustmentAmount = adjustmentLine.AdjustmentAmount;
            lineToAdd.AffectsMargin = adjustmentLine.AffectsMargin;
            lineToAdd.CreditGLAccountID = adjustmentLine.CreditGLAccountID;
            lineToAdd.CreditSubaccount = adjustmentLine.CreditSubaccount;
            lineToAdd.DebitGLAccountID = adjustmentLine.DebitGLAccountID;
            lineToAdd.DebitSubaccount = adjustmentLine.DebitSubaccount;
            lineToAdd.IsEditable = adjustmentLine.IsEditable;
            lineToAdd.LineNbr = newARTranLine.LineNbr;
            lineToAdd.ModifyUnitPrice = adjustmentLine.ModifyUnitPrice;
            lineToAdd.Name = adjustmentLine.Name;
            lineToAdd.RefNbr = Base.Document.Current.RefNbr;
            lineToAdd.TranType = Base.Document.Current.DocType;
            lineToAdd.TrackAdjustments = adjustmentLine.TrackAdjustments;

            // The parent link is set explicitly to the new invoice line before the row is
            // inserted.
            PX.Data.PXParentAttribute.SetParent(RPMLineAdjustments.Cache, lineToAdd, typeof(ARTran), newARTranLine);            

            RPMLineAdjustments.Cache.Insert(lineToAdd);

        }
    }
}
