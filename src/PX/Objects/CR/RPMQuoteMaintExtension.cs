/*
 * Adds pricing behavior to the quote maintenance graph, controlled by a pricing setting row
 * selected for the current branch. Most handlers and actions first look up that setting and act
 * only when RPMSettingExtensions.VerifyRPMPricing accepts it. Unit price defaulting and the price
 * recalculation action place values in PXContext slots, run the base logic while those slots are
 * filled, and then clear them, so the base pricing code can read the current line, the adjustments
 * view, the graph and the currency. Editing an adjustment amount turns on manual price for the
 * line and shifts its unit price and margin by the change. Reverting replays each original amount
 * through the same routine. Price preview builds a one-line XML document and passes it to
 * PricingHelper.
 */
using PX.Data;
using PX.Objects.Common;
using PX.Objects.IN;
using PX.Objects.AR;
using PX.Objects.Common.Exceptions;
using PX.Objects.CS;
using PX.Objects.CR;
using PX.Objects.CM;
using PX.Objects.EP;
using PX.Objects.GL.FinPeriods.TableDefinition;
using PX.Objects.GL.FinPeriods;
using PX.Objects.Extensions.MultiCurrency;
using PX.Objects.Extensions.Discount;
using PX.Objects.AR.BQL;
using PX.Data.WorkflowAPI;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using PX.Metadata;
using PX.Api;
using PX.Data.BQL.Fluent;
using PX.Data.BQL;
using PX.Common;
using IxraTia;
using IxraTia.Common;
using IxraTia.DACs;

namespace PX.Objects.CR
{
    /// <summary>
    /// Base reaches the quote graph, and Base1 supplies recalcdiscountsfilter, which the
    /// recalculation override reads.
    /// </summary>
    public class RPMQuoteMaintExtension : PXGraphExtension<QuoteMaint.SalesPrice, QuoteMaint.Discount, QuoteMaint>
    {
        #region members

        /// <summary>
        /// Matches the signature of the base recalculation action, so the [PXOverride] method can
        /// take it as its final parameter and call the original.
        /// </summary>
        public delegate IEnumerable GraphRecalculateDiscountsActionDelegate(PXAdapter adapter);

        private bool _recalcInProgress = false;
        private bool _useMultiLine = false;
        private int? _currentLine = null;
        private string _fullDocumentResponse = null;

        #endregion

        #region Selects

        /// <summary>
        /// Returns the adjustments whose refNbr equals the current quote number and whose lineNbr
        /// equals the current product line number. The rows therefore change whenever
        /// Products.Current changes, and UpdateMarginAndUnitPrice relies on that same current line.
        /// </summary>
        public FbqlSelect<SelectFromBase<RPMLineAdjustment,
                  TypeArrayOf<IFbqlJoin>.Empty>
                  .Where<Brackets<RPMLineAdjustment.refNbr
                      .IsEqual<CRQuote.quoteNbr.FromCurrent>>
                  .And<RPMLineAdjustment.lineNbr
                      .IsEqual<CROpportunityProducts.lineNbr.FromCurrent>>>,
                  RPMLineAdjustment>.View RPMLineAdjustments;

        /// <summary>
        /// Backs the dialog that AskExt shows during recalculation in Hybrid pricing mode.
        /// </summary>
        public PXFilter<RPMCustomPanel> RPMHybridPromptPanel;

        #endregion Selects

        #region Action Declarations

        /// <summary>
        /// These fields are bound by name to the handler methods below, whose names match them
        /// apart from the case of the first letter.
        /// </summary>
        public PXAction<CROpportunity> RPMViewDiagnostics;
        public PXAction<CROpportunityProducts> RPMRevertLinePrice;
        public PXAction<CROpportunityProducts> RPMPricePreview;

        #endregion

        #region Field Events

        /// <summary>
        /// Runs no setting check. Each slot is filled only when it is empty, so a value an outer
        /// caller placed there is kept for the base call. Afterwards all four slots are cleared,
        /// whoever set them.
        /// </summary>
        protected virtual void CROpportunityProducts_CuryUnitPrice_FieldDefaulting(PXCache sender, PXFieldDefaultingEventArgs e, PXFieldDefaulting InvokeBaseHandler)
        {
            CROpportunityProducts line = e.Row as CROpportunityProducts;

            // The line is stored as IBqlTable, so code that reads the slot does not have to know
            // the product DAC.
            IBqlTable docLine = PXContext.GetSlot<IBqlTable>("RPMDocumentLine");
            if (docLine == null)
            {
                PXContext.SetSlot<IBqlTable>("RPMDocumentLine", line);
            }

            object lineAdjustDataView = PXContext.GetSlot<object>("RPMLineAdjustmentsDataView");
            if (lineAdjustDataView == null)
            {
                // Stores the view object itself, not its rows, so code that reads it later gets
                // the adjustments for whichever line is current at that moment.
                PXContext.SetSlot("RPMLineAdjustmentsDataView", RPMLineAdjustments);
            }

            PXGraph currentGraph = PXContext.GetSlot<PXGraph>("RPMCurrentGraph");
            if (currentGraph == null)
            {
                PXContext.SetSlot<QuoteMaint>("RPMCurrentGraph", Base);
            }

            string currencyCode = PXContext.GetSlot<string>("RPMCurrencyCode");
            if (currencyCode == null)
            {
                // Reads Base.Quote.Current, so a quote must be current when a unit price is
                // defaulted.
                PXContext.SetSlot<string>("RPMCurrencyCode", Base.Quote.Current.CuryID);
            }

            // The base defaulting runs while the four slots are filled. The ClearSlot calls below
            // run only after it returns.
            InvokeBaseHandler(sender, e);

            PXContext.ClearSlot("RPMCurrencyCode");
            PXContext.ClearSlot("RPMCurrentGraph");
            PXContext.ClearSlot("RPMLineAdjustmentsDataView");
            PXContext.ClearSlot("RPMDocumentLine");
        }

        #endregion

        #region Graph Method/Action Overrides

        [PXOverride]
        [PXUIField(DisplayName = "Recalculate Prices", MapEnableRights = PXCacheRights.Select, MapViewRights = PXCacheRights.Select)]
        [PXButton()]
        public virtual IEnumerable GraphRecalculateDiscountsAction(PXAdapter adapter, GraphRecalculateDiscountsActionDelegate baseMethod)
        {
            // This slot is set before the setting check, so the base call always sees it, whether
            // or not RPM pricing applies. It is cleared after that call.
            PXContext.SetSlot<string>("RPMFullResponse", string.Empty);

            // Selects the setting row for the current branch from AccessInfo. The row can be null
            // when no setting exists, and it goes straight into VerifyRPMPricing.
            IxraTia.DACs.RPMSetting rpmSetting = PXSelect<IxraTia.DACs.RPMSetting,
                Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(Base);

            if (RPMSettingExtensions.VerifyRPMPricing(rpmSetting))
            {
                //Call RPM Full Document Copy Prices
                if ((Base1.recalcdiscountsfilter.Current.RecalcTarget).Equals("ALL"))
                {
                    // A target of "ALL" publishes a multi-line flag and the quote's full product
                    // resultset, so the base recalculation can price every line together.
                    PXContext.SetSlot<bool>("RPMRecalcWithMultiLine", true);
                    // Products are selected by the current QuoteID, not through the Products view.
                    // The slot holds the PXResultset object itself.
                    PXResultset<CROpportunityProducts> products = PXSelect<CROpportunityProducts, Where<CROpportunityProducts.quoteID, Equal<Required<CRQuote.quoteID>>>>.Select(Base, Base.Quote.Current.QuoteID);
                    PXContext.SetSlot<object>("RPMFullDocument", products);
                    _useMultiLine = true;
                }

                //Pop-up Hybrid Prompt
                if (rpmSetting.PricingModeID == RPMPricingMode.Hybrid)
                {
                    // AskExt interrupts the request to show the panel and then runs the action
                    // again with the answer. The slots above are therefore set again before the
                    // answer is handled.
                    WebDialogResult result = RPMHybridPromptPanel.AskExt();

                    // OK clears the stored customer price class. Target "LNE" clears it on the
                    // current line only; any other target clears it on every line returned by
                    // Products.Select(). SetValueExt runs the field events for each change.
                    if (result == WebDialogResult.OK)
                    {
                        if (Base1.recalcdiscountsfilter.Current.RecalcTarget.Equals("LNE"))
                        {
                            //Clear out Customer Price Class for current document line
                            CROpportunityProducts line = Base.Products.Current;
                            Base.Products.Cache.SetValueExt<RPMCROpportunityProductsExtensions.usrRPMCustomerPriceClassID>(line, null);
                        }
                        else
                        {
                            //Clear out Customer Price Class for all document lines
                            foreach (CROpportunityProducts line in Base.Products.Select())
                            {
                                Base.Products.Cache.SetValueExt<RPMCROpportunityProductsExtensions.usrRPMCustomerPriceClassID>(line, null);
                            }
                        }
                    }
                    else if (result == WebDialogResult.Ignore)
                    {
                        if (Base1.recalcdiscountsfilter.Current.RecalcTarget.Equals("LNE"))
                        {
                            //Check to see if Customer Price Class is blank
                            CROpportunityProducts line = Base.Products.Current;
                            if (line.GetExtension<RPMCROpportunityProductsExtensions>().UsrRPMCustomerPriceClassID == null)
                            {
                                PXUIFieldAttribute.SetError<RPMCROpportunityProductsExtensions.usrRPMCustomerPriceClassID>(Base.Products.Cache, line, "When using Static pricing with RPM, a Customer Price Class is required.");
                            }
                        }
                        else
                        {
                            //Check to see if Customer Price Class is blank
                            foreach (CROpportunityProducts line in Base.Products.Select())
                            {
                                if (line.GetExtension<RPMCROpportunityProductsExtensions>().UsrRPMCustomerPriceClassID == null)
                                {
                                    PXUIFieldAttribute.SetError<RPMCROpportunityProductsExtensions.usrRPMCustomerPriceClassID>(Base.Products.Cache, line, "When using Static pricing with RPM, a Customer Price Class is required.");
                                }
                            }
                        }
                    }
                }
            }

            // The base action always runs, whatever the setting or the answer. The three slots set
            // above are cleared only after it returns.
            IEnumerable baseResult = baseMethod.Invoke(adapter);

            PXContext.ClearSlot("RPMFullDocument");
            PXContext.ClearSlot("RPMFullResponse");
            PXContext.ClearSlot("RPMRecalcWithMultiLine");

            return baseResult;
        }

        #endregion

        #region Action events

        #region Record Events

        /// <summary>
        /// The base handler runs first. It can be null when no lower handler exists, which is why
        /// it is called with ?.Invoke.
        /// </summary>
        protected void CROpportunityProducts_RowInserting(PXCache cache, PXRowInsertingEventArgs e, PXRowInserting InvokeBaseHandler)
        {
            InvokeBaseHandler?.Invoke(cache, e);

            CROpportunityProducts newLine = (CROpportunityProducts)e.Row;

            IxraTia.DACs.RPMSetting rpmSetting = PXSelect<IxraTia.DACs.RPMSetting,
                Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(Base);

            // In CustomerPriceClass mode a new line takes the price class from the quote's
            // customer location. In any other mode the field is set to null. When the check fails,
            // the line is left as the base handler produced it.
            if (RPMSettingExtensions.VerifyRPMPricing(rpmSetting))
            {
                //Save Customer Price Class on Document Line if using Static Pricing
                if (rpmSetting.PricingModeID == PricingModeIDAttribute.CustomerPriceClass)
                {
                    int? accountId = Base.Quote.Current.BAccountID;
                    int? locationId = Base.Quote.Current.LocationID;

                    // The class is filled only when the quote has both a business account and a
                    // location. Otherwise the line keeps whatever value it already had.
                    if (accountId != null && locationId != null)
                    {
                        LocationExtAddress location = PXSelect<LocationExtAddress,
                            Where<LocationExtAddress.locationBAccountID, Equal<Required<Customer.bAccountID>>,
                            And<Where<LocationExtAddress.locationID, Equal<Required<Location.locationID>>>>>>
                            .Select(Base, accountId, locationId);

                        // CPriceClassID is read from the LocationExtAddress row that matches both
                        // the account and the location.
                        newLine.GetExtension<RPMCROpportunityProductsExtensions>().UsrRPMCustomerPriceClassID = location.CPriceClassID;
                    }
                }
                else
                {
                    newLine.GetExtension<RPMCROpportunityProductsExtensions>().UsrRPMCustomerPriceClassID = null;
                }
            }
        }

        #endregion

        #region Field Events

        /// <summary>
        /// Guards manual edits of an adjustment amount. Clearing an existing amount is refused. Any
        /// other change needs the user's confirmation, and once confirmed it shifts the line's
        /// price.
        /// </summary>
        protected void RPMLineAdjustment_AdjustmentAmount_FieldUpdating(PXCache cache, PXFieldUpdatingEventArgs e, PXFieldUpdating InvokeBaseHandler)
        {
            IxraTia.DACs.RPMSetting rpmSetting = PXSelect<IxraTia.DACs.RPMSetting,
                Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(Base);

            if (RPMSettingExtensions.VerifyRPMPricing(rpmSetting))
            {
                RPMLineAdjustment currentAdjustment = e.Row as RPMLineAdjustment;
                decimal? adjustmentAmount = currentAdjustment?.AdjustmentAmount;
                decimal? newValue = (decimal?)e.NewValue;

                // Nullable comparison: when the value is unchanged, including null to null,
                // nothing happens and the base handler is not called.
                if (newValue != adjustmentAmount)
                {
                    // Example: a stored amount of 5 and a new value of null restore 5 and cancel
                    // the update, so an amount cannot be blanked.
                    if (newValue == null && adjustmentAmount != null)
                    {
                        e.NewValue = adjustmentAmount;
                        e.Cancel = true;
                    }
                    else
                    {
                        // Ask works the same way as AskExt: the request is interrupted, and this
                        // handler runs again once the user answers.
                        WebDialogResult result = Base.Quote.Ask("Warning", "Editing a Price Adjustment will NOT recalculate other adjustment amounts that are dependent on this one."
                                                            + "Also, Diagnostics will not reflect any changes you make here."
                                                            + "Do you want to continue?", MessageButtons.YesNo, MessageIcon.Warning, true);

                        if (result == WebDialogResult.Yes)
                        {
                            // The row still holds the old amount during FieldUpdating.
                            // UpdateMarginAndUnitPrice depends on this, because it measures the
                            // change from the stored amount.
                            InvokeBaseHandler?.Invoke(cache, e);

                            CROpportunityProducts product = Base.Products.Current;
                            PXCache productCache = Base.Products.Cache;

                            // Manual price is turned on before the unit price is changed directly
                            // below.
                            productCache.SetValueExt<CROpportunityProducts.manualPrice>(product, true);

                            // newValue cannot be null here. A null new value with a null old value
                            // is caught by the equality check, and a null new value with a
                            // non-null old value is caught by the first branch.
                            UpdateMarginAndUnitPrice(productCache, currentAdjustment, newValue.Value);

                            // Pushes the changed product row through the cache, so its update
                            // events run on the new price and margin.
                            productCache.Update(product);
                        }
                        else if (result == WebDialogResult.No)
                        {
                            // No restores the stored amount and cancels the update. Any other
                            // answer leaves e unchanged.
                            e.NewValue = adjustmentAmount;
                            e.Cancel = true;
                        }
                    }
                }
            }
        }

        #endregion

        #region Actions

        #region View Diagnostics

        [PXUIField(DisplayName = "View Diagnostics", Enabled = true)]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable rPMViewDiagnostics(PXAdapter adapter)
        {
            IxraTia.DACs.RPMSetting rpmSetting = PXSelect<IxraTia.DACs.RPMSetting,
                Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(Base);

            if (RPMSettingExtensions.VerifyRPMPricing(rpmSetting))
            {
                CROpportunityProducts line = Base.Products.Current;
                // The null-conditional chain passes a null id when there is no current line, and
                // viewDiagnostics decides what to do with it. A false result brings up the
                // warning.
                int? diagnosticId = line?.GetExtension<RPMCROpportunityProductsExtensions>()?.UsrRPMDiagnosticsID;
                if (!RPMFormHelper.viewDiagnostics(rpmSetting, diagnosticId))
                {
                    Base.Quote.Ask("Warning", "Diagnostics are not available for the line selected.", MessageButtons.OK, MessageIcon.Warning, true);
                }
            }

            return adapter.Get();
        }

        #endregion

        #region Revert Line Price

        /// <summary>
        /// Hidden button that restores the current line's adjustments to their original amounts and
        /// moves the price back by the same differences.
        /// </summary>
        [PXUIField(DisplayName = "Revert Price", Visible = false)]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable rPMRevertLinePrice(PXAdapter adapter)
        {
            IxraTia.DACs.RPMSetting rpmSetting = PXSelect<IxraTia.DACs.RPMSetting,
                Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(Base);

            if (RPMSettingExtensions.VerifyRPMPricing(rpmSetting))
            {
                CROpportunityProducts line = Base.Products.Current;
                DefaultLinePricesToOriginal(line);
            }

            return adapter.Get();
        }

        #endregion

        #region Price Preview

        [PXUIField(DisplayName = "Price Preview", Enabled = true)]
        [PXButton(CommitChanges = true)]
        public virtual IEnumerable rPMPricePreview(PXAdapter adapter)
        {
            IxraTia.DACs.RPMSetting rpmSetting = PXSelect<IxraTia.DACs.RPMSetting,
                Where<RPMSetting.branchID, Equal<Current<AccessInfo.branchID>>>>.Select(Base);

            CROpportunityProducts line = Base.Products.Current;

            // Without a valid setting or a current line, the action returns without building
            // anything.
            if (!RPMSettingExtensions.VerifyRPMPricing(rpmSetting) || line == null)
            {
                return adapter.Get();
            }
            // A new diagnostics inquiry graph is created for this call and used as the graph
            // argument to the PricingHelper methods.
            RPMPricingDiagnosticsInq pricingDiagnosticsGraph = PXGraph.CreateInstance<RPMPricingDiagnosticsInq>();

            //Create document to hold the line details
            XmlDocument document = new XmlDocument();
            // The root element is named "Document", and the helpers add the single line to it.
            XmlNode documentNode = document.CreateElement("Document");
            document.AppendChild(documentNode);

            string currencyId = Base.QuoteCurrent.Current.CuryID;

            // When UsrGetPriceOption is 1, the friendly-names builder is used, and it receives
            // quantity, UOM, site and inventory explicitly. Any other value uses the plain
            // builder. A null unit price is sent as 0.
            if (rpmSetting.UsrGetPriceOption == 1)
            {
                PricingHelper.AddDocumentLineFriendlyNames(pricingDiagnosticsGraph, rpmSetting, line, "PRICEPREVIEW",
                    line.CustomerID, line.InventoryID, line.SiteID, currencyId, line.Qty, line.UOM, line.CuryUnitPrice.GetValueOrDefault(),
                    ref document);
            }
            else
            {
                PricingHelper.AddDocumentLine(pricingDiagnosticsGraph, rpmSetting, line, currencyId, line.CuryUnitPrice.GetValueOrDefault(),
                    line.CustomerID, ref document, "PRICEPREVIEW");
            }

            //Call Price Preview screen and display XML
            PricingHelper.CallPricePreview(rpmSetting, document);

            return adapter.Get();
        }

        #endregion

        #endregion

        #endregion Action events

        #region Methods

        /// <summary>
        /// Moves the current product's unit price by the difference between the new amount and the
        /// amount the adjustment holds now. When the adjustment affects margin, the margin unit
        /// price moves by the same difference and the margin percent is recomputed from the item
        /// cost. Example: a stored amount of 2, a new amount of 5, a unit price of 100, a margin
        /// price of 80 and a cost of 60 give a difference of 3, a unit price of 103, a margin price
        /// of 83 and a margin percent of (83-60)/83, about 0.277. It always writes to
        /// Base.Products.Current, not to the row that owns the adjustment.
        /// </summary>
        private void UpdateMarginAndUnitPrice(PXCache productCache, RPMLineAdjustment currentAdjustment, decimal newAdjustmentAmount)
        {
            CROpportunityProducts product = Base.Products.Current;

            decimal currentAmount = currentAdjustment?.AdjustmentAmount ?? 0;

            decimal difference = 0;
            if (currentAmount != newAdjustmentAmount)
            {
                difference = newAdjustmentAmount - currentAmount;
            }

            decimal unitPrice = product.CuryUnitPrice ?? 0;

            if (currentAdjustment.AffectsMargin ?? false)
            {
                decimal itemCost = product.GetExtension<RPMCROpportunityProductsExtensions>().UsrRPMItemCost ?? 0;
                decimal unitPriceMargin = product.GetExtension<RPMCROpportunityProductsExtensions>().UsrRPMUnitPriceMarginCalculation ?? 0;
                decimal newMarginUnitPrice = unitPriceMargin + difference;
                // Skipping the percent when the new margin price is 0 avoids dividing by zero. The
                // margin price is then left at its previous value as well.
                if (newMarginUnitPrice != 0)
                {
                    decimal newMarginPercent = (newMarginUnitPrice - itemCost) / newMarginUnitPrice;

                    productCache.SetValueExt<RPMCROpportunityProductsExtensions.usrRPMUnitPriceMarginCalculation>(product, newMarginUnitPrice);
                    productCache.SetValueExt<RPMCROpportunityProductsExtensions.usrRPMMarginPercent>(product, newMarginPercent);
                }
            }

            unitPrice += difference;

            productCache.SetValueExt<CROpportunityProducts.curyUnitPrice>(product, unitPrice);
            // The new price is also stored as the modified unit price, apart from CuryUnitPrice.
            productCache.SetValueExt<RPMCROpportunityProductsExtensions.usrRPMModifiedUnitPrice>(product, unitPrice);
            productCache.IsDirty = true;
        }

        /// <summary>
        /// Acts only on lines that have a diagnostics id. Callers must pass the current product
        /// line, because UpdateMarginAndUnitPrice changes Products.Current.
        /// </summary>
        private void DefaultLinePricesToOriginal(CROpportunityProducts currentLine)
        {
            if (currentLine.GetExtension<RPMCROpportunityProductsExtensions>().UsrRPMDiagnosticsID != null)
            {
                PXCache productCache = Base.Products.Cache;

                //Revert Adjustments
                PXResultset<RPMLineAdjustment> results = PXSelect<RPMLineAdjustment,
                                                                Where<RPMLineAdjustment.refNbr, Equal<Required<CRQuote.quoteNbr>>,
                                                                    And<RPMLineAdjustment.lineNbr, Equal<Required<CROpportunityProducts.lineNbr>>>>>
                                                                    .Select(Base, Base.Quote.Current.QuoteNbr, currentLine.LineNbr);
                // Each adjustment's price change is applied before its amount is reset.
                // UpdateMarginAndUnitPrice measures the difference from the stored amount, so
                // resetting first would give a difference of 0. Example: a stored 5 and an
                // original 2 give -3 to the unit price. A null original counts as 0 here, but the
                // adjustment then stores null.
                foreach (RPMLineAdjustment adjustment in results)
                {
                    UpdateMarginAndUnitPrice(productCache, adjustment, adjustment.OriginalAdjustmentAmount ?? 0);
                    adjustment.AdjustmentAmount = adjustment.OriginalAdjustmentAmount;
                    // Writes the reset amount through the view's cache. The price change for this
                    // adjustment has already been applied directly above.
                    RPMLineAdjustments.Update(adjustment);
                }

                // Runs the line's update events once, after all of its adjustments have been
                // replayed.
                productCache.Update(currentLine);
            }
        }

        private void ClearOutRPMLineValues(PXCache cache, CROpportunityProducts line)
        {
            line.ManualPrice = false;

            line.GetExtension<RPMCROpportunityProductsExtensions>().UsrRPMModifiedUnitPrice = null;
            line.GetExtension<RPMCROpportunityProductsExtensions>().UsrRPMCustomerPriceClassID = null;
            line.GetExtension<RPMCROpportunityProductsExtensions>().UsrRPMDiagnosticsID = null;
            line.GetExtension<RPMCROpportunityProductsExtensions>().UsrRPMIsPriceFound = null;
            line.GetExtension<RPMCROpportunityProductsExtensions>().UsrRPMUnitPriceMarginCalculation = null;
            line.GetExtension<RPMCROpportunityProductsExtensions>().UsrRPMMarginPercent = null;
            line.GetExtension<RPMCROpportunityProductsExtensions>().UsrRPMItemCost = null;

            cache.SetValue<CROpportunityProducts.manualPrice>(line, false);
            cache.SetValueExt<RPMCROpportunityProductsExtensions.usrRPMModifiedUnitPrice>(line, null);
            cache.SetValueExt<RPMCROpportunityProductsExtensions.usrRPMCustomerPriceClassID>(line, null);
            cache.SetValueExt<RPMCROpportunityProductsExtensions.usrRPMDiagnosticsID>(line, null);
            cache.SetValueExt<RPMCROpportunityProductsExtensions.usrRPMIsPriceFound>(line, null);
            cache.SetValueExt<RPMCROpportunityProductsExtensions.usrRPMUnitPriceMarginCalculation>(line, null);
            cache.SetValueExt<RPMCROpportunityProductsExtensions.usrRPMMarginPercent>(line, null);
            cache.SetValueExt<RPMCROpportunityProductsExtensions.usrRPMItemCost>(line, null);
            cache.IsDirty = true;
        }

        private void DeleteAdjustmentLines(int? lineNumber)
        {
            if (lineNumber != null)
            {
                PXResultset<RPMLineAdjustment> results = PXSelect<RPMLineAdjustment,
                                                            Where<RPMLineAdjustment.refNbr, Equal<Current<CRQuote.quoteNbr>>,
                                                                And<RPMLineAdjustment.lineNbr, Equal<Required<CROpportunityProducts.lineNbr>>>>>
                                                            .Select(Base, lineNumber);

                foreach (RPMLineAdjustment adjustment in results)
                {
                    RPMLineAdjustments.Delete(adjustment);
                }
            }
        }

        #endregion
    }
}
